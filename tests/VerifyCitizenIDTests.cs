using MBaseAccess.Entity;
using Xunit;

namespace MBaseAccess.Tests
{
    /// <summary>
    /// Tests in one xUnit collection share a single StandIns instance and do not run in parallel,
    /// so stopping the host here cannot disturb another test.
    /// </summary>
    [Collection("StandIns")]
    public class VerifyCitizenIDTests
    {
        private readonly StandIns standIns;
        private readonly MBaseMessage message = new MBaseMessage { Header = new MBaseMessageHeader() };

        public VerifyCitizenIDTests(StandIns standIns)
        {
            this.standIns = standIns;
        }

        [Fact]
        public void ReachableHostGivesAnEmptyResponse()
        {
            Assert.NotNull(MBasePOCSingleton.Instance.VerifyCitizenID(new VerifyCitizenID(), message));
        }

        [Fact]
        public void NullInputGivesNull()
        {
            Assert.Null(MBasePOCSingleton.Instance.VerifyCitizenID(null, message));
        }

        [Fact]
        public void NoListenerGivesNull()
        {
            // The host is restarted in a finally block even when the assertion fails, so later
            // tests still find it listening.
            standIns.WhileHostIsDown(() => Assert.Null(MBasePOCSingleton.Instance.VerifyCitizenID(new VerifyCitizenID(), message)));
        }
    }
}
