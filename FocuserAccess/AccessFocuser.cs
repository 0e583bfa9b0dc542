/*
 * Factory that builds the IFocuser for a Focusers value. ASCOM needs the driver ID in Args[0],
 * TheSkyX ignores Args, and any other value throws.
 */
namespace FocuserAccess
{
    using System;

    internal static class AccessFocuser
    {
        internal static IFocuser AccessFocusers(Focusers Focuser, string[] Args)
        {
            switch (Focuser)
            {
                case Focusers.ASCOM:
                    return new ASCOMFocuser(Args[0]);

                case Focusers.TheSkyX:
                    return new TheSkyXFocuser();

                default:
                    throw new Exception("Unknown Focuser Type");
            }
        }
    }
}
