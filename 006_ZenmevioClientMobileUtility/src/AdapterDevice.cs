/*
 * Picks the index of the LED used for shake feedback. A value set in ToolsUtility.LedShakeIndex
 * takes priority and is parsed as an integer. When that value is null, the index comes from
 * ToolsUtility.ModelIdentity: three exact identity strings map to 4, 0 and 1, and every other
 * identity gets 1. CheckIsDopodPPC looks at the first character of the identity and at the three
 * characters that start at index 2.
 */
namespace Zenmevio.Client.Mobile.Utility
{
    public class AdapterDevice
    {
        public AdapterDevice() { }

        /// <summary>
        /// int.Parse throws a FormatException when the configured LedShakeIndex is not a valid
        /// integer, so a bad setting fails here instead of falling back to a model-based index.
        /// </summary>
        public static int GetShakeLedNum()
        {
            if (ToolsUtility.LedShakeIndex == null)
            {
                // 新版默认以标识字符串为判断
                if (ToolsUtility.ModelIdentity == "1020080010000")
                {
                    return 4;
                }
                else if (ToolsUtility.ModelIdentity == "1020070010000")
                {
                    return 0;
                }
                else if (ToolsUtility.ModelIdentity == "1030060010000")
                {
                    return 1;
                }
                else if (CheckIsDopodPPC())
                {
                    return 1;
                }
                else
                {
                    return 1;
                }
            }
            else
            {
                // 旧版本如果有值则从配置文件读取
                return int.Parse(ToolsUtility.LedShakeIndex);
            }
        }

        /// <summary>
        /// ModelIdentity must have at least five characters, because Substring(2, 3) reads up to
        /// index 4 and throws ArgumentOutOfRangeException on a shorter string.
        /// </summary>
        private static bool CheckIsDopodPPC()
        {
            string modelidentity1 = ToolsUtility.ModelIdentity.Substring(0, 1);
            if (modelidentity1 == "0")
            {
                return false;    // G2的情况，此时肯定不是定制DOPOD
            }

            // Takes the characters at indexes 2, 3 and 4, so "ab001cd" yields "001" and returns
            // true.
            string modelidentity2 = ToolsUtility.ModelIdentity.Substring(2, 3);
            if (modelidentity2 == "001")
            {
                return true;     // 定制DOPOD的情况
            }

            return false;    // 其它厂商        	
        }
    }
}
