using System.Text.RegularExpressions;
using Xunit;

namespace jalvaNex.Tests
{
    public class ReplayTests
    {
        // Start, Normal, weapon menu start row, then stage 1 with Z held until the fourth ship is
        // lost and a credit is spent (any seed: about 5000 frames); the run is saved on its end.
        const string LiveRun = "300\n1 Z\n10\n1 Z\n200\n1 Down\n1\n1 Down\n1\n1 Down\n1\n1 Z\n5700 Z\n200\n";

        // Start menu row 2 (Replay) with Z, from the start menu's first row.
        const string OpenReplayMenu = "1 Down\n1\n1 Down\n1\n1 Z\n200\n";

        // From the start menu: Exit, then more input than is read.
        const string ExitThenMore = "1 Down\n1\n1 Down\n1\n1 Down\n1\n1 Z\n5000\n";

        static string LastStageScore(string output)
        {
            var m = Regex.Matches(output, @"ST_SCORE:(-?\d+)");
            Assert.NotEmpty(m);
            return m[m.Count - 1].Groups[1].Value;
        }

        [Fact]
        public void ReplayMenuListsAndPlaysTheSavedRun()
        {
            string folder = GameRun.NewFolder();
            var live = GameRun.Play(LiveRun, folder: folder);
            string[] saved = Directory.GetFiles(Path.Combine(folder, "rep"), "replay_*_st1.txt");
            Assert.Single(saved);
            string score = LastStageScore(live.Output);

            // Replay menu: Left to arena stage 6 (none), Right back to stage 1, X to the start
            // menu; open it again and Z plays the replay, which returns to the start menu.
            var play = GameRun.Play("300\n" + OpenReplayMenu + "1 Left\n1\n1 Right\n1\n1 X\n200\n"
                + OpenReplayMenu + "1 Z\n6000\n" + ExitThenMore, folder: folder);
            Assert.Contains("ARENA_STAGE : 6 | NOT FOUND REPLAY", play.Output);
            string listed = "STAGE : 1 | name : " + Path.GetFileName(saved[0]) + " | point : " + score + " | [>";
            // Listed on the first scan, after Right, and on the second visit.
            Assert.Equal(3, Regex.Matches(play.Output, Regex.Escape(listed)).Count);
            Assert.Contains("cue: stage1 loop", play.Output);
            Assert.Equal(score, LastStageScore(play.Output));
            Assert.StartsWith("5000", play.Left.TrimStart());
        }

        [Fact]
        public void IdleStartMenuPlaysTheShippedDemo()
        {
            string folder = GameRun.NewFolder();
            // Score recorded in the demo: after the seed/stage/weapon bytes and the key buffer,
            // a length byte and the stage score.
            byte[] rep = File.ReadAllBytes(Path.Combine(folder, "rep/auto/auto_rep_0.txt"));
            string score = BitConverter.ToInt32(rep, 7 + 144000 + 1).ToString();

            var run = GameRun.Play("300\n6200\n8000\n" + ExitThenMore, folder: folder);
            Assert.Contains("cue: stage1 loop", run.Output);
            Assert.Equal(score, LastStageScore(run.Output));
            Assert.StartsWith("5000", run.Left.TrimStart());
        }
    }
}
