/*
 * Abstract base for the owner-drawn nodes of TreeViewEx. Each node holds its owner tree, its
 * parent, a child collection, layout rectangles, an expand flag and a Contact whose concrete type
 * the subclasses cast to when drawing. Changing IsExpand or calling UpdateContactInfo asks the
 * owner to repaint. Remove detaches the node from its parent and from the owner's flat visible
 * list, and keeps the owner's selected index pointing at the same row. Subclasses implement OnDraw
 * and call DrawBackground first, which sets the brush colour they then draw text with.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using fg;

namespace Zenmevio.Client.Mobile.Controls.TreeViewEx
{
    public abstract class TreeNodeEx
    {
        /// <summary>
        /// May be null. IsExpand, UpdateContactInfo and Remove check it before touching the tree.
        /// </summary>
        public TreeViewEx Owner;
        public TreeNodeEx Parent;
        public Rectangle Bounds, TextBounds, PortraitBounds;
        /// <summary>
        /// Created in the constructor with this node as the collection's owner, so it is non-null
        /// after construction unless reassigned.
        /// </summary>
        public TreeNodeCollectionEx TreeNodes;
        public TreeNodeState State;

        private bool m_IsExpand = false;
        public int TreeLevel;
        public string Sid;
        public object Tag;
        public string Text;
        public string GroupFriendCountText;
        public Utility.Contact Contact;
        public bool Visible;
        public bool NotInGroup;

        public bool IsExpand
        {
            get
            {
                return m_IsExpand;
            }
            set
            {

                // Repaints only on an actual change. Setting the same value twice does not
                // invalidate the owner.
                if (m_IsExpand != value)
                {
                    m_IsExpand = value;
                    if (Owner != null)
                    {
                        Owner.Invalidate();
                    }
                }
            }
        }

        public virtual bool CanShowTip
        {
            get { return true; }
        }

        /// <summary>
        /// Every subclass constructor shown runs this implicitly. It sets a default "Node" text and
        /// an empty Contact that subclasses replace with their own contact type.
        /// </summary>
        internal TreeNodeEx()
        {
            if (TreeNodes == null)
            {
                TreeNodes = new TreeNodeCollectionEx(this);
            }
            m_IsExpand = false;
            TreeLevel = 0;
            State = TreeNodeState.Normal;
            Tag = "";
            Text = "Node";
            Sid = "";
            Contact = new Utility.Contact();
            Visible = true;
            NotInGroup = false;
        }

        /// <summary>
        /// Copies the text into both the contact's location name and its presence as well as into
        /// Text.
        /// </summary>
        public TreeNodeEx(string sText)
            : this()
        {
            Text = sText;
            Contact._locationName = sText;
            Contact._presence = sText;
        }

        public void Remove()
        {
            // A node without a parent, such as a root, is left untouched, including in the owner's
            // visible list.
            if (Parent != null)
            {
                Parent.TreeNodes.Remove(this);
                if (Owner != null && Owner.FullVisibleTreeNodes.Contains(this))
                {
                    int removedIndex = Owner.FullVisibleTreeNodes.IndexOf(this);
                    Owner.FullVisibleTreeNodes.Remove(this);
                    // Moves the selection back one row when the removed row was at or before it.
                    // For example, selected 5 and removed 3 gives 4, and removing the selected row
                    // 5 also gives 4. A selection at 0 stays at 0.
                    if (removedIndex <= Owner.SelectedIndex && Owner.SelectedIndex > 0)
                        Owner.SelectedIndex--;
                }
            }
        }

        public void UpdateContactInfo()
        {
            if (Owner != null)
            {
                Owner.Invalidate();
            }
        }

        /// <summary>
        /// Counts only direct children whose Visible flag is set, not their descendants.
        /// </summary>
        public int CountVisibleNode()
        {
            int n = 0;

            foreach (TreeNodeEx tn in TreeNodes)
                if (tn.Visible) n++;

            return n;
        }

        public abstract void OnDraw(MyGraphics mg, bool bSelected);

        public int Count
        {
            get
            {
                // Returns 0 rather than throwing if the child collection was set to null.
                if (this.TreeNodes != null)
                {
                    return this.TreeNodes.Count;
                }
                return 0;
            }
        }

        protected void DrawBackground(MyGraphics mg, bool bSelected)
        {

            Color save = mg.SolidBrush.Color;


            // The selected highlight starts at x = 0 and runs Scale(12) past the right edge, so it
            // also covers the indentation to the left of the node.
            if (bSelected)
            {
                MyRect rcFill = MyRect.FromXYXY(
                    0, Bounds.Top, Bounds.Right + helper.Scale(12), Bounds.Bottom);
                mg.FillRect(rcFill, MyGraphicsDefault.Colors.SelectedBack);
                // Leaves the brush set to the fore colour for the subclass's text calls that
                // follow. It is not restored here.
                mg.SolidBrush.Color = MyGraphicsDefault.Colors.TreeviewSelectedFore;
            }
            else
                mg.SolidBrush.Color = MyGraphicsDefault.Colors.TreeviewFore;
        }

        protected bool IsDoubleLineMode
        {
            get { return Utility.ToolsUtility._Configure.IsDisplayDoubleMode; }
        }

        protected Image ExpandImage
        {
            get
            {
                // Chooses "Minus" for an expanded node and "Plus" for a collapsed one.
                if (IsExpand)
                    return Utility.ToolsUtility.GetResourceImage("Minus");
                else
                    return Utility.ToolsUtility.GetResourceImage("Plus");
            }
        }
    }
}
