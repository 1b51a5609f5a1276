/*
 * Holds the child nodes of one TreeNodeEx and sets each node added through Add or AddRange to have
 * that owner as its Parent. Add, AddRange, Insert and Append fill the list, and Sort and
 * SortByStatus rebuild it in display order. Sort splits the nodes into three special single slots,
 * a set of NotInGroup nodes and the rest. It then passes the NotInGroup set through SortByStatus,
 * which buckets nodes by friend type, presence and SMS acceptance. Every bucket and set is ordered
 * with TreeViewItemComparer before the list is refilled.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Zenmevio.Client.Mobile.Utility.StringTable;
using System.Collections.Generic;
using Zenmevio.Client.Mobile.Utility;

namespace Zenmevio.Client.Mobile.Controls.TreeViewEx
{
    /// <summary>
    /// NodeCollection 用于表示单个 System.Windows.Forms.TreeNode 的有序集合，并用于存储 TreeNode 集合。
    /// 该成员用来处理 TreeNodeEx 集合。
    /// </summary>
    public class TreeNodeCollectionEx : CollectionBase, System.Collections.IList, System.Collections.ICollection, System.Collections.IEnumerable
    {
        /// <summary>
        /// Owner of this collection; Add and AddRange assign it as the Parent of each node they
        /// add.
        /// </summary>
        private TreeNodeEx _treenodeex;
        public TreeNodeCollectionEx(TreeNodeEx treenodeex)
        {
            this._treenodeex = treenodeex;
        }

        /// <summary>
        /// 获取已分配给 Nodes 的 TreeNode。
        /// </summary>
        public TreeNodeEx Parent
        {
            get
            {
                return this._treenodeex;
            }
        }
        #region 公共成员
        /// <summary>
        /// 将 TreeNodeEx 添加到 NodeCollection 并为其分配父树节点。
        /// </summary>
        /// <param name="treenodeex">要添加的 TreeNodeEx。</param>
        public void Add(TreeNodeEx treenodeex)
        {
            // A node already in the list is skipped, so Add never creates duplicates and does not
            // touch that node's Parent again.
            if (!List.Contains(treenodeex))
            {
                List.Add(treenodeex);
                treenodeex.Parent = this._treenodeex;
            }
        }


        /// <summary>
        /// 移除 NodeCollection 中的所有子树节点。
        /// </summary>
        public void Clear()
        {
            // Empties the underlying ArrayList directly, while Sort and SortByStatus empty the
            // collection through List.
            InnerList.Clear();
        }


        /// <summary>
        /// 用数组中的内容向 NodeCollection 对象添加树节点的范围。
        /// </summary>
        /// <param name="treenodes">一个 TreeNodeEx 对象数组，它表达了要添加的节点的集合。</param>
        public void AddRange(TreeNodeEx[] treenodes)
        {
            // Unlike Add there is no duplicate check: a node already present, or listed twice in
            // the array, is added again, and Parent is set before the node is stored.
            foreach (TreeNodeEx tn in treenodes)
            {
                tn.Parent = this._treenodeex;
                List.Add(tn);
            }
        }


        /// <summary>
        /// 从 NodeCollection 中移除 TreeNodeEx。
        ///不会从 System.Windows.Forms.TreeView 中删除树节点。 要移除树节点，请使用 System.Windows.Forms.TreeNodeCollection 类。
        /// </summary>
        /// <param name="treenodeex">要移除的 TreeNodeEx 对象。</param>
        public void Remove(TreeNodeEx treenodeex)
        {
            // CollectionBase's List.Remove throws ArgumentException for an item it does not hold,
            // so the Contains guard turns a missing node into a no-op.
            if (List.Count > 0 && List.Contains(treenodeex))
                List.Remove(treenodeex);
        }


        /// <summary>
        /// 返回指定 TreeNodeEx 在 NodeCollection 中的索引。
        /// </summary>
        public int IndexOf(TreeNodeEx treenodeex)
        {
            // Linear scan comparing with ==; returns the zero-based position of the first match,
            // or -1 when the node is absent or the list is empty.
            int index = 0;
            foreach (TreeNodeEx node in List)
            {
                if (treenodeex == node)
                {
                    return index;
                }
                else
                {
                    index += 1;
                }
            }
            return -1;
        }


        /// <summary>
        /// 确定指定的 TreeNdoeEx 是否在集合中。
        /// </summary>
        public bool Contains(TreeNodeEx treenodeex)
        {
            return this.List.Contains(treenodeex);
        }

        #endregion

        /// <summary>
        /// 截取在 NodeCollection 中指定的索引值处的树节点。
        /// </summary>
        public TreeNodeEx this[int index]
        {
            get
            {
                // Read-only indexer; an index outside 0..Count-1 throws from the underlying list.
                return (TreeNodeEx)this.List[index];
            }
        }

        /// <summary>
        /// 将项插入 NodeCollection 的指定索引处。
        /// </summary>
        /// <param name="index">从零开始的索引，用以指定在何处插入项。</param>
        /// <param name="value">要插入的 Object。</param>
        public void Insert(int index, TreeNodeEx value)
        {
            List.Insert(index, value);
        }

        #region public

        public void Sort()
        {
            // CstNodeEx gets ordinary entries, GroupNodeEx gets nodes flagged NotInGroup, and the
            // three single variables hold special group nodes.
            ArrayList CstNodeEx = new ArrayList();
            ArrayList GroupNodeEx = new ArrayList();
            TreeNodeEx SmsGroupNode = null;
            TreeNodeEx MobileGroupNode = null;
            TreeNodeEx MobileFriendGroupNode = null;

            foreach (TreeNodeEx TNode in List)
            {
                // The order of tests decides the bucket: NotInGroup wins over every name or Uri
                // match. Each single slot keeps only its last match, because a later match
                // replaces an earlier one.
                if (TNode.NotInGroup)
                {
                    GroupNodeEx.Add(TNode);
                }
                else if (TNode.Contact.GetNickName == StringTable.Contact.TreeView_Last_Contacts_Name)
                {
                    SmsGroupNode = TNode;
                }
                else if (TNode.Contact.GetNickName.StartsWith(MobileContactMenuText.Mobile_Address_List_String))
                {
                    MobileGroupNode = TNode;
                }
                else if (TNode.Contact._Uri == ToolsUtility._NotInGroupIdentity)
                {
                    MobileFriendGroupNode = TNode;
                }
                else
                {
                    CstNodeEx.Add(TNode);
                }
            }

            TreeViewItemComparer TI = new TreeViewItemComparer(SortOrder.Ascending);

            // Both lists are ordered by display text plus presence, ascending.
            CstNodeEx.Sort(TI);

            GroupNodeEx.Sort(TI);

            // Reorders GroupNodeEx in place into online, SMS, mobile-friend and offline runs.
            SortByStatus(GroupNodeEx);

            // The buckets now hold every node, so the list can be emptied and refilled. Example:
            // [X ordinary, G NotInGroup, recent-contacts node R] becomes [G, X, R], with the
            // friend slot first and the mobile address-list node last when present.
            this.List.Clear();

            if (MobileFriendGroupNode != null)
                this.List.Add(MobileFriendGroupNode);

            foreach (TreeNodeEx TNode in GroupNodeEx)
            {
                this.List.Add(TNode);
            }
            foreach (TreeNodeEx TNode in CstNodeEx)
            {
                this.List.Add(TNode);
            }
            if (SmsGroupNode != null)
                this.List.Add(SmsGroupNode);
            if (MobileGroupNode != null)
                this.List.Add(MobileGroupNode);
        }

        /// <summary>
        /// Adds each object as it is, with no type check, duplicate check or Parent assignment.
        /// </summary>
        public void Append(ArrayList al)
        {
            foreach (var v in al)
            {
                this.List.Add(v);
            }
        }

        #region 按|在线|短信|手机好友组排序
        /// <summary>
        /// Sorts each TreeNodeEx into exactly one of four new lists. Every item must be a
        /// TreeNodeEx or the cast throws.
        /// </summary>
        private void SplitByType(IList list,
            out ArrayList OnLineTreeNodes,
            out ArrayList SmsLineTreeNodes,
            out ArrayList MobileFriendTreeNodes,
            out ArrayList OffLineTreeNodes
             )
        {
            OnLineTreeNodes = new ArrayList();
            SmsLineTreeNodes = new ArrayList();
            MobileFriendTreeNodes = new ArrayList();
            OffLineTreeNodes = new ArrayList();
            TreeNodeEx tmpTreeNodeEx;
            foreach (object tnx in list)
            {
                tmpTreeNodeEx = (TreeNodeEx)tnx;
                // A mobile friend, or a deleted contact whose previous type was mobile friend,
                // goes to the mobile-friend list before presence is looked at.
                if ((tmpTreeNodeEx.Contact._friendsType == FriendsType.AlreadyBeDeleted &&
                        tmpTreeNodeEx.Contact.BlockPrevType == FriendsType.MobileFriend) ||
                (tmpTreeNodeEx.Contact._friendsType == FriendsType.MobileFriend))
                {
                    MobileFriendTreeNodes.Add(tmpTreeNodeEx);
                    continue;
                }
                 // Offline or unavailable with AcceptSMS Unkown counts as offline.
                 if (tmpTreeNodeEx.Contact._statuType == StatusType.OffLine
                    || tmpTreeNodeEx.Contact._statuType == StatusType.UnAvaiable)//离线||不可用
                    if (tmpTreeNodeEx.Contact.AcceptSMS == RelationStatus.Unkown)
                    {
                        OffLineTreeNodes.Add(tmpTreeNodeEx);
                        continue;
                    }
                // Offline or unavailable with AcceptSMS UsedToHidden or NotAccept goes to the SMS
                // list.
                if (tmpTreeNodeEx.Contact._statuType == StatusType.OffLine
                   || tmpTreeNodeEx.Contact._statuType == StatusType.UnAvaiable)//离线||不可用
                    if (tmpTreeNodeEx.Contact.AcceptSMS == RelationStatus.UsedToHidden
                        || tmpTreeNodeEx.Contact.AcceptSMS == RelationStatus.NotAccept)
                    {
                        SmsLineTreeNodes.Add(tmpTreeNodeEx);
                        continue;
                    }
                // Everything else counts as online, including an offline contact whose AcceptSMS
                // has any other value.
                OnLineTreeNodes.Add(tmpTreeNodeEx);
            }
        }
        /// <summary>
        /// Clears list and refills it in the order online, SMS, mobile friend, offline, each run
        /// sorted ascending by TreeViewItemComparer. Example: A online, B offline with Unkown, C a
        /// mobile friend gives [A, C, B].
        /// </summary>
        public void SortByStatus(IList list)
        {
            ArrayList OnLineTreeNodes; ArrayList SmsLineTreeNodes; ArrayList MobileFriendTreeNodes; ArrayList OffLInTreeNodes;
            SplitByType(list, out OnLineTreeNodes, out SmsLineTreeNodes,
                out MobileFriendTreeNodes, out OffLInTreeNodes);
            // Clearing is safe only after SplitByType has copied every node into the buckets.
            list.Clear();
            TreeViewItemComparer TI = new TreeViewItemComparer(SortOrder.Ascending);
            OnLineTreeNodes.Sort(TI);
            SmsLineTreeNodes.Sort(TI);
            MobileFriendTreeNodes.Sort(TI);
            OffLInTreeNodes.Sort(TI);

            // An ArrayList takes each bucket in one AddRange. Any other IList, such as this
            // collection's own List, is refilled one item at a time through its Add.
            if (list is ArrayList)
            {
                ArrayList tmpList = ((ArrayList)list);
                tmpList.AddRange(OnLineTreeNodes);
                tmpList.AddRange(SmsLineTreeNodes);
                tmpList.AddRange(MobileFriendTreeNodes);
                tmpList.AddRange(OffLInTreeNodes);
            }
            else
            {
                ArrayList tmpList = new ArrayList();
                tmpList.AddRange(OnLineTreeNodes);
                tmpList.AddRange(SmsLineTreeNodes);
                tmpList.AddRange(MobileFriendTreeNodes);
                tmpList.AddRange(OffLInTreeNodes);

                foreach (var obj in tmpList)
                    list.Add(obj);
            }
        }

        /// <summary>
        /// Applies the status ordering to the whole collection instead of only a NotInGroup subset.
        /// </summary>
        public void SortByStatus()
        {
            SortByStatus(this.List);
        }
        #endregion
        #endregion

        /// <summary>
        /// Internal alias for Remove, with the same no-op when the node is missing.
        /// </summary>
        internal void RemoveX(TreeNodeEx treenodeex)
        {
            Remove(treenodeex);
        }
        #region IList 成员

        /// <summary>
        /// These explicit interface members all forward to the underlying ArrayList.
        /// </summary>
        bool System.Collections.IList.IsReadOnly
        {
            get { return this.InnerList.IsReadOnly; }
        }

        bool System.Collections.IList.IsFixedSize
        {
            get { return this.InnerList.IsFixedSize; }
        }

        #endregion

        #region ICollection 成员

        bool System.Collections.ICollection.IsSynchronized
        {
            get { return this.InnerList.IsSynchronized; }
        }

        object System.Collections.ICollection.SyncRoot
        {
            get { return InnerList.SyncRoot; }
        }

        #endregion

    }

    public enum GroupSortType
    {
        OnlieStatus = 0,
        DeviceType,
        BuddyGroup
    }
}
