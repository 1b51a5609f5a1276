using System;
using System.Text;

namespace Zenmevio.Client.Net.Http
{
    /// <summary>
    /// Builds the multipart/form-data body of an upload and the URL pieces HttpClient sends.
    /// </summary>
    public class HttpWebRequestHelper
    {
        private readonly string _strBoundary;

        public HttpWebRequestHelper()
        {
            _strBoundary = "----------" + DateTime.Now.Ticks.ToString("x");
        }

        /// <summary>
        /// Content type of a body from CreateFieldData, naming its boundary.
        /// </summary>
        public string ContentType
        {
            get { return "multipart/form-data; boundary=" + _strBoundary; }
        }

        /// <summary>
        /// One part holding the file under the given field name, then the closing boundary.
        /// </summary>
        public byte[] CreateFieldData(string p_strFieldName, string p_strFileName, string p_strContentType, byte[] p_bytFile)
        {
            byte[] bytHead = Encoding.UTF8.GetBytes("--" + _strBoundary + "\r\n"
                + "Content-Disposition: form-data; name=\"" + p_strFieldName + "\"; filename=\"" + p_strFileName + "\"\r\n"
                + "Content-Type: " + p_strContentType + "\r\n\r\n");
            byte[] bytTail = Encoding.UTF8.GetBytes("\r\n--" + _strBoundary + "--\r\n");
            byte[] bytData = new byte[bytHead.Length + p_bytFile.Length + bytTail.Length];
            Buffer.BlockCopy(bytHead, 0, bytData, 0, bytHead.Length);
            Buffer.BlockCopy(p_bytFile, 0, bytData, bytHead.Length, p_bytFile.Length);
            Buffer.BlockCopy(bytTail, 0, bytData, bytHead.Length + p_bytFile.Length, bytTail.Length);
            return bytData;
        }

        /// <summary>
        /// Escapes a query value, e.g. the Base64 credential's '+', '/' and '='.
        /// </summary>
        public static string UrlEncode(string p_strValue)
        {
            return Uri.EscapeDataString(p_strValue);
        }

        /// <summary>
        /// Host (with a port other than the scheme's default) the URL points at.
        /// </summary>
        public static string GetHostByUrl(string p_strUrl)
        {
            return new Uri(p_strUrl).Authority;
        }
    }
}
