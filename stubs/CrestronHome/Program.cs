// Stand-in for the Crestron Home controller: serves CrestronHomeServer on args[0] with token args[1]
// and the data file args[2] until the process is killed.
using System;
using System.Threading;

namespace CrestronHome
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            new CrestronHomeServer(args[0], args[1], args[2]).Start();
            Console.WriteLine($"Crestron Home stand-in listening on {args[0]}");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
