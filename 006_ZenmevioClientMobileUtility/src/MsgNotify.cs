/*
 * Gives static helpers for alerting the user: a system beep through MessageBeep, a query of
 * vibration capabilities, and ShakePlay. ShakePlay lights the backlight, starts the device
 * vibrating and hands stopping to a background thread. ShakeStopThread sleeps 500 ms and then
 * calls VibrateStop, so each successful ShakePlay gives about half a second of vibration.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading ;

namespace Zenmevio.Client.Mobile.Utility
{
	/// <summary>
	/// 消息振动类。
	/// </summary>
	
	public  class MsgNotify
	{
		public enum VibrationCapabilities
		{
			Amplitude = 0,
			Frequency
		};


	

		#region 用于振动提示的API接口
		/// <summary>
		/// Bound under the name VibratePlay to the native Vibrate export.
		/// </summary>
		[DllImport("aygshell.dll", EntryPoint = "Vibrate", SetLastError=true)]
		private static extern int
			VibratePlay(int cvn, IntPtr rgvn, uint fRepeat, uint dwTimeout);

		[DllImport("aygshell.dll", SetLastError=true)]
		//停止振动
		private static extern int VibrateStop();

		[DllImport("aygshell.dll", SetLastError=true)]
		//获取振动能力
		private static extern int VibrateGetDeviceCaps(VibrationCapabilities caps);
		#endregion 

        #region 用于 声音提示的API接口

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern void MessageBeep(int type);


        /// <summary>
        /// 播放声音
        /// </summary>
        /// <param name="soundType"></param>
        public static void SoundPlay(int soundType)
        {
            MessageBeep(soundType);
        }

        #endregion

		
		public MsgNotify()
		{
		}

		/// <summary>
		/// 获取系统支持的震动特性
		/// </summary>
		/// <param name="caps"></param>
		/// <returns></returns>
		public static int GetDeviceCaps(VibrationCapabilities caps)
		{
			int returnValue = VibrateGetDeviceCaps(caps);
			return (returnValue);
		}

		/// <summary>
		///  播放振动。
		/// </summary>
		public static bool ShakePlay()
		{
            BackLight.SetBackLightEx();

			int returnValue;

            // No note array is given, and repeat and timeout are both passed as uint.MaxValue, so
            // ending the vibration is left to ShakeStopThread.
            returnValue = VibratePlay(0, IntPtr.Zero, uint.MaxValue, uint.MaxValue);

            // A nonzero return is taken as failure, and in that case no stop thread is started.
            if (returnValue != 0)
            {
                return false;
            }
            else
            {
                //启动线程来停止震动
                System.Threading.Thread vibrateStopThread = new Thread(new ThreadStart(ShakeStopThread));
                vibrateStopThread.Start();
                return true;

            }

		}

        //停止震动
        private static void ShakeStopThread()
        {
            //延迟0.5秒
            Thread.Sleep(500);

            //停止震动
            ShakeStop();
        }

		/// <summary>
		/// 停止震动。
		/// </summary>
        private static bool ShakeStop()
		{
			 // As with VibratePlay, only a zero return counts as success.
			 int returnValue = VibrateStop();
			
             if (returnValue != 0)
             {
                 return false;
             }
             else
             {
                 return true;

             }

		}
	}
}
