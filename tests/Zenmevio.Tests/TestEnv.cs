using System;
using System.Threading;
using Zenmevio.Client.Mobile.Utility;

namespace Zenmevio.Tests
{
    static class TestEnv
    {
        /// <summary>The program reads its application config at start; code that logs needs it.</summary>
        public static void EnsureAppConfig()
        {
            if (ToolsUtility._AppConfig == null)
                new ApplicationConfiguration().ReadConfig();
        }

        /// <summary>Polls until a condition holds; the code under test writes files on the thread pool.</summary>
        public static bool Until(Func<bool> condition, int milliseconds = 5000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!condition())
            {
                if (DateTime.Now > end) return false;
                Thread.Sleep(20);
            }
            return true;
        }
    }
}
