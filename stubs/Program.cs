// Starts the stand-ins that let MBaseAccess run here: the MBase host on 127.0.0.1.
// Usage: dotnet run --project stubs [-- HOSTPORT]
using System.Threading;

namespace MBaseStubs
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int hostPort = args.Length > 0 ? int.Parse(args[0]) : 15000;
            new HostStub().Start(hostPort);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
