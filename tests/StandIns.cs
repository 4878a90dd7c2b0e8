using MBaseStubs;
using System;
using System.Configuration;
using Xunit;

namespace MBaseAccess.Tests
{
    /// <summary>
    /// Starts the stand-ins once, on the ports that App.config names, for every test in the collection.
    /// </summary>
    public sealed class StandIns : IDisposable
    {
        public int HostPort { get; } = Convert.ToInt32(ConfigurationManager.AppSettings["ServerPort"]);
        public HostStub Host { get; } = new HostStub();

        public StandIns()
        {
            Host.Start(HostPort);
        }

        public void Dispose()
        {
            Host.Stop();
        }
    }

    [CollectionDefinition("StandIns")]
    public sealed class StandInsCollection : ICollectionFixture<StandIns>
    {
    }
}
