/*
 * Keeps the list of recently sent messages, loading it from ToolsUtility.ioManager on first use
 * and writing the whole list back through the same manager after each addition.
 */
using System.Collections;
namespace Zenmevio.Client.Mobile.Utility
{
	public class FastInputMessage
	{
		private ArrayList _lastMsgList;

		public FastInputMessage()
		{


		}

		public ArrayList LastMsgList
		{ 
			get
			{ 
				if (_lastMsgList==null ) _lastMsgList= ToolsUtility.ioManager.LoadLastSentString();
				return _lastMsgList;
			}
			
		}
		public void AddLastMsgList (string msg)
		{
			if (_lastMsgList==null ) _lastMsgList= ToolsUtility.ioManager.LoadLastSentString();
			_lastMsgList.Add(msg);
			ToolsUtility.ioManager.SaveLastSentString(_lastMsgList);
		}
		public void AddLastMsgList()
		{
			// Saves only when the list is already loaded, so this overload never triggers a load.
			if (_lastMsgList!=null )
				ToolsUtility.ioManager.SaveLastSentString(_lastMsgList);				
		}
	}
}
