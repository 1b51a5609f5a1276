/*
 * Draws a scrollable chat history by hand into an off-screen bitmap, with a button bar, a status
 * tip, a file-transfer progress bar and a voice-recording bar around it. Messages come in through
 * AddMessage, or through TransferFiles and ReceiveFiles, which call it. Each becomes a
 * MessageItems in innerMsgItemList, and a layout pass places the items using the shared vertical
 * offset iOutputPanelStartY before OnPaint draws them. SelectedIndex, that offset and the scroll
 * bar value are kept in step by the key, mouse and scroll handlers, each of which re-runs
 * DrawLayOut before it reads item Bounds. File actions raise events to the host and update the
 * item's TransferStatus, and recording writes a WAV file while a UI-thread loop advances a bar
 * once per second.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using Zenmevio.Client.Mobile.Utility;
using StringTable = Zenmevio.Client.Mobile.Utility.StringTable;
using fg;

using System.IO ;
using MMControl;

using System.Threading;
using System.Runtime.InteropServices;

namespace Zenmevio.Client.Mobile.Controls.OutputPanel
{
	/// <summary>
	/// Panel that shows the chat messages.
	/// </summary>
	public partial class OutputPanel : Control
	{
		
		#region Private variables

		/// <summary>
		/// Created from the control in the constructor and released in Dispose.
		/// </summary>
		private Graphics gMeasure;
		private int iScrollRectStartX = 0;
		/// <summary>
		/// The pixel sizes below are all passed through fg.helper.Scale when the panel is
		/// constructed.
		/// </summary>
		private int iSingleRectWidth = fg.helper.Scale(10);
		private int iSingleRectSpace = fg.helper.Scale(2);
		private int iSpace = fg.helper.Scale(4);
		private bool bDrawProgressBackground = true;
		private Regex reg;
		/// <summary>
		/// Both fonts are created in the constructor and disposed in Dispose. navigateFont draws
		/// link runs and the voice caption; normalfont draws message text, user tips and times.
		/// </summary>
		private Font navigateFont;		//链接文本
		private Font normalfont;		//普通文本
		/// <summary>
		/// Set by AddMessage and ProgressStatus: false while the selected message is one that shows
		/// the transfer progress bar, true otherwise.
		/// </summary>
		private bool bAddMessage = true;
		private int iUserTipWidth = fg.helper.Scale(100);
		private bool bFirstShow = true;
		public bool bNeedHeight = true;
		private int iButtonWidth = fg.helper.Scale(24);

		#endregion

		#region Read/Store

		/// <summary>
		/// Event when SelectedIndex changed. 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e">Contain SelectedLink</param>
		public event EventHandler SelectedIndexChanged;

		/// <summary>
		/// ItemClick. return selectUser
		/// </summary>
		public event EventHandler ItemClick;

		/// <summary>
		/// LinkClick Event
		/// </summary>
		public event EventHandler LinkClick;

		/// <summary>
		/// Popup Click Event
		/// </summary>
		public event EventHandler Popup;

		/// <summary>
		/// Whether the user can  use short key.
		/// </summary>
		public bool KeyDirect;

		/// <summary>
		/// Button items of the button bar.
		/// </summary>

		private ArrayList alButtonItem;

		/// <summary>
		/// Rectangle of button bar.
		/// </summary>

		private Rectangle buttonRect;

		/// <summary>
		/// The height of buttonbar .(22+5)  24
		/// </summary>

		public int ButtonHeight
		{
			// Zero outside the Pocket PC build.
			get
			{
				if (ToolsUtility._IsPocketPCVersion)
					return (fg.helper.Scale(24));
				else
					return 0;
			}
		}


		/// <summary>
		/// Buttons on the titlebar
		/// </summary>
		public ArrayList ButtonItems
		{
			get{return alButtonItem;}
			set{alButtonItem = value;}
		}

		/// <summary>
		/// The menu items below are built in the constructor, and each handler acts on the message
		/// at SelectedIndex.
		/// </summary>
		private ContextMenu filecm = null;
		private MenuItem miConfirmDownload;
		private MenuItem miFileOpen;
		private MenuItem miFileCancel;
		private MenuItem miFileReject;

		/// <summary>
		/// iOutputPanelStartY is the vertical scroll offset of the message list. 0 means the first
		/// message is at the top, and negative values move content up. The handlers clamp it so it
		/// is never positive.
		/// </summary>
		private int iOutputPanelStartX;
		private int iOutputPanelStartY;
		private int iOutputPanelWidth;
		/// <summary>
		/// Total laid-out height of all messages. The scroll clamp and the scroll bar maximum are
		/// derived from it.
		/// </summary>
		private int iOutputPanelHeight;
		
		/// <summary>
		/// User input textbox.
		/// </summary>

		public TextBox tbInput;

		/// <summary>
		/// Value counts rows of iItemHeight. ValueChanged converts it into iOutputPanelStartY, and
		/// code that sets Value itself unhooks that handler first.
		/// </summary>
		private VScrollBar vscroll;	//vertical sroll bar
		/// <summary>
		/// MessageItems in arrival order. SelectedIndex and vscroll.Value both index into it.
		/// </summary>
		private ArrayList innerMsgItemList;
		private Rectangle outterRect;
		/// <summary>
		/// Visible message area. Items are drawn only when they overlap it, and the paint pass then
		/// covers the strips outside it with the back colour, so partly visible items are cut at
		/// its edges.
		/// </summary>
		private Rectangle innererRect;
		private Rectangle textboxRect;
		private Rectangle msgItemsRect;

		/// <summary>
		/// Received user name.
		/// </summary>

		public string UserName;
		public Image BackgroundImage;
		private bool Shrank = false;
		private int DefaultIme = 0;
		
		private bool		bSize = true;
		private int			iTextBoxStartX = fg.helper.Scale(2);
		private int			iTextBoxHeight = fg.helper.Scale(25);
		private int			iTextBoxStartY = 0;
		private int			iTextBoxSpace = fg.helper.Scale(2);
		private int			iEmotionWidth = fg.helper.Scale(18);
		private int			iLabelHeight = fg.helper.Scale(18);
		private int			iItemHeight = fg.helper.Scale(20);

		/// <summary>
		/// Need ReSize
		/// </summary>
		public bool NeedResize = true;

		/// <summary>
		/// Selected chatlist index
		/// </summary>
		public int SelectedIndex;

		/// <summary>
		/// ShowStatus is true while a status tip is showing. ShowProgressBar records whether the
		/// progress bar was visible when the tip appeared, so hideStatusTip can bring it back.
		/// </summary>
		private bool ShowStatus =false;
		private bool ShowProgressBar = false;

		private ProgressBarEx  progressbarex;
		
		private int DrawTipIndex = -1;
		private bool IsDrawTip = false;

		private bool showHistory;

		/// <summary>
		/// Cancel file transmission event
		/// </summary>
		public event EventHandler CancelFileTransfer;

		/// <summary>
		/// Download event
		/// </summary>
		public event EventHandler DownloadFile;

		/// <summary>
		/// Open File event
		/// </summary>
		public event EventHandler OpenFile;

		/// <summary>
		/// Show the history message.
		/// </summary>
        public bool ShowHistory
        {
            get
            {
                return showHistory;
                
            }
            set
            {
                // Entering history mode hides the bar. Leaving it does not show the bar again; the
                // next paint of a selected transfer item decides that.
                showHistory = value;
                if (showHistory)
                    this.progressbarex.Visible = false;//如果时查看历史,则隐藏进度条
                    
            }
        }

		#endregion

		/// <summary>
        /// Gets whether show send time
		/// </summary>
		public bool ShowTime
		{
			get
			{
                // False when no configuration has been loaded.
                return ToolsUtility._Configure != null && ToolsUtility._Configure.SendTime;
			}
		}

		/// <summary>
		/// Selected MessageItems contains full message info
		/// </summary>
		public MessageItems SelectItems			
		{
			get
			{ 
				// Null on an empty list. SelectedIndex must be in range, otherwise the ArrayList
				// indexer throws.
				if (innerMsgItemList != null && innerMsgItemList.Count > 0)
					return (MessageItems)innerMsgItemList[SelectedIndex];
				else
					return null;
			}	
		}

		/// <summary>
		/// Indicates whether have filesharing items in the message list.
		/// </summary>
		public bool HaveFileShare
		{
			get
			{
				// Returns true at the first file or voice item still Pending. Items with any other
				// status don't count.
				foreach (MessageItems item in innerMsgItemList)
					if (item.MsgType == MessageType.SendFile || item.MsgType == MessageType.ReceiveFile || item.MsgType == MessageType.SendVoiceClip || item.MsgType == MessageType.ReceiveVoiceClip)
						if (item.TransferStatus == TransmissionStatus.Pending)
							return true;
				return false;
			}
		}

		/// <summary>
		/// Constructor of the OutputPanel
		/// </summary>
		public OutputPanel()
		{
			//tbInput
			this.tbInput = new TextBox();
			// Placed far above the client area so it is out of view but still exists as a child
			// that can take focus and keys. Enter, Up and Down are passed on to
			// OutputPanel_KeyDown.
			this.tbInput.Location = new Point(0,-1000);
			this.tbInput.KeyDown += new KeyEventHandler(tbInput_KeyDown);
			this.tbInput.Text = "";
			this.tbInput.Parent = this;

			//vscroll
			this.vscroll = new VScrollBar();
			// Starts outside the client area.
			this.vscroll.Width = fg.helper.Scale(12);//12
			this.vscroll.Visible = true;
			this.vscroll.Location = new Point(-100,-100);
			this.vscroll.Parent = this;
			// Steps are in rows, because vscroll_ValueChanged multiplies Value by iItemHeight.
			// Each paint recomputes LargeChange from the bar's height.
			this.vscroll.LargeChange = 2;
			this.vscroll.SmallChange = 1;
			this.vscroll.Minimum = 0;
			this.vscroll.ValueChanged += new EventHandler(vscroll_ValueChanged);

			// Must exist before any paint or handler runs, since they all iterate it without a
			// null check.
			innerMsgItemList = new ArrayList();

			UserName = "";
			//Rectangle
			iOutputPanelStartX = 0;
			iOutputPanelStartY = 0;
			iOutputPanelWidth = 0;
			iOutputPanelHeight = 0;

		  
			// One shared regex is handed to every MessageItems that AddMessage creates.
			reg = ToolsUtility.reg;


			SelectedIndex = 0;
			gMeasure = this.CreateGraphics();
			iScrollRectStartX = ClientRectangle.X + iTextBoxStartX;

			// progressbarex
			progressbarex = new ProgressBarEx() ;
			progressbarex.Visible = false;
			progressbarex.Parent = this;
			progressbarex.MultiMethod = true;
			// The bar is tied to the hidden input box, and ownerMsgItems later points it at the
			// message whose transfer it shows.
			progressbarex.Owner = this.tbInput;
			

			// Navigate Font
			navigateFont = new Font("Nina",9,FontStyle.Underline);
			normalfont = new Font("Nina",9,FontStyle.Regular);

			alButtonItem = new ArrayList();
			
			this.miConfirmDownload = new MenuItem();
			this.miConfirmDownload.Text = StringTable.StringTable.FileShare.ConfirmDownloadTip;
			this.miConfirmDownload.Click += new EventHandler(miConfirmDownload_Click);

			this.miFileOpen = new MenuItem();
			this.miFileOpen.Text = StringTable.StringTable.FileShare.FileOpenTip;
			miFileOpen.Click += new EventHandler(miFileOpen_Click);

			
			miFileCancel = new MenuItem();
			miFileCancel.Text = StringTable.StringTable.FileShare.FileCancelTip;
			miFileCancel.Click += new EventHandler(miFileCancel_Click);

			miFileReject = new MenuItem();
			miFileReject.Text = StringTable.StringTable.FileShare.RejectTip;
			miFileReject.Click += new EventHandler(miFileReject_Click);

			// The emoticon tables are static on ToolsUtility, so only the first panel constructed
			// fills them and later panels reuse them.
			if (ToolsUtility.alEmotionPrefix == null)
				InitEmotionContant();

			// Goes through the property setter. progressbarex already exists at this point, which
			// the setter needs whenever it is given true.
			ShowHistory = false;

			StatusTip = "";

			// Recording bar. DoRecordProgress adds one step per second and stops the recording
			// when Value reaches Maximum, so 18 steps give about 18 seconds.
			this.recordbar = new System.Windows.Forms.ProgressBar() ;
			this.recordbar.Parent = this;
			this.recordbar.Location = new System.Drawing.Point(-100,-100) ;
			this.recordbar.Visible = false ;
			this.recordbar.Maximum = 18 ;
			this.recordbar.Minimum = 0 ;
			MaintainStatusTip = false ;
		}

		/// <summary>
		/// Trigger when inputBox get Q. KeyUp should be used here.
		/// </summary>
		public void tbInput_KeyDown(object sender, KeyEventArgs e)
		{
			// Only Enter, Up and Down are forwarded; every other key is ignored here.
			switch(e.KeyCode)
			{
				case Keys.Enter:
				case Keys.Up:
				case Keys.Down:
					this.OutputPanel_KeyDown(e);
					break;
				case Keys.Right:
				default:
					break;
			}
		}

		/// <summary>
		/// Meant to run off the UI thread: it waits 200 ms, then uses Invoke to marshal Refresh
		/// onto the thread that owns the control.
		/// </summary>
		private void DoRefresh()
		{
			Thread.Sleep(200);
			this.Invoke( new EventHandler(DoRefresh2));
		}

		private void DoRefresh2(object sender, EventArgs e)
		{
			this.Refresh();
		}

		private void miFileReject_Click(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Runs only when OpenFile has a subscriber. The selected item is passed as sender and then
		/// marked Received, whatever the handler did.
		/// </summary>
		private void miFileOpen_Click(object sender, EventArgs e)
		{
			if(this.OpenFile != null)
			{
				MessageItems msgitems = innerMsgItemList[SelectedIndex] as MessageItems;
				this.OpenFile(msgitems, null);
				msgitems.TransferStatus = TransmissionStatus.Received;
			}

		}

		/// <summary>
		/// Raises the cancel event with the selected item, marks it Cancel and invalidates the bar
		/// so it re-checks which item it belongs to and its state.
		/// </summary>
		private void miFileCancel_Click(object sender, EventArgs e)
		{
			if(this.CancelFileTransfer != null)
			{
				MessageItems msgitems = innerMsgItemList[SelectedIndex] as MessageItems;
				this.CancelFileTransfer(msgitems, null);
				msgitems.TransferStatus = TransmissionStatus.Cancel;
				progressbarex.ownerMsgItems = msgitems;
				progressbarex.Invalidate();//刷新一次，进行bar前置判断

			}
		}

		/// <summary>
		/// Does nothing unless DownloadFile has a subscriber. The UI is updated first and the event
		/// raised last: the item turns Pending, the bar starts, and the item grows by one row to
		/// make room for the bar.
		/// </summary>
		private void miConfirmDownload_Click(object sender, EventArgs e)
		{
			if(this.DownloadFile != null)
			{
				MessageItems msgitems = innerMsgItemList[SelectedIndex] as MessageItems;
				msgitems.TransferStatus = TransmissionStatus.Pending;
				progressbarex.ownerMsgItems = msgitems;
				progressbarex.ShowProgress();
				msgitems.Height += iItemHeight;//增加的进度条高度
				// If the grown item now ends below the visible area, the view scrolls up one row.
				// For example, with a row of 20, a bottom of 210 against an area bottom of 200
				// moves the offset from 0 to -20.
				if (msgitems.Bounds.Y + msgitems.Height > innererRect.Y + innererRect.Height)
				{
					iOutputPanelStartY -= iItemHeight;
					DrawLayOut();
				}
				this.Invalidate();

				this.DownloadFile(msgitems, null);
			}
		}

		/// <summary>
		/// Add a button in the button bar.
		/// </summary>
		public void AddButton(ButtonItem bi)
		{
			// Doesn't repaint; the new button appears on the next paint. RemoveButton invalidates
			// straight away.
			alButtonItem.Add(bi);
		}

		/// <summary>
		/// Remove a button from the button bar.
		/// </summary>
		public void RemoveButton(ButtonItem bi)
		{
			alButtonItem.Remove(bi);
			this.Invalidate();
		}

		/// <summary>
		/// Used be innerant function. Don't call manually.
		/// </summary>
		public void vscroll_ValueChanged(object sender, EventArgs e)
		{
			// Converts the scroll value into an offset of -Value*iItemHeight minus the selected
			// item's height. For example, Value 3, row 20 and a selected height of 40 give -100.
			if (innerMsgItemList.Count > 0)
			{
				try
				{
					MessageItems mis = innerMsgItemList[SelectedIndex] as MessageItems ;
					iOutputPanelStartY = -vscroll.Value*iItemHeight - mis.Height;
					// Keeps the content bottom from rising above the area bottom. With an area at
					// Y 0 and height 200 and 500 px of content, the offset can't go below -300.
					// Value 0 always snaps back to the top.
					if( iOutputPanelStartY < - iOutputPanelHeight + innererRect.Height + innererRect.Y)
						iOutputPanelStartY = innererRect.Y + innererRect.Height - iOutputPanelHeight;
					if( vscroll.Value == 0)
						iOutputPanelStartY = 0;
					
					// Only a bar that is already visible is checked; it is hidden once the
					// selected item's bottom leaves the visible range.
					if(progressbarex.Visible == true)
					{
						if(mis.Bounds.Y + mis.Height >= iTextBoxSpace  && mis.Bounds.Y + mis.Height <= innererRect.Y + innererRect.Height)
						{
							if(  progressbarex != null)
								progressbarex.Visible = true;
						}
						else
							if(  progressbarex != null)
							progressbarex.Visible = false;
					}

					// A NullReferenceException or ObjectDisposedException from this pass is
					// swallowed, leaving the offset as computed so far.
					DrawLayOut();
				}
				catch (NullReferenceException )
				{}
				catch (ObjectDisposedException )
				{}
			}
		}
		
		/// <summary>
		/// Add messages in the message list.
		/// </summary>
		
		public void AddMessage(string sUser, string sInputText, string MessageDateTime,MessageType mType)
		{
			// A null text or time adds nothing. Empty strings are accepted, and ReceiveFiles
			// depends on that.
			if (sInputText == null  || MessageDateTime == null)
				return;

			// The text is converted with ToDBC and the sizes refreshed by ResizeAll before
			// InnerParse produces the text that MessageItems lays out.
			sInputText = ToolsUtility.ToDBC(sInputText);
			ResizeAll();
			string sText = ToolsUtility.InnerParse(sInputText);

			MessageItems mis = new MessageItems(sUser, sText, mType, reg,false);
			mis.User = sUser;
			mis.UserTip = sUser;
			mis.Time = MessageDateTime;
			mis.SelectedIndex = 0;
			innerMsgItemList.Add(mis);
			
			// The new message becomes the selection, and the offset is reset to 0 so the layout
			// pass produces Bounds measured from the top of the list.
			SelectedIndex = innerMsgItemList.Count-1;
			iOutputPanelStartY = 0;//新增油漆

			DrawAllLayOut();

			// If the new item ends below the area, the list shifts so the item's bottom meets the
			// area bottom. For example, area Y 0 and height 200 with the item at Y 450 and height
			// 40 give an offset of 200-450-40 = -290.
			if (mis.Bounds.Y + mis.Height > innererRect.Y + innererRect.Height)//刚刚增加的超出范围
				iOutputPanelStartY = innererRect.Y + innererRect.Height - mis.Bounds.Y - mis.Height;

			// A short list stays pinned to the top instead of sliding down.
			if (iOutputPanelStartY > 0)
				iOutputPanelStartY = 0;

			// One row per message plus the rows of the new item. For example, 10 messages and a 40
			// px item with 20 px rows give 12. The next paint replaces this with the total height
			// in rows.
			this.vscroll.Maximum = innerMsgItemList.Count+mis.Height/iItemHeight;

			// Unhooked so that setting Value doesn't run vscroll_ValueChanged and overwrite the
			// offset set above.
			this.vscroll.ValueChanged -= new EventHandler(vscroll_ValueChanged);
			this.vscroll.Value = this.vscroll.Maximum;
			this.vscroll.ValueChanged += new EventHandler(vscroll_ValueChanged);

			DrawLayOut();

			// Sent files, sent voice clips and received voice clips start the progress bar. A
			// received file, like plain text, hides it.
			switch(mType)
			{
				case MessageType.SendFile:
				case MessageType.SendVoiceClip:
				case MessageType.ReceiveVoiceClip:
					bAddMessage = false;	
					ShowProgress();
					break;
				default:
					bAddMessage = true;
					StopProgress();
					break;
			}


			this.Invalidate();
		}

		private void ShowProgress()
		{
			// In history mode the bar is never shown.
			if(! ShowHistory)
			{
				progressbarex.Visible = true;

				progressbarex.ShowProgress();
			}
		}

		/// <summary>
		/// Stop the progress bar and hide it.
		/// Call this event when a file transfer is interrupted or canceled.
		/// </summary>
		public void StopProgress()
		{
			// Dispose sets progressbarex to null, hence the check.
			if(progressbarex != null)
			{
				progressbarex.Visible = false;
				progressbarex.StopProgress();
			}
		}

		/// <summary>
		/// Call this event when a file transfer is starting.
		/// </summary>
		/// <param name="FilePath">Path of the file.</param>
		/// <param name="msgItemsId">Unique ID ofthe file transfer task.</param>
		/// <param name="isTransferVoiceClip">Whether is to transfer voice</param>
		/// <param name="transferStatus">Transfer Status.</param>
		public void TransferFiles(string UserNickName, string FilePath, int msgItemsId, TransmissionStatus transferStatus, bool isTransferVoiceClip, string sTime)
		{
			// The message text is a fixed prefix followed by the path, and the message type
			// follows isTransferVoiceClip.
			AddMessage(UserNickName,(isTransferVoiceClip ? StringTable.FileTransferText.OutputPanel_Send_Voice_Clip_Text : StringTable.FileTransferText.OutputPanel_Send_File_NickName)+FilePath, sTime ,isTransferVoiceClip? MessageType.SendVoiceClip : MessageType.SendFile);

			// The last item in the list is taken to be the message just added, so an empty list
			// ends here.
			if (innerMsgItemList == null || innerMsgItemList.Count == 0)
				return;
			
			MessageItems msgitem = (MessageItems) innerMsgItemList[innerMsgItemList.Count-1];

			msgitem.FilePath = FilePath;
			msgitem.ID = msgItemsId;

			// Like a confirmed download, an item ending below the area scrolls the view up one row
			// for its bar.
			if (msgitem.Bounds.Y + msgitem.Height >  innererRect.Y + innererRect.Height)
			{
				iOutputPanelStartY-= iItemHeight;
				DrawLayOut();
			}
			msgitem.TransferStatus = transferStatus;
			progressbarex.ownerMsgItems = msgitem;
			this.Invalidate();
		}

		/// <summary>
		/// Call this event when a file transfer is ended.
		/// </summary>
		/// <param name="Url">Remote Url of uploaded file.</param>
		/// <param name="itemId">Unique ID ofthe file transfer task.</param>
		/// <param name="localfilePath">file path on local machine.</param>
		/// <param name="fileName">Name of the received file.</param>
		/// <param name="userName">Name of the sender of the received file.</param>
		/// <param name="transferStatus">status of the file transfer.</param>
		/// <param name="messageType">MessageType of the transaction</param>
		public void ReceiveFiles(string Url, int itemId, string localfilePath, string fileName, string userName, TransmissionStatus transferStatus,MessageType messageType)
		{
			// A null or empty URL adds nothing. The empty time passes AddMessage's null check, so
			// the message gets an empty time string.
			if (Url == null || Url == "")
				return;

			string FilePath = localfilePath;
			if(messageType == MessageType.ReceiveVoiceClip)
				AddMessage(userName, fileName, "", MessageType.ReceiveVoiceClip);
			else
				AddMessage(userName, fileName, "", MessageType.ReceiveFile);
			MessageItems msgitem = (MessageItems) innerMsgItemList[innerMsgItemList.Count-1];
			msgitem.ID = itemId;
			msgitem.URL = Url;
			msgitem.FilePath = localfilePath;
			msgitem.TransferStatus = transferStatus;

		}

		/// <summary>
			/// 資源回收
			/// </summary>
		public void DisposeAll()
		{
			// Goes through the same path as Control.Dispose, releasing the fonts, graphics, list
			// and progress bar held here.
			Dispose(true);
		}

		protected override void Dispose(bool disposing)
		{
			// The base control is disposed first, then the fields here are set to null. Members
			// that later use innerMsgItemList or progressbarex without a check will see null.
			base.Dispose (disposing);

			if (navigateFont != null)
			{
				navigateFont.Dispose();
				navigateFont = null;
			}
			if (normalfont != null)
			{
				normalfont.Dispose();
				normalfont = null;
			}

			if (gMeasure != null)
			{
				gMeasure.Dispose();
				gMeasure = null;
			}

			if (innerMsgItemList != null)
			{
				innerMsgItemList.Clear();
				innerMsgItemList = null;
			}

			if (progressbarex != null)
			{
				progressbarex.StopProgress();
				progressbarex.Dispose();
				progressbarex = null;
			}
		}

		/// <summary>
		/// Invoked when Parent has changed.
		/// </summary>
		protected override void OnParentChanged(EventArgs e)
		{
			// The width follows the parent only at the moment the parent changes, not on later
			// parent resizes.
			base.OnParentChanged (e);
			if (this.Parent != null)
				this.Width = this.Parent.Width;
		}
		
		/// <summary>
		/// Invoked only when OffScreenable = false
		/// </summary>
		protected void OnPaintOffScreen(MyGraphics mg,Rectangle ClipRectangle)
		{
			// Paint order: the background and watermark first, then the visible messages, then the
			// strips outside innererRect covered, then the status tip, the border and the button
			// bar. Later layers cover earlier ones, so the order matters.
			Graphics g = mg.G;

			//Clear all
			g.Clear(BackColor);
			mg.DrawImageAlign(ToolsUtility.GetResourceImage("watermark"),ClientRectangle,AlignH.Center,AlignV.Center,true);
			
			// White becomes transparent when the colour-ring image is drawn for voice messages.
			ImageAttributes attrib = new ImageAttributes();
			attrib.SetColorKey(Color.White,Color.White);

			//pen
			Pen p = new Pen(BackColor);
			SolidBrush sb = new SolidBrush(BackColor);

			if(this.innerMsgItemList.Count > 0)
			{
				// flag is the list position of the current item. It is advanced for every item,
				// visible or not, so comparing it with SelectedIndex finds the selected message.
				int flag = 0;
				foreach(MessageItems mis in this.innerMsgItemList)
				{
					// Visible when its bottom is at or below iTextBoxSpace and its top is no lower
					// than the area bottom. For example, with an area ending at 200, an item at Y
					// 190 passes and one at Y 210 is skipped.
					if(mis.Bounds.Y + mis.Bounds.Height >= iTextBoxSpace  && mis.Bounds.Y <= innererRect.Y + innererRect.Height)
					{
						// In history mode every line of every visible message is drawn, and only
						// the selected message gets the highlight background.
						if (ShowHistory)
						{
							if(flag == this.SelectedIndex)
							{
								sb.Color = ColorTable.OutputPanelColors.SelectedBackColor;
								g.FillRectangle(sb,mis.Bounds);
							}

							int iSelectedCountIndex = 0;
							int x = mis.Bounds.X;
							// Voice messages draw no text runs; their caption and icon are drawn
							// further down.
							if (mis.MsgType != MessageType.SendVoiceClip && mis.MsgType != MessageType.ReceiveVoiceClip)
							{
								
								foreach(MessageItem mi in mis.msgitems)
								{
									if(mi.Type == MessageItemType.Text)
									{
										if(mis.MsgType == MessageType.MessageBroadcast)
											sb.Color = ColorTable.OutputPanelColors.SystemMessageForeColor;
										else
											sb.Color = ColorTable.OutputPanelColors.NormalMessageForeColor;

										// Each pair of Bounds[i] and Texts[i] is one wrapped line,
										// with its position relative to the message origin. The 4
										// px added lowers the text within its row.
										for (int i=0;i < mi.Bounds.Length;i ++)
											g.DrawString(mi.Texts[i] , normalfont, sb , mis.Bounds.X + mi.Bounds[i].X, mis.Bounds.Y + mi.Bounds[i].Y + 4);
									}
									else if(mi.Type == MessageItemType.Emotion)
									{
										Image img = ToolsUtility.GetResourceImage(mi.Text);
										if (img != null)
											mg.DrawImage(img,new Point(mis.Bounds.X+mi.Location.X,mis.Bounds.Y+mi.Location.Y+1),true);
									}
									else if (mi.Type != MessageItemType.LinkButton)
									{
										p.Color = ColorTable.OutputPanelColors.LinkButtonForeColor;
										sb.Color = ColorTable.OutputPanelColors.LinkButtonForeColor;

										for (int i=0;i < mi.Bounds.Length;i ++)
										{	
											if (iSelectedCountIndex == mis.SelectedIndex)
												g.DrawRectangle(p,new Rectangle(mis.Bounds.X+mi.Bounds[i].X + 3,mis.Bounds.Y+mi.Bounds[i].Y,mi.Bounds[i].Width,mi.Bounds[i].Height));
											
											g.DrawString(mi.Texts[i] , navigateFont, sb , mis.Bounds.X + mi.Bounds[i].X, mis.Bounds.Y + mi.Bounds[i].Y + 4);
										}
										iSelectedCountIndex++;
									}
								}
							}
						}
						else
						{
							// In live mode the selected message moves the progress bar onto itself
							// before it is drawn.
							if(flag == this.SelectedIndex)
							{
								if (!showHistory)
								{
									if (mis.MsgType == MessageType.SendFile | mis.MsgType == MessageType.SendVoiceClip | mis.MsgType == MessageType.ReceiveVoiceClip)
									{
										progressbarex.ownerMsgItems = mis;
										progressbarex.Location = new Point (mis.Location.X , mis.Location.Y);
										// The bar is hidden if its bottom would pass the area
										// bottom. Otherwise it is shown unless a status tip is on
										// screen.
										if(progressbarex.Location .Y + progressbarex.Height > innererRect.Y + innererRect.Height)
											progressbarex.Visible = false ;
										else
										{
											if(!ShowProgressBar && !ShowStatus)
												progressbarex.Visible = true;
											
											if(!ShowStatus)
												progressbarex.Visible = true;
											else
												progressbarex.Visible = false ;
											progressbarex.ShowProgress();
										}
									}

									// Received files and clips get the bar unless the transfer was
									// rejected. The bar may overhang the area bottom by up to 3
									// px.
									if(mis.MsgType == MessageType.ReceiveFile | mis.MsgType == MessageType.ReceiveVoiceClip)
									{
										if(mis.TransferStatus != TransmissionStatus.Rejected)
										{
											progressbarex.ownerMsgItems = mis;
											progressbarex.Location = new Point (mis.Location.X , mis.Location.Y) ;	
											if(progressbarex.Location .Y + progressbarex .Height > innererRect.Y + innererRect.Height + 3)
												progressbarex.Visible = false ;
											else
												progressbarex.Visible = true ;
										}
									}
								}
								// The highlight is drawn before the text, so the whole selected
								// message appears on top of it.
								sb.Color = ColorTable.OutputPanelColors.SelectedBackColor;
								g.FillRectangle(sb,mis.Bounds);

								//Draw the linkbutton and text
								
								int iSelectedCountIndex = 0;
								int x = mis.Bounds.X;
								if (mis.MsgType != MessageType.SendVoiceClip && mis.MsgType != MessageType.ReceiveVoiceClip)
								{
									foreach(MessageItem mi in mis.msgitems)
									{
										if(mi.Type == MessageItemType.Text)
										{
											if(mis.MsgType == MessageType.MessageBroadcast)
												sb.Color = ColorTable.OutputPanelColors.SystemMessageForeColor;
											else
												sb.Color = ColorTable.OutputPanelColors.NormalMessageForeColor;

											for (int i=0;i < mi.Bounds.Length;i ++)
												g.DrawString(mi.Texts[i] , normalfont, sb , mis.Bounds.X + mi.Bounds[i].X, mis.Bounds.Y + mi.Bounds[i].Y + 4);
										}
										else if(mi.Type == MessageItemType.Emotion)
										{
											Image img = ToolsUtility.GetResourceImage(mi.Text);
											mg.DrawImage(img,new Point(mis.Bounds.X+mi.Location.X,mis.Bounds.Y+mi.Location.Y),true);
										}
										else if (mi.Type != MessageItemType.LinkButton)
										{
											p.Color = ColorTable.OutputPanelColors.LinkButtonForeColor;
											sb.Color = ColorTable.OutputPanelColors.LinkButtonForeColor;

											for (int i=0;i < mi.Bounds.Length;i ++)
											{	
												if (iSelectedCountIndex == mis.SelectedIndex)
													g.DrawRectangle(p,new Rectangle(mis.Bounds.X+mi.Bounds[i].X,mis.Bounds.Y+mi.Bounds[i].Y+3,mi.Bounds[i].Width,mi.Bounds[i].Height));
												g.DrawString(mi.Texts[i] , navigateFont, sb , mis.Bounds.X + mi.Bounds[i].X, mis.Bounds.Y + mi.Bounds[i].Y + 4);
											}
											iSelectedCountIndex ++;
										}
									}
								}
							}
							else
							{
								// Unselected messages show only their first line: text and
								// emoticons are drawn only where their offset within the message
								// is 0, and only the first segment of the first link run is framed
								// and drawn.
								int iSelectedCountIndex = 0;

								if (mis.MsgType != MessageType.SendVoiceClip && mis.MsgType != MessageType.ReceiveVoiceClip)
								{
									foreach(MessageItem mi in mis.msgitems)
									{
										if(mi.Type == MessageItemType.Text)
										{
											if(mis.MsgType == MessageType.MessageBroadcast)
												sb.Color = ColorTable.OutputPanelColors.SystemMessageForeColor;
											else
												sb.Color = ColorTable.OutputPanelColors.NormalMessageForeColor;

											for (int i=0 ; i < mi.Bounds.Length ;i ++)
												if (mi.Bounds[i].Y == 0)
												{
													g.DrawString(mi.Texts[i],normalfont,sb,new Point(mis.Bounds.X + mi.Bounds[i].X,mis.Bounds.Y + mi.Bounds[i].Y + 4));
												}
										}
										else if(mi.Type == MessageItemType.Emotion)
										{
											if( mi.Location.Y == 0)
											{
												Image img = ToolsUtility.GetResourceImage(mi.Text);
												mg.DrawImage(img,new Point(mis.Bounds.X+mi.Location.X,mis.Bounds.Y+mi.Location.Y),true);
											}
										}
										else if (mi.Type != MessageItemType.LinkButton)
										{
											p.Color = ColorTable.OutputPanelColors.LinkButtonForeColor;
											sb.Color = ColorTable.OutputPanelColors.LinkButtonForeColor;

											for (int i=0;i < mi.Bounds.Length;i ++)
											{	
												if (iSelectedCountIndex == 0) 
												{
													if (mi.Bounds[i].Y == 0)
													{
														g.DrawRectangle(p,new Rectangle(mis.Bounds.X+mi.Bounds[i].X,mis.Bounds.Y+mi.Bounds[i].Y+3,mi.Bounds[i].Width,mi.Bounds[i].Height));
														g.DrawString(mi.Texts[i] , navigateFont, sb , mis.Bounds.X + mi.Bounds[i].X, mis.Bounds.Y + mi.Bounds[i].Y + 4);
													}
													break;
												}
											}
											iSelectedCountIndex ++;
										}
									}
								}
							}

							// Broadcast messages use the system colour for the sender label as
							// well.
							if(mis.MsgType == MessageType.MessageBroadcast)
								sb.Color = ColorTable.OutputPanelColors.SystemMessageForeColor;
							else
								sb.Color = ColorTable.OutputPanelColors.UserTipForeColor;
 
							// In history mode the time is always drawn, relative to the message.
							// In live mode it is drawn only when the configuration asks for it.
							if (ShowHistory)
							{
							g.DrawString(mis.UserTip + ":",normalfont,sb,new PointF(mis.Bounds.X, mis.Bounds.Y + 4));
							sb.Color = Color.Blue;
							g.DrawString(mis.Time,normalfont,sb,new PointF(mis.Bounds.X + mis.TimeStartX, mis.Bounds.Y + 4));
							}
							else
							{
								g.DrawString(mis.UserTip + ":",normalfont,sb,new PointF(mis.Bounds.X, mis.Bounds.Y + 4));
								if (this.ShowTime)
								{
									sb.Color = Color.Blue;
									g.DrawString(mis.Time + ":",normalfont,sb,new PointF(mis.TimeStartX, mis.Bounds.Y + 4));
								}
							}

							#region 语音消息提示

							// Voice messages show a colour-ring icon and a fixed caption. In live
							// mode they sit to the right of the sender and optional time, and in
							// history mode on the second line.
							if(mis.MsgType == MessageType.SendVoiceClip || mis.MsgType == MessageType.ReceiveVoiceClip)
							{
								Image colorRing = ToolsUtility.GetResourceImage("ColorRing");
								int iX = 0, iY = 0;
								if (! ShowHistory)
								{
									iX = mis.Bounds.X + mis.TimeStartX + (ShowTime ? mis.TimeWidth : 0);
									iY = mis.Bounds.Y + 1;
								}
								else
								{
									iX = mis.Bounds.X + 4;
									iY = mis.Bounds.Y + 16;
								}
								g.DrawImage(colorRing,new Rectangle(iX, iY, colorRing.Width, colorRing.Height),0,0,colorRing.Width, colorRing.Height, GraphicsUnit.Pixel, attrib);
								g.DrawString("语音消息",this.navigateFont,sb,iX + colorRing.Width + 5,iY + 4);

							}

							#endregion
						}
					}
					flag += 1;
				}
			}

			// Repaints the strip above the area, the strip below it and the right-hand gutter with
			// the back colour, cutting off items that extend past innererRect. This must follow
			// the item loop.
			sb.Color = this.BackColor;
			g.FillRectangle(sb,innererRect.X,0,innererRect.Width,innererRect.Y);
			g.FillRectangle(sb,innererRect.X,innererRect.Y+innererRect.Height,innererRect.Width,this.ClientRectangle.Height - (innererRect.Y+innererRect.Height));
			g.FillRectangle(sb,innererRect.X+innererRect.Width,innererRect.Y,iTextBoxSpace,innererRect.Height);
			// Drawn after the covering strips so they don't hide the tip.
			DrawStatusTip(mg);

			//Draw innererRect border
			p.Color = Color.Black;
			g.DrawRectangle(p,innererRect);
			
			//Draw Button Bar
			if (!ShowHistory)
			{
				// The button bar exists only outside history mode. Each button image is drawn 1 px
				// below its bounds.
				Image buttonbitmap = ToolsUtility.GetResourceImage("outputButtonBg");
				mg.DrawImageStretch(buttonbitmap, buttonRect, false);

				int i = 0;

				foreach (ButtonItem bi in alButtonItem)
				{
					if (bi.Image != null)
						mg.DrawImage(bi.Image,new Point(bi.Bounds.X,bi.Bounds.Y+1),false);
					i++;
				}
			}

			p.Dispose();
			sb.Dispose();
			p = null;
			sb = null;
			attrib = null;

			// The maximum becomes the total height in rows, for example 500/20 = 25, and a page
			// becomes the rows that fit in the bar's height, for example 200/20 = 10.
			this.vscroll.Maximum = iOutputPanelHeight/iItemHeight;
			this.vscroll.Refresh();
			this.vscroll.LargeChange = this.vscroll.Height/iItemHeight;
		}

		/// <summary>
		/// OnPaint for Form
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			// Sizes are refreshed by ResizeAll on every paint. In debug mode drawing goes straight
			// to the screen; otherwise everything is drawn into a full-size bitmap and only the
			// clip rectangle is copied, which together with the empty OnPaintBackground avoids
			// flicker.
			ResizeAll();
			if (MyGraphics.IsDebug)
			{
				MyGraphics g = MyGraphics.Attach(e.Graphics);
				OnPaintOffScreen(g,e.ClipRectangle);
				g.Dispose();
				return;
			}
			else
			{
				Bitmap bmpback = new Bitmap(this.ClientRectangle.Width,this.ClientRectangle.Height);

				Graphics gback = Graphics.FromImage(bmpback);

				MyGraphics g = MyGraphics.Attach(gback);
				OnPaintOffScreen(g,e.ClipRectangle);

				e.Graphics.DrawImage(bmpback,e.ClipRectangle,e.ClipRectangle,GraphicsUnit.Pixel);

				g.Dispose();
				gback.Dispose();
				bmpback.Dispose();
			}
		}

		/// <summary>
		/// Wraps by adding up per-character widths and inserting a newline before the character
		/// that pushes the sum past tipWidth. With tipWidth 30 and 10 px characters, "abcd" becomes
		/// "abc\nd". Text that fits is returned with a trailing newline.
		/// </summary>
		private string FormatTipString(Graphics g,string sText,int tipWidth)
		{
			string sReturn = "";
			if (g.MeasureString(sText,this.Font).Width > tipWidth)
			{
				float temp = 0;
                for (int i = 0; i < sText.Length; i++)
				{
					temp += g.MeasureString(sText.Substring(i,1),this.Font).Width;
					if (temp > tipWidth)
					{
						sText = sText.Insert(i,"\n");
						temp = 1;
                      
					}
                    
				}
				sReturn = sText;
			}
			else
				sReturn = sText + "\n" ;

			return sReturn; 
		}

        /// <summary>
        /// Marks the item Pending and restarts the bar on it without scrolling.
        /// </summary>
        public void FielTransferContinuePrecessing(MessageItems mis)
        {
            mis.TransferStatus = TransmissionStatus.Pending;
            progressbarex.ownerMsgItems = mis;
            progressbarex.ShowProgress();
            this.Invalidate();
        }

        /// <summary>
        /// Same as a confirmed download, but with no row added to the item and no event raised. It
        /// scrolls one row when the item ends below the area and runs the full layout.
        /// </summary>
        public void DownloadFileProcess(MessageItems mis)
        {
            mis.TransferStatus = TransmissionStatus.Pending;
            progressbarex.ownerMsgItems = mis;
            progressbarex.ShowProgress();
            if (mis.Bounds.Y + mis.Height > innererRect.Y + innererRect.Height)
                iOutputPanelStartY -= iItemHeight;
            this.DrawAllLayOut();
            this.Invalidate();
        }

		/// <summary>
		/// Left empty because OnPaint covers the whole client area from its back buffer, so erasing
		/// first would only flicker.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		/// <summary>
		/// KeyDown event.
		/// </summary>
		public void OutputPanel_KeyDown(KeyEventArgs e)
		{
			// An empty list ignores every key.
			if (this.innerMsgItemList.Count == 0)
				return;
			MessageItems mis;
			// Some branches return to this index, so that moving past a message taller than the
			// area first scrolls through it instead of leaving it.
			int iPreSelectedIndex = SelectedIndex;
			switch(e.KeyCode)
			{
				// Enter raises ItemClick with the selected message as sender.
				case Keys.Enter:
					if(ItemClick != null)
						ItemClick(this.innerMsgItemList[this.SelectedIndex] ,EventArgs.Empty);
					break;
				// Down first steps through the links of the current message. Past its last link it
				// resets that message to its first link and moves to the next message, wrapping to
				// the first.
				case Keys.Down:	//Down 
					//Check Selected MessageItems of Current MessageItems
					KeyDirect = true;
					MessageItems currentMsgItems = (MessageItems)innerMsgItemList[SelectedIndex];
				
					if (currentMsgItems.navigateMsgItemList.Count > 0)
					{
                        currentMsgItems.SelectedIndex++;
						//第一个链接点击索引递增
						if ( currentMsgItems.SelectedIndex >= currentMsgItems.navigateMsgItemList.Count)
						{
							
							currentMsgItems.SelectedIndex = 0;
							//当前消息所有的有超链接的textItem都用过了,切换下一个超文本消息
							SelectedIndex++;//第2个超文本相连消息

							if (SelectedIndex >= this.innerMsgItemList.Count)
								SelectedIndex = 0;

							mis  = this.innerMsgItemList[SelectedIndex] as MessageItems;
							if (mis.Bounds.Y < 0 )
								iOutputPanelStartY = 0 ;
							// If the new message plus two rows would pass the area bottom, the
							// list is laid out from the top and then shifted. For example, area 0
							// to 200, message Y 300 and height 40 with 20 px rows give
							// 200-(300+40+40) = -180.
							if (mis.Bounds.Y + mis.Height + 2 * iItemHeight > innererRect.Y + innererRect.Height )
							{
								iOutputPanelStartY = 0 ;
								DrawLayOut();
                                iOutputPanelStartY = innererRect.Height + innererRect.Y - (mis.Bounds.Y + mis.Height + 2 * iItemHeight) ;
							}
							//新增油漆
							if (iOutputPanelStartY > 0)
								iOutputPanelStartY = 0 ;
							// The scroll value follows the message index. The handler is unhooked
							// so the offset computed here stands.
							this.vscroll.ValueChanged -= new EventHandler(vscroll_ValueChanged);
							this.vscroll.Value = this.SelectedIndex;
							this.vscroll.ValueChanged += new EventHandler(vscroll_ValueChanged);
							DrawLayOut();
							// Shows or hides the progress bar to match the newly selected message.
							ProgressStatus(mis);//处理与消息链对应的进度条
							this.Invalidate(this.ClientRectangle);
						}
						else
							this.Invalidate(this.ClientRectangle);
						// The event carries the link now selected in the message Down started
						// from; after moving on, that is its first link.
						if(SelectedIndexChanged != null)
							SelectedIndexChanged(null,new NavigateEventArgs(currentMsgItems.navigateMsgItemList[currentMsgItems.SelectedIndex] as MessageItem));
					}
					else
					{	//直接跳过切换消息
						// Without links, Down moves to the next message right away.
						currentMsgItems.SelectedIndex = 0;
						SelectedIndex ++;
						// Wrapping past the last message: if the old message fits the area, the
						// view returns to the top. If it is taller and its end plus two rows is
						// still below the area, the selection stays and the view scrolls two rows.
						if (SelectedIndex >= this.innerMsgItemList.Count)
						{//是最后一个	杀了重来
							SelectedIndex = 0;
							//如果当前消息的高度小于iOutputPanelHeight在前移
							if (currentMsgItems.Bounds.Height <= innererRect.Height)
							{
								mis  = this.innerMsgItemList[SelectedIndex] as MessageItems;
								if (mis.Bounds.Y < 0 )
									iOutputPanelStartY = 0;//将首消息头上移
							}
							else
							{
								mis  = this.innerMsgItemList[SelectedIndex] as MessageItems;
								if (currentMsgItems.Bounds.Y + currentMsgItems.Bounds.Height + 2*iItemHeight > innererRect.Y + innererRect.Height)
								{
									SelectedIndex = iPreSelectedIndex;
									DrawLayOut();
									iOutputPanelStartY -= 2 * iItemHeight;
								}
								else
								{
									if (mis.Bounds.Y < 0 )
										iOutputPanelStartY = 0;//将首消息头上移
								}
							}
						}
						else
						{//不是最后一个,则滑动
							// Not wrapping: after the old message that fits, the view lines up the
							// next message's bottom with the area bottom. If the next message is
							// taller than the area, it is moved up by how far its top lies below
							// the area bottom.
							mis  = this.innerMsgItemList[SelectedIndex] as MessageItems;
							if (currentMsgItems.Bounds.Height <= innererRect.Height)
							{//虽没超出范围,使Y=0消息头,然后向上移动到底部

								DrawLayOut();
								if (mis.Bounds.Y + mis.Bounds.Height > innererRect.Y + innererRect.Height)
								{
									if( mis.Bounds.Height <= innererRect.Height)
										iOutputPanelStartY -= (mis.Bounds.Y + mis.Height - innererRect.Height - innererRect.Y); 
									else if( mis.Bounds.Y > innererRect.Y + innererRect.Height)
										iOutputPanelStartY -= (mis.Bounds.Y - innererRect.Height - innererRect.Y);
								}
							}
							else
							{//超出范围,连续展开两个超链接
								// After a tall old message, a next message whose end plus two rows
								// is out of view keeps the old selection and scrolls two rows.
								// Otherwise the next message's bottom is lined up with the area
								// bottom.
								if (mis.Bounds.Y + mis.Bounds.Height + 2*iItemHeight > innererRect.Y + innererRect.Height)
								{
									SelectedIndex = iPreSelectedIndex;
									DrawLayOut();
									iOutputPanelStartY -= 2*iItemHeight;
								}
								else
								{
									iOutputPanelStartY = 0;
									DrawLayOut();
									iOutputPanelStartY = innererRect.Y + innererRect.Height - mis.Bounds.Y - mis.Bounds.Height;
								}
							}
						}

						// Never scroll past the top.
						if (iOutputPanelStartY > 0)
							iOutputPanelStartY = 0 ;

						this.vscroll.ValueChanged -= new EventHandler(vscroll_ValueChanged);
						this.vscroll.Value = this.SelectedIndex;
						this.vscroll.ValueChanged += new EventHandler(vscroll_ValueChanged);
						
						DrawLayOut();
						ProgressStatus(mis);
						this.Invalidate(this.ClientRectangle);
					}
					break;
				// Up mirrors Down: it steps back through the current message's links, then moves
				// to the previous message, wrapping to the last.
				case Keys.Up:
					KeyDirect = false;
					MessageItems currentMsgItemsUp = (MessageItems)innerMsgItemList[SelectedIndex];
				
					if (currentMsgItemsUp.navigateMsgItemList.Count > 0)
					{
						currentMsgItemsUp.SelectedIndex --;
						//第一个链接点击索引递增
						if ( currentMsgItemsUp.SelectedIndex < 0)
						{
							currentMsgItemsUp.SelectedIndex = 0;
							//当前消息所有的有超链接的textItem都用过了,切换下一个超文本消息
							SelectedIndex--;//第2个后一次超文本相连消息
							if (SelectedIndex < 0)
								SelectedIndex = this.innerMsgItemList.Count-1;
							
							mis  = this.innerMsgItemList[SelectedIndex] as MessageItems;
							// A message whose top sits above the area is brought down by that
							// amount. For example, area Y 0 and a top at -60 raise the offset by
							// 60.
							if (mis.Bounds.Y < 0 )
								iOutputPanelStartY += (innererRect.Y - mis.Bounds.Y) ;//往上滑动，有点牛
							if (mis.Bounds.Y + mis.Height >= innererRect.Y + innererRect.Height)
							{
								iOutputPanelStartY = 0 ;
								DrawLayOut();
								iOutputPanelStartY = innererRect.Y + innererRect.Height - mis.Bounds.Y - mis.Bounds.Height;
							}
							//新增油漆
							if (iOutputPanelStartY > 0)
								iOutputPanelStartY = 0 ;

							this.vscroll.ValueChanged -= new EventHandler(vscroll_ValueChanged);
							this.vscroll.Value = this.SelectedIndex;
							this.vscroll.ValueChanged += new EventHandler(vscroll_ValueChanged);
							DrawLayOut();
							ProgressStatus(mis);
							this.Invalidate(this.ClientRectangle);
						}
						else
							this.Invalidate(this.ClientRectangle);
						if(SelectedIndexChanged != null)
							SelectedIndexChanged(null,new NavigateEventArgs(currentMsgItemsUp.navigateMsgItemList[currentMsgItemsUp.SelectedIndex] as MessageItem));
					}
					else
					{
						// Without links, Up moves to the previous message.
						currentMsgItemsUp.SelectedIndex = 0;
						SelectedIndex --;
						if (SelectedIndex < 0)
						{
							SelectedIndex = this.innerMsgItemList.Count-1;
							mis  = this.innerMsgItemList[SelectedIndex] as MessageItems;
							// Wrapping to the last message: after a short message, the list is
							// laid out from the top and shifted so the last message's bottom meets
							// the area bottom. After a tall one whose top is above the area, the
							// selection stays and the offset drops by one row.
							if (currentMsgItemsUp.Bounds.Height <= innererRect.Height)
							{
								iOutputPanelStartY = 0;
								DrawLayOut();
								mis = this.innerMsgItemList[SelectedIndex] as MessageItems;
								iOutputPanelStartY = innererRect.Y + innererRect.Height - mis.Bounds.Y - mis.Height;
							}
							else
							{
								mis  = this.innerMsgItemList[SelectedIndex] as MessageItems;
								if (currentMsgItemsUp.Bounds.Y < 0)
								{
									SelectedIndex = iPreSelectedIndex;
									DrawLayOut();
									iOutputPanelStartY -= iItemHeight;
								}
								else
								{
									iOutputPanelStartY = 0;
									DrawLayOut();
									mis = this.innerMsgItemList[SelectedIndex] as MessageItems;
									iOutputPanelStartY = innererRect.Y + innererRect.Height - mis.Bounds.Y - mis.Height;
								}
							}
						}
						else
						{
							mis  = this.innerMsgItemList[SelectedIndex] as MessageItems;
							// After a short message, a previous message above the area is brought
							// down. One taller than the area is shifted by its height minus a row,
							// and it is then aligned to the bottom if it still overflows.
							if (currentMsgItemsUp.Bounds.Height <= innererRect.Height)
							{
								DrawLayOut();
								if (mis.Bounds.Y < 0)
									iOutputPanelStartY += (innererRect.Y - mis.Bounds.Y);
								else if (mis.Height > innererRect.Height)
									iOutputPanelStartY -= (mis.Height - iItemHeight);
								if (mis.Bounds.Y + mis.Height > innererRect.Y + innererRect.Height)
								{
									iOutputPanelStartY = 0;
									DrawLayOut();
									iOutputPanelStartY = innererRect.Y + innererRect.Height - mis.Bounds.Y - mis.Height;
								}
							}
							else
							{
								// After a tall message, a previous message above the area keeps
								// the old selection and scrolls one row down. Otherwise that
								// message is aligned to the bottom.
								if (mis.Bounds.Y < 0)
								{
									SelectedIndex = iPreSelectedIndex;
									iOutputPanelStartY += iItemHeight;
								}
								else
								{
									iOutputPanelStartY = 0;
									DrawLayOut();
									iOutputPanelStartY = innererRect.Y + innererRect.Height - mis.Bounds.Y - mis.Height;
								}
							}
						}
						
						if (iOutputPanelStartY > 0)
							iOutputPanelStartY = 0 ;
						// Selecting the first message always shows the list from the top.
						if (SelectedIndex == 0)
							iOutputPanelStartY = 0 ;

						this.vscroll.ValueChanged -= new EventHandler(vscroll_ValueChanged);
						this.vscroll.Value = this.SelectedIndex;
						this.vscroll.ValueChanged += new EventHandler(vscroll_ValueChanged);
						
						DrawLayOut();
						ProgressStatus(mis);
						this.Invalidate(this.ClientRectangle);
					}
					break;
				case Keys.Right:
					break;
				default:
					break;
			}
		}
		
		/// <summary>
		/// Sent files, sent voice clips and received voice clips always show the bar, whatever
		/// their status. Received files show it only while Pending, and every other message hides
		/// it.
		/// </summary>
		private void ProgressStatus (MessageItems misNext)
		{
			if (misNext.MsgType == MessageType.SendFile || misNext.MsgType == MessageType.SendVoiceClip || misNext.MsgType == MessageType.ReceiveVoiceClip)
			{
				bAddMessage = false;
				ShowProgress();
			}
			else if ((misNext.MsgType == MessageType.ReceiveFile || misNext.MsgType == MessageType.ReceiveVoiceClip) && misNext.TransferStatus == TransmissionStatus.Pending)
			{
				bAddMessage = false;
				ShowProgress();
			}
			else
			{
				bAddMessage = true;
				StopProgress();
			}
		}

		/// <summary>
		/// Same wrapping rule as the string overload, except that the running width restarts at 0,
		/// and the result is split into lines. Text that fits comes back as a single line.
		/// </summary>
		private string[] FormatTipString(Graphics g,string sText,int allWidth, Font font)
		{
			int iTextHeight = 0;

			SizeF sf = g.MeasureString(sText,font);
			iTextHeight = (int)sf.Height;
			if(sf.Width > allWidth)
			{
				float temp = 0;
				for(int i = 0; i < sText.Length; i ++)
				{
					temp += g.MeasureString(sText.Substring(i,1),font).Width;
					if(temp > allWidth)
					{
						sText = sText.Insert(i,"\n");
						temp = 0;
					}
				}
				
			}
			return sText.Split('\n');
		}

		/// <summary>
		/// The first line gets FirstLineWidth and later lines allWidth. A character that brings the
		/// sum to the limit or beyond starts the next line. With limits of 50 and 100 and 10 px
		/// characters, the first line holds four characters and later lines nine.
		/// </summary>
		private string[] FormatTipString(Graphics g,MessageItems mis ,string sText,int FirstLineWidth,int allWidth, Font font)
		{
			bool bIsFirstRow = false;
			string sLastLine = sText;
			int iTextHeight = 0;
			int iTotalLeft = 0;
			string sBisFirstRow = "" ;
			SizeF sf = g.MeasureString(sLastLine,font);
			iTextHeight = (int)sf.Height;

			if(sf.Width > FirstLineWidth)
			{
				float temp = 0;
				int i;
				for(i = 0; i < sLastLine.Length; i ++)
				{
					temp += g.MeasureString(sLastLine.Substring(i,1),font).Width;
					sBisFirstRow = sBisFirstRow + sLastLine.Substring(i,1);
					if(!bIsFirstRow && temp >= FirstLineWidth)
					{
						sLastLine = sLastLine.Insert(i ,"\n");
						bIsFirstRow = true;
						iTotalLeft += (int)temp - FirstLineWidth;
						temp = 0;
						sBisFirstRow = "";
					}
					if(bIsFirstRow && temp >= allWidth)
					{
						sLastLine = sLastLine.Insert(i,"\n");
						iTotalLeft += (int)temp - allWidth;
						temp = 0;
						sBisFirstRow = "";
					}
				}
				// Only text wider than FirstLineWidth is split; otherwise the original text is
				// returned as the only element.
				return sLastLine.Split('\n');
			}
			else
			{
				sLastLine = sText;
				return new string[]{sLastLine};
			}
		}

		/// <summary>
		/// 对一段文本格式化,超过iWidth时截断.
		/// </summary>
		private string FormatString2(Graphics g, string text, int iWidth)
		{
			// Cuts text wider than iWidth minus 4 and appends ".". With iWidth 34 and 10 px
			// characters, "abcdef" overflows at the fourth character and becomes "abc.". If the
			// first character alone overflows, the cut happens one character later.
			if (g.MeasureString(text,normalfont).Width > iWidth - 4)
			{
				int iAll = 0;
				for (int j = 0; j < text.Length ; j++)
				{
					SizeF sft = g.MeasureString(text[j].ToString(),normalfont);
					iAll += (int)sft.Width;

					if (iAll > iWidth - 4)
						if (j - 1 >= 0)
						{
							text = text.Substring(0,j) + ".";
							break;
						}
					
				}
			}
			return text;	
		}

		/// <summary>
		/// 通过消息ID获得相对应的消息内容
		/// </summary>
		public MessageItems GetByID(int id)
		{
			// Returns the first message with this ID, or null.
			foreach (MessageItems mi in innerMsgItemList)
				if (mi.ID == id)
					return mi;
			return null;
		}

		/// <summary>
		/// OnMouseDown event. Don't call this manually, let it call by the system.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			// Only visible messages are hit-tested. A hit selects that message, scrolls it into
			// view, repaints and then raises ItemClick.
			int itemIndex = 0;
			foreach(MessageItems mis in this.innerMsgItemList)
			{
				if (mis.Bounds.Y + mis.Bounds.Height >= iTextBoxSpace  && mis.Bounds.Y <= innererRect.Y + innererRect.Height)
				{

					if (mis.Bounds.Contains(e.X,e.Y))
					{
						int iResultIndex = innerMsgItemList.IndexOf(mis);

						this.SelectedIndex = iResultIndex; 
						// Items that show a progress bar and end below the area first get one
						// extra row of scroll for the bar before the layout pass.
						if (mis.Bounds.Y + mis.Height > innererRect.Y + innererRect.Height)
							if (mis.MsgType == MessageType.SendFile | mis.MsgType == MessageType.SendVoiceClip | mis.MsgType == MessageType.ReceiveVoiceClip)
								iOutputPanelStartY -= iItemHeight;
							else if ((mis.MsgType == MessageType.ReceiveFile || mis.MsgType == MessageType.ReceiveVoiceClip) && mis.TransferStatus  == TransmissionStatus.Pending)
								iOutputPanelStartY -= iItemHeight;
						DrawLayOut();
						// The bottom is aligned first and the top second, so for a message taller
						// than the area its top wins. The offset resets to the top if its
						// magnitude exceeds the total content height.
						if (mis.Bounds.Y + mis.Height > innererRect.Y + innererRect.Height)
							iOutputPanelStartY -= mis.Bounds.Y + mis.Height - (innererRect.Y + innererRect.Height);
						if (mis.Bounds.Y < 0)
							iOutputPanelStartY -= mis.Bounds.Y;
						//新增油漆
						if (Math.Abs(iOutputPanelStartY) > iOutputPanelHeight)
							iOutputPanelStartY = 0;

						DrawLayOut();
						ProgressStatus(mis);
						// Repaints synchronously, so the new selection is on screen before
						// ItemClick handlers run.
						this.Refresh();

						if(ItemClick != null)
							ItemClick(this.innerMsgItemList[this.SelectedIndex] ,EventArgs.Empty);

						return;
					}
				}
				itemIndex ++;
			}

			// Buttons are checked only when no message was hit. A disabled button still takes the
			// click and does nothing.
			foreach ( ButtonItem  bi in alButtonItem)
			{
				if ( bi.Bounds.Contains(e.X , e.Y)) // Contains the coordinator that user clicked .
				{
					if (bi.Enabled )
					{
						bi.OnClick(this,null);
					}
					return;
				}
			}

		}

		/// <summary>
		/// OnMouseMove Event. Don't call this manually, let it call by the system. This event is obsolute.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
		}
			
		/// <summary>
		/// Called only while alEmotionPrefix is still null, so both static tables are built once
		/// and shared by all panels. The first holds single characters; each entry of the second is
		/// one string whose alternate spellings are separated by '\0'.
		/// </summary>
		private void InitEmotionContant()
		{
			ToolsUtility.alEmotionPrefix = new ArrayList(32);
			ToolsUtility.alEmotionPrefix.Add(":");
			ToolsUtility.alEmotionPrefix.Add(";");
			ToolsUtility.alEmotionPrefix.Add("(");
			ToolsUtility.alEmotionPrefix.Add("^");
			ToolsUtility.alEmotionPrefix.Add("+");
			ToolsUtility.alEmotionPrefix.Add("8");
			ToolsUtility.alEmotionPrefix.Add("|");
			ToolsUtility.alEmotionPrefix.Add(">");
			ToolsUtility.alEmotionPrefix.Add("*");
			ToolsUtility.alEmotionPrefix.Add("b");
			ToolsUtility.alEmotionPrefix.Add(")");
			ToolsUtility.alEmotionPrefix.Add("O");
			ToolsUtility.alEmotionPrefix.Add("o");
			ToolsUtility.alEmotionPrefix.Add("x");
			ToolsUtility.alEmotionPrefix.Add("/");
			ToolsUtility.alEmotionPrefix.Add("~");
			ToolsUtility.alEmotionPrefix.Add("-");
			ToolsUtility.alEmotionPrefix.Add("@");
			ToolsUtility.alEmotionPrefix.Add("<");

			ToolsUtility.alEmotion = new ArrayList(128);
			ToolsUtility.alEmotion.Add(":)\0:-)");
			ToolsUtility.alEmotion.Add(":d\0:D\0:-d\0:-D");
			ToolsUtility.alEmotion.Add(";)\0;-)");
			ToolsUtility.alEmotion.Add(":o\0:-o");
			ToolsUtility.alEmotion.Add(":p\0:-p");
			ToolsUtility.alEmotion.Add("(h)\0(H)");
			ToolsUtility.alEmotion.Add(":@\0:-@\0x(\0x-(");
			ToolsUtility.alEmotion.Add(":(\0:-(\0:<\0:-<");
			ToolsUtility.alEmotion.Add(":'(\0:'-(\0:,(\0:,-(\0:’(");
			ToolsUtility.alEmotion.Add(":$\0:-$\0:\">");
			ToolsUtility.alEmotion.Add("^o)\0/:)\0/:-)");
			ToolsUtility.alEmotion.Add("+o(\0:&\0:-&");
			ToolsUtility.alEmotion.Add("8o|");
			ToolsUtility.alEmotion.Add("|-)\0|-o\0|o");
			ToolsUtility.alEmotion.Add(":-#");
			ToolsUtility.alEmotion.Add("8-)");
			ToolsUtility.alEmotion.Add("*-:)\0*-:-)");
			ToolsUtility.alEmotion.Add("o:)\0o:-)");
			ToolsUtility.alEmotion.Add(":-?\0:?");
			ToolsUtility.alEmotion.Add("(y)");
			ToolsUtility.alEmotion.Add(">:)\0>:-)");
			ToolsUtility.alEmotion.Add(":-b\0:b");
			ToolsUtility.alEmotion.Add("b)\0b-)");
			ToolsUtility.alEmotion.Add("(s)");
			ToolsUtility.alEmotion.Add(":-|\0:|");
			ToolsUtility.alEmotion.Add(":-/\0:-\\");
			ToolsUtility.alEmotion.Add(":-s\0:s");
			ToolsUtility.alEmotion.Add("(st)");
			ToolsUtility.alEmotion.Add("(o)\0(O)");
			ToolsUtility.alEmotion.Add("(l)\0<;3");
			ToolsUtility.alEmotion.Add("(u)");
			ToolsUtility.alEmotion.Add("(@)");
			ToolsUtility.alEmotion.Add("(&)");
			ToolsUtility.alEmotion.Add("(sn)");
			ToolsUtility.alEmotion.Add("(*)");
			ToolsUtility.alEmotion.Add("(#)");
			ToolsUtility.alEmotion.Add("(r)");
			ToolsUtility.alEmotion.Add("({)");
			ToolsUtility.alEmotion.Add("(})");
			ToolsUtility.alEmotion.Add("(k)\0:-*");
			ToolsUtility.alEmotion.Add("(f)\0@):");
			ToolsUtility.alEmotion.Add("(w)");
			ToolsUtility.alEmotion.Add("(g)");
			ToolsUtility.alEmotion.Add("(^)");
			ToolsUtility.alEmotion.Add("-8\0(8)");
			ToolsUtility.alEmotion.Add("(i)");
			ToolsUtility.alEmotion.Add("(c)\0~o)");
			ToolsUtility.alEmotion.Add("(um)");
			ToolsUtility.alEmotion.Add("(mp)");
			ToolsUtility.alEmotion.Add("(co)");
			ToolsUtility.alEmotion.Add(")-|");
			ToolsUtility.alEmotion.Add("(d)");
		}

		/// <summary>
		///Add the "Resend" LinkButton in the Message Controls
		/// </summary>
		/// <param name="mis"></param>
		/// <param name="LinkButtonType"></param>
		/// <param name="IsFirstLinkButton">true = add movelocation</param>
		public void AddLinkButton(MessageItems mis, LinkButtonType LinkButtonType, bool IsFirstLinkButton)
		{
			// The button is added both to the drawn items and to the navigation list, so Up and
			// Down can select it. Link types other than the two handled here leave Text unset.
			MessageItem mi = new MessageItem();
			mi.Type = MessageItemType.LinkButton;
			mi.LinkButtonType = LinkButtonType;
			mi.Parent = mis;
			switch(LinkButtonType)
			{
				case LinkButtonType.ReSendFile :
					mi.Text = "重新发送";
					break;
				case LinkButtonType.ReSendMessage:
					mi.Text = "重发消息";
					break;
			}

			mis.msgitems.Add(mi);
			mis.navigateMsgItemList.Add(mi);
			// Only the first button adds the extra row and turns on ShowExtendLink, so later
			// buttons share that row.
			if (IsFirstLinkButton)
			{
				mis.ShowExtendLink = true;
				mis.Height += iItemHeight;
			}
			DrawLayOut();
			this.Invalidate();
		}
		
		/// <summary>
		/// Remove all the existing LinkButton of the specified MessageItems.
		/// </summary>
		public void RemoveAllLinkButton(MessageItems mis)
		{
			// Always removes one row, so each call pairs with exactly one AddLinkButton call that
			// passed IsFirstLinkButton true. The loop runs backwards so removals don't shift items
			// not yet visited.
			mis.ShowExtendLink = false;
			mis.Height -= iItemHeight;
			for (int i = mis.msgitems.Count - 1; i >= 0; i--)
			{
				MessageItem mi = mis.msgitems[i] as MessageItem;
				if (mi.Type == MessageItemType.LinkButton)
				{
					mis.msgitems.Remove(mi);
					mis.navigateMsgItemList.Remove(mi);
				}
			}
			DrawLayOut();
			this.Invalidate();
		}		

		/// <summary>
		/// Show a peice of useful staus text in the statusbar of the OutputPanel.
		/// </summary>
		/// <param name="StatusText"></param>
		public void ShowStatusText(string StatusText)
		{
			// The tip hides the progress bar for as long as it shows, and remembers whether the
			// bar was visible so it can be restored. Unless MaintainStatusTip is set, a timer
			// thread hides the tip again.
			ShowStatus = true;
			StatusTip = StatusText;
			if(progressbarex.Visible == true)
			{
				ShowProgressBar = true;
				progressbarex.Visible = false;
			}
			else
				ShowProgressBar = false;
			this.Refresh();
			//开启线程隐藏TipStatus
			if (!MaintainStatusTip)
				this.Invoke(new EventHandler(invokeStatusTip));

		}
		/// <summary>
		/// Used wit MaintainStatusTip, set it true if you want show your status tip longer.
		/// </summary>
		public bool MaintainStatusTip;
		private void invokeStatusTip(object sender, EventArgs e)
		{
			// Only one timer thread runs at a time. Calls made while it runs don't restart the
			// five seconds, so the tip hides five seconds after the first of those calls.
			if (statustipthread == null)
			{
				statustipthread = new Thread(new ThreadStart(innerShowStatusTip));
				statustipthread.Start();
			}
		}
		
		private string StatusTip;
		private Thread statustipthread;
		private void innerShowStatusTip()
		{
			// Waits on a worker thread, then marshals the hide back onto the UI thread. Clearing
			// statustipthread afterwards lets the next status text start a new timer.
			Thread.Sleep(5000);
			// A panel closed in the meantime has no handle to invoke on.
			if (IsHandleCreated)
				this.Invoke(new EventHandler(hideStatusTip));

			statustipthread = null;
		}

		private void hideStatusTip(object sender, EventArgs e)
		{
			// Restores the bar if it was visible when the tip appeared, then repaints.
			ShowStatus = false;
			
			if (ShowProgressBar == true)
			{
				ShowProgressBar = false;
				progressbarex.Visible = true;
			}

			this.Refresh();
		}

		/// <summary>
		/// Raised when a voice clip recording is completed.
		/// </summary>
		public event EventHandler RecordCompleted;

		/// <summary>
		/// Fires when the recorder reports it is done. The file path is passed as sender only if a
		/// subscriber exists and the file is on disk; m_filename is then cleared so the next
		/// recording gets a new name.
		/// </summary>
		public void OnRecordFinished(object sender) 
		{ 
			if (RecordCompleted != null)
				if (m_filename != null && File.Exists(m_filename))
				{
					RecordCompleted(m_filename, null);
					m_filename = null;
				}
		}

		//录音线程
		Thread pThread = null;
		ProgressBar recordbar ;

		private bool m_isRecording;
		private string m_filename;
		private SoundFormats m_wavFormat;
		private Player player;
		private Recorder recorder;
		private bool bStopRecord = false;
		private int VoiceClipHeight = 48;


		/// <summary>
		/// 进行录音操作
		/// </summary>
		public void StartRecord()
		{
			// A file name is generated only when none is pending. Without a RecordCompleted
			// subscriber the old name stays, and FileMode.Create overwrites that file on the next
			// recording.
			bStopRecord = false ;
			// Create a Recorder object: 
			recorder = new Recorder();
 
			// Assign an event handler for completion of wave out: 
			recorder.DoneRecording += new WaveFinishedHandler(OnRecordFinished); 

			// Specify a file name for Recording.
			
			if (m_filename == null)
				m_filename = ToolsUtility.DefaultVoiceClipPath + ("Fetion_" + DateTime.Now.ToString("yyyyMMddhhmmss") + ".wav");

			// The recording bar takes the input box's place, and the box is hidden until
			// StopRecord shows it again.
			recordbar.Location = tbInput.Location;
			recordbar.Bounds = tbInput.Bounds;
			recordbar.Visible = true;
			tbInput.Visible = false;
			tbInput.Focus();

			FileStream f = new FileStream(m_filename, System.IO.FileMode.Create, FileAccess.Write);

			recorder.RecordFor(f, 20, SoundFormats.Recording);

			// Only one progress thread runs at a time; StopRecord clears pThread so the next
			// recording can start another.
			if (pThread == null)	//开启线程状态
			{
				pThread = new Thread(new ThreadStart(StartRecordProgress));
				pThread.Start();
			}
		}

		private void StartRecordProgress()
		{
			// Immediately hands the work back to the UI thread, so the progress loop itself runs
			// there.
			this.Invoke(new EventHandler(DoRecordProgress));
		}

		/// <summary>
		/// Stop the recording.
		/// </summary>
		/// <param name="Cancel"></param>
		public void StopRecord( bool Cancel)
		{
			// Stops the recorder only if it is still recording, then sets the flag that ends
			// DoRecordProgress, restores the input box and rewinds the bar.
			if(recorder != null && recorder.Recording)
				recorder.Stop();

			bStopRecord = true;
			pThread = null;
			recordbar.Visible = false ;
			tbInput.Visible = true;
			recordbar.Value = recordbar.Minimum;
		}

		private void DoRecordProgress(object sender, EventArgs e)
		{
			while(!bStopRecord)
			{
				// Each pass adds one step, lets queued messages run through DoEvents, so a
				// StopRecord call can set bStopRecord, and then blocks for a second. At Maximum it
				// stops the recording itself.
				if(recordbar.Value < recordbar.Maximum)
				{
					recordbar.Value += 1;
					Application.DoEvents();
					Thread.Sleep(1000);
				}
				else
				{
					StopRecord(false);
					break;
				}
			}
		}

		/// <summary>
		/// Delete all messageitems.
		/// </summary>
		public void DeleteMessageItems()
		{
			// Only the list is cleared. SelectedIndex and the offset keep their values until
			// AddMessage resets both on the next message.
			if(this.innerMsgItemList != null && this.innerMsgItemList.Count > 0)
			{
				this.innerMsgItemList.Clear();
				this.Invalidate();
			}
		}

		/// <summary>
		/// Sound functions from the Windows CE system library.
		/// </summary>
		[DllImport("coredll.dll", EntryPoint="sndPlaySound", SetLastError=true)]
		private static extern bool sndPlaySound(string soundfilename,int type);
		//PocketPc下声音播放，需要采用WinAPI来开发
		[DllImport("coredll.dll",EntryPoint="PlaySound")]
		public static extern int PlaySound(string szSound,IntPtr hModule,PlaySoundFlags flags);

		/// <summary>
		/// Bit flags passed to PlaySound and combined with OR; SND_RESOURCE includes the SND_MEMORY
		/// bit.
		/// </summary>
		public enum PlaySoundFlags:int
		{
			SND_SYNC = 0x0000 ,
			// play synchronously (default)
			SND_ASYNC = 0x0001,
			// play asynchronously
			SND_NODEFAULT  = 0x0002,
			// silence not default, if sound not found
			SND_MEMORY = 0x0004 ,	    
			// pszSound points to a memory file
			SND_LOOP = 0x0008,
			// loop the sound until next sndPlaySound
			SND_NOSTOP = 0x0010 , 
			// don't stop any currently playing sound
			SND_NOWAIT = 0x00002000,   
			// don't wait if the driver is busy
			SND_ALIAS = 0x00010000,
			// name is a registry alias
			SND_ALIAS_ID = 0x00110000,
			// alias is a predefined ID
			SND_FILENAME = 0x00020000 , 
			// name is file name
			SND_RESOURCE =  0x00040004
			// name is resource name or atom
		}
	}
}
