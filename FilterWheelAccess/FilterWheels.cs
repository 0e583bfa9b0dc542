/*
 * Lists four filter wheel kinds: ASCOM, MaxIm, TheSkyX and SGP.
 */
namespace FilterWheelAccess
{
	internal enum FilterWheels { ASCOM, MaxIm, TheSkyX, SGP };
}
