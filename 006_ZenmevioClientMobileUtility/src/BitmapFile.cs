/*
 * Writes an Image to disk as an uncompressed BMP. SaveToFile builds the info header from the image
 * size and bit depth and derives the file header, including the total size, from it. Both headers
 * go into an in-memory buffer of exactly that size through one shared BinaryWriter, then the pixel
 * rows follow and the buffer replaces the file. The file header must be stored before the info
 * header because each nested class writes its fields in on-disk order.
 */
using System;
using System.IO;
using System.Drawing;

namespace Zenmevio.Client.Mobile.Utility
{
	public class BitmapFile
	{
		public BitmapFile()
		{

		}

		protected class BITMAPFILEHEADER
		{
			public BITMAPFILEHEADER(BitmapFile.BITMAPINFOHEADER infoHdr)
			{
				// The constant is written little-endian as the two-byte signature at the start of
				// the file.
				bfType = fBitmapFileDesignator;

				// Compute bfOffBits 
				bfOffBits = fBitmapFileOffsetToData; // 54u;

				bfReserved1 = 0;
				bfReserved2 = 0;

				// Compute size of image data
				uint nBytesPerPixel = (uint)(infoHdr.biBitCount >> 3);
				// Rows are padded to a multiple of 4 bytes. For a 3-pixel-wide 24-bit image that
				// is 9 bytes, 9 % 4 = 1, so (4 - 1) % 4 = 3 padding bytes. The outer % 4 turns an
				// already aligned row into 0 padding instead of 4.
				uint nPaddedBytesPerRow = (4 - (uint)infoHdr.biWidth * nBytesPerPixel % 4) % 4; // valid when bitmap is 24 bit depth, 

				uint nPaddedBytesPerImage = nBytesPerPixel * (uint)infoHdr.biWidth + nPaddedBytesPerRow;
				// nPaddedBytesPerImage holds one padded row, so multiplying by height gives the
				// pixel data size. A 3x2 24-bit image gives 2 * 12 = 24 bytes and bfSize 54 + 24 =
				// 78.
				sizeOfImageData = (uint)infoHdr.biHeight * nPaddedBytesPerImage;

				// Compute file Size
				bfSize = bfOffBits + sizeOfImageData;
			}

			/// <summary>
			/// Writes 2 + 4 + 2 + 2 + 4 = 14 bytes, the 14 counted in the data offset constant.
			/// </summary>
			public void Store(BinaryWriter bw)
			{
				bw.Write(bfType);
				bw.Write(bfSize);
				bw.Write(bfReserved1);
				bw.Write(bfReserved2);
				bw.Write(bfOffBits);
			}

			protected const ushort fBitmapFileDesignator = 0x4D42;
			protected const uint fBitmapFileOffsetToData = 54;	// 14 + 40 = BITMAPFILEHEADER + BITMAPINFOHEADER

			public uint sizeOfImageData;

			public ushort bfType;
			public uint bfSize;
			public	short bfReserved1;
			public	short bfReserved2;
			public	uint bfOffBits;
		} // end class BITMAPFILEHEADER

		protected class BITMAPINFOHEADER
		{
			/// <summary>
			/// A positive h marks the image as bottom-up, which is why SaveToFile emits the last
			/// row first.
			/// </summary>
			public BITMAPINFOHEADER(short bpp, int w, int h)
			{
				biSize = kBitmapInfoHeaderSize;
				biWidth = w;
				biHeight = h;
				biPlanes = 1;
				biBitCount = bpp;
				biCompression = 0;
				biSizeImage = 0;
				biXPelsPerMeter = 0;
				biYPelsPerMeter = 0;
				biClrUsed = 0;
				biClrImportant = 0;
			}

			public void Store(BinaryWriter bw, bool bFromDIB) 
			{
				bw.Write(biSize);
				bw.Write(biWidth);
				bw.Write(biHeight);
				bw.Write(biPlanes);
				bw.Write(biBitCount);

			   // With bFromDIB and 16 bits per pixel, compression is written as 3. After the
			   // remaining fields come three 32-bit masks selecting 5 red, 5 green and 5 blue
			   // bits. Otherwise biCompression (0) is written and the header stays 40 bytes.
			   if (bFromDIB && (biBitCount == 16))
					bw.Write((uint)3);
				else
					bw.Write(biCompression);

				bw.Write(biSizeImage);
				bw.Write(biXPelsPerMeter);
				bw.Write(biYPelsPerMeter);
				bw.Write(biClrUsed);
				bw.Write(biClrImportant);
				if(bFromDIB && biBitCount==16)
				{
					bw.Write(0x7C00);
					bw.Write(0x03E0);
					bw.Write(0x001F);
				}
			}

			private const uint kBitmapInfoHeaderSize = 40;

			public uint biSize;
			public int biWidth;
			public int biHeight;
			public short biPlanes;
			public short biBitCount;
			public uint biCompression;
			public uint biSizeImage;
			public int biXPelsPerMeter;
			public int biYPelsPerMeter;
			public uint biClrUsed;
			public uint biClrImportant;
		}

		/// <summary>
		/// Returns true once the file is written and false on any exception. The target is deleted
		/// before it is recreated, so a failure after that point can leave it missing.
		/// </summary>
		public static bool SaveToFile(Image image, string fileName, short bpp)
		{

			//Note: It is better to handle IOException using try-cache block
			BinaryWriter bw = null;
			MemoryStream ms = null;
			FileStream fs = null;
			
			try
			{
				BITMAPINFOHEADER bif = new BITMAPINFOHEADER(bpp, image.Width, image.Height);
				BITMAPFILEHEADER bf = new BITMAPFILEHEADER(bif);
                //This is done to allocate Memory
				byte[] bmpOut = new byte[bf.bfSize];
				ms = new MemoryStream(bmpOut);
				bw = new BinaryWriter(ms);
				bf.Store(bw);
				// Passing false keeps the info header at 40 bytes, matching the fixed 54-byte data
				// offset.
				bif.Store(bw, false);
			
				//work done
				Bitmap bmp = (Bitmap) image;
				//source is bottom-up bitmap, so shouldbe read reversely with row
				for (int row = image.Height - 1; row >= 0 ; --row)
				{
					for (int col = 0; col < image.Width; ++col)
					{
						// ToArgb packs the color as 0xAARRGGBB. The masks and shifts pull out each
						// 8-bit channel and alpha is dropped.
						int clr = bmp.GetPixel(col,row).ToArgb();
						uint red = (byte)((clr & 0x00ff0000) >> 16); //forcing uint conversion
						uint green = (byte) ((clr & 0x0000ff00)>> 8);
						uint blue = (byte) (clr & 0x000000ff);
						if(bpp==16)
						{
							// Keeps the top 5 bits of each channel, packed red, green, blue from
							// bit 10 down. White (255, 255, 255) becomes 31, 31, 31 and then
							// 0x7FFF.
							red>>=3;green>>=3;blue>>=3;
							ushort val = (ushort)((red<<10)|(green<<5)|blue);
						
							bw.Write(val);
						}
						else
						{
							// 24-bit pixels are stored in blue, green, red order.
							bw.Write((byte) blue);
							bw.Write((byte) green);
							bw.Write((byte) red);
						}
					}
					// Uses the same padding rule as the file header so the written size matches
					// bfSize. A 3-pixel 16-bit row is 6 bytes and gets 2 zero bytes.
					for (int p = (4 - image.Width * (bpp >> 3) % 4) % 4; p > 0; --p)
						bw.Write((byte)0);
				}

				// File.Delete does not throw for a missing file, so the create always starts from
				// an empty file.
				File.Delete(fileName);
				fs = File.Create(fileName);
				fs.Write(bmpOut, 0, (int)bf.bfSize);
			}
			#region catch exception

			catch (IOException e)
			{
				string str = e.Message;
				return false;
			}
			catch
			{
				return false;
			}
			finally
			{
				// Runs on every path, including the false returns.
				if (fs != null) fs.Close();
				if (bw != null) bw.Close();
				if (ms != null) ms.Close();
			}

			#endregion
			return true;
		}


	}//end class	
	
}
