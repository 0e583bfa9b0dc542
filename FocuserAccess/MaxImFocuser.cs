/*
 * Declares an internal class with no members and no focuser behaviour.
 */
namespace FocuserAccess
{
    internal class MaxImFocuser
    {
    }
}
