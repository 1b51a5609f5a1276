/*
 * Reads how many LEDs the device reports and lights one for half a second. SetLedStatus writes the
 * requested state to the LED number from AdapterDevice.GetShakeLedNum. It then starts a thread
 * that, 500 ms later, writes state 0 to that same number, turning it off.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Zenmevio.Client.Mobile.Utility
{
    public class Led
    {
        public enum LedState
        {
            Off,
            On,
            Blink
        };

        internal struct NLED_COUNT_INFO
        {
            public UInt32 cLeds;
        }

        internal struct NLED_SUPPORTS_INFO
        {
            public UInt32 LedNum;
            public Int32 lCycleAdjust;
            public bool fAdjustTotalCycleTime;
            public bool fAdjustOnTime;
            public bool fAdjustOffTime;
            public bool fMetaCycleOn;
            public bool fMetaCycleOff; 
        }

        internal struct NLED_SETTINGS_INFO
        {
            public Int32 LedNum;
            public Int32 OffOnBlink;
            public Int32 TotalCycleTime;
            public Int32 OnTime;
            public Int32 OffTime;
            public Int32 MetaCycleOn;
            public Int32 MetaCycleOff;
        }

        private const int NLED_COUNT_INFO_ID		= 0;
        private const int NLED_SUPPORTS_INFO_ID		= 1;
        private const int NLED_SETTINGS_INFO_ID		= 2;

        /// <summary>
        /// Both imports bind the same native NLedGetDeviceInfo, and the ID argument picks which
        /// structure it fills. ID 0 must therefore go with NLED_COUNT_INFO and ID 1 with
        /// NLED_SUPPORTS_INFO.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "NLedGetDeviceInfo", SetLastError=true)] 
        private static extern bool NLedGetDeviceCount(short nID, ref NLED_COUNT_INFO pOutput); 
        [DllImport("coredll.dll", EntryPoint = "NLedGetDeviceInfo", SetLastError=true)] 
        private static extern bool NLedGetDeviceSupports(short nID, ref NLED_SUPPORTS_INFO pOutput); 
        [DllImport("coredll.dll", SetLastError=true)] 
        private static extern bool NLedSetDevice(short nID, ref NLED_SETTINGS_INFO pOutput);

        private int m_count;

        public Led()
        {
            NLED_COUNT_INFO ledInfo = new NLED_COUNT_INFO();

            if (NLedGetDeviceCount(NLED_COUNT_INFO_ID, ref ledInfo) == false)
            {
            }

            // ledInfo starts zeroed, so if the call fills nothing, Count is 0. The unsigned count
            // is cast to int.
            m_count = (int)ledInfo.cLeds;
        }

        public int Count
        {
            get
            {
                return(m_count);
            }
        }

        public void SetLedStatus(int led, Led.LedState newState)
        {
            NLED_SETTINGS_INFO ledInfo = new NLED_SETTINGS_INFO();
			ledInfo.LedNum = AdapterDevice.GetShakeLedNum();
            // LedState's declared order gives Off 0, On 1 and Blink 2, the numbers written here.
            ledInfo.OffOnBlink = (int)newState;

            bool bIsSet = NLedSetDevice(NLED_SETTINGS_INFO_ID, ref ledInfo);

            // Each call starts its own thread, so two calls within 500 ms each schedule their own
            // switch-off.
            Thread thread = new Thread(new ThreadStart(StopValidate));

            thread.Start();            
        }

        private void StopValidate()
        {
            Thread.Sleep(500);

            NLED_SETTINGS_INFO ledInfo = new NLED_SETTINGS_INFO();
            ledInfo.LedNum = AdapterDevice.GetShakeLedNum();
            // 0 is LedState.Off.
            ledInfo.OffOnBlink = 0;

            bool bIsSet = NLedSetDevice(NLED_SETTINGS_INFO_ID, ref ledInfo);
        }
    }
}
