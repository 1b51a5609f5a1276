/*
 * Holds process-wide SipcApp, HttpApp and NetClient instances. Each is created on first access,
 * and every later access returns the same instance.
 */
using System;
using System.Timers;

using Zenmevio.Client.Mobile.Utility;
using Zenmevio.Client.Net.App;
using Zenmevio.Client.Net.Http;

namespace Zenmevio.Client.IMCore
{
    public class ManagerInstance
    {
        private static Object _objLocker = new Object();
        private static SipcApp _objSipcAppHelper = null;
        private static HttpApp _objHttpAppHelper = null;
        private static NetClient _objNetClient = null;

        /// <summary>
        /// Private, so the class is used only through its static properties.
        /// </summary>
        private ManagerInstance()
        {
        }

        internal static SipcApp SipcAppHelper
        {
            get
            {
                // The field stays null until this property is first read; the instance is created
                // then.
                if (_objSipcAppHelper == null) _objSipcAppHelper = new SipcApp();
                return ManagerInstance._objSipcAppHelper;
            }
        }

        internal static HttpApp HttpAppHelper
        {
            get
            {
                if (_objHttpAppHelper == null) _objHttpAppHelper = new HttpApp();
                return ManagerInstance._objHttpAppHelper;
            }
        }

        public static NetClient IMCoreNetClient
        {
            get
            {
                if (_objNetClient == null) _objNetClient = new NetClient();
                return ManagerInstance._objNetClient;
            }
        }
    }
}
