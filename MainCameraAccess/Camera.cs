/*
 * Base for camera backends: it holds the last frame as ints and a 50 ms System.Timers timer,
 * running from construction, that polling subclasses hook into.
 */
using System;
using System.Timers;

namespace MainCameraAccess
{
    class Camera
    {
        protected int[,] LastImageArray;

        protected Timer UpdateTimer = new Timer();

        protected Camera()
        {
            // TheSkyXMainCamera stops the timer on disconnect and starts it again on connect.
            UpdateTimer.Interval = 50;
            UpdateTimer.Enabled = true;
            UpdateTimer.Start();
        }

        /// <summary>
        /// Copies the x-by-y block of two-dimensional arr, from index 0, into a new int array,
        /// converting each element.
        /// </summary>
        protected int[,] objArrToIntArr(Array arr, int x, int y)
        {
            int[,] temp = new int[x, y];

                for (int i = 0; i < x; i++)
                {
                    for (int j = 0; j < y; j++)
                    {
                        temp[i, j] = Convert.ToInt32(arr.GetValue(i, j));
                    }
                }
            
            return temp;
        }
    }
}
