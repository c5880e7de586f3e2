using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace MelviRex
{
    /// <summary>
    /// This class offers a straight forward logging functionality.
    /// You create a simple log entry of any string name you like with the "WriteLine" method.
    /// For each line written, the time, calling class and calling method are added for easier tracing of the cause.
    /// </summary>
    /// <example>
    /// <code>
    /// Logger.WriteLine("This is my log entry");
    /// </code>
    /// </example>
    /// <remarks>
    /// Please call the "SetupLogger" method once before using the logger. This defines the file name and path.
    /// If not set, the filename will default to a generic name located in the current working directory.
    /// </remarks>
    internal static class Logger
    {
        /// <summary>
        /// Stays null until SetupLogger opens a file, and also if opening fails; WriteLine then
        /// formats lines but writes nothing.
        /// </summary>
        private static TextWriter logger = null;
        /// <summary>
        /// The last caller's class and method, so consecutive lines from the same method leave out
        /// the time, class and method columns.
        /// </summary>
        private static string callingTypeOld = string.Empty;
        private static string callingMethodOld = string.Empty;
        private static string loggerInitError = string.Empty;

        /* padding */
        private const int padTime = 25;
        private const int padType = 20;
        private const int padMethod = 40;
        /// <summary>
        /// Width of the three header columns together, so continuation lines line up under the
        /// message column.
        /// </summary>
        private const int padAll = padTime + padType + padMethod;
        #region Setup
        /// <summary>
        /// Setup the log filename and path. Should be called once before use of the WriteLine method.
        /// However, if not set, the filename will default to a generic name located in the current working
        /// directory.
        /// </summary>
        /// <param name="myCmdLine">
        /// The command line arguments, which may contain the logfile path
        /// </param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031", Justification = "Catching general Exception and using a different path to create the file")]
        internal static void SetupLogger(InputArguments myCmdLine)
        {
	        string logFilePath =  myCmdLine.logfilePath;
	        StringBuilder logFileName;
            bool isLogFilePathSet = (false == string.IsNullOrEmpty(logFilePath)) ? true : false;

            // With no path given, the log goes to the current working directory.
            if (false == isLogFilePathSet)
            {
                logFilePath = System.IO.Directory.GetCurrentDirectory();
            }
            bool isLogfilePathAvailable = (true == Directory.Exists(logFilePath)) ? true : false;
            if (false == isLogfilePathAvailable)
            {
                // if the above fails, try to create missing directory
                try
                {
                    // Creating a missing directory is tried first; only on failure does the log
                    // fall back to the current directory.
                    Directory.CreateDirectory(logFilePath);
                }
                catch (Exception e)
                {
                    // Appended, not assigned, and written at the top of the log file once that
                    // file is open.
                    loggerInitError = loggerInitError + "Can't create logfile directory \"" + logFilePath + "\"" + System.Environment.NewLine + e.ToString();

                    // in case the logpath can't be created, write logfiles to the current directory
                    logFilePath = Directory.GetCurrentDirectory();
                    // The error only goes to the console in command-line mode.
                    if(!myCmdLine.gui) {
	                    Console.WriteLine(loggerInitError);
	                    Console.WriteLine("Will write to " + logFilePath + " instead.");
                    }
                }
            }

            logFileName = new StringBuilder("MelviRex_");
            // The name changes once per second, so each run normally gets its own file.
            logFileName.Append(DateTime.Now.ToString("yyyy-MM-dd_HH_mm_ss"));
            logFileName.Append(".log");
            try
            {
                Logger.logger = new StreamWriter(logFilePath + System.IO.Path.DirectorySeparatorChar + logFileName.ToString());
            }
            catch 
            {
	            // If the file cannot be opened, the logger stays null and all later WriteLine
	            // calls write nothing.
	            return;
            }

            bool isErrorMessageAvailable = (false == string.IsNullOrEmpty(loggerInitError)) ? true : false;
            if (true == isErrorMessageAvailable)
            {
                logger.WriteLine(loggerInitError);
            }
        }
        #endregion
        #region public functions
        /// <summary>
        /// This function creates a log entry of the specified string. The line contains the time,
        /// the calling class name, the calling method name and the log message.
        /// </summary>
        /// <param name="logEntry">The string to be written</param>
        /// <example>
        /// <code>
        /// Logger.WriteLine("A log entry");
        /// </code>
        /// </example>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1303", Justification = "Don't need to localize this simple logging stuff")]
        internal static void WriteLine(string logEntry = "")
        {
            #region determine calling class and method
            StackTrace trace = new StackTrace();
            // Frame 1 is the direct caller of WriteLine, so a helper that wraps WriteLine would be
            // logged instead of the real caller.
            string callingType = trace.GetFrame(1).GetMethod().DeclaringType.Name;
            string callingMethod = trace.GetFrame(1).GetMethod().Name;
            #endregion
            string logLine;
            bool lineFieldsEmpty = false;
            bool lineFirstSectionEmpty = true;

            // check if this is always the same calling class and method
            if (callingTypeOld.Equals(callingType) && (callingMethodOld.Equals(callingMethod)))
            {
                lineFieldsEmpty = true;
            }

            // logEntry must not be null, since Contains is called on it directly.
            if (true == logEntry.Contains(Environment.NewLine))
            {
                StringBuilder multiline = new StringBuilder();
                // Splitting on each newline character separately turns "\r\n" into an empty piece
                // between them; those pieces are skipped below.
                string[] multiLogEntry = logEntry.Split(Environment.NewLine.ToCharArray());
                foreach (string subentry in multiLogEntry)
                {
                    if (subentry.Equals(string.Empty))
                        continue; // drop empty lines
                    // Only the first non-empty piece gets the header, and only when the caller
                    // changed.
                    if ((true == lineFirstSectionEmpty) && (!lineFieldsEmpty))
                    {
                        lineFirstSectionEmpty = false;
                        multiline.Append(DateTime.Now.ToString().PadRight(padTime) +  // add time with padding
                        callingType.PadRight(padType) +   // add classname with padding
                        (callingMethod + "()").PadRight(padMethod) + // add method with padding
                        subentry + // add actual message
                        Environment.NewLine);
                    }
                    else
                    {
                        multiline.Append(string.Empty.PadRight(padAll) + subentry + Environment.NewLine); // add padded message
                    }
                }
                // Trailing newline characters are removed because WriteLine adds its own.
                logLine = multiline.ToString().TrimEnd(Environment.NewLine.ToCharArray());
            }
            else // single line string
            {
                if (!lineFieldsEmpty)
                {
                    logLine =
                    DateTime.Now.ToString().PadRight(padTime) +  // add time with padding
                    callingType.PadRight(padType) +   // add classname with padding
                    (callingMethod + "()").PadRight(padMethod) + // add method with padding
                    logEntry; // add actual message
                }
                else
                {
                    logLine = string.Empty.PadRight(padAll) + logEntry; // add padded message only
                }
            }

            // Updated even when no file is open, so the grouping stays consistent.
            callingTypeOld = callingType;
            callingMethodOld = callingMethod;

            if (Logger.logger != null)
            {
                Logger.logger.WriteLine(logLine);
                // Flushed after every line so the file holds everything logged up to that point if
                // the process ends early.
                Logger.logger.Flush();
            }
        }
        #endregion
    }
}
