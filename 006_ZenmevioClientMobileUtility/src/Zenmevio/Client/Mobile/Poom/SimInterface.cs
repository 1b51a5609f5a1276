/*
 * Gives singleton access to the SIM card phonebook through SimApi. All methods share one handle,
 * _hSim. Each method that reads or deletes opens it on demand through InitSimHandler when it is
 * zero, and DisposeSimHandler closes it and resets it to zero. A SimApi result counts as success
 * only when it is zero, and all three phonebook calls pass the storage code SIM_PBSTORAGE_SIM.
 */
namespace Zenmevio.Client.Mobile.Poom
{
    using System;
    using System.Text;
	
	using Zenmevio.Client.Mobile.Api.Poom;
    using Zenmevio.Client.Mobile.Utility;

    public class SimInterface
    {
        /// <summary>
        /// The storage selector passed to every phonebook read, status and delete call.
        /// </summary>
        private const int SIM_PBSTORAGE_SIM = 16;

        private IntPtr _hSim;
        private static SimInterface _simInterfact;
        private SimInterface()
        { }

        /// <summary>
        /// Creates the single instance on first call. The constructor does not touch the SIM, so
        /// the handle is opened later, on first use.
        /// </summary>
        public static SimInterface GetSimInterfaceInstance()
        {
            if (_simInterfact == null)
                _simInterfact = new SimInterface();
            return _simInterfact;
        }

        public bool InitSimHandler()
        {
            // SimInitialize writes the new handle into _hSim through the ref argument. A zero
            // result means success, and any other value returns false.
            IntPtr result = SimApi.SimInitialize(0, 0, 0, ref _hSim);
            if (result != IntPtr.Zero)
                return false;
            return true;
        }

        public bool DisposeSimHandler()
        {
            // _hSim is cleared after deinitializing, so the next SIM call opens a new handle.
            if (_hSim == IntPtr.Zero)
                return true;
            IntPtr result = SimApi.SimDeinitialize(_hSim);
            // On failure the handle is kept, so the method can be called again to retry.
            if (result != IntPtr.Zero)
                return false;
            _hSim = IntPtr.Zero;
            return true;

        }

        /// <summary>获取Sim卡已经使用的记录数
        /// </summary>
        public int GetSimUsed()
        {
            return GetSimNumber(true);
        }

        /// <summary>获取Sim卡可使用的总记录数
        /// </summary>
        public int GetSimTotal()
        {
            return GetSimNumber(false);
        }
        
        /// <summary>获取指定Sim卡的可用存储记录
        /// </summary>
        /// <param name="isUsed">是否是已经使用的</param>
        private int GetSimNumber(bool isUsed)
        {
            // A failed open returns 0, which callers cannot tell apart from an empty or
            // zero-capacity SIM.
            if (_hSim == IntPtr.Zero)
            {
                if (InitSimHandler() == false)
                    return 0;
            }
            int used = 0, total = 0;
            // One call fills both counts. The isUsed argument only chooses which of them to
            // return, so GetSimUsed and GetSimTotal each make a separate call.
            IntPtr result = SimApi.SimGetPhonebookStatus(_hSim,
                SIM_PBSTORAGE_SIM, ref used, ref total);
            if (result != IntPtr.Zero)
                return 0;
            if (isUsed)
                return used;
            else
                return total;
        }

        /// <summary>删除Sim卡上指定的联系人
        /// </summary>
        /// <param name="index">联系人序号</param>
        /// <returns>成功否</returns>
		public bool DeleteSimContact(int index)
		{
			if (_hSim == IntPtr.Zero)
			{
				if (InitSimHandler() == false)
					return false;
			}

			// The index is cast to uint without a range check.
			IntPtr result = SimApi.SimDeletePhonebookEntry(_hSim,
				(uint)SIM_PBSTORAGE_SIM, (uint)index);

			if (result != IntPtr.Zero)
				return false;

			return true;
		}

        /// <summary>
        ///  根据索引读取Sim卡信息
        /// </summary>
        /// <param name="index">Sim卡联系人序号</param>
        public AddressListContactBase GetSimContactByIndex(uint index)
        {
            // Both buffers have a capacity of 256, and that capacity is passed with each buffer so
            // the native call knows the limit.
            StringBuilder phonenumber = new StringBuilder(256);
            int type = 15;
            // Set to 1 by the SIM call when the number had a leading '+', which the number itself
            // then lacks.
            int phoneNumberWithPlus = 0;
            int tagCount = 1;
            StringBuilder name = new StringBuilder(256);
            if (_hSim == IntPtr.Zero)
            {
                if (InitSimHandler() == false)
                    return null;
            }

            IntPtr result = SimApi.SimReadPhonebookEntry(_hSim,
                (uint)SIM_PBSTORAGE_SIM,
                index, ref type,
                phonenumber,
                phonenumber.Capacity,
                ref phoneNumberWithPlus,   //0 false, 1 true
                ref tagCount,
                name,
                name.Capacity);
            // Any non-zero result returns null, with no partial contact.
            if (result != IntPtr.Zero)
                return null;
            AddressListContactBase contact = new AddressListContactBase();
            // Example: a flag of 1 with digits "123" gives "+123"; a flag of 0 gives "123".
            contact.phoneNumber = (phoneNumberWithPlus == 1 ? "+" : "") + phonenumber.ToString();
            contact.name = name.ToString();
            // _id holds the SIM index, not a phone-store id. _type marks the entry as sim, so
            // PoomLogic.DeleteContactFromAddressList returns true for it without deleting
            // anything.
            contact._id = (int)index;
            contact._type = AddressListType.sim; //源于sim卡
            return contact;
        }


    }
}
