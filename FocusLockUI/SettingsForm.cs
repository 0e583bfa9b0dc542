/*
 * Edits three kinds of settings: the lock parameters held by the SharpLock library, this
 * application's stored options, and a per-filter focus offset table, validating every number
 * before OK writes anything. The library constructor reads the current parameters and fills the
 * filter list. The parameterless constructor loads only the options and disables the other two
 * groups, whose handlers use the library and wheel fields that it leaves null. Offsets are edited
 * in the dictionary passed in, until Refresh swaps in a freshly loaded one, and only OK writes the
 * dictionary to storage. Selecting a filter moves the wheel at once, and the reference buttons act
 * on the library at once.
 */
namespace FocusLockUI
{
    using System;
    using System.Collections.Concurrent;
    using System.Windows.Forms;
    using FilterWheelAccess;
    using FocusLockUI.Properties;
    using SharpLock;

    /// <summary>
    /// Settings > Setup: the lock's parameters (through the library), the options that only this
    /// window sets, and the filter offsets. OK saves everything, Cancel leaves everything as it was.
    /// Without a library only the options can be changed.
    /// </summary>
    internal class SettingsForm : Form
    {
        /// <summary>
        /// Null when the form is built without a library; OK uses this to decide whether the lock
        /// parameters and offsets are read and saved.
        /// </summary>
        private readonly SharpLockLibrary sharpLockLibrary;
        private readonly IFilterWheel myFilterWheel;
        /// <summary>
        /// Not readonly because Refresh replaces it with the stored copy.
        /// </summary>
        private ConcurrentDictionary<string, double> filterOffsets;

        private GroupBox LockParameters;
        private Label TimeConstantLabel;
        private TextBox TimeConstantBox;
        private Label StopGapLabel;
        private TextBox StopGapBox;
        private Label CompLevelLabel;
        private TextBox CompLevelBox;
        private CheckBox IgnoreLowSNRCheck;
        private CheckBox LongPlotCheck;
        private Button SetReferenceButton;
        private Button ResetReferenceButton;
        private GroupBox Options;
        private CheckBox AutoFocusAtStartCheck;
        private Label AutoFocusGainLabel;
        private TextBox AutoFocusGainBox;
        private Label FramesBetweenStepsLabel;
        private TextBox FramesBetweenStepsBox;
        private Label StepSizeLabel;
        private TextBox StepSizeBox;
        private CheckBox AutoMoveFocuserCheck;
        private CheckBox IgnoreLargeImagesCheck;
        private CheckBox NightModeCheck;
        private CheckBox OnlyBetweenExposuresCheck;
        private CheckBox ConnectFilterWheelCheck;
        private GroupBox FilterOffsets;
        private ListBox FilterList;
        private Button RecordOffsetButton;
        private Button MakeAllButton;
        private Button RefreshButton;
        private Button OKButton;
        private Button CancelSettingsButton;

        /// <summary>
        /// The two groups are disabled because their buttons and list handler dereference the
        /// library and wheel fields, which stay null here.
        /// </summary>
        internal SettingsForm()
        {
            InitializeComponent();
            LoadOptions();
            LockParameters.Enabled = false;
            FilterOffsets.Enabled = false;
        }

        internal SettingsForm(SharpLockLibrary library, IFilterWheel filterWheel, ConcurrentDictionary<string, double> offsets)
        {
            // The fields are assigned before ShowFilters runs, because it reads both the wheel and
            // the offset table.
            InitializeComponent();
            sharpLockLibrary = library;
            myFilterWheel = filterWheel;
            filterOffsets = offsets;
            LoadOptions();
            TimeConstantBox.Text = sharpLockLibrary.getTimeConstant().ToString();
            StopGapBox.Text = sharpLockLibrary.getStopGap().ToString();
            CompLevelBox.Text = sharpLockLibrary.getCompLevel().ToString();
            IgnoreLowSNRCheck.Checked = sharpLockLibrary.getIgnoreLowSNR();
            // This option lives in the SharpLock library's own settings, not this application's,
            // and OK saves it there.
            LongPlotCheck.Checked = SharpLock.Properties.Settings.Default.LongPlotOptionSelection;
            ShowFilters();
        }

        /// <summary>
        /// Copies each application setting into its control; OK writes the same set back, so a new
        /// option needs a line in both places.
        /// </summary>
        private void LoadOptions()
        {
            AutoFocusAtStartCheck.Checked = Settings.Default.AutoFocusAtStart;
            AutoFocusGainBox.Text = Settings.Default.AutoFocusGain.ToString();
            FramesBetweenStepsBox.Text = Settings.Default.FramesBetweenAutofocusSteps.ToString();
            StepSizeBox.Text = Settings.Default.AutoCalibrateStepSize.ToString();
            AutoMoveFocuserCheck.Checked = Settings.Default.AutoMoveFocuserOnFilterChange;
            IgnoreLargeImagesCheck.Checked = Settings.Default.IgnoreLargeImages;
            NightModeCheck.Checked = Settings.Default.NightMode;
            OnlyBetweenExposuresCheck.Checked = Settings.Default.OnlyFocusBetweenExposures;
            ConnectFilterWheelCheck.Checked = Settings.Default.connectFilterWheelOnConnectAllToolStripMenuItemChecked;
        }

        /// <summary>
        /// Has a side effect on failure: it shows the not-connected message itself, so callers only
        /// need to return.
        /// </summary>
        private bool FilterWheelConnected()
        {
            if (myFilterWheel != null && myFilterWheel.Connected)
            {
                return true;
            }
            MessageBox.Show(MessageStorage.FilterWheelNotConnected);
            return false;
        }

        /// <summary>
        /// Lists the wheel's filters with their stored offsets and selects the current filter.
        /// </summary>
        private void ShowFilters()
        {
            // Unhooked so that clearing the list and setting SelectedIndex below do not run the
            // handler, which would command the wheel to move.
            FilterList.SelectedIndexChanged -= FilterList_SelectedIndexChanged;
            FilterList.Items.Clear();
            if (myFilterWheel != null && myFilterWheel.Connected)
            {
                foreach (string name in myFilterWheel.Names)
                {
                    double offset;
                    // A filter with no stored offset leaves offset at 0, so it is listed as, for
                    // example, "Red: 0.00"; 1.234 would show as "1.23".
                    filterOffsets.TryGetValue(name, out offset);
                    FilterList.Items.Add(name + ": " + offset.ToString("0.00"));
                }
                // Uses the wheel position as a list index, which relies on the items having been
                // added in the same order as Names.
                FilterList.SelectedIndex = myFilterWheel.Position;
            }
            FilterList.SelectedIndexChanged += FilterList_SelectedIndexChanged;
        }

        private void FilterList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Returns early if there is no connected wheel (after the message), the wheel cannot
            // move, or the list has no selection (index -1).
            if (!FilterWheelConnected() || !myFilterWheel.CanMove || FilterList.SelectedIndex < 0)
            {
                return;
            }
            try
            {
                // The list index is converted to the 16-bit value that Position is assigned.
                myFilterWheel.Position = Convert.ToInt16(FilterList.SelectedIndex);
            }
            catch
            {
                // Any failure of the move only shows a message; the list selection stays on the
                // item clicked.
                MessageBox.Show(MessageStorage.FilterWheelIncompleteMove);
            }
        }

        private void RecordOffsetButton_Click(object sender, EventArgs e)
        {
            if (!FilterWheelConnected())
            {
                return;
            }
            // The present average already has the applied offset taken off, so it is added back.
            double offset = sharpLockLibrary.getAverageRelativeRoundness() + sharpLockLibrary.getOffsetReference();
            // Stored under the name of the filter now in place, replacing any earlier value. For
            // example, an average of 0.25 with an applied offset of 1.10 stores 1.35.
            filterOffsets[myFilterWheel.FilterName] = offset;
            // Rebuilt so that the listed text shows the new value.
            ShowFilters();
        }

        private void MakeAllButton_Click(object sender, EventArgs e)
        {
            if (!FilterWheelConnected())
            {
                return;
            }
            double offset;
            // If the current filter has no entry, offset stays 0 and every filter is set to 0.
            filterOffsets.TryGetValue(myFilterWheel.FilterName, out offset);
            foreach (string name in myFilterWheel.Names)
            {
                // Writes an entry for every filter name on the wheel, adding names that had no
                // offset before.
                filterOffsets[name] = offset;
            }
            ShowFilters();
        }

        private void RefreshButton_Click(object sender, EventArgs e)
        {
            if (!FilterWheelConnected())
            {
                return;
            }
            // From here on, edits and OK's save use the loaded dictionary, not the one passed to
            // the constructor.
            filterOffsets = FilterWheelOffsetStorage.loadOffsets();
            ShowFilters();
        }

        /// <summary>
        /// Accepts text that parses as a number of zero or more and, when wholeNumber is set, has
        /// no fractional part. For example, "3" passes, while "2.5" (whole), "-1" and "abc" fail.
        /// On failure it shows the message and moves focus to the box.
        /// </summary>
        private static bool ReadNumber(TextBox box, string name, bool wholeNumber, out double value)
        {
            if (double.TryParse(box.Text, out value) && value >= 0 && (!wholeNumber || value == Math.Floor(value)))
            {
                return true;
            }
            MessageBox.Show(name + " must be a " + (wholeNumber ? "whole " : "") + "number of zero or more.");
            box.Focus();
            return false;
        }

        private void OKButton_Click(object sender, EventArgs e)
        {
            // The lock values start at 0 so they are definitely assigned; they are only read when
            // a library is present.
            double timeConstant = 0, stopGap = 0, compLevel = 0, gain, frames, stepSize;
            // The lock boxes are checked only with a library, since they are disabled without one.
            // The || chain stops at the first bad box, so the user sees one message at a time.
            if (sharpLockLibrary != null &&
                (!ReadNumber(TimeConstantBox, "The time constant", true, out timeConstant) ||
                 !ReadNumber(StopGapBox, "The stop gap", true, out stopGap) ||
                 !ReadNumber(CompLevelBox, "The compensation level", false, out compLevel)))
            {
                return;
            }
            if (!ReadNumber(AutoFocusGainBox, "The auto focus gain", false, out gain) ||
                !ReadNumber(FramesBetweenStepsBox, "The frames between steps", true, out frames) ||
                !ReadNumber(StepSizeBox, "The calibration step size", true, out stepSize))
            {
                return;
            }
            // Tightens ReadNumber's "zero or more" to "one or more" for this field only.
            if (frames < 1)
            {
                MessageBox.Show("The frames between steps must be 1 or more.");
                return;
            }

            // Reached only after every field has passed, so a rejected value leaves all settings
            // unchanged.
            if (sharpLockLibrary != null)
            {
                // These values already passed the whole-number check, so the conversion does not
                // round them.
                sharpLockLibrary.setTimeConstant(Convert.ToInt32(timeConstant));
                sharpLockLibrary.setStopGap(Convert.ToInt32(stopGap));
                sharpLockLibrary.setCompLevel(compLevel);
                sharpLockLibrary.setIgnoreLowSNR(IgnoreLowSNRCheck.Checked);
                SharpLock.Properties.Settings.Default.LongPlotOptionSelection = LongPlotCheck.Checked;
                SharpLock.Properties.Settings.Default.Save();
                // Offsets are written to storage only on this path, that is, only when a library
                // is present.
                FilterWheelOffsetStorage.saveOffsets(filterOffsets);
            }

            Settings.Default.AutoFocusAtStart = AutoFocusAtStartCheck.Checked;
            Settings.Default.AutoFocusGain = gain;
            Settings.Default.FramesBetweenAutofocusSteps = Convert.ToInt32(frames);
            Settings.Default.AutoCalibrateStepSize = Convert.ToInt32(stepSize);
            Settings.Default.AutoMoveFocuserOnFilterChange = AutoMoveFocuserCheck.Checked;
            Settings.Default.IgnoreLargeImages = IgnoreLargeImagesCheck.Checked;
            Settings.Default.NightMode = NightModeCheck.Checked;
            Settings.Default.OnlyFocusBetweenExposures = OnlyBetweenExposuresCheck.Checked;
            Settings.Default.connectFilterWheelOnConnectAllToolStripMenuItemChecked = ConnectFilterWheelCheck.Checked;
            // Saves the application settings after all of them are assigned, so they are stored
            // together.
            Settings.Default.Save();
            // Setting DialogResult tells the ShowDialog caller that settings were saved.
            DialogResult = DialogResult.OK;
            Close();
        }

        private void CancelSettingsButton_Click(object sender, EventArgs e)
        {
            // Closes without writing any setting or storing the offset table.
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void SetReferenceButton_Click(object sender, EventArgs e)
        {
            // Takes effect in the library at once, not when OK is pressed.
            sharpLockLibrary.setReferenceRelativeRoundness();
        }

        private void ResetReferenceButton_Click(object sender, EventArgs e)
        {
            sharpLockLibrary.resetReferenceRelativeRoundness();
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Sets the properties common to every control. Buttons get a height of 23 and everything
        /// else 20, so group boxes and the list have their real Size set right after the call.
        /// </summary>
        private static void Place(Control control, string name, string text, int x, int y, int width, int tabIndex)
        {
            control.Name = name;
            control.Text = text;
            control.Location = new System.Drawing.Point(x, y);
            control.Size = new System.Drawing.Size(width, control is Button ? 23 : 20);
            control.TabIndex = tabIndex;
        }

        /// <summary>
        /// Wires the list's SelectedIndexChanged handler here, which ShowFilters later unhooks and
        /// rehooks around its own changes.
        /// </summary>
        private void InitializeComponent()
        {
            this.LockParameters = new System.Windows.Forms.GroupBox();
            this.TimeConstantLabel = new System.Windows.Forms.Label();
            this.TimeConstantBox = new System.Windows.Forms.TextBox();
            this.StopGapLabel = new System.Windows.Forms.Label();
            this.StopGapBox = new System.Windows.Forms.TextBox();
            this.CompLevelLabel = new System.Windows.Forms.Label();
            this.CompLevelBox = new System.Windows.Forms.TextBox();
            this.IgnoreLowSNRCheck = new System.Windows.Forms.CheckBox();
            this.LongPlotCheck = new System.Windows.Forms.CheckBox();
            this.SetReferenceButton = new System.Windows.Forms.Button();
            this.ResetReferenceButton = new System.Windows.Forms.Button();
            this.Options = new System.Windows.Forms.GroupBox();
            this.AutoFocusAtStartCheck = new System.Windows.Forms.CheckBox();
            this.AutoFocusGainLabel = new System.Windows.Forms.Label();
            this.AutoFocusGainBox = new System.Windows.Forms.TextBox();
            this.FramesBetweenStepsLabel = new System.Windows.Forms.Label();
            this.FramesBetweenStepsBox = new System.Windows.Forms.TextBox();
            this.StepSizeLabel = new System.Windows.Forms.Label();
            this.StepSizeBox = new System.Windows.Forms.TextBox();
            this.AutoMoveFocuserCheck = new System.Windows.Forms.CheckBox();
            this.IgnoreLargeImagesCheck = new System.Windows.Forms.CheckBox();
            this.NightModeCheck = new System.Windows.Forms.CheckBox();
            this.OnlyBetweenExposuresCheck = new System.Windows.Forms.CheckBox();
            this.ConnectFilterWheelCheck = new System.Windows.Forms.CheckBox();
            this.FilterOffsets = new System.Windows.Forms.GroupBox();
            this.FilterList = new System.Windows.Forms.ListBox();
            this.RecordOffsetButton = new System.Windows.Forms.Button();
            this.MakeAllButton = new System.Windows.Forms.Button();
            this.RefreshButton = new System.Windows.Forms.Button();
            this.OKButton = new System.Windows.Forms.Button();
            this.CancelSettingsButton = new System.Windows.Forms.Button();
            this.LockParameters.SuspendLayout();
            this.Options.SuspendLayout();
            this.FilterOffsets.SuspendLayout();
            this.SuspendLayout();
            // 
            // LockParameters
            // 
            Place(this.LockParameters, "LockParameters", "Lock Parameters", 12, 12, 300, 0);
            this.LockParameters.Size = new System.Drawing.Size(300, 185);
            Place(this.TimeConstantLabel, "TimeConstantLabel", "Time constant [frames]:", 10, 22, 170, 0);
            Place(this.TimeConstantBox, "TimeConstantBox", "", 185, 20, 100, 1);
            Place(this.StopGapLabel, "StopGapLabel", "Stop gap [%]:", 10, 48, 170, 2);
            Place(this.StopGapBox, "StopGapBox", "", 185, 46, 100, 3);
            Place(this.CompLevelLabel, "CompLevelLabel", "Compensation level [sigma]:", 10, 74, 170, 4);
            Place(this.CompLevelBox, "CompLevelBox", "", 185, 72, 100, 5);
            Place(this.IgnoreLowSNRCheck, "IgnoreLowSNRCheck", "Ignore low SNR", 10, 98, 275, 6);
            Place(this.LongPlotCheck, "LongPlotCheck", "Long plots (1000 frames, from the next start)", 10, 120, 285, 7);
            Place(this.SetReferenceButton, "SetReferenceButton", "Set Reference", 10, 150, 135, 8);
            Place(this.ResetReferenceButton, "ResetReferenceButton", "Reset Reference", 150, 150, 135, 9);
            this.SetReferenceButton.Click += new System.EventHandler(this.SetReferenceButton_Click);
            this.ResetReferenceButton.Click += new System.EventHandler(this.ResetReferenceButton_Click);
            this.LockParameters.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.TimeConstantLabel, this.TimeConstantBox, this.StopGapLabel, this.StopGapBox, this.CompLevelLabel,
            this.CompLevelBox, this.IgnoreLowSNRCheck, this.LongPlotCheck, this.SetReferenceButton, this.ResetReferenceButton});
            // 
            // Options
            // 
            Place(this.Options, "Options", "Options", 12, 205, 300, 1);
            this.Options.Size = new System.Drawing.Size(300, 275);
            Place(this.AutoFocusAtStartCheck, "AutoFocusAtStartCheck", "Auto focus at start", 10, 20, 275, 0);
            Place(this.AutoFocusGainLabel, "AutoFocusGainLabel", "Auto focus gain:", 10, 46, 170, 1);
            Place(this.AutoFocusGainBox, "AutoFocusGainBox", "", 185, 44, 100, 2);
            Place(this.FramesBetweenStepsLabel, "FramesBetweenStepsLabel", "Calibration frames per step:", 10, 72, 170, 3);
            Place(this.FramesBetweenStepsBox, "FramesBetweenStepsBox", "", 185, 70, 100, 4);
            Place(this.StepSizeLabel, "StepSizeLabel", "Calibration step size:", 10, 98, 170, 5);
            Place(this.StepSizeBox, "StepSizeBox", "", 185, 96, 100, 6);
            Place(this.AutoMoveFocuserCheck, "AutoMoveFocuserCheck", "Apply filter offsets on filter change", 10, 124, 285, 7);
            Place(this.IgnoreLargeImagesCheck, "IgnoreLargeImagesCheck", "Ignore large images", 10, 148, 275, 8);
            Place(this.NightModeCheck, "NightModeCheck", "Night mode", 10, 172, 275, 9);
            Place(this.OnlyBetweenExposuresCheck, "OnlyBetweenExposuresCheck", "Only focus between exposures", 10, 196, 275, 10);
            Place(this.ConnectFilterWheelCheck, "ConnectFilterWheelCheck", "Connect the filter wheel on Connect All", 10, 220, 285, 11);
            this.Options.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.AutoFocusAtStartCheck, this.AutoFocusGainLabel, this.AutoFocusGainBox, this.FramesBetweenStepsLabel,
            this.FramesBetweenStepsBox, this.StepSizeLabel, this.StepSizeBox, this.AutoMoveFocuserCheck,
            this.IgnoreLargeImagesCheck, this.NightModeCheck, this.OnlyBetweenExposuresCheck, this.ConnectFilterWheelCheck});
            // 
            // FilterOffsets
            // 
            Place(this.FilterOffsets, "FilterOffsets", "Filter Offsets", 320, 12, 260, 2);
            this.FilterOffsets.Size = new System.Drawing.Size(260, 468);
            Place(this.FilterList, "FilterList", "", 10, 20, 240, 0);
            this.FilterList.Size = new System.Drawing.Size(240, 330);
            Place(this.RecordOffsetButton, "RecordOffsetButton", "Set Current Filter Offset", 10, 360, 240, 1);
            Place(this.MakeAllButton, "MakeAllButton", "Make all Filters as Current Filter", 10, 390, 240, 2);
            Place(this.RefreshButton, "RefreshButton", "Refresh", 10, 420, 240, 3);
            this.FilterList.SelectedIndexChanged += new System.EventHandler(this.FilterList_SelectedIndexChanged);
            this.RecordOffsetButton.Click += new System.EventHandler(this.RecordOffsetButton_Click);
            this.MakeAllButton.Click += new System.EventHandler(this.MakeAllButton_Click);
            this.RefreshButton.Click += new System.EventHandler(this.RefreshButton_Click);
            this.FilterOffsets.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.FilterList, this.RecordOffsetButton, this.MakeAllButton, this.RefreshButton});
            // 
            // OKButton and CancelSettingsButton
            // 
            Place(this.OKButton, "OKButton", "OK", 424, 490, 75, 3);
            Place(this.CancelSettingsButton, "CancelSettingsButton", "Cancel", 505, 490, 75, 4);
            this.OKButton.Click += new System.EventHandler(this.OKButton_Click);
            this.CancelSettingsButton.Click += new System.EventHandler(this.CancelSettingsButton_Click);
            // 
            // SettingsForm
            // 
            this.AcceptButton = this.OKButton;
            this.CancelButton = this.CancelSettingsButton;
            this.ClientSize = new System.Drawing.Size(592, 525);
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.LockParameters, this.Options, this.FilterOffsets, this.OKButton, this.CancelSettingsButton});
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SettingsForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "FocusLock Setup";
            this.LockParameters.ResumeLayout(false);
            this.Options.ResumeLayout(false);
            this.FilterOffsets.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
