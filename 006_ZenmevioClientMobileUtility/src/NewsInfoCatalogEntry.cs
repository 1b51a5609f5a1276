using System;
using System.Collections;

namespace Zenmevio.Client.Mobile.Utility
{
	//新闻目录实体
	public class NewsInfoCatalogEntry:NewsInfoEntryBase
	{
		//目录新闻的子联子新闻或目录 
		public ArrayList oSubCatalogsArr= new ArrayList();
		//目录新闻下载完成的时间，0为未下载
		public DateTime	dDowdLoadStamp=default(DateTime);
	}
}
