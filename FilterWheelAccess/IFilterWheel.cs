/*
 * Defines the contract that filter wheel classes implement: connection, position, filter names,
 * two capability flags, and a change event raised through OnChanged.
 */
using System;

namespace FilterWheelAccess
{
	public delegate void FilterWheelChanged(Object sender, EventArgs e);
	public interface IFilterWheel
	{
		event FilterWheelChanged FWChanged;
		void OnChanged(EventArgs e);

		Boolean Connected { get; set; }
		Boolean CanReportNames { get; }
		Boolean CanMove { get; }
		Int16 Position { get; set; }
		String FilterName { get; }
		String[] Names { get; }
	}
}
