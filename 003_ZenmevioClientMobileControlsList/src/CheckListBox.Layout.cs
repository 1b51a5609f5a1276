using System.Drawing;

namespace Zenmevio.Client.Mobile.Controls.ListBoxEx
{
    public partial class CheckListBox
    {
        /// <summary>
        /// One row of iItemHeight per item, from the scroll offset iListBoxStartY down; rows leave
        /// room for the scrollbar when the list is taller than the control.
        /// </summary>
        private void DrawLayout()
        {
            iListBoxHeight = CheckListItems.Count * iItemHeight;
            iListBoxWidth = ClientRectangle.Width - 1;
            if (iListBoxHeight > ClientRectangle.Height)
                iListBoxWidth -= vscroll.Width;

            int iIndex = 0;
            foreach (CheckListItem item in CheckListItems)
            {
                item.Bounds = new Rectangle(iListBoxStartX, iListBoxStartY + iIndex * iItemHeight, iListBoxWidth, iItemHeight);
                iIndex++;
            }
        }
    }
}
