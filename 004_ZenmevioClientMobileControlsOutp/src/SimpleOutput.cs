/*
 * Splits a chat message's text into ordered, typed pieces: cell phone numbers, mail addresses,
 * links, emoticons and the plain text between them. It also supplies the records, comparer, event
 * arguments and small controls an output panel uses to show them. Constructing MessageItems runs
 * getOutputCollection, which gathers regex matches and ParseEmotion matches into one list, sorts
 * it by start index with MessageItemCompare, and fills the gaps with Normal pieces. ProgressBarEx
 * animates a sliding segment from a timer that shifts an offset and repaints, and hands keyboard
 * focus back to the owning panel's input box. TaskTipMessage lays out a logo, tip text and its
 * base class's progress bar differently for wide and tall sizes.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Security;
using System.Security.Permissions;
using System.IO;
using System.Text.RegularExpressions;
using System.Resources;
using Zenmevio.Client.Mobile.Utility;
using Zenmevio.Client.Mobile.Utility.StringTable;
using fg;

namespace Zenmevio.Client.Mobile.Controls.OutputPanel
{
	/// <summary>
	/// Holds one message with its parsed pieces and its display and transfer fields; the
	/// constructor leaves these fields at their defaults except TransferStatus, set to None, and
	/// ID, set to -1.
	/// </summary>
	public class MessageItems
	{
		public string User;
        public string UserTip;
		public string Text;
		public string Time;
        public Rectangle Bounds;
        public Point Location;
        public bool ShowProgress;
        public TransmissionStatus TransferStatus;
        public string FilePath;
        public object ShareEventArgs;        
        public int Height;
		public int TimeWidth = 0;
		public int TimeStartX = 0;
        public int SelectedIndex;
        public string URL;
        public int ID;
        public string StatusDescription;
		public MessageItemState State;
        public MessageType MsgType;
        public bool ShowExtendLink;
		/// <summary>
		/// Pieces in text order that together cover Text, built by getOutputCollection; stays empty
		/// when the constructor is called with specialurl true.
		/// </summary>
		public ArrayList msgitems;
		/// <summary>
		/// Every phone, mail and link match, grouped by pattern (all phones, then mails, then
		/// links), including matches later left out of msgitems for overlapping; emoticons are
		/// never added here.
		/// </summary>
		public ArrayList navigateMsgItemList;
		private Regex reg;
		public bool m_bSave;
        private bool SpecialUrl = false;

        /// <summary>
        /// Parsing runs only when specialurl is false; otherwise both lists stay empty and only
        /// Text and User hold the message.
        /// </summary>
        public MessageItems(string sUser, string sText, MessageType mType, Regex regex, bool specialurl)
		{
			reg = regex;
            MsgType = mType;
			msgitems = new ArrayList();
			navigateMsgItemList = new ArrayList();
            Text = sText;
            User = sUser;
            SelectedIndex = 0;

            if (!specialurl)
                getOutputCollection(sText);

           TransferStatus=TransmissionStatus.None;
            ID = -1;
		}

		/// <summary>
		/// Builds msgitems as an ordered run of pieces covering sText: phones, mails, links and
		/// emoticons found by pattern, with Normal pieces for the gaps between them. Matches from
		/// different patterns are not checked for overlap when found, so a number inside a link or
		/// mail address is found as well; a match overlapping an earlier piece is left out of msgitems.
		/// </summary>
		private void getOutputCollection(string sText)
		{
			ArrayList alTmp = new ArrayList();
			MatchCollection mtcol;
			// Eleven digits beginning with 1; with no anchors it also matches the leftmost such
			// stretch inside a longer run of digits.
			string numpattern = @"1\d{10}";
			string mailpattern = @"[\w-\.]+@([\w-]+\.)+[\w-]{2,4}";
			string urlpattern = @"(http://|www.)([\w-]+\.)+[\w-]+(/[\w- ./?%&=]*)?";
			
			reg = new Regex( numpattern, RegexOptions.IgnoreCase | RegexOptions.Compiled );
			mtcol = reg.Matches(sText);
			MessageItem mit;
			if(mtcol.Count > 0)
			{
				foreach(Match objm in mtcol)
				{
					mit = new MessageItem();
					mit.Type = MessageItemType.CellPhone;
					mit.StartPosition = objm.Index;
					// EndPosition is inclusive: an 11-character match at index 5 spans positions 5
					// to 15.
					mit.EndPosition = objm.Index + objm.Value.Length - 1;
					mit.Text = objm.Value;					
					mit.Parent = this;
					alTmp.Add(mit);
					navigateMsgItemList.Add(mit);
				}
			}

			reg = new Regex( mailpattern, RegexOptions.IgnoreCase | RegexOptions.Compiled );
			mtcol = reg.Matches(sText);
			MessageItem miMail;
			if(mtcol.Count > 0)
			{
				foreach(Match objm in mtcol)
				{
					miMail = new MessageItem();
					miMail.Type = MessageItemType.Mail;
					miMail.StartPosition = objm.Index;
					miMail.EndPosition = objm.Index + objm.Value.Length - 1;
					miMail.Text = objm.Value;
					miMail.Parent = this;
					alTmp.Add(miMail);
					navigateMsgItemList.Add(miMail);
				}
			}
			
			reg = new Regex( urlpattern, RegexOptions.IgnoreCase | RegexOptions.Compiled );
			mtcol = reg.Matches(sText);
			MessageItem mi;
			if(mtcol.Count > 0)
			{
				foreach(Match objm in mtcol)
				{
					mi = new MessageItem();
					mi.Type = MessageItemType.Url;
					mi.StartPosition = objm.Index;
					mi.EndPosition = objm.Index + objm.Value.Length - 1;
					mi.Text = objm.Value;
					mi.Parent = this;
					alTmp.Add(mi);
					navigateMsgItemList.Add(mi);
				}
			}

            //Emotion
            this.ParseEmotion(sText, this, alTmp);

			// Emoticon items from ParseEmotion are in alTmp too. The comparer never returns 0, so
			// two pieces starting at the same index have no fixed order; whichever sorts first is
			// kept and the other is skipped in the loop below.
			alTmp.Sort(new MessageItemCompare(SortOrder.Ascending));
			
			// Worked case: "call 13812345678 now" has one phone at 5..15, so a Normal piece 0..4
			// ("call ") is added, then the phone, and iStart becomes 16.
			int iStart = 0;
			for(int i= 0 ; i< alTmp.Count ; i++)
			{
				// A gap exists only when the next match starts after the end of the previous one.
				// A match that starts inside an earlier piece is skipped, so no text is output twice.
				if(((MessageItem)alTmp[i]).StartPosition < iStart)
					continue;
				if(iStart < ((MessageItem)alTmp[i]).StartPosition)
				{
					MessageItem miTmp = new MessageItem();
					miTmp.Type = MessageItemType.Normal;
					miTmp.StartPosition = iStart;
					miTmp.EndPosition = ((MessageItem)alTmp[i]).StartPosition - 1;
					miTmp.Text = sText.Substring(iStart,miTmp.EndPosition - iStart+1);
					miTmp.Parent = this;				
					msgitems.Add(miTmp);
				}
				// iStart moves one past the inclusive end of the piece just taken, so the next gap
				// or tail starts right after it.
				iStart = ((MessageItem)alTmp[i]).EndPosition + 1;
				msgitems.Add((MessageItem)alTmp[i]);
			}
			alTmp.Clear();
			alTmp = null;
			if(msgitems.Count > 0)
			{
				// True only when at least one character is left after the last piece; for the
				// 20-character example, iStart 16 gives a tail " now".
				if((iStart + 1) <= sText.Length)
				{
					MessageItem mitmp = new MessageItem();
					mitmp.Type = MessageItemType.Normal;
					mitmp.StartPosition = iStart;
					// Unlike matched pieces, this tail's EndPosition is the text length, one past
					// its last character.
					mitmp.EndPosition = sText.Length;
					mitmp.Text = sText.Substring(iStart);
					mitmp.Parent = this;
					msgitems.Add(mitmp);
				}				
				msgitems.Sort(new MessageItemCompare( SortOrder.Ascending));
			}
			else
			{
				// No matches at all, including an empty text, gives a single Normal piece with the
				// whole text and EndPosition equal to its length.
				MessageItem mitmp = new MessageItem();
				mitmp.Type = MessageItemType.Normal;
				mitmp.StartPosition = 0;
				mitmp.EndPosition = sText.Length;
				mitmp.Text = sText;	
				mitmp.Parent = this;
				msgitems.Add(mitmp);
			}
		}


        /// <summary>
        /// Scans left to right. At each character listed in ToolsUtility.alEmotionPrefix, it grows
        /// a candidate one character at a time while some emoticon pattern starts with it,
        /// case-insensitively. It stops at the first length that equals a pattern exactly, so the
        /// shortest match wins: with patterns ":)" and ":))", the text ":))" yields ":)". Matches
        /// are appended to msgpatternitems for the caller to sort.
        /// </summary>
        private void ParseEmotion(string p, MessageItems messageItems, ArrayList msgpatternitems)
        {
            string input = new string(p.ToCharArray());

            int inputglength = input.Length;
            int start = 0, end = 1, j1 = 0;


            while (start < inputglength)
            {
                string pre = input.Substring(start, 1);
                // The prefix list is searched with the lower-cased character, so characters not in
                // it are passed over one at a time.
                if (ToolsUtility.alEmotionPrefix.Contains(pre.ToLower()))
                {
                    while (end <= inputglength - start)
                    {
                        bool flagma1p1 = false;
                        string match = input.Substring(start, end);// 匹配字符串
                        ArrayList alflaga1 = new ArrayList();
                        j1 = 1;
                        foreach (string vpattern in ToolsUtility.alEmotion)
                        {
                            // A pattern holding a NUL character is a set of alternatives split on
                            // it; the whole pattern is added to the candidates if any alternative
                            // starts with the text so far.
                            if (vpattern.IndexOf(((char)0x00).ToString()) > -1)
                            {
                                string[] strtmp = vpattern.Split(((char)0x00));
                                foreach (string vtmp in strtmp)
                                {
                                    if (vtmp.ToUpper().StartsWith(match.ToUpper()))
                                        alflaga1.Add(vpattern);
                                }
                            }
                            else
                            {
                                if (vpattern.ToUpper().StartsWith(match.ToUpper()))
                                    alflaga1.Add(vpattern);
                            }
                        }
                        // With no candidate left, end is reset to 1 so the outer loop moves on by
                        // a single character.
                        if (alflaga1.Count > 0)
                        {
                            foreach (string s1 in alflaga1)
                            {
                                if (s1.IndexOf(((char)0x00).ToString()) > -1)
                                {
                                    string[] strtmp = s1.Split(((char)0x00));
                                    foreach (string vtmp in strtmp)
                                    {
                                        if (vtmp.ToUpper() == match.ToUpper())
                                        {
                                            flagma1p1 = true;
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    if (s1.ToUpper() == match.ToUpper())
                                        flagma1p1 = true;
                                }
                                if (flagma1p1)
                                {
                                    MessageItem mitmp = new MessageItem();
                                    mitmp.Type = MessageItemType.Emotion;
                                    mitmp.StartPosition = start;
                                    mitmp.EndPosition = start + end - 1;
                                    // The item's Text is the 1-based position of the matched
                                    // pattern in alEmotion, padded to two digits: index 0 gives
                                    // "01", index 11 gives "12".
                                    j1 = ToolsUtility.alEmotion.IndexOf(s1) + 1;
                                    mitmp.Text = j1 < 10 ? "0"+j1.ToString() : j1.ToString();
                                    mitmp.Parent = messageItems;
                                    msgpatternitems.Add(mitmp);
                                    break;
                                }
                            }
                        }
                        else
                        {
                            end = 1;
                            break;
                        }
                        // Still a prefix of some pattern but not an exact match, so one more
                        // character is tried. If the text runs out first, end has passed the
                        // remaining length and start jumps past the end, ending the scan.
                        if (!flagma1p1) end++;
                        else
                            break;
                    }
                }
                // After a match start moves past the whole emoticon; otherwise end is 1 and the
                // scan moves on one character.
                start = start + end;
                end = 1;
            }
        }
	}

	/// <summary>
	/// Orders MessageItem objects by StartPosition for ArrayList.Sort, ascending unless built with
	/// SortOrder.Descending.
	/// </summary>
	internal class MessageItemCompare : IComparer
	{
		private SortOrder order = SortOrder.Ascending;
		public MessageItemCompare()
		{
			order = SortOrder.Ascending;
		}
		public MessageItemCompare(SortOrder order)
		{
			this.order = order;
		}
		/// <summary>
		/// Never returns 0: equal start positions give 1 in both directions, and Descending only
		/// flips the sign.
		/// </summary>
		public int Compare(object x, object y)
		{
			int iResult = -1;
			if(((MessageItem)x).StartPosition >= ((MessageItem)y).StartPosition)
				iResult = 1;
			else
				iResult = -1;
			if(order == SortOrder.Descending)
				iResult *= -1;
			return iResult;
		}
	}

	public enum MessageItemState
	{
		Normal,
		Selected
	}

	internal enum SortOrder {Ascending, Descending};

	/// <summary>
	/// One piece of a message. StartPosition and EndPosition index into the parent's text; both are
	/// -1 until set by the parser.
	/// </summary>
	public class MessageItem
	{
		public Point Location;
		public int StartPosition;
		public int EndPosition;
		public MessageItemType Type;
		public string Text;
		internal string[] Texts;
		public  MessageItemState State = MessageItemState.Normal;
		public  MessageItems Parent;
		public  Rectangle[] Bounds;
		public  Rectangle Bound;
        public string EmotionText;
        public LinkButtonType LinkButtonType = LinkButtonType.None;
		
		public MessageItem()
		{
			StartPosition = -1;
			EndPosition = -1;
			Text = "";
			Type = MessageItemType.Normal;
			Parent = null;
			EmotionText = "";
		}
	}

	public enum MessageItemType
	{
		Normal,
		Url,
		Mail,
		Sid,
		Phone,
		CellPhone,
		Emotion,
        ShareContentUrl,
        LinkButton,//自定义的可以连接进行操作的
        /// <summary>
        /// Text is an alias with the same value as Normal, so the two compare equal.
        /// </summary>
        Text = Normal

	}

    public class NavigateEventArgs : EventArgs
    {
       
        private MessageItemType type;

        private string text;

        public MessageItemType Type
        {
            get { return type; }
            set { type = value; }
        }

        public string Text
        {
            get { return text; }
            set { text = value; }
        }
        
        public NavigateEventArgs()
        {
        }
        
        /// <summary>
        /// Copies only the piece's Text and Type; for emoticons Text is the two-digit pattern
        /// number, not the characters typed.
        /// </summary>
        public NavigateEventArgs( MessageItem msgitem )
        {
            this.Text = msgitem.Text;         
            this.Type = msgitem.Type;
        }
    }

    public class LinkButtonEventArgs : EventArgs
    {
        private LinkButtonType type;
        public LinkButtonType Type
        {
            get { return type; }
            set { type = value; }
        }
 
        /// <summary>
        /// Carries only the piece's LinkButtonType to handlers.
        /// </summary>
        public LinkButtonEventArgs(MessageItem msgitem)
        {
            this.Type = msgitem.LinkButtonType;
        }
    }

    public enum LinkButtonType
    {
        None,
        ReSendFile,
        ReSendMessage
    }

    public class ShareDetail
    {
        public string Sid;
        public string DateTime;
        /// <summary>
        /// Each read loads a new Bitmap from FilePath that the caller owns, or returns null when
        /// the file does not exist.
        /// </summary>
        public Image Thumbnail
        {
            get
            {
                if (File.Exists(FilePath))
                {
                    Image img = new Bitmap(FilePath);                    
                    return img;
                }
                return null;
            }
        }

        public string FilePath;
       
        public ShareType ShareType;

        public string UserNickName;

        public ShareDetail(string filepath,string user, ShareType sharetype,string sid,string datetime)
        {
            FilePath = filepath;
            UserNickName = user;          
            ShareType = sharetype;
            Sid = sid;
            DateTime = datetime;        
        }
    }

    public enum ShareType
    {
      Sended,
      Received
    }

    public class ButtonItem
	{
		public event System.EventHandler Click;
		public string Text;
		public bool Enabled;
		public Image Image;
		public Rectangle Bounds;
		public int Id;

		public ButtonItem()
		{			
			Image = null;
		}

		/// <summary>
		/// Raises Click only when at least one handler is attached, passing the given sender and
		/// arguments through.
		/// </summary>
		public void OnClick(object sender, System.EventArgs e)
		{
			if(Click!= null)
				Click(sender,e);
		}
	}

	/// <summary>
	/// Progress control with an animated sliding segment; when MultiMethod is set it shows either
	/// the animation or the file name and size, depending on the owning message's TransferStatus.
	/// </summary>
	public class ProgressBarEx : Control
	{
		int iScrollRectStartX = 0;
		int iSingleRectWidth = helper.Scale(10);
		int iItemHeight = helper.Scale(18);
        private Timer timerPro;
		/// <summary>
		/// While true, timer ticks neither move the segment nor repaint. StopProgress, Dispose, a
		/// disposed-object error during a tick and OnPaint itself all set it.
		/// </summary>
		bool bStopTimer = false;
		public bool MultiMethod;
        public MessageItems ownerMsgItems;
        public Control Owner;
		#region Methods
		public ProgressBarEx()
		{            
			MultiMethod = false;
			timerPro = new Timer();
			timerPro.Enabled = false;
			// A tick every 500 ms moves the segment one step once ShowProgress enables the timer.
			timerPro.Interval = 500;
			timerPro.Tick+=new EventHandler(timerPro_Tick);
            BackColor = ColorTable.OutputPanelColors.SelectedBackColor;
		}

		private void timerPro_Tick(object sender, EventArgs e)
		{         
            try
            {
                if (bStopTimer == false)
                {
                    // Wraps when the next step would reach the client width: with a step of 10 and
                    // a width of 35, the offset runs 0, 10, 20, 30, then back to 0.
                    if ((iScrollRectStartX + iSingleRectWidth) >= ClientRectangle.Width)
                        iScrollRectStartX = 0;
                    else
                        iScrollRectStartX += iSingleRectWidth;



                    // Refresh runs through Invoke on the control's thread; if the control is
                    // already disposed, the catch below stops further ticks from doing work.
                    this.Invoke(new EventHandler(this.Progress));
                }
            }
            catch (ObjectDisposedException)
            {
                bStopTimer = true;            

            }
		}

		public void ShowProgress()
		{
			bStopTimer = false;
			this.timerPro.Enabled = true;		
		}

		public void StopProgress()
		{
			// timerPro is null after Dispose, so stopping a disposed bar does nothing.
			if(timerPro != null)
            {
				bStopTimer = true;
				this.timerPro.Enabled = false;
			}
		}

		private void Progress(object sender, System.EventArgs e)
		{
			Refresh();
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if(timerPro != null)
            {
				bStopTimer = true;
				this.timerPro.Enabled = false;
				this.timerPro.Dispose();
				this.timerPro= null;
			}			
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Bitmap bo;
			Graphics g;
			// Draws into an off-screen bitmap the size of the client area, then copies it in one
			// call so the frame appears whole.
			bo= new Bitmap(ClientRectangle.Width,ClientRectangle.Height);
			g = Graphics.FromImage(bo);
            g.Clear(this.BackColor);
			SolidBrush mybrush = new SolidBrush(Color.Gray);		
			int iMeg = 8;
            // In MultiMethod mode with no ownerMsgItems, only the background is drawn.
            if (this.MultiMethod)
            {
                if (this.ownerMsgItems != null)
                    if (ownerMsgItems.TransferStatus == TransmissionStatus.BeforeSending)
                    {
                        Bitmap img1 = (Bitmap)ToolsUtility.GetResourceImage("P1");
                        Bitmap img2 = (Bitmap)ToolsUtility.GetResourceImage("P2");
                        Bitmap img3 = (Bitmap)ToolsUtility.GetResourceImage("P3");
                        g.DrawImage(img1, new Rectangle(ClientRectangle.X + img3.Width, ClientRectangle.Y, ClientRectangle.Width - img3.Width * 2, img1.Height), new Rectangle(0, 0, img1.Width, img1.Height), GraphicsUnit.Pixel);
                        g.DrawImage(img2, this.iScrollRectStartX, img3.Width);
                        g.DrawImage(img3, 0, 0);
                        g.DrawImage(img3, ClientRectangle.Width - img3.Width, 0);
                        // Painting in the BeforeSending state lets ticks animate again; any other
                        // state stops them.
                        bStopTimer = false;
                    }
                    else
                    {
                        bStopTimer = true;
                        if (File.Exists(this.ownerMsgItems.FilePath))
                        {
                            FileInfo fileinfo = new FileInfo(this.ownerMsgItems.FilePath);

                            // Shows the file name and its size in bytes, passed with the client
                            // width to ToolsUtility so the line fits.
                            g.DrawString(ToolsUtility.FormatSusoensionString(g, fileinfo.Name + "(" + fileinfo.Length + " 字节)", this.ClientRectangle.Width, this.Font), this.Font, mybrush, 0f, (float)0);
                        }
                    }
            }
            else
            {
                    Bitmap img1 = (Bitmap)ToolsUtility.GetResourceImage("P1");
                    Bitmap img2 = (Bitmap)ToolsUtility.GetResourceImage("P2");
                    Bitmap img3 = (Bitmap)ToolsUtility.GetResourceImage("P3");
                    // Outside MultiMethod the middle image is stretched to the full client height
                    // rather than to its own height.
                    g.DrawImage(img1, new Rectangle(ClientRectangle.X + img3.Width, ClientRectangle.Y, ClientRectangle.Width - img3.Width * 2, ClientRectangle.Height), new Rectangle(0, 0, img1.Width, img1.Height), GraphicsUnit.Pixel);
                    g.DrawImage(img2, this.iScrollRectStartX, img3.Width);
                    g.DrawImage(img3, 0, 0);
                    g.DrawImage(img3, ClientRectangle.Width - img3.Width, 0);
            }

			e.Graphics.DrawImage(bo,0,0);
            bo.Dispose();
			g.Dispose();
			mybrush.Dispose();
            bo = null;
            g = null;
            mybrush = null;          

		}

        /// <summary>
        /// The bar keeps no keys. Inside an OutputPanel it moves focus to tbInput and passes the
        /// key to its handler; otherwise focus goes to Owner, or to Parent when Owner is null.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (this.Parent is Zenmevio.Client.Mobile.Controls.OutputPanel.OutputPanel)
            {
                Zenmevio.Client.Mobile.Controls.OutputPanel.OutputPanel op = this.Parent as Zenmevio.Client.Mobile.Controls.OutputPanel.OutputPanel;
                op.tbInput.Focus();
                op.tbInput_KeyDown(null, e);
            }
            else
            {
                if (Owner == null)
                    this.Parent.Focus();
                else
                    this.Owner.Focus();
            }
        }

        /// <summary>
        /// Passes focus straight on to the panel's input box, replaying Down when KeyDirect is true
        /// and Up otherwise.
        /// </summary>
        protected override void OnGotFocus(EventArgs e)
        {
            if (this.Parent is Zenmevio.Client.Mobile.Controls.OutputPanel.OutputPanel)
            {
                Zenmevio.Client.Mobile.Controls.OutputPanel.OutputPanel op = this.Parent as Zenmevio.Client.Mobile.Controls.OutputPanel.OutputPanel;
                op.tbInput.Focus();
                if (op.KeyDirect)
                    op.tbInput_KeyDown(null, new KeyEventArgs(Keys.Down));
                else
                    op.tbInput_KeyDown(null, new KeyEventArgs(Keys.Up));
            }

        }
		#endregion
	}

    /// <summary>
    /// Login-style panel built on ProgressPanel: shows a logo, a multi-line LoginTipInfo and a
    /// one-line TipMessage above the base class's progress bar.
    /// </summary>
    public class TaskTipMessage : ProgressPanel
    {
        private string m_LoginTipInfo;

        /// <summary>
        /// Setting TipMessage already invalidates; bStop also halts the base class's progress bar.
        /// </summary>
        public void UpdateTip(string tip, bool bStop)
        {
            TipMessage = tip;
            if (bStop)
                this.m_ProgressBar.Stop();
            Invalidate();
        }

        #region Properties
        /// <summary>
        /// Stored in the base class's m_strProgressText, so changes made through either are the
        /// same text.
        /// </summary>
        public string TipMessage
        {
            get
            {
                return m_strProgressText;
            }
            set
            {
                m_strProgressText = value;
                Invalidate();
            }
        }

        public string LoginTipInfo
        {
            get
            {
                return m_LoginTipInfo;
            }
            set
            {
                m_LoginTipInfo = value;
                Invalidate();
            }
        }
        #endregion Properties

        #region Constructor
        public TaskTipMessage() : base()
        {
        }
        #endregion Constructor

        #region Dispose
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
        #endregion Dispose


        /// <summary>
        /// When the panel is wider than tall the region comes from RightRect with three fifths of
        /// the width (320 gives 192), otherwise from BottomRect with half the height. The bar is a
        /// Scale(9) strip from that region's bottom, shrunk by Scale(30) and moved up by Scale(20).
        /// </summary>
        protected override void ResizeProgressBar()
        {
            MyRect mrect0 = new MyRect(ClientRectangle);

            MyRect mrect1;
            if (Width > Height)
                mrect1 = mrect0.RightRect(mrect0.Width * 3 / 5);
            else
                mrect1 = mrect0.BottomRect(mrect0.Height / 2);

            MyRect mrect2;
            mrect2 = mrect1.BottomRect(helper.Scale(9)).ShrinkH(helper.Scale(30)).MoveUp(helper.Scale(20));
            this.m_ProgressBar.Bounds = mrect2;
        }

        #region Painting
        /// <summary>
        /// Wide panels are split with SplitH at two fifths of the width, logo on the first part;
        /// tall ones are split with SplitV, the logo area moved down by Scale(10). The tip line
        /// sits Scale(30) above the progress bar's bounds, so ResizeProgressBar has to have set
        /// them first.
        /// </summary>
        protected override void OnPaintOffScreen(MyGraphics mg, Rectangle ClipRectangle)
        {
            MyRect mrect0 = new MyRect(ClientRectangle);

            MyRect mrect1 = default(MyRect), mrect2 = default(MyRect);
            MyRect mrect3, mrect4;
            if (Width > Height)
            {
                mrect0.SplitH(mrect0.Width * 2 / 5, ref mrect1, ref mrect2);

                mrect3 = mrect2.TopRect(helper.Scale(20)).MoveDown(helper.Scale(20));
                mrect4 = new MyRect(m_ProgressBar.Bounds).MoveUp(helper.Scale(30));
            }
            else
            {
                mrect0.SplitV(ref mrect1, ref mrect2);

                mrect1 = mrect1.MoveDown(helper.Scale(10));

                mrect3 = mrect2.TopRect(helper.Scale(32)).ShrinkH(helper.Scale(10)).MoveDown(helper.Scale(10));
                mrect4 = new MyRect(m_ProgressBar.Bounds).MoveUp(helper.Scale(30));
            }


            mg.Clear(this.BackColor);


            Bitmap bmp = (Bitmap)ToolsUtility.GetResourceImage("L_Logo");

            SolidBrush brushtext = new SolidBrush(Color.Blue);
            mg.Brush = brushtext;
            mg.DrawImageAlign(bmp, mrect1, AlignH.Center, AlignV.Center, true);





            // The color is changed on the same brush object already given to mg.Brush, not on a
            // new brush.
            brushtext.Color = Color.Gray;
            mg.Font = this.m_fontText;

            mg.DrawMultiLineString(this.LoginTipInfo, mrect3, AlignH.Center);



            mg.DrawString(this.TipMessage, mrect4, AlignH.Center);


            // An extra red test label is drawn Scale(30) above the tip line only when
            // StringTable.Help.AboutDebug is "1".
            if (StringTable.Help.AboutDebug == "1")
            {
                brushtext.Color = Color.Red;
                mg.Font = this.m_fontDebug;
                MyRect mrect5 = mrect4.MoveUp(helper.Scale(30));
                mg.DrawString("Only For Test", mrect5, AlignH.Center);
            }

            brushtext.Dispose();
        }
        #endregion Painting
    }

}
