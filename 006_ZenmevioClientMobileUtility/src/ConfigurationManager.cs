using System;
using System.Xml;
using System.Runtime.InteropServices;

namespace Zenmevio.Client.Mobile.Utility
{
	/// <summary>
	/// Static-only wrapper around DMProcessConfigXML.
	/// </summary>
	public class ConfigurationManager
	{
		[DllImport("aygshell.dll", SetLastError = true)]
		extern static Int32 DMProcessConfigXML(
			string pszWXMLin,
			ConfigXmlFlags dwFlags,
			ref IntPtr ppszwXMLout);

		[DllImport("coredll.dll", SetLastError = true)]
		extern static void free(
			IntPtr ptr);

		/// <summary>
		/// Prevents a default instance of the ConfigurationManager class from being created.
		/// </summary>
		private ConfigurationManager()
		{}

		/// <summary>
		/// XML configurations a Pocket PC Windows Mobile-based device through its CSPs and 
		/// configuration service providers (CPs).
		/// </summary>
		/// <param name="xmlIn">A well-formed XML block.</param>
		/// <param name="flags">Controls how the data is processed by the OEM.</param>
		/// <returns>XML data returned by the end-point CSP indicating its result.</returns>
		public static string ProcessConfigXml(string xmlIn, ConfigXmlFlags flags)
		{
			IntPtr outPtr = IntPtr.Zero;
			// Any result other than success throws, with the code shown in hex.
			Int32 ret = DMProcessConfigXML(xmlIn, flags, ref outPtr);
			if (ret != (Int32)ErrorResult.ERROR_SUCCESS)
				throw new ExternalException("Error " + ret.ToString("X"));

			string xmlOut = string.Empty;
			try
			{
                // Copies the UTF-16, null-terminated reply before the native buffer is released
                // with free.
                xmlOut = Marshal.PtrToStringUni(outPtr);
			}
			finally
			{
				free(outPtr);
			}

			return xmlOut;
		}

		/// <summary>
		/// XML configurations a Pocket PC Windows Mobile-based device.
		/// </summary>
		/// <param name="xmlIn">A well-formed XML block.</param>
		/// <param name="flags">Controls how the data is processed by the OEM.</param>
		/// <returns>XML data returned by the end-point CSP indicating its result.</returns>
        public static XmlDocument ProcessConfigXml(XmlDocument xmlIn, ConfigXmlFlags flags)
        {
            // Round-trips through a string. LoadXml throws if the reply is not well-formed XML.
            string xmlOut = ProcessConfigXml(xmlIn.OuterXml, flags);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xmlOut);
            return doc;
        }
	}
}
