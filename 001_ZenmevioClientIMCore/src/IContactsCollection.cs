/*
 * Defines the contract for the client's contact store. Buddies and blocked users are keyed by uri
 * and groups by group id, and each of the three is exposed both as a Hashtable and as an array.
 * The interface also gives counts, plus IsSynchronized and SyncRoot for callers that lock across
 * several calls.
 */
using System;
using System.Collections;
using Zenmevio.Client.Mobile.Utility;

namespace Zenmevio.Client.IMCore
{
    /// <summary>
    /// IContactsCollection 的摘要说明。
    /// </summary>
    public interface IContactsCollection
    {
        void Clear();
        void AddBuddy(UserInfo u);

        void AddGroup(Group g);

        void AddBlock(UserInfo b);

        #region Method of Get

        /// <summary>
        /// Buddies can be looked up by uri, by sid or by phone, while blocked users are looked up
        /// by uri only.
        /// </summary>
        UserInfo GetBuddy(string uri);
        UserInfo GetBuddyBySID(string sid);
        UserInfo GetBuddyByPhone(string phone);
        /// <summary>
        /// 用groupid取得group对象
        /// </summary>
        Group GetGroup(string groupid);

        UserInfo GetBlock(string uri);
        #endregion
        void RemoveBuddy(string uri);

        void RemoveGroup(string id);

        void RemoveBlock(string uri);

        #region Properties
        Hashtable  BuddyList{get;}
        Hashtable GroupList { get;}
        Hashtable BlockList { get;}
        UserInfo[] BuddyArray { get;}
        Group[] GroupArray { get;}
        UserInfo[] BlockArray { get;}
        UserInfo FirstBuddy { get;}
        Group FirstGroup {get;}
        int BuddyCount { get;}
        int GroupCount {get;}
        int BlockCount { get;}
        #endregion
        /// <summary>
        /// Returns a non-generic ArrayList, so callers must cast its elements.
        /// </summary>
        ArrayList GetBuddyByGroup(string id);

        #region Sync
        bool  IsSynchronized{get;}
        Object SyncRoot { get;}
        #endregion
    }
}
