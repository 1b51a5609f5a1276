using System;
using System.Runtime.InteropServices;

namespace Zenmevio.Services.Ssi
{
    #region struct CrednetialStruct        
    /// <summary>
    /// Credential 结构
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct CredentialStruct
    {
        public byte Flag;
        /// <summary>
        /// Must stay 4 bytes; Bytes2Struct fixes the data offset at 5.
        /// </summary>
        public int ExpireTime;
        public byte[] EncryptedData;
    }
    #endregion private struct CrednetialStruct

    #region interface Credential
    /// <summary>
    /// 凭据 接口
    /// </summary>
    public interface ICredentail
    {
        /// <summary>
        /// 获取登陆的SIGIN信息
        /// </summary>
        ISignInInfo SignInInfo { get; }

        /// <summary>
        /// 获取Credential的C#和C++通用的数据结构
        /// </summary>
        CredentialStruct CredSturct { get; }
    }
    #endregion interface Crednetial

    #region enum User         
    /// <summary>
    /// 使用Fetion产品的各端
    /// </summary>
    public enum SSIUserType
    {
        /// <summary>
        /// None
        /// </summary>
        None,
        /// <summary>
        /// webUser
        /// </summary>
        WebUser,
        /// <summary>
        /// pcUser
        /// </summary>
        AppUser,
        /// <summary>
        /// wapUser
        /// </summary>
        WapUser
    }
    #endregion enum User

    #region interface SignInInfo
    /// <summary>
    /// 登陆信息接口
    /// </summary>
    public interface ISignInInfo
    {
        /// <summary>
        /// 登陆用户的Uri
        /// </summary> 
        string UserUri { get; set; }
        /// <summary>
        /// 用户登录Domain
        /// </summary>
        string Domain { get; set; }
        /// <summary>
        /// 登录用户sid
        /// </summary>
        string UserSid { get; set; }
        /// <summary>
        /// 登陆者端的类型
        /// </summary>
        SSIUserType UserType { get; set; }
        /// <summary>
        /// 登陆时间
        /// </summary>
        DateTime SignInTime { get; set; }
        /// <summary>
        /// 登陆超时时间
        /// </summary>
        DateTime SignInTimeOut { get; set; }

        /// <summary>
        /// 登陆者IP地址
        /// </summary>
        string UserIp { get; set; }
        /// <summary>
        /// 登陆者手机号
        /// </summary>
        string UserMobileNo { get; set; }
        /// <summary>
        /// 返回SignIInfo中各个成员在C++和C#中的长度及长度总和
        /// </summary>
        /// <returns>返回SignInInfo中各个成员的长度和总长度</returns>
        ushort[] GetSignInInfoLen();
    }
    #endregion interface SignInInfo
}
