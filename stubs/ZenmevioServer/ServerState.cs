// Stand-in for the IM service the client talks to: the service's state, in memory, seeded from
// users.xml (users, buddies, groups, blacklists, permissions, PG groups with their portraits drawn
// in the colour given) and data.xml (news, group categories, general info, address-book fields,
// config sections, app update) beside it.
// Both sides (HTTP and SIPC) read and change it under lock(state).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Xml;
using Zenmevio.Client.Mobile.Utility;

namespace ZenmevioServer
{
    public class Buddy
    {
        public string Uri, LocalName, GroupIds;
        /// <summary>"1" accepted (the buddies in users.xml), "0" asked and waiting, "2" declined.</summary>
        public string Relation = "1", OnlineNotify = "1";
        /// <summary>The owner's own notes on this buddy (SetBuddyInfo), under the profile's wire names.</summary>
        public Dictionary<string, string> Info = new Dictionary<string, string>();
    }

    public class BuddyGroup
    {
        public string Id, Name;
    }

    public class OfflineMessage
    {
        public string FromUri, ToUri, ContentType, Text;
        public DateTime Date;
    }

    public class PgGroup
    {
        public string Uri, Name, Category, Intro;
        /// <summary>Who may join: "1" anyone at once, "2" applicants wait for approval.</summary>
        public string Validate = "1";
        /// <summary>Member uri to role (1 owner, 2 manager, 3 member, 4 applicant).</summary>
        public Dictionary<string, string> Members = new Dictionary<string, string>();
        public byte[] Portrait;
    }

    public class StoredFile
    {
        public string ContentType, OwnerUri;
        public byte[] Data;
    }

    public class User
    {
        public string Number, Sid, Uri, Password;
        /// <summary>Profile attributes under their wire names (nickname, impresa, gender, portrait-crc, ...).</summary>
        public Dictionary<string, string> Profile = new Dictionary<string, string>();
        public int ProfileVersion = 1, ContactVersion = 1, PermissionVersion = 1;
        /// <summary>Presence code while logged in (400 online, 600 busy, 100 away), extended type and SMS status.</summary>
        public string Presence = "0", ExtendPresence = "", SmsStatus = "0.0:0:0";
        public List<string> Phrases = new List<string>();
        public List<string> Services = new List<string>();
        /// <summary>Add-buddy requests waiting for this user's answer: requester uri to its message.</summary>
        public Dictionary<string, string> Applications = new Dictionary<string, string>();
        public byte[] Portrait;
        public string PortraitType;
        public List<BuddyGroup> Groups = new List<BuddyGroup>();
        public List<Buddy> Buddies = new List<Buddy>();
        public List<string> Blacklist = new List<string>();
        public Dictionary<string, string> Permissions = new Dictionary<string, string>();
        /// <summary>Per-contact permissions: contact uri to "identity=1;phone=0;...;".</summary>
        public Dictionary<string, string> ContactPermissions = new Dictionary<string, string>();
        public List<OfflineMessage> OfflineMessages = new List<OfflineMessage>();
        /// <summary>Address-book contacts, attributes under their wire names; a backup in progress collects in PendingAddressBook.</summary>
        public List<Dictionary<string, string>> AddressBook = new List<Dictionary<string, string>>();
        public List<Dictionary<string, string>> PendingAddressBook = new List<Dictionary<string, string>>();
        public string AddressBookSession;
        /// <summary>The credential last issued at sign-in (Base64) and when it expires.</summary>
        public string Credential;
        public DateTime CredentialExpiry;
        /// <summary>Sign-ins answered for this user.</summary>
        public int SignIns;
    }

    public class ServerState
    {
        public string Domain;
        public IPEndPoint HttpEndPoint, SipcEndPoint;
        /// <summary>The SIPC side serving this state, which tells users of what the HTTP side changes.</summary>
        public SipcService Sipc;
        public readonly List<User> Users = new List<User>();
        public readonly List<PgGroup> PgGroups = new List<PgGroup>();
        /// <summary>Multi-party chats (sip:TG&lt;n&gt;@domain), while they have members.</summary>
        public readonly List<PgGroup> TempGroups = new List<PgGroup>();
        public readonly Dictionary<int, StoredFile> Files = new Dictionary<int, StoredFile>();
        /// <summary>The catalogue data file (root element data).</summary>
        public XmlElement Data;
        private int _intNextSid;

        /// <summary>
        /// Reads the users file and the data file data.xml in the same folder.
        /// </summary>
        public static ServerState Load(string p_strUsersFile, IPEndPoint p_objHttp, IPEndPoint p_objSipc)
        {
            var state = new ServerState { HttpEndPoint = p_objHttp, SipcEndPoint = p_objSipc };
            var users = new XmlDocument();
            users.Load(p_strUsersFile);
            state.Domain = users.DocumentElement.GetAttribute("domain");
            foreach (XmlElement u in users.DocumentElement.SelectNodes("user"))
            {
                User user = state.AddUser(u.GetAttribute("number"), u.GetAttribute("sid"));
                user.Password = u.GetAttribute("password");
                user.Profile["nickname"] = u.GetAttribute("nickname");
                foreach (XmlElement g in u.SelectNodes("group"))
                    user.Groups.Add(new BuddyGroup { Id = g.GetAttribute("id"), Name = g.GetAttribute("name") });
                foreach (XmlElement b in u.SelectNodes("buddy"))
                    user.Buddies.Add(new Buddy { Uri = state.UriOf(b.GetAttribute("sid")), LocalName = b.GetAttribute("local-name"), GroupIds = b.GetAttribute("groups") });
                foreach (XmlElement b in u.SelectNodes("blacklist"))
                    user.Blacklist.Add(state.UriOf(b.GetAttribute("sid")));
                foreach (XmlElement p in u.SelectNodes("permission"))
                    user.Permissions[p.GetAttribute("name")] = p.GetAttribute("value");
            }
            foreach (XmlElement g in users.DocumentElement.SelectNodes("pg-group"))
            {
                var pg = new PgGroup { Uri = "sip:PG" + g.GetAttribute("id") + "@" + state.Domain, Name = g.GetAttribute("name"), Category = g.GetAttribute("category"), Intro = g.GetAttribute("intro") };
                if (g.HasAttribute("validate"))
                    pg.Validate = g.GetAttribute("validate");
                if (g.HasAttribute("portrait"))
                    pg.Portrait = HttpService.Png(16, 16, g.GetAttribute("portrait"));
                foreach (XmlElement m in g.SelectNodes("member"))
                    pg.Members[state.UriOf(m.GetAttribute("sid"))] = m.GetAttribute("role");
                state.PgGroups.Add(pg);
            }
            var data = new XmlDocument();
            data.Load(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(p_strUsersFile)), "data.xml"));
            state.Data = data.DocumentElement;
            return state;
        }

        public string UriOf(string p_strSid)
        {
            return "sip:" + p_strSid + "@" + Domain + ";p=1";
        }

        /// <summary>
        /// A new user with the given sid, or the next free one when the sid is empty.
        /// </summary>
        public User AddUser(string p_strNumber, string p_strSid)
        {
            if (string.IsNullOrEmpty(p_strSid))
                p_strSid = _intNextSid.ToString();
            _intNextSid = Math.Max(_intNextSid, int.Parse(p_strSid) + 1);
            var user = new User { Number = p_strNumber, Sid = p_strSid, Uri = UriOf(p_strSid) };
            user.Profile["nickname"] = "";
            Users.Add(user);
            return user;
        }

        public User UserByNumber(string p_strNumber)
        {
            return Users.Find(u => u.Number == p_strNumber);
        }

        /// <summary>
        /// The user of a sip uri, or of a "tel:" mobile number.
        /// </summary>
        public User UserByUri(string p_strUri)
        {
            if (p_strUri != null && p_strUri.StartsWith("tel:"))
                return UserByNumber(p_strUri.Substring(4));
            string sid = SipcCodeDefine.getSidFromUri(p_strUri);
            return Users.Find(u => u.Sid == sid);
        }

        /// <summary>
        /// The user a credential was issued to, while it has not expired; null otherwise.
        /// </summary>
        public User UserByCredential(string p_strCredential)
        {
            return Users.Find(u => u.Credential != null && u.Credential == p_strCredential && u.CredentialExpiry > DateTime.UtcNow);
        }
    }
}
