/*
 * Holds one invitee row for VoiceInviter: User and Sid text, the row Bounds, three hit rectangles
 * Rect1 to Rect3, cancel and timeout flags, a Tag, and the chosen option index starting at 0.
 */
using System.Drawing;

namespace Zenmevio.Client.Mobile.Controls.ListBoxEx
{
    public class ListItem
    {
        public Rectangle Bounds;
        public Rectangle Rect1;
        public Rectangle Rect2;
        public Rectangle Rect3;

        public string User;
        public string Sid;

        public object Tag;
        public bool Canceled;
        public bool IsTimeout;

        private int m_SelectedOptionIndex;

        /// <summary>
        /// Stores any value without checks; VoiceInviter itself only assigns 0 through 3.
        /// </summary>
        public int SelectedOptionIndex
        {
            get { return m_SelectedOptionIndex; }
            set {
                m_SelectedOptionIndex = value;
            }
        }

        public ListItem(string sText)
        {
            User = sText;
            Sid = "";

            SelectedOptionIndex = 0;
            
            Canceled = false;
        }



    }
}
