using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.AccessControl;

namespace CommunicationObjects
{
    public static class InstanceMethods
    {
        /// <summary>
        /// Gets the instance number of the given process as sorted by start time on all processes with given name
        /// </summary>
        /// <remarks>
        /// FocusLock wanted to have pseudo unique instance id's per type of program in order to get info back and forth, usefull for having the microscope client talk to 
        /// the table client to make adjustments to the magnet motors (pass back and forth mag values to keep the changes in the same ratio, but with greater range)
        /// </remarks>
        /// <param name="programName">the name of the program (process) to find duplicate instances of</param>
        public static int GetProgramInstanceNumber(string programName, int processId)
        {
            // Returns the zero-based rank of the process among same-named processes by start time.
            // For example, three instances started one after another give 0, 1 and 2.
            Process[] allProcesses = Process.GetProcesses();
            List<DateTime> processDates = new List<DateTime>();

            foreach (Process p in allProcesses)
            {
                // ProcessName has no ".exe" extension, so programName must be given without it.
                if (p.ProcessName == programName)
                {
                    processDates.Add(p.StartTime);
                }
            }

            processDates.Sort();

            // IndexOf gives -1 if the start time is not in the list. Processes with equal start
            // times share the lower index.
            return processDates.IndexOf(Process.GetProcessById(processId).StartTime);
        }
    }

    public class RunningInstances
    {
        /// <summary>
        /// A simple method that counts the total amount of running Focus/UC software instances
        /// </summary>
        /// <remarks>
        /// This was implemented in order to automate Limit mode switching by counting the number of instances running apart from a single RealTimeUC instance only,
        /// and then compare with the number of Focus clients registered with the server.
        /// 
        /// If the number of client/micro-UC instances is greater than the number of Focus clients (crashed), then 
        /// we switch to the Realtime's Limit mode (UC).
        /// Otherwise we can assume that the microscope is being run by the server.
        /// </remarks>
        /// <returns>The number of micro-UC instances/Focus clients</returns>
        public static int NumberOfRunningInstances()
        {
            // For DoubleClick
            // PublicKeyToken = 91186204dfb26bf8
            //
            // For eClick
            // PublicKeyToken = dcc1a28001d622b7

            Process[] processes = Process.GetProcesses();
            // Counts processes whose name contains "Focus" (case-sensitive) and whose main module
            // carries one of the two listed public key tokens.
            int result = 0;
            foreach (Process p in processes)
            {
                if (p.ProcessName.Contains("Focus")) // Supposedly all FocusLock assemblies will contain that; little checking optimization
                {
                    // Reading MainModule or loading the file can throw, for example for a non-.NET
                    // executable. The catch then counts the process only if both its title and its
                    // name contain "FocusLock", ignoring case.
                    try
                    {
                        byte[] token = System.Reflection.AssemblyName.GetAssemblyName(p.MainModule.FileName).GetPublicKeyToken();
                        // Token bytes become two-digit lowercase hex, e.g. bytes 0x0A, 0xFF give
                        // "0aff".
                        IEnumerable<string> tokenDigits = token.Select(i => i.ToString("x2"));
                        // An unsigned assembly has an empty token, and Aggregate on an empty list
                        // throws, so such processes also go to the catch.
                        string tokenText = tokenDigits.Aggregate((a, b) => a + b);

                        if (tokenText == "91186204dfb26bf8" || tokenText == "dcc1a28001d622b7") // Supposedly those are DoubleClick and eClick respectively
                        { // Valid DoubleClick or eClick instance was found
                            result++;
                        }
                    }
                    catch
                    {
                        // Might be UltraClick or LEB defaulting to DoubleClick
                        if (ContainsText(p.MainWindowTitle, "FocusLock", StringComparison.InvariantCultureIgnoreCase) &&
                            ContainsText(p.ProcessName, "FocusLock", StringComparison.InvariantCultureIgnoreCase))
                        {
                            result++;
                        }
                    }
                }
            }
            return result;
        }

        private static bool ContainsText(string source, string toCheck, StringComparison comp)
        {
            // IndexOf with a comparison stands in for a case-insensitive Contains.
            return source.IndexOf(toCheck, comp) >= 0;
        }
    }
}
