using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using FocuserAccess;

namespace SharpLock
{
    /// <summary>
    /// Implementation of the SharpLock functions
    /// </summary>
    class SharpLockLibrary
    {
        #region SharpLock Class Public Declarations

        /// <summary>
        /// Both charts are static, so every instance shares them and each constructor call replaces
        /// them through InitializeComponents; the series names set there are the keys LoadValues
        /// and ConnectFocuserRemote look up.
        /// </summary>
        static Chart RelativeRoundnessPlot;
        static Chart PositionPlot;

        /// <summary>
        /// Window length of the plot history when the short plot option is chosen;
        /// InitializeComponents also uses it as the chart height in pixels.
        /// </summary>
        const Int32 HistoryLengthShortPlot = 100;
        /// <summary>
        /// Capacity of every history array, and the window length when the LongPlotOptionSelection
        /// setting is on; HistoryLength never exceeds it, so the history writes stay inside the
        /// arrays.
        /// </summary>
        const Int32 HistoryLengthLongPlot = 1000;

        /// <summary>
        /// Multiplies each absolute deviation of relative roundness from its average before that
        /// deviation feeds the running STD.
        /// </summary>
        const Double BiasCorrectionFactorSTD = 1.128;
        /// <summary>
        /// When DeferCorrectionCounter reaches this count, the next sample passes the gate whatever
        /// its size; it also scales the wider band (limit factor times this) within which a
        /// rejected sample still counts toward that total.
        /// </summary>
        const Int32 DeferCorrectionMaxCount = 3;
        /// <summary>
        /// Threshold in decibels for ImageSNR; at or below it AnalyseMatrix does not move the
        /// focuser unless IgnoreLowSNR is set, and autoFocusAtStart uses it only to decide whether
        /// the deadband applies.
        /// </summary>
        const Double MinimumSNR = 6;
        const Double ImageNoiseFloorSTDFactor = 3.5;  // Noise floor above image average background
        /// <summary>
        /// Converts the median of the absolute pixel deviations from the background into the noise
        /// STD estimate, ImageNoiseFloorSTD.
        /// </summary>
        const Double NoiseSTDEstimatorBiasCorrection = 1.48;
        const Int32 InitialStatisticLength = 10;     //Frames necessary to estimate rough average and STD
        /// <summary>
        /// Weight of the old value in the absolute roundness running mean and STD: each frame
        /// computes (16 × old + new) / 17, so one frame moves the mean by about 6 % of the
        /// difference.
        /// </summary>
        const Double AbsoluteRoundnessStatisticsFactor = 16;
        /// <summary>
        /// Multiplies the measured roundness change per step when AutoCalibrate computes Ks, which
        /// lowers Kc = (1 − pole) / Ks by the same ratio.
        /// </summary>
        const Double RoundnessChangePerFocuserStepFightingEffectFactor = 1.3;

        /// <summary>
        /// Static, so all instances share one focuser; FocuserChange, ConnectFocuserRemote and the
        /// second constructor replace it, and the connect methods may set it to null.
        /// </summary>
        private static FocuserAccess.IFocuser myFocuser;  
        /// <summary>
        /// Reference subtracted from every relative roundness; read once from the
        /// RelativeRoundnessOffset setting when the object is built and later changed by the
        /// reference setters.
        /// </summary>
        Double ReferenceRelativeRoundnessValue = Properties.Settings.Default.RelativeRoundnessOffset;
        // declarations
        // MinorAngle=MajorAngle+HalfPi;
        Double TimeConstantValue;
        /// <summary>
        /// Exponential averaging coefficient exp(−1 / time constant): each filtered value keeps
        /// this fraction of the old average. A time constant of 10 frames gives about 0.905; zero
        /// gives 0, so no averaging.
        /// </summary>
        Double PoleValue;
        /// <summary>
        /// Filtered relative roundness; the deviation gate and the deadband (StopGapValue) compare
        /// against it.
        /// </summary>
        Double AverageRelativeRoundnessValue;
        Double AverageAbsoluteRoundnessValue;
        /// <summary>
        /// Holds the reference angle in radians after LoadValues and each AnalyseMatrix call, but
        /// AutoCalibrate and setReferenceRelativeRoundnessAngleValue store degrees in it until the
        /// next frame recomputes it from the setting.
        /// </summary>
        Double ReferenceRelativeRoundnessAngleValue;
        Double RelativeRoundnessValue;
        /// <summary>
        /// Count of analysed frames; the first frame reads it as 0, which seeds the running
        /// statistics, and it is incremented only after they are updated.
        /// </summary>
        Int32 GuiderFrame;
        /// <summary>
        /// Calibrated change in absolute roundness per focuser step; zero means uncalibrated and
        /// keeps Start false.
        /// </summary>
        Double KsValue;
        /// <summary>
        /// Gain from relative roundness to focuser steps in the running loop, normally (1 − pole) /
        /// Ks.
        /// </summary>
        Double KcValue;
        /// <summary>
        /// Focuser position captured by the first AutoCalibrate call; the second call and
        /// AbortCalibration measure the step difference from it.
        /// </summary>
        Int32 FocuserCalibrationPosition;
        /// <summary>
        /// Focuser position read at each analysed frame; this is what the position history records.
        /// </summary>
        Int32 FocuserPositionValue;
        Double AbsoluteRoundnessCalibration;
        /// <summary>
        /// True between the first and second AutoCalibrate call; it selects which half of the
        /// calibration runs.
        /// </summary>
        Boolean CalibrationInProgress;
        Int32 CalibrationFrameNumber;
        Double AbsoluteRoundnessValue;
        Double MajorAngleValue;
        Int32 HistoryIndex;
        /// <summary>
        /// The history arrays all have capacity HistoryLengthLongPlot and are written in step at
        /// HistoryIndex; once HistoryLength slots are used they act as a sliding window.
        /// </summary>
        Int32[] FocuserPositionHistory = new Int32[HistoryLengthLongPlot];
        Double[] RelativeRoundnessHistory = new Double[HistoryLengthLongPlot];
        Double[] AverageRelativeRoundnessHistory = new Double[HistoryLengthLongPlot];
        Double[] RelativeRoundnessMaxLimitHistory = new Double[HistoryLengthLongPlot];
        Double[] RelativeRoundnessMinLimitHistory = new Double[HistoryLengthLongPlot];
        /// <summary>
        /// Running STD of relative roundness, starting at 5 and clamped to 3..15 after each frame;
        /// it divides the deviation in the gate, so it has to stay positive.
        /// </summary>
        Double RelativeRoundnessSTD = 5;
        Double[] GapStopHistory = new Double[HistoryLengthLongPlot];
        Double AbsoluteRoundnessSTD;
        Double AbsoluteRoundnessMean;
        /// <summary>
        /// Set once the initial averaging phase ends; until then AnalyseMatrix never moves the
        /// focuser.
        /// </summary>
        Boolean RelativeRoundnessStatisticsReady;
        /// <summary>
        /// Counts consecutive rejected roundness samples that stayed inside the wider band; at
        /// DeferCorrectionMaxCount the gate lets the next sample through.
        /// </summary>
        Int32 DeferCorrectionCounter;
        /// <summary>
        /// Number of history slots used as the window, 100 or 1000 depending on the plot option
        /// read in LoadValues.
        /// </summary>
        Int32 HistoryLength = HistoryLengthShortPlot;
        /// <summary>
        /// Steps added in the new direction when a correction reverses sign.
        /// </summary>
        Int32 BacklashValue;
        /// <summary>
        /// Deadband: when the magnitude of the filtered relative roundness is at most this,
        /// corrections are zeroed.
        /// </summary>
        Double StopGapValue;
        object pFilterNames = 0;
        object pFilterWheelName = 0;
        /// <summary>
        /// Signed step count of the latest correction, including any backlash; logged each frame.
        /// </summary>
        Int32 FocuserCorrection;
        /// <summary>
        /// Last nonzero correction without backlash; only its sign is compared, to detect
        /// reversals.
        /// </summary>
        Int32 PastFocuserCorrection;
        /// <summary>
        /// Signal-to-noise estimate in decibels, floored at −40.
        /// </summary>
        Double ImageSNR;
        /// <summary>
        /// Gate width in units of RelativeRoundnessSTD: samples whose deviation from the average is
        /// within it are accepted, and the plotted limits are the average ± this many STDs.
        /// </summary>
        double RelativeRoundnessLimitFactor = Properties.Settings.Default.CompLevel;
        /// <summary>
        /// While positive, each running frame decrements it and zeroes the correction.
        /// </summary>
        int FilterDelayCounter;
        Double OffsetReferenceValue;
        Double StepSizeValue;
        #endregion

        #region SharpLock Variables Declarations
        // external variable declaration
        Boolean Start;
        /// <summary>
        /// Start and Stop encode the lock state together: Stop true with Start false (StartLock)
        /// lets AnalyseMatrix drive the focuser, Start true with Stop false is ready but idle, and
        /// both false means no Ks or a calibration in progress.
        /// </summary>
        Boolean Stop;
        Double StarXCenter;
        Double StarYCenter;
        Double StarXSTD;
        Double StarYSTD;
        /// <summary>
        /// Major axis angle in degrees, between −90 and 90, copied from MajorAngleValue for the
        /// getter and the log.
        /// </summary>
        Double MajorAngle;
        Double MajorSTD;
        Double MinorSTD;
        Int32 FocuserPosition;
        /// <summary>
        /// Flips the sign of every computed correction, in both AnalyseMatrix and autoFocusAtStart.
        /// </summary>
        Boolean InverseCorrection;
        Double AbsoluteRoundness;
        Double AverageAbsoluteRoundness;
        Double AverageRelativeRoundness;
        Double RelativeRoundness;
        /// <summary>
        /// Serialises the log append so concurrent AnalyseMatrix calls on this instance do not
        /// interleave lines.
        /// </summary>
        object lockFileObj = new object();
        #endregion
    
        // sub-routines

        internal SharpLockLibrary()
        {
            // Builds the shared charts, then loads settings into fields; this constructor leaves
            // the shared focuser as it is, so one has to be assigned before frames are analysed.
            InitializeComponents();
            LoadValues();
        }
        
        internal SharpLockLibrary(FocuserAccess.IFocuser tempFocuser)
        {
            myFocuser = tempFocuser;
            InitializeComponents();
            LoadValues();
            // AnalyseMatrix turns Log off again in memory if appending to the log fails.
            Properties.Settings.Default.Log = true; //We always log data in case remote application crashes on large guide star
        }

        // SharpLock guider analysis function
        void SM_EigenSystem(Double XVar, Double YVar, Double XYCov, out Double[] Evec1, out Double[] Evec2, out Double Ev1, out Double Ev2, out Double Angle)
        {
            // Computes eigenvalues and unit eigenvectors of the symmetric 2×2 matrix [[XVar,
            // XYCov], [XYCov, YVar]], with Ev1 ≥ Ev2, plus the angle of Evec1 in degrees. e is the
            // trace and f the determinant, so the eigenvalues are e/2 ± sqrt(e²/4 − f).
            Double e;
            Double f;
            Double g;

            Evec1 = new Double[2];
            Evec2 = new Double[2];

            e = XVar + YVar;
            f = XVar * YVar - XYCov * XYCov;

            Ev1 = 0;
            Ev2 = 0;
            g = 0;
            // A negative determinant is taken as zero, so the discriminant is at most e²/4 and Ev2
            // = e/2 − g is not pushed below zero for a nonnegative trace.
            if (f < 0)
            {
                f = 0;
            }
            // With nonzero covariance the eigenvector for eigenvalue λ is (XYCov, λ − XVar); its
            // first component is nonzero, so the normalising length is never zero. Example: XVar
            // 2, YVar 2, XYCov 1 give e 4, f 3, g 1, Ev1 3, Ev2 1, Evec1 (0.707, 0.707) and Angle
            // 45.
            if (Math.Abs(XYCov) > 0)
            {
                g = (e * e) / 4 - f;
                if (g < 0)
                {
                    g = 0;
                }
                g = Math.Sqrt(g);
                Ev1 = e / 2 + g;
                Ev2 = e / 2 - g;

                if (Ev2 < 0)
                {
                    Ev2 = 0;
                }

                Evec1[0] = XYCov;
                Evec1[1] = Ev1 - XVar;
                g = Math.Sqrt(Evec1[0] * Evec1[0] + Evec1[1] * Evec1[1]);
                Evec1[0] = Evec1[0] / g;
                Evec1[1] = Evec1[1] / g;

                Evec2[0] = XYCov;
                Evec2[1] = Ev2 - XVar;
                g = Math.Sqrt(Evec2[0] * Evec2[0] + Evec2[1] * Evec2[1]);
                Evec2[0] = Evec2[0] / g;
                Evec2[1] = Evec2[1] / g;
            }
            else
            {
                // Without covariance the axes are the eigenvectors and the larger variance becomes
                // Ev1: XVar 1 and YVar 4 give Ev1 4, Evec1 (0, 1) and Angle 90.
                Ev1 = XVar;
                Ev2 = YVar;

                if (XVar >= YVar)
                {
                    Ev1 = XVar;
                    Ev2 = YVar;
                    Evec1[0] = 1;
                    Evec1[1] = 0;
                    Evec2[0] = 0;
                    Evec2[1] = 1;
                }
                else
                {
                    Ev1 = YVar;
                    Ev2 = XVar;
                    Evec1[0] = 0;
                    Evec1[1] = 1;
                    Evec2[0] = 1;
                    Evec2[1] = 0;
                }
            }

            // Atan of y/x keeps the angle within (−90, 90) degrees and treats opposite vectors
            // alike; a vertical Evec1 is handled separately because the ratio would divide by
            // zero.
            if (Evec1[0] != 0)
            {
                Angle = Math.Atan(Evec1[1] / Evec1[0]) * 180 / Math.PI;
            }
            else
            {
                if (Evec1[1] >= 0)
                {
                    if (Evec1[1] == 0)
                    {
                        Angle = 0;
                    }
                    else
                    {
                        Angle = 90;
                    }
                }
                else
                {
                    Angle = -90;
                }
            }
        }

        // Analysis function
        internal void AnalyseMatrix(Array XGuideImageProfile, Array YGuideImageProfile, Double[] FlattenGuideImage, Int32 ImageTotalPixelSize, Array GuideImage, Int32 imageWidth, Int32 imageHeight)
        {
            // Processes one guider frame end to end. GuideImage must be a width × height array of
            // boxed Int32 values, and both profile arrays must hold Double and start at zero,
            // since the first pass adds into them. FlattenGuideImage holds the same pixels
            // flattened and is sorted and overwritten here; GuideImage and the profiles are also
            // changed in place.
            Double xc1;
            Double yc1;
            Double xc2;
            Double yc2;
            Double x;
            Double y;

            Double ImageMean;
            Double ImageSTD;
            Double ImageNoiseFloorSTD;
            Double xSum;
            Double xSumY1;
            Double xSTD;
            Double ySTD;
            Double SumSTD;
            Double[] EigenVec1;
            Double[] EigenVec2;
            Double VarX;
            Double VarY;
            Double HalfPi;
            Double XYDev;
            Double PixelThreshold;
            Double DistMax;
            Double EigenValue1;
            Double EigenValue2;
            Double AveragingWeight;
            // Index of the median in the sorted pixels: ImageTotalPixelSize × 0.5 rounded to even,
            // so 5 pixels give index 2 and 4 pixels give index 2, the upper of the two middle
            // values. An empty image makes this index out of range.
            Int32 NoiseFloorAdjustedTotalPixelSize = (Int32)Math.Round(ImageTotalPixelSize * 0.5, 0, MidpointRounding.ToEven);
            Int32 ClippedMaxPixel;
            Int32 Indexi, Indexj;
            Int32 PixelsInThreshold;
            Double ImageTotalValueInThreshold = 0;

            //getting mean and STD of all values
            ImageMean = 0;
            // After sorting, the median pixel serves as the background level; being a median, the
            // few bright star pixels barely shift it.
            Array.Sort(FlattenGuideImage);
            ImageMean = FlattenGuideImage[NoiseFloorAdjustedTotalPixelSize];

            for (Indexi = 0; Indexi < ImageTotalPixelSize; Indexi++)
                //Step 2) Estimating the variance of the noise around average background by splitting distance from average
            {
                FlattenGuideImage[Indexi] = Math.Abs(FlattenGuideImage[Indexi] - ImageMean);
            }


            Array.Sort(FlattenGuideImage);
            // The median of the absolute deviations from the background is the spread estimate,
            // read at the same index as the median above.
            ImageSTD = FlattenGuideImage[NoiseFloorAdjustedTotalPixelSize];
            if (ImageSTD < 1)
            {
                ImageSTD = 1;   // Limiting to 1 should happen very rarely! Only for black images entered into program
            }

            ImageNoiseFloorSTD = ImageSTD * NoiseSTDEstimatorBiasCorrection; // Assumes Gaussian profile
            // Pixels at or below this value are background. Example: background 1000 and median
            // deviation 20 give a noise STD of 29.6 and a threshold of round(1000 + 3.5 × 29.6) =
            // round(1103.6) = 1104.
            ClippedMaxPixel = (Int32)Math.Round(ImageMean + ImageNoiseFloorSTDFactor * ImageNoiseFloorSTD, 0, MidpointRounding.ToEven); // Setting a noise floor above which is the guide star.

            // This step creates a two dimensional array containing only the star (no background noise)
            // Also identifies the total value of pixels within image threshold (guide star area)
            ImageTotalValueInThreshold = 0;

            for (Indexi = 0; Indexi <= imageWidth - 1; Indexi++)
            {
                for (Indexj = 0; Indexj <= imageHeight-1; Indexj++)
                {
                    // The unboxing casts need the elements to be exactly Int32; any other element
                    // type throws InvalidCastException.
                    if ((Int32)GuideImage.GetValue(Indexi, Indexj) <= ClippedMaxPixel)
                    {
                        GuideImage.SetValue(0, Indexi,  Indexj);
                    }
                    else
                    {
                        // Pixels above the threshold keep only their excess, so the star's flux is
                        // measured from the threshold rather than from zero.
                        GuideImage.SetValue((Int32)(GuideImage.GetValue(Indexi, Indexj)) - ClippedMaxPixel, Indexi,  Indexj); 
                    }
                    // creating a two dimension representation of the star luminosity profile
                    ImageTotalValueInThreshold = ImageTotalValueInThreshold + (Int32)GuideImage.GetValue(Indexi, Indexj); 
                }
            }

            // summing flux profile along x and y axis from BackProfile
            // X and Y axis flux profiles will be energy distributions for the star
            for (Indexi = 0; Indexi <= imageWidth-1; Indexi++)
            {
                for (Indexj = 0; Indexj <= imageHeight-1; Indexj++)
                {
                    // Each contribution is divided by the total flux, so each profile sums to 1
                    // and the moment sums below are already averages. If no pixel exceeds the
                    // threshold the total is 0 here and the profiles get NaN entries.
                    XGuideImageProfile.SetValue((Double)XGuideImageProfile.GetValue(Indexi) +
                        (Int32)(GuideImage.GetValue(Indexi, Indexj)) / ImageTotalValueInThreshold, Indexi); // X axis energy profile
                    YGuideImageProfile.SetValue((Double)YGuideImageProfile.GetValue(Indexj) +
                        (Int32)(GuideImage.GetValue(Indexi, Indexj)) / ImageTotalValueInThreshold, Indexj); //Y axis energy profile
                }
            }

            // calculating gravity center on 2-D array - computing the centroid weighted by light intensity
            xc1 = 0;
            xc2 = 0;
            // First pass: xc1 is the flux-weighted mean column and xc2 the weighted mean of the
            // squared column.
            for (Indexi = 0; Indexi <= imageWidth-1; Indexi++)
            {
                xc1 = xc1 + (Double)XGuideImageProfile.GetValue(Indexi) * Indexi;
                xc2 = xc2 + (Double)XGuideImageProfile.GetValue(Indexi) * Indexi * Indexi;
            }

            yc1 = 0;
            yc2 = 0;
            for (Indexj = 0; Indexj <= imageHeight-1; Indexj++)
            {
                yc1 = yc1 + (Double)YGuideImageProfile.GetValue(Indexj) * Indexj;
                yc2 = yc2 + (Double)YGuideImageProfile.GetValue(Indexj) * Indexj * Indexj;
            }

            // The centroid is kept inside the image so the averaging circle below is centred on a
            // valid position.
            if (xc1 < 0)
            {
                xc1 = 0;
            }
            if (xc1 > imageWidth-1)
            {
                xc1 = imageWidth-1;
            }

            if (yc1 < 0)
            {
                yc1 = 0;
            }
            if (yc1 > imageHeight-1)
            {
                yc1 = imageHeight-1;
            }

            // Variance along X axis, Subtraction below is Puiseux's Theorem
            xc2 = xc2 - xc1 * xc1;
            yc2 = yc2 - yc1 * yc1;

            // Variance along Y axis, subtraction below is Puiseux Theorem
            if (xc2 < 0.2)
            {
                // Variances are floored at 0.2 so even a single-pixel star yields a usable circle
                // below.
                xc2 = 0.2;
            }
            if (yc2 < 0.2)
            {
                yc2 = 0.2;
            }

            // X and Y axis standard deviations of flux (star standard deviation spread)
            xSTD = Math.Sqrt(xc2);
            ySTD = Math.Sqrt(yc2);

            // calculate an averaging area (most pixels included are on the guide star itself) 
            DistMax = 9.0 * Math.Max(xc2, yc2);

            // DistMax is a squared radius of three STDs of the wider axis: variances 4 and 2.25
            // give DistMax 36, a 6-pixel radius. Pixels outside are zeroed so stray bright pixels
            // far from the centroid drop out of the second pass; every pixel inside, even a zero
            // one, is counted.
            ImageTotalValueInThreshold = 0;
            PixelsInThreshold = 0;
            for (Int32 K = 0; K <= imageWidth-1; K++)
            {
                for (Int32 L = 0; L <= imageHeight - 1; L++)
                {
                    x = K;
                    y = L;
                    if ((x - xc1) * (x - xc1) + (y - yc1) * (y - yc1) > DistMax)
                    {
                        GuideImage.SetValue(0, K, L);
                    }
                    else
                    {
                        ImageTotalValueInThreshold = ImageTotalValueInThreshold + (Int32)GuideImage.GetValue(K, L);
                        PixelsInThreshold++;
                    }
                }
            }

            // resetting common variables to zero for next calculations
            xc1 = 0;
            yc1 = 0;
            xc2 = 0;
            yc2 = 0;
            xSum = 0;
            xSTD = 0;
            ySTD = 0;

            // Guards the second-pass divisions when the circle holds no flux; the profiles then
            // stay zero.
            if (ImageTotalValueInThreshold == 0)
            {
                ImageTotalValueInThreshold = 1;
            }

            // The profiles are cleared so the second pass rebuilds them from the circle-limited
            // image only.
            for (Indexi = 0; Indexi <= imageWidth-1; Indexi++)
            {
                XGuideImageProfile.SetValue(0, Indexi);
            }

            for (Indexj = 0; Indexj <= imageHeight-1; Indexj++)
            {
                YGuideImageProfile.SetValue(0, Indexj);
            }

            for (Indexi = 0; Indexi <= imageWidth-1; Indexi++)
            {
                for (Indexj = 0; Indexj <= imageHeight-1; Indexj++)
                {
                    XGuideImageProfile.SetValue((Double)XGuideImageProfile.GetValue(Indexi) + (Int32)(GuideImage.GetValue(Indexi, Indexj)) / ImageTotalValueInThreshold , Indexi); 
                    YGuideImageProfile.SetValue((Double)YGuideImageProfile.GetValue(Indexj) + (Int32)(GuideImage.GetValue(Indexi, Indexj)) / ImageTotalValueInThreshold , Indexj); 
                }
            }

            for (Indexi = 0; Indexi <= imageWidth-1; Indexi++)
            {
                xc1 = xc1 + (Double)XGuideImageProfile.GetValue(Indexi) * Indexi ;
                xc2 = xc2 + (Double)XGuideImageProfile.GetValue(Indexi) * Indexi * Indexi;
            }

            for (Indexj = 0; Indexj <= imageHeight-1; Indexj++)
            {
                yc1 = yc1 + (Double)YGuideImageProfile.GetValue(Indexj) * Indexj;
                yc2 = yc2 + (Double)YGuideImageProfile.GetValue(Indexj) * Indexj * Indexj;
            }

            // Accumulates the mean of column × row index; subtracting the centroid product below
            // turns it into the XY covariance.
            for (Indexi = 0; Indexi <= imageWidth-1; Indexi++)
            {
                for (Indexj = 0; Indexj <= imageHeight-1; Indexj++)
                {
                    xSumY1 = (Int32)(GuideImage.GetValue(Indexi, Indexj));
                    xSum = xSum + xSumY1 / ImageTotalValueInThreshold * Indexi * Indexj;
                }
            }

            if (xc1 < 0)
            {
                xc1 = 0;
            }

            if (xc1 > (imageWidth-1))
            {
                xc1 = (imageWidth-1);
            }

            if (yc1 < 0)
            {
                yc1 = 0;
            }

            if (yc1 > (imageHeight-1))
            {
                yc1 = (imageHeight-1);
            }

            // PixelThreshold is the mean above-threshold flux per pixel in the circle. ImageSNR =
            // 20 log10(mean / 0.4 / noise STD): a mean of 50 with noise STD 29.6 gives 20 ×
            // log10(4.22) ≈ 12.5 dB.
            if (PixelsInThreshold > 0)
            {
                // Average signal in all pixels in threshold (containing star)
                PixelThreshold = ImageTotalValueInThreshold / PixelsInThreshold; 
                // More than simple ratio since injects information about size and shape of star and GTEC-14Bit noise model.
                ImageSNR = 20.0 * Math.Log10((PixelThreshold / 0.4) / (ImageNoiseFloorSTD));  
            }
            else
            {
                ImageSNR = -40;
            }

            // A zero mean flux makes log10 return negative infinity, which this floor also
            // catches.
            if (ImageSNR < -40)
            {
                ImageSNR = -40;   //Protection for 16-bit CCD's for which maximum value is 65535
            }

            // The second-pass sums become variances and covariance: E[x²] − E[x]², E[y²] − E[y]²
            // and E[xy] − E[x]E[y].
            xc2 = xc2 - xc1 * xc1;
            yc2 = yc2 - yc1 * yc1;
            xSum = xSum - xc1 * yc1;


            // These floors keep both STDs positive for the correlation division below.
            if (xc2 < 0.01)
            {
                xc2 = 0.01;
            }
            if (yc2 < 0.01)
            {
                yc2 = 0.01;
            }

            xSTD = Math.Sqrt(xc2);
            ySTD = Math.Sqrt(yc2);

            // The covariance is limited to ±σx·σy, a correlation within ±1, so the matrix handed
            // to SM_EigenSystem is positive semidefinite.
            if (Math.Abs(xSum / (xSTD * ySTD)) > 1)
            {
                xSum = xSTD * ySTD * Math.Sign(xSum / (xSTD * ySTD));
            }

            // Star centre and spreads come from the second, circle-limited pass.
            StarXCenter = xc1;
            StarYCenter = yc1;
            StarXSTD = xSTD;
            StarYSTD = ySTD;

            // Secomd order moments around centroid of light (using expression involving variance, correlation coefficient)
	        // Eigen values of the squared standard dev of the spectral energy distribution are the Major/Minor squared axis
	        // Eigen vector(s) angular position = direction of stretch
            SM_EigenSystem(xc2, yc2, xSum, out EigenVec1, out EigenVec2, out EigenValue1, out EigenValue2, out MajorAngleValue);
            // MajorAngleValue is in degrees; AutoCalibrate later stores it as the reference angle
            // setting.
            MajorAngle = MajorAngleValue;
            HalfPi = Math.PI / 2;

            //To obtain the standard deviations the difference...           
            //is explained here for the case MajorSTD as it applies to the two cases.
            //First perform a matrix multiplication to determine the collective contribution of XSTD**2, YSTD**2, and XSTD*YSTD
            //Major_x_stretch^4*XSTD^2 + (Major_x_stretch)^3*(Major_y_stretch)*XSTD*YSTD + 
            // (Major_x_stretch)^2*(Major_y_stretch)^2 * XSTD*YSTD +
            // (Major_x_stretch)*YSTD*YSTD*(Major_x_stretch)*(Major_y_stretch)^3 =
            //Major_x_stretch^4*XSTD^2 + 2*[Major_x_stretch)^3*(Major_y_stretch)]*XSTD*YSTD + YSTD*YSTD*(Major_x_stretch)^2*(Major_y_stretch)^2  
            //Q: what is the term in square brakets, 2*Major_x_stretch^3*Major_y_stretch? 
            //A; a 2x2 matrix effect - we are reducing the image to have a constant STD...
            ///see 
            //http://en.wikipedia.org/wiki/Matrix_multiplication#Abstract_algebra_and_functional_analysis 
            XYDev = EigenVec1[0] * (xc2 * EigenVec1[0] + xSum * EigenVec1[1]) + EigenVec1[1] * (xSum * EigenVec1[0] + yc2 * EigenVec1[1]);

            //The square root of standard deviation of flux along Major axis
            if (XYDev < 0)
            {
                XYDev = 0;
            }
            // SumSTD = sqrt(v·C·v) for the unit major eigenvector v, i.e. the flux STD along the
            // major axis, which equals sqrt(Ev1).
            SumSTD = Math.Sqrt(XYDev);

            //The minor axis expression simplifies to:
            //STD minor squared = Minor_x_stretch^4*XSTD^2 + 2*[Minor_x_stretch^3*Minor_y_stretch]*XSTD*YSTD + YSTD^2*Minor_x_stretch^2*Minor_y_stretch^2 
            // And because of orthogonality (dot product =0): Minor_x_stretch = - Major_y_stretch, Minor_y_stretch = Major_x_stretch
            // STD Minor^2 = Major_y_stretch^4*XSTD^2 - 2*Major_y_stretch^3*Major_x_stretch*XSTD*YSTD + Major_y_stretch^2*Major_x_stretch^2 * YSTD^2
            //             = [Major_y_stretch^2*STDX - Major_y_stretch*Major_x_stretch*STDY]^2 
            XYDev = EigenVec2[0] * (xc2 * EigenVec2[0] + xSum * EigenVec2[1]) + EigenVec2[1] * (xSum * EigenVec2[0] + yc2 * EigenVec2[1]);

            //The square root of standard deviation of flux along Minor axis
            if (XYDev < 0)
            {
                XYDev = 0;
            }
            // The same projection on the minor eigenvector gives the STD along the minor axis,
            // sqrt(Ev2).
            XYDev = Math.Sqrt(XYDev);

            MajorSTD = SumSTD;  //The spectral STD along major axis
            MinorSTD = XYDev;   //The spectral STD along minor axis

            // Absolute roundness in percent: STDs 3 and 2 give (3 − 2) / (3 + 2) × 100 = 20, and a
            // round star gives 0.
            AbsoluteRoundnessValue = ((MajorSTD - MinorSTD) / (MajorSTD + MinorSTD)) * 100;
            if (double.IsNaN(AbsoluteRoundnessValue))
            {
                AbsoluteRoundnessValue = 0;
            }

            // On the first frame the running statistics are seeded; after that they move by 1/17
            // of each difference. Example: mean 10 and a new value of 27 give (160 + 27) / 17 =
            // 11.
            if (GuiderFrame == 0)
            {
                AbsoluteRoundnessMean = AbsoluteRoundnessValue;
                AbsoluteRoundnessSTD = 0;
            }
            else
            {
                AbsoluteRoundnessMean = (AbsoluteRoundnessMean * AbsoluteRoundnessStatisticsFactor + AbsoluteRoundnessValue) / ( AbsoluteRoundnessStatisticsFactor + 1);
                // The STD tracks a scaled mean absolute deviation from the updated mean, with the
                // same 16:1 weighting.
                AbsoluteRoundnessSTD = (AbsoluteRoundnessSTD * AbsoluteRoundnessStatisticsFactor + Math.Sqrt(Math.PI / 2) * Math.Abs(AbsoluteRoundnessValue - AbsoluteRoundnessMean)) / ( AbsoluteRoundnessStatisticsFactor + 1);
            }

            AbsoluteRoundness = AbsoluteRoundnessValue;
            // Exponential average with the pole: at pole 0.9 an average of 10 and a new value of
            // 20 give 11.
            AverageAbsoluteRoundnessValue = PoleValue * AverageAbsoluteRoundnessValue + (1 - PoleValue) * AbsoluteRoundnessValue;
            AverageAbsoluteRoundness = AverageAbsoluteRoundnessValue;

            // The reference angle and offset are reread from settings each frame, so setter
            // changes take effect on the next call; the angle setting is in degrees and is
            // converted to radians here.
            ReferenceRelativeRoundnessAngleValue = Math.PI / 180 * Convert.ToDouble(Properties.Settings.Default.ReferenceRelativeRoundnessAngle);
            OffsetReferenceValue = Convert.ToDouble(Properties.Settings.Default.OffsetReference);

            // EigenVec1 and EigenVec2 are reused as unit vectors along the reference angle and its
            // perpendicular, so the eigenvectors are no longer available after this.
            EigenVec1[0] = Math.Cos(ReferenceRelativeRoundnessAngleValue);
            EigenVec1[1] = Math.Sin(ReferenceRelativeRoundnessAngleValue);
            EigenVec2[0] = Math.Cos(ReferenceRelativeRoundnessAngleValue + HalfPi);
            EigenVec2[1] = Math.Sin(ReferenceRelativeRoundnessAngleValue + HalfPi);

            // VarX and VarY hold STDs, not variances: the flux spread projected onto the reference
            // axis and onto its perpendicular.
            XYDev = Math.Sqrt(EigenVec1[0] * (xc2 * EigenVec1[0] + xSum * EigenVec1[1]) + EigenVec1[1] * (xSum * EigenVec1[0] + yc2 * EigenVec1[1]));
            if (XYDev < 0)
            {
                XYDev = 0;
            }
            VarX = XYDev;


            XYDev = Math.Sqrt(EigenVec2[0] * (xc2 * EigenVec2[0] + xSum * EigenVec2[1]) + EigenVec2[1] * (xSum * EigenVec2[0] + yc2 * EigenVec2[1]));
            if (XYDev < 0)
            {
                XYDev = 0;
            }
            VarY = XYDev;

            // Relative roundness compares spreads along the fixed reference axes rather than the
            // star's own axes, so it changes sign when the elongation turns from one axis to the
            // other. Example: spreads 3 and 2 with reference 5 and offset 0 give 20 − 5 = 15.
            RelativeRoundnessValue = ((VarX - VarY) / (VarX + VarY)) * 100 - (ReferenceRelativeRoundnessValue + OffsetReferenceValue);
            if (double.IsNaN(RelativeRoundnessValue))
            {
                RelativeRoundnessValue = 0;
            }

            // The published value is taken before the clipping further down, so the getter and the
            // log show the raw value while the focuser uses the clipped one.
            RelativeRoundness = RelativeRoundnessValue;

            // n / (n + 1) makes the first frames a plain cumulative mean: weight 0 on frame 0
            // (average = value), 0.5 on frame 1, 2/3 on frame 2.
            AveragingWeight = (Double)GuiderFrame / (Double)(GuiderFrame + 1); //Averaging from all previous images...


            // The cumulative phase lasts at most 10 frames and ends earlier once n / (n + 1)
            // exceeds the pole, so a time constant of 3 (pole 0.717) hands over to the exponential
            // filter at frame 3.
            if (GuiderFrame < InitialStatisticLength && AveragingWeight <= PoleValue) //Failsafe in case time constant was modified...
            {
                DeferCorrectionCounter = 0;
                AverageRelativeRoundnessValue = AveragingWeight * AverageRelativeRoundnessValue + (1 - AveragingWeight) * RelativeRoundnessValue;
                // On frame 0 the deviation is zero, so the STD becomes 0 here and is raised to 3
                // by the floor below.
                RelativeRoundnessSTD = AveragingWeight * RelativeRoundnessSTD + (1 - AveragingWeight) * Math.Abs(RelativeRoundnessValue - AverageRelativeRoundnessValue) * BiasCorrectionFactorSTD;
            }
            else
            {
                ///Deferred correction algorithm!!
                RelativeRoundnessStatisticsReady = true;
                
                //Was the newly calculated roundness a reasonable offset from previous samples?
                //also: ==> InitialStatisticLength to 10 for relatively large number of represented frames
                //which will result in very smooth tracking ==> recommend 10.0f (about +/-3%)
                //as an compensation level as by default...
                if (Math.Abs(RelativeRoundnessValue - AverageRelativeRoundnessValue) / RelativeRoundnessSTD <= 
                    RelativeRoundnessLimitFactor || DeferCorrectionCounter >= DeferCorrectionMaxCount)                
                {
                    //We also start subtracting from the deffered chance of repeated differing values
                    DeferCorrectionCounter--;
                    // The counter decays by one per accepted sample and is kept at 0 or above.
                    if (DeferCorrectionCounter <= 0)
                    {
                        DeferCorrectionCounter = 0;
                    }

                    // So the difference with the average is still tiny, or we have been screwed up three times in a row;
                    // So we accept that we should change our mildly filtered representation of average roundness;                    
                    AverageRelativeRoundnessValue = PoleValue * AverageRelativeRoundnessValue + (1 - PoleValue) * RelativeRoundnessValue;
                    RelativeRoundnessSTD = RelativeRoundnessSTD = PoleValue * RelativeRoundnessSTD + (1 - PoleValue) * Math.Abs(RelativeRoundnessValue - AverageRelativeRoundnessValue) * BiasCorrectionFactorSTD;
                }
                else	// The newly measured roundness was too different from the average, this is probably due to a PE portion/stormy seeing...
                {
                    // Should we absorb it yet?  OR could it be some problem with the guider imaging?

                    /// We still filter a little bit the value; If measurement goes wild this will absorb a little bit of the smaller measurement interval
                    //If the change happens very rapidly the computed results will be absolute and only reflect
                    //the instantaneous measurement, because of pole of zero there.
                    AverageRelativeRoundnessValue = PoleValue * AverageRelativeRoundnessValue + (1 - PoleValue) * RelativeRoundnessValue;
                    // A rejected sample still updates the average and STD, so a lasting shift is
                    // absorbed gradually even before the counter lets it through.
                    RelativeRoundnessSTD = RelativeRoundnessSTD = PoleValue * RelativeRoundnessSTD + (1 - PoleValue) * Math.Abs(RelativeRoundnessValue - AverageRelativeRoundnessValue) * BiasCorrectionFactorSTD;


                    // The deviation is tested again against the updated statistics: within three
                    // times the gate width it counts toward accepting the next sample, beyond that
                    // the counter restarts, so only moderate, repeated deviations get through
                    // early.
                    if (Math.Abs(RelativeRoundnessValue - AverageRelativeRoundnessValue) / RelativeRoundnessSTD <= RelativeRoundnessLimitFactor * DeferCorrectionMaxCount)
                    {
                        DeferCorrectionCounter++; ///let's hope the next measurement will bring the average value back up...						
                    }
                    else
                    {
                        DeferCorrectionCounter = 0;
                    }
                    //and then we decide that we're going to use a maximumlimit value for the roundness change,
                    //to represent the change with a (say) two sigma value, we won't switch when our absolute value of 2(AVERAGE-Measurement) > sigma.

                    if (RelativeRoundnessValue > AverageRelativeRoundnessValue + (RelativeRoundnessLimitFactor + 1) * RelativeRoundnessSTD) //upper limit..
                    {
                        // The value used for correction is clipped to average ± (limit + 1) STDs:
                        // with average 0, STD 4 and limit factor 2, anything beyond ±12 becomes
                        // ±12.
                        RelativeRoundnessValue = AverageRelativeRoundnessValue + (RelativeRoundnessLimitFactor + 1) * RelativeRoundnessSTD;  //upper limit
                    }
                    if (RelativeRoundnessValue < AverageRelativeRoundnessValue - (RelativeRoundnessLimitFactor + 1) * RelativeRoundnessSTD)
                    {
                        RelativeRoundnessValue = AverageRelativeRoundnessValue - (RelativeRoundnessLimitFactor + 1) * RelativeRoundnessSTD;  //lower limit				                            
                    }
                }
            }

            // The 3..15 clamp also keeps the gate's divisor positive and bounded.
            if (RelativeRoundnessSTD < 3) // avoid situations in which there's no reaction to Hyperion and /or thunderstorm effect
            {
                RelativeRoundnessSTD = 3;
            }
            if (RelativeRoundnessSTD > 15) // avoid situtations in which there's too much reaction to 'random' stars / clouds
            {
                RelativeRoundnessSTD = 15;
            }

            // The increment comes after all statistics, so every check above sees the count of
            // earlier frames.
            GuiderFrame = GuiderFrame + 1;  //Incrementing number of guider_frames...

            // The focuser position is read on every frame, whether the lock is running or not.
            Int32 tempFocuserPosition = myFocuser.Position;
            FocuserPositionValue = tempFocuserPosition;

            AverageRelativeRoundness = AverageRelativeRoundnessValue;            

            //Focuser control; 

            if (Stop && !Start)
            {
                // Moves need ready statistics and an SNR above MinimumSNR, unless IgnoreLowSNR is
                // set.
                if (Stop && RelativeRoundnessStatisticsReady && myFocuser != null && (ImageSNR > MinimumSNR || Properties.Settings.Default.IgnoreLowSNR))
                {                    

                    // Same gate as the statistics update: a sample outside the band gives no
                    // correction unless the counter has reached its maximum. Example: Kc 1.5 and
                    // relative roundness 10 give round(−15) = −15 steps; Math.Round rounds halves
                    // to even.
                    if (Math.Abs(RelativeRoundnessValue - AverageRelativeRoundnessValue) / RelativeRoundnessSTD <= 
                        RelativeRoundnessLimitFactor||DeferCorrectionCounter >= DeferCorrectionMaxCount)                    
                    {
                        FocuserCorrection = 0;
                        FocuserCorrection = (Int32)Math.Round(-KcValue * RelativeRoundnessValue);

                        if (InverseCorrection)
                        {
                            FocuserCorrection = -FocuserCorrection;
                        }
                    }
                    else
                    {                        
                        FocuserCorrection = 0;
                    }

                    // A pending filter delay blocks this frame's correction and counts down by
                    // one.
                    if (FilterDelayCounter <= 0)
                    {
                        FilterDelayCounter = 0;
                    }
                    else
                    {
                        FilterDelayCounter--;                        
                        FocuserCorrection = 0;   //We wait the settling of roundness after filter switching
                    }                    

                    // The deadband tests the filtered average, not the current value, so a single
                    // noisy frame cannot cause a move while the average stays inside it.
                    if (Math.Abs(AverageRelativeRoundnessValue) <= StopGapValue)
                    {
                        FocuserCorrection = 0;
                    }

                    ///Step backwards when we had a previous step
                    if (Math.Sign(FocuserCorrection) != Math.Sign(PastFocuserCorrection) && Math.Abs(FocuserCorrection) > 0 && PastFocuserCorrection !=0)
                    {
                        // On a reversal, backlash steps are added in the new direction: previous
                        // +10, new −5 and backlash 20 give −25. PastFocuserCorrection keeps the
                        // value without backlash, so only the direction carries forward.
                        PastFocuserCorrection = FocuserCorrection;
                        FocuserCorrection = FocuserCorrection + BacklashValue * Math.Sign(FocuserCorrection);
                    }
                    else if(PastFocuserCorrection ==0 && Math.Abs(FocuserCorrection) > 0)
                    {
                        // The first nonzero correction after StartLock only records its direction;
                        // no backlash is added.
                        PastFocuserCorrection = FocuserCorrection;
                    }

                    if (FocuserCorrection < 0)
                    {
                        // For absolute focusers the target is clamped at 0; the in-range move
                        // re-reads Position rather than using the value read earlier this frame.
                        Int32 pFocuserPosition = tempFocuserPosition;
                        pFocuserPosition = pFocuserPosition + FocuserCorrection;
                        if (myFocuser.Absolute)
                        {
                            if (pFocuserPosition <= 0)
                            {
                                pFocuserPosition = 0;
                                FocuserPosition = pFocuserPosition;
                                myFocuser.Move(0);
                            }
                            else
                            {                                
                                myFocuser.Move(myFocuser.Position + FocuserCorrection);
                            }
                        }
                        else
                        {                            
                            // A relative focuser takes the signed offset, as in the positive
                            // branch below.
                            myFocuser.Move(FocuserCorrection);
                        }
                    }
                    if (FocuserCorrection > 0)
                    {
                        // Mirror of the negative case, clamped at MaxStep.
                        Int32 pFocuserPosition = tempFocuserPosition;
                        pFocuserPosition = pFocuserPosition + FocuserCorrection;
                        if (myFocuser.Absolute)
                        {
                            if (pFocuserPosition >= myFocuser.MaxStep)
                            {
                                pFocuserPosition = myFocuser.MaxStep;
                                FocuserPosition = pFocuserPosition;
                                myFocuser.Move(myFocuser.MaxStep);
                            }
                            else
                            {                                
                                myFocuser.Move(myFocuser.Position + FocuserCorrection);
                            }
                        }
                        else
                        {                            
                            myFocuser.Move(FocuserCorrection);
                        }
                    }
                }
            }
            else
            {
                // When not running no correction is logged; with both flags false,
                // updateStartStatus sets Start again if a nonzero Ks is stored, which also happens
                // while AutoCalibrate has both flags cleared.
                FocuserCorrection = 0;
                if (Start == false)
                {
                    updateStartStatus();
                }
            }

            // History window: once HistoryLength entries exist every entry shifts left by one and
            // the newest goes in the last slot. Example: with length 100 and 100 entries, the next
            // frame drops slot 0, moves 1..99 to 0..98 and writes slot 99. Otherwise the value is
            // appended at HistoryIndex, which then grows.
            if (HistoryIndex >= HistoryLength)
            {
                HistoryIndex = HistoryLength;
                for ( Indexj = 0; Indexj < HistoryIndex - 1; Indexj++)
                {
                    FocuserPositionHistory[Indexj] = FocuserPositionHistory[Indexj + 1];
                    RelativeRoundnessHistory[Indexj] = RelativeRoundnessHistory[Indexj + 1];
                    AverageRelativeRoundnessHistory[Indexj] = AverageRelativeRoundnessHistory[Indexj + 1];
                    RelativeRoundnessMinLimitHistory[Indexj] = RelativeRoundnessMinLimitHistory[Indexj + 1];
                    RelativeRoundnessMaxLimitHistory[Indexj] = RelativeRoundnessMaxLimitHistory[Indexj + 1];
                }

                FocuserPositionHistory[HistoryIndex - 1] = FocuserPositionValue;
                RelativeRoundnessHistory[HistoryIndex - 1] = RelativeRoundnessValue;
                AverageRelativeRoundnessHistory[HistoryIndex - 1] = AverageRelativeRoundnessValue;
                // The plotted limits are average ± limit × STD, the gate band, which is narrower
                // than the (limit + 1) clipping band.
                RelativeRoundnessMinLimitHistory[HistoryIndex - 1] = AverageRelativeRoundnessValue - RelativeRoundnessLimitFactor * RelativeRoundnessSTD;
                RelativeRoundnessMaxLimitHistory[HistoryIndex - 1] = AverageRelativeRoundnessValue + RelativeRoundnessLimitFactor * RelativeRoundnessSTD;
            } 
            else
            {                
                FocuserPositionHistory[HistoryIndex] = FocuserPositionValue;
                RelativeRoundnessHistory[HistoryIndex] = RelativeRoundnessValue;
                AverageRelativeRoundnessHistory[HistoryIndex] = AverageRelativeRoundnessValue;
                RelativeRoundnessMinLimitHistory[HistoryIndex] = AverageRelativeRoundnessValue - RelativeRoundnessLimitFactor * RelativeRoundnessSTD;
                RelativeRoundnessMaxLimitHistory[HistoryIndex] = AverageRelativeRoundnessValue + RelativeRoundnessLimitFactor * RelativeRoundnessSTD;
                HistoryIndex = HistoryIndex + 1;
            }

            //writing log file here ...

            if (GuiderFrame > 0)
            {
                // Temperature is optional: if reading it throws, −274 is logged in its place.
                if (Properties.Settings.Default.Log && myFocuser != null)
                {
                    Double tempTemp = -274;
                    try
                    {
                        tempTemp = myFocuser.Temperature;
                    }
                    catch
                    {
                        tempTemp = -274;
                    }

                    // Each frame appends one comma-separated line of 32 fields: six date and time
                    // fields, six settings (Ks, Kc, reference angle, reference roundness, stop
                    // gap, time constant), nineteen measurements, and a final running flag.
                    lock ( lockFileObj)
                    {
                            try
                            {
                                //Ensure the directory where we are saving exists
                                System.IO.Directory.CreateDirectory(
                                    System.IO.Path.GetDirectoryName(
                                    Environment.GetFolderPath(
                                        Environment.SpecialFolder.LocalApplicationData) +
                                        @"\FocusLock\FocusLockLogFile.txt"));

                                // The writer opens in append mode, creating the file if needed,
                                // and the using block closes it even if a write throws.
                                using (System.IO.StreamWriter logFile = new System.IO.StreamWriter(
                                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                                    @"\FocusLock\FocusLockLogFile.txt", true))
                                {
                                    logFile.Write(DateTime.Now.ToString("dd") + ",");           //1-Date
                                    logFile.Write(DateTime.Now.ToString("MM") + ",");
                                    logFile.Write(DateTime.Now.ToString("yyyy") + ",");
                                    logFile.Write(DateTime.Now.ToString("HH") + "," + DateTime.Now.ToString("mm") + "," + DateTime.Now.ToString("ss") + ",");       //4-Time                                
                                    logFile.Write(
                                           // 8) Ks value
                                           //9) Kc value
                                           //10) Reference roundness angle
                                           //11) Reference roundness
                                           //12) Stop gap
                                           //13) Time constant                       
                                           Properties.Settings.Default.Ks + "," +    //8
                                           Properties.Settings.Default.Kc + "," +     //9
                                           Properties.Settings.Default.ReferenceRelativeRoundnessAngle + "," +  //10
                                           Properties.Settings.Default.ReferenceRelativeRoundness + "," +   //11
                                           Properties.Settings.Default.StopGap + "," +//12
                                           Properties.Settings.Default.TimeConstant + "," //13
                                           );

                                    logFile.Write(
                                        //1) Guider frame number
                                        //2) Star X center
                                        //3) Star Y center
                                        //4) Star X STD
                                        //4) Star Y STD
                                        //5) Star XY covariance
                                        //6) Major standard deviation
                                        //7) Minor standard deviation
                                        //17) Ambient temperature
                                        //18) Absolute focuser position
                                        //19) Absolute roundness
                                        //20) Average absolute roundness
                                        //21) Major axis angle
                                        //22) Relative roundness
                                        //23) Average relative roundness
                                        //24) Focuser correction step
                                        //25) Image signal to noise ratio
                                        //26) Average image value
                                        //27) image noise floor STD
                                        //28) State of guiding/focusing

                                    GuiderFrame.ToString("0") + "," +     //1-Frame number
                                    StarXCenter.ToString("0.00") + "," +  //2-Star_X                           
                                    StarYCenter.ToString("0.00") + "," +  //3-Star_Y
                                    StarXSTD + "," +                      // 3-Star X STD
                                    StarYSTD + "," +                      // 3-Star Y STD
                                    xSum.ToString("0.00") + "," +         // 4-Star XY covariance
                                    MajorSTD + "," +                      //5-Star Spread major
                                    MinorSTD + "," +                      //6-Star Spread minor                               
                                    tempTemp + "," +  //7-Ambient temperature                                
                                    FocuserPositionValue.ToString("0") + "," +                //8-Focuser position                       
                                    AbsoluteRoundness + "," +                                 //9-Absolute roundness                       
                                    AverageAbsoluteRoundness + "," +                          //10-Absolute roundness                
                                    MajorAngle + "," +                                        //13-Major axis                
                                    RelativeRoundness + "," +                                 //15-Relative roundness                
                                    AverageRelativeRoundness + "," +                          //16-Relative roundness             
                                    FocuserCorrection.ToString("0.00") + "," +                //18-Focuser steps                
                                    ImageSNR.ToString("0.0") + "," +                          //21-SNR
                                    ImageMean.ToString("0.0") + "," +                         //22-Average image value
                                    ImageNoiseFloorSTD.ToString("0.0") + ","                  //23-Image noise floor STD
                                    );
                                    //29-Is it enabled?
                                    if (Stop)
                                    {
                                        // The last field is 1 while the lock is running (Stop
                                        // true) and 0 otherwise, and it ends the line.
                                        logFile.WriteLine("1");
                                    }
                                    else
                                    {
                                        logFile.WriteLine("0");
                                    }

                                    logFile.Close();
                                }
                            }
                            catch (Exception exception)
                            {
                                // The message is shown from a background task so this frame's
                                // processing does not wait on the dialog; logging is then switched
                                // off in memory, so the error appears once until Log is set again.
                                var TaskShowMessageBox = new System.Threading.Tasks.Task(() =>
                                {
                                    MessageBox.Show("Error: Cannot create or append to log file at " + Application.StartupPath + ". Check the access rights or try to run application on administrator mode\r\n\n" +
                                        exception.Message);
                                });
                                TaskShowMessageBox.Start();

                                Properties.Settings.Default.Log = false;
                            }
                    }
                }
            }
        }

        internal void autoFocusAtStart(double gain)
        {
            // Makes one open-loop focus step from the current relative roundness: steps =
            // round(−value / Ks × gain). Example: value 6, Ks 0.065 and gain 0.5 give round(−46.2)
            // = −46. It expects a nonzero Ks from calibration and an assigned focuser, and it
            // moves whatever the Start and Stop flags are.
            FocuserCorrection = (Int32)Math.Round(-RelativeRoundnessValue / KsValue * gain);
           
            if (InverseCorrection)
            {
                FocuserCorrection = -FocuserCorrection;
            }

            // Only the deadband depends on the running state and SNR; unlike AnalyseMatrix there
            // is no deviation gate or filter delay here.
            if (Stop && RelativeRoundnessStatisticsReady && myFocuser != null)
            {
                if (ImageSNR > MinimumSNR || Properties.Settings.Default.IgnoreLowSNR)
                {
                    if (Math.Abs(AverageRelativeRoundnessValue) <= StopGapValue)
                    {
                        FocuserCorrection = 0;
                    }
                }
            }

            ///Step backwards when we had a previous step
            if (Math.Sign(FocuserCorrection) != Math.Sign(PastFocuserCorrection) && Math.Abs(FocuserCorrection) > 0 && PastFocuserCorrection != 0)
            {
                // Backlash handling matches AnalyseMatrix and shares PastFocuserCorrection with
                // it.
                PastFocuserCorrection = FocuserCorrection;
                FocuserCorrection = FocuserCorrection + BacklashValue * Math.Sign(FocuserCorrection);
            }
            else if (PastFocuserCorrection == 0 && Math.Abs(FocuserCorrection) > 0)
            {
                PastFocuserCorrection = FocuserCorrection;
            }

            if (FocuserCorrection < 0)
            {
                Int32 pFocuserPosition = myFocuser.Position;
                pFocuserPosition = pFocuserPosition + FocuserCorrection;
                if (myFocuser.Absolute)
                {
                    if (pFocuserPosition <= 0)
                    {
                        pFocuserPosition = 0;
                        FocuserPosition = pFocuserPosition;
                        myFocuser.Move(0);
                    }
                    else
                    {
                        myFocuser.Move(myFocuser.Position + FocuserCorrection);
                    }
                }
                else
                {
                    myFocuser.Move(FocuserCorrection);
                }
            }
            if (FocuserCorrection > 0)
            {
                Int32 pFocuserPosition = myFocuser.Position;
                pFocuserPosition = pFocuserPosition + FocuserCorrection;
                if (myFocuser.Absolute)
                {
                    if (pFocuserPosition >= myFocuser.MaxStep)
                    {
                        pFocuserPosition = myFocuser.MaxStep;
                        FocuserPosition = pFocuserPosition;
                        myFocuser.Move(myFocuser.MaxStep);
                    }
                    else
                    {
                        myFocuser.Move(myFocuser.Position + FocuserCorrection);
                    }
                }
                else
                {
                    myFocuser.Move(FocuserCorrection);
                }
            }
            else
            {
                // This else pairs with the positive check only, so after a negative move
                // FocuserCorrection reads 0, while after a positive move it keeps the step count.
                FocuserCorrection = 0;
            }

            // History is appended as in AnalyseMatrix, but FocuserPositionValue still holds the
            // position read at the last analysed frame.
            if (HistoryIndex >= HistoryLength)
            {
                HistoryIndex = HistoryLength;
                for (int Indexj = 0; Indexj < HistoryIndex - 1; Indexj++)
                {
                    FocuserPositionHistory[Indexj] = FocuserPositionHistory[Indexj + 1];
                    RelativeRoundnessHistory[Indexj] = RelativeRoundnessHistory[Indexj + 1];
                    AverageRelativeRoundnessHistory[Indexj] = AverageRelativeRoundnessHistory[Indexj + 1];
                    RelativeRoundnessMinLimitHistory[Indexj] = RelativeRoundnessMinLimitHistory[Indexj + 1];
                    RelativeRoundnessMaxLimitHistory[Indexj] = RelativeRoundnessMaxLimitHistory[Indexj + 1];
                }

                FocuserPositionHistory[HistoryIndex - 1] = FocuserPositionValue;
                RelativeRoundnessHistory[HistoryIndex - 1] = RelativeRoundnessValue;
                AverageRelativeRoundnessHistory[HistoryIndex - 1] = AverageRelativeRoundnessValue;
                RelativeRoundnessMinLimitHistory[HistoryIndex - 1] = AverageRelativeRoundnessValue - RelativeRoundnessLimitFactor * RelativeRoundnessSTD;
                RelativeRoundnessMaxLimitHistory[HistoryIndex - 1] = AverageRelativeRoundnessValue + RelativeRoundnessLimitFactor * RelativeRoundnessSTD;
            }
            else
            {
                FocuserPositionHistory[HistoryIndex] = FocuserPositionValue;
                RelativeRoundnessHistory[HistoryIndex] = RelativeRoundnessValue;
                AverageRelativeRoundnessHistory[HistoryIndex] = AverageRelativeRoundnessValue;
                RelativeRoundnessMinLimitHistory[HistoryIndex] = AverageRelativeRoundnessValue - RelativeRoundnessLimitFactor * RelativeRoundnessSTD;
                RelativeRoundnessMaxLimitHistory[HistoryIndex] = AverageRelativeRoundnessValue + RelativeRoundnessLimitFactor * RelativeRoundnessSTD;
                HistoryIndex = HistoryIndex + 1;
            }
        }

        // start focuslock
        internal void StartLock()
        {
            // Enters the running state; clearing PastFocuserCorrection means the first correction
            // only sets the direction, without a backlash step.
            Stop = true;
            Start = false;
            PastFocuserCorrection = 0;
        }

        // stop focuslock
        internal void StopSharpLock()
        {
            // Returns to the ready state: AnalyseMatrix keeps measuring but stops moving the
            // focuser.
            Stop = false;
            Start = true;
        }

        // load values
        internal void LoadValues()
        {
            try
            {
                // Rebuilds runtime state from settings: plot buffers, history window, pole, stop
                // gap, reference angle and offset, gains, and the Start/Stop pair. Each call also
                // resets HistoryIndex, starting the history over.
                FocuserPositionValue = 0;
                // PositionPlot and RelativeRoundnessPlot are static and created in
                // InitializeComponents, so this must run after it; the constructors keep that
                // order.
                PositionPlot.ResetAutoValues();
                RelativeRoundnessPlot.ResetAutoValues(); 

                if (Properties.Settings.Default.LongPlotOptionSelection)
                {
                    HistoryLength = HistoryLengthLongPlot;
                }
                else
                {
                    HistoryLength = HistoryLengthShortPlot;
                }
                // Each series gets HistoryLength zero points, one per history slot, added to any
                // points already present.
                for (Int32 Indexj = 1; Indexj <= HistoryLength; Indexj++)
                {
                    PositionPlot.Series["Position"].Points.AddY( 0 );                        
                    RelativeRoundnessPlot.Series["Current"].Points.AddY( 0 );
                    RelativeRoundnessPlot.Series["Average"].Points.AddY( 0 );
                    RelativeRoundnessPlot.Series["Maximum"].Points.AddY( 0 );
                    RelativeRoundnessPlot.Series["Minimum"].Points.AddY( 0 );
                }

                PositionPlot.ResetAutoValues();
                RelativeRoundnessPlot.ResetAutoValues(); 

                HistoryIndex = 0;

                TimeConstantValue = (Double)Properties.Settings.Default.TimeConstant;
                // Pole from the time constant in frames: 10 gives exp(−0.1) ≈ 0.905, 1 gives
                // 0.368, and 0 gives exp(−∞) = 0.
                PoleValue = Math.Exp(-1 / TimeConstantValue);
                Properties.Settings.Default.Pole = PoleValue;
                StopGapValue = Properties.Settings.Default.StopGap;
                // With backlash but no stop gap, a deadband of 3 is imposed and written back to
                // the setting.
                if (BacklashValue > 0 && StopGapValue == 0)
                {
                    StopGapValue = 3;
                }

                Properties.Settings.Default.StopGap = StopGapValue;

                ReferenceRelativeRoundnessAngleValue = Math.PI / 180 * Convert.ToDouble(Properties.Settings.Default.ReferenceRelativeRoundnessAngle);
                OffsetReferenceValue = Convert.ToDouble(Properties.Settings.Default.OffsetReference);

                KcValue = Convert.ToDouble(Properties.Settings.Default.Kc);
                KsValue = Convert.ToDouble(Properties.Settings.Default.Ks);

                // A nonzero Ks means calibrated, so the lock starts in the ready state; it only
                // runs after StartLock.
                if (KsValue != 0)
                {
                    Start = true;
                    Stop = false;
                }
                else
                {
                    Start = false;
                    Stop = false;
                }
            }
            catch (Exception exception)
            {
                // Any failure is reported on a background task, and the fields keep whatever was
                // loaded before the exception.
                var TaskShowmessageBox = new System.Threading.Tasks.Task(() => 
                {
                    MessageBox.Show("Fatal error - attempting recovery\r\n\n" + exception.Message);
                });
                TaskShowmessageBox.Start();
            }
        }

       
        //Function connecting to focuser remotely
        internal void ConnectFocuser()
        {
            // Refreshes position and step size from the already assigned focuser; a null or
            // disconnected focuser leaves everything unchanged. The step size is optional, so a
            // failure reading it is swallowed and the old value kept.
            try
            {
                if (myFocuser != null)
                {
                    if (myFocuser.Connected)
                    {
                        FocuserPosition = myFocuser.Position;
                        FocuserPositionValue = myFocuser.Position;

                        try
                        {
                            StepSizeValue = myFocuser.StepSize;
                        }
                        catch
                        {

                        }
                    }
                }
            }
            catch
            {
                // Any other failure disposes and drops the shared focuser before reporting.
                myFocuser.Dispose();
                GC.Collect();
                myFocuser = null;

                MessageBox.Show("Error: focuser not available");
            }
        }

        /// Remote
        internal void ConnectFocuserRemote(FocuserAccess.IFocuser tempFocuser)
        {
            // Replaces the shared focuser and clears the position series before the connection is
            // tested.
            myFocuser = tempFocuser;

            String stepSizeText = "0.0";

            FocuserPositionValue = 0;
            PositionPlot.Series["Position"].Points.Clear();

            try
            {
            // Reading Name exercises the driver; an exception here goes to the outer catch, which
            // reports the failure but keeps the focuser assigned.
            string TestName = myFocuser.Name;

            if (myFocuser.Connected)
                {
                    try
                    {
                        StepSizeValue = myFocuser.StepSize;
                    }
                    catch
                    {
                        // The step size is only asked for when the driver throws on reading it;
                        // declining, or entering a value that is not positive, leaves
                        // StepSizeValue at 0.
                        if (MessageBox.Show("The focuser step size is not available from the current driver.\r\n" +
                            "It is not necessary but recommended for optimal calibration.\r\n" +
                            "This focuser step information is usually available from focuser manufacturer.\r\n\n" +
                            "Would you like to provide the step size value?",
                            "Information: Focuser step size not available",
                            MessageBoxButtons.YesNo) == DialogResult.Yes)
                        {
                            stepSizeText = Microsoft.VisualBasic.Interaction.InputBox(
                                "Focuser step size [Micron/step]",
                                "Please provide the focuser step size in micron per step", "0.0");

                            if (stepSizeText == "")
                            {
                                stepSizeText = "0.0";
                            }

                            // The loop repeats until the text parses. An empty reply (Cancel)
                            // counts as 0.0, as above, so the user can leave it.
                            while (double.TryParse(stepSizeText, out _) == false)
                            {
                                MessageBox.Show(
                                    "This is not a valid number, please try again",
                                    "Error: Invalid step size");
                                stepSizeText = Microsoft.VisualBasic.Interaction.InputBox(
                                    "Focuser step size (micron per step)", "Step size [micron/step]:", "0.0");
                                if (stepSizeText == "")
                                {
                                    stepSizeText = "0.0";
                                }
                            }

                            if (Convert.ToDouble(stepSizeText) > 0)
                            {
                                StepSizeValue = Convert.ToDouble(stepSizeText);
                            }
                            else
                            {
                                StepSizeValue = 0;
                            }
                        }
                        else
                        {
                            StepSizeValue = 0;
                        }
                    }

                    // The Start/Stop pair is reset from Ks exactly as LoadValues does.
                    if (KsValue != 0)
                    {
                        Start = true;
                        Stop = false;
                    }
                    else
                    {
                        Start = false;
                        Stop = false;
                    }

                    // Only an absolute focuser's position is recorded; for a relative one the
                    // value stays at the 0 set above.
                    if (myFocuser.Absolute)
                    {
                        FocuserPositionValue = myFocuser.Position;
                    }

                    // Settings are saved only on a successful connection.
                    Properties.Settings.Default.Save();
                }
                else
                {
                    // A focuser that reports itself not connected is disposed and dropped.
                    myFocuser.Dispose();
                    GC.Collect();
                    myFocuser = null;

                    MessageBox.Show("Error: Cannot connect to focuser. Check connection and try again");
                }
            }
            catch
            {
                MessageBox.Show("Error: Cannot connect to focuser. Check connection and try again");
            }
        }

        // autocalibration function
        internal void AutoCalibrate()
        {
            // Runs as two calls around a manual focuser move. The first stores the focuser
            // position, the filtered absolute roundness and the frame number, and clears Start and
            // Stop so AnalyseMatrix makes no corrections meanwhile; the second turns the roundness
            // change per step into Ks and Kc, offers to save them, and offers to move back.
            Int32 StepCalibration = 0;
            Start = false;

            if (CalibrationInProgress == false)
            {                
                CalibrationInProgress = true;
                FocuserCalibrationPosition = myFocuser.Position;
                // The filtered value is used at both ends, so single noisy frames weigh less in
                // the calibration.
                AbsoluteRoundnessCalibration = AverageAbsoluteRoundnessValue;
                CalibrationFrameNumber = GuiderFrame;
                Start = false;
                Stop = false;
            }
            else
            {
                // Ks is the roundness change per step, so a calibration without a focuser move
                // has none to save.
                if (myFocuser.Position == FocuserCalibrationPosition)
                {
                    MessageBox.Show("The focuser was not moved during the calibration, so there is no calibration to save.",
                        "Calibration failed");
                }
                else if (MessageBox.Show("Would you like to save the calibration data?",
                    "Calibration successful",
                    MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    // A magnitude between 30 and 70 degrees only triggers an informational
                    // warning; the angle is stored either way.
                    if (Math.Abs(MajorAngleValue) < 70 && Math.Abs(MajorAngleValue) > 30)
                    {
                        MessageBox.Show("Your guider camera seems somewhat rotated versus the ONAG's body (angle="
                        + MajorAngleValue.ToString("0") + " degree).\r\n" +
                        "There is no problem, this is just for your information.\r\n" +
                        "However if the guider camera is aligned with the ONAG's body you may have had a calibration problem.\r\n" +
                        "This could happen if the guide star was too close to the image border.\r\n" +
                        "In such a case you may want to consider a new calibration",
                        "Guider camera angle warning");
                    }

                    // The measured major-axis angle, in degrees, becomes the reference axis for
                    // relative roundness.
                    ReferenceRelativeRoundnessAngleValue = MajorAngleValue;
                    Properties.Settings.Default.ReferenceRelativeRoundnessAngle = ReferenceRelativeRoundnessAngleValue;
                    Properties.Settings.Default.Save();

                    StepCalibration = myFocuser.Position - FocuserCalibrationPosition;
                    // Ks = change in averaged absolute roundness per step. Example: roundness
                    // rising from 5 to 15 over 200 steps gives 0.05, which becomes 0.065 after the
                    // 1.3 factor.
                    KsValue = (AverageAbsoluteRoundnessValue - AbsoluteRoundnessCalibration) / StepCalibration; 

                    KsValue = KsValue * RoundnessChangePerFocuserStepFightingEffectFactor; 

                    // Kc = (1 − pole) / Ks: pole 0.905 and Ks 0.065 give about 1.46 steps per
                    // percent of relative roundness.
                    KcValue = (1 - PoleValue) / KsValue;
                    Properties.Settings.Default.Ks = KsValue;
                    Properties.Settings.Default.Kc = KcValue;
                    Properties.Settings.Default.Save();

                    Start = true;
                }

                CalibrationInProgress = false;

                // Ks, new or kept from before when the save was declined, decides the state: 0
                // leaves the lock inactive, anything else makes it ready.
                if (KsValue == 0)
                {
                    Start = false;
                    Stop = false;
                }
                else
                {
                    Start = true;
                    Stop = false;
                }

                if (MessageBox.Show("Would you like to move the focuser to its pre-calibration position?",
                               "Calibration done", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    // FocuserPositionValue minus the difference is exactly the calibration
                    // position, so the checks below compare that position with MaxStep and 0. For
                    // a relative focuser the stored difference is moved in reverse.
                    StepCalibration = FocuserPositionValue - FocuserCalibrationPosition;
                    FocuserPositionValue = FocuserPositionValue - StepCalibration;
                    if (myFocuser.Absolute)
                    {
                        if (FocuserPositionValue >= myFocuser.MaxStep)
                        {
                            FocuserPositionValue = myFocuser.MaxStep;
                            FocuserPosition = myFocuser.Position;
                            myFocuser.Move(myFocuser.MaxStep);
                        }
                        else
                        {
                            myFocuser.Move(FocuserCalibrationPosition);
                        }

                        if (FocuserPositionValue <= 0)
                        {
                            FocuserPositionValue = 0;
                            FocuserPosition = myFocuser.Position;
                            myFocuser.Move(0);
                        }
                        else
                        {
                            myFocuser.Move(FocuserCalibrationPosition);
                        }
                    }
                    else
                    {
                        myFocuser.Move(-StepCalibration);
                        FocuserPosition = myFocuser.Position;
                    }
                }
            }
        }

        // cancel calibration
        internal void AbortCalibration()
        {
            // Ends a calibration started by AutoCalibrate without computing gains: the Start/Stop
            // pair is restored from the existing Ks and the same move back is offered. It does
            // nothing when no calibration is in progress.
            Int32 StepCalibration = 0;
            if (CalibrationInProgress)
            {
                CalibrationInProgress = false;

                if (KsValue == 0)
                {
                    Start = false;
                    Stop = false;
                }
                else
                {
                    Start = true;
                    Stop = false;
                }

                if (MessageBox.Show("Would you like to move the focuser to its pre-calibration position?",
                    "Calibration done", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    StepCalibration = FocuserPositionValue - FocuserCalibrationPosition;
                    FocuserPositionValue = FocuserPositionValue - StepCalibration;
                    if (myFocuser.Absolute)
                    {
                        if (FocuserPositionValue >= myFocuser.MaxStep)
                        {
                            FocuserPositionValue = myFocuser.MaxStep;
                            FocuserPosition = myFocuser.Position;
                            myFocuser.Move(myFocuser.MaxStep);
                        }
                        else
                        {
                            myFocuser.Move(FocuserCalibrationPosition);
                        }

                        if (FocuserPositionValue <= 0)
                        {
                            FocuserPositionValue = 0;
                            FocuserPosition = myFocuser.Position;
                            myFocuser.Move(0);
                        }
                        else
                        {
                            myFocuser.Move(FocuserCalibrationPosition);
                        }
                    }
                    else
                    {
                        myFocuser.Move(-StepCalibration);
                        FocuserPosition = myFocuser.Position;
                    }
                }
            }
        }

        //Clear Plot
        internal void ClearPlots()
        {
            // Only the index is reset: the arrays keep their data and the next frames overwrite
            // them from slot 0, so readers use getHistoryIndex to know how many entries are
            // current.
            HistoryIndex = 0;
        }

        //Getters
        // getter of position plot dara point
        internal Chart getPositionPlot()
        {
            // Returns the shared static chart object itself, not a copy.
            return PositionPlot;
        }

        // getter of roundness plot data point
        internal Chart getRelativeRoundnessPlot()
        {
            return RelativeRoundnessPlot;
        }

        // getter of history index
        internal Int32  getHistoryIndex()
        {
            return HistoryIndex;
        }

        // getter of focuser position history
        internal Int32 [] getFocuserPositionHistory()
        {
            // Returns the live array; its entries change with every frame and only the first
            // getHistoryIndex() entries are current.
            return FocuserPositionHistory;
        }

        /// <summary>
        /// This and the next three getters return live arrays in the same way as the position
        /// history.
        /// </summary>
        internal Double[] getRelativeRoundnessHistory()
        {
            return RelativeRoundnessHistory;
        }

        internal Double[] getAverageRelativeRoundnessHistory()
        {
            return AverageRelativeRoundnessHistory;
        }

        internal Double[] getRelativeRoundnessMinLimitHistory()
        {
            return RelativeRoundnessMinLimitHistory;
        }

        internal Double[] getRelativeRoundnessMaxLimitHistory()
        {
            return RelativeRoundnessMaxLimitHistory;
        }

        //True if SharpLock is On , False for Off, On receipt of HaltBackgroundFocusing, we Activate the FocusLock motor if SharpLock was already on
        internal Boolean  GetStopStatus()
        {
            // True only in the running state, which StartLock sets.
            return Stop;
        }

        internal Boolean GetStartStatus()
        {
            // True in the ready state; false while running or while both flags are cleared.
            return Start;
        }

        internal Double getRelativeRoundness()
        {
            // Raw value before clipping, from the last AnalyseMatrix call.
            return RelativeRoundness;
        }

        internal Double getAbsoluteRoundness()
        {
            return AbsoluteRoundness;
        }

        internal Double getAverageRelativeRoundness()
        {
            return AverageRelativeRoundness;
        }

        internal Double getAverageAbsoluteRoundness()
        {
            return AverageAbsoluteRoundness;
        }

        internal Double getReferenceRelativeRoundnessAngle()
        {
            // Read from settings in degrees rather than from the field, which may hold radians.
            return Properties.Settings.Default.ReferenceRelativeRoundnessAngle;
        }

        internal Double getReferenceRelativeRoundness()
        {
            // Reads the ReferenceRelativeRoundness setting, separate from RelativeRoundnessOffset,
            // which holds the value AnalyseMatrix subtracts.
            return Convert.ToDouble(Properties.Settings.Default.ReferenceRelativeRoundness);
        }

        internal Double getMajorAngle()
        {
            return MajorAngle;
        }

        internal Double getSNR()
        {
            return ImageSNR;
        }

        internal Double getFrameNumberDisplay()
        {
            // Returned as Double for display; the count itself is an integer.
            return GuiderFrame;
        }

        internal Double getTimeConstant()
        {
            return Properties.Settings.Default.TimeConstant;
        }

        internal Double getStopGap()
        {
            return Properties.Settings.Default.StopGap;
        }

        internal Double getOffsetReference()
        {
            return Properties.Settings.Default.OffsetReference;
        }

        internal Double getCompLevel()
        {
            return Properties.Settings.Default.CompLevel;
        }

        internal Double getKs()
        {
            return KsValue;
        }

        internal Double getKc()
        {
            return KcValue;
        }

        // Setters
        // setter time constant
        internal void setTimeConstant(Int32 constant)
        {
            // Changing the time constant also rescales Kc to keep Kc = (1 − pole) / Ks; without
            // calibration (Ks 0) Kc is left as is. Example: 5 frames give pole exp(−0.2) ≈ 0.819
            // and, with Ks 0.065, Kc ≈ 0.181 / 0.065 ≈ 2.79.
            TimeConstantValue = constant;
            Properties.Settings.Default.TimeConstant = TimeConstantValue;
            PoleValue = Math.Exp(-1 / TimeConstantValue);
            Properties.Settings.Default.Pole = PoleValue;

            if(KsValue!=0)
            {
                KcValue = (1 - PoleValue) / KsValue; 
                Properties.Settings.Default.Kc=KcValue;
            }

            Properties.Settings.Default.Save();
        }

        internal void setStopGap( Int32 stopgap)
        {
            // Takes effect on the next running frame, since the deadband check reads StopGapValue
            // each time.
            StopGapValue = stopgap;
            Properties.Settings.Default.StopGap = stopgap;
            Properties.Settings.Default.Save();
        }

        internal void setReferenceRelativeRoundness()
        {

            // The current filtered relative roundness becomes the new reference, replacing the
            // stored one. The current value is shifted by it and the average reset to that shifted
            // value, so the next gate compares against it; values beyond ±5 % need a second
            // confirmation.
            Double TempRefRoundness = AverageRelativeRoundness;

            if (MessageBox.Show("Be sure you have a good estimation of the relative roundness.\r\n" +
                "The averaging constant should have been set at least at 12 frames.\r\n" +
                "Wait until at least 25 frames elapsed.\r\n" +
                "Avoid marginal seeing, since poor estimation may lead to sub-optimal focus corrections.\r\n\n" +
                "Would you like to continue?",
                "Set a reference relative roundness",
                MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                if (Math.Abs(TempRefRoundness) > 5)
                {
                    if (MessageBox.Show("The relative roundness value " + TempRefRoundness.ToString("0.0") +
                        " is outside the recommended range (+/-5%).\r\n" +
                        "A large value may negatively impact auto-focus operations under marginal seeing.\r\n" +
                        "If you use para-focal filters we recommend setting this value using the visible widest band filter and then use the 'Make all Filters as Current Filter' button.\r\n\n"
                        + "Would you like to use this value anyway?",
                        "Warning: Large relative roundness value",
                        MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        ReferenceRelativeRoundnessValue = TempRefRoundness;
                        RelativeRoundnessValue = RelativeRoundnessValue - TempRefRoundness;
                        AverageRelativeRoundnessValue = RelativeRoundnessValue;

                        Properties.Settings.Default.RelativeRoundnessOffset = ReferenceRelativeRoundnessValue;
                        Properties.Settings.Default.Save();
                    }
                }
                else
                {
                    ReferenceRelativeRoundnessValue = TempRefRoundness;
                    RelativeRoundnessValue = RelativeRoundnessValue - TempRefRoundness;
                    AverageRelativeRoundnessValue = RelativeRoundnessValue;

                    Properties.Settings.Default.RelativeRoundnessOffset = ReferenceRelativeRoundnessValue;
                    Properties.Settings.Default.Save();
                }
            }
        }

        internal void resetReferenceRelativeRoundness()
        {
            if (MessageBox.Show("This operation will set the current reference roundness value to zero.\r\n\n" +
                    "Would you like to reset the value?",
                    "Warning: Reset of reference relative roundness",
                    MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                // Takes effect from the next frame; the current averages are not adjusted.
                ReferenceRelativeRoundnessValue = 0;
                Properties.Settings.Default.RelativeRoundnessOffset = ReferenceRelativeRoundnessValue;
                Properties.Settings.Default.Save();
            }
        }

        internal void setOffsetReference(Double offset )
        {
            // Only the setting changes; AnalyseMatrix rereads it every frame.
            Properties.Settings.Default.OffsetReference = offset;            
            Properties.Settings.Default.Save();
        }

        internal void setCompLevel(Double value)
        {
            // Updates both the setting and the in-memory gate width, which also sets the plotted
            // limit band and the clipping band.
            Properties.Settings.Default.CompLevel = value;
            RelativeRoundnessLimitFactor = value;
            Properties.Settings.Default.Save();
        }

        internal void setIgnoreLowSNR(Boolean value)
        {
            // Read straight from settings on each frame and in autoFocusAtStart.
            Properties.Settings.Default.IgnoreLowSNR = value;
            Properties.Settings.Default.Save();
        }

        internal Boolean getIgnoreLowSNR()
        {            
            return Properties.Settings.Default.IgnoreLowSNR;
        }

        internal void FocuserChange(FocuserAccess.IFocuser tempFocuser)
        {
            // Swaps the shared focuser without reading its position or step size; ConnectFocuser
            // can refresh those.
            myFocuser = tempFocuser;
        }

        // setter ks
        internal void setKs( Double ks )
        {            
            // Kc is not recomputed from the new Ks here; it changes only through setKc,
            // AutoCalibrate or setTimeConstant.
            Properties.Settings.Default.Ks = ks;
            KsValue = Convert.ToDouble(Properties.Settings.Default.Ks);
            Properties.Settings.Default.Save();
        }

        // setter kc
        internal void setKc(Double kc)
        {
            // Sets the running-loop gain directly, independent of Ks.
            Properties.Settings.Default.Kc = kc;
            KcValue = Convert.ToDouble(Properties.Settings.Default.Kc);
            Properties.Settings.Default.Save();
        }

        // reset settings
        internal void Reset()
        {
            // Settings return to defaults and are saved, but fields already loaded keep their
            // values until LoadValues or the setters read settings again.
            Properties.Settings.Default.Reset();
            Properties.Settings.Default.Save();
        }
        
        internal void updateStartStatus()
        {
            // Ks is reread from settings on each call. The flags change only when both are false,
            // so the running and ready states are never touched; a nonzero Ks then makes the lock
            // ready.
            KsValue = Convert.ToDouble(Properties.Settings.Default.Ks);

            if (Start == false && Stop == false)
            {
                if (KsValue != 0)
                {
                    Start = true;
                    Stop = false;
                }
                else
                {
                    Start = false;
                    Stop = false;
                }
            }
        }

        internal void setReferenceRelativeRoundnessAngleValue( Double angle)
        {
            // Stores degrees in the field, unlike LoadValues and AnalyseMatrix, which keep radians
            // there; the next frame recomputes it from the setting.
            ReferenceRelativeRoundnessAngleValue = angle;
            Properties.Settings.Default.ReferenceRelativeRoundnessAngle = angle;
            Properties.Settings.Default.Save();
        }

        private void InitializeComponents()
        {
        
            //for the new version of settings class
            if (Properties.Settings.Default.UpgradeRequired)
            {
                // Settings.Upgrade runs only while UpgradeRequired is set, and the flag is cleared
                // and saved so it does not run again.
                Properties.Settings.Default.Upgrade();
                Properties.Settings.Default.UpgradeRequired = false;
                Properties.Settings.Default.Save();
            }

            ChartArea ChartArea1 = new ChartArea();
            Legend Legend1 = new Legend();
            Series Current = new Series();
            Series Average = new Series();
            Series Maximum = new Series();
            Series Minimum = new Series();
            Title Title1 = new Title();
            ChartArea ChartArea2 = new ChartArea();
            Legend Legend2 = new Legend();
            Series Position = new Series();
            Title Title2 = new Title();
            // New chart objects replace the static ones, so a second instance discards the charts
            // the first one built.
            RelativeRoundnessPlot = new Chart();
            PositionPlot = new Chart();
            ((System.ComponentModel.ISupportInitialize)(RelativeRoundnessPlot)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(PositionPlot)).BeginInit();
            
            // RelativeRoundnessPlot
            RelativeRoundnessPlot.BackColor = SystemColors.Control;
            ChartArea1.AxisY.IsStartedFromZero = false;
            // Both charts use the area name ChartArea1 and the legend name Legend1, and each
            // series refers to them by these names, so both sides have to change together.
            ChartArea1.Name = "ChartArea1";
            RelativeRoundnessPlot.ChartAreas.Add(ChartArea1);
            Legend1.LegendStyle = LegendStyle.Column;
            Legend1.Name = "Legend1";
            RelativeRoundnessPlot.Legends.Add(Legend1);
            RelativeRoundnessPlot.Location = new Point(3, 541);
            RelativeRoundnessPlot.Name = "ReleativeRoundnessPlot";            
            
            //Plots Data-RelativeRoundness
            Current.BorderWidth = 3;
            Current.ChartArea = "ChartArea1";
            Current.ChartType = SeriesChartType.Line;
            Current.Color = Color.Black;
            Current.Legend = "Legend1";
            // Series names are the keys LoadValues and ConnectFocuserRemote use to find the
            // series.
            Current.Name = "Current";
            Average.BorderWidth = 3;
            Average.ChartArea = "ChartArea1";
            Average.ChartType = SeriesChartType.Line;
            Average.Color = Color.Green;
            Average.LabelBorderDashStyle = ChartDashStyle.Dot;
            Average.LabelBorderWidth = 3;
            Average.Legend = "Legend1";
            Average.Name = "Average";
            Maximum.BorderWidth = 2;
            Maximum.ChartArea = "ChartArea1";
            Maximum.ChartType = SeriesChartType.Line;
            Maximum.Color = Color.Red;
            Maximum.Legend = "Legend1";
            Maximum.Name = "Maximum";
            Minimum.BorderWidth = 2;
            Minimum.ChartArea = "ChartArea1";
            Minimum.ChartType = SeriesChartType.Line;
            Minimum.Color = Color.Red;
            Minimum.Legend = "Legend1";
            Minimum.Name = "Minimum";

            RelativeRoundnessPlot.Series.Add(Current);
            RelativeRoundnessPlot.Series.Add(Average);
            RelativeRoundnessPlot.Series.Add(Maximum);
            RelativeRoundnessPlot.Series.Add(Minimum);
            // The short history length doubles as the chart height in pixels.
            RelativeRoundnessPlot.Size = new System.Drawing.Size(784, HistoryLengthShortPlot);
            RelativeRoundnessPlot.TabIndex = 23;
            RelativeRoundnessPlot.Text = "Relative Roundness verse guider frame number";
            Title1.Docking = Docking.Left;
            Title1.Name = "Relative Roundness versus guider camera frame number";
            Title1.Text = "Relative\\n roundness [%]";
            RelativeRoundnessPlot.Titles.Add(Title1);

                      
            // PostionPlot
            PositionPlot.BackColor = SystemColors.Control;
            ChartArea2.AxisX.TitleAlignment = StringAlignment.Far;
            ChartArea2.AxisY.IsStartedFromZero = false;
            ChartArea2.AxisY2.IsStartedFromZero = false;
            ChartArea2.Name = "ChartArea1";
            PositionPlot.ChartAreas.Add(ChartArea2);
            Legend2.Alignment = StringAlignment.Center;
            Legend2.LegendStyle = LegendStyle.Column;
            Legend2.Name = "Legend1";
            PositionPlot.Legends.Add(Legend2);
            PositionPlot.Location = new Point(3, 450);
            PositionPlot.Name = "PositionPlot";            
            
            //Plots Data-Position
            Position.BorderColor = Color.Transparent;
            Position.BorderWidth = 3;
            Position.ChartArea = "ChartArea1";
            Position.ChartType = SeriesChartType.Line;
            Position.Color = Color.DarkGreen;
            Position.Legend = "Legend1";
            Position.Name = "Position";
            
            PositionPlot.Series.Add(Position);
            PositionPlot.Size = new System.Drawing.Size(784, HistoryLengthShortPlot);
            PositionPlot.TabIndex = 21;
            PositionPlot.Text = "Focuser Position";
            Title2.Docking = Docking.Left;
            Title2.Name = "Focuser Position in step versus guider camera frame number";
            Title2.Text = "Focuser [step]";
            PositionPlot.Titles.Add(Title2);          

            ((System.ComponentModel.ISupportInitialize)(RelativeRoundnessPlot)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(PositionPlot)).EndInit();
        }
    }
}
