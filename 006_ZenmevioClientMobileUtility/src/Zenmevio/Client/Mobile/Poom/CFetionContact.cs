/*
 * Wraps a phone-store contact identified by a numeric id and loads its data lazily. GetById and
 * GetByIndex either fetch first name, last name and phone number at once through PoomApi,
 * returning null if that call fails, or create an unloaded object that holds only the id. Every
 * name and number getter goes through _MakeSureLoad, which fetches the values on first use; Id
 * does not. A failed fetch leaves empty strings and keeps the object unloaded, so the next getter
 * tries again.
 */
namespace Zenmevio.Client.Mobile.Poom
{
    using System;
    using System.Text;
    using System.Diagnostics;

    using Zenmevio.Client.Mobile.Api.Poom;
    using Zenmevio.Client.Mobile.Api;

    public class CFetionContact : AddressListContactBase
    {
        string m_FirstName;
        string m_LastName;
        string m_PhoneNumber;
        int m_id;
        bool m_bLoaded;

        /// <summary>
        /// Joins last name and first name with no separator: last "Li" and first "Ming" give
        /// "LiMing". When both are empty, it returns a placeholder whose language depends on
        /// helper.IsCHS().
        /// </summary>
        public string FullName
        {
            get
            {
                _MakeSureLoad();

                String name = m_LastName + m_FirstName;
                if (name.Length == 0)
                    name = helper.IsCHS() ? "<未命名>" : "<Unnamed>";
                return name;
            }
        }

        public string FirstName
        {
            get
            {
                _MakeSureLoad();

                return this.m_FirstName;
            }
        }

        public string LastName
        {
            get
            {
                _MakeSureLoad();

                return this.m_LastName;
            }
        }

        public string PhoneNumber
        {
            get
            {
                _MakeSureLoad();

                return this.m_PhoneNumber;
            }
        }


        public int Id
        {
            get
            {
                return m_id;
            }
        }

        /// <summary> 根据联系人编号创建对象       
        /// 由于Poom控制的不稳定性，此函数可能失败。失败返回null </summary>
        /// <param>
        ///   <param name="id"> 联系人的编号</param>
        ///   <param name="bloadnow">指定此时是否装入数据。如果不是，只有在用到它时才装入数据。</param>
        /// </param>
        public static CFetionContact GetById(int id, bool bloadnow)
        {
            // Debug.Assert only fires in debug builds. Id 0 is the value PoomInterface uses for a
            // failed add.
            Debug.Assert(id != 0);

            // When bloadnow is true, the data is fetched now and a failed fetch returns null. When
            // it is false, no PoomApi call is made and the result is never null.
            if (bloadnow)
            {
                // Each buffer has a capacity of 1024 characters and is filled by the native call
                // with first name, last name and phone number, in that order.
                StringBuilder s1 = new StringBuilder(1024);
                StringBuilder s2 = new StringBuilder(1024);
                StringBuilder s3 = new StringBuilder(1024);

                if (PoomApi.ContactGetImportantValues_ById(id, s1, s2, s3))
                {
                    return new CFetionContact(id, s1.ToString(), s2.ToString(), s3.ToString());
                }
            }
            else
            {
                return new CFetionContact(id);
            }

            return null;
        }

        /// <summary> 根据索引查找联系人。bloadnow参数为false时只取编号，速度很快，
        ///    返回对象的基本信息已经正确，只是在使用它时才去装入数据 </summary>
        public static CFetionContact GetByIndex(int index)
        {
            // Defaults to lazy loading, so only the id is fetched.
            return GetByIndex(index, false);
        }

        public static CFetionContact GetByIndex(int index, bool bloadnow)
        {
            if (bloadnow)
            {
                int id = 0;
                StringBuilder s1 = new StringBuilder(1024);
                StringBuilder s2 = new StringBuilder(1024);
                StringBuilder s3 = new StringBuilder(1024);
                // The native call fills in the id as well as the three strings.
                if (PoomApi.ContactGetImportantValues_ByIndex(index, ref id, s1, s2, s3))
                {
                    return new CFetionContact(id, s1.ToString(), s2.ToString(), s3.ToString());
                }
            }
            else
            {
                // Only the id is read here. The names are read later, when a getter calls
                // _MakeSureLoad.
                int id = PoomApi.GetContactID_ByIndex(index);
                return new CFetionContact(id);
            }

            return null;
        }

        /// <summary> 以下构造函数是private的，外部是不允许调用的 </summary>
        private CFetionContact(int _id)
        {
            Debug.Assert(_id != 0);

            this.m_id = _id;
            // Because m_bLoaded is false, the first name or number getter triggers _Load.
            m_bLoaded = false;
        }

        private CFetionContact(int _id, string _FirstName, string _LastName,
            string _PhoneNumber)
        {
            Debug.Assert(_id != 0);

            this.m_id = _id;
            this.m_FirstName = _FirstName;
            this.m_LastName = _LastName;
            this.m_PhoneNumber = _PhoneNumber;
            // All three values are already present, so the getters never call PoomApi for this
            // object.
            m_bLoaded = true;
        }

        /// <summary>
        /// 释放资源 － 这个函数什么也没有做。
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// 如果数据没有装入数据，这里负责装入数据
        /// </summary>
        void _MakeSureLoad()
        {
            // Runs before every name or number getter.
            if (!m_bLoaded)
                _Load();
        }

        /// <summary>
        /// 装入数据
        /// </summary>
        void _Load()
        {
            StringBuilder s1 = new StringBuilder(1024);
            StringBuilder s2 = new StringBuilder(1024);
            StringBuilder s3 = new StringBuilder(1024);

            if (PoomApi.ContactGetImportantValues_ById(m_id, s1, s2, s3))
            {
                m_FirstName = s1.ToString();
                m_LastName = s2.ToString();
                m_PhoneNumber = s3.ToString();
                // Only a successful fetch marks the object loaded.
                m_bLoaded = true;
            }
            else
            {
                // On failure the getters return "" instead of null, FullName shows its
                // placeholder, and m_bLoaded stays false so the next getter retries.
                m_FirstName = "";
                m_LastName = "";
                m_PhoneNumber = "";
            }
        }
    }
}
