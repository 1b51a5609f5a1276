/*
 * Keeps the client's in-memory contact book (contacts, groups and blocked entries in the static
 * _Contacts) in step with the server over a request/response protocol. The public request methods
 * build a body, send it through the app's ServiceSender under a fresh call ID, and return that ID
 * to the caller. Handler later receives the matching response or a server-pushed notification,
 * parses it, and folds it into _Contacts through UpdateContacts, SetContactNotified or
 * OnNTF_Presence before raising ContactChanged, ContactNotified or PresenceChanged. Bulk import
 * keeps its own state: a synchronized table from call ID to URI, a result set and a watchdog
 * thread, which CheckImportList and ProcessImportList both drain and reset. Most methods that read
 * _Contacts expect an earlier contact-list response to have created it.
 */
using System;
using System.Collections;
using Zenmevio.Client.Net.App;
using Zenmevio.Client.Net.Mcp;
using Zenmevio.Client.Mobile.Utility;
using System.Drawing;
using System.Threading;
using Zenmevio.Client.Mobile.Utility.StringTable;

namespace Zenmevio.Client.IMCore
{
	/// <summary>
	/// 联系人管理类
	/// </summary>
	public class ContactManager :ManagerBase
	{
		/// <summary>
		/// Seconds the bulk import may run. ProcessImportList compares the elapsed time since the
		/// import began against this value and reports a timeout once it is reached.
		/// </summary>
		private const int _IMPORT_TIMEOUT =200;
		// 联系人列表
		public static RspContacts _Contacts ;
		/// <summary>
		/// Backing delegate for ContactChanged. It is raised for non-presence responses, for full
		/// list deltas and for the start, end and timeout of a bulk import. Handler invokes it
		/// directly, outside the accessor lock.
		/// </summary>
		private IMContactEventHandler _contactChanged;
		/// <summary>
		/// Backing delegate for ContactNotified. Handler raises it after an NTF_CONTACT push has
		/// already been applied to _Contacts, and only when a listener is attached.
		/// </summary>
		private IMContactNotifyHandler _contactNotified;
		/// <summary>
		/// Backing delegate for PresenceChanged. It receives the contacts whose presence was just
		/// updated, as an array.
		/// </summary>
		private IMPresenceEventHandler _presenceChanged;

		// 批量导入联系人使用
		private long _importListCallid;						// 分派用请求标示
		/// <summary>
		/// Maps each per-contact ADD_BUDDY call ID, as a string, to the URI that request was sent
		/// for. While this field is non-null an import counts as running, and AddContactAndMobile
		/// refuses to start another one.
		/// </summary>
		private Hashtable _ImportList;							// 批量导入联系人列表
		/// <summary>
		/// Watchdog thread running ProcessImportList. It ends the import with a timeout event if
		/// replies are still outstanding after _IMPORT_TIMEOUT seconds.
		/// </summary>
		private Thread _trdImportList;							// 批量导入联系人线程
		/// <summary>
		/// One row per imported number. A row is keyed by its request's call ID until
		/// CheckImportList rewrites its _Uri to the real URI and records the reply status.
		/// </summary>
		private RspContacts _ImportResult;						// 导入结果

		private PermissionManager _permissionManager;
		/// <summary>
		/// Used to download portraits whenever a stored portrait CRC differs from the CRC of the
		/// file held locally.
		/// </summary>
		private HttpManager _httpManager;

		/// <summary>
		/// Set to true once a GET_CONTACT_LIST_DELTA push has been handled. Nothing in this class
		/// clears it.
		/// </summary>
		public bool ContactListReceived = false;


		/// <summary>
		/// 收到的加好友申请，uri 与申请类型对应
		/// </summary>
		private Hashtable _AddContactRequest = new Hashtable();


		/// <summary>
		/// Each of the three events wraps its delegate in accessors that lock this instance, so
		/// concurrent subscribe and unsubscribe calls cannot lose a handler during the
		/// read-modify-write of +=.
		/// </summary>
		public event IMContactEventHandler ContactChanged
		{
			add
			{
				lock(this)
				{
					_contactChanged += value;
				}
			}

			remove
				{
					lock( this )
					{
						_contactChanged -= value;
					}
				}
			}
		/// <summary>
		/// Same locked add and remove pattern as ContactChanged, applied to the NTF_CONTACT
		/// notification delegate.
		/// </summary>
		public event IMContactNotifyHandler ContactNotified
		{
			add
			{
				lock( this )
				{
					_contactNotified += value;
				}
			}

			remove
			{
				lock( this )
				{
					_contactNotified -= value;
				}
			}
		}
		/// <summary>
		/// Same locked pattern, applied to presence updates raised by OnNTF_Presence and
		/// ResetAllContactStatus.
		/// </summary>
		public event IMPresenceEventHandler PresenceChanged
		{
			add
			{
				lock( this )
				{
					_presenceChanged += value;
				}
			}

			remove
			{
				lock( this )
				{
					_presenceChanged -= value;
				}
			}

		}


		/// <summary>
		/// 请求CallID
		/// </summary>
		private long _Presence_id =0;

		/// <summary>
		/// 批量导入时是否邀请
		/// </summary>
		private bool _ImportInviteMobileFriend = false;


		/// <summary>
		/// Stores the collaborators and tags this manager's type. No request is sent here, and
		/// _Contacts is left as it is because it is static and shared across instances.
		/// </summary>
		internal ContactManager(SipcApp app,PermissionManager permissionManager,HttpManager httpManager)
		{
			Type = ManagerType.ContactManager;
			
			_permissionManager = permissionManager;
			_httpManager = httpManager;

			CallID = 0;
			_app = app;
		}
        /// <summary>
        /// Entry point for network events of this manager. Server-pushed requests carry a full list
        /// delta, a presence push or a contact notification. Responses carry the result of one of
        /// this class's own requests. Every exception is logged, and the event in progress is then
        /// dropped.
        /// </summary>
        internal override void Handler(McpNetEventArgs e)
        {
            try
            {
                // Requests are pushes from the server. Only NTF_POST and RESPONSE methods are
                // considered, and that brace-less if governs the whole else-if chain below it.
                if (e.IsResponse == false)	//handle requests
                {
                    if (e.request.Method == Method.NTF_POST || e.request.Method == Method.RESPONSE)
                        if (e.request.Event == Event.GET_CONTACT_LIST_DELTA)
                        {
                            #region
                            // A delta push counts as the contact list having arrived, whatever it
                            // contains.
                            ContactListReceived = true;
                            IMContactEventArgs NotifyUserInfos = new IMContactEventArgs();
                            NotifyUserInfos.CallID = e.CallID;
                            NotifyUserInfos.Event = e.eventType;
                            NotifyUserInfos.Status = e.status;
                            RspContacts NotifyRsp = new RspContacts();
                            // The RspContacts created just above is replaced by the parsed result
                            // straight away.
                            NotifyRsp = McpResponseBuilder.objResponseBuilder.NTF_ContactList(e.request.Body);

                            // Each blocked entry that also sits in the main list has its current
                            // type saved in BlockPrevType before being marked Blacklist.
                            // REMOVE_FROM_BLACKLIST later restores that saved type.
                            if (NotifyRsp != null && NotifyRsp.UserInfoList != null)
                            {
                                foreach (UserInfo info in NotifyRsp.BlockList.Values)
                                {

                                    UserInfo getuserinfo = NotifyRsp.UserInfoList[info.contact._Uri] as UserInfo;
                                    if (getuserinfo != null)
                                    {
                                        getuserinfo.contact.BlockPrevType = getuserinfo.contact._friendsType;
                                        getuserinfo.contact._friendsType = FriendsType.Blacklist;
                                    }
                                }
                            }
                            NotifyUserInfos.Data = NotifyRsp;

                            // SIDs are derived before the merge, so the merged entries already
                            // carry them.
                            HandleSID(NotifyRsp.UserInfoList);
                            // A delta push goes through the same full-replacement sync as a
                            // GET_CONTACT_LIST response.
                            UpdateContacts(NotifyRsp, NotifyUserInfos.Event);
                            _contactChanged(null, NotifyUserInfos);
                            #endregion
                        }
                        else if (e.request.Event == Event.NTF_PRESENCE)//78
                        {
                            // Presence pushes update entries in place and raise PresenceChanged
                            // rather than ContactChanged.
                            OnNTF_Presence(
                                e);
                        }
                        else if (e.request.Event == Event.NTF_CONTACT)//75
                        {

                            #region
                            // Open chat sessions are retargeted before SetContactNotified adds the
                            // new contacts. That lets a session aimed at a contact's old URI
                            // follow it to the new one.
                            NTFContacts NotifyContacts = McpResponseBuilder.objResponseBuilder.NTF_Contact(e.request.Body);
                            dealIMList(NotifyContacts);

                            // The null checks sit in the loop condition, so a missing payload or
                            // application list runs no iterations.
                            for (int i = 0; NotifyContacts != null && NotifyContacts.AddBuddyApplication != null && i < NotifyContacts.AddBuddyApplication.Length; i++)
                                addToAddContactApplicationList(NotifyContacts.AddBuddyApplication[i].uri, NotifyContacts.AddBuddyApplication[i].type);

                            // Applies the deletions, changes, additions and blacklist moves to
                            // _Contacts before listeners hear of them.
                            SetContactNotified(NotifyContacts);

                            if (_contactNotified != null)
                            {
                                IMContactNotifyArgs cne = new IMContactNotifyArgs();
                                cne.UserInfos = NotifyContacts;

                                _contactNotified(null, cne);
                            }
                            #endregion
                        }
                }
                else //处理response
                {


                    // Replies to presence queries are ignored entirely here.
                    if (e.response.Method != Method.RESPONSE_GET_PRESENCE)
                    {


                        // When no ContactChanged listener is attached, the response is not parsed,
                        // so _Contacts is not updated from it either.
                        if (_contactChanged != null)
                        {

                            #region
                            IMContactEventArgs cea = new IMContactEventArgs();
                            cea.CallID = e.CallID;
                            cea.Event = e.eventType;
                            cea.Status = e.status;
                            RspContacts cons = new RspContacts();
                            // Filled by reference by the delete and group parsers with the list's
                            // new delta number, then copied into cons.DeltaNumber.
                            string deltanumber = "";

                            // Only statuses from 200 to 299 are parsed and merged. Any other
                            // status goes to the else branch below, which only builds a tag.
                            if (cea.Status >= 200 & cea.Status < 300)
                            {
                                switch (e.eventType)
                                {
                                    case Event.GET_CONTACT_LIST://60
                                        #region
                                        // Full list: the parsed result replaces cons, then blocked
                                        // entries are flagged in the main list exactly as in the
                                        // delta push above.
                                        cons = McpResponseBuilder.objResponseBuilder.GetContactList(e.response.Body);
                                        if (cons != null && cons.UserInfoList != null)
                                        {
                                            foreach (UserInfo info in cons.BlockList.Values)
                                            {
                                                UserInfo getuserinfo = cons.UserInfoList[info.contact._Uri] as UserInfo;
                                                if (getuserinfo != null)
                                                {
                                                    getuserinfo.contact.BlockPrevType = getuserinfo.contact._friendsType;
                                                    getuserinfo.contact._friendsType = FriendsType.Blacklist;
                                                }
                                            }
                                        }
                                        #endregion
                                        break;
                                    case Event.GET_CONTACTS_INFO://61
                                        #region
                                        // dealwithContactInfo swaps in the merged, already stored
                                        // objects. That is why UpdateContacts does nothing for
                                        // this event.
                                        cons.UserInfoList = McpResponseBuilder.objResponseBuilder.GetContactsInfo(e.response.Body);

                                        dealwithContactInfo(cons);

                                        #endregion
                                        break;
                                    case Event.GET_CONTACTS_INFO_LOCAL://62
                                        #region
                                        // The local-name payload is merged by UpdateContacts,
                                        // which copies non-empty location names onto stored
                                        // contacts.
                                        cons.UserInfoList = McpResponseBuilder.objResponseBuilder.GetLocalContactsInfo(e.response.Body);
                                        #endregion
                                        break;
                                    case Event.ADD_BUDDY://63
                                        #region
                                        cons.UserInfoList = new Hashtable();
                                        // The reply holds a single contact. CheckImportList uses
                                        // this reply to complete the matching bulk-import row, if
                                        // one exists.
                                        UserInfo updateinfo = McpResponseBuilder.objResponseBuilder.AddBuddy(e.response.Body);
                                        cons.UserInfoList.Add(updateinfo.contact._Uri, updateinfo);
                                        CheckImportList(e, cons.UserInfoList);
                                        #endregion
                                        break;
                                    case Event.DELETE_BUDDY://64
                                        #region
                                        // Each deleted URI becomes a bare UserInfo stamped with
                                        // the new delta number. For example, two URIs deleted at
                                        // delta "12" give two entries, each with version "12".
                                        string[] arrDeleted = McpResponseBuilder.objResponseBuilder.DeleteBuddy(e.response.Body, ref deltanumber);
                                        for (int i = 0; i < arrDeleted.Length; i++)
                                        {
                                            UserInfo info = new UserInfo();
                                            info.contact._Uri = arrDeleted[i];
                                            info.version = deltanumber;
                                            cons.UserInfoList.Add(info.contact._Uri, info);
                                        }
                                        cons.DeltaNumber = deltanumber;
                                        #endregion
                                        break;
                                    case Event.DELETE_CHAT_FRIEND://65
                                        #region
                                        // Same shape as DELETE_BUDDY, for chat friends.
                                        arrDeleted = McpResponseBuilder.objResponseBuilder.DeleteChatFriend(e.response.Body, ref deltanumber);
                                        for (int i = 0; i < arrDeleted.Length; i++)
                                        {
                                            UserInfo info = new UserInfo();
                                            info.contact._Uri = arrDeleted[i];
                                            info.version = deltanumber;
                                            cons.UserInfoList.Add(info.contact._Uri, info);
                                        }
                                        cons.DeltaNumber = deltanumber;
                                        #endregion
                                        break;
                                    case Event.DELETE_MOBILE_BUDDY://66
                                        #region
                                        // Same shape as DELETE_BUDDY, for mobile buddies.
                                        arrDeleted = McpResponseBuilder.objResponseBuilder.DeleteMobileBuddy(e.response.Body, ref deltanumber);
                                        for (int i = 0; i < arrDeleted.Length; i++)
                                        {
                                            UserInfo info = new UserInfo();
                                            info.contact._Uri = arrDeleted[i];
                                            info.version = deltanumber;
                                            cons.UserInfoList.Add(info.contact._Uri, info);
                                        }
                                        cons.DeltaNumber = deltanumber;
                                        #endregion
                                        break;
                                    case Event.SET_BUDDY_INFO://67
                                        #region
                                        // A null parse leaves the list empty, so UpdateContacts
                                        // changes nothing and listeners still get the event.
                                        UserInfo updateuser = McpResponseBuilder.objResponseBuilder.SetBuddyInfo(e.response.Body);
                                        if (updateuser != null)
                                            cons.UserInfoList.Add(updateuser.contact._Uri, updateuser);
                                        #endregion
                                        break;
                                    case Event.SET_MOBILE_BUDDY_INFO://68
                                        #region
                                        // Same as SET_BUDDY_INFO, for the mobile variant.
                                        UserInfo updatemuser = McpResponseBuilder.objResponseBuilder.SetMobileBuddyInfo(e.response.Body);
                                        if (updatemuser != null)
                                            cons.UserInfoList.Add(updatemuser.contact._Uri, updatemuser);
                                        #endregion
                                        break;
                                    case Event.SET_BUDDY_LISTS://69
                                        #region
                                        // The returned entry carries the contact's new parent
                                        // group id, which UpdateContacts copies onto the stored
                                        // contact.
                                        UserInfo updatebuddies = McpResponseBuilder.objResponseBuilder.SetBuddyLists(e.response.Body);
                                        if (updatebuddies != null)
                                            cons.UserInfoList.Add(updatebuddies.contact._Uri, updatebuddies);
                                        #endregion
                                        break;
                                    case Event.CREATE_BUDDY_LIST://70
                                        #region
                                        // The created group is added to _Contacts by
                                        // UpdateContacts under its server-assigned id.
                                        Group newgrp = McpResponseBuilder.objResponseBuilder.CreateBuddyList(e.response.Body, ref deltanumber);
                                        if (newgrp != null)
                                            cons.GroupList.Add(newgrp.id, newgrp);
                                        cons.DeltaNumber = deltanumber;
                                        #endregion
                                        break;
                                    case Event.DELETE_BUDDY_LIST://71
                                        #region
                                        // When no group id can be parsed, Handler returns early:
                                        // no merge happens and no event is raised.
                                        string grpid = McpResponseBuilder.objResponseBuilder.DeleteBuddyList(e.response.Body, ref deltanumber);
                                        if (grpid == null)
                                            return;
                                        // Only the id is needed, because UpdateContacts deletes by
                                        // id.
                                        Group delgrp = new Group();
                                        delgrp.id = grpid;
                                        cons.GroupList.Add(delgrp.id, delgrp);
                                        cons.DeltaNumber = deltanumber;
                                        #endregion
                                        break;
                                    case Event.SET_BUDDY_LIST_INFO://72
                                        #region
                                        // Only the name of the updated group is applied later.
                                        Group updategrp = McpResponseBuilder.objResponseBuilder.SetBuddyListInfo(e.response.Body, ref deltanumber);
                                        if (updategrp != null)
                                            cons.GroupList.Add(updategrp.id, updategrp);
                                        cons.DeltaNumber = deltanumber;
                                        #endregion
                                        break;
                                    // Nothing is parsed, so listeners receive an empty list for an
                                    // invite.
                                    case Event.INVITE_MO_USER://73
                                        break;
                                    case Event.HANDLE_CONTACT_REQUEST://74
                                        #region
                                        // The reply to accepting or refusing an add request. The
                                        // stored pending request for that URI is discarded in
                                        // either case.
                                        UserInfo contactreq = McpResponseBuilder.objResponseBuilder.HandleContactRequest(e.response.Body);

                                        if (contactreq != null)
                                        {
                                            cons.UserInfoList.Add(contactreq.contact._Uri, contactreq);
                                            string ContactApplicationType = _AddContactRequest[contactreq.contact._Uri] as string;
                                            if (ContactApplicationType != null)
                                                _AddContactRequest.Remove(contactreq.contact._Uri);
                                            // Only an ACTIVE relation is merged: an existing entry
                                            // is updated and the contact is then added. Any other
                                            // status returns with no event.
                                            if (contactreq.contact._relation_status == RelationStatus.ACTIVE)
                                            {
                                                // A requester the list holds as pending takes the accepted state.
                                                UserInfo pending = _Contacts.GetUserInfo(contactreq.contact._Uri);
                                                if (pending != null)
                                                    common.CopyContact(pending.contact, contactreq.contact);
                                                _Contacts.AddContact(contactreq);
                                            }
                                            else//订阅没订成功
                                                return;
                                        }
                                        #endregion
                                        break;
                                    case Event.ADD_TO_BLACKLIST://76
                                        #region
                                        // The parser returns the blocked entries and sets the
                                        // delta number, which UpdateContacts applies to both the
                                        // block list and the main list.
                                        cons.UserInfoList = McpResponseBuilder.objResponseBuilder.AddToBlacklist(e.response.Body, ref deltanumber);
                                        cons.DeltaNumber = deltanumber;
                                        #endregion
                                        break;
                                    case Event.REMOVE_FROM_BLACKLIST://77
                                        #region
                                        // Only the URI is returned. UpdateContacts drops the
                                        // blocked entry and restores the contact's earlier type.
                                        string uri2 = McpResponseBuilder.objResponseBuilder.RemoveFromBlacklist(e.response.Body);
                                        UserInfo removeuser = new UserInfo();
                                        removeuser.contact._Uri = uri2;
                                        cons.UserInfoList.Add(removeuser.contact._Uri, removeuser);
                                        #endregion
                                        break;
                                    case Event.MATC_FRIENDS://93
                                        #region
                                        // Search results that have no face image get the locally
                                        // cached portrait. If none is cached, they get a default
                                        // portrait chosen by gender.
                                        cons.UserInfoList = McpResponseBuilder.objResponseBuilder.MatchFriends(e.response.Body);
                                        string photoCRCString = string.Empty;
                                        string photoPath=string.Empty;
                                        Image imgUserFace = null;
                                        foreach (UserInfo fsd in cons.UserInfoList.Values)
                                        {
                                            if (fsd.contact._userFace == null)
                                            {
                                                imgUserFace = ToolsUtility.ioManager.LoadPortrait(fsd.contact._Uri, out photoCRCString, out photoPath);
                                                // A cached portrait is used only when the image, its
                                                // CRC and its path are all present and the CRC and
                                                // path are not blank.
                                                if (imgUserFace != null && photoCRCString != null && photoPath != null && photoCRCString.Trim().Length > 0 && photoPath.Trim().Length > 0)
                                                {
                                                    fsd.contact._userFace = imgUserFace;
                                                    fsd.Photo_Path = photoPath;
                                                    fsd.PhotoCRC = photoCRCString;
                                                }
                                                else
                                                    fsd.contact._userFace = ToolsUtility.ioManager.LoadDefaultPortrait(fsd.contact._genderType, out fsd.Photo_Path);
                                            }
                                        }
                                        #endregion
                                        break;
                                    case Event.NTF_CONTACT://75
                                        #region
                                        // A contact notification arriving as a response is parsed
                                        // as contact info. UpdateContacts has no case for it.
                                        cons.UserInfoList = McpResponseBuilder.objResponseBuilder.GetContactsInfo(e.response.Body);
                                        #endregion
                                        break;
                                }
                                // Every successful response is tagged with SIDs and merged before
                                // listeners are told.
                                cea.Data = cons;
                                HandleSID(cons.UserInfoList);
                                UpdateContacts(cons, cea.Event);
                                
                            }
                            else
                            {
                                // The tag joins the event name and the status, so status 500 on
                                // ADD_BUDDY yields "ADD_BUDDY500".
                                cea.tag = ((Event)cea.Event).ToString() + (cea.Status).ToString();
                                // A refused add of a bulk import ends its entry with that status.
                                if (e.eventType == Event.ADD_BUDDY)
                                    CheckImportList(e, null);
                            }
                            //通知事件
                            _contactChanged(null, cea);
                            #endregion
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Parsing and merge failures are logged under a fixed tag, and the event is then
                // dropped.
                ToolsUtility.LogWriter("ContactManagerHandler", ex.ToString());
            }
        }
		
		/// <summary>
		/// Applies a parsed payload to the shared _Contacts according to the event that produced
		/// it. List events replace the whole store. Single-item events add, delete or patch entries
		/// in place, so objects that listeners already hold stay current.
		/// </summary>
		private void UpdateContacts(RspContacts contacts,Event type)
		{

            // A null payload leaves the store untouched and the delta number unchanged.
            if (contacts == null)
            {
                return;
            }

            // The first merge creates the store together with the fixed "-1" last-contacts group.
            // Chat friends are filed under that group, and the full sync never deletes it.
            if (_Contacts == null)
			{
				_Contacts = new RspContacts();
				Group lastContacts = new Group();
				lastContacts.id = "-1";
				lastContacts.name = StringTable.Contact.TreeView_Last_Contacts_Name;
				lastContacts.type = FriendsType.Last_Contacts;
				_Contacts.GroupList.Add(lastContacts.id, lastContacts);
			}
			
			// The store's delta number is overwritten on every call, whatever the event.
			_Contacts.DeltaNumber = contacts.DeltaNumber;

			try
			{
				switch(type)
				{
					// A full sync runs three passes over groups, contacts and blocked entries.
					// Each pass removes what the payload lacks, then adds or updates the rest. Ids
					// are collected first and deleted afterwards, because removing from a
					// Hashtable while enumerating it would break the enumerator.
					case Event.GET_CONTACT_LIST:
                    case Event.GET_CONTACT_LIST_DELTA:
                        #region
                        {
                            ArrayList total;
                            total = new ArrayList();
                            foreach (Group _group1 in _Contacts.GroupList.Values)
                            {
                                // Group ids must be integer text. The "-1" last-contacts group is
                                // skipped here, so a sync never removes it.
                                if (Int32.Parse(_group1.id) >= 0)
                                {

                                    if (contacts.GetGroup(_group1.id) == null)
                                        total.Add(_group1.id);
                                }
                            }
                            for (int i = 0; i < total.Count; i++)
                            {
                                _Contacts.DeleteGroup((string)total[i]);
                            }
                            // Existing groups keep their object and get only the new name and
                            // type, so references held elsewhere remain valid.
                            foreach (Group _group2 in contacts.GroupList.Values)
                            {
                                Group oldGroup = _Contacts.GetGroup(_group2.id);
                                if (oldGroup == null)
                                {
                                    _Contacts.AddGroup(_group2);
                                    continue;
                                }
                                oldGroup.name = _group2.name;
                                oldGroup.type = _group2.type;
                            }

                            total.Clear();
                            foreach (UserInfo _userinfo1 in _Contacts.UserInfoList.Values)
                            {
                                if (contacts.GetUserInfo(_userinfo1.contact._Uri) == null)
                                    total.Add(_userinfo1.contact._Uri);
                            }
                            for (int j = 0; j < total.Count; j++)
                            {
                                _Contacts.DeleteContact((string)total[j]);
                            }
                            foreach (UserInfo _userinfo2 in contacts.UserInfoList.Values)
                            {
                                // Chat friends are always placed in the "-1" group, whatever
                                // parent the server sent.
                                if (_userinfo2.contact._friendsType == FriendsType.Chatfriend)
                                    _userinfo2.contact._parentContactListId = "-1";
                                // New contacts are added. Known ones keep their stored object and
                                // are updated through common.CopyContact.
                                UserInfo oldInfo = _Contacts.GetUserInfo(_userinfo2.contact._Uri);
                                if (oldInfo == null)
                                    _Contacts.AddContact(_userinfo2);
                                else
                                    common.CopyContact(oldInfo.contact, _userinfo2.contact);
                            }
                            total.Clear();
                            // Blocked entries follow the same remove-then-merge pattern as
                            // contacts.
                            foreach (UserInfo _userinfo3 in _Contacts.BlockList.Values)
                            {
                                if (contacts.GetBlockedInfo(_userinfo3.contact._Uri) == null)
                                    total.Add(_userinfo3.contact._Uri);
                            }
                            for (int k = 0; k < total.Count; k++)
                            {
                                _Contacts.DeleteBlockedContact((string)total[k]);
                            }
                            if (contacts.BlockList.Count > 0)
                            {
                                foreach (UserInfo _userinfo4 in contacts.BlockList.Values)
                                {
                                    UserInfo oldInfo = _Contacts.GetBlockedInfo(_userinfo4.contact._Uri);
                                    if (oldInfo == null)
                                        _Contacts.AddBlockedContact(_userinfo4);
                                    else
                                        common.CopyContact(oldInfo.contact, _userinfo4.contact);
                                }
                            }
                            ToolsUtility.LogWriter("IMCore.ContactManager SyncContactList OK", "");
                            break;
                        }
                        #endregion
					// Nothing to do, because dealwithContactInfo has already merged these entries
					// into the store.
					case Event.GET_CONTACTS_INFO:
						break;
					// Only a non-empty local name is applied, and it marks the name as locally
					// set. Unknown URIs are ignored.
					case Event.GET_CONTACTS_INFO_LOCAL:
						#region
						foreach(UserInfo info in contacts.UserInfoList.Values)
						{
							UserInfo olduserinfo = _Contacts.GetUserInfo(info.contact._Uri);
							if (olduserinfo != null)
								if (info.contact._locationName != null && info.contact._locationName != "")
								{
									olduserinfo.contact._locationName = info.contact._locationName;
									olduserinfo.contact._IsLocalName = true;
								}
						}
                        break;
						#endregion
					// Moves each known contact to the group id given in the reply.
					case Event.SET_BUDDY_LISTS:
						#region
						foreach(UserInfo info in contacts.UserInfoList.Values)
						{
							UserInfo olduserinfo = _Contacts.GetUserInfo(info.contact._Uri);
							if (olduserinfo != null)
								olduserinfo.contact._parentContactListId = info.contact._parentContactListId;
						}
						#endregion
						break;
					// The stored entry is set to NEW and written back into the payload, so
					// listeners see the stored object. The loop stops after the first entry, which
					// matches the single contact that Handler puts in this payload.
					case Event.ADD_BUDDY:
						#region
						foreach(UserInfo info in contacts.UserInfoList.Values)
						{
							_Contacts.AddContact(info);
							UserInfo olduserinfo = _Contacts.GetUserInfo(info.contact._Uri);
							if (olduserinfo != null)
							{
								olduserinfo.contact._relation_status = RelationStatus.NEW;
								contacts.UserInfoList[olduserinfo.contact._Uri] = olduserinfo;
								break;
							}
						}
						#endregion
						break;
					// Deletion replies remove each listed URI from the main list. The block list
					// is not touched.
					case Event.DELETE_BUDDY:
						#region
						foreach(UserInfo info in contacts.UserInfoList.Values)
						{
							_Contacts.DeleteContact(info.contact._Uri);
						}
						#endregion
						break;
					case Event.DELETE_CHAT_FRIEND:
						#region
						foreach(UserInfo info in contacts.UserInfoList.Values)
						{
							_Contacts.DeleteContact(info.contact._Uri);
						}
						#endregion
						break;
					case Event.DELETE_MOBILE_BUDDY:
						#region
						foreach(UserInfo info in contacts.UserInfoList.Values)
						{
							_Contacts.DeleteContact(info.contact._Uri);
						}
						#endregion
						break;
					// Handler already merged accepted requests before calling here, so there is
					// nothing left to do.
					case Event.HANDLE_CONTACT_REQUEST:
						break;
					// The name and memo are patched in both the main list and the block list. A
					// null name or an empty memo means that field is left as it was.
					case Event.SET_BUDDY_INFO:
						#region
						foreach(UserInfo info in contacts.UserInfoList.Values)
						{
							UserInfo ui = _Contacts.GetUserInfo(info.contact._Uri);
							if(ui != null)
							{
								if (info.contact._locationName != null)
								{
									ui.contact._locationName = info.contact._locationName;
									ui.contact._IsLocalName = true;
								}
								if (info.Memo != "")
									ui.Memo = info.Memo;
							}
							ui = _Contacts.GetBlockedInfo(info.contact._Uri);
							if (ui != null)
							{
								if (info.contact._locationName != null)
								{
									ui.contact._locationName = info.contact._locationName;
									ui.contact._IsLocalName = true;
								}
								if (info.Memo != "")
									ui.Memo = info.Memo;
							}
						}
						#endregion
						break;
					// Same patch as SET_BUDDY_INFO, for the mobile-buddy reply.
					case Event.SET_MOBILE_BUDDY_INFO:
						#region
						foreach(UserInfo info in contacts.UserInfoList.Values)
						{
							UserInfo ui = _Contacts.GetUserInfo(info.contact._Uri);
							if(ui != null)
							{
								if (info.contact._locationName != null)
								{
									ui.contact._locationName = info.contact._locationName;
									ui.contact._IsLocalName = true;
								}
								if (info.Memo != "")
									ui.Memo = info.Memo;
							}
							ui = _Contacts.GetBlockedInfo(info.contact._Uri);
							if (ui != null)
							{
								if (info.contact._locationName != null)
								{
									ui.contact._locationName = info.contact._locationName;
									ui.contact._IsLocalName = true;
								}
								if (info.Memo != "")
									ui.Memo = info.Memo;
							}
						}
						#endregion
						break;
					// Adds each created group to the store.
					case Event.CREATE_BUDDY_LIST:
						#region
						foreach(Group group in contacts.GroupList.Values)
						{
							_Contacts.AddGroup(group);
						}
						#endregion
						break;
					// Groups are deleted by id alone.
					case Event.DELETE_BUDDY_LIST:
						#region
						foreach(Group group in contacts.GroupList.Values)
						{
							_Contacts.DeleteGroup(group.id);
						}
						#endregion
						break;
					// Only the name changes on a rename. Unknown ids are ignored.
					case Event.SET_BUDDY_LIST_INFO:
						#region
						foreach(Group group in contacts.GroupList.Values)
						{
							Group oldgrp = _Contacts.GetGroup(group.id);
							if(oldgrp != null)
								oldgrp.name = group.name;
						}
						break;
						#endregion
					// Adds every listed contact outright.
					case Event.INVITE_MO_USER:
						#region
						foreach(UserInfo info in contacts.UserInfoList.Values)
						{
							_Contacts.AddContact(info);
						}
						#endregion
						break;
					// Each payload entry joins the block list. A matching main-list contact saves
					// its type and becomes Blacklist, and its nickname is copied onto the blocked
					// entry.
					case Event.ADD_TO_BLACKLIST:
						#region
						foreach(UserInfo info in contacts.UserInfoList.Values)
						{
							_Contacts.AddBlockedContact(info);
							UserInfo removeui = _Contacts.GetUserInfo(info.contact._Uri);
							if (removeui != null)
							{
								removeui.contact.BlockPrevType = removeui.contact._friendsType;
								removeui.contact._friendsType = FriendsType.Blacklist;
								info.contact._nickName = removeui.contact._nickName;
							}
						}
						#endregion
						break;
					// Removes the blocked entry and restores the contact's saved type, then stores
					// Blacklist back into BlockPrevType.
					case Event.REMOVE_FROM_BLACKLIST:
						#region
						foreach(UserInfo info in contacts.UserInfoList.Values)
						{
							_Contacts.DeleteBlockedContact(info.contact._Uri);
							UserInfo ui = _Contacts.GetUserInfo(info.contact._Uri);
							if (ui != null)
							{
								ui.contact._friendsType = ui.contact.BlockPrevType;
								ui.contact.BlockPrevType = FriendsType.Blacklist;
							}
						}
						#endregion
						break;
				}
			}
			catch(Exception e)
			{
				string eError =e.ToString();
			}
		}
		/// <summary>
		/// Applies a presence push to the entries it names. The method returns early unless it
		/// receives a non-null NTF_PRESENCE request and _Contacts exists.
		/// </summary>
		private void OnNTF_Presence(McpNetEventArgs e)
		{
			if( e == null )
				return;
			if( e.IsResponse )
				return;

            if (e.request == null)
                return;

			if (e.eventType != Event.NTF_PRESENCE)
				return;
			if(_Contacts == null)
				return;

            ArrayList al = new ArrayList();
			McpBody body = e.request.Body;
			OnlinePresence[] onps = McpResponseBuilder.objResponseBuilder.OnNTF_Presence(body);
            UserInfo[] _useTemp = null;
            UserInfo _tempUserInfo = null;
            // Each presence record is matched by URI. The user's own record only updates the SMS
            // acceptance time.
            foreach (OnlinePresence onp in onps)
			{
                // Requires the user's own configuration to be loaded.
                if(onp.Uri == ToolsUtility._MyUserInfoConfig.userInfo.contact._Uri)
				{
                    if (onp.ExtendedSMS != null && onp.ExtendedSMS.Trim().Length > 0)
                    {
                        try
                        {
                            // ExtendedSMS is read as a TimeSpan offset from now. "01:30:00" gives
                            // now plus 1.5 hours, and text that does not parse gives now.
                            ToolsUtility._MyUserInfoConfig.userInfo.contact.AcceptSMSPoint = System.DateTime.Now.Add(TimeSpan.Parse(onp.ExtendedSMS));
                        }
                        catch (Exception ex)
                        {
                            ToolsUtility._MyUserInfoConfig.userInfo.contact.AcceptSMSPoint = System.DateTime.Now;
                        }
                    }
				}
				else 
				{
                    // Main-list contacts are synced and reported to listeners. Blocked copies of
                    // the same URI are synced as well but are not reported.
                    _tempUserInfo = _Contacts.GetUserInfo(onp.Uri);
                    if (_tempUserInfo != null)
                    {
                        SyncPresence( _tempUserInfo, onp);
						al.Add(_tempUserInfo);
					}

                    _tempUserInfo = _Contacts.GetBlockedInfo(onp.Uri);
                    if (_tempUserInfo != null)
                        SyncPresence(_tempUserInfo, onp);
				}
			}
			// The event fires only when at least one known contact changed.
			if(al.Count>0&&_presenceChanged!=null)
                _presenceChanged(this, new IMPresenceEventArgs((UserInfo[])al.ToArray(typeof(UserInfo))));
		}
		
		/// <summary>
		/// Sets the user's own status, extended status and device, then stamps the same three
		/// values onto every contact and reports all of them as a presence change.
		/// </summary>
		public void ResetAllContactStatus(StatusType p_enmStatus,string p_strExtendedStatus,DeviceType p_enmDeviceType)
		{
			if (ToolsUtility._MyUserInfoConfig != null && ToolsUtility._MyUserInfoConfig.userInfo != null && ToolsUtility._MyUserInfoConfig.userInfo.contact != null)
			{
				ToolsUtility._MyUserInfoConfig.userInfo.contact._deviceType		= p_enmDeviceType;
				ToolsUtility._MyUserInfoConfig.userInfo.contact._statuType		= p_enmStatus;
				ToolsUtility._MyUserInfoConfig.userInfo.contact._extend_statuType =	p_strExtendedStatus;
			}
			if (_Contacts == null)
				return;

            ArrayList al = new ArrayList();
            UserInfo ui = null;
            // Holds the list's SyncRoot while enumerating it, and each entry's own lock while
            // writing to it. SyncPresence locks on that same entry object.
            lock (_Contacts.UserInfoList.SyncRoot)
            {
                foreach (object obj in _Contacts.UserInfoList.Values)
                {
                    ui = obj as UserInfo;

                    if (ui == null)
                        continue;

                    lock (ui)
                    {
                        ui.contact._extend_statuType = p_strExtendedStatus;
                        ui.contact._statuType = p_enmStatus;
                        ui.contact._deviceType = p_enmDeviceType;
                    }
                    al.Add(ui);
                }
            }

            // Raised after the list lock is released, so listeners can read the list without
            // blocking on it.
            if (al.Count > 0 && _presenceChanged != null)
                _presenceChanged(this, new IMPresenceEventArgs((UserInfo[])al.ToArray(typeof(UserInfo))));
		}


		#region 联系人管理
		/// <summary>
		/// 取联系人列表
		/// </summary>
		/// <param name="version">联系人列表版本</param>
		/// <returns>CallID</returns>
		public long GetContactList(string version)
		{
			// An empty version is sent as "0". A null version is passed through as it is.
			if(version == "")
				version = "0";
			long callid = Common.GetCallID();
			McpBody body = McpRequestBuilder.objRequestBuilder.GetContactList(version, true, true, true);
			this._app.ServiceSender(Event.GET_CONTACT_LIST, body, callid, "");
			return callid;
		}

		/// <summary>
		/// 取联系人列表信息
		/// </summary>
		/// <param name="info">UserInfo与uri的组合</param>
		/// <returns></returns>
		public long GetContactsInfo(UserInfo info)
		{
			// Returns 0 and sends nothing when the contact has no URI.
			string uri = info.contact._Uri;
			if( uri == null )
				return 0;

			long callid = Common.GetCallID();

			string[] metaTypes = new string[]{"all"};
			// Device capability fields requested for the contact, along with all of its metadata.
			string[] capTypes = new string[]{"brand","type-mode","os-version","screen-size","sms","mms","gprs","client-area"};
			UserInfo[] uis = new UserInfo[] { info };
			McpBody body = McpRequestBuilder.objRequestBuilder.GetContactsInfo(metaTypes, capTypes, uis);
			_app.ServiceSender(Event.GET_CONTACTS_INFO, body, callid,"");
			return callid;
		}

		/// <summary>
		/// 增加联系人
		/// </summary>
		/// <param name="uri"></param>
		/// <param name="buddy_list"></param>
		/// <param name="local_name"></param>
		/// <returns></returns>
		public long AddContact(string uri, string[] buddy_list, string local_name, string desc, bool online_notify, bool expose_mobile_no, bool expose_name )
		{
			// Requires _Contacts to exist. A URI that is already listed gets the shorter request,
			// which carries no local name and no exposure flags.
			long callid = Common.GetCallID();
			UserInfo olduser = _Contacts.GetUserInfo(uri);
			McpBody body = null;
			if(olduser==null)
				body = McpRequestBuilder.objRequestBuilder.AddBuddy(uri, buddy_list, local_name, desc, online_notify, expose_mobile_no, expose_name);
			else
				body = McpRequestBuilder.objRequestBuilder.AddBuddy(uri, buddy_list, desc);

			_app.ServiceSender(Event.ADD_BUDDY, body, callid, "");

			return callid;
		}
		/// <summary>
		/// 批量导入
		/// </summary>
		/// <param name="uri"></param>
		/// <param name="buddy_list"></param>
		/// <param name="local_name"></param>
		/// <param name="desc"></param>
		/// <param name="online_notify"></param>
		/// <param name="expose_mobile_no"></param>
		/// <param name="expose_name"></param>
		/// <returns></returns>
		public long AddContactAndMobile(string[] uri_list, string[] buddy_list, string[] local_name, string desc, bool online_notify, bool expose_mobile_no, bool expose_name,bool pInvite)
		{
			// While an import is running, listeners get a SET_MAGIC_LABEL event with status 400,
			// and the call returns 0 without sending anything.
			if(_ImportList != null)
			{
				if(_contactChanged != null)
				{		
					IMContactEventArgs cea = new IMContactEventArgs();
                    cea.Event = Event.SET_MAGIC_LABEL;
                    cea.Status = 400;
                    cea.tag = "此时禁止该操作";
					cea.Data = null;
					cea.CallID = 0;
					_contactChanged(null,cea);
				}
				return 0;
			}
			_ImportInviteMobileFriend = pInvite;
			
			// Synchronized because the watchdog thread and the network handler both read the table
			// and set it to null.
			_ImportList = Hashtable.Synchronized(new Hashtable(uri_list.Length));
			_ImportResult = new RspContacts();
			// 启动超时处理线程
			_trdImportList = new Thread(new ThreadStart(ProcessImportList));
			_trdImportList.Start();
			
			// This outer ID identifies the import as a whole. Each contact request gets its own ID
			// inside the loop.
			long callid = Common.GetCallID();
			_importListCallid = callid;

			if( uri_list == null )
				return 0;

			string[] buddy = buddy_list;
			// Replies wait in CheckImportList until every request is listed, so none is missed
			// and the import does not end early.
			lock(_ImportList.SyncRoot)
			{
				// local_name must be at least as long as uri_list. Each number gets its own
				// request, and its result row is keyed by that request's call ID; "tel:555" is
				// stored with the mobile number "555".
				for(int i=0; i<uri_list.Length; i++)
				{
					callid = Common.GetCallID();
					McpBody body = McpRequestBuilder.objRequestBuilder.AddBuddy(uri_list[i], buddy, local_name[i], desc, online_notify, expose_mobile_no, expose_name);
					UserInfo _user = new UserInfo();
					_user.contact.MobileNo = uri_list[i].Replace("tel:","");
					_user.contact._Uri = callid.ToString();
					_ImportResult.UserInfoList.Add(_user.contact._Uri, _user);
					_app.ServiceSender(Event.ADD_BUDDY, body, callid, "");

					// Registered after sending but still inside the lock, so a fast reply waits in
					// CheckImportList until the entry exists.
					_ImportList.Add(callid.ToString(),uri_list[i]);
				}
			}
			return _importListCallid;
		}

		/// <summary>
		/// 删除联系人
		/// </summary>
		/// <param name="uri"></param>
		/// <returns></returns>
		public long DeleteContact(string uri)
		{
			// A call ID is returned even when nothing is sent, which happens for unknown URIs and
			// SimpleIM contacts.
			long callid = Common.GetCallID();
			UserInfo info = _Contacts.GetUserInfo(uri);
			if( info == null )
				return callid;

			// A blacklisted contact is deleted according to the type it had before it was blocked.
			FriendsType type = FriendsType.SimpleIM;
			if (info.contact._friendsType == FriendsType.Blacklist)
				type = info.contact.BlockPrevType;
			else
				type = info.contact._friendsType;

			if( type == FriendsType.SimpleIM )
				return callid;

			McpBody body = null;
            // Each remaining type has its own delete event. Types other than these three send
            // nothing.
            if (type == FriendsType.Mcloud)
			{
				body = McpRequestBuilder.objRequestBuilder.DeleteBuddy(uri);
				_app.ServiceSender(Event.DELETE_BUDDY, body, callid, "");
			}
            else if (type == FriendsType.BIM)
			{
				body = McpRequestBuilder.objRequestBuilder.DeleteMobileBuddy(uri);
				_app.ServiceSender(Event.DELETE_MOBILE_BUDDY, body, callid, "");
			}
            else if (type == FriendsType.Chatfriend)
			{
				body = McpRequestBuilder.objRequestBuilder.DeleteChatFriend(uri);
				_app.ServiceSender(Event.DELETE_CHAT_FRIEND, body, callid, "");
			}

			return callid;
		}

		/// <summary>
		/// 设置联系人信息
		/// </summary>
		/// <param name="info"></param>
		/// <returns></returns>
		public long SetBuddyInfo(UserInfo info)
		{
			// For a blacklisted contact, the caller's object is switched back to its pre-block
			// type. The contact must be in the main list.
			long callid = Common.GetCallID();			
			if(info.contact._friendsType==FriendsType.Blacklist)
			{
				UserInfo userinfo = _Contacts.GetUserInfo(info.contact._Uri);
				info.contact._friendsType = userinfo.contact.BlockPrevType;
			}
			McpBody body = null;
			Event @event = 0;
			// BIM contacts use the mobile request. Every other type uses the general one.
			switch(info.contact._friendsType)
			{
				case	FriendsType.BIM:
					body = McpRequestBuilder.objRequestBuilder.SetMobileBuddyInfo(info);
					@event = Event.SET_MOBILE_BUDDY_INFO;
                    break;
				default:
					body = McpRequestBuilder.objRequestBuilder.SetBuddyInfo(info);
					@event = Event.SET_BUDDY_INFO;
					break;
			}
			_app.ServiceSender(@event, body, callid, "");
			return callid;
		}

		/// <summary>
		/// 设置成员所在分组
		/// </summary>
		/// <param name="uri"></param>
		/// <param name="groups"></param>
		/// <returns></returns>
		public long SetBuddyLists(string uri,string[] groups,FriendsType type)
		{
			// Sends the contact's new group membership. The store changes only when the reply
			// arrives.
			long callid = Common.GetCallID();
			McpBody body = McpRequestBuilder.objRequestBuilder.SetBuddyLists(uri, groups,type);
			_app.ServiceSender(Event.SET_BUDDY_LISTS, body, callid, "");
			return callid;
		}

		/// <summary>
		/// 增加成员分组
		/// </summary>
		/// <param name="buddy_name"></param>
		/// <returns></returns>
		public long AddGroup(string buddy_name)
		{
			// The new group's id comes from the server's reply.
			long callid = Common.GetCallID();
			McpBody body = McpRequestBuilder.objRequestBuilder.CreateBuddyList(buddy_name);
			_app.ServiceSender(Event.CREATE_BUDDY_LIST, body, callid, "");
			return callid;
		}

		/// <summary>
		/// 删除成员分组
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public long DeleteGroup(string id)
		{
			// The group stays in the store until the reply confirms the deletion.
			long callid = Common.GetCallID();
			McpBody body = McpRequestBuilder.objRequestBuilder.DeleteBuddyList(id);
			_app.ServiceSender(Event.DELETE_BUDDY_LIST, body, callid, "");
			return callid;
		}

		/// <summary>
		/// 设置成员分组名
		/// </summary>
		/// <param name="id"></param>
		/// <param name="newname"></param>
		/// <returns></returns>
		public long SetGroups(string id, string newname)
		{
			// Only the name is sent for the group.
			long callid = Common.GetCallID();
			McpBody body = McpRequestBuilder.objRequestBuilder.SetBuddyListInfo(id,newname);
			_app.ServiceSender(Event.SET_BUDDY_LIST_INFO, body, callid, "");
			return callid;
		}

		/// <summary>
		/// 导入飞信好友
		/// </summary>
		/// <param name="uri"></param>
		/// <param name="desc"></param>
		/// <returns></returns>
		public long InviteMobileUser(string uri, string desc)
		{
			// Handler merges nothing from this reply.
			long callid = Common.GetCallID();
			McpBody body = McpRequestBuilder.objRequestBuilder.InviteMobileUser(uri,desc);
			_app.ServiceSender(Event.INVITE_MO_USER, body, callid, "");
			return callid;
		}


		/// <summary>
		/// 订阅处理
		/// </summary>
		/// <param name="info"></param>
		/// <returns></returns>
		public long HandleContactRequest(UserInfo info)
		{
			// The reply is handled in Handler, where only an ACTIVE relation is added to the list.
			long callid = Common.GetCallID();
			McpBody body = McpRequestBuilder.objRequestBuilder.HandleContactRequest(info);
			_app.ServiceSender(Event.HANDLE_CONTACT_REQUEST, body, callid, "");
			return callid;
		}

		/// <summary>
		/// 增加到黑名单
		/// </summary>
		/// <param name="infos"></param>
		/// <returns></returns>
		public long AddToBlackList(UserInfo[] infos)
		{
			// All listed contacts go in one request.
			long callid = Common.GetCallID();
			McpBody body = McpRequestBuilder.objRequestBuilder.AddToBlacklist(infos);
			_app.ServiceSender(Event.ADD_TO_BLACKLIST, body, callid, "");
			return callid;
		}
		public long AddToBlackList(System.Collections.Hashtable infos)
		{
			// The values are copied in the table's enumeration order, then sent as one request.
			long callid = Common.GetCallID();
			UserInfo[] users = new UserInfo[infos.Count];
			infos.Values.CopyTo(users, 0);
			McpBody body = McpRequestBuilder.objRequestBuilder.AddToBlacklist(users);
			_app.ServiceSender(Event.ADD_TO_BLACKLIST, body, callid, "");
			return callid;
		}

		/// <summary>
		/// 从黑名单里删除
		/// </summary>
		/// <param name="uri"></param>
		/// <returns></returns>
		public long RemoveFromBlackList(string uri)
		{
			long callid = Common.GetCallID();
			McpBody body = McpRequestBuilder.objRequestBuilder.RemoveFromBlacklist(uri);
			_app.ServiceSender(Event.REMOVE_FROM_BLACKLIST, body, callid, "");
			return callid;
		}

		/// <summary>
		/// 匹配好友
		/// </summary>
		/// <param name="pagesize"></param>
		/// <param name="nickname"></param>
		/// <param name="start_age"></param>
		/// <param name="end_age"></param>
		/// <param name="gender"></param>
		/// <param name="birthday"></param>
		/// <param name="province"></param>
		/// <param name="city"></param>
		/// <param name="online"></param>
		/// <param name="hasportrait"></param>
		/// <returns></returns>
		public long MatchFriends(int pagesize,string nickname,string start_age,string end_age,GenderType gender, string birthday, string province, string city, ExBool online, ExBool hasportrait)
		{
			// Results come back as MATC_FRIENDS, with portraits filled in by Handler.
			long callid = Common.GetCallID();
			McpBody body = McpRequestBuilder.objRequestBuilder.MatchFriends(pagesize,nickname,start_age,end_age,gender,birthday,province,city,online,hasportrait);
			_app.ServiceSender(Event.MATC_FRIENDS, body, callid, "");
			return callid;
		}
		#endregion


		#region help functions
		/// <summary>
		/// Sets each entry's SID from its URI. BIM contacts also take the SID as their mobile
		/// number.
		/// </summary>
		private void HandleSID(UserInfo[] userinfos)
		{
			foreach(UserInfo info in userinfos)
			{
				info.contact._Sid = SipcCodeDefine.getSidFromUri(info.contact._Uri);
				if( info.contact._friendsType == FriendsType.BIM )
					info.contact.MobileNo = info.contact._Sid;
			}
		}
		/// <summary>
		/// Table form of the SID derivation, which Handler calls before every merge.
		/// </summary>
		private void HandleSID(Hashtable userinfos)
		{
			foreach( UserInfo info in userinfos.Values )
			{
				info.contact._Sid = SipcCodeDefine.getSidFromUri(info.contact._Uri);
				if( info.contact._friendsType == FriendsType.BIM )
					info.contact.MobileNo = info.contact._Sid;
			}
		}

		/// <summary>
		/// Returns None when the store, its list or the contact is missing. Otherwise it returns
		/// the stored status.
		/// </summary>
		private StatusType GetOldStatus(string uri)
		{
			StatusType oldstatus = StatusType.None;
			if(_Contacts==null) return oldstatus;
			if(_Contacts.UserInfoList==null)return oldstatus;
			UserInfo i = _Contacts.GetUserInfo(uri);
			if(i!=null)
				oldstatus = i.contact._statuType;
			return oldstatus;
		}

		/// <summary>
		/// Retargets open chat sessions whose target equals an added contact's ChangedUri. The
		/// session takes the contact's new URI and is reset to NO. The messenger list's SyncRoot is
		/// held throughout.
		/// </summary>
		private void dealIMList(NTFContacts contacts)
		{
			object o;
            lock (o = Messenger.MessengerList.SyncRoot)
            {
                foreach (IMManager m in Messenger.MessengerList.Values)
                {
                    string toUri = m.toUri;
                    foreach (UserInfo info in contacts.AddedContact)
                    {
                        if (info.ChangedUri == toUri)
                        {
                            m.Status = IMManagerStatus.NO;
                            m.toUri = info.contact._Uri;
                        }
                    }
                    foreach (UserInfo info in contacts.AddMobileBuddy)
                    {
                        if (info.ChangedUri == toUri)
                        {
                            m.Status = IMManagerStatus.NO;
                            m.toUri = info.contact._Uri;
                        }
                    }
                }
            }
		}
		/// <summary>
		/// Merges received contact info into the stored objects. Entries are looked up in the main
		/// list first, then the block list, and an unknown entry is taken as received, with a local
		/// or default portrait. BIM entries get the fixed mobile portrait and are left out of the
		/// returned list.
		/// </summary>
		private void dealwithContactInfo(RspContacts contacts)
		{
            if (contacts == null || contacts.UserInfoList == null)
                return;

			Hashtable userlist = new Hashtable();
			string photoCRCString = string.Empty;
			string photoPath = string.Empty;
			Image imgUserFace = null;

			UserInfo olduserinfo = null;
			foreach(UserInfo info in contacts.UserInfoList.Values)
			{
				photoCRCString = string.Empty ;
				photoPath = string.Empty ;
				imgUserFace = ToolsUtility.ioManager.LoadPortrait(info.contact._Uri , out photoCRCString,out photoPath ) ;
				olduserinfo = _Contacts.GetUserInfo(info.contact._Uri);
				if(olduserinfo == null)
					olduserinfo = _Contacts.GetBlockedInfo(info.contact._Uri);

				if(olduserinfo!=null)
					common.CopyUserInfoAll(olduserinfo,info);
				else
				{
					olduserinfo=info;
					if ( imgUserFace != null )
					{
						olduserinfo.contact._userFace = imgUserFace ;
						olduserinfo.Photo_Path = photoPath;
						olduserinfo.PhotoCRC = photoCRCString ;
					}
					else
						olduserinfo.contact._userFace = ToolsUtility.ioManager.LoadDefaultPortrait(olduserinfo.contact._genderType,out olduserinfo.Photo_Path );

				}
				if( olduserinfo.contact._friendsType == FriendsType.BIM )
				{
					olduserinfo.contact._userFace = ToolsUtility.ioManager.MobileBuddyPortrait;
					olduserinfo.Photo_Path = ToolsUtility.ioManager.MobileBuddyPortraitPath;
				}
				else
				{
					// A non-blank stored CRC that differs from the local file's CRC triggers a
					// download of the longest portrait.
					if (olduserinfo.PhotoCRC != null && olduserinfo.PhotoCRC.Trim().Length >0 )
						if (olduserinfo.PhotoCRC != photoCRCString)
							// 当头像CRC与本地的不相同时，去服务器端重新拿数据
							this._httpManager.GetPortrait(olduserinfo.contact._Uri,olduserinfo.PhotoCRC,PortraitSize.longest);

					userlist[olduserinfo.contact._Uri] = olduserinfo;	
				}
			}
			// The payload now holds the stored objects, so listeners and UpdateContacts see the
			// merged entries.
			contacts.UserInfoList = userlist;
		}

		
		/// <summary>
		/// Copies one presence record onto a contact while holding the contact's lock. Fields
		/// absent from the record are left unchanged. The last three blocks override the status for
		/// contacts that are inactive, chat friends or unprovisioned, so they must stay at the end.
		/// </summary>
		private void SyncPresence(UserInfo p_objUserInfo,OnlinePresence p_objOnlinePresence)
		{
			if( p_objUserInfo == null || p_objOnlinePresence == null )
				return;

			lock(p_objUserInfo)
			{
				// Capabilities are matched by substring. With "simple-im;im-session", those two
				// flags become ACTIVE and the other three become INACTIVE.
				if(p_objOnlinePresence.DeviceCaps!=null)
				{
					// 装载设备能力值
					p_objUserInfo.contact._basic_device_caps = p_objOnlinePresence.DeviceCaps;
					if(p_objUserInfo.contact._basic_device_caps.IndexOf("simple-im")>=0)
						p_objUserInfo.Enable_Simple_Im=RelationStatus.ACTIVE;
					else p_objUserInfo.Enable_Simple_Im=RelationStatus.INACTIVE;

					if(p_objUserInfo.contact._basic_device_caps.IndexOf("im-session")>=0)
						p_objUserInfo.Enable_Im_Session=RelationStatus.ACTIVE;
					else p_objUserInfo.Enable_Im_Session=RelationStatus.INACTIVE;

					if(p_objUserInfo.contact._basic_device_caps.IndexOf("temp-group")>=0)
						p_objUserInfo.Enable_Group=RelationStatus.ACTIVE;
					else p_objUserInfo.Enable_Group=RelationStatus.INACTIVE;

					if(p_objUserInfo.contact._basic_device_caps.IndexOf("poc")>=0)
						p_objUserInfo.Enable_Poc=RelationStatus.ACTIVE;
					else p_objUserInfo.Enable_Poc=RelationStatus.INACTIVE;

					if(p_objUserInfo.contact._basic_device_caps.IndexOf("personal-group")>=0)
						p_objUserInfo.Enable_Personal_Group=RelationStatus.ACTIVE;
					else p_objUserInfo.Enable_Personal_Group=RelationStatus.INACTIVE;
				}


				if(p_objOnlinePresence.DeviceType!=null)
				{
					// Case-insensitive mapping. Any unlisted device name gives None.
					switch(p_objOnlinePresence.DeviceType.ToLower())
					{
						case "pc":
							p_objUserInfo.contact._deviceType = DeviceType.Computer ;
							break ;
						case "smartphone":
						case "pocketpc":
						case "symbian":
						case "j2me":
						case "wv":
						case "poc":
						case "symbianr1":
						case "j2mer1":
						case "linuxmoto":
							p_objUserInfo.contact._deviceType = DeviceType.Mobile;
							break;
						case "wap":
						case "web":
							p_objUserInfo.contact._deviceType = DeviceType.Web ;
							break ;
						default:
							p_objUserInfo.contact._deviceType = DeviceType.None;
							break ;
				
					}
				}
				if(p_objOnlinePresence.Device_ID!=null)
					p_objUserInfo.contact.DeviceID = p_objOnlinePresence.Device_ID ;

				// 个性状态设备
                if (p_objOnlinePresence.ExtendedPresence != null)
                {
                    // The previous extended status is kept before it is overwritten.
                    p_objUserInfo.contact.PriviousExtendedStatusType = p_objUserInfo.contact._extend_statuType;
                    p_objUserInfo.contact._extend_statuType = p_objOnlinePresence.ExtendedPresence;
                }

				if(p_objOnlinePresence.BasicPresence!=null)			
				{
                    // A blank status keeps the current one and only copies it into the
                    // previous-status field.
                    if (p_objOnlinePresence.BasicPresence.Trim().Length > 0)
                    {
                        p_objUserInfo.contact.PriviousStatusType = p_objUserInfo.contact._statuType;
                        p_objUserInfo.contact._statuType = SipcCodeDefine.Get_StatusType(p_objOnlinePresence.BasicPresence);
                        if (p_objUserInfo.contact._statuType == StatusType.OffLine)
                            p_objUserInfo.contact._deviceType = DeviceType.None;

                        // When a contact comes online from OffLine or None and has a stored CRC,
                        // the local portrait file is checked. A CRC mismatch fetches the small
                        // portrait.
                        if (p_objUserInfo.contact._statuType == StatusType.OnLine || p_objUserInfo.contact._statuType == StatusType.Hidden || p_objUserInfo.contact._statuType == StatusType.Leave)
                            if (p_objUserInfo.contact.PriviousStatusType == StatusType.OffLine || p_objUserInfo.contact.PriviousStatusType == StatusType.None)
                                if (p_objUserInfo.PhotoCRC != null && p_objUserInfo.PhotoCRC.Trim().Length > 0)
                                {
                                    Image _imgtemp = null;
                                    string slocalcrc = string.Empty;
                                    string spath = string.Empty;
                                    _imgtemp = ToolsUtility.ioManager.LoadPortrait(p_objUserInfo.contact._Uri, out slocalcrc, out spath);
                                    if (p_objUserInfo.PhotoCRC != slocalcrc)
                                        _httpManager.GetPortrait(p_objOnlinePresence.Uri, p_objOnlinePresence.ThumbNailCRC, PortraitSize.Small);
                                }
                    }
                    else
                    {
                        p_objUserInfo.contact.PriviousStatusType = p_objUserInfo.contact._statuType;
                    }
				}

				if(p_objOnlinePresence.NickName!=null)
					p_objUserInfo.contact._nickName = p_objOnlinePresence.NickName ;

                if (p_objOnlinePresence.Impresa != null)
                    p_objUserInfo.contact._presence = p_objOnlinePresence.Impresa;

				// 与本地不匹配，则下载头像
				if(p_objOnlinePresence.ThumbNailCRC!=null && p_objOnlinePresence.ThumbNailCRC.Trim().Length >0 && p_objOnlinePresence.ThumbNailCRC != p_objUserInfo.PhotoCRC)
				{
					p_objUserInfo.PhotoCRC = p_objOnlinePresence.ThumbNailCRC ;
                    if (p_objUserInfo.contact._statuType != StatusType.OffLine && p_objUserInfo.contact._statuType != StatusType.None)
						_httpManager.GetPortrait(p_objOnlinePresence.Uri,p_objOnlinePresence.ThumbNailCRC,PortraitSize.Small);
				}

				if(p_objOnlinePresence.MobileNumber!=null)
					p_objUserInfo.contact.MobileNo = p_objOnlinePresence.MobileNumber;

				if(p_objOnlinePresence.ScoreLevel!=null)
					p_objUserInfo.contact._ScoreLevel = Int32.Parse(p_objOnlinePresence.ScoreLevel);
				
				if(p_objOnlinePresence.ExtendedSMS!=null)
				{
					try
					{
						p_objUserInfo.contact.AcceptSMSPoint = System.DateTime.Now.Add(TimeSpan.Parse(p_objOnlinePresence.ExtendedSMS));
					}
					catch(Exception ex)
					{
						p_objUserInfo.contact.AcceptSMSPoint = System.DateTime.Now;
					}
				}

				// A status code of "404" marks provisioning INACTIVE, and any other code marks it
				// ACTIVE. Without a status code, provisioning stays as it was.
				if(p_objOnlinePresence.StatusCode!=null)
					if(p_objOnlinePresence.StatusCode.Trim()=="404")
						p_objUserInfo.provsioning=RelationStatus.INACTIVE;
					else
						p_objUserInfo.provsioning=RelationStatus.ACTIVE;

                //关系未生效的联系人，不显示其他状态
				if(p_objUserInfo.contact._relation_status!=RelationStatus.ACTIVE)
				{
					p_objUserInfo.contact._statuType = StatusType.OffLine;
					p_objUserInfo.contact._deviceType = DeviceType.None;
					p_objUserInfo.contact.AcceptSMSPoint = System.DateTime.Now.AddYears(-1);
				}
                // Chat friends never show presence. They are offline with cleared signature and
                // extended status, and their SMS acceptance time is a year ahead.
                if (p_objUserInfo.contact._friendsType == FriendsType.Chatfriend)
				{
					p_objUserInfo.contact._deviceType = DeviceType.None;
					p_objUserInfo.contact._statuType = StatusType.OffLine;
					p_objUserInfo.contact.AcceptSMSPoint = System.DateTime.Now.AddYears(1);
					p_objUserInfo.contact._presence = string.Empty ;
					p_objUserInfo.contact._extend_statuType = string.Empty;


				}
                // Unprovisioned contacts also lose their names and status text.
                if (p_objUserInfo.provsioning == RelationStatus.INACTIVE)
				{
					p_objUserInfo.contact._statuType = StatusType.OffLine;
					p_objUserInfo.contact._deviceType = DeviceType.None;
					p_objUserInfo.contact.AcceptSMSPoint = System.DateTime.Now.AddYears(1);
					p_objUserInfo.contact._locationName = string.Empty;
					p_objUserInfo.contact._IsLocalName = false;
					p_objUserInfo.contact._nickName = string.Empty;
					p_objUserInfo.contact._presence = string.Empty ;
					p_objUserInfo.contact._extend_statuType = string.Empty;

				}
			}
		}

		/// <summary>
		/// Applies a contact notification to _Contacts in a fixed order: deletions, modifications,
		/// additions, then blacklist moves. Each category array must be non-null, because its
		/// Length is read, and _Contacts must exist.
		/// </summary>
		private void SetContactNotified(NTFContacts UserInfos)
		{
			if(UserInfos == null)
				return;
			if(UserInfos.DeleteChatFriend.Length != 0)
			{
				foreach( UserInfo info in UserInfos.DeleteChatFriend )
				{
					_Contacts.DeleteContact(info.contact._Uri);
				}
			}
			if(UserInfos.DeleteMobileBuddy.Length != 0)
			{
				foreach( UserInfo info in UserInfos.DeleteMobileBuddy )
				{
					_Contacts.DeleteContact(info.contact._Uri);
				}
			}
			if(UserInfos.DeletedContact.Length != 0)
			{
				foreach( UserInfo info in UserInfos.DeletedContact )
				{
					_Contacts.DeleteContact(info.contact._Uri);
				}
			}
			if(UserInfos.ModifiedContact.Length != 0)
			{
				foreach( UserInfo info in UserInfos.ModifiedContact )
				{
                    // A missing contact list returns from the whole method, which skips every
                    // category after this one.
                    if (_Contacts.UserInfoList == null)
                        return;
					UserInfo oldinfo = _Contacts.GetUserInfo(info.contact._Uri);
					if(oldinfo!=null)
						common.CopyContact(oldinfo.contact,info.contact);
				}
			}
			if(UserInfos.UpdateMobileBuddy.Length != 0)
			{
				foreach( UserInfo info in UserInfos.UpdateMobileBuddy)
				{
					UserInfo oldinfo = _Contacts.GetUserInfo(info.contact._Uri);
					if(oldinfo != null)
						common.CopyContact(oldinfo.contact,info.contact);
				}
			}
			if(UserInfos.AddMobileBuddy.Length != 0)
			{
				foreach( UserInfo info in UserInfos.AddMobileBuddy )
				{
					_Contacts.AddContact(info);
				}
			}
			if(UserInfos.AddedContact.Length != 0)
			{
				foreach( UserInfo info in UserInfos.AddedContact )
				{
					_Contacts.AddContact(info);
				}
			}
			if(UserInfos.SmsInviteSucceded.Length != 0)
			{
				foreach( UserInfo info in UserInfos.SmsInviteSucceded )
				{
				}
			}
			// Chat friends are filed under the "-1" last-contacts group.
			if(UserInfos.AddChatFriend.Length != 0)
			{
				foreach( UserInfo info in UserInfos.AddChatFriend )
				{
					info.contact._parentContactListId = "-1";
					_Contacts.AddContact(info);
				}
			}
			if(UserInfos.RemoveFromBlackList.Length != 0)
			{
				foreach( UserInfo info in UserInfos.RemoveFromBlackList )
				{
					_Contacts.DeleteBlockedContact(info.contact._Uri);
				}
			}
			// A blocked main-list contact saves its current type before being marked Blacklist,
			// matching what UpdateContacts does.
			if(UserInfos.AddToBlackList.Length != 0)
			{
				foreach( UserInfo info in UserInfos.AddToBlackList )
				{
					_Contacts.AddBlockedContact(info);
					UserInfo removeui = _Contacts.GetUserInfo(info.contact._Uri);
					if (removeui != null)
					{
						removeui.contact.BlockPrevType = removeui.contact._friendsType;
						removeui.contact._friendsType = FriendsType.Blacklist;
					}
				}
			}
		}

		/// <summary>
		/// Records the latest add-request type for a URI. The entry is removed before Add, because
		/// Hashtable.Add throws on a duplicate key, so the newest request wins.
		/// </summary>
		private void addToAddContactApplicationList(string uri, string type)
		{
			if (_AddContactRequest == null)
				_AddContactRequest = new Hashtable();

			if (_AddContactRequest.Contains(uri))
				_AddContactRequest.Remove(uri);

			_AddContactRequest.Add(uri, type);
		}

		/// <summary>
		/// 检查是否是AddContact响应，如果是进行相关的操作
		/// </summary>
		/// <param name="userinfos"></param>
		/// <returns></returns>
		private void CheckImportList(McpNetEventArgs e,Hashtable userinfos)
		{
			if(_ImportList == null)
				return;

			// Holding this lock orders the check against AddContactAndMobile's registration loop.
			lock(_ImportList.SyncRoot)
			{
				if(_ImportList.Contains(e.response.CallID.ToString()))
				{
					foreach(UserInfo info in _ImportResult.UserInfoList.Values)
					{
						// Rows still keyed by a call ID are pending. For example, row "102"
						// becomes the URI that was sent under ID 102.
						if(info.contact._Uri == e.response.CallID.ToString())
						{
							info.contact._Uri = _ImportList[e.response.CallID.ToString()].ToString();
							info.status = (ServiceStatusCode)e.response.StatusCode;
							if(e.eventType == Event.ADD_BUDDY)
								info.contact._friendsType = FriendsType.Mcloud;
							else
								info.contact._friendsType = FriendsType.BIM;
							if (userinfos != null)
							{
                                foreach (UserInfo j in userinfos.Values)
                                {
                                    j.contact.MobileNo = info.contact.MobileNo;
                                }
							}
							break;
						}
					}
					_ImportList.Remove(e.response.CallID.ToString());
				}

				// 如果查询列表结束将其清空
				if(_ImportList.Keys.Count == 0 && _contactChanged != null)
				{					
					IMContactEventArgs cea = new IMContactEventArgs();
					cea.Event = Event.SET_MAGIC_LABEL;
					cea.Status = 200;
					cea.CallID = _importListCallid;
					cea.Data = _ImportResult;
                    _contactChanged(null, cea);

					_ImportList = null;
					_importListCallid = 0;
					_ImportResult = null;
				}
			}
		}

		/// <summary>
		/// 启动超时线程 超时时间为200秒如果有超时发生触发超时事件
		/// </summary>
		private void ProcessImportList()
		{
			// Polls every two seconds while registration is running. The thread exits quietly once
			// CheckImportList clears the table. After _IMPORT_TIMEOUT seconds, it reports status
			// 403 "Forbidden" with the partial results and resets the import. If registration
			// stops, the thread ends without any event.
			DateTime dtStartElapsedTime = DateTime.Now;
			while(ManagerInstance.IMCoreNetClient.GetRegistrationManager().RegistrationStage == RegistrationStage.Running)
			{
                if ((DateTime.Now - dtStartElapsedTime).TotalSeconds >= _IMPORT_TIMEOUT)
                {
                    // The reset below happens only when a listener is attached. Either way, the
                    // loop ends.
                    if (_contactChanged != null)
                    {
                        IMContactEventArgs cea = new IMContactEventArgs();
                        cea.Event = Event.SET_MAGIC_LABEL;
                        cea.Status = 403;
                        cea.tag = "Forbidden";
                        cea.Data = _ImportResult;
                        cea.CallID = _importListCallid;
                        _contactChanged(null, cea);

                        _ImportList = null;
                        _importListCallid = 0;
                        _ImportResult = null;
                    }
                    break;
                }
                // A null table means CheckImportList already finished the import.
                if( _ImportList == null )
                    return;
                Thread.Sleep(2000);
			}

		}



		#endregion
	}
}
