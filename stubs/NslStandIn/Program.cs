// Stand-in for the NSL module service and the phones it drives (the real NSL and phones can't be
// had here). Usage: mono NslStandIn.exe <phones.xml> [port]. It serves the OMSI 2.0 module interface
// at http://localhost:<port>/ModuleInterfaceSOAP and reads commands from standard input:
// connect <connectionId>, disconnect <connectionId>, quit.
namespace Nokia.Omsi.StandIn
{
    using System;
    using System.Threading;

    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1 || args.Length > 2)
            {
                Console.Error.WriteLine("Usage: mono NslStandIn.exe <phones.xml> [port]");
                return 2;
            }

            int port = args.Length > 1 ? int.Parse(args[1]) : NslStandIn.DefaultPort;
            NslStandIn standIn = NslStandIn.Start(args[0], port);
            Console.WriteLine("NSL stand-in listening on {0}", standIn.Url);

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 1 && words[0] == "quit")
                {
                    standIn.Stop();
                    return 0;
                }

                if (words.Length == 2 && (words[0] == "connect" || words[0] == "disconnect"))
                {
                    bool known = standIn.SetConnected(words[1], words[0] == "connect");
                    Console.WriteLine(known ? "{0}ed {1}" : "Unknown connection: {1}", words[0], words[1]);
                }
                else if (words.Length > 0)
                {
                    Console.WriteLine("Commands: connect <connectionId>, disconnect <connectionId>, quit");
                }
            }

            // Standard input has ended: keep serving until the process is stopped.
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
