using System.Collections.Generic;
using Xunit;

namespace jalvaNex.Tests
{
    public class ArenaTests
    {
        // examples/arena_st1.keys, built here one line per frame. It holds for every seed (0..99).
        static string Stage1ArenaThenWeaponMenu()
        {
            var f = new List<string>();
            void Add(int n, string keys = "") { for (int i = 0; i < n; i++) f.Add(keys); }
            void Press(string key, int gap) { Add(1, key); Add(gap); }

            // Start, Normal; weapon menu: keep the gun, buy ARM_04 (7 x Right) and POD_05 (4 x Right), start.
            Add(300); Press("Z", 200); Press("Z", 200);
            Press("Down", 3);
            for (int i = 0; i < 7; i++) Press("Right", 2);
            Press("Z", 3); Press("Down", 3);
            for (int i = 0; i < 4; i++) Press("Right", 2);
            Press("Z", 3); Press("Down", 3);
            Press("Z", 1);

            // Stage 1: select the arm, fire, sweep the bottom edge until the arena (5147 frames).
            int end = f.Count + 5147;
            Add(400); Press("X", 1); Add(400, "Z"); Add(80, "Z Down"); Add(70, "Z Right");
            for (int i = 0; f.Count < end; i++) Add(140, i % 2 == 0 ? "Z Left" : "Z Right");
            f.RemoveRange(end, f.Count - end);

            // Arena: keep sweeping 180 frames, then homing pods (C) and a boost every 2nd frame.
            Add(70, "Z Right"); Add(110, "Z Left");
            for (int i = 0; i < 2020; i++)
            {
                string dir = (i < 35 || (i - 35) / 70 % 2 == 1) ? "Right" : "Left";
                f.Add(dir + (i % 2 == 0 ? " LeftShift" : "") + " Z C");
            }

            // Pause, Retry: a cleared stage goes back to the weapon menu. Pod row, 2 x Right.
            Press("Space", 10); Press("Down", 10); Press("Z", 400);
            Press("Down", 5); Press("Down", 5); Press("Right", 5); Press("Right", 30);
            return string.Join("\n", f) + "\n";
        }

        [Fact]
        public void ClearingTheStage1ArenaShowsANewPodInTheWeaponMenu()
        {
            var run = GameRun.Play(Stage1ArenaThenWeaponMenu(), "3\n100000\n1\n");
            Assert.Contains("LIMIT:", run.Output);
            // From the bought POD_05, two steps right reach POD_11 (25000), released by the arena;
            // without it they reach POD_18 (30000).
            string[] lines = run.Output.TrimEnd().Split('\n');
            Assert.Contains("| -25000 |", lines[lines.Length - 1]);
        }
    }
}
