/*
 * Reads the expiry time out of a Base64 credential string. The decoded CredentialStruct is kept in
 * one Credential instance, created once and overwritten on each call. The private helpers convert
 * between Base64 text and credential bytes through BinarySerializer, and DeserializeCredential
 * also parses the sign-in data carried in the payload.
 */
using System;

namespace Zenmevio.Services.Ssi
{
    public class PCClientlib
    {
        #region Private Fields
        /// <summary>
        /// Shared by all calls on this instance; each decode replaces its struct.
        /// </summary>
        private Credential _credential = null;
        #endregion Private Fields
        
        #region Constructors
        /// <summary>
        /// 默认构造函数
        /// </summary>
        public PCClientlib()
        {
            _credential = new Credential();
        }
        #endregion Constructors   
        
        #region Private Methods
        /// <summary>
        /// 从Credential的Base64字符串反序列化成CredentialStruct,填充_Credential对象的_credStruct域。
        /// </summary>
        /// <param name="credential"></param>
        private void DeserializeCredentialStruct(string credential)
        {
            try
            {
                byte[] _temp = Convert.FromBase64String(credential);
                _credential.CredSturct = BinarySerializer.Bytes2Struct(_temp);
            }
            catch (Exception)
            { throw; }
        }

        /// <summary>
        /// 从Credential的Base64字符串反序列化成CredentialStruct和SignInInfo。填充_Credential对象的_credStruct和_signInInfo域
        /// </summary>
        /// <param name="credential"></param>
        private void DeserializeCredential(string credential)
        {
            try
            {
                byte[] _temp = Convert.FromBase64String(credential);
                _credential.CredSturct = BinarySerializer.Bytes2Struct(_temp);
                // The same raw bytes are passed again, so the sign-in data is parsed from their
                // payload.
                _credential.GetSignInInfoFromCredential(_temp);
            }
            catch (Exception)
            { throw; }
        }

        /// <summary>
        /// 将 Credential结构转成Base64字符串
        /// </summary>
        /// <param name="cs">Credential结构</param>
        /// <returns>Base64字符串</returns>
        private string SerializationCredentialStruct(CredentialStruct cs)
        {
            try
            {
                byte[] _temp = BinarySerializer.Struct2Bytes(cs);
                return Convert.ToBase64String(_temp, 0, _temp.Length);
            }
            catch (Exception)
            { throw; }
        }
        #endregion Private Methods
        
        #region Public Methods

        /// <summary>
        /// 获取过期时间
        /// </summary>
        /// <param name="credential">Base64String 字符串</param>
        /// <returns>过期的年月日时等</returns>
        public int GetExpirationTime(string credential)
        {
            // -1 comes back only for a null or empty string. Text that is not valid Base64, or
            // decodes to fewer than five bytes, throws to the caller, since every catch here
            // rethrows.
            int expireTime = -1;
            try
            {
                if (String.IsNullOrEmpty(credential))
                    return expireTime;
                DeserializeCredentialStruct(credential);
                expireTime = _credential.CredSturct.ExpireTime;                
            }
            catch (Exception)
            {
                throw;
            }
            return expireTime;
        }
        #endregion Public Methods

    }
}
