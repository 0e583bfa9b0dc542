/*
 * Drives a filter wheel through a MaxIm camera object held in a static field, so every instance
 * reads and moves the same wheel. Connecting enables the link and starts the inherited
 * UpdateTimer. Each timer tick polls Position, compares it with the stored last position and
 * raises FWChanged when the two differ. Every read and move first checks that the camera object
 * exists and that its link is enabled, and throws otherwise.
 */
using System;
using System.Linq;
using System.Timers;
using MaxImConnection;

namespace FilterWheelAccess
{
	class MaxImFilterWheel : FilterWheel, IFilterWheel
	{
		public MaxImFilterWheel()
		{
			UpdateTimer.Elapsed += CheckForFWChange;
		}

		public event FilterWheelChanged FWChanged;

		public void OnChanged(EventArgs e)
		{
			if (FWChanged != null)
				FWChanged(this, e);
		}

		/*
		 *  Interface IFilterWheel
		 */
		public bool Connected
		{
			get { return IsConnected(); }
			set
			{
				if (value)
				{
					// Creates the camera object once and reuses it on later connects. Setting
					// false only stops the polling, so the link stays enabled.
					if (MaxImConnection.MaxImConnection.MaxImConnectionAccess == null)
						MaxImConnection.MaxImConnection.MaxImConnectionAccess =
							new MaxIm.CCDCamera();
					MaxImConnection.MaxImConnection.MaxImConnectionAccess.LinkEnabled = true;
				}
				// Starting the timer on connect and stopping it on disconnect is what turns change
				// polling on and off.
				UpdateTimer.Enabled = value;
			}
		}
		public short Position
		{
			get
			{
				if (!IsConnected())
					throw new Exception("FilterWheel must be connected to get the filter position");
				return MaxImConnection.MaxImConnection.MaxImConnectionAccess.Filter;
			}
			set
			{
				if (!IsConnected())
					throw new Exception("FilterWheel must be connected to move");
				MaxImConnection.MaxImConnection.MaxImConnectionAccess.Filter = value;
				System.Threading.Thread.Sleep(250);
			}
		}
		public string FilterName
		{
			get
			{
				if (!IsConnected())
					throw new Exception("FilterWheel must be connected to get names");
				// Position is used directly as a zero-based index into Names, so a position
				// outside the list throws IndexOutOfRangeException.
				return Names[Position];
			}
		}
		public string[] Names
		{
			get
			{
				if (!IsConnected())
					throw new Exception("FilterWheel must be connected to get names");
				// FilterNames is enumerated as a plain IEnumerable and each element is turned into
				// a string with ToString, giving one entry per filter in MaxIm's order.
				return ((System.Collections.IEnumerable)MaxImConnection.MaxImConnection.MaxImConnectionAccess.FilterNames).Cast<object>().Select(x => x.ToString()).ToArray();
			}
		}
		public bool CanReportNames
		{
			get { return true; }
		}
		public bool CanMove
		{
			get { return true; }
		}

		/*
		 *  Internal functions
		 */
		private bool IsConnected()
		{
			if (MaxImConnection.MaxImConnection.MaxImConnectionAccess == null)
				return false;
			return MaxImConnection.MaxImConnection.MaxImConnectionAccess.LinkEnabled;
		}

		private void CheckForFWChange(object source, ElapsedEventArgs e)
		{
			if (!IsConnected())
				return;
			// The event is raised only on a difference, so the first tick after connecting fires
			// whenever the wheel's position differs from the initial value of
			// myFilterWheelLastPosition.
			if (Position == myFilterWheelLastPosition)
				return;
			myFilterWheelLastPosition = Position;
			OnChanged(EventArgs.Empty);
		}
	}
}
