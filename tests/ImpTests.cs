/*
 * Tests the Imp helpers on tiny synthetic bitmaps whose expected values can be worked out by hand,
 * with differences taken as original minus encoded. Single frames are checked for histogram
 * counts, bar placement and comparison metrics, including identical frames and frames of different
 * sizes. Sequences are written as PNG files and compared frame by frame. Chart and marker drawings
 * are checked by reading pixel colors.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace ImpartialAssessment
{
    public class ImpTests
    {
        // A row of gray pixels; each of these levels is its own luma.
        static Bitmap Gray(params int[] levels)
        {
            Bitmap bmp = new Bitmap(levels.Length, 1);
            for (int x = 0; x < levels.Length; x++)
            {
                bmp.SetPixel(x, 0, Color.FromArgb(levels[x], levels[x], levels[x]));
            }
            return bmp;
        }

        [Fact]
        public void Histogram_CountsLumaLevels()
        {
            Bitmap bmp = new Bitmap(2, 2);
            bmp.SetPixel(0, 0, Color.Red);
            bmp.SetPixel(1, 0, Color.Red);
            bmp.SetPixel(0, 1, Color.Black);
            bmp.SetPixel(1, 1, Color.FromArgb(0, 255, 0));
            Point[] hist = Imp.histogram(Imp.toYUV(bmp), bmp.Height, bmp.Width);
            // Both red pixels fall on level 76, black on 0, and pure green on 149.
            Assert.Equal(2, hist[76].Y);
            Assert.Equal(1, hist[0].Y);
            Assert.Equal(1, hist[149].Y);
            Assert.Equal(1, Imp.histogram(Imp.toYUV(Gray(101)), 1, 1)[101].Y);
        }

        [Fact]
        public void DrawHistogram_ZoomKeepsTallestBarInside()
        {
            Point[] hist = new Point[256];
            hist[100] = new Point(100, 50);
            // Zoom 2 needs a width of 40 + 768·2; column 633 is two pixels into the bar that
            // starts at 631.
            Bitmap img = (Bitmap)Imp.draw_histogram(100, 40 + 768 * 2, hist, 2);
            // The bar of level 100 starts at 31 + 100·6 and is 6 pixels wide; its top edge lies
            // at row 1 when it fills the plot height of 70 - 2.
            Assert.Equal(Color.SaddleBrown.ToArgb(), img.GetPixel(633, 1).ToArgb());
        }

        [Fact]
        public void Metrics_ComparesLuma()
        {
            // Differences are −6 and 30: their mean is 12, the largest magnitude is 30, and the
            // mean square is (36 + 900)/2 = 468.
            Imp.Metrics mtr = Imp._metrics(Gray(100, 100), Gray(106, 70), 10);
            Assert.Equal(12, mtr.AverageOfDistribution, 6);
            Assert.Equal(30, mtr.Supremum);
            Assert.Equal(20 * Math.Log10(255 / Math.Sqrt(468)), mtr.PSNR, 6);
            // With k = 10, the first pixel is 255 − 10·6 = 195, while 10·30 passes 255, so the
            // second pixel reads 0.
            Assert.Equal(195, mtr.LinearDifference.GetPixel(0, 0).R);
            Assert.Equal(0, mtr.LinearDifference.GetPixel(1, 0).R);
        }

        [Fact]
        public void Metrics_IdenticalAndMismatchedFrames()
        {
            // Zero error gives a PSNR of 100 instead of an infinite value.
            Assert.Equal(100, Imp._metrics(Gray(100, 70), Gray(100, 70), 10).PSNR);
            // The widths 2 and 1 differ, so every metric is 0 and the difference image keeps the
            // first frame's size.
            Imp.Metrics mtr = Imp._metrics(Gray(100, 70), Gray(100), 10);
            Assert.Equal(0, mtr.PSNR);
            Assert.Equal(0, mtr.Supremum);
            Assert.Equal(0, mtr.AverageOfDistribution);
            Assert.Equal(new Size(2, 1), mtr.LinearDifference.Size);
        }

        [Fact]
        public void TimeCodMetrics_ComparesEachFrameAndLogsALineEach()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            // Row s gives the frame levels of stream s, each frame being two pixels of that level;
            // row 0 is the original.
            int[][] levels = { new[] { 100, 100 }, new[] { 100, 100 }, new[] { 106, 100 }, new[] { 70, 70 } };
            List<string>[] streams = new List<string>[4];
            for (int s = 0; s < 4; s++)
            {
                streams[s] = new List<string>();
                for (int k = 0; k < 2; k++)
                {
                    string path = Path.Combine(dir, s + "_" + k + ".png");
                    Gray(levels[s][k], levels[s][k]).Save(path, ImageFormat.Png);
                    streams[s].Add(path);
                }
            }
            TextBox tb = new TextBox();
            List<Imp.P>[,] res = Imp.time_cod_metrics(streams[0], streams[1], streams[2], streams[3], tb);
            Directory.Delete(dir, true);

            // Results are indexed [codec, metric]; codec 1 equals the original, so its PSNR is 100
            // for both frames.
            Assert.Equal(new[] { 100.0, 100.0 }, res[0, 2].ConvertAll(p => p.y));
            // Codec 2's first frame is 106 against 100: the supremum is 6 but the mean is −6, the
            // sign of original minus encoded.
            Assert.Equal(new[] { 6.0, 0.0 }, res[1, 0].ConvertAll(p => p.y));
            Assert.Equal(new[] { -6.0, 0.0 }, res[1, 1].ConvertAll(p => p.y));
            Assert.Equal(100, res[1, 2][1].y);
            Assert.Equal(new[] { 30.0, 30.0 }, res[2, 1].ConvertAll(p => p.y));
            // Codec 3 is 30 below in every pixel, so the mean square is 900.
            Assert.Equal(20 * Math.Log10(255 / 30.0), res[2, 2][1].y, 6);
            Assert.Equal(new[] { 0, 1 }, res[2, 0].ConvertAll(p => p.x));
            // Each frame adds one log line ending in a newline.
            Assert.Equal("Frames 0 successfull finished" + Environment.NewLine + "Frames 1 successfull finished" + Environment.NewLine, tb.Text);
        }

        // One series of frame values at [codec, metric] of an otherwise empty result.
        static List<Imp.P>[,] Series(int codec, int metric, params double[] values)
        {
            // The painting tests select this one cell, so the other eight stay null.
            List<Imp.P>[,] res = new List<Imp.P>[3, 3];
            res[codec, metric] = new List<Imp.P>();
            for (int i = 0; i < values.Length; i++)
            {
                Imp.P point;
                point.x = i;
                point.y = values[i];
                res[codec, metric].Add(point);
            }
            return res;
        }

        [Fact]
        public void PaintMetrics_MeanDifferenceHasZeroAxisAtMidHeight()
        {
            // Height comes before width, so the image is 330 by 200; a signed metric's zero axis
            // sits at row 100.
            Bitmap img = (Bitmap)Imp.paint_metrics(200, 330, Series(2, 1, 2, -2, 2), 2, 1);
            Assert.Equal(new Size(330, 200), img.Size);
            Assert.Equal(Color.Black.ToArgb(), img.GetPixel(329, 100).ToArgb());
            bool redBelow = false, redAbove = false;
            for (int x = 0; x < 330; x++)
            {
                for (int y = 0; y < 200; y++)
                {
                    if (img.GetPixel(x, y).ToArgb() == Color.Red.ToArgb())
                    {
                        // Rows within 5 of the axis are ignored, so only the curve itself can show
                        // that the values 2, −2, 2 reach both sides.
                        redAbove |= y < 95;
                        redBelow |= y > 105;
                    }
                }
            }
            Assert.True(redAbove && redBelow);
        }

        [Fact]
        public void PaintMetrics_MoreFramesThanPixelsAndAllZeroSeries()
        {
            double[] ones = new double[400];
            for (int i = 0; i < ones.Length; i++)
            {
                ones[i] = 1;
            }
            // 300 pixels for 400 frames: the curve at the top of the plot still runs across it.
            Bitmap img = (Bitmap)Imp.paint_metrics(200, 330, Series(0, 0, ones), 0, 0);
            Assert.Equal(Color.Red.ToArgb(), img.GetPixel(200, 5).ToArgb());
            // Identical frames give a supremum of 0 each: the curve lies on the zero axis.
            img = (Bitmap)Imp.paint_metrics(200, 330, Series(0, 0, 0, 0, 0), 0, 0);
            Assert.Equal(Color.Red.ToArgb(), img.GetPixel(200, 170).ToArgb());
        }

        [Fact]
        public void MMove_DrawsMarkerUnderTheMouse()
        {
            // The panel is never shown; drawing goes into the bitmap through its Graphics.
            Panel pn = new Panel();
            pn.Size = new Size(200, 100);
            Bitmap bmp = new Bitmap(200, 100);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                // A step of 10 pixels per frame and a mouse at x = 100 put the marker at column
                // 100 and leave column 140 clear.
                Imp.m_move(pn, 10, 100, new PaintEventArgs(g, pn.ClientRectangle));
            }
            Assert.Equal(Color.Green.ToArgb(), bmp.GetPixel(100, 50).ToArgb());
            Assert.NotEqual(Color.Green.ToArgb(), bmp.GetPixel(140, 50).ToArgb());
            // Fewer pixels than frames, as the main window passes for a long sequence.
            using (Graphics g = Graphics.FromImage(bmp))
            {
                Imp.m_move(pn, 0.5, 150, new PaintEventArgs(g, pn.ClientRectangle));
            }
            Assert.Equal(Color.Green.ToArgb(), bmp.GetPixel(150, 50).ToArgb());
        }
    }
}
