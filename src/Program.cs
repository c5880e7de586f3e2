using System;
using System.Security.Principal;
using System.Text;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace MelviRex
{
    internal static class Program
    {
        // Attaches the parent console, if one exists.
        private const int ATTACH_PARENT_PROCESS = -1;
        [DllImport("kernel32.dll")]
        static extern bool AttachConsole(int dwProcessId);
        [DllImport("kernel32.dll")]
        static extern bool FreeConsole();

        /// <summary>
        /// The main entry point for the application. Console output only works if the application is run from the command line.
        /// </summary>
        [STAThread]
        private static int Main()
        {
            // Without a parent console (started by double-click), the call simply fails and
            // Console output goes nowhere; the result is ignored on purpose.
            AttachConsole(ATTACH_PARENT_PROCESS);

            Console.WriteLine("MelviRex started.");

            // Make sure to call EvaluateCommandLine() before SetupLogger()
            // because this way, -logpath can be respected before writing the logfile
            InputArguments inputArgs = EvaluateCommandLine();
            // Must follow EvaluateCommandLine so a -logpath value is known before the log file is
            // created.
            Logger.SetupLogger(inputArgs);

            UseLogger(inputArgs.ToString());
            Logger.WriteLine("Release version " + Assembly.GetExecutingAssembly().GetName().Version.ToString());

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // Get current identity, typically the logged-in user
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            if (identity != null) {
                var principal = new WindowsPrincipal(identity);
                UseLogger("Username (from WindowsPrincipal)    : " + principal.Identity.Name);
            }

            UseLogger("Operating System                    : " + GetOsInfo());
            UseLogger("SpecialFolder.ProgramFiles          : " +
                                                                    Environment.GetFolderPath(
                                                                        Environment.SpecialFolder.ProgramFiles));
            UseLogger("SpecialFolder.ApplicationData       : " +
                                                                    Environment.GetFolderPath(
                                                                        Environment.SpecialFolder.ApplicationData));
            UseLogger("SpecialFolder.LocalApplicationData  : " +
                                                                    Environment.GetFolderPath(
                                                                        Environment.SpecialFolder.
                                                                        LocalApplicationData));

            Controller controller = new Controller();

            if (inputArgs.help) {
                PrintHelp();
            } else {
                PerformCleanupTool(inputArgs, controller);
            }

            Logger.WriteLine("Cleanup status = " + controller.GetControllerStatus());

            // If GUI was not active, free the console
            if (!inputArgs.gui) {
                Logger.WriteLine("FreeConsole()");
                FreeConsole();
                // After the console is released, the calling shell is still waiting at a line
                // without a prompt; the simulated ENTER makes it show its prompt again.
                SendKeys.SendWait("{ENTER}");
            }

            // The process exit code is the numeric value of the final controller status, so
            // callers can test it in scripts.
            return ((int) controller.GetControllerStatus());
        }

        private static void PerformCleanupTool(InputArguments cmdLine, Controller controller)
        {
            if (cmdLine.gui) {
                Gui gui = new Gui();
                gui.SetController(controller);
                controller.SetGui(gui);

                gui.Show();
                gui.Run();
                // Application.Run() without a form keeps the message loop alive after gui.Show();
                // the loop ends only when something calls Application.Exit, not when a window
                // closes.
                Application.Run();
            } else {
                // In command-line mode the cleanup runs synchronously on this thread before the
                // status is read.
                controller.Run(cmdLine);
            }
        }

        /// <summary>
        /// Analyzes the arguments which are available to the user.
        /// </summary>
        /// <returns>An instance of InputArguments class.</returns>
        private static InputArguments EvaluateCommandLine()
        {
            InputArguments inputArgs = new InputArguments();
            // Element 0 is the executable path, so a length of 1 means no options were given.
            inputArgs.commandLine = Environment.GetCommandLineArgs();

            // Reset default value if no parameters were passed in command line
            if (inputArgs.commandLine.Length == 1) {
                // No options at all: start with the window.
                inputArgs.gui = true;   // Start with Gui
            } else {
                StringBuilder driverParams = new StringBuilder();

                for (int i = 1; i < inputArgs.commandLine.Length; i++) {
                    string key = inputArgs.commandLine[i];

                    // -nogui
                    if (key.Equals("-nogui")) {
                        inputArgs.gui = false;
                    }

                    // -data
                    else if (key.Equals("-data")) {
                        inputArgs.data = true;
                    }

                    // -settings
                    else if (key.Equals("-settings")) {
                        inputArgs.settings = true;
                    }

                    // -driver
                    else if (key.Equals("-driver")) {
                        inputArgs.driver = true;
                        // Use a StringBuilder for driver parameters, this way the user
                        // can enter -driver "-something -else -options" or 
                        // -driver -something -else -options(and -options can't contain spaces)

                        while (i + 1 <= inputArgs.commandLine.Length - 1) {
                            // Check if next param is any cleanup tool parameter...
                            if (inputArgs.commandLine[i + 1].Equals("-nogui") ||
                                inputArgs.commandLine[i + 1].Equals("-data") ||
                                inputArgs.commandLine[i + 1].Equals("-settings") ||
                                inputArgs.commandLine[i + 1].Equals("-driver") ||
                                inputArgs.commandLine[i + 1].Equals("-force") ||
                                inputArgs.commandLine[i + 1].Equals("-logpath") ||
                                inputArgs.commandLine[i + 1].Equals("-help")) {
                                break; // ...if yes, exit...
                            } else { // ...if not, add param to the driver param string
                                // Tokens that contained spaces arrived as one quoted argument;
                                // quoting them again keeps them as one argument when the string is
                                // passed on. Example: -driver "a b" c gives "\"a b\" c ".
                                if (inputArgs.commandLine[i + 1].Contains(" ")) {
                                    driverParams.Append("\"" + inputArgs.commandLine[i + 1] + "\" ");
                                } else {
                                    driverParams.Append(inputArgs.commandLine[i + 1] + " ");
                                }
                                i++;
                            }
                        }
                    }

                    // -force
                    else if (key.Equals("-force")) {
                        inputArgs.force = true;
                    }

                    // -logpath
                    else if (key.Equals("-logpath")) {
                        // -logpath as the last token has no value; it is then ignored and the
                        // default log path is used.
                        if (i < inputArgs.commandLine.Length - 1) {
                            inputArgs.logfilePath = inputArgs.commandLine[i + 1];
                            i++;
                        } // Else: assume default log file path
                    }

                    // -help
                    else if (key.Equals("-help")) {
                        inputArgs.help = true;
                    }

                    // Unknown command line option found
                    else {
                        Console.WriteLine("Invalid command line option \"" + key + "\".");
                        // An unknown option does not abort parsing; the remaining options are
                        // still read, but only the help text is printed.
                        inputArgs.help = true; // Turn on commandline help output
                    }
                }

                // If there are any arguments, use commandline mode.
                // The only way to change this behaviour is when the -nogui argument is provided, too.
                if (inputArgs.gui && !inputArgs.help) {
                    Console.WriteLine("Please use -nogui option explicitly for sake of consistency.");
                    inputArgs.help = true;
                }

                inputArgs.driverCmdLineParams = driverParams.ToString();

                // Start cleanup tool with commandline
                inputArgs.gui = false;
            }

            return inputArgs;
        }

        /// <summary>
        /// Prints the help to the commandline.
        /// </summary>
        private static void PrintHelp()
        {
            Logger.WriteLine("PrintHelp()");
            Console.WriteLine();
            Console.WriteLine("MelviRex command line options:");
            Console.WriteLine();

            Console.WriteLine("-nogui        : Run without GUI.");
            Console.WriteLine("-data         : Additionally remove the MISALIA data.");
            Console.WriteLine("-settings     : Additionally remove the MISALIA settings.");
            Console.WriteLine("-driver       : Remove all driver-related registry keys.");
            Console.WriteLine("-driver \"<x>\" : Uses an external tool for driver removal,");
            Console.WriteLine("-logpath      : Destination of the logfile.");
            Console.WriteLine("                If folder doesn't exist, it will be created.");
            Console.WriteLine("                If not possible, logfile will be created");
            Console.WriteLine("                in parallel to this executable.");
            Console.WriteLine("-help         : Prints this help text.");

            Console.WriteLine();
            Console.WriteLine("Example       : MelviRex.exe -nogui -data -settings -logpath C:\\Tmp");
            Console.WriteLine();
        }

        private static string GetOsInfo()
        {
            string os = "";
            var osVersion = Environment.OSVersion;
            var osVersionNumeric = osVersion.Version;

            // Evaluate OS name:
            if (osVersion.Platform == PlatformID.Win32Windows) {
                switch (osVersionNumeric.Minor) {
                    case 0:
                        os = "95";
                        break;
                    case 10: 
                        // Second Edition is build 2222 with "A" as its service pack text; Windows 9x
                        // keeps the major and minor version in the build number's high word.
                        if ((osVersionNumeric.Build & 0xFFFF) == 2222 && osVersion.ServicePack.Trim() == "A")
                            os = "98SE";
                        else
                            os = "98";
                        break;
                    case 90:
                        os = "Me";
                        break;
                    default:
                        break;
                }
            } else if (osVersion.Platform == PlatformID.Win32NT) {
                // Major versions above 6 fall through and end as "unknown"; without an application
                // manifest .NET Framework reports newer Windows as 6.2, so they show as "8".
                switch (osVersionNumeric.Major) {
                    case 3:
                        os="NT 3.51";
                        break;
                    case 4:
                        os="NT 4.0";
                        break;
                    case 5:
                        if (osVersionNumeric.Minor == 0)
                            os = "2000";
                        else if (osVersionNumeric.Minor == 1)
                            os = "XP";
                        else if (osVersionNumeric.Minor == 2)
                            os = "XP Professional";
                        else
                            os = "?";
                        break;
                    case 6:
                        if (osVersionNumeric.Minor == 0)
                            os = "Vista";
                        else if (osVersionNumeric.Minor == 1)
                            os = "7";
                        else if (osVersionNumeric.Minor == 2)
                            os = "8";
                        else
                            os = "?";
                        break;
                    default:
                        break;
                }
            }

            if (os != String.Empty) {
                // Add service pack, if available
                os = "Windows " + os;
                // ServicePack is empty, not null, when none is installed.
                if (osVersion.ServicePack != String.Empty) {
                    os += " " + osVersion.ServicePack;
                }

                // Add information about 32/64 bit:
                var envOs = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");
                // Any architecture string not starting with "x86" (case-insensitive), such as
                // AMD64, counts as 64-bit; a missing variable counts as 32-bit. A 32-bit process
                // on 64-bit Windows sees "x86" here and is reported as 32-bit.
                string bit = (!string.IsNullOrEmpty(envOs) && string.Compare(envOs, 0, "x86", 0, 3, true) != 0 
                              ? "64" : "32");
                os += " " + bit + "-bit";
            } else {
                os = "unknown";
            }
            return os;
        }

        private static void UseLogger(string line)
        {
            Logger.WriteLine(line);
        }
    }
}
