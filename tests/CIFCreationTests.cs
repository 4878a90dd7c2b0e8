using MBaseAccess.Entity;
using Xunit;

namespace MBaseAccess.Tests
{
    [Collection("StandIns")]
    public class CIFCreationTests
    {
        private readonly StandIns standIns;

        public CIFCreationTests(StandIns standIns)
        {
            this.standIns = standIns;
        }

        private static CIFAccountResponse Send(CIFAccount cif, string transactionCode)
        {
            return MBasePOCSingleton.Instance.CIFCreation(cif, transactionCode, "TERM01", "REF0001", "MBUSER", "12", "20261213", "101500");
        }

        [Fact]
        public void UnknownCodeGivesNullAndSendsNothing()
        {
            standIns.Host.LastRequest = null;

            Assert.Null(Send(new CIFAccount(), "9999"));
            Assert.Null(standIns.Host.LastRequest);
        }
    }
}
