/*
 * An image news entry that adds a width, a height and the image itself to the shared news fields.
 */
using System.Drawing;

namespace Zenmevio.Client.Mobile.Utility
{
	//图片新闻
	public class NewsInfoImageEntry:NewsInfoEntryBase
	{
		//xml element filed
		private int _nWidth;
		private int _nHeight;
		//image
		private Image _PicImage;
		//properties
		public int nWidth
		{
			get{return _nWidth;}
			set{_nWidth=value;}
		}
		public int nHeight
		{
			get {return _nHeight;}
			set{_nHeight=value;}
		}
		public Image PicImage
		{
			// Returns the stored image, or null when none has been set.
			get{return (null==_PicImage)?null:_PicImage;}
			set{_PicImage=value;}
		}
	}
}
