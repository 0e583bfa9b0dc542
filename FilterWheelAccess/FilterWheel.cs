using System.Timers;

namespace FilterWheelAccess
{
    public class FilterWheel
    {
		/// <summary>
		/// The timer fires on a thread-pool thread, so FWChanged handlers are never called on the
		/// caller's thread.
		/// </summary>
		protected System.Timers.Timer UpdateTimer = new Timer();
		/// <summary>
		/// Starting at -1 makes the first successful read count as a change and raise the event
		/// once.
		/// </summary>
		protected short myFilterWheelLastPosition = -1;

		/// <summary>
		/// Each wheel's Connected setter stops the timer on disconnect and starts it again on
		/// connect.
		/// </summary>
		protected FilterWheel()
		{
			UpdateTimer.Interval = 50;
			UpdateTimer.Enabled = true;
			UpdateTimer.Start();
		}
    }
}
