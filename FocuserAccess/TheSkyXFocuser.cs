/*
 * Implements IFocuser on top of the static TSXConnection, so connection state is shared by every
 * instance. Positions and limits are reported as TheSkyX readings times 10. move converts a target
 * in those units back into a relative focMoveIn or focMoveOut count. Move follows the same
 * backlash sequence as ASCOMFocuser, using the inherited lastBacklashOut flag. A connection counts
 * only when TheSkyX answers a probe, reports its focuser connected, and connectTheSkyXFocuser has
 * set focConnected.
 */
using System;
using TheSkyXConnection;
namespace FocuserAccess
{
    internal class TheSkyXFocuser : Focuser, IFocuser
    {
        public void Move(int pos)
        {
            // Throws a plain Exception here, not NotSupportedException as ASCOMFocuser does.
            if (!this.isConnected())
            {
                throw new Exception("Focuser must be connected to move");
            }
            if (this.Backlash)
            {
                this.move(this.findBacklash(pos));
                // Each IsMoving call here blocks 100 ms, so with the 50 ms sleep the 601-poll cap
                // comes to roughly 90 seconds.
                int waitCount = 0;
                while (this.IsMoving)
                {
                    waitCount++;
                    System.Threading.Thread.Sleep(50);
                    if (waitCount > 600)
                    {
                        break;
                    }
                }
            }
            this.move(pos);
        }

        /// <summary>
        /// Mirrors ASCOMFocuser.FindBacklash. Here MaxStep and Position are the TheSkyX readings
        /// times 10, the units move works in.
        /// </summary>
        private int findBacklash(int pos)
        {
            if (pos > this.Position)
            {
                if (!base.lastBacklashOut)
                {
                    pos += this.BacklashSteps;
                    if (pos > this.MaxStep)
                    {
                        pos = this.MaxStep;
                    }
                    base.lastBacklashOut = true;
                }
            }
            else if ((pos < this.Position) && base.lastBacklashOut)
            {
                pos -= this.BacklashSteps;
                if (pos < 0)
                {
                    pos = 0;
                }
                base.lastBacklashOut = false;
            }
            return pos;
        }

        private void move(int pos)
        {
            if (!this.isConnected())
            {
                throw new Exception("Focuser must be connected to move");
            }

            // Model set to 0.1 micron resolution 500 steps per mm
            // TheSky set to 1 micron - correct with a multiplier by the difference
            const int microns = 10;

            int max = TSXConnection.TSXHardwareConnection.focMaximumLimit*microns;
            int min = TSXConnection.TSXHardwareConnection.focMinimumLimit * microns;
            int cur = TSXConnection.TSXHardwareConnection.focPosition * microns;

            // Example: a reading of 1000 gives cur 10000, and pos 12345 gives 2345/10 = 234,
            // rounded to 230, so focMoveOut(230). Integer division truncates toward zero, so pos
            // 9876 gives -12, then -10, and focMoveIn(10).
            int delta = (pos - cur) / microns;
            delta = (delta / microns) * microns; // eliminate error

            // out-of-bounds check, with delta scaled back up to the units of cur and the limits
            if ((cur + delta * microns) > max) delta = (max - cur) / microns;
            if ((cur + delta * microns) < min) delta = (min - cur) / microns;
            
            // Negative moves go in and others move out. A zero delta still calls focMoveOut(0).
            // Errors from TheSkyX reach the caller.
            if (delta < 0)
            {
                TSXConnection.TSXHardwareConnection.focMoveIn(Math.Abs(delta));
            }
            else
            {
                TSXConnection.TSXHardwareConnection.focMoveOut(Math.Abs(delta));
            }
        }

        /// <summary>
        /// Reading BinX only probes whether TheSkyX answers; any exception means false. A focuser
        /// that TheSkyX shows as connected still reads false until connectTheSkyXFocuser sets
        /// focConnected.
        /// </summary>
        private bool isConnected()
        {
            try
            {
                TSXConnection.TSXHardwareConnection.BinX.ToString();
            }
            catch
            {
                return false;
            }
            if (TSXConnection.TSXHardwareConnection.focIsConnected <= 0)
            {
                return false;
            }
            return TSXConnection.focConnected;
        }

        /// <summary>
        /// Restarts the shared connection before asking TheSkyX to connect the focuser;
        /// focConnected is set only if neither call throws.
        /// </summary>
        private void connectTheSkyXFocuser()
        {
            TSXConnection.RestartConnection();
            TSXConnection.TSXHardwareConnection.focConnect();
            TSXConnection.focConnected = true;
        }

        /// <summary>
        /// Only clears the shared flag, leaving TheSkyX's own focuser connection as it was, so
        /// isConnected reports false from then on.
        /// </summary>
        private void disconnectTheSkyXFocuser()
        {
            try
            {
                TSXConnection.focConnected = false;
            }
            catch
            {
            }
        }

        public bool Absolute
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Uses the same user settings as ASCOMFocuser, so backlash choices carry over between the
        /// two kinds.
        /// </summary>
        public bool Backlash
        {
            get
            {
                return Properties.Settings.Default.Backlash;
            }
            set
            {
                Properties.Settings.Default.Backlash = value;
                Properties.Settings.Default.Save();
            }
        }

        public int BacklashSteps
        {
            get
            {
                return Properties.Settings.Default.BacklashSteps;
            }
            set
            {
                Properties.Settings.Default.BacklashSteps = value;
                Properties.Settings.Default.Save();
            }
        }

        public bool Connected
        {
            get
            {
                return this.isConnected();
            }
            set
            {
                if (value)
                {
                    this.connectTheSkyXFocuser();
                }
                else
                {
                    this.disconnectTheSkyXFocuser();
                }
            }
        }

        /// <summary>
        /// The class holds no per-instance resources, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Infers motion from two focPosition readings 100 ms apart, so each call blocks that long,
        /// and a pause of that length between steps reads as stopped.
        /// </summary>
        public bool IsMoving
        {
            get
            {
                if (!this.isConnected())
                {
                    return false;
                }
                int position = TSXConnection.TSXHardwareConnection.focPosition;
                System.Threading.Thread.Sleep(100);
                return (position != TSXConnection.TSXHardwareConnection.focPosition);
            }
        }

        /// <summary>
        /// Unlike Position, this getter does not check the connection before reading.
        /// </summary>
        public int MaxStep
        {
            get
            {
                return TSXConnection.TSXHardwareConnection.focMaximumLimit* 10;
            }
        }

        public string Name
        {
            get
            {
                return "TheSkyX Focuser";
            }
        }

        public int Position
        {
            get
            {
                if (!this.isConnected())
                {
                    throw new Exception("Focuser must be connected to get the Focuser position");
                }
                // Scaled by 10 to match the units used by move and findBacklash.
                return TSXConnection.TSXHardwareConnection.focPosition * 10;
            }
        }

        public double StepSize
        {
            get
            {
                // A fixed value, the same one ASCOMFocuser reports when disconnected.
                return 2.1;
            }
        }

        /// <summary>
        /// Any exception from TheSkyX yields -274.0, the same value ASCOMFocuser returns when it
        /// has no reading.
        /// </summary>
        public double Temperature
        {
            get
            {
                double focTemperature;
                try
                {
                    focTemperature = TSXConnection.TSXHardwareConnection.focTemperature;
                }
                catch
                {
                    focTemperature = -274.0;
                }
                return focTemperature;
            }
        }
    }
}
