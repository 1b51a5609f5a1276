/*
 * Describes one voice clip by type, name, size, URL and ID. All are strings behind plain get/set
 * properties with no checks, and each starts null.
 */
namespace Zenmevio.Client.Mobile.Utility
{
	public class VoiceClip
	{
		public VoiceClip()
		{
		}

		private string _sType;
		public string sType
		{
			get{return _sType;}
			set{_sType=value;}
		}
		
		private string _sName;
		public string sName
		{
			get{return _sName;}
			set{_sName=value;}
		}
		
		private string _sSize;
		public string sSize
		{
			get{return _sSize;}
			set{_sSize=value;}
		}

		private string _sUrl;
		public string sUrl
		{
			get{return _sUrl;}
			set{_sUrl=value;}
		}
		
		private string _sID;
		public string sID
		{
			get{return _sID;}
			set{_sID=value;}
		}
	}
}
