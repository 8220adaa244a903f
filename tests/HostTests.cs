using Xunit;

namespace Tests
{
    public class HostTests
    {
        [Fact]
        public void StartLoadsThePartsRunsACommandAndSaves()
        {
            HostRun run = HostRun.Run("__getlabels\n");

            Assert.Contains("Created alignment style:'Depth To Invert'", run.Output);
            Assert.Contains("Expression Name : Station", run.Output);
            Assert.Single(run.OfType("AlignmentStyle"));
        }
    }
}
