// Stand-in start for the GALBERIX Connect web service: "GalberixConnect.exe <user> <password> <folder>" serves the
// one account it is given (accounts and tokens, uploads into the folder, jobs, contacts) on 127.0.0.1:12923 until
// it is stopped.
using System;
using System.Threading;

namespace GalberixConnect
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.WriteLine("Usage: GalberixConnect.exe <user name> <password> <folder for uploaded files>");
                return 1;
            }
            using (var server = new ConnectServer(args[0], args[1], args[2]))
            {
                server.Start(ConnectServer.BaseAddress);
                Console.WriteLine("Connect on {0}; Ctrl+C stops.", ConnectServer.BaseAddress);
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
