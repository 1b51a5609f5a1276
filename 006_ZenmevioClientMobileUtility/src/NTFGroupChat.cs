/*
 * Holds a group, a URI and an InOrOut flag for a group chat notification.
 */
namespace Zenmevio.Client.Mobile.Utility
{
    public class NTFGroupChat
    {
        public bool InOrOut;
        public string group;
        public string uri;
    }
}
