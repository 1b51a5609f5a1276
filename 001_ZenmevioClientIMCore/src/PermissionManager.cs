/*
 * Manages privacy permissions: one global Authorization kept in ToolsUtility._globalAuthorization,
 * and per-contact Authorization records cached by uri in a static dictionary. The Set and Get
 * methods build a request body, send it through the SipcApp with a fresh call id, and return that
 * id. Replies and server notifications come back through Handler, which parses them, updates the
 * global record or merges contact records into the cache via SyncPermission and CopyAuth, and then
 * raises PermissionChanged. The check methods answer questions from the cache, falling back to the
 * global record, which therefore must already be loaded.
 */
using System;
using System.Collections.Specialized;
using Zenmevio.Client.Net.App;
using Zenmevio.Client.Net.Mcp;
using Zenmevio.Client.Mobile.Utility;
using McpMessageEvent = Zenmevio.Client.Net.Mcp.Event;

namespace Zenmevio.Client.IMCore
{
	/// <summary>
	/// PermissionManager 的摘要说明。
	/// </summary>
	public class PermissionManager:ManagerBase
	{
		/// <summary>
		/// Static, so every PermissionManager shares one cache keyed by contact uri; SyncPermission
		/// writes it under a lock on the dictionary itself, while checkContact and CheckIVR read it
		/// without that lock.
		/// </summary>
		private static  HybridDictionary _ContactAuths=new HybridDictionary();

		private IMPermissionEventHandler _IMPermissionEvent;
		public event IMPermissionEventHandler PermissionChanged
		{
			// Synchronized on an instance accessor locks the instance during the add or remove, so
			// concurrent subscriptions do not overwrite each other's delegate list.
			[System.Runtime.CompilerServices.MethodImpl(
				 System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{

				_IMPermissionEvent += value;

			}

			[System.Runtime.CompilerServices.MethodImpl(
				 System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{

				_IMPermissionEvent -= value;

			}
		}

		/// <summary>
		/// CallID starts at 0 here; each request method below uses its own local id from
		/// Common.GetCallID rather than this field.
		/// </summary>
		internal PermissionManager(SipcApp app)
		{
			Type = ManagerType.PermissionManager;
			CallID = 0;
			_app = app;
		}

		/// <summary>
		/// Returns before any parsing when nothing is subscribed, so with no subscriber incoming
		/// replies and notifications update neither ToolsUtility._globalAuthorization nor the
		/// contact cache.
		/// </summary>
		internal override void Handler(McpNetEventArgs e)
		{
			if (_IMPermissionEvent == null)
				return;

			IMPermissionEventArgs pea = new IMPermissionEventArgs();
			pea.status = e.status;
			pea.tag = EventDescription.GetDescription((int)e.status);
			pea.CallID = e.CallID;
            pea.Type = e.eventType;

			//获取权限设置
            // A notification carries its entries in the request; a reply in the response.
            if( (e.IsResponse ? e.response.Body : e.request.Body).Length < 1 )
                pea.authInfo = null;
            else if (e.eventType == McpMessageEvent.GetGlobal_Permission)
            {
                // The parsed global record replaces ToolsUtility._globalAuthorization before any
                // later contact merge reads it, and the event carries that same object as its only
                // entry.
                ToolsUtility._globalAuthorization = McpResponseBuilder.objResponseBuilder.GetGlobalPermission(e.response.Body);
				pea.authInfo = new Zenmevio.Client.Mobile.Utility.Authorization[]{ToolsUtility._globalAuthorization};
            }
            else if (e.eventType == McpMessageEvent.GetContact_Permission)
            {
				// SyncPermission also swaps each array slot for the cached object, so subscribers
				// receive the cache's instances rather than the freshly parsed ones.
				pea.authInfo = McpResponseBuilder.objResponseBuilder.GetContactPermission(e.response.Body);
				SyncPermission(pea.authInfo);
            }

			//设置权限
			else if (e.eventType == McpMessageEvent.SetGlobal_Permission)
			{
				pea.authInfo = new Zenmevio.Client.Mobile.Utility.Authorization[]{McpResponseBuilder.objResponseBuilder.SetGlobalPermission(e.response.Body)};
                ToolsUtility._globalAuthorization = pea.authInfo[0];
            }
            else if (e.eventType == McpMessageEvent.SetContact_Permission)
            {
                pea.authInfo = McpResponseBuilder.objResponseBuilder.SetContactPermission(e.response.Body);
                SyncPermission(pea.authInfo);
            }
            else if (e.eventType == McpMessageEvent.NTF_update_permission)
            {
                pea.authInfo = McpResponseBuilder.objResponseBuilder.NTF_Permission(e.request.Body);
                SyncPermission(pea.authInfo);                
            }

			// Raised even when authInfo is null; an event kind not matched above also arrives here
			// with authInfo null.
			_IMPermissionEvent(null,pea);
		}

		/// <summary>
		/// A uri not yet cached is added using the incoming object itself, which CopyAuth then
		/// resolves in place because source and destination are the same object; a cached uri keeps
		/// its existing object and has its fields overwritten. Two entries with the same uri end as
		/// one object in both slots, holding the later entry's values, and a null array throws on
		/// Length.
		/// </summary>
		internal void SyncPermission(Zenmevio.Client.Mobile.Utility.Authorization[] authInfo)
        {
            ToolsUtility.LogMemory("IMCore.PermissionManager SyncPermission Start");
            lock (_ContactAuths)
            {
				if(_ContactAuths == null)
					_ContactAuths = new HybridDictionary();

				for ( int i = 0 ; i < authInfo.Length ; i++ )
				{
                    if (_ContactAuths.Contains(authInfo[i].uri) == false)
                        _ContactAuths.Add(authInfo[i].uri, authInfo[i]);

					Authorization dest = _ContactAuths[authInfo[i].uri] as Zenmevio.Client.Mobile.Utility.Authorization;
					// Example: the cached Email is ALLOW, the incoming Email is IGNORE and the
					// global Email is DENY; the cached Email becomes DENY, because IGNORE takes
					// the global value rather than keeping the old one.
					CopyAuth(dest,authInfo[i]);
					authInfo[i]=dest;
				}
			}
            ToolsUtility.LogMemory("IMCore.PermissionManager SyncPermission End");
        }

		/// <summary>
		/// Version is always copied and uri never is. An IGNORE field takes the global record's
		/// value, which may itself be IGNORE, except identity, which falls back to DENY, and
		/// Presence, which falls back to ALLOW. A null global record throws NullReferenceException
		/// at the first global-backed IGNORE field.
		/// </summary>
		private void CopyAuth(Zenmevio.Client.Mobile.Utility.Authorization dest,Zenmevio.Client.Mobile.Utility.Authorization source)
		{
			dest.version=source.version;

			if(source.Birthay != Zenmevio.Client.Mobile.Utility.BuddyRelationStatus.E_PERMISSION_IGNORE)
				dest.Birthay = source.Birthay;
			else
				dest.Birthay=ToolsUtility._globalAuthorization.Birthay;

			if(source.BuddyMobileChat != Zenmevio.Client.Mobile.Utility.IvrRelationStatus.IVR_RELATION_IGNORE)
				dest.BuddyMobileChat = source.BuddyMobileChat;
			else
				dest.BuddyMobileChat = ToolsUtility._globalAuthorization.BuddyMobileChat;

			if(source.Business != Zenmevio.Client.Mobile.Utility.BuddyRelationStatus.E_PERMISSION_IGNORE)
				dest.Business = source.Business;
			else
				dest.Business = ToolsUtility._globalAuthorization.Business;

			if(source.Contact != Zenmevio.Client.Mobile.Utility.BuddyRelationStatus.E_PERMISSION_IGNORE)
				dest.Contact = source.Contact;
			else
				dest.Contact = ToolsUtility._globalAuthorization.Contact;

			if(source.Email != Zenmevio.Client.Mobile.Utility.BuddyRelationStatus.E_PERMISSION_IGNORE)
				dest.Email = source.Email;
			else
				dest.Email = ToolsUtility._globalAuthorization.Email;

			if(source.GlobalAddedMe != Zenmevio.Client.Mobile.Utility.BuddyRelationStatus.E_PERMISSION_IGNORE)
				dest.GlobalAddedMe = source.GlobalAddedMe;
			else
				dest.GlobalAddedMe = ToolsUtility._globalAuthorization.GlobalAddedMe;

			if(source.identity != Zenmevio.Client.Mobile.Utility.BuddyRelationStatus.E_PERMISSION_IGNORE)
				dest.identity = source.identity;
			else
				dest.identity = Zenmevio.Client.Mobile.Utility.BuddyRelationStatus.E_PERMISSION_DENY;

			if(source.PhoneNumber != Zenmevio.Client.Mobile.Utility.BuddyRelationStatus.E_PERMISSION_IGNORE)
				dest.PhoneNumber = source.PhoneNumber;
			else
				dest.PhoneNumber = ToolsUtility._globalAuthorization.PhoneNumber;

			if(source.Presence != Zenmevio.Client.Mobile.Utility.BuddyRelationStatus.E_PERMISSION_IGNORE)
				dest.Presence = source.Presence;
			else
				dest.Presence = Zenmevio.Client.Mobile.Utility.BuddyRelationStatus.E_PERMISSION_ALLOW;

		}

        /// <summary>
        /// Only sends the request; ToolsUtility._globalAuthorization changes when the
        /// SetGlobal_Permission reply reaches Handler, and identity, uri and version keep whatever
        /// Authorization initializes them to.
        /// </summary>
        public void SetDefaultGlobalPermission()
        {
            Authorization g = new Authorization();
            g.PhoneNumber = BuddyRelationStatus.E_PERMISSION_DENY;
            g.Email = BuddyRelationStatus.E_PERMISSION_ALLOW;
            g.Birthay = BuddyRelationStatus.E_PERMISSION_ALLOW;
            g.Business = BuddyRelationStatus.E_PERMISSION_DENY;
            g.Presence = BuddyRelationStatus.E_PERMISSION_ALLOW;
            g.Contact = BuddyRelationStatus.E_PERMISSION_ALLOW;
            g.GlobalAddedMe = BuddyRelationStatus.E_PERMISSION_ASK;
            g.BuddyMobileChat = IvrRelationStatus.IVR_RELATION_ASK;

            SetGlobalPermission(g);
        }

        /// <summary>
        /// Copies each global setting it uses but replaces IGNORE with a concrete fallback, for
        /// example a global BuddyMobileChat of IGNORE becomes AUTH_TO_USE; it dereferences the
        /// global record, so that must be loaded.
        /// </summary>
        public void SetDefaultContactPermission(string uri)
        {
            Authorization g = new Authorization();
            g.uri = uri;
            g.identity = BuddyRelationStatus.E_PERMISSION_DENY;
            g.PhoneNumber = ToolsUtility._globalAuthorization.PhoneNumber;
            if (g.PhoneNumber == BuddyRelationStatus.E_PERMISSION_IGNORE)
                g.PhoneNumber = BuddyRelationStatus.E_PERMISSION_DENY;

            g.Email = ToolsUtility._globalAuthorization.Email;
            if (g.Email == BuddyRelationStatus.E_PERMISSION_IGNORE)
                g.Email = BuddyRelationStatus.E_PERMISSION_ALLOW;

            g.Birthay = ToolsUtility._globalAuthorization.Birthay;
            if (g.Birthay == BuddyRelationStatus.E_PERMISSION_IGNORE)
                g.Birthay = BuddyRelationStatus.E_PERMISSION_ALLOW;

            g.Business = ToolsUtility._globalAuthorization.Business; 
            if (g.Business == BuddyRelationStatus.E_PERMISSION_IGNORE)
                g.Business = BuddyRelationStatus.E_PERMISSION_DENY;

            g.Presence = BuddyRelationStatus.E_PERMISSION_ALLOW;
            g.Contact = BuddyRelationStatus.E_PERMISSION_ALLOW;
            g.BuddyMobileChat = ToolsUtility._globalAuthorization.BuddyMobileChat;
            if (g.BuddyMobileChat == IvrRelationStatus.IVR_RELATION_IGNORE)
                g.BuddyMobileChat = IvrRelationStatus.IVR_RELATION_AUTH_TO_USE;

            Authorization[] auths = new Authorization[1];
            auths[0] = g;

            SetContactPermission(auths);
        }

        /// <summary>
        /// Differs from SetDefaultContactPermission in three places: identity is ALLOW rather than
        /// DENY, PhoneNumber is ALLOW rather than taken from the global record, and an IGNORE
        /// BuddyMobileChat falls back to ASK rather than AUTH_TO_USE.
        /// </summary>
        public void SetDefaultMobileContactPermission(string uri)
        {
            Authorization g = new Authorization();
            g.uri = uri;
            g.identity = BuddyRelationStatus.E_PERMISSION_ALLOW;
            g.PhoneNumber = BuddyRelationStatus.E_PERMISSION_ALLOW;
            g.Email = ToolsUtility._globalAuthorization.Email;
            if (g.Email == BuddyRelationStatus.E_PERMISSION_IGNORE)
                g.Email = BuddyRelationStatus.E_PERMISSION_ALLOW;

            g.Birthay = ToolsUtility._globalAuthorization.Birthay;
            if (g.Birthay == BuddyRelationStatus.E_PERMISSION_IGNORE)
                g.Birthay = BuddyRelationStatus.E_PERMISSION_ALLOW;

            g.Business = ToolsUtility._globalAuthorization.Business; 
            if (g.Business == BuddyRelationStatus.E_PERMISSION_IGNORE)
                g.Business = BuddyRelationStatus.E_PERMISSION_DENY;

            g.Presence = BuddyRelationStatus.E_PERMISSION_ALLOW;
            g.Contact = BuddyRelationStatus.E_PERMISSION_ALLOW;
            g.BuddyMobileChat = ToolsUtility._globalAuthorization.BuddyMobileChat;
            if (g.BuddyMobileChat == IvrRelationStatus.IVR_RELATION_IGNORE)
                g.BuddyMobileChat = IvrRelationStatus.IVR_RELATION_ASK;

            Authorization[] auths = new Authorization[1];
            auths[0] = g;

            SetContactPermission(auths);
        }

		/// <summary>
		/// Returns the fresh id; Handler later copies each incoming event's CallID into
		/// IMPermissionEventArgs.CallID.
		/// </summary>
		public long SetGlobalPermission(Authorization auth)
		{
			long CallID = Common.GetCallID();
			McpBody setStatusBody = 
				McpRequestBuilder.objRequestBuilder.SetGlobalPremission(auth);

			_app.ServiceSender(McpMessageEvent.SetGlobal_Permission,setStatusBody,CallID,"");

			return CallID;
		}

		/// <summary>
		/// The whole array goes in one request, and the cache changes only when Handler merges the
		/// reply.
		/// </summary>
		public long SetContactPermission(Authorization[] auths)
		{
			long CallID = Common.GetCallID();
			McpBody setStatusBody = 
				McpRequestBuilder.objRequestBuilder.SetContactPermission(auths);
			_app.ServiceSender(McpMessageEvent.SetContact_Permission,setStatusBody,CallID,"");

			return CallID;
		}

		public long GetGlobalPermission(string version)
		{
			long CallID = Common.GetCallID();
			McpBody setStatusBody = 
				McpRequestBuilder.objRequestBuilder.GetGlobalPermission(version);

			_app.ServiceSender(McpMessageEvent.GetGlobal_Permission,setStatusBody,CallID,"");

			return CallID;
		}

		/// <summary>
		/// Sends a global request first when none is loaded, so CopyAuth has values to fall back
		/// on; both requests go out without waiting, and only the contact request's id is returned.
		/// </summary>
		public long GetContactPermission(string[] uri_list)
		{
            if( ToolsUtility._globalAuthorization == null )
                GetGlobalPermission("0");

            long CallID = Common.GetCallID();
			McpBody setStatusBody = 
				McpRequestBuilder.objRequestBuilder.GetContactPermission(uri_list);

            _app.ServiceSender(McpMessageEvent.GetContact_Permission, setStatusBody, CallID, "");
			return CallID;
		}

		/// <summary>
		/// Passes a null uri list to the builder and, unlike GetContactPermission, does not first
		/// request a missing global record.
		/// </summary>
		public long GetAllContactPermission()
		{
			long CallID = Common.GetCallID();
			McpBody setStatusBody = 
				McpRequestBuilder.objRequestBuilder.GetContactPermission(null);
			_app.ServiceSender(McpMessageEvent.GetContact_Permission,setStatusBody,CallID,"");
			return CallID;
		}

        #region 验证权限的函数
        /// <summary>
        /// The contact's cached Contact value (IGNORE when uncached) is combined with the global
        /// one. Blocked refuses; One and Two refuse only on a contact-level DENY; cocall lets a
        /// contact DENY or ALLOW decide and otherwise follows the global value; MutiFriend uses
        /// only the global value; other types are allowed. Example: cocall, no cached entry, global
        /// DENY gives false. The global record is read for every type.
        /// </summary>
        public bool checkContact(string uri, FriendsType type)
        {
            BuddyRelationStatus status = BuddyRelationStatus.E_PERMISSION_IGNORE;
            Authorization cu = _ContactAuths[uri] as Authorization;
            if (cu != null)
                status = cu.Contact;

            BuddyRelationStatus rel = BuddyRelationStatus.E_PERMISSION_IGNORE;
            rel = ToolsUtility._globalAuthorization.Contact;

            switch (type)
            {
                case FriendsType.Blocked:
                    return false;
                case FriendsType.One:
                    if (status == BuddyRelationStatus.E_PERMISSION_DENY)
                        return false;
                    else
                        return true;
                case FriendsType.cocall:
                    if (status == BuddyRelationStatus.E_PERMISSION_DENY)
                        return false;
                    else if (status == BuddyRelationStatus.E_PERMISSION_ALLOW)
                        return true;
                    else if (rel == BuddyRelationStatus.E_PERMISSION_DENY)
                        return false;
                    else
                        return true;
                case FriendsType.Two:
                    if (status == BuddyRelationStatus.E_PERMISSION_DENY)
                        return false;
                    else
                        return true;
                case FriendsType.MutiFriend:
                    if (rel == BuddyRelationStatus.E_PERMISSION_DENY)
                        return false;
                    else
                        return true;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Throws NullReferenceException if the global record is not loaded.
        /// </summary>
        public BuddyRelationStatus checkBuddy()
        {
            return ToolsUtility._globalAuthorization.GlobalAddedMe;
        }

        /// <summary>
        /// The contact's BuddyMobileChat is used, or the global one when it is uncached or IGNORE;
        /// the result can still be IGNORE, which maps to ALLOW for One and Two and to ASK for
        /// cocall and MutiFriend.
        /// </summary>
        public BuddyRelationStatus CheckIVR(string uri, FriendsType type)
        {
            IvrRelationStatus status = IvrRelationStatus.IVR_RELATION_IGNORE;
            Authorization cu = _ContactAuths[uri] as Authorization;
            if (cu != null)
                status = cu.BuddyMobileChat;
            if (status == IvrRelationStatus.IVR_RELATION_IGNORE)
                status = ToolsUtility._globalAuthorization.BuddyMobileChat;

            switch (type)
            {
                case FriendsType.Blocked:
                    return BuddyRelationStatus.E_PERMISSION_DENY;
                // One and Two differ only on FREE_TO_USE, which One maps to ASK and Two to DENY;
                // example: One with a global IVR_RELATION_ASK returns ALLOW.
                case FriendsType.One:
                    if ((status == IvrRelationStatus.IVR_RELATION_ALLOW) || 
                        (status == IvrRelationStatus.IVR_RELATION_ASK) ||
                        (status == IvrRelationStatus.IVR_RELATION_AUTO_ACCEPT_TO_USE) ||
                        (status == IvrRelationStatus.IVR_RELATION_IGNORE))
                        return BuddyRelationStatus.E_PERMISSION_ALLOW;
                    if (status == IvrRelationStatus.IVR_RELATION_AUTH_TO_USE || status == IvrRelationStatus.IVR_RELATION_FREE_TO_USE)
                        return BuddyRelationStatus.E_PERMISSION_ASK;
                    else
                        return BuddyRelationStatus.E_PERMISSION_DENY;
                // cocall and MutiFriend share one mapping: ALLOW allows, ASK, AUTH_TO_USE and
                // IGNORE ask, and every other value, including AUTO_ACCEPT_TO_USE and FREE_TO_USE,
                // denies.
                case FriendsType.cocall:
                    if (status == IvrRelationStatus.IVR_RELATION_ALLOW)
                        return BuddyRelationStatus.E_PERMISSION_ALLOW;
                    if ((status == IvrRelationStatus.IVR_RELATION_ASK) ||
                        (status == IvrRelationStatus.IVR_RELATION_AUTH_TO_USE) ||
                        (status == IvrRelationStatus.IVR_RELATION_IGNORE))
                        return BuddyRelationStatus.E_PERMISSION_ASK;
                    else
                        return BuddyRelationStatus.E_PERMISSION_DENY;
                case FriendsType.Two:
                    if ((status == IvrRelationStatus.IVR_RELATION_ALLOW) ||
                        (status == IvrRelationStatus.IVR_RELATION_ASK) ||
                        (status == IvrRelationStatus.IVR_RELATION_AUTO_ACCEPT_TO_USE) ||
                        (status == IvrRelationStatus.IVR_RELATION_IGNORE))
                        return BuddyRelationStatus.E_PERMISSION_ALLOW;
                    if (status ==  IvrRelationStatus.IVR_RELATION_AUTH_TO_USE )
                        return BuddyRelationStatus.E_PERMISSION_ASK;
                    else
                        return BuddyRelationStatus.E_PERMISSION_DENY;
                case FriendsType.MutiFriend:
                    if (status == IvrRelationStatus.IVR_RELATION_ALLOW)
                        return BuddyRelationStatus.E_PERMISSION_ALLOW;
                    if ((status == IvrRelationStatus.IVR_RELATION_ASK) ||
                        (status == IvrRelationStatus.IVR_RELATION_AUTH_TO_USE) ||
                        (status == IvrRelationStatus.IVR_RELATION_IGNORE))
                        return BuddyRelationStatus.E_PERMISSION_ASK;
                    else
                        return BuddyRelationStatus.E_PERMISSION_DENY;
                // An unlisted type yields ASK here, whereas checkContact allows it.
                default:
                    return BuddyRelationStatus.E_PERMISSION_ASK;
            }
        }


        #endregion

    }
}
