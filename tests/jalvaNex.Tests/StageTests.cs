using System.Text.RegularExpressions;
using Xunit;

namespace jalvaNex.Tests
{
    public class StageTests
    {
        // Past the logo, Start, Normal, down to the weapon menu's start row, Z; then fire while
        // sweeping along the bottom of the field.
        static string PlayOn(int frames)
        {
            string keys = "400\n5 Z\n20\n5 Z\n120\n5 Down\n10\n5 Down\n10\n5 Down\n10\n5 Z\n";
            for (int i = 0; i < frames / 120; i++)
                keys += "60 Z Down Left\n60 Z Down Right\n";
            return keys;
        }

        static int MaxStageScore(string output) =>
            Regex.Matches(output, @"ST_SCORE:(\d+)").Select(m => int.Parse(m.Groups[1].Value)).DefaultIfEmpty(0).Max();

        [Fact]
        public void StageThreePlaysToItsBossAndEndsThroughGameEnd()
        {
            // Idle at the end, so the last ship is lost whatever the seed.
            var run = GameRun.Play(PlayOn(15000) + "8000\n", "3\n0\n3\n");
            int loop = run.Output.IndexOf("cue: stage3 loop");
            int boss = run.Output.IndexOf("cue: stage3 boss loop");
            Assert.True(loop >= 0 && boss > loop, run.Output);
            Assert.True(MaxStageScore(run.Output) > 0);
            // A death with a credit left: back to the weapon menu with the menu music, replay saved.
            Assert.Contains("cue: menu", run.Output.Substring(boss));
            string replay = Assert.Single(Directory.GetFiles(Path.Combine(run.Folder, "rep"), "replay_*_st3.txt"));
            Assert.Equal(3, File.ReadAllBytes(replay)[1]);
        }

        [Fact]
        public void StageFivePlaysAndItsReplaySaysStageFive()
        {
            var run = GameRun.Play(PlayOn(9000), "1\n0\n5\n");
            Assert.Contains("cue: stage5 loop", run.Output);
            Assert.True(MaxStageScore(run.Output) > 0);
            string replay = Assert.Single(Directory.GetFiles(Path.Combine(run.Folder, "rep"), "replay_*_st5.txt"));
            Assert.Equal(5, File.ReadAllBytes(replay)[1]);
        }
    }
}
