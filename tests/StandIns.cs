using MBaseStubs;
using Microsoft.Data.SqlClient;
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
            string dataSource = new SqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings["MBase"].ConnectionString).DataSource;
            new SqlServerStub().Start(Convert.ToInt32(dataSource.Split(',')[1]));
        }

        /// <summary>
        /// Runs the action with the host stand-in stopped, and starts it again after.
        /// </summary>
        public void WhileHostIsDown(Action action)
        {
            Host.Stop();
            try
            {
                action();
            }
            finally
            {
                Host.Start(HostPort);
            }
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
