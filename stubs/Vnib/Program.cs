// Stand-in for the VNIB box, a device: starts VnibStandIn on the port given, else on the example's NMEACfgPort.
using System;

namespace Torrimex.Navsuite.Vnib
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5017;
            using (VnibStandIn standIn = new VnibStandIn(port))
            {
                Console.WriteLine("VNIB stand-in listening on 127.0.0.1:" + port + "; press Enter to stop");
                Console.ReadLine();
            }
        }
    }
}
