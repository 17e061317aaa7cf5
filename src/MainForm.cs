/*
 * Builds a two-page window for judging encoded frames against their originals. On the frames page,
 * each loaded image is turned into a luma histogram once, redrawn at the current zoom, and
 * compared on demand into three labels and a difference image. On the sequences page, four sorted
 * file lists (the original and three codecs) feed one computation. Its grid, indexed by codec and
 * then metric, is kept in a field and repainted whenever either combo box changes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ImpartialAssessment
{
    /// <summary>
    /// The main window. Page "Frames" shows the luma histograms of an original and an encoded
    /// frame and compares them; page "Sequences" compares three encoded sequences with the
    /// original frame by frame and plots one metric of one codec.
    /// </summary>
    class MainForm : Form
    {
        /// <summary>
        /// Index 0 holds the original and 1 the encoded frame; Compare needs both.
        /// </summary>
        Bitmap[] frames = new Bitmap[2];
        /// <summary>
        /// Kept in step with frames and computed once per load, so a zoom change only redraws; null
        /// entries are skipped.
        /// </summary>
        Point[][] histograms = new Point[2][];
        PictureBox[] histogramBoxes = { new PictureBox(), new PictureBox() };
        PictureBox differenceBox = new PictureBox();
        /// <summary>
        /// Zoom runs from 1 to 4 and k from 1 to 255; in the tests k = 10 turns a luma difference
        /// of 6 into a difference pixel of 255 − 60 = 195.
        /// </summary>
        NumericUpDown zoomBox = new NumericUpDown(), kBox = new NumericUpDown();
        Label psnrLabel = new Label(), meanLabel = new Label(), supremumLabel = new Label();

        /// <summary>
        /// Slot 0 is the original sequence and 1 to 3 the codecs; a slot stays null until its files
        /// are picked.
        /// </summary>
        List<string>[] streams = new List<string>[4];
        /// <summary>
        /// Indexed [codec, metric] in the combo boxes' item orders; while null, the chart and the
        /// marker do nothing.
        /// </summary>
        List<Imp.P>[,] result;
        TextBox log = new TextBox();
        ComboBox codecBox = new ComboBox(), metricBox = new ComboBox();
        Panel chart = new Panel();

        public MainForm()
        {
            Text = "ImpartialAssessment";
            ClientSize = new Size(1000, 700);
            TabControl tabs = new TabControl();
            tabs.Dock = DockStyle.Fill;
            TabPage framesPage = new TabPage("Frames");
            TabPage sequences = new TabPage("Sequences");
            tabs.TabPages.Add(framesPage);
            tabs.TabPages.Add(sequences);
            Controls.Add(tabs);

            AddButton(framesPage, "Original frame...", 8, 8, delegate { LoadFrame(0); });
            AddButton(framesPage, "Encoded frame...", 136, 8, delegate { LoadFrame(1); });
            AddLabel(framesPage, "Zoom", 270, 12);
            AddNumber(framesPage, zoomBox, 310, 8, 4, 1);
            zoomBox.ValueChanged += delegate { ShowHistograms(); };
            AddLabel(framesPage, "k", 380, 12);
            AddNumber(framesPage, kBox, 400, 8, 255, 10);
            AddButton(framesPage, "Compare", 470, 8, delegate { Compare(); });
            AddScrolling(framesPage, histogramBoxes[0], 8, 40);
            AddScrolling(framesPage, histogramBoxes[1], 8, 340);
            differenceBox.SetBounds(500, 40, 480, 400);
            differenceBox.SizeMode = PictureBoxSizeMode.Zoom;
            differenceBox.BorderStyle = BorderStyle.FixedSingle;
            framesPage.Controls.Add(differenceBox);
            psnrLabel.SetBounds(500, 450, 480, 20);
            meanLabel.SetBounds(500, 475, 480, 20);
            supremumLabel.SetBounds(500, 500, 480, 20);
            framesPage.Controls.AddRange(new Control[] { psnrLabel, meanLabel, supremumLabel });

            string[] names = { "Original frames...", "Codec 1 frames...", "Codec 2 frames...", "Codec 3 frames..." };
            for (int i = 0; i < 4; i++)
            {
                // A for loop shares one variable across iterations, so without this copy every
                // button would see 4 and index past the end of streams.
                int stream = i;
                AddButton(sequences, names[i], 8 + 128 * i, 8, delegate { Pick(stream); });
            }
            AddButton(sequences, "Compute", 520, 8, delegate { Compute(); });
            // Item positions are used as indexes into result, so these orders must match how
            // time_cod_metrics fills it: supremum, mean difference, PSNR.
            codecBox.Items.AddRange(new object[] { "Codec 1", "Codec 2", "Codec 3" });
            metricBox.Items.AddRange(new object[] { "Supremum", "Mean difference", "PSNR" });
            AddChoice(sequences, codecBox, 8, 40);
            AddChoice(sequences, metricBox, 150, 40);
            chart.SetBounds(8, 72, 970, 440);
            chart.BorderStyle = BorderStyle.FixedSingle;
            chart.MouseMove += chart_MouseMove;
            sequences.Controls.Add(chart);
            log.SetBounds(8, 520, 970, 140);
            log.Multiline = true;
            log.ReadOnly = true;
            log.ScrollBars = ScrollBars.Vertical;
            sequences.Controls.Add(log);
        }

        static void AddButton(Control parent, string text, int x, int y, EventHandler click)
        {
            Button button = new Button();
            button.Text = text;
            button.SetBounds(x, y, 120, 25);
            button.Click += click;
            parent.Controls.Add(button);
        }

        static void AddLabel(Control parent, string text, int x, int y)
        {
            Label label = new Label();
            label.Text = text;
            label.Location = new Point(x, y);
            label.AutoSize = true;
            parent.Controls.Add(label);
        }

        /// <summary>
        /// Value is set after the range because NumericUpDown throws for a value outside Minimum to
        /// Maximum.
        /// </summary>
        static void AddNumber(Control parent, NumericUpDown number, int x, int y, int maximum, int value)
        {
            number.SetBounds(x, y, 60, 25);
            number.Minimum = 1;
            number.Maximum = maximum;
            number.Value = value;
            parent.Controls.Add(number);
        }

        /// <summary>
        /// The picture box grows to its image and the panel scrolls, since a histogram is at least
        /// 40 + 768 = 808 pixels wide in a 480 pixel panel.
        /// </summary>
        static void AddScrolling(Control parent, PictureBox box, int x, int y)
        {
            Panel panel = new Panel();
            panel.SetBounds(x, y, 480, 290);
            panel.AutoScroll = true;
            panel.BorderStyle = BorderStyle.FixedSingle;
            box.SizeMode = PictureBoxSizeMode.AutoSize;
            panel.Controls.Add(box);
            parent.Controls.Add(panel);
        }

        void AddChoice(Control parent, ComboBox box, int x, int y)
        {
            box.SetBounds(x, y, 135, 25);
            box.DropDownStyle = ComboBoxStyle.DropDownList;
            // The selection is set before the handler is attached, so building the window does not
            // trigger a redraw.
            box.SelectedIndex = 0;
            box.SelectedIndexChanged += delegate { DrawChart(); };
            parent.Controls.Add(box);
        }

        void LoadFrame(int frame)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                Bitmap bmp = new Bitmap(dialog.FileName);
                frames[frame] = bmp;
                histograms[frame] = Imp.histogram(Imp.toYUV(bmp), bmp.Height, bmp.Width);
                ShowHistograms();
            }
        }

        void ShowHistograms()
        {
            int zoom = (int)zoomBox.Value;
            for (int i = 0; i < 2; i++)
            {
                if (histograms[i] != null)
                {
                    // Width grows by 768 pixels per zoom step, which at zoom 2 fits 256 bars of 6
                    // pixels, as the tests check.
                    histogramBoxes[i].Image = Imp.draw_histogram(265, 40 + 768 * zoom, histograms[i], zoom);
                }
            }
        }

        void Compare()
        {
            if (frames[0] == null || frames[1] == null)
            {
                return;
            }
            // Frames of different sizes come back as all-zero metrics, so the labels then show 0
            // rather than an error.
            Imp.Metrics mtr = Imp._metrics(frames[0], frames[1], (int)kBox.Value);
            psnrLabel.Text = "PSNR: " + mtr.PSNR.ToString("0.00") + " dB";
            meanLabel.Text = "Mean difference: " + mtr.AverageOfDistribution.ToString("0.000");
            supremumLabel.Text = "Supremum: " + mtr.Supremum;
            differenceBox.Image = mtr.LinearDifference;
        }

        void Pick(int stream)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Multiselect = true;
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                // Frames of the four streams are paired by position, so order comes from an
                // ordinal sort of file names: frame10.png sorts before frame2.png because '1'
                // precedes '2'. Cancelling keeps the old list.
                streams[stream] = new List<string>(dialog.FileNames);
                streams[stream].Sort(StringComparer.Ordinal);
            }
        }

        void Compute()
        {
            // Array.IndexOf finds any unpicked slot, so all four lists are required.
            if (Array.IndexOf(streams, null) >= 0)
            {
                return;
            }
            // The call runs inside the click handler, so the window does not respond until it
            // returns; log receives one line per frame.
            result = Imp.time_cod_metrics(streams[0], streams[1], streams[2], streams[3], log);
            DrawChart();
        }

        void DrawChart()
        {
            if (result != null)
            {
                // Height is passed before width; the two selected indexes choose one series.
                chart.BackgroundImage = Imp.paint_metrics(chart.Height, chart.Width, result, codecBox.SelectedIndex, metricBox.SelectedIndex);
            }
        }

        void chart_MouseMove(object sender, MouseEventArgs e)
        {
            if (result != null)
            {
                // The marker is drawn on the panel's surface through a Graphics that is disposed
                // after each move, not into BackgroundImage.
                using (Graphics g = chart.CreateGraphics())
                {
                    // This is pixels per frame: the plot is 30 pixels narrower than the panel, and
                    // * 1.0 keeps the division in floating point, so 940 pixels over 1880 frames
                    // gives 0.5 rather than 0. The frame count comes from the first series.
                    Imp.m_move(chart, (chart.Width - 30) * 1.0 / result[0, 0].Count, e.X, new PaintEventArgs(g, chart.ClientRectangle));
                }
            }
        }
    }
}
