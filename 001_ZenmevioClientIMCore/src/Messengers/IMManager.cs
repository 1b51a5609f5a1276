/*
 * Declares an empty messenger manager class that has only a parameterless constructor and holds no
 * state.
 */
using System.Timers;

using System.Security.Cryptography;

using Zenmevio.Client.Net.Mcp;
using Zenmevio.Client.Net.App;

using Zenmevio.Client.Mobile.Utility;


namespace Zenmevio.Client.IMCore.Messengers
{
    public class IMManager
    {
        public IMManager()
        {
        }
    }
}
