using System;
using System.Text;

namespace Zenmevio.Client.Mobile.Utility
{
    /// <summary>
    /// Byte helpers for the MCP frames: UTF-8 strings ended by a 0x00 byte, a hex dump for logs
    /// and the reason phrase of a status code.
    /// </summary>
    public class CommonTools
    {
        public static byte[] GetBytes(string p_strValue)
        {
            return Encoding.UTF8.GetBytes(p_strValue == null ? string.Empty : p_strValue);
        }

        /// <summary>
        /// Reads from p_intIndex up to the 0x00 terminator (or the end of the buffer) and leaves
        /// p_intIndex just past the terminator.
        /// </summary>
        public static string GetString(byte[] p_byeArrBuffer, ref int p_intIndex)
        {
            int intEnd = Array.IndexOf(p_byeArrBuffer, (byte)0, p_intIndex);
            if (intEnd < 0)
                intEnd = p_byeArrBuffer.Length;
            string strResult = Encoding.UTF8.GetString(p_byeArrBuffer, p_intIndex, intEnd - p_intIndex);
            p_intIndex = intEnd + 1;
            return strResult;
        }

        public static string McpBinArrayToString(byte[] p_byeArrBuffer)
        {
            return p_byeArrBuffer == null ? string.Empty : McpBinArrayToString(p_byeArrBuffer, 0, p_byeArrBuffer.Length);
        }

        public static string McpBinArrayToString(byte[] p_byeArrBuffer, int p_intStart, int p_intLength)
        {
            if (p_byeArrBuffer == null || p_intLength <= 0)
                return string.Empty;
            return BitConverter.ToString(p_byeArrBuffer, p_intStart, p_intLength).Replace('-', ' ');
        }

        public static string GetReasonPhrase(int p_intStatusCode)
        {
            switch (p_intStatusCode)
            {
                case 100: return "Trying";
                case 180: return "Ringing";
                case 200: return "OK";
                case 202: return "Accepted";
                case 400: return "Bad Request";
                case 401: return "Unauthorized";
                case 403: return "Forbidden";
                case 404: return "Not Found";
                case 405: return "Method Not Allowed";
                case 408: return "Request Timeout";
                case 480: return "Temporarily Unavailable";
                case 481: return "Call Does Not Exist";
                case 486: return "Busy Here";
                case 487: return "Request Terminated";
                case 500: return "Server Internal Error";
                case 503: return "Service Unavailable";
                case 504: return "Server Timeout";
                default: return p_intStatusCode < 300 ? "OK" : "Error";
            }
        }
    }
}
