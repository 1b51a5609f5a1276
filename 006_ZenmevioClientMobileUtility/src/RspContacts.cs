/*
 * Holds the contact state in three synchronized Hashtables: groups keyed by group id, contacts
 * keyed by contact URI, and blocked contacts keyed by contact URI. Each method locks the SyncRoot
 * of the table it uses, and the snapshot methods copy values into arrays under that lock.
 * AddContact ties the tables together: a new contact already in the block list is switched to
 * FriendsType.Block and given a cached or default portrait, while a repeated contact has its
 * parent list ids merged instead of being replaced. Lookups return null when nothing matches, and
 * removing an unknown key does nothing.
 */
using System;
using System.Collections;

namespace Zenmevio.Client.Mobile.Utility
{
	/// <summary>
	/// Contact的存储和检索
	/// </summary>
	public class RspContacts
	{		
		public string DeltaNumber ;

		/// <summary>
		/// GroupList
		/// </summary>		
		public Hashtable GroupList
		{
			get
			{
				lock(this._groupList.SyncRoot)
				{
					return this._groupList ;
				}
			}
			set
			{
				// A null value is ignored, so this setter never leaves the field null; a table
				// assigned here replaces the one that all other methods lock and search.
				if(value != null)
				{
					lock(this._groupList.SyncRoot)
					{
						this._groupList = value ;
					}
				}
			}
		}

		/// <summary>
		/// UserInfoList
		/// </summary>
		public Hashtable UserInfoList
		{
			get
			{
				lock(this._userInfoList.SyncRoot)
				{
					return this._userInfoList ;
				}
			}
			set
			{
				if(value != null)
				{
					lock(this._userInfoList.SyncRoot)
					{
						this._userInfoList = value ;
					}
				}
			}
		}

		/// <summary>
		/// BlockList
		/// </summary>
		public Hashtable BlockList
		{
			get
			{
				lock(this._blockList.SyncRoot)
				{
					if(this._blockList == null)
						this._blockList = new Hashtable();

					return this._blockList;
				}
			}
			set
			{
				if(value != null)
				{
					lock(this._blockList.SyncRoot)
					{
						this._blockList = value ;
					}
				}
			}
		}

		/// <summary>
		/// 获取组列表个数
		/// </summary>
		public int GroupCount
		{
			get
			{
				int nCount = 0;
				lock(this._groupList.SyncRoot)
				{
					if(this._groupList != null)
						nCount = this._groupList.Count ;
				}
				return nCount;
			}
		}

		/// <summary>
		/// 获取联系人列表个数
		/// </summary>
		public int UserInfoCount
		{
			get
			{
				int nCount = 0;
				lock(this._userInfoList.SyncRoot)
				{
					foreach(UserInfo userinfo in this._userInfoList.Values)
					{
						// Counts only Buddy, MobileFriend and Block contacts; other friend types
						// stored in the table are left out, so this can be lower than the table's
						// Count.
						if(userinfo.contact._friendsType == FriendsType.Buddy || 
							userinfo.contact._friendsType == FriendsType.MobileFriend || 
							userinfo.contact._friendsType == FriendsType.Block)
							nCount ++ ;
					}
				}
				return nCount;
			}		
		}

		/// <summary>
		/// 获取黑名单列表个数
		/// </summary>
		public int BlockCount
		{
			get
			{
				int nCount = 0;
				lock(this._blockList.SyncRoot)
				{
					if(this._blockList != null)
						nCount = this._blockList.Count ;
				}
				return nCount;
			}		
		}

		/// <summary>
		/// 获取指定类型的联系人个数
		/// </summary>
		public int BuddyCount(FriendsType pType)
		{
			int nCount = 0;
			UserInfo userinfo;
			lock(this._userInfoList.SyncRoot)
			{
				if(this._userInfoList != null)
				{
					foreach(string uri in this._userInfoList.Keys)
					{
						userinfo = this._userInfoList[uri] as UserInfo ;
						// Matches pType exactly; unlike UserInfoCount it accepts any type,
						// including ones outside those three.
						if(userinfo.contact._friendsType == pType)
							nCount ++ ;
					}
				}
			}
			return nCount;
		}
		
		/// <summary>
		/// 获取第一个联系人
		/// </summary>
		public UserInfo GetFirstUserInfo()
		{
			UserInfo userinfo = null;
			lock(this._userInfoList.SyncRoot)
			{
				// Returns whichever entry the Hashtable enumerates first, which need not be the
				// first one added; an empty table yields null.
				if(this._userInfoList.Count > 0)
				{
					foreach(UserInfo u in this._userInfoList.Values)
					{
						userinfo = u ;
						break; 
					}
				}
			}			

			return userinfo;
		}

		/// <summary>
		/// 获取第一个组
		/// </summary>
		public Group GetFirstGroup()
		{
			Group group = null;
			lock(this._groupList.SyncRoot)
			{
				if(this._groupList.Count > 0)
				{
					foreach(Group g in this._groupList.Values)
					{
						group = g ;
						break; 
					}
				}
			}			

			return group;
		}

		/// <summary>
		///  获取第一个黑名单
		/// </summary>
		public UserInfo GetFirstBlock()
		{
			UserInfo userinfo = null;
			lock(this._blockList.SyncRoot)
			{
				if(this._blockList.Count > 0)
				{
					foreach(UserInfo u in this._blockList.Values)
					{
						userinfo = u ;
						break; 
					}
				}
			}
			
			return userinfo;
		}

		/// <summary>
		/// 获取组列表Array
		/// </summary>
		/// <returns></returns>
		public Group[] GetGroupArray()
		{
			Group[] listGroup = null;
			lock(this._groupList.SyncRoot)
			{
				// Filled under one lock, so the array length and contents agree; an empty table
				// gives an empty array.
				listGroup = new Group[this._groupList.Count] ;
				int i = 0 ;

		
				foreach(Group group in this._groupList.Values)
				{
					listGroup[i] = group ;
					i ++ ;
				}
			}
			
			return listGroup ;
		}

		/// <summary>
		/// 获取联系人列表Array
		/// </summary>
		/// <returns></returns>
		public UserInfo[] GetUserInfoArray()
		{
			UserInfo[] listUserInfo = null ;
			lock(this._userInfoList.SyncRoot)
			{		
				listUserInfo = new UserInfo[this._userInfoList.Count] ;
				int i = 0 ;
	
				foreach(UserInfo userinfo in this._userInfoList.Values)
				{
					listUserInfo[i] = userinfo ;
					i ++ ;
				}
			}
			
			return listUserInfo ;
		}

		/// <summary>
		/// 获取黑名单列表Array
		/// </summary>
		/// <returns></returns>
		public UserInfo[] GetBlockArray()
		{
			UserInfo[] listUserInfo = null ;
			lock(this._blockList.SyncRoot)
			{		
				listUserInfo = new UserInfo[this._blockList.Count] ;
				int i = 0 ;
	
				foreach(UserInfo userinfo in this._blockList.Values)
				{
					listUserInfo[i] = userinfo ;
					i ++ ;
				}
			}
			
			return listUserInfo ;
		}

		/// <summary>
		/// 按照GroupID获取组
		/// </summary>
		/// <param name="groupid">组的ID号</param>
		/// <returns>返回组</returns>
		public Group GetGroup(string groupid)
		{
			object obj = null;
			lock(this._groupList.SyncRoot)
			{
				obj = this._groupList[groupid] ;
			}
			if(obj != null)
				return obj as Group ;
			else 
				return null ;
		}

		/// <summary>
		/// 按照SID获取联系人
		/// </summary>
		/// <param name="pSid">联系人的SID</param>
		/// <returns>返回联系人</returns>
		public UserInfo GetUserInfoFromSid(string pSid)
		{
			// Searched linearly because the table is keyed by URI, not SID; a null or empty SID
			// returns null at once, and with several matches the first one enumerated wins.
			if(pSid == null || pSid == "")
				return null ;

			UserInfo userinfo = null;
			lock(this._userInfoList.SyncRoot)
			{
				foreach(UserInfo info in this._userInfoList.Values)
				{
					if(info.contact._Sid == pSid)
					{
						userinfo = info;
						break;
					}
				}
			}
			
			return userinfo ;
		}

		/// <summary>
		/// 按照URI获取联系人
		/// </summary>
		/// <param name="uri">联系人的URI</param>
		/// <returns>返回联系人</returns>
		public UserInfo GetUserInfo(string uri)
		{
			if(uri == null || uri == "")
				return null ;

			UserInfo pUserInfo = null;
			lock(this._userInfoList.SyncRoot)
			{
				// The URI is tried as a key first; only on a miss does the scan for a phone
				// contact run.
				pUserInfo = this._userInfoList[uri] as UserInfo ;
				if(pUserInfo == null)
				{
					//是手机好友
					foreach(UserInfo userinfo in this._userInfoList.Values)
					{
						// For a "tel:" URI the four-character prefix is removed and the rest
						// trimmed before comparing with MobileNo, so "tel: 123 " matches a contact
						// whose MobileNo is "123"; any other URI that misses the key lookup
						// returns null.
						if(uri.StartsWith("tel:") && 
							userinfo.contact.MobileNo == uri.Remove(0,4).Trim())
						{	
							pUserInfo = userinfo;
							break;
						}
					}
				}
			}			
				
			return pUserInfo ;
		}

		/// <summary>
		/// 按照URI获取黑名单
		/// </summary>
		/// <param name="uri">黑名单的URI</param>
		/// <returns>返回联系人</returns>
		public UserInfo GetBlockedInfo(string uri)
		{
			object obj = null;
			lock(this._blockList.SyncRoot)
			{
				obj = this._blockList[uri] ;
			}
			if(obj != null)
				return obj as UserInfo ;
			else 
				return null ;			
		}

		/// <summary>
		/// 添加一个组到组列表
		/// </summary>
		/// <param name="group">添加到组列表的组</param>
		public void AddGroup(Group group)
		{
			if(group == null)
				return ;

			lock(this._groupList.SyncRoot)
			{
				
				// A duplicate group id is ignored and the group already stored stays.
				if(!this._groupList.Contains(group.id))
					this._groupList.Add(group.id,group);
			}
		}

		/// <summary>
		/// 从组列表中删除一个组
		/// </summary>
		/// <param name="groupid">组的ID号</param>
		public void DeleteGroup(string groupid)
		{
			lock(this._groupList.SyncRoot)
			{
				this._groupList.Remove(groupid);
			}
		}

		/// <summary>
		/// 添加一个联系人到黑名单列表
		/// </summary>
		/// <param name="userinfo">添加到黑名单列表的联系人</param>
		public void AddBlockedContact(UserInfo userinfo)
		{
			if(userinfo == null)
				return ;

			lock(this._blockList.SyncRoot)
			{				
				// A contact whose URI is already blocked is ignored, keeping the first entry.
				if(!this._blockList.Contains(userinfo.contact._Uri))
					this._blockList.Add(userinfo.contact._Uri,userinfo);
			}
		}
		
		/// <summary>
		/// 从黑名单列表中删除一个联系人
		/// </summary>
		/// <param name="uri">联系人的URI</param>
		public void DeleteBlockedContact(string uri)
		{
			if(this._blockList == null)
				return;
			lock(this._blockList.SyncRoot)
			{
				this._blockList.Remove(uri);
			}
		}

		/// <summary>
		/// 添加一个联系人到联系人列表
		/// </summary>
		/// <param name="userinfo">添加到联系人列表的联系人</param>
		public void AddContact(UserInfo userinfo)
		{
			if(userinfo == null)
				return ;

			lock(this._userInfoList.SyncRoot)
			{
				if(!this._userInfoList.Contains(userinfo.contact._Uri))
				{
					//检测是否存在此人的黑名单中，如果在就添加黑名单属性状态
					UserInfo dd = this.GetBlockedInfo(userinfo.contact._Uri ) ;
					if(dd != null)
					{
						// The current type is saved before it becomes Block, so the contact's
						// original category is not lost.
						userinfo.contact.BlockPrevType = userinfo.contact._friendsType;
						userinfo.contact._friendsType = FriendsType.Block ;
					}		

					//使用本地缓存头像
					string strPhotoCRC = string.Empty;
					string strPhotoPath = string.Empty;
					System.Drawing.Image img =  ToolsUtility.ioManager.LoadPortrait(userinfo.contact._Uri,out strPhotoCRC,out strPhotoPath);
					// The cached portrait is used only when an image came back and both its CRC
					// and path are non-blank; otherwise the gender-based default is loaded and
					// only Photo_Path is set, leaving PhotoCRC as it was.
					if(img != null && strPhotoCRC != null && strPhotoPath != null && strPhotoCRC.Trim().Length > 0 && strPhotoPath.Trim().Length> 0)
					{
						userinfo.contact._userFace = img ;
						userinfo.Photo_Path = strPhotoPath ;
						userinfo.PhotoCRC = strPhotoCRC ;
					}
					else
					{
						//使用默认头像
                        userinfo.contact._userFace = ToolsUtility.ioManager.LoadDefaultPortrait(userinfo.contact._genderType,out userinfo.Photo_Path) ;
					}

					this._userInfoList.Add(userinfo.contact._Uri,userinfo);					
				}
				else
				{
					// For a URI already present, the stored object is kept and the new one is not
					// inserted; only their parent list ids are reconciled.
					UserInfo NsInfo = this._userInfoList[userinfo.contact._Uri] as UserInfo;

					if(NsInfo.contact._parentContactListId != userinfo.contact._parentContactListId)
					{
						string[] arr = null;
						// A null id makes Split throw; the catch turns that into an empty array,
						// so a null side contributes nothing to the merge.
						try
						{
							arr = NsInfo.contact._parentContactListId.Split(" ".ToCharArray()) ;
						}
						catch
						{
							arr = null ;
						}

						string[] tmp = null ;
						try
						{
							tmp = userinfo.contact._parentContactListId.Split(" ".ToCharArray()) ;
						}
						catch
						{
							tmp =null;
						}

						if(arr == null)
							arr = new string [0] ;
						if(tmp == null)
							tmp = new string [0] ;

						// Union that keeps order: existing ids first, then new ones not yet
						// present, so "1 2" merged with "2 3" gives "1 2 3".
						ArrayList list = new ArrayList(arr) ;
						foreach(string sss in tmp)
						{
							if(!list.Contains(sss))
								list.Add(sss);
						}

						arr = new string[list.Count];
						list.CopyTo(arr);

						NsInfo.contact._parentContactListId = string.Join(" " ,arr) ;
						// The merged string is written to both the stored and the passed-in
						// object, so the caller's copy matches what is kept.
						userinfo.contact._parentContactListId = string.Join(" " ,arr) ;
					}
				}
			}
		}

		/// <summary>
		/// 从联系人列表中删除一个联系人
		/// </summary>
		/// <param name="uri">联系人的URI</param>
		public void DeleteContact(string uri)
		{
			if(this._userInfoList == null)
				return;

			lock(this._userInfoList.SyncRoot)
			{				
				// Removing an unknown URI leaves the table unchanged.
				this._userInfoList.Remove(uri) ;
			}
		}

		/// <summary>
		/// Groups keyed by group id, filled through AddGroup.
		/// </summary>
		private Hashtable _groupList = Hashtable.Synchronized(new Hashtable()) ;
		/// <summary>
		/// Contacts keyed by contact URI; counts and scans cast every value to UserInfo.
		/// </summary>
		private Hashtable _userInfoList = Hashtable.Synchronized(new Hashtable());
		/// <summary>
		/// Blocked contacts keyed by contact URI, consulted by AddContact to mark new contacts as
		/// blocked.
		/// </summary>
		private Hashtable _blockList = Hashtable.Synchronized(new Hashtable());

		public RspContacts()
		{
			this.DeltaNumber = "" ;
		}
	}

	
}
