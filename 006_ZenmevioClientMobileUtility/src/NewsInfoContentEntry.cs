/*
 * Adds source, keywords, author and a body list to the shared news entry fields; each string
 * getter returns an empty string in place of null.
 */
using System.Collections;

namespace Zenmevio.Client.Mobile.Utility
{
	//添加关键字,作者,添加图片数组
	/// <summary>
	/// new class used for newsInfo
	/// </summary>
	public class NewsInfoContentEntry : NewsInfoEntryBase
	{
		//add:来源
		string _sSource=string.Empty;
		string _sKeyworks;
		string _sAuthor;
		public string sSource
		{
			get{return (null==_sSource)?string.Empty:_sSource;}
			set{_sSource=value;}
		}
		public string sKeyworks
		{
			get{return (null==_sKeyworks)?string.Empty:_sKeyworks;}
			set{_sKeyworks=value;}
		}
		public string sAuthor
		{
			get{return (null==_sAuthor)?string.Empty:_sAuthor;}
			set{_sAuthor=value;}
		}
		/// <summary>
		/// Each entry gets its own empty body list.
		/// </summary>
		public ArrayList BodyArr= new ArrayList();
	}
}
