using FilterWheelAccess;
using FocuserAccess;

namespace FocusLockUI
{
    /// <summary>
    /// Connects the devices chosen in the connection settings; a device's own exception goes on
    /// to the caller, which shows it.
    /// </summary>
    internal static class ConnectionHandler
    {
        internal static void ConnectFocuser(ref IFocuser focuser)
        {
            focuser.Connected = true;
        }

        internal static void ConnectFilterWheel(ref IFilterWheel filterWheel)
        {
            filterWheel.Connected = true;
        }
    }
}
