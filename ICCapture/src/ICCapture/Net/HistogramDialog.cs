/*
 * Draws per-channel histograms of a 4-byte-per-pixel image in a fixed dialog and, in the combined
 * RGB view, shows mean, central value and deviation. UpdateData counts pixel values into fresh
 * 256-bin arrays, optionally log-scales them, swaps them into the fields and requests a repaint.
 * OnPaint then lays out one or three panels according to the mode combo box. Each panel is a
 * filled polygon (DrawHistogram), optional yellow strips for empty bins (DrawZeros), and axes with
 * labels (DrawGraph). The option controls only set flags that UpdateData and OnPaint read later,
 * while changing the mode resizes the dialog before repainting.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;

using BRARERIX.Image;
using Util;

namespace ICCapture.Net
{
    /**
     * Dialog showing the RGB (or grayscale) histogram. 
     */
    public class HistogramDialog : Form
    {
        /// <summary>
        /// Bin counts per channel, indexed by value 0–255, replaced as whole arrays by UpdateData
        /// and read by OnPaint. They start all zero, which makes OnPaint draw nothing.
        /// </summary>
        private int[] _histogramR = new int[256];
        private int[] _histogramG = new int[256];
        private int[] _histogramB = new int[256];
        /// <summary>
        /// Read by UpdateData, which log-scales the counts, and by DrawGraph for the middle axis
        /// label.
        /// </summary>
        private volatile bool _useLog = false;
        private volatile bool _drawZeros = false;
        /// <summary>
        /// Unscaled height of one panel: 90 in the three-panel RGB view and 220 otherwise,
        /// multiplied by DPI.ScalingFactor when painting.
        /// </summary>
        private volatile int _graphHeight = 220;
        /// <summary>
        /// Mirrors cboMode: 0 RGB, 1 Red, 2 Green, 3 Blue, 4 Grayscale.
        /// </summary>
        private volatile int _selectedIndex;
        private volatile int _graphWidth = 270;
        /// <summary>
        /// Value of the top axis label: the largest raw bin count times 256, taken before any log
        /// scaling.
        /// </summary>
        private volatile int _viewMax;

        public HistogramDialog()
        {
            InitializeComponent();

            LocalizationManager.Resource = Localization.ResourceManager;
            LocalizationManager.UpdateControl(this);

            // Moving the index from its initial -1 raises cboMode_SelectedIndexChanged, which
            // sizes the dialog for the three-panel RGB layout.
            this.cboMode.SelectedIndex = 0;
        }

        private void radioLinear_CheckedChanged(object sender, EventArgs e)
        {
            // Nothing is repainted here, and the counts are rescaled only by the next UpdateData
            // call.
            _useLog = false;
        }

        private void radioLog_CheckedChanged(object sender, EventArgs e)
        {
            _useLog = true;
        }

        private void chkZero_CheckedChanged(object sender, EventArgs e)
        {
            // Read on the next paint; no repaint is requested here.
            _drawZeros = chkZero.Checked;
        }

        private void cboMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            _selectedIndex = cboMode.SelectedIndex;
            switch (_selectedIndex)
            {
                case 0:
                    _graphHeight = 90;
                    // Leaves room for three panels of graph height plus 30 each, plus a 10 px
                    // margin; at scaling 1.0 that is 10 + 120 * 3 = 370.
                    this.ClientSize = new Size(this.ClientSize.Width, 10 + (int)(((_graphHeight+30) * DPI.ScalingFactor) * 3));
                    // Keeps the Close button 5 px above the new bottom edge.
                    this.cmdClose.Location = new Point(this.cmdClose.Location.X, this.ClientSize.Height - cmdClose.Size.Height - 5);
                    break;
                default:
                    _graphHeight = 220;
                    // Leaves room for one panel plus 40 for labels, which is 260 at scaling 1.0.
                    this.ClientSize = new Size(this.ClientSize.Width, (int)((_graphHeight + 40) * DPI.ScalingFactor));
                    this.cmdClose.Location = new Point(this.cmdClose.Location.X, this.ClientSize.Height - cmdClose.Size.Height - 5);
                    break;
            }
            Invalidate();
        }

        private void cmdClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Fills the histogram as one polygon whose baseline is y + 9, with bins rising upward so
        /// that a count equal to maximum reaches height pixels above it. Bin i sits at x + 10 + i /
        /// 256 * width; with width 270, bin 128 lands 135 px right of x + 10.
        /// </summary>
        private void DrawHistogram(Graphics g, int[] data, int x, int y, int width, int height, int maximum,
            Brush b)
        {

            var points = data.Select((value, index) => new PointF(x +10 +  index / 256.0f * width,
                y + 10 - 1 - value / (float)maximum * height)).ToList();
            // Two closing points on the baseline, at the right and left ends, turn the curve into
            // a closed area.
            points.Add(new PointF(x + 10 + width, y + 10 - 1));
            points.Add(new PointF(x + 10, y + 10 - 1));

            var gp = new GraphicsPath(FillMode.Winding);
            gp.AddPolygon(points.ToArray());

            g.FillPath(b, gp);
            gp.Dispose();
        }

        /// <summary>
        /// Paints a yellow column, one bin wide and the full panel height, over each bin whose
        /// count is zero. Here x and y are the panel's top-left corner, already offset by 10.
        /// </summary>
        private void DrawZeros(Graphics g, int[] data, int x, int y, int width, int height)
        {
            if (!_drawZeros)
            {
                return;
            }

            // Width of one bin, about 270 / 256 ≈ 1.05 px at scaling 1.0.
            float w = 1.0f / 256.0f * width;

           
            for (int i = 0; i < data.Length; i++)
            {
                if (data[i] == 0)
                {
                    g.FillRectangle(Brushes.Yellow, x + i / 256.0f * width, y, w, height);
                }
            }
        }

        /// <summary>
        /// Logarithm of val in base x, truncated toward zero. LogX(1000, 1.1) = 6.908 / 0.0953 ≈
        /// 72.48, giving 72, and LogX(1, 1.1) gives 0.
        /// </summary>
        private static int LogX(int val, double x)
        {
            return (int)((Math.Log(val)) / (Math.Log(x)));
        }

        /// <summary>
        /// Matches the byte order blue, green, red at the start of each 4-byte pixel.
        /// </summary>
        private struct Pixel
        {
            public byte b;
            public byte g;
            public byte r;
        }

        /// <summary>
        /// Pixel count of the last image, set by GetHistogram and used as the divisor base for the
        /// RGB statistics.
        /// </summary>
        private volatile int _imgSize;

        /// <summary>
        /// Adds each pixel's blue, green and red bytes to the given arrays, which must be zeroed
        /// beforehand because they are only incremented. Rows start stride bytes apart, so row
        /// padding is skipped, and the fourth byte of each pixel is ignored.
        /// </summary>
        private unsafe void GetHistogram(byte* srcPtr, int width, int height, int stride,
            int[] r, int[] g, int[] b)
        {
            Pixel pixel = new Pixel {r = 0, g = 0, b = 0};

            _imgSize = width * height;

            for (int y = 0; y < height; y++)
            {
                var row = srcPtr + stride*y;
                for (int x = 0; x < width; x++)
                {
                    var pixel_ptr = (Pixel*)(row + x * 4);
                    pixel = *pixel_ptr;

                    b[pixel.b]++;
                    g[pixel.g]++;
                    r[pixel.r]++;
                }
            }

        }

        /// <summary>
        /// Statistics computed in OnPaint for the RGB view only.
        /// </summary>
        private long _mean = 0;
        private volatile int _centralValue = 0;
        private long _deviation = 0;

        public unsafe void UpdateData(ImageDescriptor img)
        {
            int[] r = new int[256];
            int[] g = new int[256];
            int[] b = new int[256];

            // The image data stays locked read-only only while counting; the using block releases
            // it before any scaling.
            using (var imageData = img.GetImageData(ImageLockMode.ReadOnly, false))
            {
                var ptr = (byte*)imageData.Scan0.ToPointer();
                GetHistogram(ptr, img.Width, img.Height, imageData.Stride, r, g, b);
            }

            // In Grayscale mode the label comes from per-bin weighted sums of the three channel
            // counts (0.299, 0.587, 0.114) rather than from the largest single channel.
            if (_selectedIndex == 4)
            {
                var vals = b.Select((value, index) =>
                    (int)(r[index] * 0.299f + g[index] * 0.587f + b[index] * 0.114f))
                    .ToArray();
                _viewMax = vals.Max() * 256;
            }
            else
            {
                _viewMax = Math.Max(Math.Max(g.Max(), r.Max()), b.Max()) * 256;
            }
            
            // Each positive count becomes its base-1.1 logarithm; for example, 10 becomes 24
            // (2.303 / 0.0953 ≈ 24.2). Zero counts stay 0, and a count of 1 also becomes 0.
            if (_useLog)
            {
                for (int i = 0; i < r.Length; i++)
                {
                    if (r[i] > 0)
                    {
                        r[i] = LogX(r[i], 1.1);
                    }

                    if (g[i] > 0)
                    {
                        g[i] = LogX(g[i], 1.1);
                    }

                    if (b[i] > 0)
                    {
                        b[i] = LogX(b[i], 1.1);
                    }
                }
            }

            // Fresh arrays are swapped in whole, once scaled, so a paint never sees a half-filled
            // or half-scaled histogram, only the old one or the new one.
            _histogramR = r;
            _histogramG = g;
            _histogramB = b;
            Invalidate();
        }

        /// <summary>
        /// Draws the axes of one panel whose top-left corner is (x, y). The Y axis gets ticks at
        /// its top and middle, labelled with _viewMax and its half, and the X axis gets labels 0,
        /// 127 and 255 at its left, middle and right.
        /// </summary>
        private void DrawGraph(Graphics g, int x, int y, int width, int height, int maximum)
        {
            // Y axis
            g.DrawLine(Pens.Black, x, y, x, y + height + 5);

            // X axis
            g.DrawLine(Pens.Black, x - 5, y + height - 1, x + width + 5, y + height - 1);

            g.DrawLine(Pens.Black, x-2, y-1, x+2, y-1);
            g.DrawLine(Pens.Black, x - 2, y - 1+height/2, x + 2, y - 1+height/2);

            // The label is right-aligned 2 px left of the axis.
            string text = this._viewMax.ToString();
            
            Font ft = new Font("Arial", 7);
            SizeF size = g.MeasureString(text, ft);
            g.DrawString(text, ft, Brushes.Black, new PointF(x-2-size.Width, y-5));
            
            // When the log scale is on, the middle label shows the log of half the top value.
            if (_useLog)
            {
                text = LogX(_viewMax / 2, 1.1).ToString();
            }
            else
            {
                text = (_viewMax / 2).ToString();
            }
            size = g.MeasureString(text, ft);
            g.DrawString(text, ft, Brushes.Black, new PointF(x-2-size.Width, y-5+height/2));


            DrawString(g, ft, "0", x, y+height);
            DrawString(g, ft, "127", x+width/2, y+height);
            g.DrawLine(Pens.Black, x + width / 2, y + height, x + width / 2, y + height + 5);
            DrawString(g, ft, "255", x + width, y + height);
            g.DrawLine(Pens.Black, x + width, y + height, x + width, y + height + 5);
            ft.Dispose();
        }

        /// <summary>
        /// Draws text centred horizontally on x and 6 px below y.
        /// </summary>
        private void DrawString(Graphics g, Font f, string text, float x, float y)
        {
            var size = g.MeasureString(text, f);
            g.DrawString(text, f, Brushes.Black, new PointF(x - size.Width/2, y + 6));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            
            // One maximum across all three channels, so the panels share a vertical scale; it uses
            // the stored counts, which may be log-scaled.
            int maximum = Math.Max(Math.Max(_histogramG.Max(), _histogramR.Max()), _histogramB.Max());

            // With no data yet or an all-zero histogram nothing is drawn, which also keeps the
            // total count below from being zero.
            if (maximum == 0)
            {
                return;
            }

            int graphWidth = _graphWidth, graphHeight = _graphHeight;
            int graphX = 40, graphY = 0;

            graphX = (int)(graphX * DPI.ScalingFactor);
            graphY = (int)(graphY * DPI.ScalingFactor);
            graphWidth = (int)(graphWidth * DPI.ScalingFactor);
            graphHeight = (int)(graphHeight * DPI.ScalingFactor);

            switch (_selectedIndex)
            {
                case 0:
                    DrawHistogram(e.Graphics, _histogramR, graphX, graphY + graphHeight, graphWidth, graphHeight, maximum, Brushes.Red);
                    DrawZeros(e.Graphics, _histogramR, graphX + 10, graphY+10, graphWidth, graphHeight);
                    DrawGraph(e.Graphics, graphX + 10, graphY+10, graphWidth, graphHeight, maximum);
                    // Each lower panel is shifted by one graph height plus a scaled 30 px gap, so
                    // panel k (0 to 2) has its top at k * (graphHeight + 30 * scale) + 10.
                    graphY = graphY + (int)(30 * DPI.ScalingFactor);
                    DrawHistogram(e.Graphics, _histogramG, graphX, graphY + graphHeight*2, graphWidth, graphHeight, maximum, Brushes.Green);
                    DrawZeros(e.Graphics, _histogramG, graphX + 10, graphY + 10 + graphHeight, graphWidth, graphHeight);
                    DrawGraph(e.Graphics, graphX + 10, graphY + 10 + graphHeight, graphWidth, graphHeight, maximum);
                    graphY = graphY + (int)(30 * DPI.ScalingFactor);
                    DrawHistogram(e.Graphics, _histogramB, graphX, graphY + graphHeight*3, graphWidth, graphHeight, maximum, Brushes.Blue);
                    DrawZeros(e.Graphics, _histogramB, graphX + 10, graphY + 10 + 2*graphHeight, graphWidth, graphHeight);
                    DrawGraph(e.Graphics, graphX + 10, graphY + 10 + graphHeight*2, graphWidth, graphHeight, maximum);

                    // Mean over all three channels together: the sum of value times count divided
                    // by the total count, in integer arithmetic.
                    _mean = 0;
                    int count = 0;
                    for (int i = 0; i < 256; i++)
                    {
                        count += (_histogramR[i] + _histogramG[i] + _histogramB[i]);
                        _mean += i * (_histogramR[i]);
                        _mean += i * (_histogramG[i]);
                        _mean += i * (_histogramB[i]);

                        // Half of all samples, three per pixel; the loop keeps the last value at
                        // which the running count is still below that half. With 300 samples and
                        // running counts of 140 at value 99 and 160 at value 100, the result is
                        // 99.
                        if(_imgSize * 3 / 2 > count) _centralValue = i;
                    }
                    _mean /= count;

                    // Mean absolute distance from the mean, divided by three samples per pixel and
                    // truncated.
                    _deviation = 0;
                    for (int i = 0; i < 256; i++)
                    {
                        _deviation += Math.Abs(_mean - i) * (_histogramR[i]);
                        _deviation += Math.Abs(_mean - i) * (_histogramG[i]);
                        _deviation += Math.Abs(_mean - i) * (_histogramB[i]);
                    }
                    _deviation /= _imgSize * 3;

                    // These labels sit in grpInfo, which InitializeComponent creates hidden.
                    lblMean.Text = _mean.ToString();
                    lblCentralValue.Text = _centralValue.ToString();
                    lblDeviation.Text = _deviation.ToString();
                    break;
                case 1:
                    DrawHistogram(e.Graphics, _histogramR, graphX, graphY + graphHeight, graphWidth, graphHeight, maximum, Brushes.Red);
                    DrawZeros(e.Graphics, _histogramR, graphX + 10, 10, graphWidth, graphHeight);
                    DrawGraph(e.Graphics, graphX + 10, graphY + 10, graphWidth, graphHeight, maximum);
                    break;
                case 2:
                    DrawHistogram(e.Graphics, _histogramG, graphX, graphY +  graphHeight, graphWidth, graphHeight, maximum, Brushes.Green);
                    DrawZeros(e.Graphics, _histogramG, graphX + 10, 10, graphWidth, graphHeight);
                    DrawGraph(e.Graphics, graphX + 10, graphY + 10, graphWidth, graphHeight, maximum);
                    break;
                case 3:
                    DrawHistogram(e.Graphics, _histogramB, graphX, graphY + graphHeight, graphWidth, graphHeight, maximum, Brushes.Blue);
                    DrawZeros(e.Graphics, _histogramB, graphX + 10, 10, graphWidth, graphHeight);
                    DrawGraph(e.Graphics, graphX + 10, graphY + 10, graphWidth, graphHeight, maximum);
                    break;
                case 4:
                    // Gray counts are rebuilt on every paint from the stored channel counts, with
                    // their own maximum so the gray curve fills the panel height.
                    var vals = _histogramB.Select((value, index) =>
                        (int)(_histogramR[index] * 0.299f + _histogramG[index] * 0.587f + _histogramB[index] * 0.114f))
                        .ToArray();
                    maximum = vals.Max();
                    DrawHistogram(e.Graphics, vals, graphX, graphY + graphHeight, graphWidth, graphHeight, maximum, Brushes.Gray);
                    DrawZeros(e.Graphics, vals, graphX + 10, 10, graphWidth, graphHeight);
                    DrawGraph(e.Graphics, graphX + 10, graphY + 10, graphWidth, graphHeight, maximum);
                    break;
            }

            
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.GroupBox grpScale;
        private System.Windows.Forms.RadioButton radioLog;
        private System.Windows.Forms.RadioButton radioLinear;
        private System.Windows.Forms.Button cmdClose;
        private System.Windows.Forms.CheckBox chkZero;
        private ComboBox cboMode;
        private GroupBox grpInfo;
        private Label lblCentralValueTxt;
        private Label lblDeviationTxt;
        private Label lblMeanTxt;
        private Label lblCentralValue;
        private Label lblDeviation;
        private Label lblMean;

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.grpScale = new System.Windows.Forms.GroupBox();
            this.radioLog = new System.Windows.Forms.RadioButton();
            this.radioLinear = new System.Windows.Forms.RadioButton();
            this.cmdClose = new System.Windows.Forms.Button();
            this.chkZero = new System.Windows.Forms.CheckBox();
            this.cboMode = new System.Windows.Forms.ComboBox();
            this.grpInfo = new System.Windows.Forms.GroupBox();
            this.lblCentralValue = new System.Windows.Forms.Label();
            this.lblDeviation = new System.Windows.Forms.Label();
            this.lblMean = new System.Windows.Forms.Label();
            this.lblCentralValueTxt = new System.Windows.Forms.Label();
            this.lblDeviationTxt = new System.Windows.Forms.Label();
            this.lblMeanTxt = new System.Windows.Forms.Label();
            this.grpScale.SuspendLayout();
            this.grpInfo.SuspendLayout();
            this.SuspendLayout();
            // 
            // grpScale
            // 
            this.grpScale.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.grpScale.Controls.Add(this.radioLog);
            this.grpScale.Controls.Add(this.radioLinear);
            this.grpScale.Location = new System.Drawing.Point(340, 62);
            this.grpScale.Name = "grpScale";
            this.grpScale.Size = new System.Drawing.Size(156, 74);
            this.grpScale.TabIndex = 10;
            this.grpScale.TabStop = false;
            this.grpScale.Text = "Scale";
            // 
            // radioLog
            // 
            this.radioLog.AutoSize = true;
            this.radioLog.Location = new System.Drawing.Point(6, 42);
            this.radioLog.Name = "radioLog";
            this.radioLog.Size = new System.Drawing.Size(79, 17);
            this.radioLog.TabIndex = 1;
            this.radioLog.Text = "Logarithmic";
            this.radioLog.UseVisualStyleBackColor = true;
            this.radioLog.CheckedChanged += new System.EventHandler(this.radioLog_CheckedChanged);
            // 
            // radioLinear
            // 
            this.radioLinear.AutoSize = true;
            this.radioLinear.Checked = true;
            this.radioLinear.Location = new System.Drawing.Point(6, 19);
            this.radioLinear.Name = "radioLinear";
            this.radioLinear.Size = new System.Drawing.Size(54, 17);
            this.radioLinear.TabIndex = 0;
            this.radioLinear.TabStop = true;
            this.radioLinear.Text = "Linear";
            this.radioLinear.UseVisualStyleBackColor = true;
            this.radioLinear.CheckedChanged += new System.EventHandler(this.radioLinear_CheckedChanged);
            // 
            // cmdClose
            // 
            this.cmdClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdClose.Location = new System.Drawing.Point(421, 250);
            this.cmdClose.Name = "cmdClose";
            this.cmdClose.Size = new System.Drawing.Size(75, 23);
            this.cmdClose.TabIndex = 9;
            this.cmdClose.Text = "Close";
            this.cmdClose.UseVisualStyleBackColor = true;
            this.cmdClose.Visible = false;
            this.cmdClose.Click += new System.EventHandler(this.cmdClose_Click);
            // 
            // chkZero
            // 
            this.chkZero.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.chkZero.AutoSize = true;
            this.chkZero.Location = new System.Drawing.Point(399, 39);
            this.chkZero.Name = "chkZero";
            this.chkZero.Size = new System.Drawing.Size(97, 17);
            this.chkZero.TabIndex = 8;
            this.chkZero.Text = "Visualize Zeros";
            this.chkZero.UseVisualStyleBackColor = true;
            this.chkZero.CheckedChanged += new System.EventHandler(this.chkZero_CheckedChanged);
            // 
            // cboMode
            // 
            this.cboMode.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cboMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboMode.FormattingEnabled = true;
            this.cboMode.Items.AddRange(new object[] {
            "RGB",
            "Red",
            "Green",
            "Blue",
            "Grayscale"});
            this.cboMode.Location = new System.Drawing.Point(340, 12);
            this.cboMode.Name = "cboMode";
            this.cboMode.Size = new System.Drawing.Size(156, 21);
            this.cboMode.TabIndex = 7;
            this.cboMode.SelectedIndexChanged += new System.EventHandler(this.cboMode_SelectedIndexChanged);
            // 
            // grpInfo
            // 
            this.grpInfo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.grpInfo.Controls.Add(this.lblCentralValue);
            this.grpInfo.Controls.Add(this.lblDeviation);
            this.grpInfo.Controls.Add(this.lblMean);
            this.grpInfo.Controls.Add(this.lblCentralValueTxt);
            this.grpInfo.Controls.Add(this.lblDeviationTxt);
            this.grpInfo.Controls.Add(this.lblMeanTxt);
            this.grpInfo.Location = new System.Drawing.Point(339, 142);
            this.grpInfo.Name = "grpInfo";
            this.grpInfo.Size = new System.Drawing.Size(157, 102);
            this.grpInfo.TabIndex = 11;
            this.grpInfo.TabStop = false;
            this.grpInfo.Text = "Info";
            this.grpInfo.Visible = false;
            // 
            // lblCentralValue
            // 
            this.lblCentralValue.AutoSize = true;
            this.lblCentralValue.Location = new System.Drawing.Point(85, 73);
            this.lblCentralValue.Name = "lblCentralValue";
            this.lblCentralValue.Size = new System.Drawing.Size(35, 13);
            this.lblCentralValue.TabIndex = 5;
            this.lblCentralValue.Text = "label6";
            // 
            // lblDeviation
            // 
            this.lblDeviation.AutoSize = true;
            this.lblDeviation.Location = new System.Drawing.Point(67, 49);
            this.lblDeviation.Name = "lblDeviation";
            this.lblDeviation.Size = new System.Drawing.Size(35, 13);
            this.lblDeviation.TabIndex = 4;
            this.lblDeviation.Text = "label5";
            // 
            // lblMean
            // 
            this.lblMean.AutoSize = true;
            this.lblMean.Location = new System.Drawing.Point(49, 26);
            this.lblMean.Name = "lblMean";
            this.lblMean.Size = new System.Drawing.Size(35, 13);
            this.lblMean.TabIndex = 3;
            this.lblMean.Text = "label4";
            // 
            // lblCentralValueTxt
            // 
            this.lblCentralValueTxt.AutoSize = true;
            this.lblCentralValueTxt.Location = new System.Drawing.Point(6, 73);
            this.lblCentralValueTxt.Name = "lblCentralValueTxt";
            this.lblCentralValueTxt.Size = new System.Drawing.Size(73, 13);
            this.lblCentralValueTxt.TabIndex = 2;
            this.lblCentralValueTxt.Text = "Central Value:";
            // 
            // lblDeviationTxt
            // 
            this.lblDeviationTxt.AutoSize = true;
            this.lblDeviationTxt.Location = new System.Drawing.Point(6, 49);
            this.lblDeviationTxt.Name = "lblDeviationTxt";
            this.lblDeviationTxt.Size = new System.Drawing.Size(55, 13);
            this.lblDeviationTxt.TabIndex = 1;
            this.lblDeviationTxt.Text = "Deviation:";
            // 
            // lblMeanTxt
            // 
            this.lblMeanTxt.AutoSize = true;
            this.lblMeanTxt.Location = new System.Drawing.Point(6, 26);
            this.lblMeanTxt.Name = "lblMeanTxt";
            this.lblMeanTxt.Size = new System.Drawing.Size(37, 13);
            this.lblMeanTxt.TabIndex = 0;
            this.lblMeanTxt.Text = "Mean:";
            // 
            // HistogramDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(508, 283);
            this.Controls.Add(this.grpInfo);
            this.Controls.Add(this.grpScale);
            this.Controls.Add(this.cmdClose);
            this.Controls.Add(this.chkZero);
            this.Controls.Add(this.cboMode);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "HistogramDialog";
            this.ShowIcon = false;
            this.Text = "Histogram";
            this.grpScale.ResumeLayout(false);
            this.grpScale.PerformLayout();
            this.grpInfo.ResumeLayout(false);
            this.grpInfo.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
