/*
 * Runs the focus lock in two ways. The first is through the main window's Start and Stop buttons,
 * with devices set up by ConnectionTests. The second is directly on a SharpLockLibrary fed with
 * frames built by TestFrames. The window tests connect everything, wait for frames to be analysed,
 * press Start and then watch the focuser's position. The direct tests pass each frame through the
 * main form's ProcessImageArray and hand the resulting profiles to AnalyseMatrix. Every test sets
 * the calibration back to zero in finally, because the window's library carries over into later
 * tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using FocuserAccess;
using FocusLockUI;
using FocusLockUI.Properties;
using MainCameraAccess;
using SharpLock;
using Xunit;

namespace FocusLock.Tests
{
    /// <summary>
    /// Start and Stop in the main window, and the library's rules for a correction.
    /// </summary>
    public class LockTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so the test frames are set up again before
        /// every test.
        /// </summary>
        public LockTests()
        {
            Ui.UseTestFrames();
        }

        private static IFocuser Focuser
        {
            // Read afresh on each use, so it follows the field after a connect or disconnect.
            get { return Ui.Field<IFocuser>(Ui.Main, "myFocuser"); }
        }

        internal static void Calibration(double ks, double kc)
        {
            // Sets Ks and Kc on the library the window uses. Calibration(0, 0) is how every test
            // clears it again.
            Ui.Do(() => { PlotAndProfileTests.Library.setKs(ks); PlotAndProfileTests.Library.setKc(kc); });
        }

        private static void Press(string button)
        {
            Ui.Do(() => Ui.Field<Button>(Ui.Main, button).PerformClick());
        }

        private static int SettledPosition()
        {
            // The position is read only once the focuser has stopped, so a move still in progress
            // is never reported halfway.
            Ui.WaitUntil(() => !Focuser.IsMoving, "the focuser to stop");
            return Focuser.Position;
        }

        [Fact]
        public void LockMovesTheFocuserAgainstTheRoundnessUntilStopped()
        {
            ConnectionTests.UseAscomDevices(withFilterWheel: false);
            Calibration(0.1, 1);
            ConnectionTests.ConnectAll();
            try
            {
                PlotAndProfileTests.WaitForFrames(11);
                // Frames must have been analysed before the Start button is expected to enable.
                Ui.WaitUntil(() => Ui.Get(() => Ui.Field<Button>(Ui.Main, "StartLock").Enabled), "Start to be enabled");
                int before = Focuser.Position;
                Press("StartLock");
                // Pressing Start enables Stop at once.
                Assert.True(Ui.Get(() => Ui.Field<Button>(Ui.Main, "StopLock").Enabled));
                // The star is longer across than high, so the relative roundness is positive and
                // the correction -Kc * roundness moves the focuser in.
                Ui.WaitUntil(() => Focuser.Position < before - 5, "a correction inwards");

                // After Stop the position settles and must then stay put through four more frames,
                // which shows the lock makes no further corrections.
                Press("StopLock");
                int stopped = SettledPosition();
                PlotAndProfileTests.WaitForFrames(4);
                Assert.Equal(stopped, Focuser.Position);
                Assert.True(Ui.Get(() => Ui.Field<Button>(Ui.Main, "StartLock").Enabled));
            }
            finally
            {
                ConnectionTests.DisconnectAll();
                Calibration(0, 0);
            }
        }

        [Fact]
        public void AutoFocusAtStartMovesBeforeTheLockRuns()
        {
            ConnectionTests.UseAscomDevices(withFilterWheel: false);
            Settings.Default.AutoFocusAtStart = true;
            // Auto focus at start is turned on with a gain of 1.
            Settings.Default.AutoFocusGain = 1;
            Calibration(0.01, 0); // Kc 0: the lock itself makes no correction
            ConnectionTests.ConnectAll();
            try
            {
                PlotAndProfileTests.WaitForFrames(11);
                int before = SettledPosition();
                Press("StartLock");
                // With Kc at 0 the lock adds nothing, so a settled move of more than 100 steps
                // inwards can only come from the auto focus at start.
                Assert.True(SettledPosition() < before - 100, "no auto focus move");
            }
            finally
            {
                Settings.Default.AutoFocusAtStart = false;
                ConnectionTests.DisconnectAll();
                Calibration(0, 0);
            }
        }

        [Fact]
        public void OnlyBetweenExposuresPausesTheLockWhileTheMainCameraExposes()
        {
            ConnectionTests.UseAscomDevices(withFilterWheel: false);
            // In this camera mode the window is expected to hold a main camera, which the test
            // reads next.
            Settings.Default.CameraMode = "MaxIm";
            Settings.Default.OnlyFocusBetweenExposures = true;
            Calibration(0.1, 1);
            ConnectionTests.ConnectAll();
            try
            {
                IMainCamera mainCamera = Ui.Field<IMainCamera>(Ui.Main, "myMainCamera");
                Assert.NotNull(mainCamera);
                // An exposure time of 1 makes exposures start and end within the waits below.
                mainCamera.ExposureTime = 1;
                PlotAndProfileTests.WaitForFrames(11);
                Press("StartLock");
                SharpLockLibrary library = PlotAndProfileTests.Library;
                // The lock must first be seen paused while the camera is imaging, with
                // GetStopStatus false. It must then be seen running once imaging stops, with
                // GetStopStatus true. Each wait is given 10000.
                Ui.WaitUntil(() => mainCamera.Imaging && !library.GetStopStatus(), "the lock to pause during an exposure", 10000);
                Ui.WaitUntil(() => !mainCamera.Imaging && library.GetStopStatus(), "the lock to run between exposures", 10000);
            }
            finally
            {
                Settings.Default.OnlyFocusBetweenExposures = false;
                // Stop is pressed in finally so the lock cannot keep running into the next test.
                Press("StopLock");
                ConnectionTests.DisconnectAll();
                Calibration(0, 0);
            }
        }

        [Fact]
        public void AutoStartOnConnectAllStartsTheLockAndIsKept()
        {
            ConnectionTests.UseAscomDevices(withFilterWheel: false);
            Calibration(0.1, 1);
            // The click toggles auto start. Reload then reads the stored settings back, so the
            // assertion shows the choice was saved and not only set in memory.
            Ui.Click(Ui.Main, "autoStartOnConnectToolStripMenuItem");
            try
            {
                Settings.Default.Reload();
                Assert.True(Settings.Default.autoStartOnConnect);
                ConnectionTests.ConnectAll();
                // With auto start on, Connect All has already started the lock, so Stop is
                // enabled.
                Assert.True(Ui.Get(() => Ui.Field<Button>(Ui.Main, "StopLock").Enabled));

                // Reset is refused while the lock runs.
                IAsyncResult reset = Ui.BeginClick(Ui.Main, "resetToolStripMenuItem");
                // The reset box shows the error for a running lock and does not ask to reset.
                Assert.Equal(MessageStorage.ConnectedResetError, Ui.Answer());
                Ui.End(reset);
            }
            finally
            {
                // A second click turns auto start off again.
                Ui.Click(Ui.Main, "autoStartOnConnectToolStripMenuItem");
                Press("StopLock");
                ConnectionTests.DisconnectAll();
                Calibration(0, 0);
            }
        }

        /// <summary>
        /// Each pass hands fresh copies of the frame and of myLastImage to the calls, so nothing
        /// one pass changes can reach the next pass.
        /// </summary>
        private static void Feed(SharpLockLibrary library, int[,] frame, int count)
        {
            for (int i = 0; i < count; i++)
            {
                var data = (ImageData)Ui.Call(typeof(FocusLockMainForm), "ProcessImageArray", (int[,])frame.Clone());
                library.AnalyseMatrix(data.XGuideImageProfile, data.YGuideImageProfile, data.FlattenGuideImage,
                    data.ImageTotalPixelSize, (Array)data.myLastImage.Clone(), data.CameraXsize, data.CameraYsize);
            }
        }

        /// <summary>
        /// Builds a library for the given focuser with the stop gap, a Ks of 0.1 and the given Kc.
        /// It feeds eleven frames of the same star, moves the focuser to startPosition and waits
        /// for it to stop, then starts the lock. The library that is returned corrects on the next
        /// frame fed to it.
        /// </summary>
        private static SharpLockLibrary RunningLibrary(IFocuser focuser, int stopGap, double kc, int startPosition)
        {
            var library = new SharpLockLibrary(focuser);
            library.setStopGap(stopGap);
            library.setKs(0.1);
            library.setKc(kc);
            library = new SharpLockLibrary(focuser);
            Feed(library, TestFrames.Star(40, 30, 3, 2, 0), 11);
            focuser.Move(startPosition);
            Ui.WaitUntil(() => !focuser.IsMoving, "the focuser to stop");
            library.StartLock();
            return library;
        }

        [Fact]
        public void CorrectionsKeepToTheDeadBandAndTheFocuserRange()
        {
            GC.KeepAlive(Ui.Main);
            // The focuser is connected here directly, not through the window.
            IFocuser focuser = AccessFocuser.AccessFocusers(Focusers.ASCOM, new[] { "Stub.Focuser" });
            focuser.Connected = true;
            int[,] star = TestFrames.Star(40, 30, 3, 2, 0);
            try
            {
                // An average roundness inside the stop gap makes no correction.
                SharpLockLibrary library = RunningLibrary(focuser, 100, 1, 5000);
                Feed(library, star, 3);
                // Three frames whose average roundness is inside the stop gap of 100 leave the
                // focuser at 5000.
                Assert.Equal(5000, focuser.Position);

                // Outside it, -Kc * roundness; a move past either end stops at that end.
                library = RunningLibrary(focuser, 0, 1, 5);
                // With Kc 1 the correction is minus the roundness, so from 5 the focuser moves
                // inwards and a move below 0 ends at 0.
                Feed(library, star, 1);
                Ui.WaitUntil(() => focuser.Position == 0, "the focuser to stop at 0");

                // Kc -1 flips the sign, so from MaxStep - 5 the move goes outwards and ends at
                // MaxStep.
                library = RunningLibrary(focuser, 0, -1, focuser.MaxStep - 5);
                Feed(library, star, 1);
                Ui.WaitUntil(() => focuser.Position == focuser.MaxStep, "the focuser to stop at its maximum");

                library = RunningLibrary(focuser, 0, 1, 5000);
                Feed(library, star, 1);
                Ui.WaitUntil(() => !focuser.IsMoving, "the focuser to stop");
                // The move is minus the relative roundness, rounded. For example, a roundness of
                // 12.4 gives a move of -12 and a final position of 4988.
                Assert.Equal(5000 + (int)Math.Round(-library.getRelativeRoundness()), focuser.Position);
            }
            finally
            {
                // The stop gap is set back to 0 on the window's library, alongside the calibration
                // below.
                PlotAndProfileTests.Library.setStopGap(0);
                Calibration(0, 0);
                focuser.Connected = false;
            }
        }

        /// <summary>
        /// A focuser that takes signed relative moves, which IFocuser allows and none of the
        /// stand-ins is; it records each move.
        /// </summary>
        private class RelativeFocuser : IFocuser
        {
            /// <summary>
            /// Records every count the lock asks for. Position always reads 0 and IsMoving always
            /// reads false, so the wait in RunningLibrary ends at once.
            /// </summary>
            internal readonly List<int> Moves = new List<int>();
            public void Dispose() { }
            public void Move(int pos) { Moves.Add(pos); }
            public bool Absolute { get { return false; } }
            public bool Backlash { get; set; }
            public int BacklashSteps { get; set; }
            public bool Connected { get; set; } = true;
            public bool IsMoving { get { return false; } }
            public int MaxStep { get { return 10000; } }
            public string Name { get { return "relative"; } }
            public int Position { get { return 0; } }
            public double StepSize { get { return 1; } }
            public double Temperature { get { return 20; } }
        }

        [Fact]
        public void ARelativeFocuserIsMovedBySignedCorrections()
        {
            GC.KeepAlive(Ui.Main);
            var focuser = new RelativeFocuser();
            int[,] star = TestFrames.Star(40, 30, 3, 2, 0);
            try
            {
                // The star is longer across than high, so both the lock and the auto focus at
                // start move in: a negative count.
                SharpLockLibrary library = RunningLibrary(focuser, 0, 1, 0);
                // The move to the start position of 0 is recorded too, so the list is cleared
                // before the frame that should produce the correction.
                focuser.Moves.Clear();
                Feed(library, star, 1);
                // Single also proves that one frame made exactly one move.
                Assert.True(focuser.Moves.Single() < 0, "the lock moved out: " + focuser.Moves.Single());
                focuser.Moves.Clear();
                // Auto focus is run directly with a gain of 1, as the window's AutoFocusGain test
                // sets it.
                library.autoFocusAtStart(1);
                Assert.True(focuser.Moves.Single() < 0, "the auto focus moved out: " + focuser.Moves.Single());
            }
            finally
            {
                PlotAndProfileTests.Library.setStopGap(0);
                Calibration(0, 0);
            }
        }
    }
}
