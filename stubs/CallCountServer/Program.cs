// Stand-in for the call-count server, which can't be had here: the console program that runs Server.
using System;
using System.Threading;

namespace CallCountServer
{
    /// <summary>
    /// Runs the server: CallCountServer.exe PREFIX DESKEY INTERVAL_MINUTES.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            new Server(args[0], args[1], int.Parse(args[2])).Start();
            Console.WriteLine("Call-count server stand-in listening on " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
