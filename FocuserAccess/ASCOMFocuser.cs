/*
 * Wraps an ASCOM focuser driver behind IFocuser and turns each requested absolute position into
 * one or two driver moves. Move checks the connection and may first send an overshoot move chosen
 * by FindBacklash, using the current Position and the inherited lastBacklashOut flag. It then
 * waits for that move to settle, and HandleMove clamps and sends the final target. The driver ID
 * and the backlash settings are kept in user settings that are saved on every change.
 * InterfaceVersion decides whether the connection is read through Connected or Link.
 */
namespace FocuserAccess
{
    using System;

    internal class ASCOMFocuser : Focuser, IFocuser
    {
        private ASCOM.DriverAccess.Focuser myASCOMFocuser;

        public ASCOMFocuser(string DriverID)
        {
            // The ID is saved before the driver is created, so it is stored even if creation
            // throws, and the Connected setter uses it to rebuild the driver after a disconnect.
            Properties.Settings.Default.FocuserName = DriverID;
            Properties.Settings.Default.Save();
            this.myASCOMFocuser = new ASCOM.DriverAccess.Focuser(DriverID);
        }

        public void Dispose()
        {
            if (this.myASCOMFocuser != null)
            {
                this.myASCOMFocuser.Dispose();
            }
        }

        public void Move(int pos)
        {
            if (!this.IsConnected())
            {
                throw new NotSupportedException("Focuser must be connected to move");
            }
            // With backlash on, the first move may overshoot by BacklashSteps; if FindBacklash
            // returns pos unchanged, the same target is simply sent twice.
            if (this.Backlash)
            {
                this.HandleMove(this.FindBacklash(pos));
                // Polls every 50 ms and stops after 601 polls, about 30 seconds, then sends the
                // final move whether or not the first one has finished.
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
            this.HandleMove(pos);
        }

        /// <summary>
        /// Adds or subtracts the overshoot only when lastBacklashOut shows a change of direction.
        /// Example: Position 1000, pos 1200, BacklashSteps 50 and flag false gives 1250, capped at
        /// MaxStep, and sets the flag. A following outward move adds nothing. A later move in from
        /// 1200 to 1000 gives 950 and clears the flag. Equal positions return pos unchanged.
        /// </summary>
        private int FindBacklash(int pos)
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

        /// <summary>
        /// Rechecks the connection because it also runs after Move's wait loop, then clamps to
        /// 0..MaxStep, so a target of -20 becomes 0.
        /// </summary>
        private void HandleMove(int pos)
        {
            if (!this.IsConnected())
            {
                throw new NotSupportedException("Focuser must be connected to move");
            }
            if (pos < 0)
            {
                pos = 0;
            }
            if (pos > this.myASCOMFocuser.MaxStep)
            {
                pos = this.myASCOMFocuser.MaxStep;
            }
            this.myASCOMFocuser.Move(pos);
        }

        /// <summary>
        /// Drivers with InterfaceVersion 1 report their state through Link instead of Connected; a
        /// null driver counts as disconnected.
        /// </summary>
        private bool IsConnected()
        {
            if (this.myASCOMFocuser == null)
            {
                return false;
            }
            if (this.myASCOMFocuser.InterfaceVersion > 1)
            {
                return this.myASCOMFocuser.Connected;
            }
            return this.myASCOMFocuser.Link;
        }

        public bool Absolute
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Stored under the same user setting keys TheSkyXFocuser reads, and saved on every set.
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
                return this.IsConnected();
            }
            // Setting true rebuilds the driver from the saved FocuserName if a disconnect
            // discarded it. Setting false acts only when connected: it clears the link, then
            // disposes and nulls the driver, so a later true creates a new one.
            set
            {
                if (value)
                {
                    if (this.myASCOMFocuser == null)
                    {
                        this.myASCOMFocuser = new ASCOM.DriverAccess.Focuser(Properties.Settings.Default.FocuserName);
                    }
                    if (this.myASCOMFocuser.InterfaceVersion > 1)
                    {
                        this.myASCOMFocuser.Connected = true;
                    }
                    else
                    {
                        this.myASCOMFocuser.Link = true;
                    }
                }
                else if (this.IsConnected())
                {
                    if (this.myASCOMFocuser.InterfaceVersion > 1)
                    {
                        this.myASCOMFocuser.Connected = false;
                    }
                    else
                    {
                        this.myASCOMFocuser.Link = false;
                    }
                    this.myASCOMFocuser.Dispose();
                    this.myASCOMFocuser = null;
                }
            }
        }

        public bool IsMoving
        {
            get
            {
                return (this.IsConnected() && this.myASCOMFocuser.IsMoving);
            }
        }

        public int MaxStep
        {
            get
            {
                if (!this.IsConnected())
                {
                    return 0;
                }
                return this.myASCOMFocuser.MaxStep;
            }
        }

        public string Name
        {
            get
            {
                if (!this.IsConnected())
                {
                    return "Not Connected";
                }
                return this.myASCOMFocuser.Name;
            }
        }

        public int Position
        {
            get
            {
                // Unlike MaxStep, Name and StepSize, which return fixed values when disconnected,
                // this throws.
                if (!this.IsConnected())
                {
                    throw new NotSupportedException("Focuser must be connected to get the Focuser position");
                }
                return this.myASCOMFocuser.Position;
            }
        }

        public double StepSize
        {
            get
            {
                if (!this.IsConnected())
                {
                    return 2.1;
                }
                return this.myASCOMFocuser.StepSize;
            }
        }

        public double Temperature
        {
            get
            {
                if (!this.IsConnected())
                {
                    return -274.0;
                }
                // -274.0 comes back both when disconnected and when the driver's read throws, so
                // the value alone cannot tell these cases apart.
                double temperature = -274.0;
                try
                {
                    temperature = this.myASCOMFocuser.Temperature;
                }
                catch
                {
                }
                return temperature;
            }
        }
    }
}
