/*
 * Record of one history message: time, type, names, text and two spare strings.
 */
using System;
using System.Xml.Serialization;


namespace Zenmevio.Client.Mobile.Utility.History
{
	public class HistoryData
	{
		public System.DateTime _SentTime;
		public HistoryMessageType _MessageType;
		public string FromName;
		public string ToName;
		public string Message;
		public string Extra01;
		public string Extra02;

		public HistoryData()
		{

		}
	}
}
