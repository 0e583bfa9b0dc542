/*
 * Holds string constants for SGP filter wheel requests and two plain result classes, one for
 * device status and one for filter position, each carrying a Success flag and a Message.
 */
using Newtonsoft.Json;
using System;

namespace FilterWheelAccess
{
	static class SGPTypes
	{
		internal static String FilterWheelPos = "filterwheelpos";
		internal static String DeviceStatus = "devicestatus";
		internal static String DeviceTypeFilterWheel = "FilterWheel";

	}

	class DeviceStatus
	{
		internal enum DeviceState { IDLE, CAPTURING, SOLVING, BUSY, MOVING, DISCONNECTED, PARKED };

		internal string State { get; set; }

		internal bool Success { get; set; }

		internal string Message { get; set; }

	}


	class FilterPosition
	{
		internal bool Success { get; set; }

		internal string Message { get; set; }

		internal int Position { get; set; }
	}

}
