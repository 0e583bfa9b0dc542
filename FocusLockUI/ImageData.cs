/*
 * Bundles one guide-camera frame with its derived values as plain mutable state. It has nine
 * private fields, each exposed through an internal property whose getter and setter read and write
 * that field directly. A caller either builds an empty instance and fills the properties one at a
 * time, or passes all nine values to the full constructor, which routes each through its setter.
 * No member reads another, so setters can be called in any order.
 */
using System;

namespace FocusLockUI
{
    /// <summary>
    /// Holds the data of the latest guide-camera image and its derived profiles. It only stores
    /// values and never validates or copies them.
    /// </summary>
    class ImageData
    {
        /// <summary>
        /// Nothing ties the bounds of this array to CameraXsize or CameraYsize, so it can hold a
        /// frame whose dimensions differ from them.
        /// </summary>
        private int[,] myImage;
        /// <summary>
        /// These are untyped System.Array profiles, so callers must know the element type they
        /// stored.
        /// </summary>
        private System.Array XGuide;
        private System.Array YGuide;
        /// <summary>
        /// Its length is not checked against ImageTotalPixelSize or the camera sizes.
        /// </summary>
        private double[] Flatten;
        private int ImageTotal;
        private int CameraX;
        private int CameraY;
        /// <summary>
        /// min and max are never compared with each other, so MinVal can end up greater than
        /// MaxVal.
        /// </summary>
        private int min;
        private int max;

        /// <summary>
        /// The getter hands back the stored array reference itself, so editing its elements through
        /// the result changes the held image as well.
        /// </summary>
        internal int[,] myLastImage
        {
            get
            {
                return myImage;

            }
            set
            {
                myImage = value;
            }
        }

        internal System.Array XGuideImageProfile
        {
            get
            {
                return XGuide;

            }
            set
            {
                XGuide = value;
            }
        }

        internal System.Array YGuideImageProfile
        {
            get
            {
                return YGuide;

            }
            set
            {
                YGuide = value;
            }
        }

        internal double[] FlattenGuideImage
        {
            get
            {
                return Flatten;

            }
            set
            {
                Flatten = value;
            }
        }

        /// <summary>
        /// This is stored as given and is not worked out from CameraXsize times CameraYsize.
        /// </summary>
        internal int ImageTotalPixelSize
        {
            get
            {
                return ImageTotal;

            }
            set
            {
                ImageTotal = value;
            }
        }

        internal int CameraXsize
        {
            get
            {
                return CameraX;

            }
            set
            {
                CameraX = value;
            }
        }

        internal int CameraYsize
        {
            get
            {
                return CameraY;

            }
            set
            {
                CameraY = value;
            }
        }
        internal int MaxVal
        {
            get
            {
                return max;

            }
            set
            {
                max = value;
            }
        }
        internal int MinVal
        {
            get
            {
                return min;

            }
            set
            {
                min = value;
            }
        }
        /// <summary>
        /// Leaves every array field null and every int field zero until the properties are set.
        /// </summary>
        internal ImageData()
        {  //::-------------------------------------------------- 
            //:: Constructor
            //::-------------------------------------------------- 

        }

        /// <summary>
        /// maxVal comes before minVal here, so swapping the two arguments at a call site stores
        /// them crosswise with no error.
        /// </summary>
        internal ImageData(int[,] image, System.Array xGuideImageProfile, System.Array yGuideImageProfile, double[] flattenGuideImage, int imageTotalPixelSize, int cameraXsize, int cameraYsize,int maxVal, int minVal)
        {

            myLastImage = image;
            XGuideImageProfile = xGuideImageProfile;
            YGuideImageProfile = yGuideImageProfile;
            FlattenGuideImage = flattenGuideImage;
            ImageTotalPixelSize = imageTotalPixelSize;
            CameraXsize = cameraXsize;
            CameraYsize = cameraYsize;
            MaxVal = maxVal;
            MinVal = minVal;

        }

    }

}
