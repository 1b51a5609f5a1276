/*
 * Keeps an in-memory contact list as three hashtables: buddies and blocked users keyed by contact
 * URI, and groups keyed by group id. Adding a buddy checks the block table and loads a portrait
 * when the buddy has none. For a URI that is already listed, adding merges group ids instead of
 * replacing the entry. Lookups by phone number, SID or group membership scan the buddies one by
 * one. Synchronized wraps an instance in SyncContacts, which shares the same tables and holds the
 * wrapped object's SyncRoot lock around each overridden call.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Zenmevio.Client.Mobile.Utility;

namespace Zenmevio.Client.IMCore
{
    /// <summary>
    /// On its own this type takes no locks: IsSynchronized is false and SyncRoot is the instance
    /// itself, so concurrent callers either lock SyncRoot or use the wrapper returned by
    /// Synchronized.
    /// </summary>
    public class Contacts : IContactsCollection
    {
        /// <summary>
        /// Maps contact URI to UserInfo. The fields are internal so that SyncContacts can point its
        /// own fields at another instance's tables.
        /// </summary>
        internal Hashtable buddyList = new Hashtable(20);
        /// <summary>
        /// Maps group id to Group.
        /// </summary>
        internal Hashtable groupList = new Hashtable(20);
        /// <summary>
        /// Maps contact URI to UserInfo for blocked users. AddBuddy reads this table, so a block
        /// entry added before the buddy changes that buddy's friend type.
        /// </summary>
        internal Hashtable blockList = new Hashtable(20);

        public virtual void Clear()
        {
            buddyList.Clear();
            groupList.Clear();
            blockList.Clear();
        }

        /// <summary>
        /// Ignores null. A new URI is added once, after the block and portrait handling. For a URI
        /// already listed, the existing UserInfo is kept and only gains the group ids from ui that
        /// it lacks; every other field of ui is discarded.
        /// </summary>
        public virtual void AddBuddy(UserInfo ui)
        {
            if (ui != null)
            {
                if (!buddyList.Contains(ui.contact._Uri))
                {
                    // A buddy that is also blocked keeps its former friend type in BlockPrevType
                    // and is shown as WATCHERS.
                    UserInfo ublock = GetBlock(ui.contact._Uri);
                    if (ublock != null)
                    {
                        ui.contact.BlockPrevType = ui.contact._friendsType;
                        ui.contact._friendsType = FriendsType.WATCHERS;
                    }

                    // A portrait is loaded only when the caller did not supply one.
                    if (ui.contact._userFace == null)
                    {
                        string crc = string.Empty;
                        string path = string.Empty;
                        System.Drawing.Image im;
                        im = ToolsUtility.ioManager.LoadPortrait(ui.contact._Uri, out crc, out path);
                        // The stored portrait is used only if the image exists and both its CRC
                        // and its file path are non-blank. Otherwise the gender default is loaded,
                        // its path is written straight into Photo_Path, and PhotoCRC is left
                        // unchanged.
                        if (im != null && crc != null && path != null && crc.Trim().Length > 0 && path.Trim().Length > 0)
                        {
                            ui.contact._userFace = im;
                            ui.Photo_Path = path;
                            ui.PhotoCRC = crc;
                        }
                        else
                        {
                            ui.contact._userFace = ToolsUtility.ioManager.LoadDefaultPortrait(ui.contact._genderType, out ui.Photo_Path);
                        }
                    }

                    // Add cannot meet a duplicate key here, because Contains was checked above.
                    buddyList.Add(ui.contact._Uri, ui);
                }
                else
                {
                    UserInfo old = buddyList[ui.contact._Uri] as UserInfo;
                    // Group ids are kept as one space-separated string. Example: old "1 2" merged
                    // with new "2 3" gives "1 2 3"; the old order is kept and only unseen ids are
                    // appended.
                    if (ui.contact._parentContactListId != old.contact._parentContactListId)
                    {
                        // 合并双方的分组id。
                        string[] oldarr = old.contact._parentContactListId.Split(" ".ToCharArray());
                        string[] newarr = ui.contact._parentContactListId.Split(" ".ToCharArray());
                        if (oldarr == null) oldarr = new string[0];
                        if (newarr == null) newarr = new string[0];
                        ArrayList tarr = new ArrayList(oldarr);
                        foreach (string u in newarr)
                        {
                            if (!tarr.Contains(u))
                                tarr.Add(u);
                        }
                        string[] targetarr = new string[tarr.Count];
                        tarr.CopyTo(targetarr);
                        old.contact._parentContactListId = string.Join(" ", targetarr);
                        oldarr = null;
                        newarr = null;
                        tarr = null;
                    }
                }
            }
        }

        public virtual void AddGroup(Group g)
        {
            if (g != null && !groupList.Contains(g.id))
                groupList.Add(g.id, g);
        }

        public virtual void AddBlock(UserInfo ui)
        {
            if (ui != null && !blockList.Contains(ui.contact._Uri))
                blockList.Add(ui.contact._Uri, ui);
        }

        /// <summary>
        /// Tries the exact URI key first. On a miss with a "tel:" URI, it scans buddies for a
        /// MobileNo equal to the rest of the URI, trimmed, so "tel:123" matches MobileNo "123". A
        /// null uri or no match returns null.
        /// </summary>
        public virtual UserInfo GetBuddy(string uri)
        {
            if (uri != null)
            {
                // The Hashtable indexer yields null for a missing key, so a miss does not throw
                // here.
                UserInfo ui = buddyList[uri] as UserInfo;

                if (ui == null)
                {
                    // 可能是tel的uri
                    foreach (UserInfo u in buddyList.Values)
                    {
                        if (uri.StartsWith("tel:") && u.contact.MobileNo == uri.Remove(0, 4).Trim())
                        {
                            ui = u;
                            break;
                        }
                    }
                }

                return ui;
            }
            else
                return null;
        }

        /// <summary>
        /// Returns the first buddy whose _Sid equals sid. If several buddies share a SID, which one
        /// wins depends on hashtable enumeration order.
        /// </summary>
        public virtual UserInfo GetBuddyBySID(string sid)
        {
            if (sid == null)
                return null;

            UserInfo ui = null;
            foreach (UserInfo u in buddyList.Values)
            {
                if (u.contact._Sid == sid)
                {
                    ui = u;
                    break;
                }
            }
            return ui;
        }

        /// <summary>
        /// Compares MobileNo exactly and without trimming, unlike the tel: fallback in GetBuddy,
        /// which trims.
        /// </summary>
        public virtual UserInfo GetBuddyByPhone(string phone)
        {
            if (phone == null)
                return null;

            UserInfo ui = null;
            foreach (UserInfo u in buddyList.Values)
            {
                if (u.contact.MobileNo == phone)
                {
                    ui = u;
                    break;
                }
            }
            return ui;
        }

        /// <summary>
        /// A null id returns null instead of reaching the Hashtable indexer, which throws on a null
        /// key.
        /// </summary>
        public virtual Group GetGroup(string id)
        {
            if (id != null)
                return groupList[id] as Group;
            else
                return null;
        }

        public virtual UserInfo GetBlock(string uri)
        {
            if (uri != null)
                return blockList[uri] as UserInfo;
            else
                return null;
        }

        /// <summary>
        /// Hashtable.Remove does nothing for an absent key. The null check keeps a null key from
        /// reaching it, since Remove throws on null.
        /// </summary>
        public virtual void RemoveBuddy(string uri)
        {
            if (uri != null)
                buddyList.Remove(uri);
        }

        public virtual void RemoveGroup(string id)
        {
            if (id != null)
                groupList.Remove(id);
        }

        public virtual void RemoveBlock(string uri)
        {
            if (uri != null)
                blockList.Remove(uri);
        }

        /// <summary>
        /// Returns a fresh array each call, so changing the array leaves the table as it is. The
        /// UserInfo objects inside are the same ones the table holds.
        /// </summary>
        public virtual UserInfo[] BuddyArray
        {
            get
            {
                UserInfo[] ret = new UserInfo[buddyList.Count];
                buddyList.Values.CopyTo(ret, 0);
                return ret;
            }
        }

        public virtual Group[] GroupArray
        {
            get
            {
                Group[] ret = new Group[groupList.Count];
                groupList.Values.CopyTo(ret, 0);
                return ret;
            }
        }

        public virtual UserInfo[] BlockArray
        {
            get
            {
                UserInfo[] ret = new UserInfo[blockList.Count];
                blockList.Values.CopyTo(ret, 0);
                return ret;
            }
        }

        /// <summary>
        /// Exposes the live table, so callers can change it directly without going through
        /// AddBuddy's rules.
        /// </summary>
        public virtual Hashtable BuddyList
        {
            get { return buddyList; }
        }

        public virtual Hashtable GroupList
        {
            get { return groupList; }
        }

        public virtual Hashtable BlockList
        {
            get { return blockList; }
        }

        /// <summary>
        /// Returns the first value in hashtable enumeration order, which is not insertion order, or
        /// null when the table is empty.
        /// </summary>
        public virtual UserInfo FirstBuddy
        {
            get
            {
                UserInfo ret = null;
                foreach (UserInfo u in buddyList.Values)
                {
                    ret = u;
                    break;
                }
                return ret;
            }
        }

        public virtual Group FirstGroup
        {
            get
            {
                Group ret = null;
                foreach (Group u in groupList.Values)
                {
                    ret = u;
                    break;
                }
                return ret;
            }
        }

        public virtual int BuddyCount
        {
            get { return buddyList.Count; }
        }

        public virtual int GroupCount
        {
            get { return groupList.Count; }
        }

        public virtual int BlockCount
        {
            get { return blockList.Count; }
        }

        /// <summary>
        /// 根据指定的分组id返回属于这个分组的所有好友
        /// </summary>
        public virtual ArrayList GetBuddyByGroup(string id)
        {
            ArrayList al = new ArrayList();
            string[] gparent;
            foreach (UserInfo ui in buddyList.Values)
            {
                // Buddies with an empty group string are skipped. Otherwise each space-separated
                // id is compared exactly, and the break stops a buddy from being added twice if
                // its string repeats the id.
                if (ui.contact._parentContactListId != "")
                {
                    gparent = ui.contact._parentContactListId.Split(" ".ToCharArray());
                    foreach (string cur_gid in gparent)
                    {
                        if (cur_gid == id)
                        {
                            al.Add(ui);
                            break;
                        }
                    }
                }
            }
            return al;
        }

        public virtual bool IsSynchronized
        {
            get { return false; }
        }

        public virtual object SyncRoot
        {
            get { return this; }
        }

        /// <summary>
        /// Shortcut for the static overload. It throws if this instance is already a SyncContacts.
        /// </summary>
        public Contacts Synchronized()
        {
            return Synchronized(this);
        }

        public static Contacts Synchronized(Contacts c)
        {
            if (c == null)
                throw new ArgumentNullException("c");

            // Only the exact SyncContacts type is refused, which stops a wrapper from being
            // wrapped again.
            if (c.GetType() == typeof(SyncContacts))
                throw new InvalidOperationException("Contacts reference is already synchronized");

            return new SyncContacts(c);
        }

        public static IContactsCollection Synchronized(IContactsCollection icc)
        {
            if (icc == null)
                throw new ArgumentNullException("icc");

            if (icc.GetType() == typeof(SyncContacts))
                throw new InvalidOperationException("Contacts reference is already synchronized");

            return new SyncContacts(icc);
        }
    }

    /// <summary>
    /// Each overridden member locks the wrapped collection's SyncRoot, then runs the base logic.
    /// The tables are shared with the wrapped Contacts, so writes made through either object are
    /// seen by both.
    /// </summary>
    internal sealed class SyncContacts : Contacts
    {
        private object syncRoot;
        private object contacts;

        internal SyncContacts(IContactsCollection icc)
        {
            contacts = icc;
            // The wrapper locks the wrapped object's SyncRoot, not itself, so code that locks the
            // original's SyncRoot also excludes calls made through the wrapper.
            syncRoot = icc.SyncRoot;
            Contacts c = icc as Contacts;
            if (c != null)
            {
                // References are assigned, so both objects work on the same three tables. If the
                // argument is not a Contacts, the wrapper keeps the empty tables created by its
                // base field initializers.
                buddyList = c.buddyList;
                groupList = c.groupList;
                blockList = c.blockList;
            }
        }

        public override void Clear()
        {
            lock (syncRoot)
                base.Clear();
        }

        public override void AddBuddy(UserInfo ui)
        {
            lock (syncRoot)
                base.AddBuddy(ui);
        }

        public override void AddGroup(Group g)
        {
            lock (syncRoot)
                base.AddGroup(g);
        }

        public override void AddBlock(UserInfo ui)
        {
            lock (syncRoot)
                base.AddBlock(ui);
        }

        public override UserInfo GetBuddy(string uri)
        {
            lock (syncRoot)
                return base.GetBuddy(uri);
        }

        public override Group GetGroup(string id)
        {
            lock (syncRoot)
                return base.GetGroup(id);
        }

        public override UserInfo GetBlock(string uri)
        {
            lock (syncRoot)
                return base.GetBlock(uri);
        }

        public override void RemoveBlock(string uri)
        {
            lock (syncRoot)
                base.RemoveBlock(uri);
        }

        public override void RemoveBuddy(string uri)
        {
            lock (syncRoot)
                base.RemoveBuddy(uri);
        }

        public override void RemoveGroup(string id)
        {
            lock (syncRoot)
                base.RemoveGroup(id);
        }

        public override Hashtable BuddyList
        {
            get
            {
                // The lock covers only fetching the reference. A caller that enumerates the
                // returned table must lock SyncRoot itself.
                lock (syncRoot)
                    return base.BuddyList;
            }
        }

        public override Hashtable GroupList
        {
            get
            {
                lock (syncRoot)
                    return base.GroupList;
            }
        }

        public override Hashtable BlockList
        {
            get
            {
                lock (syncRoot)
                    return base.BlockList;
            }
        }

        public override UserInfo[] BuddyArray
        {
            get
            {
                // The copy is made inside the lock, so the snapshot reflects one consistent state
                // of the table.
                lock (syncRoot)
                    return base.BuddyArray;
            }
        }

        public override Group[] GroupArray
        {
            get
            {
                lock (syncRoot)
                    return base.GroupArray;
            }
        }

        public override UserInfo[] BlockArray
        {
            get
            {
                lock (syncRoot)
                    return base.BlockArray;
            }
        }

        public override int BuddyCount
        {
            get
            {
                lock (syncRoot)
                    return base.BuddyCount;
            }
        }

        public override int GroupCount
        {
            get
            {
                lock (syncRoot)
                    return base.GroupCount;
            }
        }

        public override int BlockCount
        {
            get
            {
                lock (syncRoot)
                    return base.BlockCount;
            }
        }

        public override UserInfo FirstBuddy
        {
            get
            {
                lock (syncRoot)
                    return base.FirstBuddy;
            }
        }

        public override Group FirstGroup
        {
            get
            {
                lock (syncRoot)
                    return base.FirstGroup;
            }
        }

        public override ArrayList GetBuddyByGroup(string id)
        {
            lock (syncRoot)
                return base.GetBuddyByGroup(id);
        }

        public override UserInfo GetBuddyByPhone(string phone)
        {
            lock (syncRoot)
                return base.GetBuddyByPhone(phone);
        }

        public override UserInfo GetBuddyBySID(string sid)
        {
            lock (syncRoot)
                return base.GetBuddyBySID(sid);
        }

        public override bool IsSynchronized
        {
            get { return true; }
        }

        public override object SyncRoot
        {
            get { return syncRoot; }
        }
    }
}
