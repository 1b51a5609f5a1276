/*
 * Holds one row of the check list: User and Sid drawn as "User<Sid>", a Checked flag that starts
 * true, the row Bounds and a Tag.
 */
using System.Drawing;

namespace Zenmevio.Client.Mobile.Controls.ListBoxEx
{
    public class CheckListItem
    {
        public Rectangle Bounds;

        public string User;
        public string Sid;

        public bool Checked;
        public object Tag;
        public int SelectedOptionIndex;

        public CheckListItem(string sText)
        {
            User = sText;
            Sid = "";
            Checked = true;
            SelectedOptionIndex = 0;
        }


    }
}
