/*
 * Contract for focuser classes: absolute moves, backlash settings, connection control and status
 * readings, with Dispose declared as a plain method.
 */
namespace FocuserAccess
{
    public interface IFocuser
    {
        void Dispose();
        void Move(int pos);

        bool Absolute { get; }

        bool Backlash { get; set; }

        int BacklashSteps { get; set; }

        bool Connected { get; set; }

        bool IsMoving { get; }

        int MaxStep { get; }

        string Name { get; }

        int Position { get; }

        double StepSize { get; }

        double Temperature { get; }
    }
}
