/*
 * Reports the Sequence Generator Pro filter wheel through its REST API, making every call through
 * APIAccess. isConnected asks for the filter wheel's device status and clears connectedToSGP
 * unless that status is present and not DISCONNECTED. The Connected setter sets the flag only
 * after such a check succeeds. While the flag is set, the inherited timer polls the position and
 * raises FWChanged on a change. The wheel cannot be moved, and its names are 32 generated
 * placeholders.
 */
using System;
using RestSharp;
using System.Timers;

namespace FilterWheelAccess
{
    class SGPFilterWheel : FilterWheel, IFilterWheel
    {
		public SGPFilterWheel() 
		{
			// Fills the slots as "SGP 0" through "SGP 31", so FilterName at position 3 gives "SGP
			// 3".
			for (int i = 0; i < placeholderNames.Length; i++)
			{
				placeholderNames[i] = "SGP " + i;
			}
			UpdateTimer.Elapsed += new ElapsedEventHandler(checkForFWChange);
		}
        void checkForFWChange(object source, ElapsedEventArgs e)
        {
            // Each tick with connectedToSGP true costs one status request plus up to three
            // position requests, each able to wait the full two-second timeout. A tick that finds
            // the one before it still waiting returns at once, so the requests never pile up on
            // the thread pool.
            if (System.Threading.Interlocked.Exchange(ref polling, 1) == 1)
                return;
            if (connectedToSGP)
            {
                if (isConnected())
                {
                    // Any failure while reading the position, such as a reply with Success false,
                    // clears the flag. Later ticks then do nothing until Connected is set true
                    // again, although the timer itself keeps running.
                    try
                    {
                        if (Position != myFilterWheelLastPosition)
                        {
                            myFilterWheelLastPosition = Position;
                            OnChanged(EventArgs.Empty);
                        }
                    }
                    catch { connectedToSGP = false; }
                }
            }
            // Reset on every path, since both the try block and isConnected catch everything
            // thrown inside them.
            polling = 0;
        }
        public event FilterWheelChanged FWChanged;
		private bool connectedToSGP;
		private int polling;
		private string[] placeholderNames = new string[32];

		public void OnChanged(EventArgs e)
		{
			if (FWChanged != null)
				FWChanged(this, e);
		}

		public bool Connected
		{
			get
			{
				return connectedToSGP;
			}
			set
			{
				if (value == true)
				{
					if (isConnected())
                    {
						connectedToSGP = true;
                    }
					else
                    {
						throw new Exception("Could not connect the FilterWheel in Sequence Generator Pro. Is Sequence Generator Pro connected to the FilterWheel?");
                    }
				}
				else
					connectedToSGP = false;
				UpdateTimer.Enabled = value;
			}
		}

        public short Position
        {
            get
            {
                if (isConnected())
                {
                    dynamic propertyResult = APIAccess.Access.Get(new RestRequest(SGPTypes.FilterWheelPos + "?format=json"));
                    bool success = Convert.ToBoolean(propertyResult.Success);

                    if (success == true)
                    {
                        // While the wheel moves, this returns the last position stored by the
                        // polling tick, which is still -1 until a position has been seen.
                        short wheelPosition = (short)propertyResult.Position;
                        if (wheelPosition == -1) //-1 means wheel is in motion, return last known position.
                            return myFilterWheelLastPosition;
                        else
                            return wheelPosition;
                    }
                    else
                    {
                        // The polling tick catches this and clears the connection flag.
                        throw new Exception("Error getting the FilterWheel position. The error message follows: " + propertyResult.Message);
                    }
                }
                else
                {
                    throw new Exception("FilterWheel must be connected to get the filter position");
                }
            }
            set
            {
                if (CanMove)
                {
                    if (!isConnected())
                    {
                        throw new Exception("FilterWheel must be connected to move");
                    }
                }
            }
        }

        public bool CanReportNames
        {
            get { return false; }
        }
        public bool CanMove
        {
            get { return false; }
        }

        public string FilterName
        {
            get
            {
                if (isConnected())
                {
                    // Reading this costs three requests: this isConnected check, the one inside
                    // Position, and the position query.
                    return Names[Position];
                }
                else
                {
                    throw new Exception("FilterWheel must be connected to get names");
                }
            }
        }

        public string[] Names
        {
            get
            {
                return placeholderNames;
            }
        }

		private bool isConnected()
		{
            try
            {
                dynamic propertyResult = 
                    APIAccess.Access.Get(new RestRequest(
                        SGPTypes.DeviceStatus + "/" + 
                        SGPTypes.DeviceTypeFilterWheel + "?format=json"));

                String deviceState = Convert.ToString(propertyResult.State);
                // Any other answer, and any exception from the request or the parse, clears
                // connectedToSGP as a side effect.
                if (deviceState != DeviceStatus.DeviceState.DISCONNECTED.ToString() && propertyResult.State != null)
                {
                    return true;
                }
                else
                {
                    connectedToSGP = false;
                    return false;
                }
            }
            catch
            {
				connectedToSGP = false;
                return false;
            }
        }
    }
}
