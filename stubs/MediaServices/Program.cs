// Stand-in for The Movie Database's XML API 2.1, Amazon's Product Advertising API and the Windows
// Media DVD service, which no longer answer. Usage: MediaServices.exe PORT CATALOGUE SECRET
using System;
using System.Threading;

namespace MediaServices
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port;
            if (args.Length != 3 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: MediaServices.exe PORT CATALOGUE SECRET");
                return 2;
            }

            var server = new MediaServer(port, args[1], args[2]);
            server.Start();
            Console.WriteLine("MediaServices listening on 127.0.0.1:" + server.Port);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
