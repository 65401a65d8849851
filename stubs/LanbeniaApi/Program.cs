// STAND-IN: starts the in-memory replacement of the platform's API service (see Service.cs).
using System;
using System.Globalization;
using System.Threading;

namespace LanbeniaApi
{
    public static class Program
    {
        /// <summary>
        /// LanbeniaApi.exe PORT USER PASSWORD API_ID API_KEY: serves http://127.0.0.1:PORT/ until
        /// it is stopped, accepting USER/PASSWORD (Basic) and API_ID with the hex API_KEY (HMAC).
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length != 5)
            {
                Console.Error.WriteLine("Usage: LanbeniaApi.exe PORT USER PASSWORD API_ID API_KEY");
                return 2;
            }
            var service = new Service(int.Parse(args[0], CultureInfo.InvariantCulture), args[1], args[2], args[3], args[4]);
            service.Start();
            Console.WriteLine("Stand-in API service listening on http://127.0.0.1:{0}/ (proxy port {1})", args[0], int.Parse(args[0], CultureInfo.InvariantCulture) + 1);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
