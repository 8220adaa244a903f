using Xunit;

namespace Tests
{
    public class HostTests
    {
        // The start: the parts load (Initialize runs), a typed command runs, the drawing is saved.
        [Fact]
        public void StartLoadsThePartsRunsACommandAndSaves()
        {
            HostRun run = HostRun.Run("__getlabels\n");

            Assert.Contains("Created alignment style:'Depth To Invert'", run.Output);
            Assert.Contains("\n Expression Name : Station\n Expression String : {Station Value}", run.Output);
            Assert.Contains("\n Expression Name : Half Elevation\n Expression String : {Elevation}/2", run.Output);
            Assert.Single(run.OfType("AlignmentStyle"));
        }
    }
}
