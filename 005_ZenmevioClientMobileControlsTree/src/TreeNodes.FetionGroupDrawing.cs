using System;
using System.Diagnostics;
using fg;
using Zenmevio.Client.Mobile.Utility;

namespace Zenmevio.Client.Mobile.Controls.TreeViewEx
{
    public partial class FetionGroupTreeNodeEx
    {
        /// <summary>
        /// Double-line mode shows portrait, counts and introduction; a row under 30 pixels gets
        /// one line: the portrait shrunk to the row height, then the name.
        /// </summary>
        public override void OnDraw(MyGraphics mg, bool bSelected)
        {
            Debug.Assert(Contact is FetionGroupContact);

            DrawBackground(mg, bSelected);

            FetionGroupContact c = (FetionGroupContact)Contact;

            if (this.IsDoubleLineMode && Bounds.Height >= 30)
            {
                DrawDoubleLine(mg, c);
                return;
            }

            MyRect rc = new MyRect(Bounds);
            mg.DrawImageStretch(c.GetUserFace, rc.LeftRect(Bounds.Height), true);
            mg.DrawStringSusoension(c.GetNickName, rc.ShrinkLeft(Bounds.Height + helper.Scale(5)).ShrinkTop(helper.Scale(3)));
        }
    }
}
