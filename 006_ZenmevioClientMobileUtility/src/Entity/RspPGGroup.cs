/*
 * Keeps the known groups in one synchronized Hashtable keyed by each group's Uri, and offers add,
 * update, lookup, removal, count and a snapshot array over it. Every method takes the table's
 * SyncRoot lock, so a count and the enumeration that follows it see the same contents. Adding
 * never replaces an existing entry and updating never creates one, so a new Uri enters the table
 * only through AddPGGroup.
 */
using System;
using System.Collections;

using Zenmevio.Client.Mobile.Utility;

namespace Zenmevio.Client.Mobile.Utility.Entity
{
	/// <summary>
	/// 群列表的存储和检索
	/// </summary>
	public class RspPGGroup
	{
		private Hashtable _pgGroupList = Hashtable.Synchronized(new Hashtable()) ;
		/// <summary>
		/// PGGroup
		/// </summary>
		public RspPGGroup()
		{
		}		

		/// <summary>
		/// 获取PGGroup列表Array
		/// </summary>
		/// <returns></returns>
		public PGGroup[] GetPGGroupArray()
		{
			PGGroup[] pgGroupList = null;
			lock(this._pgGroupList.SyncRoot)
			{
				// Sized from Count under the same lock as the loop, so the array is filled
				// exactly; an empty table gives an empty array, and the order is the Hashtable's
				// enumeration order, not insertion order.
				pgGroupList = new PGGroup[this._pgGroupList.Count] ;
				int i = 0 ;

		
				foreach(PGGroup pgGroup in this._pgGroupList.Values)
				{
					pgGroupList[i] = pgGroup ;
					i ++ ;
				}
			}
			
			return pgGroupList ;
		}


		/// <summary>
		///  取得PGGroup 的Hash表
		/// </summary>
		public Hashtable GetPGGroupHash
		{
			// Hands out the live table rather than a copy, so changes made through it are seen by
			// every other method here.
			get{ return this._pgGroupList;}
		}

		/// <summary>
		/// 添加一个PGGroup到PGGroup列表
		/// </summary>
		/// <param name="pgGroup">添加到PGGroup列表的PGGroup</param>
		public void AddPGGroup(PGGroup pgGroup)
		{
			if(pgGroup == null)
				return ;

			lock(this._pgGroupList.SyncRoot)
			{				
				// A second group with the same Uri is ignored and the first one stays; replacing
				// it needs UpdatePGGroup.
				if(!this._pgGroupList.Contains(pgGroup.Uri))
					this._pgGroupList.Add(pgGroup.Uri,pgGroup);
			}
		}

		/// <summary>
		/// 更新一个PGGroup到PGGroup列表
		/// </summary>
		/// <param name="pgGroup">更新到PGGroup列表的PGGroup</param>
		public void UpdatePGGroup(PGGroup pgGroup)
		{
			if(pgGroup == null)
				return ;

			lock(this._pgGroupList.SyncRoot)
			{				
				// An unknown Uri is ignored here, so this never adds an entry.
				if(this._pgGroupList.Contains(pgGroup.Uri))
					this._pgGroupList[pgGroup.Uri] = pgGroup;
			}
		}

		

		/// <summary>
		/// 通过群的Uri获取群
		/// </summary>
		/// <param name="uri">群的URI号</param>
		/// <returns>返回PGGroup</returns>
		public PGGroup GetPGGroup(string uri)
		{
			object obj = null;
			lock(this._pgGroupList.SyncRoot)
			{
				obj = this._pgGroupList[uri] ;
			}
			if(obj != null)
				return obj as PGGroup ;
			else 
				return null ;
		}

		/// <summary>
		/// 按照URI获取群昵称
		/// </summary>
		/// <param name="uri">群的URI</param>
		/// <returns>返回群昵称</returns>
		public string GetPGGroupNickName(string uri)
		{
			object obj = null;
			lock(this._pgGroupList.SyncRoot)
			{
				obj = this._pgGroupList[uri] ;
			}
			if(obj != null)
				return (obj as PGGroup).Name;
			else 
			{
				// With no stored group, the name is cut from the Uri itself: the text before the
				// first '@', then the part after its first ':', so "abc:123@x" gives "123"; a
				// prefix without ':' makes the index 1 lookup throw.
				return uri.Split(new char[]{'@'})[0].Split(new char[]{':'})[1];
			}
		}
	
		/// <summary>
		/// 从PGGroup列表中删除一个PGGroup
		/// </summary>
		/// <param name="sGroupUri">群的Uri</param>
		public void DelePGGroup(string sGroupUri)
		{
			lock(this._pgGroupList.SyncRoot)
			{
				this._pgGroupList.Remove(sGroupUri);
			}
		}

		
		/// <summary>
		/// 获取PGGroup列表个数
		/// </summary>
		public int GetPGGroupCount
		{
			get
			{
				lock(this._pgGroupList.SyncRoot)
				{
					return this._pgGroupList.Count ;
				}
			}
		}

	}

}
