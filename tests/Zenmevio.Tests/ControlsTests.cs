/*
 * Exercises the client's custom WinForms controls on real, shown forms by calling the same
 * handlers the client calls. Each test places one control on its own form with Show, drives it
 * through key handlers, properties or mouse handlers, then checks selection, layout rectangles or
 * drawn pixels. Keys reach protected OnKeyDown either through a small subclass that exposes it or
 * by reflection. The tree tests build their groups with Group before showing the tree. The last
 * tests check the layout rules that key handling depends on: the selected row must stay in view,
 * and older chat messages are shown as one row each.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using Zenmevio.Client.Mobile.Controls.ListBoxEx;
using Zenmevio.Client.Mobile.Controls.OutputPanel;
using Zenmevio.Client.Mobile.Controls.TreeViewEx;
using Zenmevio.Client.Mobile.Utility;
using FolderBrowserForm = Zenmevio.Client.Mobile.Utility.FolderBrowser.FolderBrowser;

namespace Zenmevio.Tests
{
    /// <summary>The controls on a shown form under Xvfb, driven through the calls the client makes.</summary>
    public class ControlsTests
    {
        public ControlsTests()
        {
            // The client loads the user's settings at start; the tree's rows read them.
            if (ToolsUtility._Configure == null)
                ToolsUtility._Configure = ToolsUtility.ioManager.DefaultConfigure();
        }

        /// <summary>
        /// Subclass whose only job is to make the protected OnKeyDown callable, so a test can press
        /// keys without a real keyboard.
        /// </summary>
        class KeyCheckListBox : CheckListBox
        {
            public void Key(Keys key) { OnKeyDown(new KeyEventArgs(key)); }
        }

        class KeyVoiceInviter : VoiceInviter
        {
            public void Key(Keys key) { OnKeyDown(new KeyEventArgs(key)); }
        }

        /// <summary>
        /// Sizes the control to fill the form's client area, then shows the form and refreshes the
        /// control so layout and painting have run before any assertion. The caller disposes the
        /// returned form, which also disposes the control added to it.
        /// </summary>
        static Form Show(Control control, int width, int height)
        {
            var form = new Form { ClientSize = new Size(width, height) };
            control.Size = form.ClientSize;
            form.Controls.Add(control);
            form.Show();
            control.Refresh();
            return form;
        }

        /// <summary>
        /// Builds one expanded group node holding the given buddies, each marked as accepted and
        /// owned by the tree, and appends it to the tree's top level.
        /// </summary>
        static TreeNodeEx Group(TreeViewEx tree, string name, params string[] buddies)
        {
            var group = new BuddyGroupTreeNodeEx(tree) { Contact = new BuddyGroupContact { _nickName = name } };
            foreach (string buddy in buddies)
                group.TreeNodes.Add(new BuddyContactTreeNodeEx { Owner = tree, Contact = new BuddyContact { _nickName = buddy, _relation_status = RelationStatus.Accept } });
            group.IsExpand = true;
            tree.TreeNodes.Add(group);
            return group;
        }

        [Fact]
        public void TreeViewEx_EnterCollapsesGroupAndSelectsBuddy()
        {
            var tree = new TreeViewEx();
            TreeNodeEx friends = Group(tree, "Friends", "Li Lei", "Han Meimei");
            TreeNodeEx family = Group(tree, "Family", "Mum");
            using (Show(tree, 200, 300))
            {
                // Two groups plus three buddies, all expanded, give 5 visible rows.
                Assert.Equal(5, tree.FullVisibleTreeNodes.Count);

                tree.SelectedIndex = tree.FullVisibleTreeNodes.IndexOf(friends);
                // Enter on a group row toggles it, so the expanded Friends group collapses. That
                // leaves 3 rows: Friends, Family and Mum.
                tree.TreeViewKeyDown(new KeyEventArgs(Keys.Enter));
                tree.Refresh();
                Assert.False(friends.IsExpand);
                Assert.Equal(3, tree.FullVisibleTreeNodes.Count);
                Assert.DoesNotContain(friends.TreeNodes[0], tree.FullVisibleTreeNodes.Cast<TreeNodeEx>());

                object selected = null;
                // The handler keeps the sender, so the assertion can check which node the event
                // reported.
                tree.AfterSelect += (s, e) => selected = s;
                TreeNodeEx mum = tree.FullVisibleTreeNodes.Cast<TreeNodeEx>().Single(n => n.Contact._nickName == "Mum");
                tree.SelectedIndex = tree.FullVisibleTreeNodes.IndexOf(mum);
                tree.TreeViewKeyDown(new KeyEventArgs(Keys.Enter));
                Assert.Same(mum, selected);
                // Buddies sit one level below their group, so Mum's level is 1.
                Assert.Equal(1, mum.TreeLevel);

                // Removing a node below the selected one keeps the selection on its node.
                tree.SelectedIndex = tree.FullVisibleTreeNodes.IndexOf(family);
                // Mum's row lies below Family's row, so removing it must not move SelectedIndex
                // away from Family.
                mum.Remove();
                Assert.Same(family, tree.FullVisibleTreeNodes[tree.SelectedIndex]);
            }
        }

        [Fact]
        public void TreeViewEx_FilterLeavesMatchingBuddies()
        {
            var tree = new TreeViewEx();
            Group(tree, "Friends", "Li Lei", "Han Meimei");
            Group(tree, "Family", "Mum");
            using (Show(tree, 200, 300))
            {
                // Typing into the tree's only TextBox filters it. The lower-case "li" still
                // matches "Li Lei", while "Han Meimei" and "Mum" drop out.
                tree.Controls.OfType<TextBox>().Single().Text = "li";

                TreeNodeEx match = Assert.Single(tree.FullVisibleTreeNodes.Cast<TreeNodeEx>());
                Assert.Equal("Li Lei", match.Contact._nickName);
                Assert.True(tree.IsSearching);
            }
        }

        [Fact]
        public void OutputPanel_AddMessageSplitsPiecesAndEnterClicksItem()
        {
            var output = new OutputPanel();
            using (Show(output, 300, 200))
            {
                // The text splits into six pieces: "Hi ", the ":)" emoticon, " call ", the phone
                // number, " or see " and the link.
                output.AddMessage("Li", "Hi :) call 13812345678 or see http://www.example.com/a", "10:30", MessageType.User);

                MessageItems message = output.SelectItems;
                MessageItem[] pieces = message.msgitems.Cast<MessageItem>().ToArray();
                Assert.Equal(new[] { MessageItemType.Text, MessageItemType.Emotion, MessageItemType.Text, MessageItemType.CellPhone, MessageItemType.Text, MessageItemType.Url },
                    pieces.Select(p => p.Type).ToArray());
                // An emoticon piece holds a code ("01") instead of the characters typed.
                Assert.Equal("01", pieces[1].Text);
                Assert.Equal("13812345678", pieces[3].Text);
                Assert.Equal("http://www.example.com/a", pieces[5].Text);
                // The text starts on the user tip's row and goes on from left to right.
                Assert.Equal(0, pieces[0].Bounds[0].Y);
                Assert.True(pieces[1].Location.X > pieces[0].Bounds[0].X);

                object clicked = null;
                output.ItemClick += (s, e) => clicked = s;
                // The sender is null, as when the panel's own input box raises the key. Enter must
                // raise ItemClick with the selected message as sender.
                output.tbInput_KeyDown(null, new KeyEventArgs(Keys.Enter));
                Assert.Same(message, clicked);

                // A number inside a link is shown once, as part of the link.
                output.AddMessage("Li", "see http://www.example.com/13812345678", "10:31", MessageType.User);
                // Only two pieces come out, so the digits at the end of the link are not split
                // into a phone piece of their own.
                Assert.Equal(new[] { "see ", "http://www.example.com/13812345678" }, output.SelectItems.msgitems.Cast<MessageItem>().Select(p => p.Text).ToArray());
            }
        }

        static Bitmap Draw(Control control)
        {
            var bmp = new Bitmap(control.Width, control.Height);
            control.DrawToBitmap(bmp, new Rectangle(0, 0, bmp.Width, bmp.Height));
            return bmp;
        }

        [Fact]
        public void OutputPanel_StatusTipDrawnInBottomRow_AlsoWithAFileMessageSelected()
        {
            // MaintainStatusTip makes the panel keep a status tip row, which ShowStatusText fills
            // below.
            var output = new OutputPanel { MaintainStatusTip = true };
            using (Show(output, 300, 200))
            {
                output.AddMessage("Li", "Hi", "10:30", MessageType.User);
                using (Bitmap before = Draw(output))
                {
                    output.ShowStatusText("Li is typing...");
                    using (Bitmap after = Draw(output))
                    {
                        // Walks every pixel of the 300×200 bitmaps by one index i, with x = i %
                        // 300 and y = i / 300. For example, i = 600 is (0, 2). The result keeps
                        // the row of each changed pixel.
                        var changed = Enumerable.Range(0, 300 * 200).Where(i => before.GetPixel(i % 300, i / 300) != after.GetPixel(i % 300, i / 300)).Select(i => i / 300).ToArray();
                        Assert.NotEmpty(changed);
                        // the bottom row of the message area, above the button bar
                        int barTop = output.Height - output.ButtonHeight;
                        // Every changed row must lie in the 24 px band just above the button bar.
                        Assert.True(changed.Min() >= barTop - 24 && changed.Max() < barTop, "changed rows " + changed.Min() + "-" + changed.Max());
                    }
                }

                // Adds a pending file message, which becomes the selected item. Showing the status
                // text twice afterwards must leave the panel's single progress bar hidden.
                output.TransferFiles("Me", "/tmp/a.txt", 7, TransmissionStatus.Pending, false, "10:31");
                output.ShowStatusText("Li is typing...");
                output.ShowStatusText("Li is typing...");
                Assert.False(output.Controls.OfType<ProgressBarEx>().Single().Visible);
            }
        }

        [Fact]
        public void OutputPanel_DownloadBarBelowItsText()
        {
            var output = new OutputPanel();
            using (Show(output, 300, 200))
            {
                // Adds a received file message with status None; DownloadFileProcess then starts
                // its download and places the bar.
                output.ReceiveFiles("http://127.0.0.1/f", 9, "/tmp/f.txt", "f.txt", "Li", TransmissionStatus.None, MessageType.ReceiveFile);
                MessageItems file = output.SelectItems;
                output.DownloadFileProcess(file);

                // Location is where the panel puts the bar of the selected message.
                int textBottom = file.Bounds.Y + file.msgitems.Cast<MessageItem>().Max(p => p.Bounds.Max(b => b.Bottom));
                Assert.True(file.Location.Y >= textBottom, "bar at " + file.Location.Y + ", text to " + textBottom);
                // The whole bar must fit inside the message's bounds.
                Assert.True(file.Bounds.Bottom >= file.Location.Y + output.Controls.OfType<ProgressBarEx>().Single().Height);
            }
        }

        [Fact]
        public void CheckListBox_EnterTogglesSelectedItem()
        {
            // Two unchecked items; Down then Enter act on the list through the exposing subclass.
            var list = new KeyCheckListBox();
            list.CheckListItems.Add(new CheckListItem("Li Lei"));
            list.CheckListItems.Add(new CheckListItem("Mum"));
            using (Show(list, 150, 60))
            {
                object changed = null;
                // The handler records the sender, which the last assertion compares with false.
                list.CheckedChanged += (s, e) => changed = s;
                list.Key(Keys.Down);
                list.Key(Keys.Enter);

                Assert.Equal(1, list.SelectedIndex);
                Assert.False(list.CheckListItems[1].Checked);
                Assert.True(list.CheckListItems[0].Checked);
                Assert.Equal(false, changed);
            }
        }

        [Fact]
        public void VoiceInviter_DigitsPickOptionsWithOptionOneHeldOnce()
        {
            // Digit keys pick an option for the selected row.
            var inviter = new KeyVoiceInviter();
            inviter.ListItems.Add(new ListItem("Li Lei"));
            inviter.ListItems.Add(new ListItem("Mum"));
            using (Show(inviter, 150, 200))
            {
                // With row 0 selected, D1 gives option index 0. After the selection moves to row
                // 1, D1 there gives index 1, so the same digit gives a different index on the
                // second row.
                inviter.Key(Keys.D1);
                inviter.SelectedIndex = 1;
                inviter.Key(Keys.D1);
                Assert.Equal(0, inviter.ListItems[0].SelectedOptionIndex);
                Assert.Equal(1, inviter.ListItems[1].SelectedOptionIndex);

                // D3 on row 1 gives index 3; D2 back on row 0 gives index 2.
                inviter.Key(Keys.D3);
                inviter.SelectedIndex = 0;
                inviter.Key(Keys.D2);
                Assert.Equal(2, inviter.ListItems[0].SelectedOptionIndex);
                Assert.Equal(3, inviter.ListItems[1].SelectedOptionIndex);
            }
        }

        [Fact]
        public void SelectExpressionFrm_ReturnsPickedEmoticon()
        {
            new OutputPanel().Dispose();   // fills ToolsUtility.alEmotion, as the chat window does
            using (var frm = new SelectExpressionFrm())
            {
                frm.Show();
                EmotionContainer grid = frm.Controls.OfType<EmotionContainer>().Single();
                // EmotionContainer is used as is, with no exposing subclass, so its protected key
                // and mouse handlers are invoked through reflection on Control.
                MethodInfo onKeyDown = typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance);
                MethodInfo onMouseDown = typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance);
                foreach (Keys key in new[] { Keys.Right, Keys.Right, Keys.Enter })
                    onKeyDown.Invoke(grid, new object[] { new KeyEventArgs(key) });
                grid.Refresh();

                // Two steps right from the first cell, then Enter, pick the third emoticon ";)"
                // and close the form with OK.
                Assert.Equal(";)", frm.SelectedEmotion);
                Assert.Equal(DialogResult.OK, frm.DialogResult);

                // Down to the row that scrolls the grid one cell, back up to the row now on top,
                // then a tap on the top-left cell shown picks that row's first emoticon.
                foreach (Keys key in Enumerable.Repeat(Keys.Left, 2).Concat(Enumerable.Repeat(Keys.Down, 6)).Concat(Enumerable.Repeat(Keys.Up, 5)))
                    onKeyDown.Invoke(grid, new object[] { new KeyEventArgs(key) });
                grid.Refresh();
                string top = frm.SelectedEmotion;
                onKeyDown.Invoke(grid, new object[] { new KeyEventArgs(Keys.Right) });
                grid.Refresh();
                // A single left click at (2, 2), inside the top-left cell of what is currently
                // shown.
                onMouseDown.Invoke(grid, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 2, 2, 0) });
                // The row on top after scrolling is not the first row, so its first emoticon
                // differs from ":)".
                Assert.NotEqual(":)", top);
                Assert.Equal(top, frm.SelectedEmotion);
                // Up once more scrolls the first row back into view, where a tap finds it.
                onKeyDown.Invoke(grid, new object[] { new KeyEventArgs(Keys.Up) });
                onMouseDown.Invoke(grid, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 2, 2, 0) });
                Assert.Equal(":)", frm.SelectedEmotion);
            }
        }

        [Fact]
        public void FolderBrowser_ListsSubfoldersAndOpensThemFromTheRoot_PreviewsAnImage()
        {
            // The browser reads the forbidden share types from the system config, so a minimal one
            // is set when no login has filled it.
            if (ToolsUtility._systemConfig == null)
                ToolsUtility._systemConfig = new SystemConfig { Parameters = new parameters { forbidden_share_content_type = "exe" } };
            // A fresh, uniquely named folder per run. "b" is made before "a", so the sorted
            // listing checked below cannot just be creation order.
            string dir = Path.Combine(Path.GetTempPath(), "fb" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "b"));
            Directory.CreateDirectory(Path.Combine(dir, "a"));
            // A 4×4 image whose size the preview must report.
            using (var png = new Bitmap(4, 4))
                png.Save(Path.Combine(dir, "a", "p.png"));
            try
            {
                using (var browser = new FolderBrowserForm())
                {
                    browser.SelectPath = dir;
                    browser.InitTreeView();
                    TreeView tree = browser.Controls.OfType<TreeView>().Single();
                    Assert.Equal(new[] { "a", "b" }, tree.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));

                    // As the user taps them: each folder from the root down, then the image in "a", then OK.
                    browser.SelectPath = "";
                    browser.InitTreeView();
                    TreeNode node = tree.Nodes[0];
                    // The temp path is split on '/', and each non-empty segment is selected in
                    // turn under the previous node. For example, "/tmp/fbX/a" selects "tmp", then
                    // "fbX", then "a".
                    foreach (string name in Path.Combine(dir, "a").Split('/').Where(n => n != ""))
                        tree.SelectedNode = node = node.Nodes.Cast<TreeNode>().Single(n => n.Text == name);
                    tree.SelectedNode = Assert.Single(node.Nodes.Cast<TreeNode>(), n => n.Text == "p.png");
                    Assert.Equal(new Size(4, 4), browser.Controls.OfType<PictureBox>().Single().Image.Size);
                    // The first menu item accepts the selection, giving DialogResult.OK.
                    browser.Menu.MenuItems[0].PerformClick();
                    Assert.Equal(DialogResult.OK, browser.DialogResult);
                }
            }
            finally { Directory.Delete(dir, true); }
        }

        [Fact]
        public void LineEx_DrawsBottomLine()
        {
            // LocationX and LocationY set the control's position, checked as (5, 10) below.
            var line = new LineEx { LocationX = 5, LocationY = 10, BackColor = Color.White };
            using (var form = Show(line, 100, 60))
            using (var bmp = new Bitmap(line.Width, line.Height))
            {
                line.DrawToBitmap(bmp, new Rectangle(0, 0, bmp.Width, bmp.Height));
                Assert.Equal(new Point(5, 10), line.Location);
                // Near the bottom, at y = 40 of the 60 px control, the pixel has the system
                // control colour, drawn over the white background that still shows at y = 20.
                Assert.Equal(SystemColors.Control.ToArgb(), bmp.GetPixel(20, 40).ToArgb());
                Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(20, 20).ToArgb());
            }
        }

        // Layout rules the key handling rests on.

        [Fact]
        public void Scrolling_KeepsSelectedRowInView()
        {
            var tree = new TreeViewEx();
            // Ten buddies in a 100 px tall tree force scrolling within eight Down presses.
            Group(tree, "Friends", Enumerable.Range(1, 10).Select(i => "Buddy " + i).ToArray());
            using (Show(tree, 200, 100))
            {
                for (int i = 0; i < 8; i++)
                {
                    tree.TreeViewKeyDown(new KeyEventArgs(Keys.Down));
                    tree.Refresh();
                    Rectangle row = tree.SelectedNode.Bounds;
                    // The selected row must start below the top band of iTextHeight pixels and end
                    // inside the client area.
                    Assert.True(row.Top >= tree.iTextHeight && row.Bottom <= tree.ClientSize.Height, "row " + row);
                }
            }

            var list = new KeyCheckListBox();
            for (int i = 0; i < 10; i++)
                list.CheckListItems.Add(new CheckListItem("Buddy " + i));
            // Ten items in a 40 px list; each Down must scroll the selected item fully into view.
            using (Show(list, 150, 40))
            {
                for (int i = 0; i < 8; i++)
                {
                    list.Key(Keys.Down);
                    Rectangle row = list.CheckListItems[list.SelectedIndex].Bounds;
                    Assert.True(row.Top >= 0 && row.Bottom <= list.ClientSize.Height, "row " + row);
                }
            }
        }

        [Fact]
        public void OutputPanel_NewestMessageShownWholeOthersOneRow()
        {
            var output = new OutputPanel();
            using (Show(output, 200, 150))
            {
                // Twenty "words" joined by spaces make a 119-character text, long enough to wrap
                // in a 200 px panel.
                string longText = string.Join(" ", Enumerable.Repeat("words", 20));
                for (int i = 0; i < 5; i++)
                    output.AddMessage("Li", longText, "10:3" + i, MessageType.User);
                output.Refresh();

                // GetByID(-1) is taken here as the first message added.
                MessageItems newest = output.SelectItems, first = output.GetByID(-1);
                // The newest message shows at its full height and must end above the button bar.
                Assert.Equal(newest.Height, newest.Bounds.Height);
                Assert.True(newest.Bounds.Bottom <= output.ClientSize.Height - output.ButtonHeight, "newest " + newest.Bounds);
                // Older messages are shown as a single row, shorter than their full height.
                Assert.True(first.Bounds.Height < first.Height);
                // Four messages lie between the first and the newest, each one row of the same
                // height, so the top offset is 4 rows.
                Assert.Equal(4 * first.Bounds.Height, newest.Bounds.Top - first.Bounds.Top);
            }
        }
    }
}
