/*
 * Wraps an ASCOM filter wheel driver, chosen by its driver ID, behind IFilterWheel. The
 * constructor saves the ID to the application settings, and the Connected setter reads it back
 * from there. On each tick, the 50 ms timer started by the base class runs checkForFWChange. That
 * method compares the driver's position with the last position stored in the base class and raises
 * FWChanged when they differ. Position, FilterName and Names throw while no connected driver is
 * held.
 */
using System;
using System.Threading;
using ASCOM.DriverAccess;
using FilterWheelAccess.Properties;
using System.Timers;

namespace FilterWheelAccess
{
    class ASCOMFilterWheel : FilterWheel, IFilterWheel
    {
        private ASCOM.DriverAccess.FilterWheel myASCOMFilterWheel;

        public ASCOMFilterWheel(string DriverID)
        {
            Settings.Default.FilterWheelName = DriverID;
            Settings.Default.Save();
            myASCOMFilterWheel = new ASCOM.DriverAccess.FilterWheel(DriverID);
            UpdateTimer.Elapsed += new ElapsedEventHandler(checkForFWChange);
        }
        /// <summary>
        /// This runs on the timer's thread-pool thread, so FWChanged handlers run there too. The
        /// stored position starts at -1, so the first reading other than -1 raises the event once.
        /// </summary>
        void checkForFWChange(object source, ElapsedEventArgs e)
        {
            if (isConnected())
            {
                if (Position != myFilterWheelLastPosition)
                {
                    myFilterWheelLastPosition = Position;
                    OnChanged(EventArgs.Empty);
                }
            }
        }

        public event FilterWheelChanged FWChanged;

        public void OnChanged(EventArgs e)
        {
            if (FWChanged != null)
                FWChanged(this, e);
        }

        public bool Connected
        {
            get
            {
                return isConnected();
            }
            set
            {
                // Setting true always replaces the driver object, even if one is already
                // connected; the one before is released first.
                if (value == true)
                {
                    try {
                        if (myASCOMFilterWheel != null) myASCOMFilterWheel.Dispose();
                        myASCOMFilterWheel = new ASCOM.DriverAccess.FilterWheel(Settings.Default.FilterWheelName);
                        myASCOMFilterWheel.Connected = true;
                    }
                    catch { throw; }
                }
                else
                {
                    // Only a driver that still reports connected is disconnected and dropped; one
                    // that is already disconnected stays held. The timer is stopped below either
                    // way.
                    if (myASCOMFilterWheel != null && myASCOMFilterWheel.Connected == true)
                    {
                        myASCOMFilterWheel.Connected = false;
                        myASCOMFilterWheel = null;
                    }
                }
                UpdateTimer.Enabled = value;
            }
        }
        public short Position        
        {
            get
            {
                if (isConnected())
                {
                    return myASCOMFilterWheel.Position;
                }
                else
                    throw new Exception("FilterWheel must be connected to get the filter position");
            }
            set
            {
                if (isConnected())
                {
                    myASCOMFilterWheel.Position = value;
                    Thread.Sleep(250);
                }
                else
                    throw new Exception("FilterWheel must be connected to move");
            }
        }

        public string FilterName
        {
            get
            {
                if (isConnected())
                {
                    // Indexes the driver's name array by the current position, so position 2
                    // returns the third name.
                    return myASCOMFilterWheel.Names[Position];
                }
                else
                    throw new Exception("FilterWheel must be connected to get names");
            }
        }

        public string[] Names
        {
            get
            {
                if (isConnected())
                    return myASCOMFilterWheel.Names;
                else
                    throw new Exception("FilterWheel must be connected to get names");
            }
        }

        public bool CanReportNames { get { return true; } }

        public bool CanMove { get { return true; } }

        /// <summary>
        /// A null driver, as left after disconnecting, counts as not connected. The getters
        /// therefore throw their own messages instead of dereferencing null.
        /// </summary>
        private bool isConnected()
        {
            if (myASCOMFilterWheel == null)
                return false;
            else
                return myASCOMFilterWheel.Connected;
        }

    }
}
