// Starts one of the server stand-ins on 127.0.0.1: dotnet run --project stubs/Servers -- NAME [PORT]
using System;
using System.Collections.Generic;

namespace Servers
{
    public static class Program
    {
        // Each stand-in registers here: name -> start on a port (0 picks a free one), returns the port.
        static readonly Dictionary<string, Func<int, int>> starters = new Dictionary<string, Func<int, int>>
        {
            ["room"] = RoomServer.Start,
            ["webapi"] = WebApiServer.Start,
            ["world"] = WorldServer.Start,
            ["voice"] = VoiceServer.Start,
        };

        public static int Main(string[] args)
        {
            if (args.Length == 0 || !starters.ContainsKey(args[0]))
            {
                Console.Error.WriteLine("usage: Servers NAME [PORT]; names: " + string.Join(", ", starters.Keys));
                return 2;
            }
            int port = starters[args[0]](args.Length > 1 ? int.Parse(args[1]) : 0);
            Console.WriteLine(args[0] + " listening on 127.0.0.1:" + port);
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            return 0;
        }
    }
}
