/*
 * Holds one user's sign-in details as plain properties and reports each field's length to
 * BinarySerializer, which uses those lengths to size and lay out the serialized bytes. A new
 * instance starts with empty strings, type None and DateTime.MinValue times. SetSignInInfo takes
 * the URI, type, both times, IP and mobile number from another ISignInInfo.
 */
using System;
using System.Runtime.InteropServices;

namespace Zenmevio.Services.Ssi
{
    /// <summary>
    /// SignInInfo类
    /// </summary> 
    public class SignInInfo : ISignInInfo
    {
        #region Properties     
        /// <summary>
        /// 登陆的sid
        /// </summary>
        public string UserSid
        {
            get
            {
                return _usersid;
            }
            set
            {
                _usersid = value;
            }
        }
        /// <summary>
        /// 登陆的Uri
        /// </summary>
        public string UserUri
        {
            get
            {
                return _userUri;
            }
            set
            {
                // A null URI is stored as given; it counts as length 0 and reads back from bytes
                // as an empty string.
                _userUri = value;
            }
        }
        /// <summary>
        /// 登陆的手机号
        /// </summary>
        public string UserMobileNo
        {
            get
            {
                return _userMobileNo;
            }
            set
            {
                _userMobileNo = value;
            }

        }
        /// <summary>
        /// 登陆的Domain
        /// </summary>
        public string Domain
        {
            get
            {
                return _domain;
            }
            set
            {
                _domain = value;
            }
        }

        /// <summary>
        /// 登陆的用户类型
        /// </summary>
        public SSIUserType UserType
        {
            get
            {
                return _userType;
            }
            set
            {
                _userType = value;
            }
        }
        /// <summary>
        /// 登陆的时间
        /// </summary>
        public DateTime SignInTime
        {
            get
            {
                return _signInTime;
            }
            set
            {
                _signInTime = value;
            }
        }
        /// <summary>
        /// 登陆超时时间
        /// </summary>
        public DateTime SignInTimeOut
        {
            get
            {
                return _signInTimeout;
            }
            set
            {
                _signInTimeout = value;
            }
        }
        /// <summary>
        /// 登陆的Ip地址
        /// </summary>
        public string UserIp
        {
            get
            {
                return _userIp;
            }
            set
            {
                _userIp = value;
            }

        }
        #endregion Properties

        #region Fields
        /// <summary>
        /// With these defaults, an unset instance has a field total of 20 in GetSignInInfoLen.
        /// </summary>
        private string _userUri = string.Empty;
        private SSIUserType _userType = SSIUserType.None;
        private string _domain = string.Empty;
        private DateTime _signInTime = DateTime.MinValue;
        private DateTime _signInTimeout = DateTime.MinValue;
        private string _userIp = string.Empty;
        private string _userMobileNo = string.Empty;
        private string _usersid = string.Empty;
        #endregion Fields   
        
        #region Constructors
        /// <summary>
        /// 默认构造
        /// </summary>
        public SignInInfo()
        {
        }
        /// <summary>
        /// 登陆的信息
        /// </summary>
        /// <param name="signInInfo"></param>
        public SignInInfo(ISignInInfo signInInfo)
        {
            _userUri = signInInfo.UserUri;
            _userType = signInInfo.UserType;
            _signInTime = signInInfo.SignInTime;
            _signInTimeout = signInInfo.SignInTimeOut;
            _userIp = signInInfo.UserIp;
            _userType = signInInfo.UserType;
        }
        #endregion Constructors

        #region private Methods

        /// <summary>
        /// 判断指定的字符串的长度，当字符串为空时返回0，不为空时返回实际长度
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private ushort CountLen(string data)
        {
            // Counts characters, and null and empty both give 0.
            if (data == null || data == "")
                return 0;
            return (ushort)data.Length;
        }
        #endregion Private Methods   

        #region Public Methods
        /// <summary>
        /// 登陆的信息
        /// </summary>
        /// <param name="signInInfo"></param>
        public void SetSignInInfo(ISignInInfo signInInfo)
        {
            // Overwrites URI, type, both times, IP and mobile number; Domain and UserSid keep
            // their current values.
            _userUri = signInInfo.UserUri;
            _userType = signInInfo.UserType;
            _signInTime = signInInfo.SignInTime;
            _signInTimeout = signInInfo.SignInTimeOut;
            _userIp = signInInfo.UserIp;
            _userType = signInInfo.UserType;
            _userMobileNo = signInInfo.UserMobileNo;
        }
        /// <summary>
        /// 实现接口方法 自动获取SignInInfo所有成员的长度,第0项为长度总和
        /// </summary>
        /// <returns>长度属性</returns>
        public ushort[] GetSignInInfoLen()
        {
            // Index 0 gets the total, and 1 to 8 get the fields in the order BinarySerializer
            // writes them. Example: a new instance gives type None 4, four empty strings 0, two
            // tick values of 8 each and an empty SID 0, so the array is 20, 4, 0, 0, 0, 0, 8, 8,
            // 0.
            int _count = 8 + 1;//获取8+1=9个字符的长度        
            ushort[] _length = new ushort[_count];
            _length[0] = 0;
            _length[1] = CountLen(_userType.ToString());
            _length[2] = CountLen(_userUri);
            _length[3] = CountLen(_domain);
            _length[4] = CountLen(_userIp);
            _length[5] = CountLen(_userMobileNo);
            // Marshal.SizeOf of Int64 is 8, the byte count of one tick value.
            _length[6] = (ushort)System.Runtime.InteropServices.Marshal.SizeOf(Type.GetType("System.Int64"));
            _length[7] = (ushort)System.Runtime.InteropServices.Marshal.SizeOf(Type.GetType("System.Int64"));
            _length[8] = CountLen(_usersid);
            for (int i = 1; i < _count; i++)
            {
                // The total is a ushort and this compound addition is unchecked by default, so a
                // sum above 65535 wraps around.
                _length[0] += _length[i];
            }
            return _length;
        }
        #endregion Public Methods   
        #region private Fields
        /// <summary>
        /// 设置SignInInfo中的个数
        /// </summary>
        private const int _len = 8;
        #endregion private Fields
    }
}
