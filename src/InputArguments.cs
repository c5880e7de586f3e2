/*
 * Carries the options parsed from the command line. The constructor sets every flag false except
 * gui, and the string fields start as null. EvaluateCommandLine in Program then fills the fields,
 * and ToString renders them for the log.
 */
using System.Text;

namespace MelviRex
{
    internal class InputArguments
    {
        internal string[] commandLine;
        internal bool data;
        internal bool settings;
        internal bool driver;
        internal bool force;
        internal string driverCmdLineParams;
        internal string logfilePath;
        internal bool help;
        internal bool gui;

        internal InputArguments()
        {
            data = false;
            settings = false;
            driver = false;
            force = false;
            help = false;
            // GUI mode is the default and is kept only when the executable name is the sole
            // argument; any further argument makes parsing set it false.
            gui = true;
        }

        public override string ToString()
        {
            StringBuilder str = new StringBuilder();
            str.Append("Input arguments: ");
            // This throws if commandLine is still null, so the raw arguments must be assigned
            // first.
            foreach (string param in commandLine) {
                str.Append(param + " ");
            }
            str.AppendLine(System.Environment.NewLine);
            str.AppendLine("Gui      = " + gui + "; ");
            str.AppendLine("Data     = " + data + "; ");
            str.AppendLine("Settings = " + settings + "; ");
            str.AppendLine("Driver   = " + driver + "; ");
            str.Append("Help     = " + help + "; ");

            return str.ToString();
        }
    }
}
