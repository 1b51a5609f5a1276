/*
 * Lays out the tree's visible nodes in a depth-first walk, in display order, giving each node its
 * row rectangles and appending it to FullVisibleTreeNodes. Fields shared with the rest of the
 * control carry the layout state: iTreeViewHeight grows by each row plus its separator, and
 * iHCurrentNodeLevel tracks the current depth during recursion. Nothing here clears the list or
 * resets the counters, so a fresh layout needs them reset before the top-level call.
 */
namespace Zenmevio.Client.Mobile.Controls.TreeViewEx
{
    using System.Drawing;

    public partial class TreeViewEx
    {
        #region 布局 DrawLayOut
        /// <summary>
        /// 计算节点布局：把可见节点依次加入FullVisibleTreeNodes，从iTreeViewStartY起逐行排下，
        /// 设置节点的Bounds/TextBounds/PortraitBounds/TreeLevel，并累计iTreeViewHeight；
        /// 展开的节点递归排出其子节点。
        /// </summary>
        private void DrawLayOut(TreeNodeCollectionEx treeNodeColl)
        {
            foreach (TreeNodeEx nodex in treeNodeColl)
            {
                // A hidden node is skipped together with its whole subtree and takes no height.
                if (!nodex.Visible)
                    continue;

                // 搜索结果是一层平铺的好友，NotInGroup的节点按好友(第1层)处理，但不缩进
                nodex.TreeLevel = nodex.NotInGroup && iHCurrentNodeLevel == 0 ? 1 : iHCurrentNodeLevel;
                // Indentation follows the recursion depth, not TreeLevel, so a top-level
                // NotInGroup node gets a friend row but stays at the left edge; with Indent 20 at
                // depth 2, x is the start plus 40.
                int x = iTreeViewStartX + iAllNodesStartX + iHCurrentNodeLevel * Indent;
                int height = ItemHeight;
                // Only non-group rows double in Double mode; level-0 group rows keep ItemHeight.
                if (nodex.TreeLevel > 0 && TreeNodeShowMode == TreeNodeShowMode.Double)
                    height = ItemHeight * 2;
                // 右侧留出滚动条的宽度
                nodex.Bounds = new Rectangle(x, iTreeViewStartY + iTreeViewHeight,
                    ClientRectangle.Width - vscroll.Width - x, height);
                if (nodex.TreeLevel > 0)
                {
                    // The portrait sits at the row's left edge, and the text takes the rest of the
                    // row width.
                    int portrait = TreeNodeShowMode == TreeNodeShowMode.Double ? iLargeWidth : iSmallWidth;
                    nodex.PortraitBounds = new Rectangle(x, nodex.Bounds.Y, portrait, height);
                    nodex.TextBounds = new Rectangle(x + portrait, nodex.Bounds.Y, nodex.Bounds.Width - portrait, height);
                }
                else
                {
                    // Group rows have no portrait, so their text spans the whole row.
                    nodex.PortraitBounds = Rectangle.Empty;
                    nodex.TextBounds = nodex.Bounds;
                }

                FullVisibleTreeNodes.Add(nodex);
                // iVCurrentNodeLevel counts the rows laid out; nothing in this method reads it.
                iVCurrentNodeLevel++;
                // Example: ItemHeight 30 in Double mode with a separator of 2 moves the next row
                // down 62 for a friend and 32 for a group.
                iTreeViewHeight += height + iTreeNodeSeparatorHeight;

                // Children of a collapsed node get no row and keep the bounds from their last
                // layout.
                if (nodex.IsExpand && nodex.TreeNodes.Count > 0)
                {
                    // The depth is raised only around the recursive call and restored after it, so
                    // later siblings are laid out at their own level.
                    iHCurrentNodeLevel++;
                    DrawLayOut(nodex.TreeNodes);
                    iHCurrentNodeLevel--;
                }
            }
        }
        #endregion
    }
}
