namespace Zenmevio.Services.Ssi
{
    /// <summary>
    /// Credential类
    /// </summary>
    public class Credential
    {
        #region Properties

        /// <summary>
        /// 登陆信息  只读属性
        /// </summary>
        public ISignInInfo SignInInfo
        {
            get
            {
                return _signInInfo;
            }
        }
        /// <summary>
        /// 对Credential 的C++和C#通用的数据类型的结构体
        /// </summary>
        public CredentialStruct CredSturct
        {
            get
            {
                return _credStruct;
            }
            set
            {
                _credStruct = value;
            }
        }
        #endregion Properties

        #region Fields
        private SignInInfo _signInInfo = null;
        private CredentialStruct _credStruct;
        #endregion Fields
        
        #region Constructors
        /// <summary>
        /// 默认构造
        /// </summary>
        public Credential()
        {
        }
        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// 将Credential的字节流解析成SignInInfo信息
        /// </summary>
        /// <param name="credential"></param>
        /// <returns></returns>
        public ISignInInfo GetSignInInfoFromCredential(byte[] credential)
        {
            // The sign-in layout, with its 18-byte header, is the data after the credential's
            // 5-byte flag and expiry header.
            byte[] _temp = BinarySerializer.Bytes2Struct(credential).EncryptedData;
            _signInInfo = BinarySerializer.GetSignInInfoStruct(_temp);
            return this.SignInInfo;
        }
        #endregion
    }
}
