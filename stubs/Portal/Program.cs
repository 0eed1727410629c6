// Stand-in for the results portal (see PortalServer.cs): serves at the address given on its command line until
// a line is read from standard input. The App's portal URL setting points at that address.
using System;

namespace Portal
{
    static class Program
    {
        static void Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("Portal <root address, e.g. http://127.0.0.1:5080/>");
                Environment.Exit(2);
            }
            using (var server = new PortalServer(args[0]))
            {
                Console.WriteLine("Serving at " + server.RootUrl);
                Console.ReadLine();
            }
        }
    }
}
