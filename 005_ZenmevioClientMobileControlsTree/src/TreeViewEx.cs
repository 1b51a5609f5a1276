/*
 * Draws a scrollable contact or group tree with a filter text box along its top edge, painting
 * each frame into an offscreen bitmap first. Each paint sorts the nodes when allowed and lays out
 * either TreeNodes or, while a filter is active, the backTreeNodes list of matches. It then
 * rebuilds FullVisibleTreeNodes, which SelectedIndex, keyboard navigation, mouse hit tests and the
 * selection tip all depend on. Typing in the filter box runs FilterContact, which refills
 * backTreeNodes and repaints. Scroll position is shared between iTreeViewStartY and the vertical
 * scroll bar, and code that sets the bar's Value directly unhooks vscroll_ValueChanged first.
 */
namespace Zenmevio.Client.Mobile.Controls.TreeViewEx
{
	using System;
	using System.Collections;
	using System.Drawing;
	using System.Windows.Forms;
    using Zenmevio.Client.Mobile.Api;
    using Zenmevio.Client.Mobile.Utility;
    using Zenmevio.Client.Mobile.Utility.StringTable;
    using System.Runtime.CompilerServices;
    using System.Drawing.Imaging;

    public partial class TreeViewEx : Control
    {

        #region 内部变量定义


        /// <summary>
        /// Height reserved at the top for tbFilter: rows, the scroll bar and the selection tip are
        /// all kept below it, and scroll position 0 puts the first row exactly here.
        /// </summary>
        public int iTextHeight = fg.helper.Scale(20);     // 输入框文字的高度（用来计算绘制树跟随背景图的启始位置）
        /// <summary>
        /// Optional menu opened at the touch point after a recognized gesture in OnMouseDown; null
        /// means no menu is shown.
        /// </summary>
        public ContextMenu customcm = null;
        /// <summary>
        /// Value counts rows of ItemHeight + iTreeNodeSeparatorHeight scrolled past the top;
        /// vscroll_ValueChanged turns it into iTreeViewStartY.
        /// </summary>
        public VScrollBar vscroll = null;
        /// <summary>
        /// Color key is set to the control's BackColor in the constructor, so images drawn with
        /// these attributes treat that color as transparent.
        /// </summary>
        ImageAttributes imageattr;
        private int indent;
        private bool showPlusMinus;
        private bool showLines;
        private int itemHeight;
        private TreeNodeCollectionEx treeNodes;
        private TreeNodeShowMode treeNodeShowMode;
        /// <summary>
        /// Index into FullVisibleTreeNodes, not into TreeNodes, so it only means something against
        /// the list built by the latest paint; selecting a node not in that list makes it -1.
        /// </summary>
        private int selectedIndex;
        private bool showPresence;
        public bool AutoSize;
        public bool bDrawCompleted = false;			// 绘制树时是否已经完成
        public bool bDrawTip = false;				// 是否绘制提示图像
        public TreeNodeEx updateNodex;
        public GroupSortType GroupSortType;
        System.Windows.Forms.TextBox tbFilter;

        internal bool bLongKeyDownStart = true;
        private bool bKeyUp = false;
        private bool bLongKeyUp = false;

        private IntPtr hWnd;						// 用于手势处理的句柄
        public TreeviewType TreeviewType;

        public bool bVisibleChange = true;			// FullVisibleTreeNode属性是否可见改变
        private bool bExpandChange = false;		// FullVisibleTreeNode属性是否扩展变化
        private bool bSort = true;					// FullVisibleTreeNode是否排序过
        private bool bSize = true;					// FullVisibleTreeNode中的图标大小是否改变过
        private bool bModeChange = false;			// 控件显示方式是否变化
        private bool bSleep = true;				// 表此刻是否是休眠
        private bool KeySelectorShow = false;

        internal int iTreeViewHeight = 0;			// 树所占的全部高度
        internal int iTreeViewStartX = 0;			// 树的启始X轴
        internal int iTreeViewStartY;				// 树的启始Y轴
        internal int iTreeNodeSeparatorHeight = 0;	// 树分割带所占的高度
        internal int iAllNodesStartX = 0;			// 树上所有节点启始X轴
        internal int iAllNodesStartY = 0;			// 树上所有节点启始Y轴
        internal int iSelTreeNodeExStartX = 0;		// 树上被点选的节点启始X轴
        internal int iSelTreeNodeExStartY = 0;		// 树上被点选的节点启始Y轴
        internal int iHCurrentNodeLevel = 0;		// 横向树的当前图标层次
        internal int iVCurrentNodeLevel = 0;		// 纵向树的当前图标层次
        internal int StatusBarHeight = 18;			// 状态栏的高度
        internal int iSmallWidth = fg.helper.Scale(16);		// 小图标宽度
        internal int iStatusWidth = fg.helper.Scale(10);	// 状态图标宽度
        internal int iStatusSpace = fg.helper.Scale(2);	// 状态图标距离
        internal int iLargeWidth = fg.helper.Scale(32);	// 大图标宽度
        private int iStart = 0;						// FullVisibleTreeNodes中的绘制起始索引
        private int iEnd = 0;						// FullVisibleTreeNodes中的绘制终止索引

        public string NoContactTipString;
        public bool bKeyControl = false;		// 解决用快捷键切换程序时的刷新问题
        public bool ShowSelector = true;


        public bool IsSearching;				// 树是否正处于搜索过程中
        /// <summary>
        /// Rebuilt from empty on every paint that has nodes; its order is the top-to-bottom drawing
        /// order that SelectedIndex counts in.
        /// </summary>
        public ArrayList FullVisibleTreeNodes;	// 当前树上所有可见节点的集合
        /// <summary>
        /// While IsSearching is true this is laid out instead of TreeNodes, and CountGroup reports
        /// its count.
        /// </summary>
        private TreeNodeCollectionEx backTreeNodes;	// 当树搜索时的备份集合
        /// <summary>
        /// Contacts of the nodes in backTreeNodes; CreateBackTreeNodeColl checks it so a contact
        /// listed under several groups is added once.
        /// </summary>
        private ArrayList backTreeNodesContacts;	// 当树搜索时的备份集合的好友集合
        #endregion

        #region 属性定义
        /// <summary>
        /// 每层缩进的距离
        /// </summary>
        public int Indent
        {
            get
            {
                return indent;
            }
            set
            {
                indent = value;
            }
        }

        /// <summary>
        /// 是否显示指示‘+/-’的图标
        /// </summary>
        public bool ShowPlusMinus
        {
            get
            {
                return showPlusMinus;
            }
            set
            {
                showPlusMinus = value;
            }
        }

        /// <summary>
        /// 是否显示连接线
        /// </summary>
        public bool ShowLines
        {
            get
            {
                return showLines;
            }
            set
            {
                showLines = value;
            }
        }

        /// <summary>
        /// 图标高度
        /// </summary>
        public int ItemHeight
        {
            get
            {
                return itemHeight;
            }
            set
            {
                itemHeight = value;
            }
        }

        /// <summary>
        /// 树节点集合属性
        /// </summary>
        public TreeNodeCollectionEx TreeNodes
        {
            get
            {
                return treeNodes;
            }
            set
            {
                treeNodes = value;
            }
        }

        /// <summary>
        /// 节点显示模式
        /// </summary>
        public TreeNodeShowMode TreeNodeShowMode
        {
            get
            {
                return treeNodeShowMode;
            }
            set
            {
                // A mode change marks visibility and mode as changed and repaints the whole client
                // area; OnPaintOffScreen clears both flags at the end of the frame.
                treeNodeShowMode = value;
                bVisibleChange = true;		// 控件显示方式发生变化
                bModeChange = true;
                Invalidate(ClientRectangle);
            }
        }

        /// <summary>
        /// 当前选择节点索引属性
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                return selectedIndex;
            }
            set
            {
                selectedIndex = value;
            }
        }

        /// <summary>
        /// 是否显示在线状态
        /// </summary>
        public bool ShowPresence
        {
            get
            {
                return showPresence;
            }
            set
            {
                // Presence display changes row content, so the visible set is flagged as changed
                // and a full repaint is requested.
                showPresence = value;
                bVisibleChange = true;
                Invalidate(ClientRectangle);
            }
        }

        /// <summary>
        /// While searching this is the number of matched nodes in backTreeNodes rather than the
        /// number of top-level nodes; tbFilter_TextChanged sends it as text in
        /// TreeeViewItemCountChanged.
        /// </summary>
        public int CountGroup
        {
            get
            {
                if (!IsSearching)
                {
                    return TreeNodes.Count;
                }
                else
                {
                    return backTreeNodes.Count;
                }
            }
        }

        /// <summary>
        /// Returns null until a paint has raised DrawCompleted, because bDrawCompleted is set only
        /// at that point, and also whenever the visible list is empty.
        /// </summary>
        public TreeNodeEx FirstTreeNodeex
        {
            get
            {
                if (FullVisibleTreeNodes.Count > 0 && bDrawCompleted)
                {
                    return FullVisibleTreeNodes[0] as TreeNodeEx;
                }
                else
                {
                    return null;
                }
            }
        }
        #endregion

        #region Event - AfterSelect / SelectedIndexChange / SearchCompleted / DrawCompleted /LoadContact
        /// <summary>
        /// 释放节点时触发的事件
        /// </summary>
        public event EventHandler AfterSelect
        {
            // Synchronized accessors lock on this instance while the delegate field changes;
            // raising the event reads the field without that lock. Every event below follows the
            // same pattern.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { eAfterSelect += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { eAfterSelect -= value; }
        }
        private EventHandler eAfterSelect;

        /// <summary>
        /// 当前选择节点改变时触发的事件
        /// </summary>
        public event EventHandler SelectedIndexChange
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { eSelectedIndexChange += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { eSelectedIndexChange -= value; }
        }
        private EventHandler eSelectedIndexChange;

        /// <summary>
        /// 联系人搜索完成时触发的事件
        /// </summary>
        public event EventHandler SearchCompleted
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { eSearchCompleted += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { eSearchCompleted -= value; }
        }
        private EventHandler eSearchCompleted;

        /// <summary>
        /// 联系人绘制完成时触发的事件
        /// </summary>
        public event EventHandler DrawCompleted
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { eDrawCompleted += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { eDrawCompleted -= value; }
        }
        private EventHandler eDrawCompleted;

        /// <summary>
        /// 联系人装载完成时触发的事件
        /// </summary>
        public event EventHandler LoadContact
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { eLoadContact += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { eLoadContact -= value; }
        }
        private EventHandler eLoadContact;

        /// <summary>
        /// 双击或按回车键被选中的事件
        /// </summary>
        public event EventHandler JustSelected
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { eJustSelected += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { eJustSelected -= value; }
        }
        private EventHandler eJustSelected;

        /// <summary>
        ///当前TreeView的Filter的TextBox的Key事件 
        /// </summary>
        public event KeyEventHandler FilterKeyDown
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { eFilterKeyDown += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { eFilterKeyDown -= value; }
        }
        private KeyEventHandler eFilterKeyDown;

        ///树的节点发生增删时发生
        public event EventHandler TreeeViewItemCountChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { eTreeeViewItemCountChanged += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { eTreeeViewItemCountChanged -= value; }
        }
        private EventHandler eTreeeViewItemCountChanged;
        #endregion

        /// <summary>
        /// 构造方法
        /// </summary>
        public TreeViewEx()
        {

            imageattr = new ImageAttributes();
            imageattr.SetColorKey(this.BackColor, this.BackColor);

            // Top-level nodes live in a collection owned by an expanded RootTreeNodeEx;
            // backTreeNodes further down gets a separate root of its own.
            TreeNodeEx rootTreeNodex = new RootTreeNodeEx();
            rootTreeNodex.IsExpand = true;
            TreeNodes = new TreeNodeCollectionEx(rootTreeNodex);
            ShowPlusMinus = true;
            ShowLines = false;
            Indent = fg.helper.Scale(10);
            ItemHeight = fg.helper.Scale(18);
            TreeNodeShowMode = TreeNodeShowMode.Single;
            SelectedIndex = 0;
            // Rescaled here because the field initializer value of 18 is not scaled.
            StatusBarHeight = fg.helper.Scale(18);

            //初始左右滚动条
            vscroll = new VScrollBar();
            // Hidden and parked off-screen until OnPaintOffScreen gives it real bounds when
            // AutoSize is set.
            vscroll.Visible = false;
            //垂直滚动条在最右边外侧
            vscroll.Location = new Point(-100, -100);
            vscroll.Parent = this;

            // LargeChange is recomputed from the bar's height after every paint.
            vscroll.LargeChange = 2;
            vscroll.SmallChange = 1;
            vscroll.Minimum = 0;

            // Every place that moves vscroll.Value to follow the selection removes this handler
            // first, so only real scrolling recomputes iTreeViewStartY here.
            vscroll.ValueChanged += new EventHandler(vscroll_ValueChanged);
            //treenode集合展开的CollapsedTreeNodeList,当前展开的FullVisibleTreeNodes = treenode集合+ 展开节点集合
            FullVisibleTreeNodes = new ArrayList();

            this.Controls.Add(vscroll);
            TreeNodeEx rootTreeNodeex = new RootTreeNodeEx();
            rootTreeNodeex.IsExpand = true;
            backTreeNodes = new TreeNodeCollectionEx(rootTreeNodeex);

            iTreeViewStartX = 0;
            // Rows start directly below the filter box; vscroll_ValueChanged and the paint code
            // return to this value whenever the scroll position is 0.
            iTreeViewStartY = this.iTextHeight;			// 为了画出绿色的背景
            iAllNodesStartX = 0;
            iAllNodesStartY = 0;
            iSelTreeNodeExStartX = 0;
            iSelTreeNodeExStartY = 0;
            iHCurrentNodeLevel = 0;
            iVCurrentNodeLevel = 0;
            AutoSize = true;
            this.NoContactTipString = "";
            this.GroupSortType = GroupSortType.BuddyGroup;

            tbFilter = new TextBox();
            tbFilter.Parent = this;
            // The placeholder text is assigned before TextChanged is hooked, so it does not start
            // a search.
            tbFilter.Text = StringTable.Control.TreeviewFilterTip;
            tbFilter.ForeColor = ColorTable.TreeViewColors.FilterTextForeColor;
            tbFilter.BackColor = ColorTable.TreeViewColors.FilterTextBackColor;
            tbFilter.TextChanged += new EventHandler(tbFilter_TextChanged);
            tbFilter.LostFocus += new EventHandler(tbFilter_LostFocus);
            tbFilter.GotFocus += new EventHandler(tbFilter_GotFocus);
            tbFilter.KeyDown += new KeyEventHandler(tbFilter_KeyDown);

            // Capturing the mouse and reading the capture handle yields this control's window
            // handle, which RecognizeGesture needs later; capture is released right away.
            this.Capture = true;
            hWnd = Win32Api.GetCapture();
            this.Capture = false;

            // Contact is the default type; the TreeviewType overload switches the placeholder text
            // for Group trees.
            this.TreeviewType = TreeviewType.Contact;
            IsSearching = false;
            backTreeNodesContacts = new ArrayList();
        }

        // 触发FilterKeyDown事件
        private void tbFilter_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Up, Down and Enter are forwarded to FilterKeyDown, with the text box as sender,
            // so a host can react to navigation keys pressed inside the box; other keys only
            // repaint.
            if (eFilterKeyDown != null)
            {
                if (e.KeyCode == Keys.Down || e.KeyCode == Keys.Up || e.KeyCode == Keys.Enter)
                    eFilterKeyDown(tbFilter, e);
            }
            this.Invalidate();
        }


        /// <summary>
        ///构造方法
        /// </summary>
        public TreeViewEx(TreeviewType treeviewType)
            : this()
        {
            this.TreeviewType = treeviewType;
            if (treeviewType == TreeviewType.Group)
                tbFilter.Text = StringTable.Control.GroupTreeviewFilterTip;
            else
                tbFilter.Text = StringTable.Control.TreeviewFilterTip;
        }

        /// <summary>
        ///移出一个好友后对好友树的更新 
        /// </summary>
        public void AfterRemove()
        {
            // While a filter is active the current text is run again so a removed contact drops
            // out of the match list; otherwise a repaint is enough, since paints read TreeNodes
            // directly.
            if (this.IsSearching)
                FilterContact(this.tbFilter.Text);
            this.Invalidate();
        }

        #region Textbox 事件消息句柄

        //文本框控件的事件句柄
        private void tbFilter_GotFocus(object sender, EventArgs e)
        {
            // Only the placeholder tip text is cleared on focus; a filter the user has typed stays
            // in the box.
            if (this.TreeviewType == TreeviewType.Group)
            {
                if (tbFilter.Text == StringTable.Control.GroupTreeviewFilterTip)
                {
                    // TextChanged is unhooked while the placeholder is cleared, so emptying the
                    // box runs no FilterContact and raises no count event.
                    tbFilter.TextChanged -= new EventHandler(tbFilter_TextChanged);		// 去除 TextChanged事件句柄
                    tbFilter.Text = "";
                    tbFilter.TextChanged += new EventHandler(tbFilter_TextChanged);		// 添加 TextChanged事件句柄
                    // Fills backTreeNodes and backTreeNodesContacts with the contacts found under
                    // the top-level nodes.
                    CreateBackTreeNodeColl();
                }
            }
            else
                if (tbFilter.Text == StringTable.Control.TreeviewFilterTip)
                {
                    tbFilter.TextChanged -= new EventHandler(tbFilter_TextChanged);		// 去除 TextChanged事件句柄
                    tbFilter.Text = "";
                    tbFilter.TextChanged += new EventHandler(tbFilter_TextChanged);		// 添加 TextChanged事件句柄
                    CreateBackTreeNodeColl();
                }
            Invalidate();
        }

        // 失去焦点
        private void tbFilter_LostFocus(object sender, EventArgs e)
        {
            // An empty box gets its placeholder back on focus loss, again with TextChanged
            // unhooked so no search or count event fires.
            if (tbFilter.Text == "")
            {
                tbFilter.TextChanged -= new EventHandler(tbFilter_TextChanged);		// 去除 TextChanged事件句柄
                if (this.TreeviewType == TreeviewType.Group)
                    tbFilter.Text = StringTable.Control.GroupTreeviewFilterTip;
                else
                    tbFilter.Text = StringTable.Control.TreeviewFilterTip;
                tbFilter.TextChanged += new EventHandler(tbFilter_TextChanged);		// 添加 TextChanged事件句柄
            }
            Invalidate();
        }

        // 文本内容改变事件
        private void tbFilter_TextChanged(object sender, EventArgs e)
        {
            // IsSearching is recomputed on every edit: it is true only for non-empty text that
            // differs from the placeholder of a Contact or Group tree. Example: typing "a" sets it
            // true and filters; deleting it leaves length 0, so it stays false and the full tree
            // repaints.
            IsSearching = false;

            string StringFilterTip = string.Empty;

            if (TreeviewType == TreeviewType.Contact)
                StringFilterTip = StringTable.Control.TreeviewFilterTip;
            else
                if (this.TreeviewType == TreeviewType.Group)
                    StringFilterTip = StringTable.Control.GroupTreeviewFilterTip;

            if (tbFilter.Text.Length > 0 && tbFilter.Text != StringFilterTip)
            {
                IsSearching = true;
            }

            if (IsSearching)
            {
                // FilterContact sets IsSearching back to false when the text is only whitespace.
                FilterContact(tbFilter.Text);
            }
            else
            {
                Invalidate();
            }
            int number = CountGroup;
            // The count goes out as the event sender, formatted as a string, with null event args;
            // while searching it is the number of matches.
            if (eTreeeViewItemCountChanged != null)
                eTreeeViewItemCountChanged(CountGroup.ToString(), null);
        }


        /// <summary>
        ///对树进行过滤，只显示符合过滤条件的联系人 
        /// </summary>
        private void FilterContact(string sFilterString)
        {
            // Whitespace-only text counts as no filter. Otherwise the match list is rebuilt from
            // scratch: top-level nodes flagged NotInGroup are tested themselves, and the visible
            // children of every visible top-level node are tested too, each match being added
            // together with its contact.
            if (sFilterString.Trim().Length > 0)
            {
                backTreeNodes.Clear();
                backTreeNodesContacts.Clear();
                FullVisibleTreeNodes.Clear();

                foreach (TreeNodeEx nodex in TreeNodes)
                {
                    if (nodex.Visible)
                    {
                        if (nodex.NotInGroup && IsIncludeFilterString(nodex, sFilterString))
                        {
                            backTreeNodes.Add(nodex);
                            backTreeNodesContacts.Add(nodex.Contact);
                        }
                        foreach (TreeNodeEx treeNodex in nodex.TreeNodes)
                        {
                            if (treeNodex.Visible && IsIncludeFilterString(treeNodex, sFilterString))
                            {
                                // Matched children are flagged NotInGroup, and the flag stays set
                                // on the node after the search ends.
                                treeNodex.NotInGroup = true;
                                backTreeNodes.Add(treeNodex);
                                backTreeNodesContacts.Add(treeNodex.Contact);
                            }
                        }
                    }
                }
            }
            else
            {
                // Clearing the filter returns to the full tree and raises LoadContact.
                IsSearching = false;
                // 触发联系人装载事件
                if (eLoadContact != null)
                    eLoadContact(this, EventArgs.Empty);
            }
            // Refresh paints at once, so FullVisibleTreeNodes is rebuilt from the new match list
            // before the selection goes back to the first row and SelectedIndexChange reports that
            // row, if there is one.
            Refresh();
            iTreeViewStartY = iTextHeight;
            SelectedIndex = 0;
            if (eSelectedIndexChange != null && FullVisibleTreeNodes.Count > 0)
                eSelectedIndexChange(FullVisibleTreeNodes[SelectedIndex], EventArgs.Empty);
        }


        /// <summary>
        ///过滤器,判断树节点是否满足过滤条件 
        /// </summary>
        private bool IsIncludeFilterString(TreeNodeEx nodex, string sFilterString)
        {
            // Nodes without a contact never match. A contact matches when the filter occurs
            // anywhere in the upper-cased nickname or in getSpells of it, or when the filter is a
            // prefix of the mobile number, of an address-book phone or of _Sid; most tests also
            // try the ToDBC and ToSBC forms of the upper-cased filter.
            if (nodex.Contact != null)
            {
                //是否包含姓名
                string a = ContactsManagerEx.GetNickName(nodex.Contact);
                // Name tests use IndexOf, so a hit may fall anywhere: nickname "Anna" matches
                // filter "nn". Number tests below use StartsWith, so "12345" matches "123" but not
                // "345".
                string b = ToolsUtility.getSpells(a.ToUpper());
                bool IsIncludeUserName = ((a.ToUpper().IndexOf(sFilterString.ToUpper()) >= 0)
                    || (a.ToUpper().IndexOf(ToolsUtility.ToDBC(sFilterString.ToUpper())) >= 0)
                    || (a.ToUpper().IndexOf(ToolsUtility.ToSBC(sFilterString.ToUpper())) >= 0)
                    || (b.IndexOf(sFilterString.ToUpper()) >= 0)
                    || (b.IndexOf(ToolsUtility.ToDBC(sFilterString.ToUpper())) >= 0)
                    || (b.IndexOf(ToolsUtility.ToSBC(sFilterString.ToUpper())) >= 0));

                //是否包含手机号
                string phone = string.Empty;
                // A null or empty MobileNo leaves phone empty, which never starts with the
                // non-empty filter FilterContact passes in.
                if (nodex.Contact.MobileNo != null && nodex.Contact.MobileNo.Length > 0)
                    phone = nodex.Contact.MobileNo;

                bool IsIncludePhoneNumber = ((phone.ToUpper().StartsWith(sFilterString.ToUpper()))
                    || (phone.ToUpper().StartsWith(ToolsUtility.ToDBC(sFilterString.ToUpper())))
                    || (phone.ToUpper().StartsWith(ToolsUtility.ToSBC(sFilterString.ToUpper()))));

                //添加过滤条件固话
                bool IsIncludeAddressPhoneNumber = false;
                // Address-book phones are prefix-compared against only the ToDBC and ToSBC forms
                // of the filter, and the loop stops at the first hit.
                if (nodex.Contact._AddressListPhoneColl != null)
                {
                    foreach (object akey in nodex.Contact._AddressListPhoneColl.Keys)
                    {
                        IsIncludeAddressPhoneNumber = (nodex.Contact._AddressListPhoneColl[akey].ToString().StartsWith(ToolsUtility.ToDBC(sFilterString.ToUpper()))
                        || (nodex.Contact._AddressListPhoneColl[akey].ToString().StartsWith(ToolsUtility.ToSBC(sFilterString.ToUpper()))));
                        if (IsIncludeAddressPhoneNumber)
                        {
                            break;
                        }
                    }
                }

                //过滤条件包含SID
                string SidNum = string.Empty;
                // _Sid follows the same prefix rules as the mobile number.
                if (nodex.Contact._Sid != null && nodex.Contact._Sid.Length > 0)
                    SidNum = nodex.Contact._Sid;

                bool IsIncludeSidNumber = ((SidNum.ToUpper().StartsWith(sFilterString.ToUpper()))
                    || (SidNum.ToUpper().StartsWith(ToolsUtility.ToDBC(sFilterString.ToUpper())))
                    || (SidNum.ToUpper().StartsWith(ToolsUtility.ToSBC(sFilterString.ToUpper()))));

                //组合各过滤条件
                if (IsIncludeUserName || IsIncludePhoneNumber || IsIncludeAddressPhoneNumber || IsIncludeSidNumber)
                    return true;
                else
                    return false;
            }
            return false;
        }

        #endregion

        #region vscroll_ValueChanged
        // 垂直滚动条值改变事件
        private void vscroll_ValueChanged(object sender, EventArgs e)
        {
            // Each scroll step moves the rows up by one row pitch. Example with ItemHeight 18, no
            // separator and iTextHeight 20: Value 3 gives 20 - 54 = -34. Past the limit the offset
            // is pinned: with height 200 and tree 300 the limit is -120, and any lower value
            // becomes 200 - 300 = -100.
            iTreeViewStartY = -vscroll.Value * (ItemHeight + iTreeNodeSeparatorHeight) + iTextHeight;
            if (iTreeViewStartY < (-iTreeViewHeight + ClientRectangle.Height - iTextHeight))
            {
                iTreeViewStartY = ClientRectangle.Height - iTreeViewHeight;
            }
            // Position 0 always puts the first row directly under the filter box.
            if (vscroll.Value == 0)
                iTreeViewStartY = iTextHeight;
            // bSort is cleared for this synchronous repaint so scrolling redraws rows in their
            // current order without sorting them again.
            bSort = false;
            this.Refresh();
            bSort = true;
        }
        #endregion

        #region 绘制树、绘制节点
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// 绘制真实图形
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            // The control resizes itself to fill its parent's client area on every paint, so
            // Parent must be set before the first paint.
            Location = new Point(0, 0);
            Size = Parent.ClientSize;
            //建立离屏画布，完成双缓存
            Graphics gOffscreen;
            // A fresh bitmap the size of the client area is drawn into and then copied in one
            // DrawImage call; together with the empty OnPaintBackground, the visible surface is
            // never cleared before the new frame is ready.
            Bitmap ImageOffscreen = new Bitmap(ClientRectangle.Width, ClientRectangle.Height);
            gOffscreen = Graphics.FromImage(ImageOffscreen);

            fg.MyGraphics mgOffscreen = fg.MyGraphics.Attach(gOffscreen);
            // The clip rectangle is passed on, but the offscreen code redraws the whole client
            // area.
            OnPaintOffScreen(mgOffscreen, e.ClipRectangle);


            e.Graphics.DrawImage(ImageOffscreen, 0, 0);    //将图像绘制到实际窗体画布中


            // The wrapper, the Graphics and the bitmap are disposed on every paint; none of them
            // is kept between paints.
            mgOffscreen.Dispose();
            gOffscreen.Dispose();
            ImageOffscreen.Dispose();
        }

        /// <summary>
        /// 绘制离屏图形
        /// </summary>
        protected void OnPaintOffScreen(fg.MyGraphics mg, Rectangle ClipRectangle)
        {
            // Draws a full frame in order: layout, rows, the selection tip and the border. It then
            // clears the change flags, raises DrawCompleted and sizes the scroll bar from the
            // height the layout produced.
            Graphics g = mg.G;
            //背景
            g.Clear(this.BackColor);
            //树框
            Pen TreePen = new Pen(Color.Black);
            SolidBrush TreeBrush = new SolidBrush(Color.Black);
            //如有必要重新设置矩形
            if (AutoSize)
            {
                // With AutoSize the bar and the filter box are re-laid out on every paint: the box
                // spans the top iTextHeight pixels and the bar runs down the right edge below it.
                vscroll.Width = ToolsUtility.IsVGAScale(12);
                vscroll.Bounds = new Rectangle(ClientRectangle.Width - vscroll.Width, this.iTextHeight,
                    vscroll.Width, ClientRectangle.Height - this.iTextHeight);

                tbFilter.Location = new Point(0, 0);
                tbFilter.Size = new Size(ClientRectangle.Width, iTextHeight);
            }

            // The watermark goes down before the rows, aligned bottom-right, so rows paint over
            // it.
            mg.DrawImageAlign(ToolsUtility.GetResourceImage("watermark")
                , ClientRectangle, fg.AlignH.Right, fg.AlignV.Bottom, true);
            if (TreeNodes.Count > 0)
            {
                // Height and visible list are reset so the layout pass starts from empty for the
                // current source collection.
                iTreeViewHeight = 0;
                FullVisibleTreeNodes.Clear();
                // 排序
                if (bSort)
                {
                    SortByStatus();
                }
                iHCurrentNodeLevel = 0;
                iVCurrentNodeLevel = 0;
                // At scroll position 0 rows start right below the filter box, whatever offset
                // earlier code left behind.
                if (vscroll.Value == 0)
                    iTreeViewStartY = iTextHeight;

                if (!IsSearching)
                    DrawLayOut(TreeNodes);
                else
                    DrawLayOut(backTreeNodes);

                // When the whole tree fits below the filter box, the layout is run again from the
                // top so an offset left over from earlier scrolling cannot leave a gap. Example:
                // tree height 150 in a 200-pixel control with a 20-pixel box is under 180, so it
                // restarts at Y 20.
                if (iTreeViewHeight < ClientRectangle.Height - iTextHeight)
                {
                    iTreeViewStartY = iTextHeight;
                    iTreeViewHeight = 0;
                    FullVisibleTreeNodes.Clear();
                    if (!IsSearching)
                        DrawLayOut(TreeNodes);
                    else
                        DrawLayOut(backTreeNodes);
                }
                // The selection falls back to the first row when the new list is shorter than the
                // old index.
                if (SelectedIndex > FullVisibleTreeNodes.Count - 1)
                    SelectedIndex = 0;
                DrawAllNodesImage(g);
            }
            else
            {
                // With no top-level nodes, NoContactTipString, when set, is drawn below the filter
                // box in place of rows.
                TreeBrush.Color = ColorTable.TreeViewColors.NoExistContactForwColor;
                if (NoContactTipString != null && NoContactTipString.Length > 0)
                    g.DrawString(NoContactTipString, this.Font, TreeBrush, new RectangleF(ClientRectangle.X + 2f,
                        ClientRectangle.Y + 2f + this.iTextHeight, ClientRectangle.Width - 4f, ClientRectangle.Height));
            }
            // 如果要绘制提示
            if (bDrawTip && FullVisibleTreeNodes.Count > 0 && this.TreeviewType != TreeviewType.History)
            {
                // The tip describes the selected row, is skipped for History trees, and is drawn
                // only for non-top-level nodes whose CanShowTip is set.
                TreeNodeEx tempNode = FullVisibleTreeNodes[SelectedIndex] as TreeNodeEx;
                if (tempNode.TreeLevel > 0 && tempNode.CanShowTip)
                {
                    // The tip starts just below the selected row, inset 5 pixels on each side, and
                    // leaves room for the scroll bar when it is visible; its height is replaced
                    // below by the measured text height.
                    Rectangle tipRect = new Rectangle(5, tempNode.Bounds.Y + tempNode.Bounds.Height,
                        ClientSize.Width - 10 - (vscroll.Visible ? vscroll.Width : 0),
                        ClientSize.Height - (tempNode.Bounds.Y + tempNode.Bounds.Height));
                    string tt = "";
                    string strnumber = string.Empty;
                    if (TreeviewType == TreeviewType.Contact)
                        strnumber = StringTable.Contact.ClientID;
                    else
                        strnumber = "群号码";

                    // Lines are the display name, presence, then the number label with _Sid, plus
                    // the extended status in brackets on contact trees; the name and presence
                    // lines are broken to the tip width by FormatTipString.
                    tt = this.FormatTipString(g, ToolsUtility.getDisplay(tempNode.Contact), tipRect.Width) + "\n";
                    tt = tt + this.FormatTipString(g, GetPresence(tempNode.Contact), tipRect.Width) + "\n";
                    tt = tt + strnumber + ":" + tempNode.Contact._Sid + "\n";
                    if (this.TreeviewType == TreeviewType.Contact
                        && tempNode.Contact._extend_statuType != null && tempNode.Contact._extend_statuType.Trim().Length > 0)
                        tt = tt + "\n[" + tempNode.Contact._extend_statuType + "]";
                    tipRect.Height = (int)g.MeasureString(tt, Font).Height + 3;

                    // A tip that would run past the bottom moves above the row, but never above
                    // the filter box. Example: row at Y 150 and 18 high, tip 60, control 200 with
                    // a 20-pixel box: 228 > 180, so Y becomes 90.
                    if (tempNode.Bounds.Y + tempNode.Bounds.Height + tipRect.Height > ClientRectangle.Height - iTextHeight)
                        tipRect.Y = tempNode.Bounds.Y - tipRect.Height;
                    if (tipRect.Y < this.iTextHeight)
                        tipRect.Y = this.iTextHeight;
                    TreeBrush.Color = ColorTable.TreeViewColors.TipBackColor;
                    g.FillRectangle(TreeBrush, tipRect);
                    TreePen.Color = ColorTable.TreeViewColors.TipRectColor;
                    g.DrawRectangle(TreePen, new Rectangle(tipRect.X + 1, tipRect.Y + 1, tipRect.Width - 2, tipRect.Height - 2));
                    TreeBrush.Color = ColorTable.TreeViewColors.TipForeColor;
                    g.DrawString(tt, Font, TreeBrush, tipRect.X + 2, tipRect.Y + 2);
                }
            }
            TreePen.Color = ColorTable.TreeViewColors.TreeviewRectColor;
            g.DrawRectangle(TreePen, ClientRectangle.X, ClientRectangle.Y, ClientRectangle.Width - 1, ClientRectangle.Height - 1);
            //修改状态
            bVisibleChange = false;
            bExpandChange = false;
            bSize = false;
            bModeChange = false;
            TreePen.Dispose();
            TreePen = null;
            TreeBrush.Dispose();
            TreeBrush = null;
            //触发DrawCompleted事件，表征树绘制完成
            if (eDrawCompleted != null)
            {
                // DrawCompleted is raised with null sender and args; bDrawCompleted, which
                // FirstTreeNodeex checks, becomes true only when a handler is attached.
                eDrawCompleted(null, null);
                bDrawCompleted = true;
            }
            //设置滚动条属性
            vscroll.Maximum = (iTreeViewHeight / (this.ItemHeight + iTreeNodeSeparatorHeight)) + 1;
            vscroll.LargeChange = (vscroll.Height / this.ItemHeight) - 1;
        }

        /// <summary>
        /// A null presence becomes an empty tip line.
        /// </summary>
        private string GetPresence(Contact contact)
        {
            if (contact._presence == null)
                return "";
            return contact._presence;
        }
        #endregion

        #region 备份过滤前联系人的集合
        // 创建backTreeNodes的方法
        private void CreateBackTreeNodeColl()
        {
            // Collects the children of every top-level node, refreshing each child's Text from its
            // contact along the way. A contact listed under two groups is added once, using the
            // node from the first group reached.
            backTreeNodes.Clear();
            backTreeNodesContacts.Clear();
            foreach (TreeNodeEx nodex in TreeNodes)
            {
                if (nodex.TreeLevel == 0)
                {
                    foreach (TreeNodeEx treeNodex in nodex.TreeNodes)
                    {
                        treeNodex.Text = ToolsUtility.getDisplay(treeNodex.Contact);
                        if (!backTreeNodesContacts.Contains(treeNodex.Contact))
                        {
                            backTreeNodesContacts.Add(treeNodex.Contact);
                            backTreeNodes.Add(treeNodex);
                        }
                    }
                }
            }
        }
        #endregion

        #region 绘制图标和指示条方法
        /// <summary>
        /// Left empty so the base class does not erase the background before OnPaint copies the
        /// offscreen frame, which avoids flicker.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        private void DrawAllNodesImage(Graphics g)
        {
            // Only visible rows whose bounds overlap the area below the filter box are drawn; k
            // counts every entry, drawn or not, so it stays aligned with SelectedIndex.
            fg.MyRect rcInvalidate = new fg.MyRect(ClientRectangle);
            rcInvalidate = rcInvalidate.ShrinkTop(iTextHeight);
            fg.MyGraphics mg = fg.MyGraphics.Attach(g);

            int k = 0;
            foreach (TreeNodeEx nodex in FullVisibleTreeNodes)
            {
                if (nodex.Visible && rcInvalidate.IsInterSectV(nodex.Bounds))
                    nodex.OnDraw(mg, k == SelectedIndex);
                k++;
            }
        }

        #endregion

        #region 绘制提示字符串
        // 绘制 FormatTipString
        private string FormatTipString(Graphics g, string sText, int tipWidth)
        {
            // Text wider than tipWidth is broken by summing per-character widths and inserting a
            // newline before the character that overflows; after the insert, i + 1 points at that
            // same character, so it opens the new line, whose running width restarts at 1.
            // Example: width 30 and 12-pixel characters put a newline before the third character.
            // Text that fits gets a trailing newline instead.
            string a = "";
            if (g.MeasureString(sText, Font).Width > tipWidth)
            {
                float iTemp = 0;
                for (int i = 0; i < sText.Length; i++)
                {
                    iTemp += g.MeasureString(sText.Substring(i, 1), Font).Width;
                    if (iTemp > tipWidth)
                    {
                        sText = sText.Insert(i, "\n");
                        iTemp = 1;
                    }
                }
                a = sText;
            }
            else
                a = sText + "\n";

            return a;
        }
        /// <summary>
        /// Wraps text exactly as FormatTipString does.
        /// </summary>
        private string FormatTipString2(Graphics g, string sText, int tipWidth)
        {
            string a = "";
            if (g.MeasureString(sText, Font).Width > tipWidth)
            {
                float iTemp = 0;
                for (int i = 0; i < sText.Length; i++)
                {
                    iTemp += g.MeasureString(sText.Substring(i, 1), Font).Width;
                    if (iTemp > tipWidth)
                    {
                        sText = sText.Insert(i, "\n");
                        iTemp = 1;
                    }
                }
                a = sText;
            }
            else
                a = sText + "\n";

            return a;
        }
        #endregion

        #region 鼠标/键盘事件句柄 OnKeyDown/TreeViewKeyDown/OnMouseDown
        /// <summary>
        /// 按键方向控制绿色选择框
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Any key other than the four arrows moves focus to the filter box so typing lands in
            // the filter; every key is then passed to TreeViewKeyDown.
            if (!tbFilter.Focused
                && e.KeyCode != Keys.Down && e.KeyCode != Keys.Up && e.KeyCode != Keys.Left && e.KeyCode != Keys.Right)
                tbFilter.Focus();
            TreeViewKeyDown(e);
        }

        public void TreeViewKeyDown(KeyEventArgs e)
        {
            // Keys other than the arrows, Enter and F20 to F24 send focus to the filter box and
            // stop here. Left, Right and F20 to F24 pass this check, but no case acts on them.
            if (e.KeyCode != Keys.Up && e.KeyCode != Keys.Down && e.KeyCode != Keys.Left
                && e.KeyCode != Keys.Right && e.KeyCode != Keys.Enter && e.KeyCode != Keys.F20 && e.KeyCode != Keys.F21 && e.KeyCode != Keys.F22 && e.KeyCode != Keys.F23 && e.KeyCode != Keys.F24)
            {
                tbFilter.Focus();
                return;

            }

            // 树状态下 并且树上确实有好友时方可允许使用方向键改变绿色背景框的位置
            if (TreeNodes.Count > 0 && FullVisibleTreeNodes.Count > 0)
            {
                // Navigation uses row bounds from the last paint; nothing moves when either
                // collection is empty.
                switch (e.KeyCode)
                {
                    case Keys.Right:
                        break;

                    case Keys.Left:
                        break;

                    case Keys.Down:
                        // Down wraps from the last row to the first, which also resets scrolling
                        // to the top. Otherwise, when the new row's bottom plus one more row
                        // height reaches the control's bottom, the rows shift up by one row
                        // height.
                        if (bDrawTip)
                            bDrawTip = false;
                        SelectedIndex += 1;
                        if (SelectedIndex >= FullVisibleTreeNodes.Count)
                            SelectedIndex = 0;
                        TreeNodeEx tempNode = FullVisibleTreeNodes[SelectedIndex] as TreeNodeEx;
                        if (SelectedIndex == 0)
                        {
                            iTreeViewStartY = iTextHeight;
                            vscroll.ValueChanged -= new EventHandler(vscroll_ValueChanged);
                            vscroll.Value = 0;
                            vscroll.ValueChanged += new EventHandler(vscroll_ValueChanged);
                        }
                        else
                            if (tempNode.Bounds.Y + tempNode.Bounds.Height * 2 >= ClientRectangle.Height)
                                iTreeViewStartY -= tempNode.Bounds.Height;

                        // The bar follows the selection without triggering vscroll_ValueChanged.
                        // Example: row at Y 92, 20-pixel filter box, 18-pixel rows give (92 - 20)
                        // / 18 + 1 = 5; Math.Abs makes a row above the top count by its distance
                        // from zero.
                        vscroll.ValueChanged -= new EventHandler(vscroll_ValueChanged);
                        vscroll.Value = (Math.Abs(tempNode.Bounds.Y) - iTextHeight) / ItemHeight + 1;
                        vscroll.ValueChanged += new EventHandler(vscroll_ValueChanged);

                        Invalidate(ClientRectangle);

                        // SelectedIndexChange gets the newly selected node as sender and null
                        // args.
                        if (eSelectedIndexChange != null)
                            eSelectedIndexChange(FullVisibleTreeNodes[SelectedIndex], null);
                        break;

                    case Keys.Up:
                        if (bDrawTip)
                            bDrawTip = false;
                        // Up from the first row either hands focus away when bKeyControl is set,
                        // or wraps to the last row and scrolls so the tree's bottom meets the
                        // control's bottom.
                        SelectedIndex -= 1;
                        if (SelectedIndex < 0)
                        {
                            SelectedIndex = 0;
                            if (bKeyControl)
                            {
                                // Focus goes to a child of the top-level control whose full
                                // runtime type name equals this string, and every top-level child
                                // is repainted; the selection stays at index 0.
                                foreach (Control ctrl in TopLevelControl.Controls)
                                {
                                    if (ctrl.GetType().ToString() == "Zenmevio.Client.Mobile.Controls.ListBoxEx.CheckListBox")
                                        ctrl.Focus();
                                    ctrl.Invalidate();
                                }
                                return;
                            }
                            SelectedIndex = FullVisibleTreeNodes.Count - 1;
                        }
                        TreeNodeEx tempNode2 = FullVisibleTreeNodes[SelectedIndex] as TreeNodeEx;
                        // Moving up onto a row whose top minus one row height would slip under the
                        // filter box shifts the rows down by one row height.
                        if (SelectedIndex == FullVisibleTreeNodes.Count - 1)
                            iTreeViewStartY = ClientRectangle.Height - iTextHeight - iTreeViewHeight;
                        else
                            if (tempNode2.Bounds.Y - tempNode2.Bounds.Height < iTextHeight)
                                iTreeViewStartY += tempNode2.Bounds.Height;
                        vscroll.ValueChanged -= new EventHandler(vscroll_ValueChanged);
                        vscroll.Value = (Math.Abs(tempNode2.Bounds.Y) - iTextHeight) / ItemHeight + 1;
                        vscroll.ValueChanged += new EventHandler(vscroll_ValueChanged);

                        Invalidate(ClientRectangle);

                        if (eSelectedIndexChange != null)
                            eSelectedIndexChange(FullVisibleTreeNodes[SelectedIndex], null);
                        break;

                    // Enter toggles expansion for a top-level node with children or for any node
                    // whose contact is of group type. It raises AfterSelect for group contacts and
                    // for every non-top-level node, so plain top-level headers only expand or
                    // collapse.
                    case Keys.Enter:
                        if (FullVisibleTreeNodes.Count > 0)
                        {
                            if (bDrawTip)		// 还原
                            {
                                bDrawTip = false;
                                Invalidate(ClientRectangle);
                            }
                            TreeNodeEx tempNode3 = FullVisibleTreeNodes[SelectedIndex] as TreeNodeEx;
                            // iAllNodesStartY moves up by two rows when the selected row sits near
                            // the bottom.
                            if (tempNode3.Bounds.Y + tempNode3.Bounds.Height * 2 > ClientRectangle.Height - iTextHeight)
                                iAllNodesStartY -= tempNode3.Bounds.Height * 2;
                            if (tempNode3.TreeLevel == 0 && tempNode3.TreeNodes.Count > 0 ||
                                tempNode3.Contact != null && tempNode3.Contact._friendsType == FriendsType.group)
                            {
                                tempNode3.IsExpand = !tempNode3.IsExpand;
                                bVisibleChange = true;
                                Invalidate(ClientRectangle);
                            }

                            if (eAfterSelect != null && (tempNode3.Contact != null && tempNode3.Contact._friendsType == FriendsType.group || tempNode3.TreeLevel > 0))
                                eAfterSelect(tempNode3, null);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// 通过双击TreeView树上显示的好友或点击头像的方式返回当前选择项
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // A touch while the filter box has focus raises FilterKeyDown with null sender and
            // args.
            if (tbFilter.Focused && eFilterKeyDown != null)
                eFilterKeyDown(null, null);

            // 没好友或好友列表中无好友
            if (TreeNodes.Count <= 0 || FullVisibleTreeNodes.Count <= 0)
                return;


            // When PInvokeLib.RecognizeGesture reports a gesture at the touch point, the visible
            // row under it is selected and JustSelected is raised; customcm, if set, opens at that
            // point even when no row was hit.
            if (PInvokeLib.RecognizeGesture(hWnd, e.X, e.Y))
            {
                foreach (TreeNodeEx nodeex in FullVisibleTreeNodes)
                {
                    if (nodeex.Bounds.Contains(e.X, e.Y) && nodeex.Visible)
                    {
                        SelectedIndex = FullVisibleTreeNodes.IndexOf(nodeex);
                        this.Refresh();
                        // 触发相应的处理事件
                        if (eJustSelected != null)
                            eJustSelected(null, EventArgs.Empty);
                        break;
                    }
                }
                if (customcm != null)
                    customcm.Show(this, new System.Drawing.Point(e.X, e.Y));
            }
            else
                if (bDrawTip)
                {
                    // A plain tap while a tip is shown only hides the tip and leaves the selection
                    // as it was.
                    bDrawTip = false;
                    Refresh();
                }
                else
                {
                    // Otherwise the first matching row decides. A tap outside the portrait, or
                    // anywhere on a top-level row, selects it and acts like Enter through
                    // SetSelectTreeNodeEx2. A tap on a non-top-level row's portrait toggles the
                    // tip for that row.
                    foreach (TreeNodeEx nodex in FullVisibleTreeNodes)
                    {
                        if (nodex.Bounds.Contains(e.X, e.Y))
                            if (!nodex.PortraitBounds.Contains(e.X, e.Y) || nodex.TreeLevel == 0)	// 没有点击头像
                            {
                                bDrawTip = false;
                                SetSelectTreeNodeEx2(nodex, true);
                                Invalidate();
                                break;
                            }
                        if (nodex.PortraitBounds.Contains(e.X, e.Y) && nodex.TreeLevel != 0)	// 点击头像
                        {
                            bDrawTip = !bDrawTip;
                            SelectedIndex = FullVisibleTreeNodes.IndexOf(nodex);
                            Refresh();
                            break;
                        }
                    }
                }
        }
        #endregion

        #region 维护FullVisibleTreeNodes集合
        /// <summary>
        /// 向全部可见集合中插入子节点
        /// </summary>
        private void InsertVisibleTreeNodes(TreeNodeEx treeNodeEx, int iSelectedNodeIndex)
        {
            // Children are inserted last to first at the same slot, so they end up in their
            // original order right after the parent, each followed by its own expanded
            // descendants. Example: parent at 4 with children A and B, B expanded with B1: B goes
            // to 5 and B1 to 6, then A goes to 5, giving A, B, B1.
            if (treeNodeEx.TreeNodes.Count > 0)
            {
                for (int i = treeNodeEx.TreeNodes.Count - 1; i >= 0; i--)
                {
                    // 在当前选择节点下面插入可见子节点 
                    FullVisibleTreeNodes.Insert(iSelectedNodeIndex + 1, treeNodeEx.TreeNodes[i] as TreeNodeEx);
                    // 递归，如果可见子节点也被展开了
                    if (treeNodeEx.TreeNodes[i].IsExpand)
                        InsertVisibleTreeNodes(treeNodeEx.TreeNodes[i], iSelectedNodeIndex + 1);
                }
                // 修改一些相关标志，准备重绘树
                bVisibleChange = true;
                bExpandChange = true;
            }
        }

        /// <summary>
        /// 从全部可见集合中移除子节点
        /// </summary>
        private void RemoveVisibleTreeNodes(TreeNodeEx treeNodeEx)
        {
            // Removes every child, and the children of expanded children, by reference;
            // ArrayList.Remove does nothing for a node that is not in the list.
            if (treeNodeEx.TreeNodes.Count > 0)
            {
                for (int i = treeNodeEx.TreeNodes.Count - 1; i >= 0; i--)
                {
                    // 移除当前选择节点下面的可见子节点 
                    FullVisibleTreeNodes.Remove(treeNodeEx.TreeNodes[i] as TreeNodeEx);
                    // 递归，如果可见子节点也被展开了
                    if (treeNodeEx.TreeNodes[i].IsExpand)
                        RemoveVisibleTreeNodes(treeNodeEx.TreeNodes[i]);
                }
                // 修改一些相关标志，准备重绘树
                bVisibleChange = true;
                bExpandChange = true;
            }
        }
        #endregion

        #region 设置当前选择节点SetSelectTreeNodeEx/SetSelectTreeNodeEx2
        /// <summary>
        /// 设置被选中的树节点
        /// </summary>
        public void SetSelectTreeNodeEx(TreeNodeEx treenodeex)
        {
            // Selects without raising SelectedIndexChange; a node missing from
            // FullVisibleTreeNodes gives index -1, for which SelectedNode returns null. A row
            // below the visible area is brought to the bottom edge, a row at or above Y 0 is
            // brought to the top, and the bar is synced without firing its handler.
            SelectedIndex = FullVisibleTreeNodes.IndexOf(treenodeex);
            if (treenodeex.Bounds.Y + treenodeex.Bounds.Height > ClientRectangle.Height - iTextHeight)
            {
                iAllNodesStartY = ClientRectangle.Height - treenodeex.Bounds.Height - treenodeex.Bounds.Y;
                iSelTreeNodeExStartY = ClientRectangle.Height - treenodeex.Bounds.Height;
            }
            else
                if (treenodeex.Bounds.Y <= 0)
                {
                    iSelTreeNodeExStartY = 0;
                    iAllNodesStartY += -treenodeex.Bounds.Y;
                }
                else
                    iSelTreeNodeExStartY = treenodeex.Bounds.Y;
            vscroll.ValueChanged -= new EventHandler(vscroll_ValueChanged);
            vscroll.Value = (Math.Abs(treenodeex.Bounds.Y) - iTextHeight) / ItemHeight + 1;
            vscroll.ValueChanged += new EventHandler(vscroll_ValueChanged);
            Invalidate(ClientRectangle);
        }

        /// <summary>
        /// 设置被选中的树节点
        /// </summary>
        public void SetSelectTreeNodeEx2(TreeNodeEx treenodeex, bool FireEvent)
        {
            // SelectedIndexChange is raised first. Then, when FireEvent is true or the node is
            // top-level, the Enter handling runs, which may toggle expansion and raise
            // AfterSelect.
            SelectedIndex = FullVisibleTreeNodes.IndexOf(treenodeex);
            if (eSelectedIndexChange != null)
                eSelectedIndexChange(FullVisibleTreeNodes[SelectedIndex], null);
            if (FireEvent || treenodeex.TreeLevel == 0)
            {
                TreeViewKeyDown(new KeyEventArgs(Keys.Enter));
            }
            Invalidate();
        }

        // 获得当前被选中的节点
        public TreeNodeEx SelectedNode
        {
            get
            {
                // Returns null for any index outside the list built by the last paint.
                if (SelectedIndex >= 0 && SelectedIndex < FullVisibleTreeNodes.Count)
                    return FullVisibleTreeNodes[SelectedIndex] as TreeNodeEx;
                else
                    return null;
            }
            set
            {
                // Assignments are ignored unless the node is visible and is either top-level or
                // second-level under an expanded parent. When the row lies outside the window
                // measured from iAllNodesStartY, that offset is moved by the difference before the
                // bar is synced.
                if (value != null && value.Visible)
                    if ((value.TreeLevel == 1 && value.Parent.IsExpand) || value.TreeLevel == 0)
                    {
                        SelectedIndex = FullVisibleTreeNodes.IndexOf(value);					// 获得该节点在全部可见节点上的索引
                        if (Math.Abs(value.Bounds.Y) - Math.Abs(iAllNodesStartY) >= ClientRectangle.Height
                            || Math.Abs(value.Bounds.Y) - Math.Abs(iAllNodesStartY) <= 0)
                        {
                            iSelTreeNodeExStartY = 0;
                            iAllNodesStartY += Math.Abs(iAllNodesStartY) - Math.Abs(value.Bounds.Y);
                        }
                        vscroll.ValueChanged -= new EventHandler(vscroll_ValueChanged);
                        vscroll.Value = (Math.Abs(value.Bounds.Y) - iTextHeight) / ItemHeight + 1;
                        vscroll.ValueChanged += new EventHandler(vscroll_ValueChanged);
                        Invalidate(ClientRectangle);
                    }
            }
        }
        #endregion

        #region 公共方法
        public void RemoveTreeNode(TreeNodeEx nodex)
        {
            // A top-level node is removed from TreeNodes and any other node from its parent's
            // collection.
            if (nodex.TreeLevel == 0)
                TreeNodes.Remove(nodex);
            else
                nodex.Parent.TreeNodes.Remove(nodex);
            // The selection moves up one row, clamped at 0, and SelectedIndexChange reports that
            // index in FullVisibleTreeNodes, which still holds the last paint's list until the
            // repaint requested below.
            SelectedIndex -= 1;
            if (SelectedIndex < 0)
                SelectedIndex = 0;
            if (SelectedIndex == 0)
                iSelTreeNodeExStartY = 0;
            if (eSelectedIndexChange != null)
                eSelectedIndexChange(FullVisibleTreeNodes[SelectedIndex], null);
            bVisibleChange = true;
            Invalidate(ClientRectangle);
        }

        /// <summary>
        /// 对包含树节点的TreeViewEx进行排序，按照在线状态，从高到低
        /// </summary>
        public void SortByStatus()
        {
            // Top-level nodes are reordered only when GroupSortType is BuddyGroup, while each
            // node's children are sorted by status in every case; OnPaintOffScreen calls this on
            // each paint unless bSort is false.
            if (this.GroupSortType == GroupSortType.BuddyGroup)
                TreeNodes.Sort();
            foreach (TreeNodeEx nodex in TreeNodes)
                nodex.TreeNodes.SortByStatus();
        }

        private string GetStatusString(Contact contact)
        {
            // Waiting for acceptance gives the wait text unless the contact is blacklisted, Reject
            // gives the rejected text, and any other status gives an empty string.
            if ((contact._relation_status == RelationStatus.WaitAccept) &&
                (contact._friendsType != FriendsType.blacklist))
                return StringTable.Contact.WaitValidate;
            else if (contact._relation_status == RelationStatus.Reject)
                return StringTable.Contact.Rejected;
            else
                return string.Empty;
        }

        private string getDisplay2(Contact contact, int Width, Font font, Graphics g)
        {
            // For waiting or rejected contacts, the suffix width plus a 2-pixel margin is taken
            // off Width, the nickname is passed to FormatSusoensionString with what is left, and
            // the suffix is appended. Without a suffix the nickname gets the full Width.
            string nickname = ContactsManagerEx.GetNickName(contact);
            int nickNameWidth = (int)g.MeasureString(nickname, font).Width;
            int sideString = 0;
            int margin = 2;
            bool a = false;
            if (contact._relation_status == RelationStatus.WaitAccept
                && contact._friendsType != FriendsType.blacklist)
            {
                sideString = (int)g.MeasureString(StringTable.Contact.WaitValidate, font).Width;
                nickname = ToolsUtility.FormatSusoensionString(g, nickname, Width - sideString - margin, font)
                    + StringTable.Contact.WaitValidate;
            }
            else if (contact._relation_status == RelationStatus.Reject)
            {
                sideString = (int)g.MeasureString(StringTable.Contact.Rejected, font).Width;
                nickname = ToolsUtility.FormatSusoensionString(g, nickname, Width - sideString - margin, font)
                    + StringTable.Contact.Rejected;
            }
            else
                nickname = ToolsUtility.FormatSusoensionString(g, nickname, Width, font);
            return nickname;
        }
        #endregion
    }
}
