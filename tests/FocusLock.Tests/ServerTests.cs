/*
 * Runs the PHD2 guide camera and the Sequence Generator Pro filter wheel against Python server
 * scripts started by Ui.StartServer. Each test starts its server and builds the device through its
 * access factory. It then connects and waits on an event that the device's polling raises. Finally
 * blocks stop polling and stop the server, so later tests find no server or poller still running.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using FilterWheelAccess;
using GuideCameraAccess;
using Xunit;

namespace FocusLock.Tests
{
    /// <summary>
    /// The PHD2 guide camera and the Sequence Generator Pro filter wheel against their stand-in
    /// servers.
    /// </summary>
    public class ServerTests
    {
        /// <summary>
        /// Test frames let TestFrames.IsOneOf recognise the image that the camera delivers.
        /// </summary>
        public ServerTests()
        {
            Ui.UseTestFrames();
        }

        [Fact]
        public void Phd2GuideCameraRaisesImageReadyWithTheServedFrame()
        {
            Process server = Ui.StartServer("phd2_server.py");
            // The device options are passed as a single empty string.
            IGuideCamera camera = AccessGuideCamera.AccessGuideCameras(GuideCameras.PHD2, new[] { "" });
            try
            {
                var ready = new ManualResetEvent(false);
                int[,] image = null;
                // The image is captured inside the handler before the signal, so after WaitOne it
                // holds the frame that raised the event.
                camera.ImageReady += (s, e) => { image = camera.Image; ready.Set(); };
                camera.Connected = true;
                Assert.True(ready.WaitOne(10000), "no ImageReady from PHD2");
                Assert.True(TestFrames.IsOneOf(image), "the image is not a served frame");

                // Disconnecting stops the link's listening and closes its socket.
                object link = Ui.Field<object>(camera, "phdLink");
                camera.Connected = false;
                // Listening is a non-public instance property, so it is read by reflection.
                Assert.False((bool)link.GetType().GetProperty("Listening", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(link));
            }
            finally
            {
                // Repeated here so that a failed assertion still disconnects the camera before
                // polling and the server stop.
                camera.Connected = false;
                Ui.StopPolling(camera);
                Ui.StopServer(server);
            }
        }

        [Fact]
        public void SgpFilterWheelFollowsThePositionFileAndRefusesWhenDisconnected()
        {
            string positionFile = Path.Combine(Ui.Home, "sgp-position.txt");
            // The wheel starts at position 1, which the first assertions check.
            File.WriteAllText(positionFile, "1");
            Process server = Ui.StartServer("sgp_server.py", positionFile);
            IFilterWheel wheel = AccessFilterWheel.AccessFilterWheels(FilterWheels.SGP, new string[0]);
            try
            {
                wheel.Connected = true;
                Assert.Equal(1, wheel.Position);
                Assert.Equal("SGP 1", wheel.FilterName);
                var changed = new AutoResetEvent(false);
                wheel.FWChanged += (s, e) => changed.Set();
                // Consumes any FWChanged already raised while connecting, so the next wait only
                // succeeds on the change made below.
                changed.WaitOne(3000);
                // Replaced whole, so the server that reads it on every request never finds it empty.
                File.WriteAllText(positionFile + ".new", "3");
                File.Replace(positionFile + ".new", positionFile, null);
                Assert.True(changed.WaitOne(10000), "no FWChanged after the position changed");
                Assert.Equal(3, wheel.Position);
                wheel.Connected = false;
            }
            finally
            {
                Ui.StopServer(server);
            }

            // The server is restarted with DISCONNECTED, and connecting must then throw with the
            // message checked below.
            server = Ui.StartServer("sgp_server.py", positionFile, "DISCONNECTED");
            try
            {
                Exception refused = Assert.ThrowsAny<Exception>(() => wheel.Connected = true);
                Assert.Contains("Is Sequence Generator Pro connected to the FilterWheel?", refused.Message);
            }
            finally
            {
                Ui.StopPolling(wheel);
                Ui.StopServer(server);
            }
        }
    }
}
