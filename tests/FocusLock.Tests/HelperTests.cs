/*
 * Drives the Help menu, the error box, the connection handler and the installer through the
 * running main window, and checks what each shows or writes. The update check runs against a local
 * HTTP server started with Python's http.server module on a free loopback port. The app's update
 * address is pointed at that server and put back afterwards. The event log is read back from the
 * .log files under Ui.Home through EventLogHolds, so a test can prove a message was logged. Where
 * a test begins a click, it answers or closes whatever that click opens before it ends the click.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using FilterWheelAccess;
using FocuserAccess;
using FocusLockUI;
using FocusLockUI.Properties;
using Jalrobex;
using Xunit;

namespace FocusLock.Tests
{
    /// <summary>
    /// Help > Check for Updates, the error box and event log, the connection handler and the
    /// installer's custom action.
    /// </summary>
    public class HelperTests
    {
        /// <summary>
        /// Returns true when any .log file in the eventlog folder under Ui.Home, searched through
        /// all subfolders, contains the text. Returns false when the folder does not exist yet, so
        /// it can be called before anything has been logged.
        /// </summary>
        internal static bool EventLogHolds(string text)
        {
            string folder = Path.Combine(Ui.Home, "eventlog");
            return Directory.Exists(folder) && Directory.GetFiles(folder, "*.log", SearchOption.AllDirectories).Any(f => File.ReadAllText(f).Contains(text));
        }

        private static string CheckForUpdates()
        {
            IAsyncResult click = Ui.BeginClick(Ui.Main, "checkForUpdatesToolStripMenuItem");
            // The update window is found by its title. Its one label holds the answer, and Single
            // throws if the window has no label or more than one.
            Form result = Ui.WaitForForm<Form>(f => f.Text == "FocusLock Update Check");
            string text = Ui.Get(() => result.Controls.OfType<Label>().Single().Text);
            // The result window is closed before the click is ended, since the click is still open
            // while that window shows.
            Ui.Close(result);
            Ui.End(click);
            return text;
        }

        [Fact]
        public void CheckForUpdatesTellsWhetherANewerVersionExists()
        {
            // Binding to port 0 lets the system pick a free port. The listener is stopped at once
            // so the server started below can take that same port.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            string folder = Path.Combine(Ui.Home, "updates");
            Directory.CreateDirectory(folder);
            string running = typeof(FocusLockMainForm).Assembly.GetName().Version.ToString();
            // GC.KeepAlive does nothing with the value. The line only makes Ui.Main be read before
            // the update address is changed.
            GC.KeepAlive(Ui.Main); // the window upgrades the settings as it opens
            string oldAddress = Settings.Default.UpdateAddress;
            // The old address is kept first so the finally block can restore it.
            Settings.Default.UpdateAddress = "http://127.0.0.1:" + port + "/";
            // Serves the updates folder, so FocusLock.txt in it is what the check fetches from the
            // address set above.
            var server = System.Diagnostics.Process.Start("python3", "-m http.server " + port + " --bind 127.0.0.1 --directory " + folder);
            try
            {
                File.WriteAllText(Path.Combine(folder, "FocusLock.txt"), "99.0.0.0\n");
                // The server starts on its own time. Connections are tried until one succeeds, and
                // a SocketException counts as not ready yet.
                Ui.WaitUntil(() => { try { new TcpClient("127.0.0.1", port).Close(); return true; } catch (SocketException) { return false; } }, "the update server");
                Assert.Contains("Version 99.0.0.0 of FocusLock is available", CheckForUpdates());

                // Writing the running assembly's own version must make the check read as up to
                // date.
                File.WriteAllText(Path.Combine(folder, "FocusLock.txt"), running);
                Assert.Contains("up to date (version " + running + ")", CheckForUpdates());
            }
            finally
            {
                // The server is stopped and the address restored even when an assertion fails, so
                // later tests see neither.
                Ui.StopServer(server);
                Settings.Default.UpdateAddress = oldAddress;
            }
        }

        [Fact]
        public void AboutShowsTheProgramsVersion()
        {
            Ui.Click(Ui.Main, "aboutToolStripMenuItem");
            AboutBox about = Ui.WaitForForm<AboutBox>();
            Assert.Equal("Version " + typeof(FocusLockMainForm).Assembly.GetName().Version, Ui.Get(() => Ui.Field<Label>(about, "VersionLabel").Text));
            Ui.Do(() => Ui.Field<Button>(about, "OKButton").PerformClick());
            Assert.True(about.IsDisposed);
        }

        [Fact]
        public void HelpSaysSoWhenTheHelpFileIsMissing()
        {
            IAsyncResult click = Ui.BeginClick(Ui.Main, "helpToolStripMenuItem1");
            Assert.Equal("Unable to load help files.", Ui.Answer());
            Ui.End(click);
        }

        [Fact]
        public void AnErrorShowsItsInnermostMessageAndIsLogged()
        {
            // The box must show the title and the inner exception's message, while the details box
            // and the event log keep the outer one.
            var error = new InvalidOperationException("outer failure", new TimeoutException("the camera did not answer"));
            // Begun rather than run, because the error box stays open until it is closed below.
            IAsyncResult show = Ui.Begin(() => Ui.Main.LogAndDisplayException("Camera Failure", error));
            CustomErrorBox box = Ui.WaitForForm<CustomErrorBox>();
            Assert.Equal("Camera Failure: the camera did not answer", Ui.Get(() => Ui.Field<Label>(box, "MessageLabel").Text));
            Assert.Contains("outer failure", Ui.Get(() => Ui.Field<TextBox>(box, "DetailsBox").Text));
            Ui.Close(box);
            Ui.End(show);
            Assert.True(EventLogHolds("outer failure"));
        }

        [Fact]
        public void ConnectionHandlerConnectsAndPassesOnADevicesOwnError()
        {
            IFocuser focuser = AccessFocuser.AccessFocusers(Focusers.ASCOM, new[] { "Stub.Focuser" });
            // ConnectFocuser takes the device by ref and leaves it connected. It is disconnected
            // again so that later tests start with it free.
            ConnectionHandler.ConnectFocuser(ref focuser);
            Assert.True(focuser.Connected);
            focuser.Connected = false;

            IFilterWheel wheel = AccessFilterWheel.AccessFilterWheels(FilterWheels.SGP, new string[0]);
            // A filter wheel of this mode, given no names, refuses to connect. The handler passes
            // the device's own exception on, and its message names the program the wheel depends
            // on.
            Exception refused = Assert.ThrowsAny<Exception>(() => ConnectionHandler.ConnectFilterWheel(ref wheel));
            Assert.Contains("Sequence Generator Pro", refused.Message);
            Ui.StopPolling(wheel);
        }

        [Fact]
        public void InstallerWritesTheFirstEventLogEntry()
        {
            // Read only for its effect, as with Ui.Main in the update test.
            GC.KeepAlive(Ui.Home);
            var installer = new InstallerCustomActions();
            installer.Install(new Hashtable());
            // The first install writes this entry to the log.
            Assert.True(EventLogHolds("Installer Custom Action - Event Log Created During Install"));

            // Where the event log cannot be written, the installer says so and still installs.
            string eventLog = Environment.GetEnvironmentVariable("MONO_EVENTLOG_TYPE");
            // Points the event log at a local store that the test expects cannot be written.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:/etc/hostname/eventlog");
            try
            {
                // Runs on a task, because the install shows a CustomErrorBox and waits until it is
                // closed. The test closes the box, then waits for the install to finish without
                // throwing.
                var install = System.Threading.Tasks.Task.Run(() => new InstallerCustomActions().Install(new Hashtable()));
                Ui.Close(Ui.WaitForForm<CustomErrorBox>());
                install.Wait();
            }
            finally
            {
                // Setting the old value back, or removing the variable when it was null, keeps the
                // unwritable store from reaching later tests.
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", eventLog);
            }
        }
    }
}
