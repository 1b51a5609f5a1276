/*
 * Holds one added-contact notification, with its current and previous delta numbers and the
 * contact fields, all kept as strings.
 */
namespace Zenmevio.Client.Mobile.Utility
{
    public class NTFAddContact
    {
        public string CurrentDeltaNumber;
        public string PreviousDeltaNumber;
        public string URI;
        public string Name;
        public string Groups;
        public string Subscribed;
        public string ExternalURI;
    }
}
