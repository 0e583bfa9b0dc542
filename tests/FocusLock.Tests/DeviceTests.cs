using System;
using System.Threading;
using FilterWheelAccess;
using FocuserAccess;
using GuideCameraAccess;
using MainCameraAccess;
using Xunit;

namespace FocusLock.Tests
{
    /// <summary>
    /// The device back-ends, built as AccessFocuser, AccessFilterWheel, AccessGuideCamera and
    /// AccessMainCamera build them, on the stand-ins.
    /// </summary>
    public class DeviceTests
    {
        public DeviceTests()
        {
            Ui.UseTestFrames();
        }

        [Fact]
        public void AscomFocuserWithBacklashOvershootsAndComesBackToTheTarget()
        {
            IFocuser focuser = AccessFocuser.AccessFocusers(Focusers.ASCOM, new[] { "Stub.Focuser" });
            focuser.Connected = true;
            focuser.Backlash = true;
            focuser.BacklashSteps = 200;
            try
            {
                // Capping the start at 9000 keeps the target at most 9500; from a start of 5000
                // the target is 5500.
                int target = Math.Min(focuser.Position, 9000) + 500;
                int highest = 0;
                bool sampling = true;
                // The sampler records the highest position it sees every 2 ms until sampling is
                // cleared after the move, and Join makes its last value visible before the
                // asserts.
                var sampler = new Thread(() => { while (sampling) { highest = Math.Max(highest, focuser.Position); Thread.Sleep(2); } });
                sampler.Start();
                focuser.Move(target);
                Ui.WaitUntil(() => !focuser.IsMoving, "the focuser to stop");
                sampling = false;
                sampler.Join();
                Assert.Equal(target, focuser.Position);
                // With 200 backlash steps the peak must reach target + 150, so up to 50 steps of
                // it can fall between samples and the test still passes; for a target of 5500,
                // highest must be at least 5650.
                Assert.True(highest >= target + 150, "no overshoot: highest " + highest);
            }
            finally
            {
                focuser.Backlash = false;
                focuser.Connected = false;
            }
        }

        [Fact]
        public void TheSkyXFocuserMovesToTheTarget()
        {
            IFocuser focuser = AccessFocuser.AccessFocusers(Focusers.TheSkyX, new string[0]);
            focuser.Connected = true;
            try
            {
                int target = focuser.Position + 2000;
                focuser.Move(target);
                Ui.WaitUntil(() => focuser.Position == target, "the TheSkyX focuser to reach " + target);
                focuser.Move(target - 3000);
                Ui.WaitUntil(() => focuser.Position == target - 3000, "the TheSkyX focuser to come back");

                // Near the top, a move past the maximum stops at it.
                focuser.Move(focuser.MaxStep - 500);
                Ui.WaitUntil(() => focuser.Position == focuser.MaxStep - 500, "the TheSkyX focuser to near its maximum");
                focuser.Move(focuser.MaxStep + 20000);
                Ui.WaitUntil(() => focuser.Position == focuser.MaxStep, "the TheSkyX focuser to stop at its maximum");
                // This leaves the one shared focuser at target - 3000 rather than at its maximum
                // when the test ends.
                focuser.Move(target - 3000);
                Ui.WaitUntil(() => focuser.Position == target - 3000, "the TheSkyX focuser to come back");
            }
            finally
            {
                focuser.Connected = false;
            }
        }

        [Theory]
        [InlineData("ASCOM")]
        [InlineData("MaxIm")]
        [InlineData("TheSkyX")]
        public void FilterWheelReportsItsNamesAndAMove(string mode)
        {
            IFilterWheel wheel = AccessFilterWheel.AccessFilterWheels((FilterWheels)Enum.Parse(typeof(FilterWheels), mode), new[] { "Stub.FilterWheel" });
            wheel.Connected = true;
            short start = -1;
            try
            {
                Assert.Equal(new[] { "L", "R", "G", "B", "Ha" }, wheel.Names);
                var changed = new AutoResetEvent(false);
                wheel.FWChanged += (s, e) => changed.Set();
                // Waiting up to 2 s for a first FWChanged and then resetting clears any event
                // raised on connecting, so the later wait sees only the event from the move.
                changed.WaitOne(2000);
                changed.Reset();
                start = wheel.Position;
                // The target is two slots on, wrapping over five: from slot 4 it is (4 + 2) % 5 =
                // 1, and it is never the start slot.
                short target = (short)((start + 2) % 5);
                wheel.Position = target;
                Assert.True(changed.WaitOne(5000), "no FWChanged after the move");
                Assert.Equal(wheel.Names[target], wheel.FilterName);
            }
            finally
            {
                // start is still -1 if the test failed before reading the position, and then
                // nothing is restored.
                if (start >= 0)
                    wheel.Position = start; // the wheel is one per stand-in: later tests find it where it was
                wheel.Connected = false;
                Ui.StopPolling(wheel);
            }
        }

        [Theory]
        [InlineData("ASCOM")]
        [InlineData("MaxIm")]
        public void GuideCameraRaisesImageReadyWithTheFrame(string mode)
        {
            IGuideCamera camera = AccessGuideCamera.AccessGuideCameras((GuideCameras)Enum.Parse(typeof(GuideCameras), mode), new[] { "Stub.Camera" });
            var ready = new ManualResetEvent(false);
            int[,] image = null;
            // The handler is attached before connecting, so the first frame after connecting
            // cannot be missed; it copies camera.Image inside the handler.
            camera.ImageReady += (s, e) => { image = camera.Image; ready.Set(); };
            camera.Connected = true;
            try
            {
                Assert.True(ready.WaitOne(10000), "no ImageReady");
                Assert.True(TestFrames.IsOneOf(image), "the image is not a served frame");
            }
            finally
            {
                camera.Connected = false;
                Ui.StopPolling(camera);
            }
        }

        [Theory]
        [InlineData("MaxIm")]
        [InlineData("TheSkyX")]
        public void MainCameraReportsImagingWhileExposing(string mode)
        {
            // A guide camera is built and connected as well only in MaxIm mode; it is disconnected
            // after the main camera, and it is null in the other mode.
            IGuideCamera guider = mode == "MaxIm" ? AccessGuideCamera.AccessGuideCameras(GuideCameras.MaxIm, new string[0]) : null;
            if (guider != null)
                guider.Connected = true;
            IMainCamera camera = AccessMainCamera.AccessMainCameras((MainCameras)Enum.Parse(typeof(MainCameras), mode), new string[0]);
            camera.Connected = true;
            try
            {
                camera.ExposureTime = 0.5;
                Assert.Equal(0.5, camera.ExposureTime);
                camera.ExposureTime = 1;
                Assert.True(camera.Connected);
                Ui.WaitUntil(() => camera.Imaging, "the main camera to expose", 5000);
                Assert.False(camera.AbleToImage);
                Ui.WaitUntil(() => !camera.Imaging, "the exposure to end", 5000);
                Assert.True(camera.AbleToImage);
            }
            finally
            {
                camera.Connected = false;
                if (guider != null)
                    guider.Connected = false;
                Ui.StopPolling(camera, guider);
            }
        }
    }
}
