// Stand-in for the Circle desktop service (the maker's, not to be had): starts CircleServer on the port and with the circle name given.
using System;
using System.Threading;

namespace CircleService
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 5090;
            var server = new CircleServer(port, args.Length > 1 ? args[1] : "My Circle");
            server.Start();
            Console.WriteLine("CircleService on http://127.0.0.1:{0}/ : circle {1} '{2}', topic {3}, file {4} ({5}), member {6}",
                port, server.CircleId, server.CircleName, CircleServer.TopicId, CircleServer.FmapId, server.File.FileName, server.Member.UserName);
            Console.WriteLine("Ctrl+C stops it.");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
