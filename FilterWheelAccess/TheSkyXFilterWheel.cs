/*
 * Drives a filter wheel through static TheSkyX connection objects, with a filtConnected flag kept
 * alongside the hardware link. Connecting restarts the connection, connects the wheel and starts
 * the inherited UpdateTimer, whose ticks raise FWChanged when Position changes. Reading Position
 * uses the real-time index on builds above 10225. On any failure it reconnects and falls back to
 * the stored last position.
 */
using System;
using System.Diagnostics;
using System.Timers;
using TheSkyXConnection;

namespace FilterWheelAccess
{
	class TheSkyXFilterWheel : FilterWheel, IFilterWheel
	{
		public TheSkyXFilterWheel()
		{
			UpdateTimer.Elapsed += checkForFWChange;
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
			get
			{
				return isConnected();
			}
			set
			{
				if (value == true)
				{
					TheSkyXConnection.TSXConnection.RestartConnection();

					TheSkyXConnection.TSXConnection.TSXHardwareConnection.filterWheelConnect();

					try
					{
						// On build 10226 or later, the real-time index property is read once and
						// its result discarded. A build string that does not parse makes Convert
						// throw, which the empty catch absorbs so that connecting still completes.
						if (Convert.ToInt32(TheSkyXConnection.TSXConnection.app.build) > 10225)
							TheSkyXConnection.TSXConnection.TSXHardwareConnection.PropLng("m_nFilterIndex Real-Time");
					}
					catch (Exception) { }
					TheSkyXConnection.TSXConnection.filtConnected = true;

				}
				else
					TheSkyXConnection.TSXConnection.filtConnected = false;
				UpdateTimer.Enabled = value;
			}
		}
		public short Position
		{
			get
			{
				if (!isConnected())
					throw new Exception("FilterWheel must be connected to get the filter position");
				try
				{
					if (Process.GetProcessesByName("CCDSoft2XAdaptor") != null)
					{
						if (Convert.ToInt32(TheSkyXConnection.TSXConnection.app.build) > 10225)
						{
							int realTimeIndex = TheSkyXConnection.TSXConnection.TSXHardwareConnection.PropLng("m_nFilterIndex Real-Time");

							var y = TheSkyXConnection.TSXConnection.TSXHardwareConnection.FilterIndexZeroBased;

							return Convert.ToInt16(realTimeIndex);
						}
						return Convert.ToInt16(TheSkyXConnection.TSXConnection.TSXHardwareConnection.FilterIndexZeroBased);
					}
					return myFilterWheelLastPosition;

				}
				catch (Exception)
				{
					// Any failure in the read, including an index outside the Int16 range,
					// reconnects through the Connected setter, which also re-enables the timer.
					// The getter then reports the cached position instead of throwing.
					Connected = true;
					return myFilterWheelLastPosition;

				}
			}
			set
			{
				if (!isConnected())
					throw new Exception("FilterWheel must be connected to move");
				TheSkyXConnection.TSXConnection.TSXHardwareConnection.FilterIndexZeroBased = value;
				System.Threading.Thread.Sleep(250);
			}
		}
		public string FilterName
		{
			get
			{
				string[] fWheelNames = null;
				if (!isConnected())
					throw new Exception("FilterWheel must be connected to get names");
				fWheelNames = new string[TheSkyXConnection.TSXConnection.TSXHardwareConnection.lNumberFilters];

				for (int i = 0; i < TheSkyXConnection.TSXConnection.TSXHardwareConnection.lNumberFilters; i++)
				{
					fWheelNames[i] = TheSkyXConnection.TSXConnection.TSXHardwareConnection.szFilterName(i);
				}

				// Position may return the cached value after a failed read, so a cached index
				// beyond lNumberFilters throws IndexOutOfRangeException here.
				return fWheelNames[Position];
			}
		}
		public string[] Names
		{
			get
			{
				string[] fWheelNames = null;
				if (!isConnected())
					throw new Exception("FilterWheel must be connected to get names");
				// With zero filters the array is empty and the loop does not run.
				fWheelNames = new string[TheSkyXConnection.TSXConnection.TSXHardwareConnection.lNumberFilters];

				for (int i = 0; i < TheSkyXConnection.TSXConnection.TSXHardwareConnection.lNumberFilters; i++)
				{
					fWheelNames[i] = TheSkyXConnection.TSXConnection.TSXHardwareConnection.szFilterName(i);
				}

				return fWheelNames;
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
		private Boolean isConnected()
		{
			try
			{
				// Reading BinX serves only as a probe: any exception means the link is down, and
				// the filtConnected flag is not consulted.
				int x = TheSkyXConnection.TSXConnection.TSXHardwareConnection.BinX;
			}
			catch
			{
				return false;
			}

			return TheSkyXConnection.TSXConnection.filtConnected;
		}

		private void checkForFWChange(object source, ElapsedEventArgs e)
		{
			if (!isConnected())
				return;
			try
			{
				// Exceptions here are swallowed, so a timer tick never propagates an error.
				if (Position == myFilterWheelLastPosition)
					return;
				myFilterWheelLastPosition = Position;
				OnChanged(EventArgs.Empty);

			}
			catch (Exception) { }
		}
	}
}
