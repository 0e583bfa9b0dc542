/*
 * Maps a FilterWheels value to a new wheel object and throws for unknown values. Only the ASCOM
 * case reads Args, using its first element as the driver ID.
 */
using System;

namespace FilterWheelAccess { 
	static class AccessFilterWheel
	{
		public static IFilterWheel AccessFilterWheels(FilterWheels FilterWheel, string[] Args)
		{
			switch (FilterWheel)
			{
				case FilterWheels.ASCOM:
					return new ASCOMFilterWheel(Args[0]);
				case FilterWheels.MaxIm:
					return new MaxImFilterWheel();
				case FilterWheels.SGP:
					return new SGPFilterWheel();
				case FilterWheels.TheSkyX:
					return new TheSkyXFilterWheel();
				default:
					throw new Exception("Unknown FilterWheel Type");
			}
		}
	
	}
}
