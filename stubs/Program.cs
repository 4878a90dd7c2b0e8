// Starts the stand-ins that let MBaseAccess run here, on 127.0.0.1: the MBase host and SQL Server.
// Usage: dotnet run --project stubs [-- HOSTPORT [SQLPORT]]
using System.Threading;

namespace MBaseStubs
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int hostPort = args.Length > 0 ? int.Parse(args[0]) : 15000;
            int sqlPort = args.Length > 1 ? int.Parse(args[1]) : 14330;
            new HostStub().Start(hostPort);
            new SqlServerStub().Start(sqlPort);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
