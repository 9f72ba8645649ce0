/*
 * Tests for the pen bitmap code. They check that Thinning reduces strokes to one pixel without
 * opening a closed ring, that BitmapPreparer.Prepare marks pen pixels by a brightness threshold,
 * and that Save and then Load give back the same rows. They also check that RleStream carries a
 * run that is longer than the buffer over to the next Read. Each test builds its own data, and the
 * tests share no state.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Soltazo.Kn.Trace.Server.Cache;
using Soltazo.Kn.Trace.Server.Trace;
using Soltazo.Kn.Trace.Server.Wms;
using Xunit;

namespace Soltazo.Kn.Trace.Server.Tests
{
    public class BitmapTests
    {
        [Fact]
        public void ThinningLeavesAClosedOnePixelRingAndKeepsLineEnds()
        {
            // a pen ring 3 px wide from 5 to 24, and a one-pixel line on row 27 from 5 to 24
            byte[][] bitmap = Enumerable.Range(0, 30).Select(i => new byte[30]).ToArray();
            // Rows and columns 5 to 24 make a square. A pixel is pen when it lies in the outer
            // three rows or columns (5–7 or 22–24), so the inside 8–21 stays empty.
            for (int y = 5; y < 25; y++)
            {
                for (int x = 5; x < 25; x++)
                {
                    bitmap[y][x] = (byte)(x < 8 || x > 21 || y < 8 || y > 21 ? 1 : 0);
                }

                // This uses the row loop variable as the column, so row 27 gets pen from column 5
                // to column 24, one pixel thick.
                bitmap[27][y] = 1;
            }

            new Thinning().Filter(bitmap);

            // The loops stop at 29 because each check also reads x + 1 and y + 1. If any 2x2 block
            // is still all pen, the stroke was not thinned to one pixel.
            for (int y = 0; y < 29; y++)
            {
                for (int x = 0; x < 29; x++)
                {
                    Assert.False(bitmap[y][x] + bitmap[y][x + 1] + bitmap[y + 1][x] + bitmap[y + 1][x + 1] == 4, "2x2 pen at " + x + "," + y);
                }
            }

            // a 4-connected fill from inside the ring must not get out
            HashSet<Point> inside = new HashSet<Point>();
            // The fill starts at (15, 15), inside the ring's empty middle. It can reach (0, 0)
            // only through a gap in the ring.
            Queue<Point> open = new Queue<Point>(new[] { new Point(15, 15) });
            while (open.Count > 0)
            {
                Point p = open.Dequeue();
                // Y < 26 keeps the fill above row 27, so the line there cannot stop the fill. Any
                // escape must then come through the ring. Adding to the set fails on a point
                // already seen, which stops the fill from revisiting points.
                if (p.X >= 0 && p.Y >= 0 && p.X < 30 && p.Y < 26 && bitmap[p.Y][p.X] == 0 && inside.Add(p))
                {
                    open.Enqueue(new Point(p.X + 1, p.Y));
                    open.Enqueue(new Point(p.X - 1, p.Y));
                    open.Enqueue(new Point(p.X, p.Y + 1));
                    open.Enqueue(new Point(p.X, p.Y - 1));
                }
            }

            Assert.DoesNotContain(new Point(0, 0), inside);
            // The two end pixels of the row 27 line, columns 5 and 24, must still be pen after
            // thinning.
            Assert.Equal(new byte[] { 1, 1 }, new[] { bitmap[27][5], bitmap[27][24] });
        }

        [Fact]
        public void PrepareMarksPenWhereTheBrightestChannelIsBelowTheThreshold()
        {
            using (Bitmap b = new Bitmap(3, 1, PixelFormat.Format24bppRgb))
            {
                b.SetPixel(0, 0, Color.FromArgb(100, 120, 90));
                b.SetPixel(1, 0, Color.FromArgb(20, 20, 200));
                b.SetPixel(2, 0, Color.FromArgb(128, 0, 0));

                // The brightest channels are 120, 200 and 128. Only 120 is below the threshold of
                // 128, so only the first pixel is pen. The third pixel shows that a value equal to
                // the threshold is not pen.
                Assert.Equal(new byte[] { 1, 0, 0 }, new BitmapPreparer().Prepare(b, 128)[0]);
            }
        }

        [Fact]
        public void SaveThenLoadGivesTheSameBitmap()
        {
            byte[][] bitmap = new byte[3][];
            // The rows hold one long run (200 ones, then 300 zeros), a repeating 1, 0, 0 pattern
            // of short runs, and a row of all zeros.
            bitmap[0] = Enumerable.Repeat((byte)1, 200).Concat(Enumerable.Repeat((byte)0, 300)).ToArray();
            bitmap[1] = Enumerable.Range(0, 500).Select(i => (byte)(i % 3 == 0 ? 1 : 0)).ToArray();
            bitmap[2] = new byte[500];

            BitmapPreparer preparer = new BitmapPreparer();
            MemoryStream stream = new MemoryStream();
            preparer.Save(bitmap, stream);
            // The stream is rewound here. Without this, Load would start reading at the end of the
            // written data.
            stream.Position = 0;

            Assert.Equal(bitmap, preparer.Load(stream));
        }

        [Fact]
        public void ARunLongerThanTheReadIsKeptForTheNextRead()
        {
            // five 1s, then four 0s
            RleStream rle = new RleStream(new MemoryStream(new byte[] { 128 + 5, 4 }), CompressionMode.Decompress);
            // The input byte 133 gives five 1s and the byte 4 gives four 0s, which is more data
            // than one 3-byte read can take.
            byte[] buffer = new byte[3];

            // The first read takes three of the five 1s.
            Assert.Equal(3, rle.Read(buffer, 0, 3));
            Assert.Equal(new byte[] { 1, 1, 1 }, buffer);
            // The second read gets the two 1s left over from the first run and then the first 0.
            // This shows that the rest of a run is kept between Read calls.
            Assert.Equal(3, rle.Read(buffer, 0, 3));
            Assert.Equal(new byte[] { 1, 1, 0 }, buffer);
        }
    }
}
