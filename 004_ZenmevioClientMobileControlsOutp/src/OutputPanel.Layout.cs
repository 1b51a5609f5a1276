using System;
using System.Drawing;
using fg;
using Zenmevio.Client.Mobile.Utility;

namespace Zenmevio.Client.Mobile.Controls.OutputPanel
{
	public partial class OutputPanel
	{
		/// <summary>
		/// Places the message area (innererRect), the scroll bar to its right, the button bar
		/// along the bottom and its buttons. Messages are wrapped again when asked (NeedResize)
		/// or when the width of the message area changed.
		/// </summary>
		private void ResizeAll()
		{
			int iOldWidth = innererRect.Width;
			outterRect = ClientRectangle;
			buttonRect = new Rectangle(outterRect.X, outterRect.Bottom - ButtonHeight, outterRect.Width, ButtonHeight);
			innererRect = new Rectangle(outterRect.X, outterRect.Y + iTextBoxSpace,
				outterRect.Width - vscroll.Width - iTextBoxSpace, outterRect.Height - ButtonHeight - 2 * iTextBoxSpace);
			msgItemsRect = new Rectangle(innererRect.X + 1, innererRect.Y, innererRect.Width - 1, innererRect.Height);
			vscroll.Bounds = new Rectangle(innererRect.Right + iTextBoxSpace, innererRect.Y, vscroll.Width, innererRect.Height);
			progressbarex.Size = new Size(msgItemsRect.Width - 2 * iSpace, iItemHeight);

			int x = buttonRect.X + iSpace;
			foreach (ButtonItem bi in alButtonItem)
			{
				bi.Bounds = new Rectangle(x, buttonRect.Y, iButtonWidth, ButtonHeight);
				x += iButtonWidth + iSpace;
			}

			if (NeedResize || iOldWidth != innererRect.Width)
			{
				NeedResize = false;
				DrawAllLayOut();
			}
		}

		/// <summary>
		/// Wraps every message to the width of the message area. Row 0 starts after the user tip
		/// (and the time when it is shown); pieces get Bounds/Texts per line and Location relative
		/// to the message, emoticons iEmotionWidth wide. Height is the rows plus a row for the
		/// progress bar of a file being sent or downloaded and one for the link buttons. Voice
		/// clips take VoiceClipHeight. Ends with DrawLayOut.
		/// </summary>
		private void DrawAllLayOut()
		{
			int iWidth = msgItemsRect.Width - 2 * iSpace;
			foreach (MessageItems mis in innerMsgItemList)
			{
				mis.UserTip = FormatString2(gMeasure, mis.User, iUserTipWidth);
				mis.TimeStartX = MeasureWidth(mis.UserTip + ":", normalfont);
				mis.TimeWidth = MeasureWidth(mis.Time + ":", normalfont);
				int x = mis.TimeStartX + (ShowTime || ShowHistory ? mis.TimeWidth : 0);
				int iRow = 0;

				foreach (MessageItem mi in mis.msgitems)
				{
					if (mi.Type == MessageItemType.LinkButton)
						continue;
					if (mi.Type == MessageItemType.Emotion)
					{
						if (x + iEmotionWidth > iWidth)
						{
							iRow++;
							x = 0;
						}
						mi.Location = new Point(x, iRow * iItemHeight);
						mi.Bounds = new Rectangle[] { new Rectangle(mi.Location, new Size(iEmotionWidth, iItemHeight)) };
						mi.Texts = new string[] { mi.Text };
						x += iEmotionWidth;
						continue;
					}

					Font font = mi.Type == MessageItemType.Text ? normalfont : navigateFont;
					mi.Texts = FormatTipString(gMeasure, mis, mi.Text, iWidth - x, iWidth, font);
					mi.Bounds = new Rectangle[mi.Texts.Length];
					for (int i = 0; i < mi.Texts.Length; i++)
					{
						if (i > 0)
						{
							iRow++;
							x = 0;
						}
						int w = MeasureWidth(mi.Texts[i], font);
						mi.Bounds[i] = new Rectangle(x, iRow * iItemHeight, w, iItemHeight - iSpace);
						x += w;
					}
					mi.Location = mi.Bounds[0].Location;
				}

				if (mis.MsgType == MessageType.SendVoiceClip || mis.MsgType == MessageType.ReceiveVoiceClip)
					mis.Height = VoiceClipHeight;
				else
					mis.Height = (iRow + 1) * iItemHeight;
				if (mis.MsgType == MessageType.SendFile || (mis.MsgType == MessageType.ReceiveFile && mis.TransferStatus == TransmissionStatus.Pending))
					mis.Height += iItemHeight;
				if (mis.ShowExtendLink)
					mis.Height += iItemHeight;
			}
			DrawLayOut();
		}

		/// <summary>
		/// Stacks the messages from iOutputPanelStartY down the message area. Only the selected
		/// message (every message in the history view) takes its full Height; the others show
		/// their first row. Location is where the selected message's progress bar goes: the row
		/// above its link buttons. iOutputPanelHeight is the height of all of them.
		/// </summary>
		private void DrawLayOut()
		{
			iOutputPanelStartX = msgItemsRect.X;
			iOutputPanelWidth = msgItemsRect.Width;
			iOutputPanelHeight = 0;
			for (int i = 0; i < innerMsgItemList.Count; i++)
			{
				MessageItems mis = (MessageItems)innerMsgItemList[i];
				int h = (ShowHistory || i == SelectedIndex) ? mis.Height : iItemHeight;
				mis.Bounds = new Rectangle(iOutputPanelStartX, innererRect.Y + iOutputPanelStartY + iOutputPanelHeight, iOutputPanelWidth, h);
				mis.Location = new Point(mis.Bounds.X + iSpace,
					mis.Bounds.Y + mis.Height - iItemHeight - (mis.ShowExtendLink ? iItemHeight : 0));
				iOutputPanelHeight += h;
			}
		}

		/// <summary>
		/// While ShowStatusText's tip shows, draws it over the bottom row of the message area,
		/// where the selected message's progress bar would cover it (the bar is hidden then).
		/// </summary>
		private void DrawStatusTip(MyGraphics mg)
		{
			if (!ShowStatus)
				return;
			Rectangle rc = new Rectangle(msgItemsRect.X, innererRect.Bottom - iItemHeight, msgItemsRect.Width, iItemHeight);
			mg.FillRect(rc, ColorTable.OutputPanelColors.ButtonRectColor);
			mg.DrawStringSusoension(StatusTip, new Rectangle(rc.X + iSpace, rc.Y + 4, rc.Width - 2 * iSpace, rc.Height - 4), Color.White);
		}

		private int MeasureWidth(string s, Font font)
		{
			using (StringFormat sf = new StringFormat(StringFormat.GenericDefault))
			{
				sf.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
				return (int)Math.Ceiling(gMeasure.MeasureString(s, font, PointF.Empty, sf).Width);
			}
		}
	}
}
