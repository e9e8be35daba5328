using Xunit;

namespace jalvaNex.Tests
{
    public class StartTests
    {
        // Past the logo, down to the start menu's Exit row, Z, then far more input than is read.
        const string ChooseExit = "300\n1 Down\n1\n1 Down\n1\n1 Down\n1\n1 Z\n5000\n";

        [Fact]
        public void ExitOnTheStartMenuEndsTheProgram()
        {
            var run = GameRun.Play(ChooseExit);
            Assert.Contains("cue: menu", run.Output);
            Assert.StartsWith("5000", run.Left.TrimStart());
        }

        [Fact]
        public void FrameRateShowsFromTheFirstFrame()
        {
            var run = GameRun.Play("120\n");
            Assert.StartsWith("frame 1: FPS: 60", run.Output);
        }
    }
}
