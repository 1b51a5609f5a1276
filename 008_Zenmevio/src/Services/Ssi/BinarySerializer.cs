/*
 * Converts sign-in data and credentials to and from flat byte arrays. A SignInInfo becomes an
 * 18-byte header of nine ushort lengths, the total first and then one per field. The fields follow
 * in a fixed order: user type name, URI, domain, IP, mobile number, sign-in ticks, time-out ticks
 * and SID, and GetSignInInfoStruct reads them back in that order using the header. A
 * CredentialStruct becomes one flag byte, four expiry bytes and the encrypted data. The Copy
 * helpers write at a position and return the next free one, and the Get helpers read and advance a
 * ref position, so each call feeds the next.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Zenmevio.Services.Ssi
{
    /// <summary>
    /// 二进制序列化类，支持C#和C++
    /// </summary>
    public partial class BinarySerializer
    {
        #region private static method
        /// <summary>
        /// 将字符串拼接到指定位置的本地字节流内, data为空时直接返回原位置。
        /// </summary>
        /// <param name="buf"></param>
        /// <param name="statpos"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        private static int CopyString(byte[] buf, int statpos, string data)
        {
            // A null or empty string writes nothing and has a header length of 0, so it reads back
            // as an empty string.
            if (data == null)
                return statpos;
            if (data.Length < 1)
                return statpos;
            // The caller must have sized buf for these bytes; writing past its end throws
            // IndexOutOfRangeException.
            byte[] astemp = Encoding.UTF8.GetBytes(data);
            for (int i = 0; i < astemp.Length; i++)
            {
                buf[statpos++] = astemp[i];
            }
            return statpos;
        }

        /// <summary>
        /// 将Long长整形拼接到指定位置的本地字节流 
        /// </summary>
        /// <param name="buf"></param>
        /// <param name="statpos"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        private static int CopyLong(byte[] buf, int statpos, long data)
        {
            byte[] astemp = ToByte(data);
            for (int i = 0; i < astemp.Length; i++)
            {
                buf[statpos++] = astemp[i];
            }
            return statpos;
        }
        /// <summary>
        /// 将unsigned short 无符号短整型加入到指定位置的本地字节流
        /// </summary>
        /// <param name="buf"></param>
        /// <param name="statpos"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        private static int CopyUshort(byte[] buf, int statpos, ushort data)
        {
            byte[] astemp = ToByte(data);
            for (int i = 0; i < astemp.Length; i++)
            {
                buf[statpos++] = astemp[i];
            }
            return statpos;
        }
        /// <summary>
        /// 将Int整型加入到指定位置的本地字节流
        /// </summary>
        /// <param name="buf"></param>
        /// <param name="statpos"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        private static int CopyInt(byte[] buf, int statpos, int data)
        {
            byte[] astemp = ToByte(data);
            for (int i = 0; i < astemp.Length; i++)
            {
                buf[statpos++] = astemp[i];
            }
            return statpos;
        }

        /// <summary>
        /// 获取相应的字符串结构
        /// </summary>
        /// <param name="buf"></param>
        /// <param name="size"></param>
        /// <param name="startPos"></param>
        /// <returns></returns>
        private static string GetStrItems(byte[] buf, ushort size, ref int startPos)
        {
            // A zero length leaves startPos where it is, matching CopyString, which writes
            // nothing.
            if (size < 1)
                return string.Empty;
            byte[] _temp = new byte[size];
            for (ushort i = 0; i < size; i++)
            {
                _temp[i] = buf[startPos + i];
            }
            startPos += size;
            return Encoding.UTF8.GetString(_temp, 0, _temp.Length);
        }
        /// <summary>
        /// 获取相应的长整型类型
        /// </summary>
        /// <param name="buf"></param>
        /// <param name="size"></param>
        /// <param name="startPos"></param>
        /// <returns></returns>
        private static long GetLongItems(byte[] buf, ushort size, ref int startPos)
        {
            // A zero length gives 0 ticks, which GetSignInInfoStruct turns into DateTime.MinValue.
            if (size < 1)
                return 0;
            byte[] _temp = new byte[size];
            for (ushort i = 0; i < size; i++)
            {
                _temp[i] = buf[startPos + i];
            }
            startPos += size;
            return ToLong(_temp);
        }

        /// <summary>
        /// 获取字符串的长度 含有1个Int 用于存储实际长度
        /// </summary>
        /// <param name="buf"></param>
        /// <returns></returns>
        private static ushort[] GetLengthHead(byte[] buf)
        {
            // Reads the first 18 bytes as nine two-byte values: index 0 is the total from
            // GetSignInInfoLen, and 1 to 8 are the field lengths.
            ushort[] _length = new ushort[9];//获取9个
            int startPos = 0;
            int j = 0;
            byte[] _temp = new byte[2];
            for (j = 0; j < 9; j++)//2*9=18
            {
                _temp[0] = buf[startPos++];
                _temp[1] = buf[startPos++];
                _length[j] = ToUshort(_temp);
            }
            return _length;
        }
        #endregion private static method

        #region public static method
        #region SignInInfo struct
        /// <summary>
        /// 字符串转成序列化Struct
        /// </summary>
        /// <param name="buf"></param>
        /// <returns></returns>
        public static SignInInfo GetSignInInfoStruct(byte[] buf)
        {
            SignInInfo _temp = new SignInInfo();
            ushort[] _length = GetLengthHead(buf);
            // Field data starts right after the header, and i starts at 1 to skip the total.
            int startPos = 18;//ushort * 9
            int i = 1;
            string _userType = string.Empty;
            string _userUri = string.Empty;
            string _domain = string.Empty;
            string _userIp = string.Empty;
            string _userMobile = string.Empty;
            long _signInTime = 0;
            long _signInTimeOut = 0;
            string _userSid = string.Empty;
            // The user type is written by its enum name.
            _userType = GetStrItems(buf, _length[i++], ref startPos);//1
            // Enum.Parse throws for text that is neither a member name nor a number, so a
            // zero-length type field fails here.
            _temp.UserType = (SSIUserType)Enum.Parse(typeof(SSIUserType), _userType);
            _userUri = GetStrItems(buf, _length[i++], ref startPos);//2
            _temp.UserUri = _userUri;
            _domain = GetStrItems(buf, _length[i++], ref startPos);//3
            _temp.Domain = _domain;
            _userIp = GetStrItems(buf, _length[i++], ref startPos);//4
            _temp.UserIp = _userIp;
            _userMobile = GetStrItems(buf, _length[i++], ref startPos);//5
            _temp.UserMobileNo = _userMobile;
            _signInTime = GetLongItems(buf, _length[i++], ref startPos);//6
            _temp.SignInTime = new DateTime(_signInTime);
            _signInTimeOut = GetLongItems(buf, _length[i++], ref startPos);//7
            _temp.SignInTimeOut = new DateTime(_signInTimeOut);
            _userSid = GetStrItems(buf, _length[i++], ref startPos);//8
            _temp.UserSid = _userSid;
            return _temp;
        }

        /// <summary>
        /// 将结构转成字节流
        /// </summary>
        /// <param name="signIn"></param>
        /// <returns></returns>
        public static byte[] GetSignInInfoString(SignInInfo signIn)
        {
            SignInInfo _signInfo = signIn;
            int _statpos = 0;
            int i = 0;
            ushort[] _lenUshort = signIn.GetSignInInfoLen();
            // Size is the field total plus the header. Example: type WebUser (7 bytes), a
            // one-character URI, three empty strings, two 8-byte tick values and an empty SID give
            // a total of 24 and a 42-byte array.
            byte[] _temp = new byte[_lenUshort[0] + 18];
            for (i = 0; i < _lenUshort.Length; i++)
            {
                // Writes all nine lengths, including the total at index 0, into bytes 0 to 17.
                _statpos = CopyUshort(_temp, _statpos, _lenUshort[i]);//18
            }
            // This write order must match the read order in GetSignInInfoStruct.
            _statpos = CopyString(_temp, _statpos, _signInfo.UserType.ToString());
            _statpos = CopyString(_temp, _statpos, _signInfo.UserUri);
            _statpos = CopyString(_temp, _statpos, _signInfo.Domain);
            _statpos = CopyString(_temp, _statpos, _signInfo.UserIp);
            _statpos = CopyString(_temp, _statpos, _signInfo.UserMobileNo);
            _statpos = CopyLong(_temp, _statpos, _signInfo.SignInTime.Ticks);
            _statpos = CopyLong(_temp, _statpos, _signInfo.SignInTimeOut.Ticks);
            _statpos = CopyString(_temp, _statpos, _signInfo.UserSid);

            return _temp;
        }
        #endregion SignInInfo struct

        #region CredentailStruct struct
        /// <summary>
        /// 将Credential结构转成Credential二进制流
        /// </summary>
        /// <param name="cs"></param>
        /// <returns></returns>
        public static byte[] Struct2Bytes(CredentialStruct cs)
        {
            // One byte for Flag, four for the int ExpireTime, plus the payload length; a null
            // EncryptedData throws here.
            int total = System.Runtime.InteropServices.Marshal.SizeOf(cs.Flag) + System.Runtime.InteropServices.Marshal.SizeOf(cs.ExpireTime) + cs.EncryptedData.Length;
            if (total < 1)
                return null;
            int startPos = 0;
            int i = 0;
            byte[] data = new byte[total];
            data[startPos] = cs.Flag;
            byte[] temp = ToByte(cs.ExpireTime);
            for (i = 0; i < temp.Length; i++)
            {
                // Pre-increment puts the expiry in bytes 1 to 4 after the flag at byte 0; the
                // increment after the loop moves to byte 5, where the payload starts.
                data[++startPos] = temp[i];
            }
            startPos++;
            Array.Copy(cs.EncryptedData, 0, data, startPos, cs.EncryptedData.Length);
            startPos += cs.EncryptedData.Length;
            return data;
        }

        /// <summary>
        /// 将CredentialStruct二进制流转成Credential对象
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static CredentialStruct Bytes2Struct(byte[] bytes)
        {
            // Reverses Struct2Bytes: the flag comes from byte 0, ExpireTime from bytes 1 to 4 and
            // the payload from byte 5 to the end. Example: a 12-byte input gives a 7-byte
            // EncryptedData. Exactly five bytes give an empty payload, and a shorter input throws.
            int _Total = bytes.Length;
            int _StatPos = 0;
            int i = 0;
            int j = 0;
            CredentialStruct cs = new CredentialStruct();
            cs.Flag = bytes[0];
            cs.ExpireTime = 0;
            j = Marshal.SizeOf(cs.ExpireTime);
            byte[] temp = new byte[j];
            for (i = 1; i <= j; i++)
            {
                temp[i - 1] = bytes[i];
            }
            cs.ExpireTime = ToInt(temp);
            // Payload length is what remains after the flag and the four expiry bytes.
            i = _Total - j - 1;
            byte[] _temp2 = new byte[i];
            for (j = 5; j < i + 5; j++)
            {
                _temp2[j - 5] = bytes[j];
            }
            cs.EncryptedData = _temp2;
            return cs;
        }
        #endregion CredentailStruct struct
        #endregion public static method
    }
}
