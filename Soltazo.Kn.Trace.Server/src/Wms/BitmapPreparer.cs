/*
 * Converts images into pen/background byte grids indexed [row][column], and builds, stores, loads
 * and combines those grids. Prepare thresholds each pixel by its brightest channel, then runs the
 * configured bitmap filters. Save and Load use a four-byte big-endian width/height header followed
 * by RLE-compressed rows. CreateArray and Copy let Server stitch tiles into one grid ringed by a
 * pen border.
 */
using Soltazo.Kn.Trace.Server.Cache;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;


namespace Soltazo.Kn.Trace.Server.Wms
{
	public class BitmapPreparer
	{
        private const byte PEN = 1;
        private const byte BACKGROUND = 0;

        public BitmapPreparer()
		{
		}

		/// <summary>
		/// A pixel is pen when its brightest channel is below treshold, so only dark pixels count;
		/// e.g. treshold 100 makes (90, 40, 20) pen and (120, 10, 10) background.
		/// </summary>
		public unsafe byte[][] Prepare(Bitmap b, int treshold)
		{
			// Locking as 24bpp gives three bytes per pixel, stored in blue, green, red order,
			// whatever the source format.
			BitmapData bitData = b.LockBits(new Rectangle(0, 0, b.Width, b.Height),
			   ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);

			byte[][] data = CreateArray(b.Width, b.Height, false); 

			int stride = bitData.Stride;
			int height = b.Height;
			int width = b.Width;

			byte* p = (byte*)bitData.Scan0;

			int offset = 0;
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					byte red = p[x * 3 + 2 + offset];
					byte green = p[x * 3 + 1 + offset];
					byte blue = p[x * 3 + 0 + offset];

					int max = Math.Max(Math.Max(red, green), blue);

					if (max < treshold)
					{
						data[y][x] = BitmapPreparer.PEN;
					}
					else
					{
						data[y][x] = BitmapPreparer.BACKGROUND;
					}
				}

				// Rows are padded to a multiple of four bytes, so the offset must advance by the
				// stride and not by width × 3.
				offset += stride;
			}

			b.UnlockBits(bitData);

            return BitmapFilterManager.Instance.Filter(data);
		}

        /// <summary>
        /// With withBorder the grid grows by two in each dimension. Its outermost rows and columns
        /// are always set to pen; Prepare and Load overwrite them, while CreateBitmap keeps them as
        /// a frame. A height of zero throws at data[0].
        /// </summary>
        public byte[][] CreateArray(int width, int height, bool withBorder)
        {
            if (withBorder)
            {
                width += 2;
                height += 2;
            }

            byte[][] data = new byte[height][];

            for (int i = 0; i < data.Length; i++)
            {
                data[i] = new byte[width];
            }

            // Border
            for (int i = 0; i < data[0].Length; i++)
            {
                data[0][i] = BitmapPreparer.PEN;
                data[data.Length - 1][i] = BitmapPreparer.PEN;
            }

            for (int i = 1; i < data.Length - 1; i++)
            {
                data[i][0] = BitmapPreparer.PEN;
                data[i][data[i].Length - 1] = BitmapPreparer.PEN;
            }

            return data;
        }

		public void Save(byte[][] bitData, Stream stream)
		{

			int width = bitData[0].Length;
			int height = bitData.Length;

			// Each dimension is stored as a high and a low byte, e.g. width 300 becomes 1 and 44,
			// so the format holds sizes up to 65535.
			stream.WriteByte((byte)(width / 256));
			stream.WriteByte((byte)(width % 256));
			stream.WriteByte((byte)(height / 256));
			stream.WriteByte((byte)(height % 256));

			using (RleStream ds = new RleStream(stream, CompressionMode.Compress))
			{
				for (int i = 0; i < bitData.Length; i++)
				{
					// Rows are written back to back with no separator, so Load relies on the
					// header width to split them again.
					ds.Write(bitData[i], 0, bitData[i].Length);
				}
			}
		}

		public byte[][] Load(Stream stream)
		{
			int high = stream.ReadByte();
			int low = stream.ReadByte();
			int width = high * 256 + low;

			high = stream.ReadByte();
			low = stream.ReadByte();

			int height = high * 256 + low;

			// The header sizes the array before any row is read; a stream shorter than four bytes
			// yields -1 values here.
			byte[][] ret = CreateArray(width, height, false);

			using (RleStream ds = new RleStream(stream, CompressionMode.Decompress))
			{
				for (int i = 0; i < ret.Length; i++)
				{
					// Read returns fewer bytes than asked only where the file ends early.
					if (ds.Read(ret[i], 0, ret[i].Length) < ret[i].Length)
					{
						throw new EndOfStreamException();
					}
				}
			}

			return ret;
		}

		/// <summary>
		/// Places source with its top-left cell at (left + 1, top + 1), one cell inside the border
		/// that CreateArray(withBorder: true) adds; e.g. left 256 and top 0 put source row 0 into
		/// target row 1 from column 257. A source that does not fit makes Array.Copy throw.
		/// </summary>
		public void Copy(byte[][] target, byte[][] source, int left, int top)
		{
			for (int i = 0; i < source.Length; i++)
			{
				Array.Copy(source[i], 0, target[i + top + 1], left + 1, source[i].Length);
			}
		}
	}
}
