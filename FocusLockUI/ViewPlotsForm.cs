/*
 * Shows focus-lock readings from a SharpLockLibrary in a window, as text labels and as two charts:
 * focuser position, and current, average, maximum and minimum relative roundness. The
 * library-taking constructor moves the library's series into the form's charts. After that,
 * updateFocusLockValues pulls fresh values on each call and rebuilds the charts from the library's
 * history arrays when the frame number changes. The FrameNumber label's text also records the last
 * plotted frame. A user close only hides the window, so the same instance and its charts can be
 * shown again, and the clear button empties both the library's history and the chart points.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using SharpLock;
using System.Drawing;

namespace FocusLockUI
{
    internal class ViewPlotsForm : Form
    {
        /// <summary>
        /// The library last passed in; it stays null until a constructor or update supplies one,
        /// and the clear button does nothing while it is null.
        /// </summary>
        private SharpLockLibrary sharpLockLibrary;

        /// <summary>
        /// These five arrays are replaced on every redraw with whatever the library's getters
        /// return, and are read only up to the library's history index.
        /// </summary>
        private int[] FocuserPositionHistory;
        private double[] RelativeRoundnessHistory;
        private double[] AverageRelativeRoundnessHistory;
        private double[] RelativeRoundnessMaxLimitHistory;
        private double[] RelativeRoundnessMinLimitHistory;

        private System.ComponentModel.IContainer components;
        private GroupBox RoundnessBox;
        private Label Angle;
        private Label Average;
        private Label Current;
        private Label label8;
        private Label label6;
        private Label AbsoluteAngle;
        private Label RelativeAngle;
        private Label Percent4;
        private Label Percent3;
        private Label AverageAbsolute;
        private Label AverageRelative;
        private Label Percent1;
        private Label Percent2;
        private Label CurrentAbsolute;
        private Label CurrentRelative;
        private Label Absolute;
        private Label Relative;
        private Label FrameNumber;
        private Label FrameNumberLabel;
        private Label SNR;
        private Label SNRLabel;
        private Chart PositionGraph;
        private Chart FocusLockPlot;
        private Button ClearPlots;

        /// <summary>
        /// InitializeComponent is not called here, so every control and chart field stays null;
        /// only the library-taking constructor builds the form's controls.
        /// </summary>
        internal ViewPlotsForm()
        {
        }

        /// <summary>
        /// Copies the library's series, with their names and styling, into the charts and then
        /// empties their points. The update code looks up "Position", "Current", "Average",
        /// "Maximum" and "Minimum" by name, so those plots must supply series with those names.
        /// </summary>
        internal ViewPlotsForm(SharpLockLibrary library)
        {
            // This must run first, because the charts that the series are added to are created
            // inside it.
            InitializeComponent();
            sharpLockLibrary = library;

           // The designer adds no series, so after this clear the charts hold only the library's
           // series.
           PositionGraph.Series.Clear();
           FocusLockPlot.Series.Clear();

            // A chart series belongs to one chart at a time, so adding these may fail if the
            // library's plot still holds them.
            foreach (var series in sharpLockLibrary.getPositionPlot().Series)
            {
                PositionGraph.Series.Add(series);
                
            }

            foreach (var series in sharpLockLibrary.getRelativeRoundnessPlot().Series)
            {
                FocusLockPlot.Series.Add(series);
            }

            // Makes both charts recompute their automatic axis ranges for the newly attached
            // series.
            PositionGraph.ResetAutoValues();
            FocusLockPlot.ResetAutoValues();

            // Points are cleared only after the series are added, so the window starts with empty
            // plots even if the library's series held data.
            foreach (var series in PositionGraph.Series)
            {
                series.Points.Clear();
            }

            foreach (var series in FocusLockPlot.Series)
            {
                series.Points.Clear();
            }
        }
        /// <summary>
        /// Refreshes the labels on every call, but redraws the charts only when the displayed frame
        /// number changes. A null library leaves everything as shown.
        /// </summary>
        internal void updateFocusLockValues(SharpLockLibrary sharplock)
        {
            sharpLockLibrary = sharplock;
            // The null argument is stored before this check, so the clear button also does nothing
            // until a non-null library arrives.
            if (sharpLockLibrary != null)
            {
                try
                {
                    // The "0.00" format rounds to two decimals, so 12.3456 shows as "12.35". The
                    // percent and degree signs are separate fixed labels beside these values.
                    CurrentRelative.Text = (sharpLockLibrary.getRelativeRoundness()).ToString("0.00");
                    CurrentAbsolute.Text = sharpLockLibrary.getAbsoluteRoundness().ToString("0.00");

                    AverageRelative.Text = sharpLockLibrary.getAverageRelativeRoundness().ToString("0.00");
                    AverageAbsolute.Text = sharpLockLibrary.getAverageAbsoluteRoundness().ToString("0.00");

                    RelativeAngle.Text = sharpLockLibrary.getReferenceRelativeRoundnessAngle().ToString("0.00");
                    AbsoluteAngle.Text = sharpLockLibrary.getMajorAngle().ToString("0.00");

                    SNR.Text = sharpLockLibrary.getSNR().ToString("0.00");

                    //Plotting
                    if (FrameNumber.Text != sharpLockLibrary.getFrameNumberDisplay().ToString())
                    {
                        // Each redraw rebuilds the series from the full history rather than
                        // appending, so the charts always mirror the library's arrays.
                        PositionGraph.Series["Position"].Points.Clear();
                        FocusLockPlot.Series["Current"].Points.Clear();
                        FocusLockPlot.Series["Average"].Points.Clear();
                        FocusLockPlot.Series["Maximum"].Points.Clear();
                        FocusLockPlot.Series["Minimum"].Points.Clear();

                        // Each history getter is called once per redraw, and the arrays it returns
                        // are indexed below without a length check.
                        FocuserPositionHistory = sharpLockLibrary.getFocuserPositionHistory();
                        RelativeRoundnessHistory = sharpLockLibrary.getRelativeRoundnessHistory();
                        AverageRelativeRoundnessHistory = sharpLockLibrary.getAverageRelativeRoundnessHistory();
                        RelativeRoundnessMaxLimitHistory = sharpLockLibrary.getRelativeRoundnessMaxLimitHistory();
                        RelativeRoundnessMinLimitHistory = sharpLockLibrary.getRelativeRoundnessMinLimitHistory();
                                              
                        // The history index bounds all five arrays, which must each hold at least
                        // that many entries. With an index of 3, indices 0 to 2 are plotted, and
                        // an index of 0 leaves the charts empty.
                        for (int i = 0; i < sharpLockLibrary.getHistoryIndex(); i++)
                        {
                            // AddY supplies no X value, so the points are laid out by order in the
                            // history and not by the actual frame number.
                            PositionGraph.Series["Position"].Points.AddY(FocuserPositionHistory[i]);

                            FocusLockPlot.Series["Current"].Points.AddY(RelativeRoundnessHistory[i]);
                            FocusLockPlot.Series["Average"].Points.AddY(AverageRelativeRoundnessHistory[i]);
                            FocusLockPlot.Series["Maximum"].Points.AddY(RelativeRoundnessMaxLimitHistory[i]);
                            FocusLockPlot.Series["Minimum"].Points.AddY(RelativeRoundnessMinLimitHistory[i]);
                        }

                        // The Y axes do not start from zero, so after this reset each chart's
                        // scale follows the range of the data just plotted.
                        PositionGraph.ResetAutoValues();
                        FocusLockPlot.ResetAutoValues();

                        // This is set only after plotting succeeds. If an exception occurs first,
                        // the next call retries the same frame.
                        FrameNumber.Text = sharpLockLibrary.getFrameNumberDisplay().ToString();
                    }
                }
                catch(Exception ex)
                {
                    // The error covers any exception from the library getters, from a series name
                    // the chart does not hold, or from the history indexing. MessageBox.Show is
                    // modal, so the caller waits until the user dismisses it, and the same error
                    // is also written to the event log.
                    System.Windows.Forms.MessageBox.Show("FocusLock error\n" + ex);
                    Jalrobex.EventLogger.LogMessage("FocusLock error\n" + ex + "\n" + ex.Message, TraceLevel.Error);
                }
            }

        }

        /// <summary>
        /// OnClosing
        /// </summary>
        /// <param name="e"> Form closing event </param>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Application exit and Windows shutdown close the form; a close by the user hides it.
            base.OnFormClosing(e);
            // Returning before the hide keeps the close uncancelled, so the form really closes.
            if (e.CloseReason != CloseReason.UserClosing)
                return;

            // Hide instead of closing
            this.Hide();

            // Cancel the close
            e.Cancel = true;
        }

        /// <summary>
        /// Clear out the plots
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ClearPlots_Click(object sender, EventArgs e)
        {
            // Clears the library's stored history as well as the chart points, so the next redraw
            // does not bring the old points back.
            if (sharpLockLibrary != null)
            {
                sharpLockLibrary.ClearPlots();

                foreach (var series in PositionGraph.Series)
                {
                    series.Points.Clear();
                }

                foreach (var series in FocusLockPlot.Series)
                {
                    series.Points.Clear();
                }
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed</param>
        protected override void Dispose(bool disposing)
        {
            // components is set only by designer-generated containers; the base call disposes the
            // child controls, including both charts.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a group box of value labels, two charts and the clear button, whose click is
        /// wired to ClearPlots_Click. Each chart gets one chart area, a legend and a left-docked
        /// title but no series, so the series come only from the constructor. Layout and chart
        /// initialization are suspended while the controls are configured and are resumed at the
        /// end.
        /// </summary>
        private void InitializeComponent()
        {
            ChartArea positionChartArea = new ChartArea();
            Legend positionLegend = new Legend();
            Title positionTitle = new Title();
            ChartArea roundnessChartArea = new ChartArea();
            Legend roundnessLegend = new Legend();
            Title roundnessTitle = new Title();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ViewPlotsForm));
            this.RoundnessBox = new GroupBox();
            this.FrameNumber = new Label();
            this.FrameNumberLabel = new Label();
            this.SNR = new Label();
            this.SNRLabel = new Label();
            this.Angle = new Label();
            this.Average = new Label();
            this.Current = new Label();
            this.label8 = new Label();
            this.label6 = new Label();
            this.AbsoluteAngle = new Label();
            this.RelativeAngle = new Label();
            this.Percent4 = new Label();
            this.Percent3 = new Label();
            this.AverageAbsolute = new Label();
            this.AverageRelative = new Label();
            this.Percent1 = new Label();
            this.Percent2 = new Label();
            this.CurrentAbsolute = new Label();
            this.CurrentRelative = new Label();
            this.Absolute = new Label();
            this.Relative = new Label();
            this.PositionGraph = new Chart();
            this.FocusLockPlot = new Chart();
            this.ClearPlots = new Button();
            this.RoundnessBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PositionGraph)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.FocusLockPlot)).BeginInit();
            this.SuspendLayout();
            // 
            // RoundnessBox
            // 
            this.RoundnessBox.Controls.Add(this.FrameNumber);
            this.RoundnessBox.Controls.Add(this.FrameNumberLabel);
            this.RoundnessBox.Controls.Add(this.SNR);
            this.RoundnessBox.Controls.Add(this.SNRLabel);
            this.RoundnessBox.Controls.Add(this.Angle);
            this.RoundnessBox.Controls.Add(this.Average);
            this.RoundnessBox.Controls.Add(this.Current);
            this.RoundnessBox.Controls.Add(this.label8);
            this.RoundnessBox.Controls.Add(this.label6);
            this.RoundnessBox.Controls.Add(this.AbsoluteAngle);
            this.RoundnessBox.Controls.Add(this.RelativeAngle);
            this.RoundnessBox.Controls.Add(this.Percent4);
            this.RoundnessBox.Controls.Add(this.Percent3);
            this.RoundnessBox.Controls.Add(this.AverageAbsolute);
            this.RoundnessBox.Controls.Add(this.AverageRelative);
            this.RoundnessBox.Controls.Add(this.Percent1);
            this.RoundnessBox.Controls.Add(this.Percent2);
            this.RoundnessBox.Controls.Add(this.CurrentAbsolute);
            this.RoundnessBox.Controls.Add(this.CurrentRelative);
            this.RoundnessBox.Controls.Add(this.Absolute);
            this.RoundnessBox.Controls.Add(this.Relative);
            this.RoundnessBox.Location = new Point(10, 13);
            this.RoundnessBox.Name = "RoundnessBox";
            this.RoundnessBox.Size = new Size(429, 107);
            this.RoundnessBox.TabIndex = 16;
            this.RoundnessBox.TabStop = false;
            this.RoundnessBox.Text = "Roundness Report";
            // 
            // FrameNumber
            // 
            this.FrameNumber.AutoSize = true;
            this.FrameNumber.Location = new Point(352, 78);
            this.FrameNumber.Name = "FrameNumber";
            this.FrameNumber.Size = new Size(28, 14);
            this.FrameNumber.TabIndex = 23;
            this.FrameNumber.Text = " NA ";
            // 
            // FrameNumberLabel
            // 
            this.FrameNumberLabel.AutoSize = true;
            this.FrameNumberLabel.Location = new Point(301, 78);
            this.FrameNumberLabel.Name = "FrameNumberLabel";
            this.FrameNumberLabel.Size = new Size(45, 14);
            this.FrameNumberLabel.TabIndex = 22;
            this.FrameNumberLabel.Text = "Frame:";
            // 
            // SNR
            // 
            this.SNR.AutoSize = true;
            this.SNR.Location = new Point(351, 56);
            this.SNR.Name = "SNR";
            this.SNR.Size = new Size(28, 14);
            this.SNR.TabIndex = 21;
            this.SNR.Text = " NA ";
            // 
            // SNRLabel
            // 
            this.SNRLabel.AutoSize = true;
            this.SNRLabel.Location = new Point(308, 56);
            this.SNRLabel.Name = "SNRLabel";
            this.SNRLabel.Size = new Size(31, 14);
            this.SNRLabel.TabIndex = 20;
            this.SNRLabel.Text = "SNR:";
            // 
            // Angle
            // 
            this.Angle.AutoSize = true;
            this.Angle.Location = new Point(209, 37);
            this.Angle.Name = "Angle";
            this.Angle.Size = new Size(39, 14);
            this.Angle.TabIndex = 16;
            this.Angle.Text = "Angle";
            // 
            // Average
            // 
            this.Average.AutoSize = true;
            this.Average.Location = new Point(136, 37);
            this.Average.Name = "Average";
            this.Average.Size = new Size(53, 14);
            this.Average.TabIndex = 15;
            this.Average.Text = "Average";
            // 
            // Current
            // 
            this.Current.AutoSize = true;
            this.Current.Location = new Point(71, 37);
            this.Current.Name = "Current";
            this.Current.Size = new Size(50, 14);
            this.Current.TabIndex = 14;
            this.Current.Text = "Current";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new Point(254, 82);
            this.label8.Name = "label8";
            this.label8.Size = new Size(11, 14);
            this.label8.TabIndex = 13;
            this.label8.Text = "°";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new Point(254, 56);
            this.label6.Name = "label6";
            this.label6.Size = new Size(11, 14);
            this.label6.TabIndex = 12;
            this.label6.Text = "°";
            // 
            // AbsoluteAngle
            // 
            this.AbsoluteAngle.AutoSize = true;
            this.AbsoluteAngle.Location = new Point(215, 82);
            this.AbsoluteAngle.Name = "AbsoluteAngle";
            this.AbsoluteAngle.Size = new Size(28, 14);
            this.AbsoluteAngle.TabIndex = 11;
            this.AbsoluteAngle.Text = " NA ";
            // 
            // RelativeAngle
            // 
            this.RelativeAngle.AutoSize = true;
            this.RelativeAngle.Location = new Point(215, 56);
            this.RelativeAngle.Name = "RelativeAngle";
            this.RelativeAngle.Size = new Size(28, 14);
            this.RelativeAngle.TabIndex = 10;
            this.RelativeAngle.Text = " NA ";
            // 
            // Percent4
            // 
            this.Percent4.AutoSize = true;
            this.Percent4.Location = new Point(189, 82);
            this.Percent4.Name = "Percent4";
            this.Percent4.Size = new Size(16, 14);
            this.Percent4.TabIndex = 9;
            this.Percent4.Text = "%";
            // 
            // Percent3
            // 
            this.Percent3.AutoSize = true;
            this.Percent3.Location = new Point(189, 56);
            this.Percent3.Name = "Percent3";
            this.Percent3.Size = new Size(16, 14);
            this.Percent3.TabIndex = 8;
            this.Percent3.Text = "%";
            // 
            // AverageAbsolute
            // 
            this.AverageAbsolute.AutoSize = true;
            this.AverageAbsolute.Location = new Point(149, 82);
            this.AverageAbsolute.Name = "AverageAbsolute";
            this.AverageAbsolute.Size = new Size(28, 14);
            this.AverageAbsolute.TabIndex = 7;
            this.AverageAbsolute.Text = " NA ";
            // 
            // AverageRelative
            // 
            this.AverageRelative.AutoSize = true;
            this.AverageRelative.Location = new Point(149, 56);
            this.AverageRelative.Name = "AverageRelative";
            this.AverageRelative.Size = new Size(28, 14);
            this.AverageRelative.TabIndex = 6;
            this.AverageRelative.Text = " NA ";
            // 
            // Percent1
            // 
            this.Percent1.AutoSize = true;
            this.Percent1.Location = new Point(124, 82);
            this.Percent1.Name = "Percent1";
            this.Percent1.Size = new Size(16, 14);
            this.Percent1.TabIndex = 5;
            this.Percent1.Text = "%";
            // 
            // Percent2
            // 
            this.Percent2.AutoSize = true;
            this.Percent2.Location = new Point(124, 56);
            this.Percent2.Name = "Percent2";
            this.Percent2.Size = new Size(16, 14);
            this.Percent2.TabIndex = 4;
            this.Percent2.Text = "%";
            // 
            // CurrentAbsolute
            // 
            this.CurrentAbsolute.AutoSize = true;
            this.CurrentAbsolute.Location = new Point(84, 82);
            this.CurrentAbsolute.Name = "CurrentAbsolute";
            this.CurrentAbsolute.Size = new Size(28, 14);
            this.CurrentAbsolute.TabIndex = 3;
            this.CurrentAbsolute.Text = " NA ";
            // 
            // CurrentRelative
            // 
            this.CurrentRelative.AutoSize = true;
            this.CurrentRelative.Location = new Point(84, 56);
            this.CurrentRelative.Name = "CurrentRelative";
            this.CurrentRelative.Size = new Size(28, 14);
            this.CurrentRelative.TabIndex = 2;
            this.CurrentRelative.Text = " NA ";
            // 
            // Absolute
            // 
            this.Absolute.AutoSize = true;
            this.Absolute.Location = new Point(7, 82);
            this.Absolute.Name = "Absolute";
            this.Absolute.Size = new Size(60, 14);
            this.Absolute.TabIndex = 1;
            this.Absolute.Text = "Absolute:";
            // 
            // Relative
            // 
            this.Relative.AutoSize = true;
            this.Relative.Location = new Point(15, 56);
            this.Relative.Name = "Relative";
            this.Relative.Size = new Size(53, 14);
            this.Relative.TabIndex = 0;
            this.Relative.Text = "Relative:";
            // 
            // PositionGraph
            // 
            this.PositionGraph.BackColor = SystemColors.Control;
            this.PositionGraph.BackSecondaryColor = Color.White;
            positionChartArea.AxisX.TitleAlignment = StringAlignment.Far;
            positionChartArea.AxisY.IsStartedFromZero = false;
            positionChartArea.AxisY2.IsStartedFromZero = false;
            positionChartArea.Name = "ChartArea1";
            this.PositionGraph.ChartAreas.Add(positionChartArea);
            positionLegend.Name = "Legend1";
            this.PositionGraph.Legends.Add(positionLegend);
            this.PositionGraph.Location = new Point(10, 125);
            this.PositionGraph.Margin = new Padding(3, 2, 3, 2);
            this.PositionGraph.Name = "PositionGraph";
            this.PositionGraph.Palette = ChartColorPalette.Grayscale;
            this.PositionGraph.Size = new Size(827, 108);
            this.PositionGraph.TabIndex = 17;
            this.PositionGraph.Text = "Focuser Position";
            positionTitle.Docking = Docking.Left;
            positionTitle.Name = "Focuser Position in step versus guider camera frame number";
            positionTitle.Text = "Focuser [step]";
            this.PositionGraph.Titles.Add(positionTitle);
            // 
            // FocusLockPlot
            // 
            this.FocusLockPlot.BackColor = SystemColors.Control;
            roundnessChartArea.AxisY.IsStartedFromZero = false;
            roundnessChartArea.Name = "ChartArea1";
            this.FocusLockPlot.ChartAreas.Add(roundnessChartArea);
            roundnessLegend.LegendStyle = LegendStyle.Column;
            roundnessLegend.Name = "Legend1";
            this.FocusLockPlot.Legends.Add(roundnessLegend);
            this.FocusLockPlot.Location = new Point(10, 237);
            this.FocusLockPlot.Margin = new Padding(3, 2, 3, 2);
            this.FocusLockPlot.Name = "FocusLockPlot";
            this.FocusLockPlot.Palette = ChartColorPalette.Grayscale;
            this.FocusLockPlot.Size = new Size(827, 108);
            this.FocusLockPlot.TabIndex = 18;
            this.FocusLockPlot.Text = "chart1";
            roundnessTitle.Docking = Docking.Left;
            roundnessTitle.Name = "Relative Roundness versus guider camera frame number";
            roundnessTitle.Text = "Rel. Round. [%]";
            this.FocusLockPlot.Titles.Add(roundnessTitle);
            // 
            // ClearPlots
            // 
            this.ClearPlots.Location = new Point(770, 12);
            this.ClearPlots.Name = "ClearPlots";
            this.ClearPlots.Size = new Size(75, 23);
            this.ClearPlots.TabIndex = 19;
            this.ClearPlots.Text = "Clear Plots";
            this.ClearPlots.UseVisualStyleBackColor = true;
            this.ClearPlots.Click += new EventHandler(this.ClearPlots_Click);
            // 
            // ViewPlotsForm
            // 
            this.AutoScaleDimensions = new SizeF(7F, 14F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.ControlDark;
            this.ClientSize = new Size(857, 364);
            this.Controls.Add(this.ClearPlots);
            this.Controls.Add(this.FocusLockPlot);
            this.Controls.Add(this.PositionGraph);
            this.Controls.Add(this.RoundnessBox);
            this.Font = new Font("Arial", 8.25F, FontStyle.Bold);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "ViewPlotsForm";
            this.Text = "Plots";
            this.RoundnessBox.ResumeLayout(false);
            this.RoundnessBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PositionGraph)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.FocusLockPlot)).EndInit();
            this.ResumeLayout(false);
        }

    }
}
