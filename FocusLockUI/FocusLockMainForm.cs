/*
 * Runs a focus-holding loop around a focuser, a guide camera, an optional filter wheel and an
 * optional main camera, with the SharpLock library doing the frame analysis. Each guide frame goes
 * from the camera's ImageReady event through ImageHandler and ProcessImageArray to ProcessImage,
 * which draws it and passes it to the library. Separately, MainTimer's tick reads the library's
 * averages to drive the focus, SNR and status lights and to advance automatic calibration. A local
 * TCP scripting server takes serialized commands and runs device work on the UI thread through the
 * hidden InvokerBtn. The shared state is the static library instance, the four device references,
 * CurrentState, and the setupRunning flag that mutes ticks and device events while the setup
 * dialog is open. Settings, XML profiles and a per-filter offset store persist the configuration,
 * and a licence check runs on a background task whenever devices are connected or connection
 * settings are opened.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using RedCorona.Net;
using CommunicationObjects;
using Jalrobex;
using XMLSettingsFile;
using FocuserAccess;
using MainCameraAccess;
using FilterWheelAccess;
using FocusLockUI.Properties;
using GuideCameraAccess;
using SharpLock;
using SoftActivate.Licensing;
using WinFormsAppCS;

namespace FocusLockUI
{
    public class FocusLockMainForm : Form
    {
        /// <summary>
        /// Static, so one instance serves the whole process. CommonStartup first creates it with a
        /// still-null focuser, and UpdateConnectionStates replaces it each time both focuser and
        /// guide camera report connected. Most callers check it for null before use.
        /// </summary>
        private static SharpLockLibrary sharpLockLibrary;
        /// <summary>
        /// Roundness magnitude recorded when automatic calibration begins. Both the too-short test
        /// in the menu handler and the finish test in AutocalibrationStep measure from it, so the
        /// initial 5 matters only until the first calibration overwrites it.
        /// </summary>
        private double AutoCalibrationStartValue = 5.0f;
        private bool BalloonAlertDisplayed;
        /// <summary>
        /// Drives per-tick behaviour. AutomaticCalibration makes each tick call
        /// AutocalibrationStep, and LockIsRunning lets ProcessImage start and stop the lock around
        /// main camera exposures. Before anything assigns it, it holds Standby, the enum's first
        /// member.
        /// </summary>
        private State CurrentState;
        private FocuserControl focuserControl;
        /// <summary>
        /// Library frame number taken when a calibration starts. Both calibration end tests
        /// subtract it from the current frame number to count the frames that have passed.
        /// </summary>
        private double FrameCount;
        /// <summary>
        /// Set while the library still needs ConnectFocuser for the current focuser connection.
        /// timer1_Tick clears it after connecting and sets it again when the focuser disappears or
        /// disconnects, and Reset also sets it.
        /// </summary>
        private bool firstTime = true;
        /// <summary>
        /// Last frame number that AutocalibrationStep acted on. It starts at 0, so a library
        /// reporting frame 0 would produce no step until the number changes.
        /// </summary>
        private double lastFrame;
        private double ManualCalibrationStartValue = 5.0f;
        /// <summary>
        /// Direction chosen once at the start of automatic calibration. Both the one-step nudges
        /// and the regular steps in AutocalibrationStep follow it.
        /// </summary>
        private bool MoveAutoUp;
        private GuideCameraAccess.IGuideCamera myCamera;
        private FilterWheelAccess.IFilterWheel myFilterWheel;
        private FocuserAccess.IFocuser myFocuser;
        private MainCameraAccess.IMainCamera myMainCamera;
        /// <summary>
        /// Maps a filter name to the relative roundness offset applied when that filter is
        /// selected. It is replaced as a whole, not merged, each time
        /// FilterWheelOffsetStorage.loadOffsets is called.
        /// </summary>
        private ConcurrentDictionary<string, double> myFilterWheelOffsetsDictionary = new ConcurrentDictionary<String, double>();
        private NewVersionChecker newVersionChecker = new NewVersionChecker();
        /// <summary>
        /// True only while launchSetup's modal dialog is open. The tick, the image handler and the
        /// filter wheel handler each return at once when it is set.
        /// </summary>
        private bool setupRunning = false;
        /// <summary>
        /// The instance created here has no library. CommonStartup replaces it with one built
        /// around the library, and each tick passes in whichever library is current.
        /// </summary>
        private ViewPlotsForm ViewAdvancePlots = new ViewPlotsForm();
        #region Server fields

        /// <summary>
        /// Static, so there is one server per process. It stays null if the constructor in
        /// StartServer throws.
        /// </summary>
        private static Server FocusLockInterfaceServer;

        #endregion

        #region Server methods

        /// <summary>
        /// Called only from ParseMessage's catch block, so messageObj may be the empty envelope
        /// created before deserialization.
        /// </summary>
        private static void SendErrorMessage(ClientInfo ci, string message, CommObj messageObj)
        {
            // An error reply echoes the transaction id and carries the message plus the command
            // that failed, so the client can match it to its request.
            SendMessage(ci, messageObj.TransactionID, "Error", new object[] {message, messageObj.Command.CommandStr});
        }

        /// <summary>
        /// Static and free of form state, so it can run directly on the socket thread that
        /// delivered the request. The payload array's order is what the client reads back, so each
        /// command's reply shape must stay as it is.
        /// </summary>
        private static void SendMessage(ClientInfo ci, uint transactionId, string command, object[] payload)
        {
            var respMsg = new CommObj();
            respMsg.TransactionID = transactionId;
            respMsg.Command.CommandStr = command;
            respMsg.TimeStamp = DateTime.Now;
            respMsg.Command.Payload = payload;
            // Each reply is terminated by a newline after the serialized object.
            ci.Send(Serializer.SerializeObject(respMsg) + "\n");
        }

        /// <summary>
        /// This is called for each new scripting client. It hooks the read handler and accepts the
        /// connection by returning true.
        /// </summary>
        private bool ClientConnectedEvent(Server serv, ClientInfo new_client)
        {
            new_client.MessageType = MessageType.ScriptEnd;
            new_client.OnRead += Read;
            return true;
        }

        /// <summary>
        /// Handles every message from every scripting client. The ClientInfo is passed through so
        /// each reply goes back to the client that sent the request.
        /// </summary>
        private void Read(ClientInfo ci, string message)
        {
            ParseMessage(ci, message);
        }

        private void ParseMessage(ClientInfo ci, string message)
        {
            // A message that does not deserialize gets an Error reply with an empty envelope's
            // transaction id.
            var messageObj = new CommObj();
            try
            {
                messageObj = Serializer.DeSerializeObject<CommObj>(message);
                // Writes the client id and command to the console only, not to the event log.
                Console.WriteLine(ci.ID + " DriverID " + messageObj.Command);
                // Replies echo the request's transaction id and command string. The four Is*
                // queries read control state and device state directly on this thread, without
                // going through InvokerBtn.
                switch (messageObj.Command.CommandStr)
                {
                    // The Start button's enabled state doubles as the lock-ready flag, as set from
                    // the library's start status.
                    case "IsLockReady":
                        SendMessage(ci, messageObj.TransactionID, messageObj.Command.CommandStr,
                            new object[] {StartLock.Enabled});
                        break;
                    // atFocus reads the library averages, so a library error here lands in the
                    // catch below and becomes an Error reply.
                    case "IsAtFocus":
                        SendMessage(ci, messageObj.TransactionID, messageObj.Command.CommandStr,
                            new object[] {atFocus()});
                        break;
                    case "IsConnected":
                        SendMessage(ci, messageObj.TransactionID, messageObj.Command.CommandStr, new object[] {Connected()});
                        break;

                    // The Stop button's enabled state doubles as the lock-running flag.
                    case "IsLockRunning":
                        SendMessage(ci, messageObj.TransactionID, messageObj.Command.CommandStr,
                            new object[] {StopLock.Enabled});
                        break;

                    // Control.Invoke rethrows an exception raised inside the delegate, so a failed
                    // ConnectAll reaches the catch below and the client receives ConnectAll's
                    // user-facing message as an Error reply.
                    case "Connect":
                        // Socket reads do not arrive on the UI thread, so device work is
                        // marshalled through the hidden InvokerBtn. Invoke blocks until it
                        // finishes, so the reply reports the state after the change.
                        InvokerBtn.Invoke(new MethodInvoker(delegate
                        {
                            ConnectAll();
                        }));                                           
                        SendMessage(ci, messageObj.TransactionID, messageObj.Command.CommandStr, new object[] {Connected()});
                        break;

                    case "Disconnect":
                        InvokerBtn.Invoke(new MethodInvoker(delegate
                        {
                            DisconnectAll();
                        }));
                        SendMessage(ci, messageObj.TransactionID, messageObj.Command.CommandStr, new object[] {Connected()});
                        break;

                    case "StartLock":
                        // If the lock is already running, StartLock is a no-op and still reports
                        // true. It throws only when neither button is enabled.
                        if (StartLock.Enabled)
                        {
                            InvokerBtn.Invoke(new MethodInvoker(delegate
                            {
                                StartLockSystem();
                            }));
                        }
                        else if (!StopLock.Enabled)
                        {
                            // The exception is caught below and returned to the client as an
                            // "Error" reply.
                            throw new Exception("FocusLock must have the Lock available in order to start.");
                        }
                        // The reply is StopLock.Enabled, which is true once the library reports
                        // the lock can be stopped.
                        SendMessage(ci, messageObj.TransactionID, messageObj.Command.CommandStr,
                            new object[] {StopLock.Enabled});
                        break;

                    // StopFocusLock is called whatever the current state, so stopping an already
                    // stopped lock still succeeds. The reply tells whether the lock can now be
                    // started again.
                    case "StopLock":
                        InvokerBtn.Invoke(new MethodInvoker(delegate
                        {
                            StopFocusLock();
                        }));
                        SendMessage(ci, messageObj.TransactionID, messageObj.Command.CommandStr,
                            new object[] {StartLock.Enabled});
                        break;

                    // Devices are disconnected before Close. When the devices report the change,
                    // Connected() is then false in OnFormClosing, and the confirmation prompt that
                    // would otherwise wait for a click is skipped.
                    case "CloseFocusLock":
                        InvokerBtn.Invoke(new MethodInvoker(delegate
                        {
                            StopFocusLock();
                            DisconnectAll();
                        }));
                        // The reply is sent before Close, because closing ends the process through
                        // Environment.Exit in OnFormClosing.
                        SendMessage(ci, messageObj.TransactionID, messageObj.Command.CommandStr, new object[] { "Closing" });
                        InvokerBtn.Invoke(new MethodInvoker(Close));
                        break;

                    // Reports the version of the executing assembly, formatted as Version.ToString
                    // gives it.
                    case "InterfaceVersionNumber":
                        SendMessage(ci, messageObj.TransactionID, messageObj.Command.CommandStr,
                            new object[] {Assembly.GetExecutingAssembly().GetName().Version.ToString()});
                        break;

                    // Unknown commands get no reply at all.
                    default:
                        break;
                }
            }
            catch (Exception errorException)
            {
                // Every failure is logged before the reply, including deserialization errors and
                // exceptions rethrown by Invoke.
                EventLogger.LogMessage(errorException);

                SendErrorMessage(ci, errorException.Message, messageObj);
            }
        }

        #endregion
        /// <summary>
        /// Constructor
        /// </summary>
        internal FocusLockMainForm()
        {
            // All construction work happens in CommonStartup.
            CommonStartup();
        }

        /// <summary>
        /// The order matters here. InitializeComponent must run first because the next lines set
        /// controls from settings, and checkForCalCoef writes to StatusMessage. The server starts
        /// last, so a scripting command cannot arrive before the controls and the library exist.
        /// </summary>
        internal void CommonStartup()
        {
            InitializeComponent();

            myFilterWheel = null;
            myCamera = null;

            // The parameterless overload shows the welcome balloon and makes the tray icon
            // visible.
            Displaynotify();

            //Needed for properly upgrading settings.
            if (Settings.Default.UpgradeRequired)
            {
                Settings.Default.Upgrade();
                Settings.Default.UpgradeRequired = false;
                Settings.Default.Save();
            }

            // The stored gain is a fraction while the scroll bar runs from 0 to 90. For example,
            // 0.45 is shown as 45.
            GainScrollBar.Value = Convert.ToInt32(Settings.Default.ImageGain*100);

            // The menu check marks are loaded from settings here. The click handlers then flip
            // them and save them back.
            useLogStretchToolStripMenuItem.Checked = Settings.Default.UseLogStretchInImage;

            TopMost = Settings.Default.AlwaysOnTop;
            alwaysOnTopToolStripMenuItem.Checked = Settings.Default.AlwaysOnTop;

            autoStartOnConnectToolStripMenuItem.Checked = Settings.Default.autoStartOnConnect;

            FilterWheelOffsetStorage.loadOffsets();
           

            // Ensures the per-user FocusLock folder under local application data exists before
            // startup continues.
            string folder = System.IO.Path.Combine(Environment.GetFolderPath(
                          Environment.SpecialFolder.LocalApplicationData), "FocusLock");

            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            // Filter offsets are kept in a concurrent dictionary, because filter wheel events may
            // arrive off the UI thread.
            myFilterWheelOffsetsDictionary = FilterWheelOffsetStorage.loadOffsets();


            // The focuser is still null here. The library is rebound to the real device in
            // UpdateConnectionStates once one is connected.
            focuserControl = new FocuserControl(myFocuser);
           
            
            // The library is first built around a null focuser. The call that binds a real one is
            // StartFocusLock, reached from UpdateConnectionStates or the tick.
            sharpLockLibrary = new SharpLockLibrary(myFocuser);
            // The plots form is built around this first instance. Later instances reach it through
            // updateFocusLockValues(sharpLockLibrary) on every tick.
            ViewAdvancePlots = new ViewPlotsForm(sharpLockLibrary);

            // Shows the "No Calibration Coefficient" notice at startup when the stored Ks is zero.
            checkForCalCoef();
            StartServer();
        }

        private void StartServer()
        {
            int alreadyrunning;
            Process.GetCurrentProcess();
            alreadyrunning = RunningInstances.NumberOfRunningInstances();
            try
            {
                // Each running instance takes the next port up from 9478, so a second copy listens
                // on 9479. Binding is on a loopback address, so only local clients can connect.
                FocusLockInterfaceServer = new Server(9478 + alreadyrunning, null, IPAddress.Parse("127.0.0.121"));
                // Each new connection goes through ClientConnectedEvent, which attaches the read
                // handler and accepts the client.
                FocusLockInterfaceServer.ClientReady += ClientConnectedEvent;
            }
            catch
            {
                // A failed start only raises a balloon. The program keeps running without
                // scripting, and FocusLockInterfaceServer stays null.
                Displaynotify("Warning",
                    "Failed to start the scripting interface. " +
                "This may mean that FocusLock has just recovered from a crash and was unable to restart this service. " +
                    "Typically this can be resolved by closing any open FocusLock instances in the task manager.");
            }
        }


        private void SetupLock_Click(object sender, EventArgs e)
        {
            launchSetup();
        }

        private void StartLock_Click(object sender, EventArgs e)
        {
            StartLockSystem();
        }

        /// <summary>
        /// Shared by the Start button and the scripting StartLock command. CurrentState becomes
        /// LockIsRunning whatever the library reports, while the two buttons take the library's own
        /// start and stop statuses, which the Is* scripting queries then report.
        /// </summary>
        private void StartLockSystem()
        {
            if (Settings.Default.AutoFocusAtStart)
            {
                // The timer is stopped so that ticks do not run against the focuser while it is
                // settling.
                MainTimer.Stop();
                sharpLockLibrary.autoFocusAtStart(Settings.Default.AutoFocusGain);
                int i = 0;
                // The wait for the focuser to finish the start autofocus is capped at 60 polls of
                // 250 ms, about 15 seconds. After that the lock starts anyway.
                while (myFocuser.IsMoving)
                {
                    i++;
                    Thread.Sleep(250);
                    if (i == 60)
                    {
                        break;
                    }
                }
                MainTimer.Start();
            }
            sharpLockLibrary.StartLock();
            StartLock.Enabled = sharpLockLibrary.GetStartStatus();
            StopLock.Enabled = sharpLockLibrary.GetStopStatus();
            CurrentState = State.LockIsRunning;
            updateLockStartDisplay();
        }

        /// <summary>
        /// State is set to Standby before stopping. ProcessImage restarts the lock only in
        /// LockIsRunning, so the next frame does not start it again. The same call also leaves
        /// either calibration mode, which stops calibration stepping.
        /// </summary>
        private void StopFocusLock()
        {
            CurrentState = State.Standby;
            sharpLockLibrary.StopSharpLock();
            StartLock.Enabled = sharpLockLibrary.GetStartStatus();
            StopLock.Enabled = sharpLockLibrary.GetStopStatus();
            updateLockStartDisplay();
        }

        private void StopLock_Click(object sender, EventArgs e)
        {
            StopFocusLock();
        }

        /// <summary>
        /// Opens the devices in a fixed order: focuser, then the filter wheel if enabled, guide
        /// camera, then the main camera if applicable. Each failure is rethrown with a user
        /// message, which the menu handler shows in a box and the scripting Connect command returns
        /// as an Error reply.
        /// </summary>
        private void ConnectAll()
        {
            RunDefence();
            // Connecting again while already connected does nothing beyond the licence check
            // above.
            if (Connected())
            {
                return;
            }
            MainTimer.Stop();
            try
            {
                // A device is opened only when its mode setting parses as a known enum value.
                // Otherwise the inner exception is wrapped into a user message.
                string[] focuserProfiles = {Settings.Default.FocuserName}; 
                Focusers myFocusers;
                // Enum.TryParse compares names case-sensitively by default, so the stored mode
                // text must match the enum member name exactly.
                if (Enum.TryParse(Settings.Default.FocuserMode, out myFocusers))
                {
                    myFocuser = AccessFocuser.AccessFocusers(myFocusers, focuserProfiles);
                    myFocuser.Connected = true;
                }
                else
                {
                    throw new Exception("Unknown Focuser Selected.");
                }
            }
            catch (Exception e)
            {
                // Only the inner message is carried into the new exception's text.
                throw new Exception("I was unable to connect to your focuser. Please check your device, the cables and " +
                    "the device connection method. The error message follows:\n\n" + e.Message);
            }
            // The filter wheel is opened only when the Connect All menu option for it is set, so
            // leaving it off does not affect Connected().
            if (Settings.Default.connectFilterWheelOnConnectAllToolStripMenuItemChecked)
            {
                try
                {
                    string[] filterWheelProfiles = { Settings.Default.FilterWheelName };
                    FilterWheels myFilterWheels;
                    if (Enum.TryParse(Settings.Default.FilterWheelMode, out myFilterWheels))
                    {
                        myFilterWheel = AccessFilterWheel.AccessFilterWheels(myFilterWheels, filterWheelProfiles);
                        myFilterWheel.Connected = true;
                    }
                    else
                    {
                        throw new Exception("Unknown Focuser Selected.");
                    }
                }
                catch (Exception z)
                {
                    throw new Exception("I was unable to connect to your filterwheel. Please check your device, the cables and " +
                    "the device connection method. The error message follows:\n\n" + z.Message);
                }
            }
            try
            {
                string[] cameraProfiles = {Settings.Default.CameraName}; 

                GuideCameras myCameras;

                // The guide camera mode text must parse as a GuideCameras member, or connection
                // stops here with the camera message.
                if (Enum.TryParse(Settings.Default.CameraMode, out myCameras))
                {
                    myCamera = AccessGuideCamera.AccessGuideCameras(myCameras, cameraProfiles);
                    myCamera.Connected = true;
                }
                else
                {
                    throw new Exception("Unknown Camera Selected.");
                }
            }
            catch (Exception ext)
            {
                throw new Exception("I was unable to connect to your guide system. Please check your device, the cables and " +
                    "the device connection method. The error message follows:\n\n" + ext.Message);
            }
            try
            {
                string[] cameraProfiles = { Settings.Default.CameraName }; 
                MainCameras myCameras;
                // A main camera is opened only when focusing is limited to gaps between exposures,
                // and only for the MaxIm and TheSkyX modes. Its profile is the guide camera's name.
                if ((Settings.Default.OnlyFocusBetweenExposures) && (Enum.TryParse(Settings.Default.CameraMode, out myCameras)))
                {
                    if (myCameras == MainCameras.MaxIm || myCameras == MainCameras.TheSkyX)
                    {
                        myMainCamera = AccessMainCamera.AccessMainCameras(myCameras, cameraProfiles);
                        myMainCamera.Connected = true;
                    }
                }
            }
            catch (Exception ext)
            {
                throw new Exception("I was unable to connect to your main camera. Please check your device, the cables and " +
                    "the device connection method. The error message follows:\n\n" + ext.Message);
            }
            // UpdateConnectionStates creates the library for the new focuser and hooks the camera
            // and filter wheel events. The auto start below depends on both.
            UpdateConnectionStates();
            // The three manual ticks, 150 ms apart, refresh the state and the values from the
            // library before the lock is started automatically.
            if (Connected() && sharpLockLibrary != null && Settings.Default.autoStartOnConnect)
            {
                // timer1_Tick is called directly with null arguments. It stops and restarts
                // MainTimer itself, and the sleeps block the calling thread for about 450 ms in
                // total before the lock starts.
                timer1_Tick(this, null);
                Thread.Sleep(150);
                timer1_Tick(this, null);
                Thread.Sleep(150);
                timer1_Tick(this, null);
                Thread.Sleep(150);
                StartLockSystem();
            }
            // Recolours the Start and Stop buttons to match whatever state the connection and auto
            // start left.
            updateLockStartDisplay();
            MainTimer.Start();
        }

        /// <summary>
        /// Menu entry for ConnectAll. Any connection failure is shown as a plain message box with
        /// the wrapped text.
        /// </summary>
        private void connectAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                ConnectAll();
            }
            catch(Exception errorException)
            {
                MessageBox.Show(errorException.Message);
            }
        }

        /// <summary>
        /// Licence check, then timer stop, then the main window is hidden while the modal
        /// connection dialog runs with the current four devices.
        /// </summary>
        private void connectionSettingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            RunDefence();
            MainTimer.Stop();
            Hide();
            var cSettings = new ConnectionSettings(myCamera, myFocuser, myFilterWheel, myMainCamera);
            cSettings.ShowDialog();
            Show();
            // Mono leaves a window that was hidden while a dialog ran disabled afterwards.
            Enabled = true;
            // All four references are taken from the dialog's out parameters, so whatever it
            // returns, null included, replaces the form's devices. UpdateConnectionStates then
            // restarts the timer.
            cSettings.GetSettings(out myCamera, out myFocuser, out myFilterWheel, out myMainCamera);
            UpdateConnectionStates();
            updateLockStartDisplay();
        }

        /// <summary>
        /// Each device is null-checked, so disconnecting with nothing connected is harmless.
        /// UpdateConnectionStates then drops the guide and main camera references if they report
        /// disconnected, keeps the focuser and filter wheel references, and restarts the timer.
        /// </summary>
        private void DisconnectAll()
        {
            if (myCamera != null)
            {
                myCamera.Connected = false;
            }
            if (myFilterWheel != null)
            {
                myFilterWheel.Connected = false;
            }
            if (myFocuser != null)
            {
                myFocuser.Connected = false;
            }
            if (myMainCamera != null)
            {
                myMainCamera.Connected = false;
            }
            UpdateConnectionStates();
        }

        /// <summary>
        /// Menu entry for DisconnectAll, with no confirmation and no error handling around it.
        /// </summary>
        private void disconnectAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DisconnectAll();
        }

        /// <summary>
        /// Close goes through OnFormClosing, which may ask for confirmation and then ends the
        /// process.
        /// </summary>
        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void loadProfileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The settings file helper is created before the running-lock guard, so it exists even
            // when loading is refused.
            XMLReadWriteSettings file = new XMLReadWriteSettings();

            // Profiles cannot be loaded while the lock is running.
            if (StopLock.Enabled)
            {
                MessageBox.Show(MessageStorage.ConnectedLoadError);
                return;
            }
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // Only files with an .xml extension are offered.
            ofd.Filter = "(*.xml)|*.XML";
            ofd.FilterIndex = 1; //default
            ofd.Title = "Load Profile";
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                // The file helper takes the directory with a trailing backslash and the file name
                // separately.
                file.loadSettings(Path.GetDirectoryName(ofd.FileName) + "\\", Path.GetFileName(ofd.FileName));
                // loadSetting writes some keys into Settings and others straight into the library.
                loadSetting(file);
                if (sharpLockLibrary != null)
                {
                    // Lets the library recompute whether the lock may start after the calibration
                    // values change.
                    sharpLockLibrary.updateStartStatus();
                }
                // The window title shows the profile name without its extension.
                Text = "FocusLock: " + Path.GetFileNameWithoutExtension(ofd.FileName.ToString());
            }
            // Runs even when the dialog is cancelled, so the coefficient notice is refreshed
            // either way.
            checkForCalCoef();
        }

        /// <summary>
        /// Called from ConnectAll and from the connection settings menu. The task's message boxes
        /// and licence forms run on the task's own thread, apart from the UI thread.
        /// </summary>
        private void RunDefence()
        {
            // The licence check runs on a Task, so ConnectAll and the connection settings dialog
            // go on at once without waiting for it.
            var defenceThread = new Task(delegate
            {
                // Licence key compared against to tell a trial licence from a full one.
                const string demoKey = "<DEMO_LICENSE_KEY>";

                // Licence data is read from the application settings store named "FocusLock".
                var appSettings = new AppSettings("FocusLock");
                appSettings.Load();
                string licenseKey = appSettings.GetProperty("LicenseKey");
                string savedHardwareId = appSettings.GetProperty("ActivationHardwareId");
                // The check runs only when an activation key, a hardware id and a licence key are
                // all stored. Otherwise the task does nothing.
                if (!string.IsNullOrEmpty(appSettings.GetProperty("ActivationKey")) &&
                    !string.IsNullOrEmpty(savedHardwareId) && !string.IsNullOrEmpty(licenseKey))
                {
                        string licenseStatus = "NOT REGISTERED";
                        var expirationDate = new DateTime();
                        // This second check also requires a user name and email. Without them, the
                        // code falls through to the licence form and Dispose below.
                        if (!string.IsNullOrEmpty(appSettings.GetProperty("ActivationKey")) &&
                            !string.IsNullOrEmpty(appSettings.GetProperty("ActivationHardwareId")) &&
                            !string.IsNullOrEmpty(appSettings.GetProperty("LicenseKey")) &&
                            !string.IsNullOrEmpty(appSettings.GetProperty("UserName")) &&
                            !string.IsNullOrEmpty(appSettings.GetProperty("UserEmail")))
                        {
                            byte[] keyData = null;

                            // The validator is built from the same template as the licensing
                            // client. The stored name and email must match the validation fields
                            // bound into the key.
                            var keyValidator = new KeyValidator(CreateLicenseKeyTemplate(),
                                appSettings.GetProperty("LicenseKey"));
                            keyValidator.SetValidationData("RegistrationName", appSettings.GetProperty("UserName"));
                            keyValidator.SetValidationData("RegistrationEmail", appSettings.GetProperty("UserEmail"));

                            // keyData stays null when the key fails validation. The licensing
                            // client below is still built, with null key data.
                            if (keyValidator.IsKeyValid())
                            {
                                keyData = keyValidator.QueryValidationData(null);
                            }
                            // Combines the template, stored key, key data, stored hardware id and
                            // activation key. Its validity and expiry date decide the branches
                            // below.
                            CustomHardwareIdLicensingClient client = new CustomHardwareIdLicensingClient(
                                CreateLicenseKeyTemplate(),
                                appSettings.GetProperty("LicenseKey"),
                                keyData,
                                appSettings.GetProperty("ActivationHardwareId"),
                                appSettings.GetProperty("ActivationKey"));

                            expirationDate = client.LicenseExpirationDate;

                            if (client.IsLicenseValid())
                            {
                                expirationDate = client.LicenseExpirationDate;
                                // The day count is the whole days left plus one. With 2.3 days
                                // left, TimeSpan.Days gives 2 and the text shows 3.
                                licenseStatus = appSettings.GetProperty("LicenseKey") == demoKey ?
                                    "TRIAL (" + (1 + (expirationDate - DateTime.UtcNow).Days) + " days remaining)" :
                                    "REGISTERED";
                            }
                            else
                            {
                                expirationDate = client.LicenseExpirationDate;
                                licenseStatus = "INVALID LICENSE ";
                                // An expired trial shows a notice, then Application.Run starts a
                                // message loop for the licence form on this task thread and
                                // returns when that form closes.
                                if (appSettings.GetProperty("LicenseKey") == demoKey &&
                                    client.LicenseStatus == LICENSE_STATUS.LICENSE_STATUS_INVALID_EXPIRED)
                                {
                                    MessageBox.Show("Your trial period has expired. You will need to purchase a license key from Jalrobex to continue.");
                                    Application.Run(new FirstForm());
                                }
                                else
                                {
                                    // Every other invalid status appends a reason, shows it, and
                                    // opens the licence form in the same way.
                                    switch (client.LicenseStatus)
                                    {
                                        case LICENSE_STATUS.LICENSE_STATUS_INVALID_EXPIRED:

                                            // The expiry date is written as month/day/year in
                                            // every culture.
                                            licenseStatus += ("(expired on " + client.LicenseExpirationDate.Month +
                                                              "/" + client.LicenseExpirationDate.Day +
                                                              "/" + client.LicenseExpirationDate.Year + ")");

                                            // An expired licence still runs builds linked up to
                                            // one year after expiry. For example, expiry on a 1
                                            // March lets a build linked the next 28 February run,
                                            // but not one linked the next 2 March.
                                            if (RetrieveLinkerTimestamp() > expirationDate.AddYears(1))
                                            {
                                                MessageBox.Show("Your license has expired and cannot be used to load this update. " +
                                                                "You can revert back to an update made prior to your license expiration." +
                                                                "\n" + licenseStatus +
                                                                "\nBuild date: " +
                                                                RetrieveLinkerTimestamp());
                                                Application.Run(new FirstForm());
                                            }

                                            break;

                                        case LICENSE_STATUS.LICENSE_STATUS_INVALID_ACTIVATION_KEY:
                                            licenseStatus += "(invalid activation key)";
                                            MessageBox.Show(licenseStatus);
                                            Application.Run(new FirstForm());
                                            break;

                                        case LICENSE_STATUS.LICENSE_STATUS_INVALID_HARDWARE_ID:
                                            licenseStatus += "(invalid hardware id)";
                                            MessageBox.Show(licenseStatus);
                                            Application.Run(new FirstForm());
                                            break;

                                        default:
                                            licenseStatus += "(unknown reason)";
                                            MessageBox.Show(licenseStatus);
                                            Application.Run(new FirstForm());
                                            break;
                                    }
                                }
                            }
                            // Once the full record has been checked, the method returns and the
                            // FirstForm/Dispose path below is skipped.
                            return;
                        }
                        // The licence form is shown modally on the task thread, and this form's
                        // Dispose is called once it closes.
                        var form = new FirstForm();
                        form.ShowDialog();
                        Dispose();
                    }
            });
            // Start returns at once, so callers carry on while the check runs.
            defenceThread.Start();
        }

        /// <summary>
        /// Writes the current settings and library values to the XML file the user chooses.
        /// </summary>
        private void saveProfileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            XMLReadWriteSettings file = new XMLReadWriteSettings();

            SaveFileDialog svd = new SaveFileDialog();
            svd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            svd.Filter = "(*.xml)|*.XML";
            svd.FilterIndex = 1; //default
            svd.Title = "Save Profile";
            if (svd.ShowDialog() == DialogResult.OK)
            {
                // setupFile receives the directory with a trailing backslash, the file name, and
                // the name without extension.
                file.setupFile(Path.GetDirectoryName(svd.FileName) + "\\", Path.GetFileName(svd.FileName), Path.GetFileNameWithoutExtension(svd.FileName));
                saveSetting(file);
            }
        }

        /// <summary>
        /// Run after any connect, disconnect or connection dialog. It drops disconnected camera
        /// references, rebuilds and binds the library when both core devices are connected, keeps
        /// one event subscription per device, and always restarts MainTimer.
        /// </summary>
        private void UpdateConnectionStates()
        {
            if (myCamera != null && !myCamera.Connected)
            {
                // The handler is removed before the reference is dropped, so a disconnected camera
                // cannot call back into the form.
                myCamera.ImageReady -= ImageHandler;
                myCamera = null;
            }

            // No handler is attached to the main camera in this class, so its reference is simply
            // released.
            if (myMainCamera != null && !myMainCamera.Connected)
            {
                myMainCamera = null;
            }

            if (Connected() == true)
            {
                // A fresh library is created on every connected refresh, bound to the current
                // focuser. This replaces any earlier instance.
                sharpLockLibrary = new SharpLockLibrary(myFocuser);
                // Binds the newly created library to the current focuser before its start status
                // is read.
                StartFocusLock();
                // This balloon appears on every connected refresh, including after the connection
                // settings dialog closes.
                Displaynotify("FocusLock Update", "All Systems Connected.");
                // Only Start is set here. StopLock is set by updateLockStartDisplay and by the
                // tick through updateFocusLockValues.
                StartLock.Enabled = sharpLockLibrary.GetStartStatus();
                // Removing the handler before adding it keeps exactly one subscription however
                // often this runs. The same applies to the filter wheel below.
                myCamera.ImageReady -= ImageHandler;
                myCamera.ImageReady += ImageHandler;
            }
            else
            {
                StartLock.Enabled = false;
            }

            if ((myFilterWheel != null) && (myFilterWheel.Connected))
            {
                myFilterWheel.FWChanged -= FWEventHandler;
                myFilterWheel.FWChanged += FWEventHandler;
            }
            // This restart is what resumes ticking after ConnectAll and the connection settings
            // dialog stop the timer.
            MainTimer.Start();
        }

        /// <summary>
        /// The same menu entry toggles: the first click starts automatic calibration and a later
        /// click ends it. A manual calibration in progress blocks it, and both core devices must be
        /// connected.
        /// </summary>
        private void autoCalibrateToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (Connected())
            {
                if (CurrentState == State.ManualCalibration)
                {
                    MessageBox.Show("A manual calibration is in progress, you must abort it to continue.");
                    return;
                }
                if (sharpLockLibrary != null)
                {
                    if (CurrentState == State.AutomaticCalibration)
                    {
                        // Ending within 10 frames of the start, or before the roundness has moved
                        // more than 10 beyond the start value, counts as too short. The user is
                        // then asked whether to abort instead of finishing.
                        if (
                            (sharpLockLibrary.getFrameNumberDisplay() - FrameCount < 10) ||
                            (Math.Abs(AutoCalibrationStartValue) + 10 >= Math.Abs(sharpLockLibrary.getAverageAbsoluteRoundness())))
                        {
                            //You don't want to abort the calibration
                            if (
                                MessageBox.Show(MessageStorage.TooShortCalibrationError, "Abort?", MessageBoxButtons.YesNo) ==
                                DialogResult.No)
                            {
                                return;
                            }
                            // A short run is thrown away with AbortCalibration rather than
                            // finished.
                            sharpLockLibrary.AbortCalibration();
                        }
                        else
                        {
                            // The same library call that began calibration is made again to finish
                            // it.
                            sharpLockLibrary.AutoCalibrate();
                        }
                        // Both endings return to Standby, and the next tick restores the menu
                        // texts.
                        CurrentState = State.Standby;
                    }
                    else
                    {
                        if (
                            MessageBox.Show(MessageStorage.AutoCalibrateMessage,
                                "New Calibration", MessageBoxButtons.YesNo) == DialogResult.Yes)
                        {
                            // A starting roundness magnitude above 5 needs a second confirmation
                            // before calibration begins.
                            if (Math.Abs(sharpLockLibrary.getAverageAbsoluteRoundness()) > 5)
                            {
                                if (
                                    MessageBox.Show(
                                        "The Average Absolute Roundness is greater then 5. This can cause errors in the calibration. Continue?",
                                        "New Calibration",
                                        MessageBoxButtons.YesNo) == DialogResult.No)
                                {
                                    return;
                                }
                            }
                            // The library's calibration begins before the start value and frame
                            // number are recorded.
                            sharpLockLibrary.AutoCalibrate();
                            // The start value and frame number are recorded here. Both the end
                            // test and the step logic measure from them.
                            AutoCalibrationStartValue = sharpLockLibrary.getAverageAbsoluteRoundness();
                            // Calibration moves toward the side with more travel left. With
                            // MaxStep 10000 and position 3000, the 7000 steps remaining exceed
                            // 5000, so it moves up.
                            if ((myFocuser.MaxStep - myFocuser.Position) > (myFocuser.MaxStep / 2))
                            {
                                MoveAutoUp = true;
                            }
                            else
                            {
                                MoveAutoUp = false;
                            }
                            FrameCount = sharpLockLibrary.getFrameNumberDisplay();
                            CurrentState = State.AutomaticCalibration;
                            Displaynotify("FocusLock Update", "Auto-calibration started");
                            return;
                        }
                    }
                }
                else
                {
                    MessageBox.Show(MessageStorage.GeneralConnectionError);
                    return;
                }
            }
            else
            {
                MessageBox.Show("You must be connected to calibrate.");
            }
        }

        /// <summary>
        /// Mirrors the automatic path, but sets no direction. Manual calibration never calls
        /// AutocalibrationStep, so the user moves the focuser, for example through the Focuser
        /// Control window.
        /// </summary>
        private void manualCalibrationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (Connected())
            {
                if (CurrentState == State.AutomaticCalibration)
                {
                    MessageBox.Show("An automatic calibration is in progress, you must abort it to continue.");
                    return;
                }
                if (sharpLockLibrary != null)
                {
                    if (CurrentState == State.ManualCalibration)
                    {
                        // The too-short test is the same as the automatic one. With a start value
                        // of 3 and start frame 100, ending at frame 105 is too short (5 frames).
                        // Ending at frame 120 with magnitude 12 is still too short, since 3 + 10 =
                        // 13 is at least 12. A magnitude of 14 passes and finishes.
                        if (
                            (sharpLockLibrary.getFrameNumberDisplay() - FrameCount < 10) ||
                            (Math.Abs(ManualCalibrationStartValue) + 10 >= Math.Abs(sharpLockLibrary.getAverageAbsoluteRoundness())))
                        {
                            //You don't want to abort the calibration
                            if (
                                MessageBox.Show(MessageStorage.TooShortCalibrationError, "Abort?", MessageBoxButtons.YesNo) ==
                                DialogResult.No)
                            {
                                return;
                            }
                            CurrentState = State.Standby;
                            sharpLockLibrary.AbortCalibration();
                        }
                        else
                        {
                            // Manual calibration is also finished by calling AutoCalibrate. The
                            // only difference is that the user, not AutocalibrationStep, moves the
                            // focuser.
                            sharpLockLibrary.AutoCalibrate();
                            CurrentState = State.Standby;
                        }
                    }
                    else
                    {
                        if (
                            MessageBox.Show(MessageStorage.AutoCalibrateMessage + "\nPress the manual calibration option again to finish.",
                                "New Calibration", MessageBoxButtons.YesNo) == DialogResult.Yes)
                        {
                            if (Math.Abs(sharpLockLibrary.getAverageAbsoluteRoundness()) > 5)
                            {
                                if (
                                    MessageBox.Show(
                                        "The Average Absolute Roundness is greater then 5. This can cause errors in the calibration. Continue?",
                                        "New Calibration",
                                        MessageBoxButtons.YesNo) == DialogResult.No)
                                {
                                    return;
                                }
                            }

                            sharpLockLibrary.AutoCalibrate();
                            ManualCalibrationStartValue = sharpLockLibrary.getAverageAbsoluteRoundness();
                            FrameCount = sharpLockLibrary.getFrameNumberDisplay();
                            CurrentState = State.ManualCalibration;
                            Displaynotify("FocusLock Update", "Manual calibration started");
                            return;
                        }
                    }
                }
                else
                {
                    MessageBox.Show(MessageStorage.GeneralConnectionError);
                    return;
                }
            }
            else
            {
                MessageBox.Show("You must be connected to calibrate.");
            }
        }



        /// <summary>
        /// The menu items do not toggle themselves, so each handler flips Checked, saves the
        /// setting, and applies it.
        /// </summary>
        private void alwaysOnTopToolStripMenuItem_Click(object sender, EventArgs e)
        {
            alwaysOnTopToolStripMenuItem.Checked = !alwaysOnTopToolStripMenuItem.Checked;
            Settings.Default.AlwaysOnTop = alwaysOnTopToolStripMenuItem.Checked;
            Settings.Default.Save();
            TopMost = alwaysOnTopToolStripMenuItem.Checked;
        }

        /// <summary>
        /// createImage reads this setting for every pixel, so the next frame drawn uses the new
        /// stretch.
        /// </summary>
        private void useLogStretchToolStripMenuItem_Click(object sender, EventArgs e)
        {
            useLogStretchToolStripMenuItem.Checked = !useLogStretchToolStripMenuItem.Checked;
            Settings.Default.UseLogStretchInImage = useLogStretchToolStripMenuItem.Checked;
            Settings.Default.Save();
        }

        /// <summary>
        /// Only makes the plots form visible. Its values come from the tick through
        /// updateFocusLockValues.
        /// </summary>
        private void viewPlotsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (sharpLockLibrary != null)
            {
                ViewAdvancePlots.Visible = true;
            }
            else
            {
                MessageBox.Show(MessageStorage.ViewPlotError);
            }
        }

        /// <summary>
        /// Read by ConnectAll after a successful connection to decide whether to start the lock
        /// without a click.
        /// </summary>
        private void autoStartOnConnectToolStripMenuItem_Click(object sender, EventArgs e)
        {
            autoStartOnConnectToolStripMenuItem.Checked = !autoStartOnConnectToolStripMenuItem.Checked;
            Settings.Default.autoStartOnConnect = autoStartOnConnectToolStripMenuItem.Checked;
            Settings.Default.Save();
        }

        /// <summary>
        /// Same setup dialog as the Setup button.
        /// </summary>
        private void newFocusLockSettingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            launchSetup();
        }

        /// <summary>
        /// The About box is shown without blocking the main window.
        /// </summary>
        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var about = new AboutBox();
            about.Visible = true;
        }

        /// <summary>
        /// Failures are logged and shown in the custom error box with the innermost exception
        /// message.
        /// </summary>
        private void checkForUpdatesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                EventLogger.LogMessage(MessageStorage.CheckForUpdates, TraceLevel.Info);
                newVersionChecker.CheckForNewVersion(Assembly.GetExecutingAssembly(), "FocusLock", true,
                    Resources.FocusLock_64x64);
            }
            catch (Exception exc)
            {
                LogAndDisplayException("Update Checker Failure", exc);
            }
        }

        private void helpToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            try
            {
                // The help file is expected next to the executable, and the path is built with a
                // backslash separator.
                string helpFilename = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                helpFilename += "\\FocusLock Help.chm";
                new Process { StartInfo = { FileName = helpFilename } }.Start();
            }
            catch
            {
                MessageBox.Show("Unable to load help files.");
            }
        }

        /// <summary>
        /// The licence form is shown modally, and any exception it raises is ignored.
        /// </summary>
        private void licenseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                var about = new FirstForm();
                about.ShowDialog();
            }
            catch
            {
            }
        }

        private void resetToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Reset is refused while the lock is running. It clears the library state and all user
            // settings, then rechecks for a calibration coefficient.
            if (StopLock.Enabled)
            {
                MessageBox.Show(MessageStorage.ConnectedResetError);
                return;
            }
            if (MessageBox.Show(MessageStorage.ResetButtonMessage, "Reset", MessageBoxButtons.YesNo) ==
                DialogResult.Yes)
            {
                if (sharpLockLibrary != null)
                {
                    sharpLockLibrary.Reset();
                    // Setting firstTime makes the next tick call ConnectFocuser on the reset
                    // library, if the focuser is connected.
                    firstTime = true;
                }
                else
                {
                    // With no live library, a temporary instance is used for the reset.
                    var ms = new SharpLockLibrary();
                    ms.Reset();
                }

                // Settings.Default.Reset restores every user setting to its default, and Save
                // persists that.
                Settings.Default.Reset();
                Settings.Default.Save();
                checkForCalCoef();
            }
        }

        private void systemWizardToolStripMenuItem_Click(object sender, EventArgs e)
        {
            MessageBox.Show("The setup wizard is not yet available.");
        }

        /// <summary>
        /// Nothing is redrawn here. createImage reads the gain again for the next frame.
        /// </summary>
        private void hScrollBar1_Scroll(object sender, ScrollEventArgs e)
        {
            // This converts back from the scroll bar to a fraction. Position 45 stores 0.45, and
            // nothing is saved when the value is unchanged.
            double imageGain = Convert.ToDouble(GainScrollBar.Value)/100;
            if (Settings.Default.ImageGain == imageGain)
            {
                return;
            }
            Settings.Default.ImageGain = imageGain;
            Settings.Default.Save();
        }

        /// <summary>
        /// Maps raw pixel values to an 8-bit grey or red ramp using the frame's min and max, the
        /// gain and the stretch setting, then letterboxes the result into a bitmap the size of the
        /// picture box. It is called from ProcessImage on the thread that delivered the frame.
        /// </summary>
        private Image createImage(int[,] imageArray, int max, int min)
        {
            var img = new Bitmap(imageArray.GetLength(0), imageArray.GetLength(1));
            Color col;
            int colorVal = 0;
            int modVal = 0;
            // The gain is read once per frame, so a change takes effect from the next frame
            // onward.
            double gain = Settings.Default.ImageGain;
            // max is the divisor in both stretches, so it is forced to at least 1 to avoid a
            // divide by zero on a black frame.
            if (max < 1)
            {
                max = 1;
            }

            for (int i = 0; i < imageArray.GetLength(0); i++)
            {
                for (int j = 0; j < imageArray.GetLength(1); j++)
                {
                    try
                    {
                        if (Settings.Default.UseLogStretchInImage)
                        {
                            // Gain shifts the black point up by a fraction of the range. For min
                            // 100, max 1100 and gain 0.5, a pixel of 1100 gives 1100 - 100 - 500 =
                            // 500.
                            modVal = Convert.ToInt32(imageArray[i, j] - min - (max - min)*gain);
                            if (modVal <= 0)
                            {
                                // Pixels at or below the shifted black point get 1 rather than 0,
                                // which keeps the logarithm defined.
                                colorVal = 1;
                            }
                            else
                            {
                                // The scaled value is divided by max, not by the range. The 500
                                // above becomes 500*255/1100 = 115, and log2(115)*31 then gives
                                // about 212.
                                colorVal = modVal*255/max;
                                if (colorVal == 0)
                                {
                                    colorVal = 1;
                                }
                                // Values of at most 255 map through log2 to at most about 247, so
                                // 31 keeps the log stretch inside the byte range.
                                colorVal = Convert.ToInt32((Math.Log(colorVal, 2))*31);
                            }
                        }
                        else
                        {
                            // In the linear stretch, for min 100, max 1100 and gain 0.5, a pixel
                            // of 1100 gives top 500 and 500*255/1100 = 115. A pixel of 600 gives
                            // top 0, raised to 1, and 1*255/1100 is 0, which is black.
                            int top = Convert.ToInt32(imageArray[i, j] - (max - min)*gain);
                            top = top - min;
                            if (top <= 0)
                            {
                                top = 1;
                            }
                            // In the linear stretch, values of max or more can exceed 255. The
                            // clamp below catches them.
                            colorVal = top*255/max;
                        }
                    }
                    catch (Exception exception)
                    {
                        EventLogger.LogMessage("Image Processing error" + exception + "\n" + exception.Message,
                            TraceLevel.Error);
                    }
                    // This clamp also applies when the try block throws, in which case colorVal
                    // keeps the previous pixel's value.
                    if (colorVal > 255)
                    {
                        colorVal = 255;
                    }

                    if (Settings.Default.NightMode)
                    {
                        // Night mode puts the level into the red channel only, keeping green and
                        // blue at 0.
                        col = Color.FromArgb(colorVal, 0, 0);
                    }
                    else
                    {
                        col = Color.FromArgb(colorVal, colorVal, colorVal); //Greys
                    }

                    img.SetPixel(i, j, col);
                }
            }
            // The output takes the picture box's size at the moment of the call, so a resized box
            // changes the next frame's size.
            float bgWidth = LastCameraImage.Width;
            float bgHeight = LastCameraImage.Height;
            var brush = new SolidBrush(Color.Black);
            Bitmap bitmap = img;

            // The frame is letterboxed to fit the picture box. A 640x480 frame in a 311x235 box
            // scales by about 0.486 to 311x233, centred with a 1-pixel top margin.
            float scale = Math.Min(bgWidth/bitmap.Width, bgHeight/bitmap.Height);
            var bmp = new Bitmap((int) bgWidth, (int) bgHeight);
            Graphics graph = Graphics.FromImage(bmp);
            int scaleWidth = (int) (bitmap.Width*scale);
            int scaleHeight = (int) (bitmap.Height*scale);
            // The background is filled black so the unused letterbox bands do not show stale
            // content.
            graph.FillRectangle(brush, new RectangleF(0, 0, bgWidth, bgHeight));
            graph.DrawImage(bitmap, new Rectangle(((int) bgWidth - scaleWidth)/2, ((int) bgHeight - scaleHeight)/2, scaleWidth, scaleHeight));
            // The graphics object, the brush and the unscaled bitmap are all released here. Only
            // the letterboxed bitmap is returned, and the picture box update in ProcessImage
            // disposes it later when a new one replaces it.
            graph.Dispose();
            brush.Dispose();
            img.Dispose();
            return bmp;
        }


        /// <summary>
        /// The order within a frame is: draw it, gate the lock on the main camera's imaging state,
        /// then analyse it. Drawing errors are logged and do not stop the analysis.
        /// </summary>
        private void ProcessImage(ImageData data)
        {
            try
            {
                // The image arrives on the camera's thread, so the picture box takes it on the UI
                // thread: a picture box changed from two threads breaks its painting under Mono.
                Image image = createImage(data.myLastImage, data.MaxVal, data.MinVal);
                // The image it replaces is released there.
                InvokerBtn.BeginInvoke(new MethodInvoker(delegate
                {
                    Image shown = LastCameraImage.Image;
                    LastCameraImage.Image = image;
                    if (shown != null) shown.Dispose();
                }));
            }
            catch (Exception e)
            {
                EventLogger.LogMessage(e.Message, TraceLevel.Error);
            }

            // Without a library the frame is shown but neither gated nor analysed.
            if (sharpLockLibrary != null)
            {
                // With a main camera attached, the lock is started or stopped on each guide frame,
                // so it only runs between exposures.
                if (Settings.Default.OnlyFocusBetweenExposures && myMainCamera != null)
                {
                    // The lock is gated only when the state is LockIsRunning, so a stopped lock or
                    // a calibration is not started here.
                    if (CurrentState == State.LockIsRunning)
                    {
                        if (!myMainCamera.Imaging)
                        {
                            sharpLockLibrary.StartLock();
                        }
                        else
                        {
                            sharpLockLibrary.StopSharpLock();
                        }
                    }
                }

                try
                {
                    // A copy of the pixel array is passed, so the analysis does not share the
                    // array kept in ImageData.
                    sharpLockLibrary.AnalyseMatrix(data.XGuideImageProfile, data.YGuideImageProfile, data.FlattenGuideImage,
                        data.ImageTotalPixelSize, (Array) data.myLastImage.Clone(), data.CameraXsize, data.CameraYsize);
                }
                catch (Exception e)
                {
                    EventLogger.LogMessage(e);
                }
            }
        }

        /// <summary>
        /// The device connection goes through ConnectionHandler with the field passed by reference.
        /// A connection failure shows a box naming the configured focuser, while a library failure
        /// is only logged and leaves SetupLock unchanged.
        /// </summary>
        private void ConnectFocuser()
        {
            try
            {
                ConnectionHandler.ConnectFocuser(ref myFocuser);
                try
                {
                    sharpLockLibrary.ConnectFocuser();
                    SetupLock.Enabled = true;
                }
                catch (Exception ex)
                {
                    EventLogger.LogMessage(ex);
                }
            }
            catch
            {
                MessageBox.Show(MessageStorage.FocuserConnectionError + Settings.Default.FocuserName);
            }
        }

        /// <summary>
        /// For an exception with outer message "wrapper" and inner message "timeout", the box shows
        /// "Update Checker Failure: timeout", while the log and details text carry the full outer
        /// exception.
        /// </summary>
        internal void LogAndDisplayException(string extraMessage, Exception exc)
        {
            string logError = extraMessage + ": ";
            Exception outerException = exc;
            // The dialog shows the innermost message, while the full outer exception goes to the
            // log and the details box.
            while (outerException.InnerException != null)
            {
                outerException = outerException.InnerException;
            }
            logError += outerException.Message;
            EventLogger.LogMessage(exc);
            var extBox = new CustomErrorBox(logError, exc.ToString());
            extBox.ShowDialog();
        }

        /// <summary>
        /// Called from each tick during automatic calibration, but it acts at most once per new
        /// frame. Trace with a start of 4, start frame 100, FramesBetweenAutofocusSteps 5 and
        /// magnitude 10: at frame 105 it steps by AutoCalibrateStepSize, and at frame 110 it nudges
        /// by 1 and steps again. From magnitude 19 it stops moving and waits for frame 116 to
        /// finish.
        /// </summary>
        private void AutocalibrationStep()
        {
            double CurrentFocuserAbsolutePosition = sharpLockLibrary.getAverageAbsoluteRoundness();
            double FrameNumber = sharpLockLibrary.getFrameNumberDisplay();
            double CurrentFocuserRelativePosition = sharpLockLibrary.getAverageAbsoluteRoundness();
            // A calibration step runs at most once per new frame number, even though the timer
            // ticks far more often.
            if (lastFrame == FrameNumber)
            {
                return;
            }
            lastFrame = FrameNumber;
            // Auto calibration finishes once the absolute roundness is at least 15 beyond its
            // starting magnitude and at least 16 frames have passed. With a start of 4, this needs
            // a magnitude of 19 or more.
            if ((Math.Abs(AutoCalibrationStartValue) + 15) <= Math.Abs(CurrentFocuserAbsolutePosition))
            {
                if ((FrameNumber - FrameCount) >= 16)
                {
                    // The same call that began calibration finishes it once both conditions hold.
                    sharpLockLibrary.AutoCalibrate();
                    CurrentState = State.Standby;
                }
            }
            else if (FrameNumber % 11 == 0)
            {
                //Move the focuser at least once every 11 frames if we are not at the focus point.
                if (MoveAutoUp)
                {
                    // Move takes an absolute target, so each move is the current position plus or
                    // minus the amount.
                    myFocuser.Move(myFocuser.Position + 1);
                }
                else
                {
                    myFocuser.Move(myFocuser.Position - 1);
                }
            }
            // The regular step uses a 14-unit bound rather than 15, so stepping stops one unit
            // before the finish test. The step size and interval come from the settings.
            if (((Math.Abs(AutoCalibrationStartValue) + 14) >= Math.Abs(CurrentFocuserRelativePosition)) && ((FrameNumber % Settings.Default.FramesBetweenAutofocusSteps) == 0))
            {
                if (MoveAutoUp)
                {
                    myFocuser.Move(myFocuser.Position + Settings.Default.AutoCalibrateStepSize);
                }
                else
                {
                    myFocuser.Move(myFocuser.Position - Settings.Default.AutoCalibrateStepSize);
                }
            }
        }

        /// <summary>
        /// Used by the IsAtFocus scripting query. With a non-zero Ks, a relative roundness of -3
        /// and an absolute roundness of 12, the tilt error is |12 - 3| = 9 and focus is reported.
        /// With an absolute roundness of 30, the tilt error is 27 and it is not.
        /// </summary>
        private bool atFocus()
        {
            bool inFocus = false;
            double CurrentFocuserRelativePosition = sharpLockLibrary.getAverageRelativeRoundness();
            double CurrentFocuserAbsolutePosition = sharpLockLibrary.getAverageAbsoluteRoundness();
            double TiltError = Math.Abs(CurrentFocuserAbsolutePosition - Math.Abs(CurrentFocuserRelativePosition));
            // A Ks of zero means no calibration coefficient is present. In that case only the
            // absolute roundness is judged, within 5.
            if (sharpLockLibrary.getKs() == 0)
            {
                if (Math.Abs(CurrentFocuserAbsolutePosition) <= 5)
                {
                    inFocus = true;
                }
            }
            else
            {
                // When calibrated, focus needs a relative roundness within 5 and a gap under 20
                // between the absolute and relative magnitudes.
                if ((Math.Abs(CurrentFocuserRelativePosition) <= 5) && (TiltError < 20))
                {
                    inFocus = true;
                }
            }
            return inFocus;
        }

        /// <summary>
        /// Shows or hides the missing-coefficient notice. When a library exists, only its Ks is
        /// consulted.
        /// </summary>
        private void checkForCalCoef()
        {
            
            // With no live library, a temporary instance is used to read the stored coefficient.
            if (sharpLockLibrary == null)
            {
                var ms = new SharpLockLibrary();
                if (ms.getKs() == 0 )
                {
                    StatusMessage.Text = "No Calibration Coefficient found.";
                    StatusMessage.Visible = true;
                }
                else
                {
                    StatusMessage.Visible = false;
                }
            }
            else
            {
                if (sharpLockLibrary.getKs() == 0)
                {
                    StatusMessage.Text = "No Calibration Coefficient found.";
                    StatusMessage.Visible = true;
                }
                else
                {
                    StatusMessage.Visible = false;
                }
            }            
        }

        /// <summary>
        /// Only the guide camera and the focuser count toward being connected. The filter wheel and
        /// the main camera are optional.
        /// </summary>
        private bool Connected()
        {
            if ((myFocuser == null) || (myCamera == null))
            {
                return false;
            }
            if (myCamera.Connected && myFocuser.Connected)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Opens the setup dialog modally. The flag stays set for the dialog's whole lifetime, so
        /// ticks, frames and filter events are ignored while setup may be changing the library and
        /// the offsets.
        /// </summary>
        private void launchSetup()
        {
            setupRunning = true;
            SettingsForm settingsForm;
            if (sharpLockLibrary != null)
            {
                myFilterWheelOffsetsDictionary = FilterWheelOffsetStorage.loadOffsets();
                // The dialog receives the live library, the filter wheel (which may be null) and a
                // freshly loaded offsets dictionary.
                settingsForm = new SettingsForm(sharpLockLibrary, myFilterWheel, myFilterWheelOffsetsDictionary);
                // The start status is refreshed only when neither button is enabled, so opening
                // setup does not disturb a lock that is ready or running.
                if (!(StartLock.Enabled) && !(StopLock.Enabled))
                {
                    sharpLockLibrary.updateStartStatus();
                }
            }
            else
            {
                // Without a library, the dialog opens without calibration or filter data.
                settingsForm = new SettingsForm();
            }
            settingsForm.ShowDialog(this);
            // Offsets are reloaded after the dialog, because setup may have changed them.
            myFilterWheelOffsetsDictionary = FilterWheelOffsetStorage.loadOffsets();
            checkForCalCoef();
            setupRunning = false;
        }

        /// <summary>
        /// Only non-empty keys are applied. Names such as "FWMode" and
        /// "ReferenceRelativeRoudnessAngle" must match saveSetting's spelling exactly. A value that
        /// fails to convert throws before Save, so earlier keys are changed in memory but not
        /// saved.
        /// </summary>
        private void loadSetting(XMLReadWriteSettings file)
        {
            SharpLockLibrary SharpLockLibraryTemp;

            // Without a live library, the calibration values go into a fresh instance. Settings
            // are saved at the end either way.
            if (sharpLockLibrary == null)
            {
                SharpLockLibraryTemp = new SharpLockLibrary();
            }
            else
            {
                SharpLockLibraryTemp = sharpLockLibrary;
            }

            // Keys that are empty or absent keep their current values, so partial profiles can be
            // loaded.
            if (file.getValueAtKey("FocuserName") != string.Empty)
            {
                Settings.Default.FocuserName = file.getValueAtKey("FocuserName");
            }
            if (file.getValueAtKey("CameraName") != string.Empty)
            {
                Settings.Default.CameraName = file.getValueAtKey("CameraName");
            }
            if (file.getValueAtKey("FilterWheelName") != string.Empty)
            {
                Settings.Default.FilterWheelName = file.getValueAtKey("FilterWheelName");
            }
            if (file.getValueAtKey("CameraMode") != string.Empty)
            {
                Settings.Default.CameraMode = file.getValueAtKey("CameraMode");
            }
            if (file.getValueAtKey("FramesBetweenAutofocusSteps") != string.Empty)
            {
                Settings.Default.FramesBetweenAutofocusSteps = Convert.ToInt32(file.getValueAtKey("FramesBetweenAutofocusSteps"));
            }
            if (file.getValueAtKey("AutoCalibrateStepSize") != string.Empty)
            {
                Settings.Default.AutoCalibrateStepSize = Convert.ToInt32(file.getValueAtKey("AutoCalibrateStepSize"));
            }
            if (file.getValueAtKey("AutoFocusGain") != string.Empty)
            {
                Settings.Default.AutoFocusGain = Convert.ToDouble(file.getValueAtKey("AutoFocusGain"));
            }
            if (file.getValueAtKey("AutoStartOnConnectAll") != string.Empty)
            {
                Settings.Default.autoStartOnConnect = Convert.ToBoolean(file.getValueAtKey("AutoStartOnConnectAll"));
            }
            if (file.getValueAtKey("Ks") != string.Empty)
            {
                // Calibration values go into the library instance, not into Settings, so they take
                // effect at once on a live library.
                SharpLockLibraryTemp.setKs(Convert.ToDouble(file.getValueAtKey("Ks")));
            }
            if (file.getValueAtKey("Kc") != string.Empty)
            {
                SharpLockLibraryTemp.setKc(Convert.ToDouble(file.getValueAtKey("Kc")));
            }
            if (file.getValueAtKey("RelativeRoundnessOffset") != string.Empty)
            {
                SharpLockLibraryTemp.setOffsetReference(Convert.ToDouble(file.getValueAtKey("RelativeRoundnessOffset")));
            }
            if (file.getValueAtKey("TimeConstant") != string.Empty)
            {
                SharpLockLibraryTemp.setTimeConstant(Convert.ToInt32(file.getValueAtKey("TimeConstant")));
            }
            if (file.getValueAtKey("StopGap") != string.Empty)
            {
                SharpLockLibraryTemp.setStopGap(Convert.ToInt32(file.getValueAtKey("StopGap")));
            }
            if (file.getValueAtKey("ReferenceRelativeRoudnessAngle") != string.Empty)
            {
                SharpLockLibraryTemp.setReferenceRelativeRoundnessAngleValue(Convert.ToDouble(file.getValueAtKey("ReferenceRelativeRoudnessAngle")));
            }
            if (file.getValueAtKey("FWMode") != string.Empty)
            {
                Settings.Default.FilterWheelMode = file.getValueAtKey("FWMode");
            }
            if (file.getValueAtKey("FocuserMode") != string.Empty)
            {
                Settings.Default.FocuserMode = file.getValueAtKey("FocuserMode");
            }
            // Persists the Settings values. The library values set above are not part of Settings.
            Settings.Default.Save();
        }

        /// <summary>
        /// Writes device names and modes, calibration step settings, auto start, and the library's
        /// calibration values. file.saveSettings at the end writes the file.
        /// </summary>
        private void saveSetting(XMLReadWriteSettings file)
        {
            SharpLockLibrary SharpLockLibraryTemp;
            if (sharpLockLibrary == null)
            {
                // Without a live library, the values saved come from a fresh instance.
                SharpLockLibraryTemp = new SharpLockLibrary();
            }
            else
            {
                SharpLockLibraryTemp = sharpLockLibrary;
            }

            file.writeSettings("FocuserName", Settings.Default.FocuserName);
            file.writeSettings("CameraName", Settings.Default.CameraName);
            file.writeSettings("FilterWheelName", Settings.Default.FilterWheelName);

            file.writeSettings("CameraMode", Settings.Default.CameraMode);
            file.writeSettings("FWMode", Settings.Default.FilterWheelMode);
            file.writeSettings("FocuserMode", Settings.Default.FocuserMode);

            file.writeSettings("FramesBetweenAutofocusSteps", Convert.ToString(Settings.Default.FramesBetweenAutofocusSteps));
            file.writeSettings("AutoCalibrateStepSize", Convert.ToString(Settings.Default.AutoCalibrateStepSize));
            file.writeSettings("AutoFocusGain", Convert.ToString(Settings.Default.AutoFocusGain));

            file.writeSettings("AutoStartOnConnectAll", Convert.ToString(Settings.Default.autoStartOnConnect));

            // The numeric values are written with ToString in the current culture, and loadSetting
            // reads them back with Convert in the same way.
            file.writeSettings("ReferenceRelativeRoudnessAngle", SharpLockLibraryTemp.getReferenceRelativeRoundnessAngle().ToString());
            file.writeSettings("ReferenceRelativeRoudness", SharpLockLibraryTemp.getReferenceRelativeRoundness().ToString());
            file.writeSettings("Ks", SharpLockLibraryTemp.getKs().ToString());
            file.writeSettings("Kc", SharpLockLibraryTemp.getKc().ToString());
            file.writeSettings("RelativeRoundnessOffset", SharpLockLibraryTemp.getOffsetReference().ToString());
            file.writeSettings("TimeConstant", SharpLockLibraryTemp.getTimeConstant().ToString());
            file.writeSettings("StopGap", SharpLockLibraryTemp.getStopGap().ToString());
            file.saveSettings();
        }

        /// <summary>
        /// Binds the current library to myFocuser. It runs from UpdateConnectionStates after each
        /// new library is created, and from the tick when no library exists but the focuser is
        /// connected.
        /// </summary>
        private void StartFocusLock()
        {
            sharpLockLibrary.ConnectFocuser();
            sharpLockLibrary.ConnectFocuserRemote(myFocuser);
        }

        /// <summary>
        /// Runs every 125 ms, the interval set in InitializeComponent. It also runs directly from
        /// ConnectAll before auto start.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            // While the setup dialog is open, ticks, images and filter changes are all ignored.
            // The setup may be changing the same library.
            if (setupRunning)
            {
                return;
            }
            // The timer is stopped for the duration of the tick, because the work here can show
            // message boxes and pump messages. Otherwise a second tick could run inside the first.
            MainTimer.Stop();
            updateLockStartDisplay();
            // The focuser control window is refreshed every tick, with whatever focuser reference
            // is current, null included.
            focuserControl.UpdateFocuser(myFocuser);
            if ((sharpLockLibrary == null) && (myFocuser != null) && myFocuser.Connected)
            {
                StartFocusLock();
                SetupLock.Enabled = true;
            }
            if (Connected())
            {
                if (sharpLockLibrary == null)
                {
                    StartLock.Enabled = false;
                }
                else if (Connected())
                {
                    StartLock.Enabled = sharpLockLibrary.GetStartStatus();
                }
            }
            else
            {
                StartLock.Enabled = false;
            }
            try
            {
                if (myFocuser != null)
                {
                    if (myFocuser.Connected == true)
                    {
                        // The library is connected to the focuser once per connection. The flag
                        // re-arms whenever the focuser is missing or disconnected.
                        if (firstTime)
                        {
                            // An exception from the library's ConnectFocuser falls into the catch
                            // below, which drops the focuser.
                            sharpLockLibrary.ConnectFocuser();
                            SetupLock.Enabled = true;
                            firstTime = false;
                        }
                    }
                    else
                    {
                        firstTime = true;
                    }
                }
                else
                {
                    firstTime = true;
                }
            }
            catch (Exception tException)
            {
                // After a focuser error the reference is dropped, so later ticks treat the focuser
                // as absent until it is reconnected.
                myFocuser = null;
                MessageBox.Show("Focuser Update Error. " +
                               "Shutting down the Focuser Connection. " +
                               "Check the error log for more details.");

                EventLogger.LogMessage("Focuser Update Error. " +
                                       "Shutting down the Focuser Connection.\n" +
                                       tException + "\n" + tException.Message, TraceLevel.Error);
            }
            try
            {
                // The plots form receives the current library each tick, so it follows the
                // replacements made in UpdateConnectionStates.
                ViewAdvancePlots.updateFocusLockValues(sharpLockLibrary);
            }
            catch (Exception ex)
            {
                EventLogger.LogMessage(ex);
            }
            // Colours, SNR and calibration stepping all happen in updateFocusLockValues, which
            // runs while MainTimer is stopped.
            updateFocusLockValues();

            MainTimer.Start();
        }
        /// <summary>
        /// Recomputes the lights and the calibration display from the library averages. Until a
        /// frame has been shown, the focus colour stays at its default of green and no SNR colour
        /// is set.
        /// </summary>
        private void updateFocusLockValues()
        {
            FocusColorStates focusColor = FocusColorStates.Green;
            if (sharpLockLibrary != null)
            {
                try
                {
                    if (Connected())
                    {
                        StartLock.Enabled = sharpLockLibrary.GetStartStatus();
                        StopLock.Enabled = sharpLockLibrary.GetStopStatus();
                    }
                    double CurrentFocuserAbsolutePosition = 0;
                    // Because the position is still 0 here, this initial tilt error is just the
                    // absolute roundness magnitude. It is set to 0 below when uncalibrated.
                    double TiltError = Math.Abs(sharpLockLibrary.getAverageAbsoluteRoundness() - Math.Abs(CurrentFocuserAbsolutePosition));
                    if (LastCameraImage.Image != null)
                    {
                        if (sharpLockLibrary.getKs() == 0)
                        {
                            // Uncalibrated, the absolute roundness is judged and the tilt error is
                            // ignored.
                            CurrentFocuserAbsolutePosition = sharpLockLibrary.getAverageAbsoluteRoundness();
                            TiltError = 0;
                        }
                        else
                        {
                            CurrentFocuserAbsolutePosition = sharpLockLibrary.getAverageRelativeRoundness();
                        }

                        // Green means a magnitude under 3, and yellow means between 3 and 10.
                        // Either colour also needs a tilt error under 20.
                        if ((Math.Abs(CurrentFocuserAbsolutePosition) < 3) && TiltError < 20)
                        {
                            focusColor = FocusColorStates.Green;
                        }
                        else if ((Math.Abs(CurrentFocuserAbsolutePosition) > 3) &&
                                 (Math.Abs(CurrentFocuserAbsolutePosition) < 10) && TiltError < 20)
                        {
                            focusColor = FocusColorStates.Yellow;
                        }
                        else
                        {
                            focusColor = FocusColorStates.Red;
                        }

                        // The low-SNR balloon is shown once and re-armed only after SNR rises
                        // above 20. A reading of exactly 0 never raises it.
                        if (sharpLockLibrary.getSNR() > 20)
                        {
                            SNRStatus.BackColor = Color.Green;
                            BalloonAlertDisplayed = false;
                        }
                        else if (sharpLockLibrary.getSNR() > 10)
                        {
                            SNRStatus.BackColor = Color.Yellow;
                        }
                        else
                        {
                            SNRStatus.BackColor = Color.Red;
                            if (!BalloonAlertDisplayed && (sharpLockLibrary.getSNR() != 0))
                            {
                                Displaynotify("FocusLock Alert", "Warning, very low SNR.");
                                BalloonAlertDisplayed = true;
                            }
                        }
                    }
                    // During either calibration, the focus light uses darker shades so calibration
                    // is visible at a glance.
                    bool inCalibrationMode = false;
                    if ((CurrentState == State.AutomaticCalibration) || (CurrentState == State.ManualCalibration))
                    {
                        StatusMessage.Text = "Calibration in progress.";
                        if (CurrentState == State.AutomaticCalibration)
                        {
                            // The automatic calibration advances only through this call, so it
                            // moves the focuser from the UI thread at the tick rate.
                            AutocalibrationStep();
                            autoCalibrateToolStripMenuItem.Text = "End Auto Calibration";

                        }
                        if (CurrentState == State.ManualCalibration)
                        {
                            manualCalibrationToolStripMenuItem.Text = "End Manual Calibration";
                        }

                        StatusMessage.Visible = true;
                        inCalibrationMode = true;
                    }
                    else
                    {
                        // Outside calibration, the menu entries return to their start labels.
                        autoCalibrateToolStripMenuItem.Text = "Auto Calibrate";
                        manualCalibrationToolStripMenuItem.Text = "Manual Calibration";
                        if ((sharpLockLibrary != null))
                        {
                            if (sharpLockLibrary.getKs() != 0)
                            {
                                StatusMessage.Visible = false;
                            }
                        }
                    }

                    // A tilt error above 15 turns the status panel yellow and shows the camera
                    // rotation warning.
                    if (TiltError > 15)
                    {
                        StatusStatus.BackColor = Color.Yellow;
                        CameraRotAlert.Visible = true;
                    }
                    else
                    {
                        StatusStatus.BackColor = Color.Green;
                        CameraRotAlert.Visible = false;
                    }
                    switch (focusColor)
                    {
                        case FocusColorStates.Green:
                            if (inCalibrationMode)
                            {
                                FocusStatus.BackColor = Color.DarkGreen;
                            }
                            else
                            {
                                FocusStatus.BackColor = Color.Green;
                            }
                            // The window icon follows the focus colour, so the state shows in the
                            // taskbar as well.
                            Icon = Resources.FocusLock_64x64;
                            break;
                        case FocusColorStates.Yellow:
                            if (inCalibrationMode)
                            {
                                FocusStatus.BackColor = Color.DarkGoldenrod;
                            }
                            else
                            {
                                FocusStatus.BackColor = Color.Yellow;
                            }
                            Icon = Resources.FocusLock_64x64___Yellow;
                            break;
                        case FocusColorStates.Red:
                            if (inCalibrationMode)
                            {
                                FocusStatus.BackColor = Color.DarkRed;
                            }
                            else
                            {
                                FocusStatus.BackColor = Color.Red;
                            }
                            Icon = Resources.FocusLock_64x64___Red;
                            break;
                        case FocusColorStates.Gray:
                            FocusStatus.BackColor = Color.Gray;
                            Icon = Resources.FocusLock_64x64;
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while reading the library turns the status light red, shows the
                    // error off the UI thread, and raises a balloon. The next tick then retries
                    // from scratch.
                    StatusStatus.BackColor = Color.Red;
                    // The error box is shown on a Task so that it does not block the UI thread or
                    // the timer restart.
                    var showError = new Task(delegate
                    {
                        MessageBox.Show("FocusLock error\n" + ex);
                    });
                    showError.Start();
                    Displaynotify("FocusLock Update", "Warning, System error.");
                    EventLogger.LogMessage("FocusLock error\n\n" + ex.Message, TraceLevel.Error);
                }
            }
        }

        /// <summary>
        /// Builds the ImageData that ProcessImage needs: min, max, zeroed x and y profiles, and the
        /// flattened pixels. For a 2x2 frame with (0,0)=10, (1,0)=30, (0,1)=20 and (1,1)=40, it
        /// gives max 40, min 10 and a flattened array of [10, 30, 20, 40].
        /// </summary>
        private static ImageData ProcessImageArray(Int32[,] image)
        {
            Int32 max;
            Int32 min = 256*256*10;
            Int32 CameraXsize;
            Int32 CameraYsize;
            Int32 totalPixels;
            System.Array xProfile;
            System.Array yProfile;
            Double[] flattenImage;
            CameraXsize = image.GetLength(0);
            CameraYsize = image.GetLength(1);
            try
            {
                totalPixels = CameraXsize*CameraYsize;
                xProfile = Array.CreateInstance(typeof (Double), CameraXsize);
                yProfile = Array.CreateInstance(typeof (Double), CameraYsize);
                flattenImage = new Double[totalPixels];
                // max starts at 0, so it is never reported below 0.
                max = 0;
                // The minimum starts far above any 16-bit pixel value, so the first pixel always
                // replaces it.
                min = 65535*100;
                for (Int32 i = 0; i < CameraXsize; i++)
                {
                    // The profiles are zero-filled here. yProfile is filled only on the first column
                    // pass (i == 0), so each entry is set exactly once.
                    xProfile.SetValue(0, i);
                    for (Int32 j = 0; j < CameraYsize; j++)
                    {
                        if (i == 0)
                        {
                            yProfile.SetValue(0, j);
                        }

                        if (image[i, j] > max)
                        {
                            max = image[i, j];
                        }

                        if (image[i, j] < min)
                        {
                            min = image[i, j];
                        }
                        // The image is flattened with x varying fastest. With CameraXsize 4, pixel
                        // (1,2) goes to index 1 + 2*4 = 9.
                        flattenImage[i + (j*CameraXsize)] = Convert.ToDouble(image.GetValue(i, j));
                    }
                }

                // The original array goes into ImageData without a copy.
                ImageData data = new ImageData(image, xProfile, yProfile, flattenImage, totalPixels, CameraXsize, CameraYsize, max, min);
                return data;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Runs when the filter wheel reports a change. With AutoMoveFocuserOnFilterChange set, it
        /// looks up the new filter's stored offset and hands it to the library as the offset
        /// reference.
        /// </summary>
        private void FWEventHandler(object sender, EventArgs e)
        {
            if (setupRunning)
            {
                return;
            }
            try
            {
                if (myFilterWheel != null)
                {
                    if (myFilterWheel.Connected)
                    {
                        try
                        {
                            if ((Settings.Default.AutoMoveFocuserOnFilterChange))
                            {
                                double relativeRoundnessTemporary;
                                // A filter with no stored offset leaves the out value at 0, so the
                                // offset reference is reset to 0.
                                myFilterWheelOffsetsDictionary.TryGetValue(myFilterWheel.FilterName,
                                    out relativeRoundnessTemporary);
                                sharpLockLibrary.setOffsetReference(relativeRoundnessTemporary);
                            }
                        }
                        catch (Exception offsetException)
                        {
                            // If reading the wheel position here throws, the outer catch runs and
                            // the wheel reference is dropped.
                            EventLogger.LogMessage("FilterWheel Offset Update Error\n\n" + myFilterWheel.Position + "\n" +
                                                   offsetException.Message, TraceLevel.Error);
                        }
                    }
                }
            }
            catch (Exception efw)
            {
                // Any error reading the wheel drops it. No further filter changes are handled
                // until it is reconnected.
                myFilterWheel = null;
                EventLogger.LogMessage("FilterWheel Update Error\n\n" + efw.Message, TraceLevel.Error);
            }
        }

        /// <summary>
        /// Runs on whatever thread the camera raises ImageReady on, once per frame. Frames are
        /// ignored during setup and when no camera reference is held.
        /// </summary>
        private void ImageHandler(object sender, EventArgs e)
        {
            if (setupRunning)
            {
                return;
            }
            String ignoreMessage = "Set to ignore large images";
            if (myCamera != null)
            {
                try
                {
                    // Images with more than 65536 elements (256*256) are skipped when
                    // IgnoreLargeImages is set. A 320x240 frame has 76800 elements and is skipped,
                    // while a 256x256 frame is processed.
                    if (((myCamera.Image.LongLength > (256*256L))) && Settings.Default.IgnoreLargeImages)
                    {
                        // The notice is posted to the UI thread with BeginInvoke, so the image
                        // callback returns without waiting for the balloon.
                        InvokerBtn.BeginInvoke(new MethodInvoker(delegate
                        {
                            Displaynotify("Large image received", ignoreMessage+"\nYou can change this in settings");
                        }));
                        return;
                    }
                        // The whole pipeline for a frame runs here, synchronously, before the
                        // event handler returns.
                        ProcessImage(ProcessImageArray(myCamera.Image));
                }
               catch (Exception exc)
                {
                    // A failure in conversion, drawing or analysis shows a modal error box from
                    // the camera's event thread.
                    LogAndDisplayException(MessageStorage.CameraFailure, exc);
                }
            }
        }

        /// <summary>
        /// Colours the buttons from their enabled state: an enabled Start turns green and an
        /// enabled Stop turns red, and otherwise both take the system control colour.
        /// </summary>
        private void updateLockStartDisplay()
        {
            // Without a connection, both buttons are disabled before their colours are chosen.
            if (!Connected())
            {
                StartLock.Enabled = false;
                StopLock.Enabled = false;
            }
            if (StartLock.Enabled)
            {
                StartLock.BackColor = Color.Green;
            }
            else
            {
                StartLock.BackColor = SystemColors.Control;
            }
            if (StopLock.Enabled)
            {
                StopLock.BackColor = Color.Red;
                return;
            }
            StopLock.BackColor = SystemColors.Control;
        }
       

        /// <summary>
        /// Built afresh for each use, once for the validator and once for the licensing client. The
        /// two data fields fill DataSize exactly, 2 plus 14 making 16, with the second starting
        /// where the first ends. The two validation fields sit side by side at offsets 0 and 800.
        /// </summary>
        internal static LicenseTemplate CreateLicenseKeyTemplate()
        {
            // The key layout is five groups of five characters. The data and validation field
            // sizes and offsets below must match the keys being validated.
            var licenseKeyTemplate = new LicenseTemplate
            {
                CharactersPerGroup = 5,
                NumberOfGroups = 5,
                SignatureSize = 109
            };
            licenseKeyTemplate.SetPublicKeyCertificate(
                "A" + "N" + "M" + "L" + "D" + "Q" + "E" + "L" + "L" + "8" + "F" + "g" + "2" + "A" + "h" + "V" + "m" +
                "+" + "9" + "c" + "m" + "B" + "u" + "S" + "A" + "K" + "A" + "+" + "Y" + "0" + "D" + "O" + "V" + "f" + "1" +
                "G" + "p" + "K" + "q" + "L" + "E" + "d" + "C" + "S" + "a" + "4" + "a" + "R" + "n" + "g" + "E" + "=");
            licenseKeyTemplate.DataSize = 16;
            licenseKeyTemplate.AddDataField("ProductID", LicenseKeyFieldType.LicenseKeyFieldType_Integer, 2, 0);
            licenseKeyTemplate.AddDataField("ExpirationDate", LicenseKeyFieldType.LicenseKeyFieldType_DateTime, 14, 2);
            licenseKeyTemplate.AddValidationField("RegistrationName", LicenseKeyFieldType.LicenseKeyFieldType_Text, 800,
                0);
            licenseKeyTemplate.AddValidationField("RegistrationEmail", LicenseKeyFieldType.LicenseKeyFieldType_Text, 800,
                800);
            return licenseKeyTemplate;
        }

        /// <summary>
        /// Reads the first 2048 bytes of the calling assembly's file and returns its linker
        /// timestamp in local time. A stored value of 86400 lands exactly one day after the epoch
        /// before the local conversion.
        /// </summary>
        internal static DateTime RetrieveLinkerTimestamp()
        {
            // The path is that of the assembly calling this method, so the build date belongs to
            // whichever assembly asks.
            string filePath = Assembly.GetCallingAssembly().Location;
            const int c_PeHeaderOffset = 60;
            const int c_LinkerTimestampOffset = 8;
            var b = new byte[2048];
            Stream s = null;

            try
            {
                s = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                s.Read(b, 0, 2048);
            }
            finally
            {
                if (s != null)
                {
                    s.Close();
                }
            }

            // The DWORD at offset 60 of a PE file holds the offset of the PE header, and the
            // linker timestamp sits 8 bytes past it. This assumes both lie inside the first 2048
            // bytes read above.
            int i = BitConverter.ToInt32(b, c_PeHeaderOffset);
            // The timestamp counts seconds since 1970-01-01 UTC. It is turned into local time
            // below.
            int secondsSince1970 = BitConverter.ToInt32(b, i + c_LinkerTimestampOffset);
            var dt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            dt = dt.AddSeconds(secondsSince1970);
            dt = dt.ToLocalTime();
            return dt;
        }

        /// <summary>
        /// The base handler runs first, then the connected-devices prompt can cancel the close.
        /// Once past that, Environment.Exit ends the process with code 0, so nothing after it in
        /// the close sequence runs.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            // The prompt is skipped during a Windows shutdown.
            if (e.CloseReason == CloseReason.WindowsShutDown)
            {
                return;
            }
            if (Connected())
            {
                DialogResult confirmed = MessageBox.Show(this, "Hey, some devices are still connected to FocusLock. " +
                    "Closing without disconnecting can lead to errors. Are you sure you want to close?", "Closing", MessageBoxButtons.YesNo);
                if (confirmed == DialogResult.No)
                {
                    e.Cancel = true;
                    return;
                }
            }
            // Clearing the icon as well as hiding it removes the tray entry.
            FocusLockAlerts.Visible = false;
            FocusLockAlerts.Icon = null;
            // DoEvents lets the hidden tray icon go away before the process exits. Exiting also
            // stops the scripting server.
            Application.DoEvents();
            Environment.Exit(0); //disconnects the interface
        }

        /// <summary>
        /// Shows the welcome balloon. The 1000 ms passed to ShowBalloonTip is the requested display
        /// time.
        /// </summary>
        private void Displaynotify()
        {
            try
            {
                FocusLockAlerts.Icon = Resources.FocusLock_64x64;
                FocusLockAlerts.Text = "FocusLock Message System";
                FocusLockAlerts.Visible = true;
                FocusLockAlerts.BalloonTipTitle = "Welcome to the Jalrobex FocusLock Software";
                FocusLockAlerts.BalloonTipText = "FocusLock messages may be displayed here.";
                FocusLockAlerts.ShowBalloonTip(1000);
            }
            catch (Exception error)
            {
                EventLogger.LogMessage("Error displaying notification" + error, TraceLevel.Error);
            }
        }

        /// <summary>
        /// Every call resets the icon, tooltip text and visibility, so a balloon can be shown even
        /// after the icon was hidden.
        /// </summary>
        private void Displaynotify(string title, string text)
        {
            try
            {
                FocusLockAlerts.Icon = Resources.FocusLock_64x64;
                FocusLockAlerts.Text = "FocusLock Message System";
                FocusLockAlerts.Visible = true;
                FocusLockAlerts.BalloonTipTitle = title;
                FocusLockAlerts.BalloonTipText = text;
                FocusLockAlerts.ShowBalloonTip(1000);
            }
            catch (Exception error)
            {
                EventLogger.LogMessage("Error displaying notification" + error, TraceLevel.Error);
            }
        }

        /// <summary>
        /// Shows the focuser control created in CommonStartup, which the tick refreshes with the
        /// current focuser.
        /// </summary>
        private void focuserControlToolStripMenuItem_Click(object sender, EventArgs e)
        {
            focuserControl.Visible = true;
        }

        private void FocusLockAlerts_Click(object sender, EventArgs e)
        {
            // Minimising and then restoring brings the window to the front from the tray.
            WindowState = FormWindowState.Minimized;
           Show();
            WindowState = FormWindowState.Normal;
        }

        #region Nested type: FocusColorStates
        /// <summary>
        /// Colour chosen for the focus light in updateFocusLockValues. The switch there maps each
        /// value to a panel colour and a window icon.
        /// </summary>
        private enum FocusColorStates
        {
            Red,
            Yellow,
            Green,
            Gray
        };
        #endregion
        #region Nested type: State
        /// <summary>
        /// Operating modes kept in CurrentState. Standby comes first, so it is the field's value
        /// before any assignment.
        /// </summary>
        private enum State
        {
            Standby,
            LockIsRunning,
            AutomaticCalibration,
            ManualCalibration,
            Error
        };
        #endregion

        static FocusLockMainForm()
        {
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Container for the timer, the tooltip and the tray icon. Dispose releases them.
        /// </summary>
        private IContainer components;
        private MenuStrip menuStrip2;
        private ToolStripMenuItem fileToolStripMenuItem;
        private ToolStripMenuItem toolsToolStripMenuItem;
        private ToolStripMenuItem viewToolStripMenuItem;
        private ToolStripMenuItem settingsToolStripMenuItem;
        private ToolStripMenuItem helpToolStripMenuItem;
        private PictureBox LastCameraImage;
        private GroupBox groupBox2;
        private Panel FocusStatus;
        private Button StopLock;
        private Button StartLock;
        private Panel panel7;
        private Panel StatusStatus;
        private Panel SNRStatus;
        private Label label4;
        private Label label3;
        private Label label2;
        private Button SetupLock;
        private ToolStripMenuItem resetToolStripMenuItem;
        private System.Windows.Forms.Timer MainTimer;
        private ToolStripMenuItem autoCalibrateToolStripMenuItem;
        private ToolStripMenuItem connectAllToolStripMenuItem;
        private ToolStripMenuItem helpToolStripMenuItem1;
        private ToolStripMenuItem aboutToolStripMenuItem;
        private ToolStripMenuItem checkForUpdatesToolStripMenuItem;
        private ToolStripMenuItem connectionSettingsToolStripMenuItem;
        private ToolStripMenuItem exitToolStripMenuItem;
        private ToolStripMenuItem saveProfileToolStripMenuItem;
        private ToolStripMenuItem loadProfileToolStripMenuItem;
        private HScrollBar GainScrollBar;
        private Label GainLabel;
        private ToolStripMenuItem useLogStretchToolStripMenuItem;
        private TableLayoutPanel tableLayoutPanel1;
        private Panel StrechGroup;
        private ToolStripMenuItem newFocusLockSettingsToolStripMenuItem;
        private ToolStripMenuItem viewPlotsToolStripMenuItem;
        private ToolTip toolTip1;
        private Label StatusMessage;
        private ToolStripMenuItem manualCalibrationToolStripMenuItem;
        private ToolStripMenuItem autoStartOnConnectToolStripMenuItem;
        private ToolStripMenuItem alwaysOnTopToolStripMenuItem;
        private ToolStripMenuItem licenseToolStripMenuItem;
        private ToolStripMenuItem disconnectAllToolStripMenuItem;
        private NotifyIcon FocusLockAlerts;
        private ToolStripMenuItem focuserControlToolStripMenuItem;
        private Label CameraRotAlert;
        /// <summary>
        /// Hidden button that serves as the target for Invoke and BeginInvoke, so work from the
        /// socket and camera threads runs on the UI thread.
        /// </summary>
        private Button InvokerBtn;

        /// <summary>
        /// Designer components are released only when disposing is true, before the base form's own
        /// cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout and event wiring. MainTimer gets a 125 ms interval but is not started
        /// here, Start and Stop begin disabled, the gain bar runs from 0 to 90 in steps of 1,
        /// InvokerBtn is hidden, and clicking either the tray icon or its balloon restores the
        /// window.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FocusLockMainForm));
            this.menuStrip2 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.connectionSettingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.connectAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.disconnectAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveProfileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.loadProfileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.autoCalibrateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.manualCalibrationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.focuserControlToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.alwaysOnTopToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.useLogStretchToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewPlotsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.settingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.newFocusLockSettingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.autoStartOnConnectToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.licenseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.checkForUpdatesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.resetToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.LastCameraImage = new System.Windows.Forms.PictureBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.CameraRotAlert = new System.Windows.Forms.Label();
            this.StatusMessage = new System.Windows.Forms.Label();
            this.panel7 = new System.Windows.Forms.Panel();
            this.StatusStatus = new System.Windows.Forms.Panel();
            this.SNRStatus = new System.Windows.Forms.Panel();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.FocusStatus = new System.Windows.Forms.Panel();
            this.SetupLock = new System.Windows.Forms.Button();
            this.StopLock = new System.Windows.Forms.Button();
            this.StartLock = new System.Windows.Forms.Button();
            this.MainTimer = new System.Windows.Forms.Timer(this.components);
            this.GainScrollBar = new System.Windows.Forms.HScrollBar();
            this.GainLabel = new System.Windows.Forms.Label();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.StrechGroup = new System.Windows.Forms.Panel();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.FocusLockAlerts = new System.Windows.Forms.NotifyIcon(this.components);
            this.InvokerBtn = new System.Windows.Forms.Button();
            this.menuStrip2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.LastCameraImage)).BeginInit();
            this.groupBox2.SuspendLayout();
            this.panel7.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.StrechGroup.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip2
            // 
            this.menuStrip2.BackColor = System.Drawing.SystemColors.ControlDark;
            this.menuStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.toolsToolStripMenuItem,
            this.viewToolStripMenuItem,
            this.settingsToolStripMenuItem,
            this.helpToolStripMenuItem});
            this.menuStrip2.Location = new System.Drawing.Point(0, 0);
            this.menuStrip2.Name = "menuStrip2";
            this.menuStrip2.Padding = new System.Windows.Forms.Padding(7, 2, 0, 2);
            this.menuStrip2.Size = new System.Drawing.Size(336, 24);
            this.menuStrip2.TabIndex = 1;
            this.menuStrip2.Text = "menuStrip2";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.connectionSettingsToolStripMenuItem,
            this.connectAllToolStripMenuItem,
            this.disconnectAllToolStripMenuItem,
            this.saveProfileToolStripMenuItem,
            this.loadProfileToolStripMenuItem,
            this.exitToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
            this.fileToolStripMenuItem.Text = "File";
            // 
            // connectionSettingsToolStripMenuItem
            // 
            this.connectionSettingsToolStripMenuItem.Name = "connectionSettingsToolStripMenuItem";
            this.connectionSettingsToolStripMenuItem.Size = new System.Drawing.Size(181, 22);
            this.connectionSettingsToolStripMenuItem.Text = "Connection Settings";
            this.connectionSettingsToolStripMenuItem.Click += new System.EventHandler(this.connectionSettingsToolStripMenuItem_Click);
            // 
            // connectAllToolStripMenuItem
            // 
            this.connectAllToolStripMenuItem.Name = "connectAllToolStripMenuItem";
            this.connectAllToolStripMenuItem.Size = new System.Drawing.Size(181, 22);
            this.connectAllToolStripMenuItem.Text = "Connect All";
            this.connectAllToolStripMenuItem.Click += new System.EventHandler(this.connectAllToolStripMenuItem_Click);
            // 
            // disconnectAllToolStripMenuItem
            // 
            this.disconnectAllToolStripMenuItem.Name = "disconnectAllToolStripMenuItem";
            this.disconnectAllToolStripMenuItem.Size = new System.Drawing.Size(181, 22);
            this.disconnectAllToolStripMenuItem.Text = "Disconnect All";
            this.disconnectAllToolStripMenuItem.Click += new System.EventHandler(this.disconnectAllToolStripMenuItem_Click);
            // 
            // saveProfileToolStripMenuItem
            // 
            this.saveProfileToolStripMenuItem.Name = "saveProfileToolStripMenuItem";
            this.saveProfileToolStripMenuItem.Size = new System.Drawing.Size(181, 22);
            this.saveProfileToolStripMenuItem.Text = "Save Profile";
            this.saveProfileToolStripMenuItem.Click += new System.EventHandler(this.saveProfileToolStripMenuItem_Click);
            // 
            // loadProfileToolStripMenuItem
            // 
            this.loadProfileToolStripMenuItem.Name = "loadProfileToolStripMenuItem";
            this.loadProfileToolStripMenuItem.Size = new System.Drawing.Size(181, 22);
            this.loadProfileToolStripMenuItem.Text = "Load Profile";
            this.loadProfileToolStripMenuItem.Click += new System.EventHandler(this.loadProfileToolStripMenuItem_Click);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(181, 22);
            this.exitToolStripMenuItem.Text = "Exit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // toolsToolStripMenuItem
            // 
            this.toolsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.autoCalibrateToolStripMenuItem,
            this.manualCalibrationToolStripMenuItem,
            this.focuserControlToolStripMenuItem});
            this.toolsToolStripMenuItem.Name = "toolsToolStripMenuItem";
            this.toolsToolStripMenuItem.Size = new System.Drawing.Size(48, 20);
            this.toolsToolStripMenuItem.Text = "Tools";
            // 
            // autoCalibrateToolStripMenuItem
            // 
            this.autoCalibrateToolStripMenuItem.Name = "autoCalibrateToolStripMenuItem";
            this.autoCalibrateToolStripMenuItem.Size = new System.Drawing.Size(175, 22);
            this.autoCalibrateToolStripMenuItem.Text = "Auto Calibrate";
            this.autoCalibrateToolStripMenuItem.Click += new System.EventHandler(this.autoCalibrateToolStripMenuItem_Click);
            // 
            // manualCalibrationToolStripMenuItem
            // 
            this.manualCalibrationToolStripMenuItem.Name = "manualCalibrationToolStripMenuItem";
            this.manualCalibrationToolStripMenuItem.Size = new System.Drawing.Size(175, 22);
            this.manualCalibrationToolStripMenuItem.Text = "Manual Calibration";
            this.manualCalibrationToolStripMenuItem.Click += new System.EventHandler(this.manualCalibrationToolStripMenuItem_Click);
            // 
            // focuserControlToolStripMenuItem
            // 
            this.focuserControlToolStripMenuItem.Name = "focuserControlToolStripMenuItem";
            this.focuserControlToolStripMenuItem.Size = new System.Drawing.Size(175, 22);
            this.focuserControlToolStripMenuItem.Text = "Focuser Control";
            this.focuserControlToolStripMenuItem.Click += new System.EventHandler(this.focuserControlToolStripMenuItem_Click);
            // 
            // viewToolStripMenuItem
            // 
            this.viewToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.alwaysOnTopToolStripMenuItem,
            this.useLogStretchToolStripMenuItem,
            this.viewPlotsToolStripMenuItem});
            this.viewToolStripMenuItem.Name = "viewToolStripMenuItem";
            this.viewToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
            this.viewToolStripMenuItem.Text = "View";
            // 
            // alwaysOnTopToolStripMenuItem
            // 
            this.alwaysOnTopToolStripMenuItem.Name = "alwaysOnTopToolStripMenuItem";
            this.alwaysOnTopToolStripMenuItem.Size = new System.Drawing.Size(156, 22);
            this.alwaysOnTopToolStripMenuItem.Text = "Always on Top";
            this.alwaysOnTopToolStripMenuItem.Click += new System.EventHandler(this.alwaysOnTopToolStripMenuItem_Click);
            // 
            // useLogStretchToolStripMenuItem
            // 
            this.useLogStretchToolStripMenuItem.Checked = true;
            this.useLogStretchToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.useLogStretchToolStripMenuItem.Name = "useLogStretchToolStripMenuItem";
            this.useLogStretchToolStripMenuItem.Size = new System.Drawing.Size(156, 22);
            this.useLogStretchToolStripMenuItem.Text = "Use Log Stretch";
            this.useLogStretchToolStripMenuItem.Click += new System.EventHandler(this.useLogStretchToolStripMenuItem_Click);
            // 
            // viewPlotsToolStripMenuItem
            // 
            this.viewPlotsToolStripMenuItem.Name = "viewPlotsToolStripMenuItem";
            this.viewPlotsToolStripMenuItem.Size = new System.Drawing.Size(156, 22);
            this.viewPlotsToolStripMenuItem.Text = "View Plots";
            this.viewPlotsToolStripMenuItem.Click += new System.EventHandler(this.viewPlotsToolStripMenuItem_Click);
            // 
            // settingsToolStripMenuItem
            // 
            this.settingsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.newFocusLockSettingsToolStripMenuItem,
            this.autoStartOnConnectToolStripMenuItem});
            this.settingsToolStripMenuItem.Name = "settingsToolStripMenuItem";
            this.settingsToolStripMenuItem.Size = new System.Drawing.Size(61, 20);
            this.settingsToolStripMenuItem.Text = "Settings";
            // 
            // newFocusLockSettingsToolStripMenuItem
            // 
            this.newFocusLockSettingsToolStripMenuItem.Name = "newFocusLockSettingsToolStripMenuItem";
            this.newFocusLockSettingsToolStripMenuItem.Size = new System.Drawing.Size(206, 22);
            this.newFocusLockSettingsToolStripMenuItem.Text = "Setup";
            this.newFocusLockSettingsToolStripMenuItem.Click += new System.EventHandler(this.newFocusLockSettingsToolStripMenuItem_Click);
            // 
            // autoStartOnConnectToolStripMenuItem
            // 
            this.autoStartOnConnectToolStripMenuItem.Name = "autoStartOnConnectToolStripMenuItem";
            this.autoStartOnConnectToolStripMenuItem.Size = new System.Drawing.Size(206, 22);
            this.autoStartOnConnectToolStripMenuItem.Text = "AutoStart on Connect All";
            this.autoStartOnConnectToolStripMenuItem.Click += new System.EventHandler(this.autoStartOnConnectToolStripMenuItem_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.helpToolStripMenuItem1,
            this.aboutToolStripMenuItem,
            this.licenseToolStripMenuItem,
            this.checkForUpdatesToolStripMenuItem,
            this.resetToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
            this.helpToolStripMenuItem.Text = "Help";
            // 
            // helpToolStripMenuItem1
            // 
            this.helpToolStripMenuItem1.Name = "helpToolStripMenuItem1";
            this.helpToolStripMenuItem1.Size = new System.Drawing.Size(171, 22);
            this.helpToolStripMenuItem1.Text = "Help";
            this.helpToolStripMenuItem1.Click += new System.EventHandler(this.helpToolStripMenuItem1_Click);
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new System.Drawing.Size(171, 22);
            this.aboutToolStripMenuItem.Text = "About";
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // licenseToolStripMenuItem
            // 
            this.licenseToolStripMenuItem.Name = "licenseToolStripMenuItem";
            this.licenseToolStripMenuItem.Size = new System.Drawing.Size(171, 22);
            this.licenseToolStripMenuItem.Text = "License";
            this.licenseToolStripMenuItem.Click += new System.EventHandler(this.licenseToolStripMenuItem_Click);
            // 
            // checkForUpdatesToolStripMenuItem
            // 
            this.checkForUpdatesToolStripMenuItem.Name = "checkForUpdatesToolStripMenuItem";
            this.checkForUpdatesToolStripMenuItem.Size = new System.Drawing.Size(171, 22);
            this.checkForUpdatesToolStripMenuItem.Text = "Check for Updates";
            this.checkForUpdatesToolStripMenuItem.Click += new System.EventHandler(this.checkForUpdatesToolStripMenuItem_Click);
            // 
            // resetToolStripMenuItem
            // 
            this.resetToolStripMenuItem.Name = "resetToolStripMenuItem";
            this.resetToolStripMenuItem.Size = new System.Drawing.Size(171, 22);
            this.resetToolStripMenuItem.Text = "Reset";
            this.resetToolStripMenuItem.Click += new System.EventHandler(this.resetToolStripMenuItem_Click);
            // 
            // LastCameraImage
            // 
            this.LastCameraImage.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.LastCameraImage.BackColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.LastCameraImage.Location = new System.Drawing.Point(3, 3);
            this.LastCameraImage.Name = "LastCameraImage";
            this.LastCameraImage.Size = new System.Drawing.Size(311, 235);
            this.LastCameraImage.TabIndex = 2;
            this.LastCameraImage.TabStop = false;
            this.toolTip1.SetToolTip(this.LastCameraImage, "This is the guide image.");
            // 
            // groupBox2
            // 
            this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox2.Controls.Add(this.CameraRotAlert);
            this.groupBox2.Controls.Add(this.StatusMessage);
            this.groupBox2.Controls.Add(this.panel7);
            this.groupBox2.Controls.Add(this.SetupLock);
            this.groupBox2.Controls.Add(this.StopLock);
            this.groupBox2.Controls.Add(this.StartLock);
            this.groupBox2.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold);
            this.groupBox2.Location = new System.Drawing.Point(3, 275);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(311, 112);
            this.groupBox2.TabIndex = 5;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "FocusLock";
            // 
            // CameraRotAlert
            // 
            this.CameraRotAlert.ForeColor = System.Drawing.Color.Red;
            this.CameraRotAlert.Location = new System.Drawing.Point(88, 63);
            this.CameraRotAlert.Name = "CameraRotAlert";
            this.CameraRotAlert.Size = new System.Drawing.Size(103, 33);
            this.CameraRotAlert.TabIndex = 9;
            this.CameraRotAlert.Text = "Possible Camera Rotation";
            this.CameraRotAlert.Visible = false;
            // 
            // StatusMessage
            // 
            this.StatusMessage.ForeColor = System.Drawing.Color.Red;
            this.StatusMessage.Location = new System.Drawing.Point(88, 23);
            this.StatusMessage.Name = "StatusMessage";
            this.StatusMessage.Size = new System.Drawing.Size(103, 33);
            this.StatusMessage.TabIndex = 8;
            this.StatusMessage.Text = "Calibration in progress.";
            this.StatusMessage.Visible = false;
            // 
            // panel7
            // 
            this.panel7.Controls.Add(this.InvokerBtn);
            this.panel7.Controls.Add(this.StatusStatus);
            this.panel7.Controls.Add(this.SNRStatus);
            this.panel7.Controls.Add(this.label4);
            this.panel7.Controls.Add(this.label3);
            this.panel7.Controls.Add(this.label2);
            this.panel7.Controls.Add(this.FocusStatus);
            this.panel7.Location = new System.Drawing.Point(197, 15);
            this.panel7.Name = "panel7";
            this.panel7.Size = new System.Drawing.Size(107, 92);
            this.panel7.TabIndex = 7;
            // 
            // StatusStatus
            // 
            this.StatusStatus.BackColor = System.Drawing.Color.Red;
            this.StatusStatus.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.StatusStatus.Location = new System.Drawing.Point(74, 61);
            this.StatusStatus.Name = "StatusStatus";
            this.StatusStatus.Size = new System.Drawing.Size(23, 23);
            this.StatusStatus.TabIndex = 3;
            this.toolTip1.SetToolTip(this.StatusStatus, "Shows the system status, If it is red a critical error has occured.");
            // 
            // SNRStatus
            // 
            this.SNRStatus.BackColor = System.Drawing.Color.Red;
            this.SNRStatus.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.SNRStatus.Location = new System.Drawing.Point(74, 32);
            this.SNRStatus.Name = "SNRStatus";
            this.SNRStatus.Size = new System.Drawing.Size(23, 23);
            this.SNRStatus.TabIndex = 3;
            this.toolTip1.SetToolTip(this.SNRStatus, "Shows the Signal to Noise ratio, Red is bad, Green is good.");
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(21, 67);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(45, 14);
            this.label4.TabIndex = 5;
            this.label4.Text = "Status:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(31, 38);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(31, 14);
            this.label3.TabIndex = 4;
            this.label3.Text = "SNR:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(24, 9);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(43, 14);
            this.label2.TabIndex = 3;
            this.label2.Text = "Focus:";
            // 
            // FocusStatus
            // 
            this.FocusStatus.BackColor = System.Drawing.Color.Red;
            this.FocusStatus.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.FocusStatus.Location = new System.Drawing.Point(74, 3);
            this.FocusStatus.Name = "FocusStatus";
            this.FocusStatus.Size = new System.Drawing.Size(23, 23);
            this.FocusStatus.TabIndex = 2;
            this.toolTip1.SetToolTip(this.FocusStatus, "Focus status, Red is out of focus, Yellow is in the CFZ and Green is ideal focus.");
            // 
            // SetupLock
            // 
            this.SetupLock.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold);
            this.SetupLock.Location = new System.Drawing.Point(7, 77);
            this.SetupLock.Name = "SetupLock";
            this.SetupLock.Size = new System.Drawing.Size(75, 23);
            this.SetupLock.TabIndex = 6;
            this.SetupLock.Text = "Setup";
            this.toolTip1.SetToolTip(this.SetupLock, "Opens the program setup");
            this.SetupLock.UseVisualStyleBackColor = true;
            this.SetupLock.Click += new System.EventHandler(this.SetupLock_Click);
            // 
            // StopLock
            // 
            this.StopLock.Enabled = false;
            this.StopLock.Location = new System.Drawing.Point(7, 48);
            this.StopLock.Name = "StopLock";
            this.StopLock.Size = new System.Drawing.Size(75, 23);
            this.StopLock.TabIndex = 1;
            this.StopLock.Text = "Stop";
            this.toolTip1.SetToolTip(this.StopLock, "Stops the Lock");
            this.StopLock.UseVisualStyleBackColor = true;
            this.StopLock.Click += new System.EventHandler(this.StopLock_Click);
            // 
            // StartLock
            // 
            this.StartLock.Enabled = false;
            this.StartLock.Location = new System.Drawing.Point(7, 19);
            this.StartLock.Name = "StartLock";
            this.StartLock.Size = new System.Drawing.Size(75, 23);
            this.StartLock.TabIndex = 0;
            this.StartLock.Text = "Start";
            this.toolTip1.SetToolTip(this.StartLock, "Starts the Lock");
            this.StartLock.UseVisualStyleBackColor = true;
            this.StartLock.Click += new System.EventHandler(this.StartLock_Click);
            // 
            // MainTimer
            // 
            this.MainTimer.Interval = 125;
            this.MainTimer.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // GainScrollBar
            // 
            this.GainScrollBar.LargeChange = 1;
            this.GainScrollBar.Location = new System.Drawing.Point(44, 2);
            this.GainScrollBar.Maximum = 90;
            this.GainScrollBar.Name = "GainScrollBar";
            this.GainScrollBar.Size = new System.Drawing.Size(260, 19);
            this.GainScrollBar.TabIndex = 6;
            this.toolTip1.SetToolTip(this.GainScrollBar, "This adjusts the image gain allowing you to suppress background. The more gain the darker the background.");
            this.GainScrollBar.Scroll += new System.Windows.Forms.ScrollEventHandler(this.hScrollBar1_Scroll);
            // 
            // GainLabel
            // 
            this.GainLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.GainLabel.AutoSize = true;
            this.GainLabel.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold);
            this.GainLabel.Location = new System.Drawing.Point(6, 4);
            this.GainLabel.Name = "GainLabel";
            this.GainLabel.Size = new System.Drawing.Size(34, 14);
            this.GainLabel.TabIndex = 7;
            this.GainLabel.Text = "Gain:";
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.LastCameraImage, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.groupBox2, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.StrechGroup, 0, 1);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(12, 27);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 61.65414F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 8.02005F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 30.07519F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(317, 390);
            this.tableLayoutPanel1.TabIndex = 8;
            // 
            // StrechGroup
            // 
            this.StrechGroup.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.StrechGroup.Controls.Add(this.GainLabel);
            this.StrechGroup.Controls.Add(this.GainScrollBar);
            this.StrechGroup.Location = new System.Drawing.Point(3, 244);
            this.StrechGroup.Name = "StrechGroup";
            this.StrechGroup.Size = new System.Drawing.Size(311, 25);
            this.StrechGroup.TabIndex = 3;
            // 
            // toolTip1
            // 
            this.toolTip1.AutomaticDelay = 200;
            this.toolTip1.AutoPopDelay = 10000;
            this.toolTip1.InitialDelay = 200;
            this.toolTip1.ReshowDelay = 40;
            // 
            // FocusLockAlerts
            // 
            this.FocusLockAlerts.Text = "notifyIcon1";
            this.FocusLockAlerts.Visible = true;
            this.FocusLockAlerts.BalloonTipClicked += new System.EventHandler(this.FocusLockAlerts_Click);
            this.FocusLockAlerts.Click += new System.EventHandler(this.FocusLockAlerts_Click);
            // 
            // InvokerBtn
            // 
            this.InvokerBtn.Location = new System.Drawing.Point(6, 6);
            this.InvokerBtn.Name = "InvokerBtn";
            this.InvokerBtn.Size = new System.Drawing.Size(12, 21);
            this.InvokerBtn.TabIndex = 10;
            this.InvokerBtn.Text = "button1";
            this.InvokerBtn.UseVisualStyleBackColor = true;
            this.InvokerBtn.Visible = false;
            // 
            // FocusLockMainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlDark;
            this.ClientSize = new System.Drawing.Size(336, 424);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.menuStrip2);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "FocusLockMainForm";
            this.Text = "FocusLock";
            this.menuStrip2.ResumeLayout(false);
            this.menuStrip2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.LastCameraImage)).EndInit();
            this.groupBox2.ResumeLayout(false);
            this.panel7.ResumeLayout(false);
            this.panel7.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.StrechGroup.ResumeLayout(false);
            this.StrechGroup.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
