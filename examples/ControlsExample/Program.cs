/*
 * Builds one window that shows several of the client's custom controls filled with sample contacts
 * and messages. The constructor creates each control, fills it and places it at a fixed rectangle
 * on a 640 by 420 client area. The tree and the output panel go into their own panels through
 * Host, while the rest are added to the form directly. The emoticon button opens a picker dialog
 * and appends the chosen emoticon to the same output panel. Main sets the default configuration
 * before the form is built.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Zenmevio.Client.Mobile.Controls.ListBoxEx;
using Zenmevio.Client.Mobile.Controls.OutputPanel;
using Zenmevio.Client.Mobile.Controls.TreeViewEx;
using Zenmevio.Client.Mobile.Utility;

namespace ControlsExample
{
    /// <summary>
    /// One form hosting the contact tree, the chat output, the check list, the voice inviter and
    /// a button that opens the emoticon picker.
    /// </summary>
    class ControlsForm : Form
    {
        /// <summary>
        /// A field rather than a local, because emoticons_Click appends to the same panel after the
        /// constructor returns.
        /// </summary>
        private readonly OutputPanel output = new OutputPanel();

        public ControlsForm()
        {
            Text = "Controls example";
            ClientSize = new Size(640, 420);

            // TreeViewEx and OutputPanel size themselves to their parent, so each gets a panel.
            TreeViewEx tree = new TreeViewEx();
            tree.TreeNodes.Add(Group(tree, "Friends", Buddy("Li Lei", StatusType.Online, "at work"), Buddy("Han Meimei", StatusType.Busy, "")));
            tree.TreeNodes.Add(Group(tree, "Family", Buddy("Mum", StatusType.Away, "cooking")));
            Host(tree, new Rectangle(0, 0, 220, 420));

            output.BackColor = Color.White;
            Host(output, new Rectangle(230, 0, 410, 200));
            output.AddMessage("Li Lei", "Hi :) call 13812345678 or see http://www.example.com/a", "10:30", MessageType.User);

            CheckListBox checkList = new CheckListBox();
            checkList.Bounds = new Rectangle(230, 210, 200, 40);
            checkList.CheckListItems.Add(new CheckListItem("Li Lei") { Sid = "10001" });
            // Only the second item sets Checked explicitly, so the two rows can differ from each
            // other.
            checkList.CheckListItems.Add(new CheckListItem("Mum") { Sid = "10003", Checked = false });
            Controls.Add(checkList);

            VoiceInviter inviter = new VoiceInviter();
            inviter.Bounds = new Rectangle(440, 210, 200, 175);
            inviter.ListItems.Add(new ListItem("Li Lei") { Sid = "10001", SelectedOptionIndex = 1 });
            inviter.ListItems.Add(new ListItem("Mum") { Sid = "10003", SelectedOptionIndex = 2 });
            Controls.Add(inviter);

            Button emoticons = new Button();
            emoticons.Text = "Emoticons...";
            emoticons.Bounds = new Rectangle(230, 260, 120, 28);
            emoticons.Click += new EventHandler(emoticons_Click);
            Controls.Add(emoticons);
        }

        /// <summary>
        /// The panel is added to the form before the control is parented to it. The control's size
        /// is set to the panel's size, so its own origin sits at the panel's top-left corner.
        /// </summary>
        private void Host(Control control, Rectangle bounds)
        {
            Panel panel = new Panel();
            panel.Bounds = bounds;
            Controls.Add(panel);
            control.Size = bounds.Size;
            control.Parent = panel;
        }

        /// <summary>
        /// Each buddy is built without a tree, so its Owner is set here before it joins the group.
        /// The group itself gets the tree through its constructor.
        /// </summary>
        private static TreeNodeEx Group(TreeViewEx tree, string name, params TreeNodeEx[] buddies)
        {
            BuddyGroupTreeNodeEx group = new BuddyGroupTreeNodeEx(tree);
            group.Contact = new BuddyGroupContact { _nickName = name };
            foreach (TreeNodeEx buddy in buddies)
            {
                buddy.Owner = tree;
                group.TreeNodes.Add(buddy);
            }
            group.IsExpand = true;
            return group;
        }

        private static TreeNodeEx Buddy(string name, StatusType status, string mood)
        {
            BuddyContactTreeNodeEx node = new BuddyContactTreeNodeEx();
            // Relation status is set to Accept on every sample buddy.
            node.Contact = new BuddyContact { _nickName = name, _statuType = status, _presence = mood, _relation_status = RelationStatus.Accept };
            return node;
        }

        private void emoticons_Click(object sender, EventArgs e)
        {
            // The using block disposes the dialog once ShowDialog returns, whatever the result.
            using (SelectExpressionFrm frm = new SelectExpressionFrm())
            {
                // A message is appended only on OK. The time is the current hour and minute, for
                // example "09:05".
                if (frm.ShowDialog() == DialogResult.OK)
                    output.AddMessage("Me", frm.SelectedEmotion, DateTime.Now.ToString("HH:mm"), MessageType.User);
            }
        }
    }

    static class Program
    {
        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // The client loads the user's settings at start; a new user gets the defaults.
            ToolsUtility._Configure = ToolsUtility.ioManager.DefaultConfigure();
            // The configuration is assigned before the form is constructed, so it is in place when
            // any control is built.
            Application.Run(new ControlsForm());
        }
    }
}
