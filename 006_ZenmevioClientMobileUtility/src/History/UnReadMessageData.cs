/*
 * Pairs a URI string with the HistoryData of an unread message.
 */
using System.Xml.Serialization;

namespace Zenmevio.Client.Mobile.Utility.History
{
	public class UnReadMessageData
	{
		public string _SentUri;
		public HistoryData _HistoryData;
		public UnReadMessageData()
		{
		}
	}
}
