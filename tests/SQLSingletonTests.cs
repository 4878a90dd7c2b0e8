/*
 * Checks that SQLSingleton tells an empty result apart from a failure. The DataTable overload
 * succeeds with no rows for an unknown code, the DataRow overload gives false and a null row, and
 * an unknown procedure gives false with a message naming it.
 */
using SQLDataAccess;
using System.Data;
using Xunit;

namespace MBaseAccess.Tests
{
    [Collection("StandIns")]
    public class SQLSingletonTests
    {
        [Fact]
        public void EmptyResultAndFailedQueryAreTold()
        {
            DataTable dt;
            DataRow row;
            string message;

            Assert.True(SQLSingleton.Instance.ExecuteSql("exec mbase_getTransaction '9999'", out dt, out message));
            Assert.Empty(dt.Rows);
            Assert.False(SQLSingleton.Instance.ExecuteSql("exec mbase_getTransaction '9999'", out row, out message));
            Assert.Null(row);

            Assert.False(SQLSingleton.Instance.ExecuteSql("exec mbase_noSuchProcedure", out dt, out message));
            Assert.Contains("mbase_noSuchProcedure", message);
        }
    }
}
