/*
 * Lets the user choose how to reach a guide camera, a focuser and a filter wheel (a mode from an
 * enum list and, for ASCOM, a driver picked in the ASCOM chooser), then connect or disconnect each
 * one. Modes and device names are read from Settings.Default when the form is built and saved back
 * as soon as the user changes them. The text of each Connect button doubles as that device's
 * connection state: every connect routine branches on whether it reads "Disconnect", and each
 * status panel turns green or red to match. The device handles passed to the constructor are kept
 * in fields, replaced on connect and set to null on disconnect. The caller reads them back through
 * GetSettings once the form is hidden. A second class logs one event during installation and shows
 * an error box if that logging fails.
 */
namespace FocusLockUI
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Windows.Forms;
    using RedCorona;
    using FocuserAccess;
    using GuideCameraAccess;
    using FilterWheelAccess;

    using Jalrobex;
    using MainCameraAccess;
    using FocusLockUI.Properties;

    #pragma warning disable 1591
    /// <summary>
    /// Settings form for device connections. Closing it by the user only hides it, so one instance
    /// and its handles can be shown again.
    /// </summary>
    class ConnectionSettings : Form
    {
        /// <summary>
        /// Device handles shared with the caller. Null means no handle is held. The constructor
        /// seeds them, the connect routines replace them, a disconnect sets them to null, and
        /// GetSettings hands them back.
        /// </summary>
        IFocuser myFocuser;
        IFilterWheel myFilterWheel;
        IGuideCamera myCamera;
        IMainCamera myMainCamera;

        private IContainer components;
        private GroupBox Connections;
        private Panel CameraStatus;
        private Panel FocuserStatus;
        private Panel FilterWheelStatus;
        private Button ConnectFilterWheelButton;
        private Button ConnectFocuserButton;
        private Button ConnectCameraButton;
        private Button SelectFilterWheelButton;
        private Button SelectFocuserButton;
        private Button SelectCameraButton;
        private Label label1;
        private Label FocuserLabel;
        private Label CameraLabel;
        private ComboBox CameraModes;
        private Button ExitButton;
        private ToolTip toolTip1;
        private ComboBox FWModes;
        private ComboBox FocuserModes;

        /// <summary>
        /// Last ProgIDs used as the starting choice for the ASCOM chooser. They are copied from
        /// Settings when the form is built, and the Select routines overwrite both these fields and
        /// the stored names.
        /// </summary>
        string ProgIdFocuser = Settings.Default.FocuserName;
        string ProgIdFilterWheel = Settings.Default.FilterWheelName;
        string ProgIdCamera = Settings.Default.CameraName;
        /// <summary>
        /// Builds the controls, fills and selects the mode lists, sets which buttons are enabled,
        /// and marks rows whose handle is already connected.
        /// </summary>
        internal ConnectionSettings(IGuideCamera camera, IFocuser focuser, IFilterWheel filterwheel, IMainCamera maincamera)
        {
            InitializeComponent();

            // Items are the enum member names in declaration order. The connect routines cast
            // SelectedIndex back to the enum, so the list order must stay the same as the enum
            // order.
            foreach (GuideCameras giValue in Enum.GetValues(typeof(GuideCameras))) CameraModes.Items.Add(giValue.ToString());
            foreach (Focusers giValue in Enum.GetValues(typeof(Focusers))) FocuserModes.Items.Add(giValue.ToString());
            foreach (FilterWheels giValue in Enum.GetValues(typeof(FilterWheels))) FWModes.Items.Add(giValue.ToString());

            // The mode handlers are wired in InitializeComponent, so a selection change here runs
            // them. They run while every button still reads "Connect", so they save the mode and
            // set the button states, and the lines below then override those states.
            CameraModes.SelectedItem = Settings.Default.CameraMode;
            FocuserModes.SelectedItem = Settings.Default.FocuserMode;
            FWModes.SelectedItem = Settings.Default.FilterWheelMode;

            // The designer starts every Connect button disabled. A stored device name other than
            // "NONE" is enough to allow connecting.
            if (Settings.Default.CameraName != "NONE") ConnectCameraButton.Enabled = true;
            if (Settings.Default.FocuserName != "NONE") ConnectFocuserButton.Enabled = true;
            if (Settings.Default.FilterWheelName != "NONE") ConnectFilterWheelButton.Enabled = true;

            // Each device's own mode decides its buttons.
            if (Settings.Default.FilterWheelMode != "ASCOM")  
            {
                // Non-ASCOM modes need no chooser, so Connect is allowed whatever name is stored,
                // and Select is turned off.
                ConnectFilterWheelButton.Enabled = true;
                SelectFilterWheelButton.Enabled = false;
            }

            if (Settings.Default.FocuserMode != "ASCOM")
            {
                ConnectFocuserButton.Enabled = true;
                SelectFocuserButton.Enabled = false;
            }

            // Connect button text shows disconnect if already connected to a device
            myCamera = camera;
            myFocuser = focuser;
            myFilterWheel = filterwheel;
            myMainCamera = maincamera;

            // A handle that is already connected when the form opens switches its row to
            // "Disconnect" and green, so the next click disconnects it. The main camera has no row
            // of its own.
            if (this.myFocuser != null)
            {
                if (this.myFocuser.Connected)
                {
                    this.ConnectFocuserButton.Text = "Disconnect";
                    this.FocuserStatus.BackColor = Color.Green;
                }
            }
            if (this.myCamera != null)
            {
                if (this.myCamera.Connected)
                {
                    this.ConnectCameraButton.Text = "Disconnect";
                    this.CameraStatus.BackColor = Color.Green;
                }
            }
            if (this.myFilterWheel != null)
            {
                if (this.myFilterWheel.Connected)
                {
                    this.ConnectFilterWheelButton.Text = "Disconnect";
                    this.FilterWheelStatus.BackColor = Color.Green;
                }
            }
        }

        /// <summary>
        /// Return settings to the main program
        /// </summary>
        /// <param name="camera"></param>
        /// <param name="focuser"></param>
        /// <param name="filterwheel"></param>
        /// <param name="maincamera"></param>
        internal void GetSettings(out IGuideCamera camera, out IFocuser focuser, out IFilterWheel filterwheel, out IMainCamera maincamera)
        {

            // Returns the current fields as they stand. Any of them may be null, for example after
            // a disconnect.
            camera = myCamera;
            focuser = myFocuser;
            filterwheel = myFilterWheel;
            maincamera = myMainCamera;
            
        }

        /// <summary>
        /// Connect to the camera when the user clicks the connect button.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ConnectCameraButton_Click(object sender, EventArgs e)
        {
            // Whether this connects or disconnects depends on the button's current text, not on
            // the handle.
            ConnectCamera();
        }
        /// <summary>
        /// Connect to the focuser when the connect button is pressed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ConnectFocuserButton_Click(object sender, EventArgs e)
        {
            ConnectFocuser();
        }
        /// <summary>
        /// Connect to the filterwheel when the connect button is pressed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ConnectFilterWheelButton_Click(object sender, EventArgs e)
        {
            ConnectFilterWheel();
        }
        /// <summary>
        /// Select the camera via the ASCOM chooser box.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectCameraButton_Click(object sender, EventArgs e)
        {
            // Only reached when the Select button is enabled, which the mode handlers allow for
            // ASCOM.
            SelectCamera();
        }
        /// <summary>
        /// Select the focuser via the ASCOM chooser box.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectFocuserButton_Click(object sender, EventArgs e)
        {
            SelectFocuser();
        }
        /// <summary>
        /// Select the filterwheel via the ASCOM chooser box.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectFilterWheelButton_Click(object sender, EventArgs e)
        {
            SelectFilterWheel();
        }
        
        #region Private Methods
        /// <summary>
        /// Connect/disconnect to/from the focuser. If connecting the program will connect using the stored
        /// connection string. 
        /// </summary>
        private void ConnectFocuser()
        {
            // "Disconnect" means the last connect succeeded, so this click tears the connection
            // down.
            if (ConnectFocuserButton.Text == "Disconnect")
            {
                try
                {
                    // Set myFocuser = nothing so that the focuser can be disconnected
                    if (this.myFocuser != null)
                    {
                        // Only a handle that reports Connected is closed and dropped. A non-null
                        // handle that is not connected stays in the field, but the row still
                        // resets to Connect and red.
                        if (this.myFocuser.Connected)
                        {
                            this.myFocuser.Connected = false;
                            this.myFocuser = null;
                        }
                    }

                    this.ConnectFocuserButton.Text = "Connect";
                    this.FocuserStatus.BackColor = Color.Red;
                    this.SelectFocuserButton.Enabled = true;
                }
                catch (Exception ex)
                {
                    // The message names the stored device, not the handle, because the handle may
                    // already be gone.
                    MessageBox.Show(MessageStorage.FocuserConnectionError + Settings.Default.FocuserName + "\n" + ex.Message);
                }
            }
            else
            {
                try
                {
                    // The stored device name goes to the access factory as a one-element array.
                    // The factory builds a handle for the mode whose enum value matches the combo
                    // box index.
                    string[] strId = { Settings.Default.FocuserName };

                    myFocuser = AccessFocuser.AccessFocusers((Focusers)FocuserModes.SelectedIndex, strId);

                    // Passed by ref, so the handler may replace the handle. If it throws, control
                    // goes to the catch with the row still showing Connect.
                    ConnectionHandler.ConnectFocuser(ref myFocuser);

                    ConnectFocuserButton.Text = "Disconnect";
                    FocuserStatus.BackColor = Color.Green;
                    SelectFocuserButton.Enabled = false;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(MessageStorage.FocuserConnectionError + Settings.Default.FocuserName + "\n" + ex.Message);
                }
            }
        }

        /// <summary>
        /// Connect/disconnect to/from the camera. If connecting the program will connect using the stored connection
        /// string.
        /// </summary>
        private void ConnectCamera()
        {
            if (ConnectCameraButton.Text == "Disconnect")
            {
                // Set myCamera = nothing so that the camera can be disconnected and be used in any other
                // settings in the settings window.
                try
                {
                    // The guide camera is closed first, then the main camera. A throw at any step
                    // jumps to the catch, leaving the later steps undone and the row still showing
                    // "Disconnect".
                    myCamera.Connected = false;
                    myCamera = null;
                    // The main camera opened with the guide camera is closed with it too.
                    if (myMainCamera != null)
                    {
                        myMainCamera.Connected = false;
                        myMainCamera = null;
                    }
                    ConnectCameraButton.Text = "Connect";
                    CameraStatus.BackColor = Color.Red;
                    // Select comes back only in ASCOM mode, because the other camera modes have no
                    // chooser.
                    if (Settings.Default.CameraMode == "ASCOM") SelectCameraButton.Enabled = true;
                }
                catch
                {
                    MessageBox.Show(MessageStorage.CameraConnectionError);
                }
            }

            else
            {
                try
                {
                    string[] strId = { Settings.Default.CameraName };

                    // Same factory pattern as the focuser, using the camera mode list and the
                    // stored camera name.
                    myCamera = AccessGuideCamera.AccessGuideCameras((GuideCameras)CameraModes.SelectedIndex, strId);

                    // Connected is set and then read back. The row only turns green if the device
                    // reports that it is connected.
                    this.myCamera.Connected = true;
                    if (this.myCamera.Connected)
                    {
                        this.ConnectCameraButton.Text = "Disconnect";
                        this.CameraStatus.BackColor = Color.Green;
                    }

                    if (Settings.Default.CameraMode == "ASCOM") SelectCameraButton.Enabled = false;

                    // we have a guide camera connected, lets test the main camera too if we will be using it.
                    try
                    {
                        // The main camera reuses the guide camera's name and mode. TryParse leaves
                        // mainCameraType at its default when CameraMode does not name a MainCameras value,
                        // and the result is ignored.
                        MainCameras mainCameraType;
                        // For example, mode "MaxIm" parses to MainCameras.MaxIm. With
                        // OnlyFocusBetweenExposures set, that opens a MaxIm main camera using the
                        // same name array as the guide camera.
                        Enum.TryParse(Settings.Default.CameraMode, out mainCameraType);
                        if (Settings.Default.OnlyFocusBetweenExposures == true)
                        {
                            if (mainCameraType == MainCameras.MaxIm || mainCameraType == MainCameras.TheSkyX)
                            {
                                myMainCamera = AccessMainCamera.AccessMainCameras(mainCameraType, strId);
                                this.myMainCamera.Connected = true;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A main-camera failure returns early but leaves the guide camera
                        // connected and its row green. Only myMainCamera is affected.
                        MessageBox.Show("I was unable to connect to your main camera. Please check your device, the cables and the " +
                                        "device connection method. The error message follows:\n\n" + ex.Message);
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // Appending the exception object itself adds its full ToString text (type,
                    // message and stack trace), not just the message.
                    MessageBox.Show(MessageStorage.CameraConnectionError + ex);
                }
            }
        }
        /// <summary>
        /// Connect/disconnect to/from the filterwheel. If connecting the program will connect using the stored
        /// connection string. 
        /// </summary>
        private void ConnectFilterWheel()
        {
            // Same toggle as the focuser, with longer error text.
            if (ConnectFilterWheelButton.Text == "Disconnect")
            {
                try
                {
                    // Set myFilterWheel = nothing so that the filterwheel can be disconnected
                    if (this.myFilterWheel != null)
                    {
                        if (this.myFilterWheel.Connected)
                        {
                            // As with the focuser, only a connected handle is closed and set to
                            // null.
                            this.myFilterWheel.Connected = false;
                            this.myFilterWheel = null;
                        }
                    }

                    this.ConnectFilterWheelButton.Text = "Connect";
                    this.FilterWheelStatus.BackColor = Color.Red;
                    this.SelectFilterWheelButton.Enabled = true;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(MessageStorage.FilterWheelConnectionError + Environment.NewLine + Environment.NewLine + "Error message follows (if available):"
                        + Environment.NewLine + Environment.NewLine + ex.Message);
                }
            }
            else
            {
                try
                {
                    string[] strId = { Settings.Default.FilterWheelName };

                    myFilterWheel = AccessFilterWheel.AccessFilterWheels((FilterWheels)FWModes.SelectedIndex, strId);

                    // The handler may replace the handle through ref. Its state is then checked
                    // below rather than assumed.
                    ConnectionHandler.ConnectFilterWheel(ref myFilterWheel);

                    // When the wheel reports that it is not connected, the row stays on Connect
                    // and red and Select keeps its state. The unconnected handle is still kept in
                    // myFilterWheel.
                    if (!myFilterWheel.Connected)
                    {
                        MessageBox.Show("I was unable to connect to the FilterWheel. Please check connections and try again. If you are using TheSkyX the filterwheel and camera must be connected in TheSkyX before you can connect here.");
                        return;
                    }

                    ConnectFilterWheelButton.Text = "Disconnect";
                    FilterWheelStatus.BackColor = Color.Green;
                    SelectFilterWheelButton.Enabled = false;

                }
                catch (Exception ex)
                {
                    MessageBox.Show(MessageStorage.FilterWheelConnectionError + Environment.NewLine + Environment.NewLine
                        + "Error message follows (if available):" + Environment.NewLine + Environment.NewLine + ex.Message);
                }
            }
        }
        #endregion

        #region ASCOM
        /// <summary>
        /// This code will allow the user to select an device they will use for the focuser. 
        /// </summary>
        private void SelectFocuser()
        {
            // The form is disabled and hidden while the modal chooser is open. Every path below
            // shows it again.
            this.Enabled = false;
            this.Hide();

            try
            {
                // The previous ProgID is passed so the chooser opens with that driver preselected.
                ProgIdFocuser = ASCOM.DriverAccess.Focuser.Choose(ProgIdFocuser);
            }
            catch (Exception ex)
            {
                // As for the camera, a chooser failure is logged and the window comes back.
                EventLogger.LogMessage("Focuser Connection Error, ASCOM\n" + ex + "\n" + ex.Message, TraceLevel.Error);
                // Set to null so the empty check below treats a chooser failure like a cancel.
                ProgIdFocuser = null;
            }

            // A null or empty result counts as no choice. Nothing is saved and the buttons keep
            // their state.
            if (ProgIdFocuser == null || ProgIdFocuser == "")
            {
                this.Enabled = true;
                this.Show();
                return;
            }
            // The choice is saved at once, because ConnectFocuser reads
            // Settings.Default.FocuserName rather than this field.
            Settings.Default.FocuserName = ProgIdFocuser;
            Settings.Default.Save();
            this.ConnectFocuserButton.Enabled = true;
            this.Enabled = true;
            this.Show();
        }
        /// <summary>
        /// This code will allow the user to select an device they will use for the camera. 
        /// </summary>
        private void SelectCamera()
        {
            // Unlike the focuser and filter wheel versions, the hide, choose and show steps are
            // all wrapped in an outer catch that only logs.
            try
            {
                this.Enabled = false;
                this.Hide();
                try
                {
                        // On a cancel with an empty result, the early return below leaves the
                        // Connect button's state as it was.
                        ProgIdCamera = ASCOM.DriverAccess.Camera.Choose(ProgIdCamera);

                        if (ProgIdCamera == null || ProgIdCamera == "")
                        {
                            this.Enabled = true;
                            this.Show();
                            return;
                        }

                        Settings.Default.CameraName = ProgIdCamera;
                        Settings.Default.Save();
                }
                catch (Exception ex)
                {
                        // If Choose itself threw, ProgIdCamera still holds its earlier value,
                        // because the assignment never happened. The check below then judges that
                        // earlier value.
                        EventLogger.LogMessage("Camera Connection Error, ASCOM\n" + ex + "\n" + ex.Message, TraceLevel.Error);
                }
                // Runs after a chooser exception too. An empty ProgID here disables the
                // camera's Connect button.
                if (ProgIdCamera == null || ProgIdCamera == "")
                {
                    this.Enabled = true;
                    this.Show();
                    this.ConnectCameraButton.Enabled = false;
                }
                else
                {
                    // A non-empty ProgID, whether new or kept from before, enables Connect.
                    this.ConnectCameraButton.Enabled = true;
                }

                this.Enabled = true;
                this.Show();
            }
            catch (Exception ex)
            {
                EventLogger.LogMessage("Camera Connection Error, ASCOM\n" + ex + "\n" + ex.Message, TraceLevel.Error);
            }
        }
        /// <summary>
        /// This code will allow the user to select an device they will use for the filterwheel. 
        /// </summary>
        private void SelectFilterWheel()
        {
            // Same flow as SelectFocuser, using the filter wheel chooser and the stored filter
            // wheel name.
            this.Enabled = false;
            this.Hide();

            try
            {
                ProgIdFilterWheel = ASCOM.DriverAccess.FilterWheel.Choose(ProgIdFilterWheel);
            }
            catch (Exception ex)
            {
                // As for the camera, a chooser failure is logged and the window comes back.
                EventLogger.LogMessage("FilterWheel Connection Error, ASCOM\n" + ex + "\n" + ex.Message, TraceLevel.Error);
                // Set to null so the failure path takes the same early return as a cancel.
                ProgIdFilterWheel = null;
            }

            if (ProgIdFilterWheel == null || ProgIdFilterWheel == "")
            {
                this.Enabled = true;
                this.Show();
                return;
            }
            // Saved at once, because ConnectFilterWheel reads Settings.Default.FilterWheelName.
            Settings.Default.FilterWheelName = ProgIdFilterWheel;
            Settings.Default.Save();
            this.ConnectFilterWheelButton.Enabled = true;
            this.Enabled = true;
            this.Show();
        }
        #endregion

        #region Changing Device modes

        /// <summary>
        /// when the user changes the mode, we need to make sure that the camera connects and disconnects properly.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CameraModes_SelectedIndexChanged(object sender, EventArgs e)
        {

            // The mode cannot be changed while connected. The combo box goes back to the saved
            // mode, which the TheSkyX and PHD2 checks below use.
            if (ConnectCameraButton.Text == "Disconnect")
            {
                // Setting SelectedItem on the next line fires this handler again. On that second
                // pass the item equals the saved mode, so nothing else happens.
                if (CameraModes.SelectedItem.ToString() != Settings.Default.CameraMode)
                {
                    MessageBox.Show(MessageStorage.DeviceModeSwitchWarning);
                    CameraModes.SelectedItem = Settings.Default.CameraMode;
                }
            }
            else
            {
                // While disconnected, every selection is saved and persisted at once, before any
                // connect is tried.
                Settings.Default.CameraMode = CameraModes.SelectedItem.ToString();
                Settings.Default.Save();
                // Modes other than MaxIm, ASCOM, TheSkyX and PHD2 leave both camera buttons as
                // they were.
                if (Settings.Default.CameraMode == "MaxIm") 
                {
                    ConnectCameraButton.Enabled = true;
                    SelectCameraButton.Enabled = false;
                }
                if (Settings.Default.CameraMode == "ASCOM") 
                {
                    // For example, switching to ASCOM with a stored name of "NONE" disables
                    // Connect and enables Select. With a real name stored, Connect keeps whatever
                    // state it had.
                    if (Settings.Default.CameraName == "NONE")
                    {
                        ConnectCameraButton.Enabled = false;
                    }
                    SelectCameraButton.Enabled = true;
                }
            }

            // These checks sit outside the else, so they also run while connected. The saved mode
            // is then the connected mode, which keeps Connect enabled for disconnecting.
            if (Settings.Default.CameraMode == "TheSkyX")
            {
                ConnectCameraButton.Enabled = true;
                SelectCameraButton.Enabled = false;
            }
            if (Settings.Default.CameraMode == "PHD2")
            {
                ConnectCameraButton.Enabled = true;
                SelectCameraButton.Enabled = false;
            }
        }
        /// <summary>
        /// when the user changes the mode, we need to make sure that the focuser connects and disconnects properly.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FocuserModes_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Same guard as the camera: while connected, a different selection is refused and
            // reverted.
            if (ConnectFocuserButton.Text == "Disconnect")
            {
                // As for the camera, the combo box goes back to the saved mode.
                if (FocuserModes.SelectedItem.ToString() != Settings.Default.FocuserMode)
                {
                    MessageBox.Show(MessageStorage.DeviceModeSwitchWarning);
                    FocuserModes.SelectedItem = Settings.Default.FocuserMode;
                }
            }
            else
            {
                // Unlike the camera handler, every non-ASCOM focuser mode enables Connect and
                // disables Select.
                Settings.Default.FocuserMode = FocuserModes.SelectedItem.ToString();
                Settings.Default.Save();

                if (Settings.Default.FocuserMode == "ASCOM") 
                {
                    if (Settings.Default.FocuserName == "NONE")
                    {
                        ConnectFocuserButton.Enabled = false;
                    }
                    SelectFocuserButton.Enabled = true;
                }
                else
                {
                    ConnectFocuserButton.Enabled = true;
                    SelectFocuserButton.Enabled = false;
                }

            }
        }
        /// <summary>
        /// when the user changes the mode, we need to make sure that the filterwheel connects and disconnects properly.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FWModes_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Same guard as the camera and focuser.
            if (ConnectFilterWheelButton.Text == "Disconnect")
            {
                // As for the camera, the combo box goes back to the saved mode.
                if (FWModes.SelectedItem.ToString() != Settings.Default.FilterWheelMode)
                {
                    MessageBox.Show(MessageStorage.DeviceModeSwitchWarning);
                    FWModes.SelectedItem = Settings.Default.FilterWheelMode;
                }
            }
            else
            {
                // As for the focuser, ASCOM depends on a stored name, and every other mode
                // connects directly.
                Settings.Default.FilterWheelMode = FWModes.SelectedItem.ToString();
                Settings.Default.Save();

                if (Settings.Default.FilterWheelMode == "ASCOM") 
                {
                    if (Settings.Default.FilterWheelName == "NONE")
                    {
                        ConnectFilterWheelButton.Enabled = false;
                    }
                    SelectFilterWheelButton.Enabled = true;
                }
                else
                {
                    ConnectFilterWheelButton.Enabled = true;
                    SelectFilterWheelButton.Enabled = false;
                }

            }
        }
        #endregion

        /// <summary>
        /// Exit code
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExitButton_Click(object sender, EventArgs e)
        {
            // Only hides the form. Open connections stay open, and the caller collects them with
            // GetSettings.
            this.Hide();
        }
        /// <summary>
        /// Custom exit code. This stops program crashes caused by the X being pressed to close the settings window.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Application exit and Windows shutdown close the form. Otherwise closing is
            // cancelled so the form is never disposed by the close button; it only hides, the
            // same as Exit.
            base.OnFormClosing(e);
            // The FormClosing event has already been raised by the base call, so its subscribers
            // see the close before it is cancelled.
            if (e.CloseReason != CloseReason.UserClosing)
                return;
            this.Hide();
            e.Cancel = true;

        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // components owns toolTip1, so disposing it also releases the tooltip.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Designer layout. Connect buttons start disabled and status panels start red. All three
        /// mode lists are DropDownList, so only the listed mode names can be selected.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConnectionSettings));
            this.Connections = new System.Windows.Forms.GroupBox();
            this.FWModes = new System.Windows.Forms.ComboBox();
            this.FocuserModes = new System.Windows.Forms.ComboBox();
            this.CameraStatus = new System.Windows.Forms.Panel();
            this.CameraModes = new System.Windows.Forms.ComboBox();
            this.FocuserStatus = new System.Windows.Forms.Panel();
            this.FilterWheelStatus = new System.Windows.Forms.Panel();
            this.ConnectFilterWheelButton = new System.Windows.Forms.Button();
            this.ConnectFocuserButton = new System.Windows.Forms.Button();
            this.ConnectCameraButton = new System.Windows.Forms.Button();
            this.SelectFilterWheelButton = new System.Windows.Forms.Button();
            this.SelectFocuserButton = new System.Windows.Forms.Button();
            this.SelectCameraButton = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.FocuserLabel = new System.Windows.Forms.Label();
            this.CameraLabel = new System.Windows.Forms.Label();
            this.ExitButton = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.Connections.SuspendLayout();
            this.SuspendLayout();
            // 
            // Connections
            // 
            this.Connections.Controls.Add(this.FWModes);
            this.Connections.Controls.Add(this.FocuserModes);
            this.Connections.Controls.Add(this.CameraStatus);
            this.Connections.Controls.Add(this.CameraModes);
            this.Connections.Controls.Add(this.FocuserStatus);
            this.Connections.Controls.Add(this.FilterWheelStatus);
            this.Connections.Controls.Add(this.ConnectFilterWheelButton);
            this.Connections.Controls.Add(this.ConnectFocuserButton);
            this.Connections.Controls.Add(this.ConnectCameraButton);
            this.Connections.Controls.Add(this.SelectFilterWheelButton);
            this.Connections.Controls.Add(this.SelectFocuserButton);
            this.Connections.Controls.Add(this.SelectCameraButton);
            this.Connections.Controls.Add(this.label1);
            this.Connections.Controls.Add(this.FocuserLabel);
            this.Connections.Controls.Add(this.CameraLabel);
            this.Connections.Location = new System.Drawing.Point(12, 12);
            this.Connections.Name = "Connections";
            this.Connections.Size = new System.Drawing.Size(465, 129);
            this.Connections.TabIndex = 5;
            this.Connections.TabStop = false;
            this.Connections.Text = "Connections";
            // 
            // FWModes
            // 
            this.FWModes.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.FWModes.FormattingEnabled = true;
            this.FWModes.Location = new System.Drawing.Point(87, 89);
            this.FWModes.Name = "FWModes";
            this.FWModes.Size = new System.Drawing.Size(113, 22);
            this.FWModes.TabIndex = 16;
            this.toolTip1.SetToolTip(this.FWModes, "Select the method that you will use to connect to the filterwheel");
            this.FWModes.SelectedIndexChanged += new System.EventHandler(this.FWModes_SelectedIndexChanged);
            // 
            // FocuserModes
            // 
            this.FocuserModes.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.FocuserModes.FormattingEnabled = true;
            this.FocuserModes.Location = new System.Drawing.Point(87, 58);
            this.FocuserModes.Name = "FocuserModes";
            this.FocuserModes.Size = new System.Drawing.Size(113, 22);
            this.FocuserModes.TabIndex = 15;
            this.toolTip1.SetToolTip(this.FocuserModes, "Select the method that you will use to connect to the focuser");
            this.FocuserModes.SelectedIndexChanged += new System.EventHandler(this.FocuserModes_SelectedIndexChanged);
            // 
            // CameraStatus
            // 
            this.CameraStatus.BackColor = System.Drawing.Color.Red;
            this.CameraStatus.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.CameraStatus.Location = new System.Drawing.Point(428, 25);
            this.CameraStatus.Name = "CameraStatus";
            this.CameraStatus.Size = new System.Drawing.Size(26, 25);
            this.CameraStatus.TabIndex = 14;
            // 
            // CameraModes
            // 
            this.CameraModes.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.CameraModes.FormattingEnabled = true;
            this.CameraModes.Location = new System.Drawing.Point(87, 27);
            this.CameraModes.Name = "CameraModes";
            this.CameraModes.Size = new System.Drawing.Size(113, 22);
            this.CameraModes.TabIndex = 0;
            this.toolTip1.SetToolTip(this.CameraModes, "Select the method that you will use to connect to the camera");
            this.CameraModes.SelectedIndexChanged += new System.EventHandler(this.CameraModes_SelectedIndexChanged);
            // 
            // FocuserStatus
            // 
            this.FocuserStatus.BackColor = System.Drawing.Color.Red;
            this.FocuserStatus.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.FocuserStatus.Location = new System.Drawing.Point(428, 56);
            this.FocuserStatus.Name = "FocuserStatus";
            this.FocuserStatus.Size = new System.Drawing.Size(26, 25);
            this.FocuserStatus.TabIndex = 14;
            // 
            // FilterWheelStatus
            // 
            this.FilterWheelStatus.BackColor = System.Drawing.Color.Red;
            this.FilterWheelStatus.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.FilterWheelStatus.Location = new System.Drawing.Point(428, 87);
            this.FilterWheelStatus.Name = "FilterWheelStatus";
            this.FilterWheelStatus.Size = new System.Drawing.Size(26, 25);
            this.FilterWheelStatus.TabIndex = 13;
            // 
            // ConnectFilterWheelButton
            // 
            this.ConnectFilterWheelButton.Enabled = false;
            this.ConnectFilterWheelButton.Location = new System.Drawing.Point(317, 87);
            this.ConnectFilterWheelButton.Name = "ConnectFilterWheelButton";
            this.ConnectFilterWheelButton.Size = new System.Drawing.Size(105, 25);
            this.ConnectFilterWheelButton.TabIndex = 11;
            this.ConnectFilterWheelButton.Text = "Connect";
            this.toolTip1.SetToolTip(this.ConnectFilterWheelButton, "A FilterWheel is only needed if you need filter focus offsets");
            this.ConnectFilterWheelButton.UseVisualStyleBackColor = true;
            this.ConnectFilterWheelButton.Click += new System.EventHandler(this.ConnectFilterWheelButton_Click);
            // 
            // ConnectFocuserButton
            // 
            this.ConnectFocuserButton.Enabled = false;
            this.ConnectFocuserButton.Location = new System.Drawing.Point(317, 56);
            this.ConnectFocuserButton.Name = "ConnectFocuserButton";
            this.ConnectFocuserButton.Size = new System.Drawing.Size(105, 25);
            this.ConnectFocuserButton.TabIndex = 10;
            this.ConnectFocuserButton.Text = "Connect";
            this.toolTip1.SetToolTip(this.ConnectFocuserButton, "Connects the Camera. It will launch the proper external programs if they are not started. This may take several seconds.");
            this.ConnectFocuserButton.UseVisualStyleBackColor = true;
            this.ConnectFocuserButton.Click += new System.EventHandler(this.ConnectFocuserButton_Click);
            // 
            // ConnectCameraButton
            // 
            this.ConnectCameraButton.Enabled = false;
            this.ConnectCameraButton.Location = new System.Drawing.Point(317, 25);
            this.ConnectCameraButton.Name = "ConnectCameraButton";
            this.ConnectCameraButton.Size = new System.Drawing.Size(105, 25);
            this.ConnectCameraButton.TabIndex = 9;
            this.ConnectCameraButton.Text = "Connect";
            this.toolTip1.SetToolTip(this.ConnectCameraButton, "Connects the Camera. It will launch the proper external programs if they are not started. This may take several seconds.");
            this.ConnectCameraButton.UseVisualStyleBackColor = true;
            this.ConnectCameraButton.Click += new System.EventHandler(this.ConnectCameraButton_Click);
            // 
            // SelectFilterWheelButton
            // 
            this.SelectFilterWheelButton.Location = new System.Drawing.Point(206, 87);
            this.SelectFilterWheelButton.Name = "SelectFilterWheelButton";
            this.SelectFilterWheelButton.Size = new System.Drawing.Size(105, 25);
            this.SelectFilterWheelButton.TabIndex = 8;
            this.SelectFilterWheelButton.Text = "Select";
            this.toolTip1.SetToolTip(this.SelectFilterWheelButton, "Allows you launch the ASCOM device chooser. Only available for ASCOM.");
            this.SelectFilterWheelButton.UseVisualStyleBackColor = true;
            this.SelectFilterWheelButton.Click += new System.EventHandler(this.SelectFilterWheelButton_Click);
            // 
            // SelectFocuserButton
            // 
            this.SelectFocuserButton.Location = new System.Drawing.Point(206, 56);
            this.SelectFocuserButton.Name = "SelectFocuserButton";
            this.SelectFocuserButton.Size = new System.Drawing.Size(105, 24);
            this.SelectFocuserButton.TabIndex = 7;
            this.SelectFocuserButton.Text = "Select";
            this.toolTip1.SetToolTip(this.SelectFocuserButton, "Allows you launch the ASCOM device chooser. Only available for ASCOM.");
            this.SelectFocuserButton.UseVisualStyleBackColor = true;
            this.SelectFocuserButton.Click += new System.EventHandler(this.SelectFocuserButton_Click);
            // 
            // SelectCameraButton
            // 
            this.SelectCameraButton.Location = new System.Drawing.Point(206, 25);
            this.SelectCameraButton.Name = "SelectCameraButton";
            this.SelectCameraButton.Size = new System.Drawing.Size(105, 25);
            this.SelectCameraButton.TabIndex = 6;
            this.SelectCameraButton.Text = "Select";
            this.toolTip1.SetToolTip(this.SelectCameraButton, "Allows you launch the ASCOM device chooser. Only available for ASCOM.");
            this.SelectCameraButton.UseVisualStyleBackColor = true;
            this.SelectCameraButton.Click += new System.EventHandler(this.SelectCameraButton_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(7, 93);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(72, 14);
            this.label1.TabIndex = 5;
            this.label1.Text = "FilterWheel:";
            // 
            // FocuserLabel
            // 
            this.FocuserLabel.AutoSize = true;
            this.FocuserLabel.Location = new System.Drawing.Point(24, 61);
            this.FocuserLabel.Name = "FocuserLabel";
            this.FocuserLabel.Size = new System.Drawing.Size(55, 14);
            this.FocuserLabel.TabIndex = 4;
            this.FocuserLabel.Text = "Focuser:";
            // 
            // CameraLabel
            // 
            this.CameraLabel.AutoSize = true;
            this.CameraLabel.Location = new System.Drawing.Point(28, 30);
            this.CameraLabel.Name = "CameraLabel";
            this.CameraLabel.Size = new System.Drawing.Size(53, 14);
            this.CameraLabel.TabIndex = 3;
            this.CameraLabel.Text = "Camera:";
            // 
            // ExitButton
            // 
            this.ExitButton.Location = new System.Drawing.Point(379, 147);
            this.ExitButton.Name = "ExitButton";
            this.ExitButton.Size = new System.Drawing.Size(87, 25);
            this.ExitButton.TabIndex = 7;
            this.ExitButton.Text = "Exit";
            this.toolTip1.SetToolTip(this.ExitButton, "Return to the main program.");
            this.ExitButton.UseVisualStyleBackColor = true;
            this.ExitButton.Click += new System.EventHandler(this.ExitButton_Click);
            // 
            // ConnectionSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 14F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(483, 179);
            this.Controls.Add(this.ExitButton);
            this.Controls.Add(this.Connections);
            this.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "ConnectionSettings";
            this.Text = "Connection Settings";
            this.Connections.ResumeLayout(false);
            this.Connections.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion

    }

    /// <summary>
    /// RunInstaller(true) marks this class for installer tools, which create it and call Install
    /// during setup.
    /// </summary>
    [RunInstaller(true)]
    public class InstallerCustomActions : System.Configuration.Install.Installer
    {
        private System.ComponentModel.IContainer components;

        public InstallerCustomActions()
        {
        }

        /// <summary>
        /// Custom actions while installing things.
        /// </summary>
        /// <param name="stateSaver"></param>
        public override void Install(System.Collections.IDictionary stateSaver)
        {
            // A logging failure is reported in a dialog but does not stop the install, because
            // base.Install runs after the try either way.
            try
            {
                EventLogger.LogMessage("Installer Custom Action - Event Log Created During Install", TraceLevel.Info);
            }
            catch (Exception ex)
            {
                // This logging can fail for the same reason as the call above, so its failure is
                // let go and the error box and base.Install still run.
                try { EventLogger.LogMessage("" + ex, TraceLevel.Error); } catch { }
                // The dialog is modal, so installation waits until the user dismisses it.
                CustomErrorBox ceb = new CustomErrorBox(MessageStorage.EventLoggerFailure, "Install Error");
                ceb.ShowDialog();
            }

            // Runs the standard installer steps after the custom logging step, whether or not
            // logging worked.
            base.Install(stateSaver);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Standard disposal pattern. The container is only disposed when it exists.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
    }

}
