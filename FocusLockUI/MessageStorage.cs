using System.Linq;
namespace FocusLockUI
{
    /// <summary>
    /// A Simple static class that contains all the strings for the error messages
    /// </summary>
    static class MessageStorage
    {
        # region Startup and Connection Messages
            /// <summary>
            /// Gets Message: Put Your Message Here
            /// </summary>
            internal static string Default
            {
                // This is a template text and is not an error message.
                get 
                {
                    return "Put Your Message Here";
                }
            }

            /// <summary>
            /// Gets Message: Error Connecting to Maxim
            /// </summary>
            internal static string MaxImCameraConnectFailure
            {
                get
                {
                    // This text contains the literal "\n" line breaks, so it wraps in a message
                    // box. The leading space on the second part keeps it apart from the sentence
                    // before.
                    string message = "Sorry, FocusLock could not connect to MaxIm DL.\nPlease check your Camera settings in MaxIm and ensure that you can connect to your camera through Maxim.\n" +
                        " If the problem persists please contact Vendor Support: support@vendor.example.";
                    return message;
                }
            }
            /// <summary>
            /// Gets Message: Error Connecting to Focuser
            /// </summary>
            internal static string FocuserConnectionError
            {
                get 
                {
                    // The text ends with "The selected type of focuser is: " and a trailing space,
                    // so callers are expected to append the focuser type name.
                    string message = "Sorry, FocusLock could not connect to your focuser.\n" +
                        "Please check your cables, power and connection settings.\n" +
                        "The selected type of focuser is: ";
                    return message;
                }
            }
                
            /// <summary>
            /// Gets Message: Error Connecting to Camera (MaxIm or ASCOM)
            /// </summary>
            internal static string CameraConnectionError
            {
                get 
                {
                    string message = "Sorry, FocusLock could not could not connect to your camera.\n" +
                        "Please check your cables, power and connection settings.";
                    return message;
                }
            }
        
            /// <summary>
            /// Gets Message: Error Connecting to Filter Wheel
            /// </summary>
            internal static string FilterWheelConnectionError
            {
                get 
                {
                    // The two literals join with no line break; the trailing space after "try
                    // again." keeps the sentences apart.
                    string message = "I was unable to connect to the your filter wheel. Please check connections and try again. " +
                        "If you are using TheSkyX the filterwheel and camera must be connected in TheSkyX before you can connect here.";
                    return message;
                }
            }
        # endregion 
        #region Aquisition Error Messages

            /// <summary>
            /// Gets Message: Error Processing Data from Camera (MaxIm)
            /// </summary>
            internal static string CameraFailure
            {
                get 
                {
                    // The text ends with a newline, so anything appended by a caller starts on a
                    // new line.
                    string message = "An error ocured while processing data from your Camera.\n" +
                        "Please check your Camera settings and ensure that you can connect.\n";
                    return message;
                }
            }

            /// <summary>
            /// Gets Message: Error Processing Data from Camera (ASCOM)
            /// </summary>
            internal static string ASCOMCameraError
            {
                get
                {
                    // Like CameraFailure this ends with a newline, which keeps the shape of the
                    // two camera texts the same.
                    string message = "An error occurred while processing data from your ASCOM camera.\n" +
                        "Please check your cables, power and connection settings.\n";
                    return message;
                }
            }
        
            /// <summary>
            /// Gets Message: Error Loading Profile
            /// </summary>
            internal static string ConnectedLoadError
            {
                get 
                {
                    // This is shown when a profile load is refused because the lock is running.
                    string message = "You cannot load a profile while FocusLock is in start mode. " +
                                     "Please stop the lock to continue.";
                    return message;
                }
            }
        #endregion
        #region General Error Messages

            /// <summary>
            /// Gets Message: Error Not Connected to ViewPlot
            /// </summary>
            internal static string ViewPlotError
            {
                get 
                {
                    string message = "I am sorry, you must be connected to view the plots";
                    return message;
                }
            }

            /// <summary>
            /// Gets Message: Auto Calibrate Message
            /// </summary>
            internal static string AutoCalibrateMessage
            {
                get 
                {
                    string message = "This may overwrite previous calibration data, continue?";
                    return message;
                }
            }

            /// <summary>
            /// Gets Message: Sorry, an unkown connection error occurred
            /// </summary>
            internal static string GeneralConnectionError
            {
                get 
                {
                    string message = "I am sorry, an unknown connection errror occurred, please ensure that all components are connected, reconnect, then try again";
                    return message;
                }
            }

            /// <summary>
            /// Gets Message: reset button
            /// </summary>
            internal static string ResetButtonMessage
            {
                // This text warns that profiles stay on disk but have to be loaded again after the
                // reset.
                get 
                {
                    string message = "This will reset the FocusLock UI back to its default settings.\n" +
                        "This will not clear your profiles, although you will have to reload from the saved files.";
                    return message;
                }
            }

            /// <summary>
            /// Gets Message: CheckForUpdates
            /// </summary>
            internal static string CheckForUpdates
            {
                get
                {
                    // This text reads like a log line, not a dialog message.
                    string message = "User requested check for available software updates...";
                    return message;
                } 
            }

            /// <summary>
            /// Gets Message: Connected Reset Error
            /// </summary>
            internal static string ConnectedResetError
            {
                get 
                {
                    string message = "FocusLock can not reset while you are using it to focus";
                    return message;
                }
            }

            /// <summary>
            /// Gets Message: Filter Wheel Not Connected
            /// </summary>
            internal static string FilterWheelNotConnected
            {
                get 
                {
                    string message = "You must be connected to the FilterWheel to edit its settings";
                    return message;
                }
            }

            /// <summary>
            /// Gets Message: Filter Wheel Incomplete Move
            /// </summary>
            internal static string FilterWheelIncompleteMove
            {
                get
                {
                    string message = "The FilterWheel has encountered an error. The move may not have completed. \n Press refresh to reload offsets.";
                    return message;
                }
            }

            /// <summary>
            /// Gets Messages: XMLSettingsCorrupted Error Message
            /// </summary>
            internal static string XMLSettingsError
            {
                get
                {
                    // This returns an empty string, so any dialog built from it shows no text.
                    string message = "";
                    return message;
                }
            }

            /// <summary>
            /// Gets Message: Switching Connection Mode Warning
            /// </summary>
            internal static string DeviceModeSwitchWarning
            {
                get
                {
                    string message = "You must disconnect before changing connection modes, a program restart after changing connection modes is recommended.";
                    return message;
                }
            }


            /// <summary>
            /// Gets Message: ManualCalibrateMessages
            /// </summary>
            internal static string ManualCalibrationMessage
            {
                get
                {
                    // The text ends in a yes/no question, so it is meant for a confirm dialog.
                    string message = "You have started a Manual Calibration. Please see the user guide for instructions. \n" +
                        "Do you wish to continue?";
                    return message;
                }
            }
            /// <summary>
            /// Gets Message: Manual Calibration has too few data points to function
            /// </summary>
            internal static string TooShortCalibrationError
            {
                get
                {
                    // The numbers stated here, 10 frames and a change of 10 in roundness, are only
                    // text; the checks that enforce them are not made in this class.
                    string message = "The calibration routine has not taken enough frames or " +
                    "has not seen enough change in roundness.\n" +
                        "The minimum number of frames is 10 and the minimum change in average " +
                        "relative roundness is 10. \nAre you sure you want to abort?";
                    return message;
                }
            }

            /// <summary>
            /// Gets Message: The event log entry could not be written
            /// </summary>
            internal static string EventLoggerFailure
            {
                get
                {
                    string message = "FocusLock could not write to the event log.\n" +
                        "Error reports will not be recorded. Please run the installer again with administrator rights.";
                    return message;
                }
            }

        #endregion
    }
}
