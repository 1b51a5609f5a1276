/*
 * Holds one service id, starting empty, and its status number, starting 0.
 */
namespace Zenmevio.Client.Mobile.Utility
{
    public class SubscribeStatus
    {
        public string Service_id = string.Empty;
        public int Service_status = 0;
    }
}
