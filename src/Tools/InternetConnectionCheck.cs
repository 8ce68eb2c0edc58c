/*
 * Asks the Windows WinINet API whether a network connection is available, discarding the
 * connection flags it reports.
 */
using System.Runtime.InteropServices;

namespace HostClientWindows.Tools
{
    internal class InternetConnectionCheck
    {
        [DllImport("wininet.dll")]
        private static extern bool InternetGetConnectedState(out int Description, int ReservedValue);

        public static bool IsConnectedToInternet()
        {
            return InternetGetConnectedState(out int Description, 0);
        }
    }
}
