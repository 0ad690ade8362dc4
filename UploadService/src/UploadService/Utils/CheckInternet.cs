/*
 * Reports whether the machine has a connection by calling wininet's InternetGetConnectedState, and
 * falls back to NetworkInterface.GetIsNetworkAvailable when that DLL cannot be loaded.
 */
using System;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace UploadService.Utils
{
    public class CheckInternet
    {
        [DllImport("wininet.dll")]
        private extern static bool InternetGetConnectedState(out int Description, int ReservedValue);
        public static bool IsConnectedToInternet()
        {
            int Desc;
            try
            {
                // The description flags returned in Desc are ignored; only the boolean result is
                // used.
                return InternetGetConnectedState(out Desc, 0);
            }
            catch (DllNotFoundException)
            {
                // wininet.dll is Windows only; under Mono elsewhere the network interfaces tell.
                return NetworkInterface.GetIsNetworkAvailable();
            }
        }
    }
}
