/*
 * Lists the focuser kinds that AccessFocusers can construct.
 */
namespace FocuserAccess
{
    internal enum Focusers
    {
        ASCOM,
        TheSkyX
    }
}
