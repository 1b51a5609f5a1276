/*
 * Wraps native Windows CE calls for two jobs: turning the backlight on by signalling a named
 * system event, and holding off idle power-saving. KeepAwake blocks its caller in a loop until
 * DisableKeepAwake clears the shared static flag.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Zenmevio.Client.Mobile.Utility
{
    public class BackLight
    {
        /// <summary>
        /// Imports的C#声明导出函数
        /// SetSystemIdleTimerReset：重置一次计时，使系统在在指定时间后跳过电源保存状态的时间重新计算恢复设定的时间
        /// CreateEvent：生成一个事件
        /// EventModify：改变事件的状态
        /// CloseHanlde：释放指定对象类型的句柄
        /// </summary>
        [System.Runtime.InteropServices.DllImportAttribute("CoreDll.dll")]
        private static extern void SystemIdleTimerReset();


        [DllImport("coredll.dll", SetLastError = true)]
        private static extern IntPtr CreateEvent(IntPtr lpEventAttributes,
        bool bManualReset, bool bInitialState, string lpName);

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern bool EventModify(IntPtr hEvent,
        int ef);


        [DllImport("coredll.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);

        /// <summary>
        /// 背光，通过设置一个事件而实现
        /// </summary>
        public static void SetBackLightEx()
        {
            const int EVENT_SET = 3;


            string eventName = "BackLightChangeEvent";

            // Opening by name returns a handle to the event if it already exists, so the set
            // reaches whatever waits on that name. The false and true arguments ask for auto-reset
            // and an initially signalled state.
            IntPtr hEvent = CreateEvent(IntPtr.Zero, false, true, eventName);

            if (IntPtr.Zero != hEvent)
            {
                EventModify(hEvent, EVENT_SET);

                // The handle is closed right after the set. When the handle is zero, nothing is
                // set or closed.
                CloseHandle(hEvent);
            }
        }


        #region 防止进入待机状态

        public static bool _IsKeepAwake = true;

        public static void KeepAwake()
        {
            // The "staying awake" time is the time the CF runtime thinks 
            // the device is idle in seconds. Max is 65,536 sec (18 hours)
            while (_IsKeepAwake)
            {
                SystemIdleTimerReset();

                // The idle timer is reset once every ten seconds. A cleared flag is noticed only
                // after the current sleep ends, so KeepAwake can return up to about ten seconds
                // after DisableKeepAwake.
                Thread.Sleep(10000);
            }
        }

        //取消防止进入待机状态
        public static void DisableKeepAwake()
        {
            _IsKeepAwake = false;
        }
        #endregion *
    }
}
