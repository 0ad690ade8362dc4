// Stand-in start for the HQ web servers: "HqSupportServer.exe <folder>" serves registration and
// updates (products.xml and updates/ in the folder) on 127.0.0.1:12931 and the OTRS support
// services on 127.0.0.1:12932 until it is stopped.
using System;
using System.Threading;

namespace HqSupportServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("Usage: HqSupportServer.exe <folder with products.xml and updates/>");
                return 1;
            }
            using (var registration = new RegistrationServer("http://127.0.0.1:12931/", args[0]))
            using (var otrs = new OtrsServer("http://127.0.0.1:12932/otrs/Service/"))
            {
                registration.Start();
                otrs.Start();
                Console.WriteLine("Registration and updates on {0}, OTRS on {1}; Ctrl+C stops.", registration.Prefix, otrs.Prefix);
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
