/*
 * Measures how far encoded video frames stray from their source frames, using luma only, and draws
 * the results. Frames become per-pixel YUV arrays indexed [x, y]. Their luma feeds a 256-level
 * histogram and its chart. The per-pixel luma differences between a source and an encoded frame
 * give the largest absolute difference, the mean signed difference and PSNR. One pass over lists
 * of frame files computes these three figures per frame for three encoded sets and returns them as
 * nine series, which the plotting method draws one at a time, while a separate method marks a
 * cursor position over such a plot.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ImpartialAssessment
{
    class Imp
    {
        /// <summary>
        /// Holds one pixel's components as integers: y is 0..255, while u and v are signed and are
        /// truncated toward zero by the int casts in toYUV.
        /// </summary>
        public struct YUV
        {
            public int y;
            public int u;
            public int v;
        }

        /// <summary>
        /// Reads each pixel with GetPixel and returns an array sized [width, height], so callers
        /// index it [x, y] as these loops do; the rest of this class reads only the y field.
        /// </summary>
        public  static YUV[,] toYUV(Bitmap scrn)
        {
            int h = scrn.Height;
            int w = scrn.Width;
            YUV[,] yuv =new YUV[w,h];
            for (int x = 0; x < w; x++)
            {
                for (int y = 0; y < h; y++)
                {
                    YUV temp=new YUV();
                    Color RGB = scrn.GetPixel(x, y);
                    // The luma weights sum to 1, so y stays within 0..255 and fractions are
                    // dropped. For example, pure red (255,0,0) gives 0.299·255 = 76.245, stored as
                    // 76. The sum is taken in thousandths, so that a gray level keeps its value.
                    temp.y = (299 * RGB.R + 587 * RGB.G + 114 * RGB.B) / 1000;
                    // The int cast truncates toward zero, so u lies in -111..111; for example,
                    // pure blue gives 0.436·255 = 111.18, stored as 111.
                    temp.u = (int)(-0.14713 * RGB.R - 0.28886 * RGB.G + 0.436 * RGB.B);
                    // v lies in -156..156 the same way; pure red gives 0.615·255 = 156.825, stored
                    // as 156.
                    temp.v = (int)(0.615 * RGB.R - 0.51499 * RGB.G - 0.10001 * RGB.B);
                    yuv[x, y]=temp;
                }
            }
            return yuv;
        }

        /// <summary>
        /// Returns 256 points, where X is the luma level and Y is the number of pixels at that
        /// level. heigth and width must not exceed the array's dimensions, and they must equal the
        /// frame size for every pixel to be counted. Luma from toYUV is 0..255, so each value
        /// indexes its bin directly.
        /// </summary>
        public static Point[] histogram(YUV[,] YUV, int heigth, int width)
        {
            //init classification
            Point[] temp = new Point[256];
            for (int i = 0; i < 256; i++)
            {
                // Seeding X with the level lets draw_histogram read each count by its index.
                temp[i]=new Point(i,0);
            }

            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < heigth; y++)
                {
                    int i = YUV[x, y].y;
                    temp[i].Y += 1;
                }
            }
            return temp;
        }

        /// <summary>
        /// x multiplies the bar width only, and each level gets x·3 pixels. At x=1, the
        /// 256 levels need 30 + 768 pixels of width.
        /// </summary>
        public static Image draw_histogram(int H, int W, Point[] YUV, int x)
        { 
            // The vertical axis sits 30 pixels from the left edge and the baseline 30 pixels above
            // the bottom, which leaves room for the labels.
            int H_OFFSET = 30;
            int V_OFFSET = H - 30;
            Bitmap temp = new Bitmap(W, H);
            Graphics g = Graphics.FromImage(temp);
            Pen pn = new Pen(Color.Black, 1);

            g.DrawLine(pn, H_OFFSET, 0, H_OFFSET, H);
            g.DrawLine(pn, 0, V_OFFSET, W, V_OFFSET);

            // max is the tallest bin, and proportion maps it to V_OFFSET − 2 pixels, so the
            // tallest bar just reaches the top. For example, H = 330 gives V_OFFSET = 300, and a
            // largest count of 5,960 gives 298 / 5960 = 0.05 pixels per counted pixel.
            int max = YUV[0].Y;
            for (int i = 0; i < 256; i++)
            {
                max = Math.Max(YUV[i].Y, max);
            }
            double proportion = (V_OFFSET - 2) * 1.0 / max;

            int zoomX = 3;

            Font f = new Font("Courier New", 9, FontStyle.Regular);


            // Ten gray lines split the bar area evenly. Their labels use integer division, so with
            // max = 5,960 they read 596, 1192, … 5960, and with a max below 10 they all read 0.
            int V_OFF = V_OFFSET / 10;
            for (int i = 1; i < 11; i++)
            {
                g.DrawLine(new Pen(Color.LightGray), 0, V_OFFSET - 2 - V_OFF * i, W, V_OFFSET - 2 - V_OFF * i);
                g.DrawString(Convert.ToString(max / 10 * i), f, Brushes.Black, 0, V_OFFSET - 2 - V_OFF * i);
            }

            for (int number = 0; number < 256; number++)
            {
                // Every 20th level and the last one, 255, get a gray line and a number under the
                // baseline; the number is shifted 20 pixels left so the text sits near its line.
                if (number % 20 == 0 || number == 255)
                {
                    g.DrawLine(new Pen(Color.LightGray), H_OFFSET + 1 + number * x * zoomX, 0, H_OFFSET + 1 + number * x * zoomX, H);
                    g.DrawString(number.ToString(), f, Brushes.Black, H_OFFSET - 20 + number * x * zoomX, V_OFFSET + 10);
                }

                // The cast drops the fraction, so a bin gets height only once count × proportion
                // reaches 1 pixel; at 0.05 pixels per count, a count of 19 gives height 0.
                int height_sq = (int)(YUV[number].Y * proportion);
                if (YUV[number].Y * proportion < height_sq)
                {
                    height_sq--;
                }
                // The bar's top is at V_OFFSET − 1 − height, so its bottom edge rests one pixel
                // above the baseline.
                Rectangle sq = new Rectangle(H_OFFSET + 1 + number * x * zoomX, V_OFFSET - 1 - height_sq, x * zoomX, height_sq);
                g.DrawRectangle(new Pen(Color.SaddleBrown), sq);
            }
            return temp;
        }

        /// <summary>
        /// Holds the result of comparing one source frame with one encoded frame on luma.
        /// AverageOfDistribution is the mean of source minus encoded luma, so errors of opposite
        /// sign cancel. Supremum is the largest absolute difference, and PSNR is in decibels.
        /// </summary>
        public struct Metrics
        {
            public Bitmap LinearDifference;
            public double PSNR;
            public double AverageOfDistribution;
            public double Supremum;
        }

        /// <summary>
        /// Frames of different size return only a blank difference image, with the numeric fields
        /// left at zero. k scales the differences in the image only and does not affect the
        /// numbers.
        /// </summary>
        public static Metrics _metrics(Bitmap frame_full, Bitmap frame_codec,int k)
        {
            Metrics mtr = new Metrics();
            mtr.LinearDifference = new Bitmap(frame_full.Width, frame_full.Height);
            if (frame_full.Size == frame_codec.Size)
            {
                YUV[,] YUV0 = toYUV(frame_full);
                YUV[,] YUV1 = toYUV(frame_codec);

                int width = frame_full.Width;
                int heigth = frame_full.Height;
                // Seeding from pixel (0, 0) gives Math.Max a starting value; the loop folds that
                // pixel in again with the same result.
                mtr.Supremum = Math.Abs(YUV0[0, 0].y - YUV1[0, 0].y);
                mtr.AverageOfDistribution = 0;
                double temp = 0;
                double temp2 = 0;

                for (int x = 0; x < width; x++)
                {
                    for (int y = 0; y < heigth; y++)
                    {
                        int diff = Math.Abs(YUV0[x, y].y - YUV1[x, y].y);
                        // Each difference is multiplied by k, clipped to 255 and inverted, so
                        // equal pixels stay white and larger errors are darker. With k = 4, a
                        // difference of 10 gives gray 215, and any difference of 64 or more gives
                        // black.
                        int ex = k * diff;
                        if (ex > 255)
                        {
                            ex = 255;
                        }
                        mtr.LinearDifference.SetPixel(x, y, Color.FromArgb(255 - ex, 255 - ex, 255 - ex));
                        mtr.Supremum = Math.Max(diff, mtr.Supremum);
                        // temp sums the signed differences for the mean, and temp2 sums their
                        // squares for the mean squared error.
                        temp += YUV0[x, y].y - YUV1[x, y].y;
                        temp2 += Math.Pow(YUV0[x, y].y - YUV1[x, y].y, 2);
                    }
                }

                mtr.AverageOfDistribution = temp / (width * heigth);

                // PSNR = 20·log10(255 / RMS error); a mean squared error of 100 gives RMS 10 and
                // 20·log10(25.5) ≈ 28.1 dB. Zero error would make the ratio infinite, so it gets
                // the fixed value 100.
                temp2 = temp2 / (width * heigth);
                if (temp2 > 0)
                {
                    mtr.PSNR = 20 * Math.Log10(255 / Math.Sqrt(temp2));
                }
                else
                {
                    mtr.PSNR = 100;
                }
            }
            return mtr;
        }

        /// <summary>
        /// One plot point: x is the frame index and y is the metric value for that frame.
        /// </summary>
        public struct P
        {
            public int x;
            public double y;
        }
        /// <summary>
        /// full.Count sets the number of frames, so each cod list needs at least that many paths.
        /// Each encoded frame must also be at least as large as its source, because the source's
        /// size bounds the loops. In one pass over its pixels, each source frame is compared with
        /// all three encoded versions, using the same sums as _metrics but without a difference
        /// image.
        /// </summary>
        public static List<P>[,] time_cod_metrics(List<string> full, List<string> cod1, List<string> cod2, List<string> cod3,TextBox tb )
        {
            // Holds one list of per-frame results for each encoded set, in the order cod1, cod2,
            // cod3.
            List<Metrics>[] mtr = new List<Metrics>[3];
            mtr[0]=new List<Metrics>();
            mtr[1]=new List<Metrics>();
            mtr[2]=new List<Metrics>();
            int count = full.Count;
            // The text box is cleared, then gains one progress line for each finished frame.
            tb.Text = "";
            for (int k = 0; k < count; k++)
            {
                Bitmap full1 = new Bitmap(full[k]);
                YUV[,] YUV0 = toYUV(full1);
                YUV[,] YUV1 = toYUV(new Bitmap(cod1[k]));
                YUV[,] YUV2 = toYUV(new Bitmap(cod2[k]));
                YUV[,] YUV3 = toYUV(new Bitmap(cod3[k]));
                Metrics mtr0 = new Metrics();
                Metrics mtr1 = new Metrics();
                Metrics mtr2 = new Metrics();



                int width = full1.Width;
                int heigth = full1.Height;
                double temp = 0;
                double temp2 = 0;
                double temp_1 = 0;
                double temp2_1 = 0;
                double temp_2 = 0;
                double temp2_2 = 0;

                mtr0.Supremum = Math.Abs(YUV0[0, 0].y - YUV1[0, 0].y);
                mtr1.Supremum = Math.Abs(YUV0[0, 0].y - YUV2[0, 0].y);
                mtr2.Supremum = Math.Abs(YUV0[0, 0].y - YUV3[0, 0].y);


                for (int x = 0; x < width; x++)
                {
                    for (int y = 0; y < heigth; y++)
                    {
                        int diff0 = Math.Abs(YUV0[x, y].y - YUV1[x, y].y);
                        int diff1 = Math.Abs(YUV0[x, y].y - YUV2[x, y].y);
                        int diff2 = Math.Abs(YUV0[x, y].y - YUV3[x, y].y);

                        temp += YUV0[x, y].y - YUV1[x, y].y;
                        temp2 += Math.Pow(YUV0[x, y].y - YUV1[x, y].y, 2);
                        mtr0.Supremum = Math.Max(diff0, mtr0.Supremum);

                        temp_1 += YUV0[x, y].y - YUV2[x, y].y;
                        temp2_1 += Math.Pow(YUV0[x, y].y - YUV2[x, y].y, 2);
                        mtr1.Supremum = Math.Max(diff1, mtr1.Supremum);

                        temp_2 += YUV0[x, y].y - YUV3[x, y].y;
                        temp2_2 += Math.Pow(YUV0[x, y].y - YUV3[x, y].y, 2);
                        mtr2.Supremum = Math.Max(diff2, mtr2.Supremum);
                    }
                }

                mtr0.AverageOfDistribution = temp / (width * heigth);

                mtr1.AverageOfDistribution = temp_1 / (width * heigth);

                mtr2.AverageOfDistribution = temp_2 / (width * heigth);



                // Each set follows the same PSNR rule as _metrics, including the value 100 for
                // zero error.
                temp2 = temp2 / (width * heigth);
                if (temp2 > 0)
                {
                    mtr0.PSNR = 20 * Math.Log10(255 / Math.Sqrt(temp2));
                }
                else
                {
                    mtr0.PSNR = 100;
                }

                temp2_1 = temp2_1 / (width * heigth);
                if (temp2_1 > 0)
                {
                    mtr1.PSNR = 20 * Math.Log10(255 / Math.Sqrt(temp2_1));
                }
                else
                {
                    mtr1.PSNR = 100;
                }

                temp2_2 = temp2_2 / (width * heigth);
                if (temp2_2 > 0)
                {
                    mtr2.PSNR = 20 * Math.Log10(255 / Math.Sqrt(temp2_2));
                }
                else
                {
                    mtr2.PSNR = 100;
                }

                mtr[0].Add(mtr0);
                mtr[1].Add(mtr1);
                mtr[2].Add(mtr2);

                tb.Text = tb.Text + "Frames "+ k + " successfull finished" + Environment.NewLine;
            }
            // In res[set, metric], the first index is the encoded set, and the second picks
            // Supremum (0), AverageOfDistribution (1) or PSNR (2); paint_metrics takes these two
            // indexes as pn and mtr.
            List<P>[,] res = new List<P>[3, 3];
            res[0, 0] = new List<P>();
            res[0, 1] = new List<P>();
            res[0, 2] = new List<P>();
            res[1, 0] = new List<P>();
            res[1, 1] = new List<P>();
            res[1, 2] = new List<P>();
            res[2, 0] = new List<P>();
            res[2, 1] = new List<P>();
            res[2, 2] = new List<P>();

            for (int i = 0; i < count; i++)
            {
                // point is a struct, so Add stores a copy, and reusing the variable for all nine
                // series leaves the points already added unchanged.
                P point;
                point.x = i;
                point.y = mtr[0][i].Supremum;
                res[0, 0].Add(point);
                point.y = mtr[0][i].AverageOfDistribution;
                res[0, 1].Add(point);
                point.y = mtr[0][i].PSNR;
                res[0, 2].Add(point);
                point.y = mtr[1][i].Supremum;
                res[1, 0].Add(point);
                point.y = mtr[1][i].AverageOfDistribution;
                res[1, 1].Add(point);
                point.y = mtr[1][i].PSNR;
                res[1, 2].Add(point);
                point.y = mtr[2][i].Supremum;
                res[2, 0].Add(point);
                point.y = mtr[2][i].AverageOfDistribution;
                res[2, 1].Add(point);
                point.y = mtr[2][i].PSNR;
                res[2, 2].Add(point);
            }
            return res;
        }

        /// <summary>
        /// Draws series P[pn, mtr] as a red line against frame index; an empty series throws when
        /// its first element is read.
        /// </summary>
        public static Image paint_metrics(int H, int W, List<P>[,] P, int pn, int mtr)
        {
            Bitmap temp = new Bitmap(W, H);
            Graphics g = Graphics.FromImage(temp);
            //основное окно графика
            int H_OFFSET = 40;
            int V_OFFSET = H - 30;
            // Series 1 holds signed means, so its zero line moves to mid-height, negative values
            // plot below it and the grid is mirrored.
            if (mtr == 1)
            {
                V_OFFSET = H / 2;
            }

            Pen pn1 = new Pen(Color.Black, 2);

            g.DrawLine(pn1, H_OFFSET, 0, H_OFFSET, H);
            g.DrawLine(pn1, 0, V_OFFSET, W, V_OFFSET);

            //преобразования на оси ординат
            double max = Math.Abs(P[pn, mtr][0].y);
            // max is the largest absolute value, so a single scale fits values on both sides of
            // zero.
            for (int i = 0; i < P[pn, mtr].Count; i++)
            {
                max = Math.Max(Math.Abs(P[pn, mtr][i].y), max);
            }
            // Rounding to two places keeps the top axis label short. The scale is derived from
            // this rounded value, so the curve lines up with the label. A series that rounds to 0,
            // such as the supremum of identical frames, is drawn on its axis with a scale of 1.
            max = Math.Round(max, 2);
            if (max == 0)
            {
                max = 1;
            }
            double proportion = (V_OFFSET - 5) * 1.0 / max;

            // zoomX is the number of horizontal pixels per frame, less than 1 when there are more
            // frames than pixels. 30 pixels of the width are reserved.
            double zoomX = (W - 30) * 1.0 / P[pn, mtr].Count;

            Font f = new Font("Courier New", 9, FontStyle.Regular);

            g.DrawString("0", f, Brushes.Black, H_OFFSET - 25, V_OFFSET);

            // Gray lines and labels mark max, 2/3 max and 1/3 max; because proportion comes from
            // max, the top line lands 5 pixels below the top edge.
            g.DrawLine(new Pen(Color.LightGray), 0, (float)(V_OFFSET - max * proportion), W, (float)(V_OFFSET - max * proportion));
            g.DrawLine(new Pen(Color.LightGray), 0, (float)(V_OFFSET - 2.0 * max * proportion / 3), W, (float)(V_OFFSET - 2.0 * max * proportion / 3));
            g.DrawLine(new Pen(Color.LightGray), 0, (float)(V_OFFSET - max * proportion / 3), W, (float)(V_OFFSET - max * proportion / 3));
            g.DrawString(Convert.ToString(max), f, Brushes.Black, 0, (int)(V_OFFSET - max * proportion));
            g.DrawString(Convert.ToString(Math.Round(2.0 * max / 3, 1)), f, Brushes.Black, 0, (int)(V_OFFSET - 2.0 * max * proportion / 3));
            g.DrawString(Convert.ToString(Math.Round(max / 3, 1)), f, Brushes.Black, 0, (int)(V_OFFSET - max * proportion / 3));
            if (mtr == 1)
            {
                g.DrawLine(new Pen(Color.LightGray), 0, (float)(V_OFFSET + max * proportion), W, (float)(V_OFFSET + max * proportion));
                g.DrawLine(new Pen(Color.LightGray), 0, (float)(V_OFFSET + 2.0 * max * proportion / 3), W, (float)(V_OFFSET + 2.0 * max * proportion / 3));
                g.DrawLine(new Pen(Color.LightGray), 0, (float)(V_OFFSET + max * proportion / 3), W, (float)(V_OFFSET + max * proportion / 3));
                // Labels below the axis are lifted 10 pixels so that the text stays above its
                // line.
                g.DrawString(Convert.ToString(-max), f, Brushes.Black, 0, (float)(V_OFFSET + max * proportion - 10));
                g.DrawString(Convert.ToString(Math.Round(-2.0 * max / 3, 1)), f, Brushes.Black, 0, (float)(V_OFFSET + 2.0 * max * proportion / 3 - 10));
                g.DrawString(Convert.ToString(Math.Round(-max / 3, 1)), f, Brushes.Black, 0, (float)(V_OFFSET + max * proportion / 3 - 10));
            }

            //преобразования на оси OХ
            int count = Convert.ToInt32(P[pn, mtr].Count * zoomX / 10);
            // count is the pixel spacing of ten vertical grid lines, about (W − 30) / 10, and each
            // label converts its position back to a frame number. With W = 630 and 60 frames,
            // zoomX = 10 and count = 60, so the labels read 6, 12, … 60.
            for (int i = 0; i < 10; i++)
            {
                g.DrawLine(new Pen(Color.LightGray), H_OFFSET + (i + 1) * count, H, H_OFFSET + (i + 1) * count, 0);
                g.DrawString(Convert.ToString(Math.Round((i + 1) * count / zoomX, 1)), f, Brushes.Black, H_OFFSET - 20 + (i + 1) * count, V_OFFSET + 4);
            }

            // Consecutive points are joined, so a series with a single point draws no line.
            for (int i = 0; i < P[pn, mtr].Count - 1; i++)
            {
                g.DrawLine(new Pen(Color.Red), (float)(H_OFFSET + P[pn, mtr][i].x * zoomX), (float)(V_OFFSET - P[pn, mtr][i].y * proportion), (float)(H_OFFSET + P[pn, mtr][i + 1].x * zoomX), (float)(V_OFFSET - P[pn, mtr][i + 1].y * proportion));
            }
            return temp;
        }

        /// <summary>
        /// Draws a green vertical marker at pixel x on the paint event's Graphics, labelled (x −
        /// 40) / k truncated to an integer. 40 is the left offset used by paint_metrics, so when k
        /// equals that chart's pixels per frame, the label is the frame index under x; for example,
        /// x = 140 and k = 10 give 10.
        /// </summary>
        public static void m_move(Panel pn, double k, int x, PaintEventArgs e)
        {
            pn.Refresh();
            Font f = new Font("Courier New", 9, FontStyle.Regular);
            e.Graphics.DrawLine(new Pen(Color.Green), x, 0, x, pn.Height);
            e.Graphics.DrawString(Convert.ToString((int)((x - 40) / k)), f, Brushes.Green, x, 0);
        }
    }
}
