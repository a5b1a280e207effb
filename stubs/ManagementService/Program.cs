// A stand-in for the Service Management REST API, for running the program and its tests where the
// real management endpoint can't be reached. It is not the real service.
using System;
using System.Threading;

namespace ManagementService
{
    public class Program
    {
        /// <summary>
        /// ManagementService.exe url-prefix subscription-id services-file
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: ManagementService.exe <url-prefix> <subscription-id> <services-file>");
                return 2;
            }

            ManagementServer server = new ManagementServer(args[0], args[1], args[2]);
            server.Start();
            Console.WriteLine("Management service stand-in listening on " + args[0] + " for subscription " + args[1]);

            // runs until the process is stopped
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
