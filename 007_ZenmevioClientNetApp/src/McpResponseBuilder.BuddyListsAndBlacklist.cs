/*
 * Turns server reply and notification bodies about contact lists, blacklists, contact requests and
 * presence into client objects such as UserInfo, Group, NTFContacts and Hashtable. Each McpBody
 * method calls RefreshReader, then walks the body with Read, acts only on start elements, and
 * picks attributes off the elements it recognises. Values from later matching elements overwrite
 * earlier ones unless they are collected into a list or table. Every loop sits in a try with an
 * empty catch, so a failure part way through ends parsing quietly and the method returns whatever
 * it had gathered by then. Presence is different: it parses a raw XML string with its own
 * XmlTextReader.
 */
using System;
using System.Collections;
using System.Xml;
using System.Text;
using System.IO;
using Microsoft.VisualBasic;
using Zenmevio.Client.Net.Mcp;
using Zenmevio.Client.Mobile.Utility;
using Attribute = Zenmevio.Client.Net.Mcp.Attribute;

namespace Zenmevio.Client.Net.App
{
	/// <summary>
	/// This class for building Mcp responses received from COMMS
	/// </summary>
	public partial class McpResponseBuilder
	{
		public McpResponseBuilder()
		{
		}
        /// <summary>
        /// response for SetBuddyList
        /// </summary>
        /// <param name="p_objMcpBody"></param>
        /// <returns></returns>
        public UserInfo SetBuddyLists(McpBody p_objMcpBody)
        {
            // One UserInfo is filled in place, so when the body holds several moblieContact or
            // ChatFriend elements, the last one's values are the ones returned; the version comes
            // from the last contactList element.
            UserInfo objUserInfo = new UserInfo();
            p_objMcpBody.RefreshReader();
            try
            {

                while (p_objMcpBody.Read())
                {
                    if (p_objMcpBody.CurrentFragment.NodeType == XmlNodeType.Element)//start element
                    {

                        if (p_objMcpBody.CurrentFragment.Element == Element.contactList)
                            objUserInfo.version = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_SetBuddyLists_VERSION] as string;
                        if (p_objMcpBody.CurrentFragment.Element == Element.moblieContact)
                        {
                            objUserInfo.contact._friendsType = FriendsType.Contacts;
                            objUserInfo.contact._Uri = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_SetBuddyLists_URI] as string;
                            // The list ids arrive separated by semicolons and are stored separated
                            // by spaces, so "1;3;5" becomes "1 3 5". No null check is done on this
                            // attribute here, so if the lookup yields null, ToString throws, the
                            // empty catch ends the loop, and the object is returned as filled so
                            // far.
                            objUserInfo.contact._parentContactListId = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_SetBuddyLists_BUDDY_LISTS].ToString().Replace(";", " ");
                        }
                        if (p_objMcpBody.CurrentFragment.Element == Element.ChatFriend)
                        {
                            objUserInfo.contact._friendsType = FriendsType.MobileContacts;
                            objUserInfo.contact._Uri = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_SetBuddyLists_URI] as string;
                            objUserInfo.contact._parentContactListId = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_SetBuddyLists_BUDDY_LISTS].ToString().Replace(";", " ");
                        }
                    }

                }
            }
            catch
            {

            }

            return objUserInfo;
        }
        /// <summary>
        /// response for CreateBuddyList
        /// </summary>
        /// <param name="p_objMcpBody"></param>
        /// <param name="version"></param>
		public Group CreateBuddyList(McpBody p_objMcpBody,ref string version)
		{
            // The version is written to the caller's variable only when a contactListAckData
            // element is read; otherwise the caller's value is left as it was. If no buddy-list
            // element appears, the Group comes back as freshly built, with type not set to
            // ContactList.
            Group objGroup = new Group();
			p_objMcpBody.RefreshReader();			
			try
			{
			
				while( p_objMcpBody.Read() )
				{
					if( p_objMcpBody.CurrentFragment.NodeType == XmlNodeType.Element )//start element
					{
										
						if( p_objMcpBody.CurrentFragment.Element == Element.contactListAckData )
							version = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_CreateBuddyList_VERSION] as string;
						if( p_objMcpBody.CurrentFragment.Element == Element.S_CreateBuddyList_BUDDY_LIST )
						{
							objGroup.name = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_CreateBuddyList_NAME] as string;
                            objGroup.id = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_CreateBuddyList_ID] as string;
                            objGroup.type = FriendsType.ContactList;
						}
					}
				}
			}
			catch{}

            return objGroup;
		}
		/// <summary>
		/// Reads the reply to a list deletion: the version from deleteListAckData goes into the
		/// caller's variable, and the deleted list's id comes from deleteGList. The id starts as an
		/// empty string, so an empty result means no deleteGList element was read; it can also be
		/// null when the element exists but the lookup gives no string.
		/// </summary>
		public string DeleteBuddyList(McpBody p_objMcpBody, ref string version)
		{
            string contactListID = "";
			p_objMcpBody.RefreshReader();			
			try
			{
			
				while(p_objMcpBody.Read()) 									
				{
					if (p_objMcpBody.CurrentFragment.NodeType == XmlNodeType.Element)//start element
					{	
						
						if (p_objMcpBody.CurrentFragment.Element == Element.deleteListAckData )
							version = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_DeleteBuddyList_VERSION] as string;						
						if (p_objMcpBody.CurrentFragment.Element == Element.deleteGList )
                            contactListID = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_DeleteBuddyList_ID] as string;	
					}
				}
			}
			catch{}

            return contactListID;			
		}
        /// <summary>
        /// Reads the reply to a list update: the version from setContactListAckData goes into the
        /// caller's variable, and the list's new name and id come from contactsListInfo. Unlike
        /// CreateBuddyList, the Group's type is not set here.
        /// </summary>
        public Group SetBuddyListInfo(McpBody p_objMcpBody, ref string version)
		{
            Group objGroup = new Group();
			p_objMcpBody.RefreshReader();			
						
			try
			{
			
				while(p_objMcpBody.Read()) 									
				{
					if (p_objMcpBody.CurrentFragment.NodeType == XmlNodeType.Element)//start element
					{	
						
						if (p_objMcpBody.CurrentFragment.Element == Element.setContactListAckData )
							version = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_SetBuddyListInfo_VERSION] as string;						
						if (p_objMcpBody.CurrentFragment.Element == Element.contactsListInfo )
						{
							objGroup.name  = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_SetBuddyListInfo_NAME] as string;
							objGroup.id = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_SetBuddyListInfo_ID] as string;
						}
					}
				}
			}
			catch{}

            return objGroup;
		}
		/// <summary>
		/// Returns the transaction id from the UpdateFriendAck element, or an empty string when no
		/// such element is read; a later UpdateFriendAck overwrites an earlier one.
		/// </summary>
		public string InviteMobileUser(McpBody p_objMcpBody)
		{
            string transactionID = "";
			p_objMcpBody.RefreshReader();						
			try
			{
			
				while(p_objMcpBody.Read()) 									
				{
					if (p_objMcpBody.CurrentFragment.NodeType == XmlNodeType.Element)//start element
					{		
						
						if (p_objMcpBody.CurrentFragment.Element == Element.UpdateFriendAck )
							transactionID = p_objMcpBody.CurrentFragment.Attributes[Attribute.TransactionID] as string;						
					}
				}
			}
			catch{}

			return transactionID;
		}
        /// <summary>
        /// response for HandleContactRequest
        /// </summary>
        /// <param name="p_objMcpBody"></param>
		public UserInfo HandleContactRequest(McpBody p_objMcpBody)
		{
            // The contact is built in a separate object and only attached to objUserInfo after the
            // loop finishes, so if an exception ends parsing, the returned UserInfo keeps its own
            // contact and none of the values read here.
            UserInfo objUserInfo = new UserInfo();
            BuddyContact tempContact = new BuddyContact();
			p_objMcpBody.RefreshReader();						
			try
			{
			
				while(p_objMcpBody.Read()) 									
				{
					if (p_objMcpBody.CurrentFragment.NodeType == XmlNodeType.Element)//start element
					{		
						
						if (p_objMcpBody.CurrentFragment.Element == Element.contactRequest )
						{
                            tempContact._Uri = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_HandleContactRequest_URI] as string;
							string authorize = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_HandleContactRequest_RELATION_STATUS] as string;
                            // These breaks leave the whole Read loop, not just the if, so a status
                            // of "0" or "2" stops reading at this element. The local name, list
                            // ids and online-notify flag are then never read, and the contact
                            // carries only its Uri and status. For "1", or for any other value,
                            // which leaves the status untouched, reading goes on with the
                            // attributes below.
                            if (authorize == "0")
                            {
                                tempContact._relation_status = RelationStatus.None;
								break; 
							}
                            if (authorize == "1")
                                tempContact._relation_status = RelationStatus.Friend;
                            if (authorize == "2")
                            {
                                tempContact._relation_status = RelationStatus.Hide;
								break; 
							}
							// The local-name flag is set only when the attribute is present, so a
							// contact with no local name keeps whatever default BuddyContact gives
							// it.
							if(p_objMcpBody.CurrentFragment.Attributes[Attribute.S_HandleContactRequest_LOCAL_NAME] != null)
							{
                                tempContact._locationName = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_HandleContactRequest_LOCAL_NAME] as string;
                                tempContact._IsLocalName = true;
							}
                            if (p_objMcpBody.CurrentFragment.Attributes[Attribute.S_HandleContactRequest_BUDDY_LISTS] != null)
                                tempContact._parentContactListId = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_HandleContactRequest_BUDDY_LISTS].ToString().Replace(";", " ");

                            // Only the text "0" turns notification off; any other present value,
                            // such as "1" or "yes", turns it on, and an absent attribute leaves
                            // the default in place.
                            if (p_objMcpBody.CurrentFragment.Attributes[Attribute.S_HandleContactRequest_ONLINE_NOTIFY] != null)
                                if (p_objMcpBody.CurrentFragment.Attributes[Attribute.S_HandleContactRequest_ONLINE_NOTIFY].ToString() == "0")
                                    tempContact.online_notify = false;
                                else
                                    tempContact.online_notify = true;
						}
					}
				}
                objUserInfo.contact = tempContact;
			}
			catch{}
            return objUserInfo;
		}
		
		/// <summary>
		/// This function is called when Subscribe to Presence Notify.
		/// It returns an NTFContacts instance that contains the info received from NTF MCP.
		/// This function will parse all type changes notification such as DeletedContact,AddedContacts,
		/// UpdateContact, Contact MobileContact etc.
		/// </summary>
		/// <param name="p_objMcpBody">McpBody instance returned from NTF</param>
		/// <returns>NTFContacts instance</returns>
		public NTFContacts NTF_Contact(McpBody p_objMcpBody)
		{
            // Each list collects one kind of change, and at the end every list becomes one array
            // in the returned NTFContacts. An entry lands in a list only when both its element
            // kind and the current Operation match one of the cases below.
            ArrayList AddedContact = new ArrayList();
            ArrayList ModifiedContact = new ArrayList();
            ArrayList DeletedContact = new ArrayList();
            ArrayList AddMobileBuddy = new ArrayList();
            ArrayList UpdateMobileBuddy = new ArrayList();
            ArrayList DeleteMobileBuddy = new ArrayList();
            ArrayList AddChatFriend = new ArrayList();
            ArrayList DeleteChatFriend = new ArrayList();
            ArrayList AddToBlackList = new ArrayList();
            ArrayList RemoveFromBlackList = new ArrayList();
            ArrayList AddBuddyApplication = new ArrayList();
            ArrayList SmsInviteSucceded = new ArrayList();
            UserInfo tempInfo = null;
            AddBuddyApplicationClass tmpclass = null;
			// Operation holds the Mop attribute of the latest contactAckData element, and it picks
			// the case for every contact element after it until another contactAckData arrives. It
			// starts empty, so contact elements read before any contactAckData match no case and
			// are dropped.
			string Operation = string.Empty;

            try
            {
                p_objMcpBody.RefreshReader();
                while (p_objMcpBody.Read())
                {
                    if (p_objMcpBody.CurrentFragment.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }
                    // A contact element whose Operation matches none of its cases still replaces
                    // tempInfo, so it passes its version on to the next element, but it is added
                    // to no list.
                    switch (p_objMcpBody.CurrentFragment.Element)
                    {
                        case Element.contactAckData:
                            Operation = p_objMcpBody.CurrentFragment.Attributes[Attribute.Mop] as string;
                            break;
                        // A NotifyData element starts a new UserInfo and carries the version. The
                        // contact cases below each start their own UserInfo with that version, so
                        // NotifyData has to come before them in the body. A contact element that
                        // arrives with no NotifyData before it throws, the catch swallows it, and
                        // parsing stops there. The lists collected up to that point are still
                        // returned.
                        case Element.NotifyData:
                            tempInfo = new UserInfo();
                            tempInfo.version = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_contact_VERSION] as string;
                            break;
                        // Several contacts under one NotifyData each get their own UserInfo.
                        case Element.BN_contact_CONTACT:
                            tempInfo = new UserInfo { version = tempInfo.version };
                            tempInfo.contact._friendsType = FriendsType.Contacts;
                            switch (Operation)
                            {
                                case "AddBuddy":
                                    BuddyContact tempContact = new BuddyContact();
                                    tempContact._Uri = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_contact_URI] as string;
                                    tempContact._locationName = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_contact_LOCAL_NAME] as string;
                                    // Only adds and blacklist changes read ChangedUri from the
                                    // element; deletions read DeleteUri into the same ChangedUri
                                    // field.
                                    tempInfo.ChangedUri = p_objMcpBody.CurrentFragment.Attributes[Attribute.ChangedUri] as string;
                                    tempContact._IsLocalName = true;
                                    if (p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_contact_BUDDY_LISTS] != null)
                                        tempContact._parentContactListId = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_contact_BUDDY_LISTS].ToString().Replace(";", " ");
                                    // The relation-status text is turned into a RelationStatus by
                                    // SipcCodeDefine.Get_Relation_status, so the mapping lives
                                    // there and not in this switch.
                                    tempContact._relation_status = SipcCodeDefine.Get_Relation_status(p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_contact_RELATION_STATUS] as string);

                                    // Here a missing online-notify attribute counts as on, because
                                    // the else branch also runs when the attribute is absent; only
                                    // an explicit "0" turns it off. HandleContactRequest, by
                                    // contrast, leaves the default when it is absent.
                                    if (p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_contact_ONLINE_NOTIFY] != null && p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_contact_ONLINE_NOTIFY].ToString() == "0")
                                        tempContact.online_notify = false;
                                    else
                                        tempContact.online_notify = true;
                                    tempInfo.contact = tempContact;
                                    AddedContact.Add(tempInfo);
                                    break;
                                case "UpdateBuddy":
                                    BuddyContact tempContact1 = new BuddyContact();
                                    tempContact1._Uri = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_contact_URI] as string;
                                    tempContact1._locationName = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_contact_LOCAL_NAME] as string;
                                    tempContact1._IsLocalName = true;
                                    if (p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_contact_BUDDY_LISTS] != null)
                                        tempContact1._parentContactListId = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_contact_BUDDY_LISTS].ToString().Replace(";", " ");
                                    tempContact1._relation_status = SipcCodeDefine.Get_Relation_status(p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_contact_RELATION_STATUS] as string);

                                    if (p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_contact_ONLINE_NOTIFY] != null && p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_contact_ONLINE_NOTIFY].ToString() == "0")
                                        tempContact1.online_notify = false;
                                    else
                                        tempContact1.online_notify = true;
                                    tempInfo.contact = tempContact1;
                                    ModifiedContact.Add(tempInfo);
                                    break;
                                case "DeleteBuddy":
                                    BuddyContact tempBuddy = new BuddyContact();
                                    // A deletion keeps only the Uri and the DeleteUri; the name,
                                    // lists and status are not read for a removed contact.
                                    tempBuddy._Uri = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_contact_URI] as string;
                                    tempInfo.contact = tempBuddy;
                                    tempInfo.ChangedUri = p_objMcpBody.CurrentFragment.Attributes[Attribute.DeleteUri] as string;
                                    DeletedContact.Add(tempInfo);
                                    break;
                                default:
                                    break;
                            }
                            break;
                        case Element.BN_contact_MOBILE_BUDDY:
                            // Mobile-buddy entries carry no online-notify value; the list ids are
                            // rewritten from semicolons to spaces in the same way as for ordinary
                            // contacts.
                            tempInfo = new UserInfo { version = tempInfo.version };
                            tempInfo.contact._friendsType = FriendsType.MobileContacts;
                            tempInfo.contact._deviceType = DeviceType.Mobile;
                            switch (Operation)
                            {
                                case "AddMobileBuddy":
                                    MobileContact tempContact = new MobileContact();
                                    tempContact._Uri = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_contact_URI] as string;
                                    tempContact._locationName = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_contact_LOCAL_NAME] as string;
                                    tempContact._IsLocalName = true;
                                    tempInfo.ChangedUri = p_objMcpBody.CurrentFragment.Attributes[Attribute.ChangedUri] as string;
                                    if (p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_contact_BUDDY_LISTS] != null)
                                        tempContact._parentContactListId = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_contact_BUDDY_LISTS].ToString().Replace(";", " ");
                                    tempContact._relation_status = SipcCodeDefine.Get_Relation_status(p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_contact_RELATION_STATUS] as string);
                                    tempInfo.contact = tempContact;
                                    AddMobileBuddy.Add(tempInfo);
                                    break;
                                case "UpdateMobileBuddy":
                                    MobileContact tempContact1 = new MobileContact();
                                    tempContact1._Uri = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_contact_URI] as string;
                                    tempContact1._locationName = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_contact_LOCAL_NAME] as string;
                                    tempContact1._IsLocalName = true;
                                    if (p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_contact_BUDDY_LISTS] != null)
                                        tempContact1._parentContactListId = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_contact_BUDDY_LISTS].ToString().Replace(";", " ");
                                    tempContact1._relation_status = SipcCodeDefine.Get_Relation_status(p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_contact_RELATION_STATUS] as string);
                                    tempInfo.contact = tempContact1;
                                    UpdateMobileBuddy.Add(tempInfo);
                                    break;
                                case "DeleteMobileBuddy":
                                    MobileContact tempBuddy = new MobileContact();
                                    tempBuddy._Uri = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_contact_URI] as string;
                                    tempInfo.contact = tempBuddy;
                                    tempInfo.ChangedUri = p_objMcpBody.CurrentFragment.Attributes[Attribute.DeleteUri] as string;
                                    DeleteMobileBuddy.Add(tempInfo);
                                    break;
                                default:
                                    break;
                            }
                            break;
                        case Element.BN_contact_CHAT_FRIEND:
                            tempInfo = new UserInfo { version = tempInfo.version };
                            tempInfo.contact._friendsType = FriendsType.ChatFriend;
                            switch (Operation)
                            {
                                case "AddChatFriend":
                                    BuddyContact tempBuddy = new BuddyContact();
                                    tempBuddy._friendsType = FriendsType.ChatFriend;
                                    tempBuddy._Uri = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_contact_URI] as string;
                                    tempInfo.contact = tempBuddy;
                                    AddChatFriend.Add(tempInfo);
                                    break;
                                case "DeleteChatFriend":
                                    // Unlike the add case, which swaps in a new BuddyContact, the
                                    // delete case writes the Uri into the contact already on the
                                    // new UserInfo, so it keeps the ChatFriend type set just
                                    // above.
                                    tempInfo.contact._Uri = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_contact_URI] as string;
                                    DeleteChatFriend.Add(tempInfo);
                                    break;
                                default:
                                    break;
                            }
                            break;
                        case Element.BN_contact_BLOCKED:
                            // Blacklist entries get no friends type on this path except through
                            // the new BuddyContact in the add case; a removal writes the Uri and
                            // ChangedUri onto the UserInfo's existing contact.
                            tempInfo = new UserInfo { version = tempInfo.version };
                            switch (Operation)
                            {
                                case "AddToBlacklist":
                                    BuddyContact tempBlackListContact = new BuddyContact();
                                    tempBlackListContact._friendsType = FriendsType.Blacklist;
                                    tempBlackListContact._Uri = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_contact_URI] as string;
                                    tempBlackListContact._locationName = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_contact_LOCAL_NAME] as string;
                                    tempBlackListContact._IsLocalName = true;
                                    tempInfo.ChangedUri = p_objMcpBody.CurrentFragment.Attributes[Attribute.ChangedUri] as string;
                                    tempInfo.contact = tempBlackListContact;
                                    AddToBlackList.Add(tempInfo);
                                    break;
                                case "RemoveFromBlacklist":
                                    tempInfo.contact._Uri = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_contact_URI] as string;
                                    tempInfo.ChangedUri = p_objMcpBody.CurrentFragment.Attributes[Attribute.ChangedUri] as string;
                                    RemoveFromBlackList.Add(tempInfo);
                                    break;
                                default:
                                    break;
                            }
                            break;
                        case Element.BN_contact_APPLICATION:
                            // Friend requests are collected as AddBuddyApplicationClass objects,
                            // not UserInfo, and they do not touch tempInfo, so the version carried
                            // from NotifyData is unchanged by them.
                            tmpclass = new AddBuddyApplicationClass();
                            switch (Operation)
                            {
                                case "AddBuddyApplication":
                                    {
                                        tmpclass.uri = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_contact_URI] as string;
                                        tmpclass.desc = p_objMcpBody.CurrentFragment.Attributes[Attribute.msg] as string;
                                        // The same Mop attribute key that sets Operation is read
                                        // here from the application element itself, and it is
                                        // stored as the request's type.
                                        tmpclass.type = p_objMcpBody.CurrentFragment.Attributes[Attribute.Mop] as string;
                                        // The time is parsed only when Information.IsDate accepts
                                        // the attribute; otherwise the field keeps its default, so
                                        // a missing or malformed time never reaches
                                        // DateTime.Parse.
                                        if (Information.IsDate(p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_contact_TIME]))
                                        {
                                            tmpclass.time = DateTime.Parse(p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_contact_TIME] as string);
                                        }
                                        AddBuddyApplication.Add(tmpclass);
                                    }
                                    break;
                                default:
                                    break;
                            }
                            break;
                        case Element.InviteResultData:
                            // This UserInfo is made without a version, and tempInfo keeps it
                            // afterwards, so a contact element after an InviteResultData copies a
                            // null version unless a new NotifyData comes first.
                            tempInfo = new UserInfo();
                            switch (Operation)
                            {
                                case "SmsInviteSucceeded":
                                    tempInfo.contact._Uri = p_objMcpBody.CurrentFragment.Attributes[Attribute.BN_contact_URI] as string;
                                    tempInfo.contact._Sid = p_objMcpBody.CurrentFragment.Attributes[Attribute.SID] as string;
                                    // When a Sid is present, MobileNo is lower-cased and its
                                    // "tel:" prefix removed, so "TEL:12345" becomes "12345". If
                                    // MobileNo is null at that point, ToLower throws and the empty
                                    // catch ends parsing, with this entry not added.
                                    if (tempInfo.contact._Sid != null)
                                        tempInfo.contact.MobileNo = tempInfo.contact.MobileNo.ToLower().Replace("tel:", "");
                                    SmsInviteSucceded.Add(tempInfo);
                                    break;
                                default:
                                    break;
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            catch
            {

            }
            // The result is built after the catch, so it is returned even when parsing stopped
            // early. ArrayList.ToArray on an empty list gives a zero-length array, not null, so
            // callers get an array for every kind of change.
            NTFContacts tempNTFBody = new NTFContacts();
            tempNTFBody.AddedContact = (UserInfo[])AddedContact.ToArray(typeof(UserInfo));
            tempNTFBody.ModifiedContact = (UserInfo[])ModifiedContact.ToArray(typeof(UserInfo));
            tempNTFBody.DeletedContact = (UserInfo[])DeletedContact.ToArray(typeof(UserInfo));
            tempNTFBody.AddMobileBuddy = (UserInfo[])AddMobileBuddy.ToArray(typeof(UserInfo));
            tempNTFBody.UpdateMobileBuddy = (UserInfo[])UpdateMobileBuddy.ToArray(typeof(UserInfo));
            tempNTFBody.DeleteMobileBuddy = (UserInfo[])DeleteMobileBuddy.ToArray(typeof(UserInfo));
            tempNTFBody.AddChatFriend = (UserInfo[])AddChatFriend.ToArray(typeof(UserInfo));
            tempNTFBody.DeleteChatFriend = (UserInfo[])DeleteChatFriend.ToArray(typeof(UserInfo));
            tempNTFBody.AddToBlackList = (UserInfo[])AddToBlackList.ToArray(typeof(UserInfo));
            tempNTFBody.RemoveFromBlackList = (UserInfo[])RemoveFromBlackList.ToArray(typeof(UserInfo));
            tempNTFBody.AddBuddyApplication = (AddBuddyApplicationClass[])AddBuddyApplication.ToArray(typeof(AddBuddyApplicationClass));
            tempNTFBody.SmsInviteSucceded = (UserInfo[])SmsInviteSucceded.ToArray(typeof(UserInfo));

            return tempNTFBody;
		}
		/// <summary>
		/// response  for AddToBlacklist
		/// parse all blacklist contacts received from COMMS
		/// </summary>
		public Hashtable AddToBlacklist(McpBody p_objMcpBody,ref string version)
		{
            // Blocked contacts are keyed by Uri, and a Uri that repeats keeps its first entry. A
            // blocked element with no Uri makes Hashtable.Contains throw on the null key, which
            // the catch turns into an early end, returning the entries gathered so far.
            Hashtable blackList = new Hashtable();
			p_objMcpBody.RefreshReader();
			try
			{
			
				while( p_objMcpBody.Read() )
				{
					if( p_objMcpBody.CurrentFragment.NodeType == XmlNodeType.Element )//start element
					{
										
						if( p_objMcpBody.CurrentFragment.Element == Element.blockedContactListAckData )
                            version = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_AddToBlacklist_VERSION] as string;
						if( p_objMcpBody.CurrentFragment.Element == Element.blockedContact )
						{
                            UserInfo tmpUserInfo = new UserInfo();
                            tmpUserInfo.contact._Uri = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_AddToBlacklist_URI] as string;
                            tmpUserInfo.contact._locationName = p_objMcpBody.CurrentFragment.Attributes[Attribute.S_AddToBlacklist_LOCAL_NAME] as string;
                            tmpUserInfo.contact._IsLocalName = true;
                            tmpUserInfo.contact._friendsType = FriendsType.Blacklist;
                            if (!blackList.Contains(tmpUserInfo.contact._Uri))
                                blackList.Add(tmpUserInfo.contact._Uri, tmpUserInfo);
						}
					}
				}
			}
            catch { }

			return blackList;
		}
		/// <summary>
		/// response for RemoveFromBlacklist
		/// </summary>
		public string RemoveFromBlacklist(McpBody p_objMcpBody)
		{
            // Returns the transactionID attribute of the last UpdateBlockedContactListAck element,
            // or an empty string if none is read.
            string transID = "";
			p_objMcpBody.RefreshReader();			
			try
			{
			
				while(p_objMcpBody.Read()) 									
				{
					if (p_objMcpBody.CurrentFragment.NodeType == XmlNodeType.Element)//start element
					{	
						
						if (p_objMcpBody.CurrentFragment.Element == Element.UpdateBlockedContactListAck )
                            transID = p_objMcpBody.CurrentFragment.Attributes[Attribute.transactionID] as string;						
					}
				}
			}
            catch { }

            return transID;
		}

        /// <summary>
        /// This function is used to parse the Presence String.
        /// </summary>
        /// <param name="xmlStr"></param>
        /// <returns></returns>
        public Hashtable Presence(string xmlStr)
        {
            // The string is encoded to UTF-8 bytes so that XmlTextReader can read it from a
            // stream. DTDs are ignored and no resolver is set, so no outside entities or documents
            // are fetched while parsing.
            MemoryStream reader = new MemoryStream(Encoding.UTF8.GetBytes(xmlStr));
            XmlTextReader xmlReader = new XmlTextReader(reader);
            xmlReader.DtdProcessing = DtdProcessing.Ignore;
            xmlReader.XmlResolver = null;
            xmlReader.WhitespaceHandling = WhitespaceHandling.None; // Don't return insignificant whitespaces                    
            // MoveToContent runs outside the try, so malformed content before the root element
            // throws to the caller instead of giving an empty table.
            xmlReader.MoveToContent();
            Hashtable Presence = new Hashtable();
            string uri = null;
            string Status_Code = null;
            try
            {
                while (xmlReader.Read())
                {
                    // Only elements named exactly "contact" are used; any nesting around them is
                    // ignored, so contacts at any depth are collected.
                    if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "contact")
                    {
                        uri = xmlReader.GetAttribute("uri");
                        Status_Code = xmlReader.GetAttribute("status-code");
                        //Because one user(uri) may register more than once,and the stored 
                        //status(ASCII) is different.So we must check the code first.
                        if (!Presence.Contains(uri))
                            Presence.Add(uri, Status_Code);
                    }
                }
            }
            catch { }
            // Both readers are closed after the catch, so they are also released when parsing
            // fails inside the loop, and the partly filled table is still returned.
            xmlReader.Close();
            xmlReader = null;
            reader.Close();
            reader = null;
            return Presence;
        }
        
	}
}
