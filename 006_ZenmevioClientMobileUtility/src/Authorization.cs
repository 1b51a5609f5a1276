/*
 * Plain holder of a version, a URI and per-item permission settings. Each setting is a
 * BuddyRelationStatus except BuddyMobileChat, which is an IvrRelationStatus. Unset, each holds 0,
 * which is AllDecline in both enums.
 */
namespace Zenmevio.Client.Mobile.Utility
{
    public class Authorization
    {
        public string version;
        public string uri;
        public BuddyRelationStatus identity;
        public BuddyRelationStatus Birthay;
        public BuddyRelationStatus Email;
        public BuddyRelationStatus Business;
        public BuddyRelationStatus PhoneNumber;
        public BuddyRelationStatus Contact;
        public BuddyRelationStatus GlobalAddedMe;
        public IvrRelationStatus BuddyMobileChat;
        public BuddyRelationStatus Presence;       
    }
}
