/*
 * Carries address book outcomes. AddressBookArgs pairs a status with a message for event handlers,
 * and AddressBookResult holds a page of contacts with its status code and paging counts.
 */
using System;

namespace Zenmevio.Client.Mobile.Utility
{
	public class AddressBookArgs:EventArgs
	{
		public AddressBookStatus m_AddressBookStatus;
		public string m_sMsg;
		
		public AddressBookArgs()
		{

		}
		public AddressBookArgs(AddressBookStatus status,string  sMsg)
		{
			m_AddressBookStatus=status;
			m_sMsg=sMsg;
		}
	}
    public class AddressBookResult
    {
        public System.Collections.ArrayList m_ContactArr;
        public int m_nStatusCode;
        public int m_nPageCount;
        public int m_nCurrentPage;
        public int m_nContactsCount;
        public AddressBookResult()
        {
            // Starts with an empty contact list and zero counters, so a result that is never
            // filled reads as zero contacts over zero pages.
            m_ContactArr = new System.Collections.ArrayList();
            m_nStatusCode = 0;
            m_nPageCount = 0; 
            m_nCurrentPage = 0;
            m_nContactsCount = 0;
        }
    }
}
