// Stand-in for the Windows Mobile device API: the SIM Manager phonebook (Poom.SimApi).
// One in-memory SIM phonebook for the whole process, empty until SimWritePhonebookEntry fills it.
// Results are HRESULTs in an IntPtr: zero is success.
using System;
using System.Collections.Generic;
using System.Text;

namespace Zenmevio.Client.Mobile.Api.Poom
{
    public static class SimApi
    {
        private const uint SIM_PBSTORAGE_SIM = 16;
        private const int Capacity = 250;

        private static readonly IntPtr S_OK = IntPtr.Zero;
        private static readonly IntPtr E_FAIL = new IntPtr(unchecked((int)0x80004005));

        private sealed class Entry
        {
            public string Number;
            public string Name;
        }

        private static readonly object Sync = new object();
        private static readonly Dictionary<uint, Entry> Phonebook = new Dictionary<uint, Entry>();
        /// <summary>Handles open now; a handle is good until it is deinitialized.</summary>
        private static readonly HashSet<IntPtr> Open = new HashSet<IntPtr>();
        private static int LastHandle;

        /// <summary>
        /// The flags and callback are ignored, so no SIM notifications are ever raised, unlike the
        /// SIM Manager, which calls the callback when notifications are asked for.
        /// </summary>
        public static IntPtr SimInitialize(int dwFlags, int lpfnCallBack, int dwParam, ref IntPtr lphSim)
        {
            lock (Sync)
            {
                lphSim = new IntPtr(++LastHandle);
                Open.Add(lphSim);
            }
            return S_OK;
        }

        public static IntPtr SimDeinitialize(IntPtr hSim)
        {
            lock (Sync)
            {
                return Open.Remove(hSim) ? S_OK : E_FAIL;
            }
        }

        public static IntPtr SimGetPhonebookStatus(IntPtr hSim, uint dwLocation, ref int lpdwUsed, ref int lpdwTotal)
        {
            if (!Valid(hSim, dwLocation))
            {
                return E_FAIL;
            }
            lock (Sync)
            {
                lpdwUsed = Phonebook.Count;
            }
            // The total is fixed at 250 here, whereas the SIM Manager reports the card's own
            // capacity.
            lpdwTotal = Capacity;
            return S_OK;
        }

        public static IntPtr SimReadPhonebookEntry(IntPtr hSim, uint dwLocation, uint dwIndex, ref int addressType,
            StringBuilder number, int numberCapacity, ref int withPlus, ref int tagCount,
            StringBuilder name, int nameCapacity)
        {
            if (!Valid(hSim, dwLocation))
            {
                return E_FAIL;
            }
            Entry e;
            lock (Sync)
            {
                if (!Phonebook.TryGetValue(dwIndex, out e))
                {
                    return E_FAIL;
                }
            }
            // A leading '+' is reported by the flag, not in the number.
            string n = e.Number;
            withPlus = n.StartsWith("+") ? 1 : 0;
            if (withPlus == 1)
            {
                n = n.Substring(1);
            }
            number.Length = 0;
            number.Append(n.Length < numberCapacity ? n : n.Substring(0, numberCapacity - 1));
            name.Length = 0;
            name.Append(e.Name.Length < nameCapacity ? e.Name : e.Name.Substring(0, nameCapacity - 1));
            return S_OK;
        }

        public static IntPtr SimWritePhonebookEntry(IntPtr hSim, uint dwLocation, uint dwIndex, string number, string name)
        {
            if (!Valid(hSim, dwLocation) || dwIndex < 1 || dwIndex > Capacity || number == null)
            {
                return E_FAIL;
            }
            Entry e = new Entry();
            e.Number = number;
            e.Name = name ?? "";
            lock (Sync)
            {
                Phonebook[dwIndex] = e;
            }
            return S_OK;
        }

        public static IntPtr SimDeletePhonebookEntry(IntPtr hSim, uint dwLocation, uint dwIndex)
        {
            if (!Valid(hSim, dwLocation))
            {
                return E_FAIL;
            }
            lock (Sync)
            {
                return Phonebook.Remove(dwIndex) ? S_OK : E_FAIL;
            }
        }

        private static bool Valid(IntPtr hSim, uint dwLocation)
        {
            lock (Sync)
            {
                // Only the SIM storage is accepted here; the SIM Manager also serves its other
                // phonebook storages.
                return Open.Contains(hSim) && dwLocation == SIM_PBSTORAGE_SIM;
            }
        }
    }
}
