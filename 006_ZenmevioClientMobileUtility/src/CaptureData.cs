/*
 * Field order matches the five 32-bit values that head a camera reply.
 */
namespace Zenmevio.Client.Mobile.Utility
{
	internal class CaptureData
	{
		public int ReturnCode = 0;
		public int cbData = 0;
		public int FileType = 0;
		public int Width = 0;
		public int Height = 0; 
	}
}
