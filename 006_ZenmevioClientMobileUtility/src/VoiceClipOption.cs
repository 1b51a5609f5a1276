/*
 * Holds voice clip options as three unparsed strings (types, maximum size and modes), each null
 * until it is set.
 */
namespace Zenmevio.Client.Mobile.Utility
{
	public class VoiceClipOption
	{
		private string _sMaxSize;
		private string _sTypes;
		private string _sModes;
		public VoiceClipOption()
		{
		}
		public string Types
		{
			set{_sTypes=value;}
			get{return _sTypes;}
		}
		public string MaxSize
		{
			set{_sMaxSize=value;}
			get{return _sMaxSize;}
		}
		public string Modes
		{
			set{_sModes=value;}
			get{return _sModes;}
		}
	}
}
