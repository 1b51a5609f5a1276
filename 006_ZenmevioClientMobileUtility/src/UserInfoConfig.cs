/*
 * Holds a user's profile, service list and phrases with their version strings. The constructor
 * sets all five members to empty, non-null values.
 */
using Zenmevio.Client.Mobile.Utility;
using System.Collections;



namespace Zenmevio.Client.Mobile.Utility
{
	public class UserInfoConfig
	{
		public UserInfoConfig()
		{
			userInfo = new UserInfo();
			ServiceInfoVersion = "";
			PhrasesVersion = "";
			serviceInfo = new ServiceInfo[] {};
			phrases = new ArrayList();
		}
		public UserInfo userInfo;
		public string ServiceInfoVersion ;
		public ServiceInfo[] serviceInfo;
		public string PhrasesVersion ;
		public ArrayList phrases ;

	}
}
