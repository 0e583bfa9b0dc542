/*
 * Base class holding the backlash-direction flag that each focuser instance keeps through
 * inheritance.
 */
namespace FocuserAccess
{
    public class Focuser
    {
        protected bool lastBacklashOut;

        protected Focuser()
        {
        }
    }
}
