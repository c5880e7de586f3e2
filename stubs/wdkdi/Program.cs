// Stand-in for wdkdi.exe, the Windows device tool that MelviRex embeds and starts to remove the
// modem driver. That tool cannot be had on this host: this one removes nothing, it only prints
// the arguments it was given and exits 0.
using System;

namespace Wdkdi
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            Console.WriteLine("wdkdi stand-in called with: " + string.Join(" ", args));
            return 0;
        }
    }
}
