/*
 * Holds client settings as public fields with defaults, plus two properties. Engineer mode
 * overrides Mode, so reading Mode returns false whenever IsEngineerMode is true, whatever value
 * was stored.
 */
using System;

namespace Zenmevio.Client.Mobile.Utility
{
	public class ApplicationConfig
	{
		#region member var and property

		public bool Environment = true;
		public bool Mode{
            get {
                if (_IsEngineerMode)
                    return false;
                else return _mode;

            }
            // Setting Mode still stores the value, which Mode returns again once engineer mode is
            // cleared.
            set { _mode = value; }
		}//false-production   true-office
        public bool NET = true; //true-wap false-gprs
		public string MobileNo = "";
		public string Password = null;
        public bool LogGprs = false;
        public bool IsEngineerMode
        {
            get { return _IsEngineerMode; }
            set { _IsEngineerMode = value; }
        }
        public string SmartphoneAdapter = string.Empty;
        public int connguidsleeptime = 1000;
        public int connguidwaittime = 30;
		private bool _mode	= true;
        private bool _IsEngineerMode = false;

		#endregion

	}
}
