using System;

using System.Timers;


namespace GuideCameraAccess
{
    // General Camera definition that will pull out the obj array conversion.
    class Camera
    {
        protected int[,] LastImageArray;                                                // fully processed image

        // Timer that is used by PHD2 and needed for ASCOM as well to overcome side effects of not firing the image ready event
        // set on a per camera basis.
        protected System.Timers.Timer UpdateTimer = new System.Timers.Timer();

        // constructors
        protected Camera()
        {
            // A 50 ms polling period shared by every derived camera that hooks Elapsed. Those
            // cameras stop the timer on disconnect and start it again on connect.
            UpdateTimer.Interval = 50;
            UpdateTimer.Enabled = true;
            UpdateTimer.Start();
        }


        // Function to turn the Object array type into an Int array.
        // this function is available to many of the inherited classes.
        // Timing does not seem to be an issue as it is only a small array.

        protected int[,] objArrToIntArr(Array arr, int x, int y)
        {
            // The x and y arguments set the output size and must not exceed the source array's
            // bounds.
            int[,] returnData = new int[x, y];
            for (int i = 0; i < x; i++)
            {
                for (int j = 0; j < y; j++)
                {
                    // Convert.ToInt32 rounds floating values and throws if a value is outside the
                    // int range.
                    returnData[i, j] = Convert.ToInt32(arr.GetValue(i, j));
                }
            }
            return returnData;
        }
    }
}
