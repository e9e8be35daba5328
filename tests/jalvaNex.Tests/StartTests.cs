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
        public void FrameRateShowsFromTheFirstFrameOverMenusAndPlay()
        {
            // Start, Normal, the weapon menu's start row, then play.
            var run = GameRun.Play("300\n1 Z\n10\n1 Z\n200\n1 Down\n1\n1 Down\n1\n1 Down\n1\n1 Z\n600 Z\n");
            Assert.StartsWith("frame 1: FPS: 60", run.Output);
            var frames = run.Output.Split('\n').Where(l => l.StartsWith("frame ")).ToList();
            Assert.Contains(frames, l => l.Contains("SCORE"));
            Assert.All(frames, l => Assert.EndsWith("| FPS: 60", "| " + l.Substring(l.IndexOf(": ") + 2)));
        }
    }
}
