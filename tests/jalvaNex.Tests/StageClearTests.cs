using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;
using Xunit;

namespace jalvaNex.Tests
{
    public class StageClearTests
    {
        static string Example(string name, [CallerFilePath] string here = "")
        {
            return File.ReadAllText(Path.Combine(Path.GetDirectoryName(here), "..", "..", "examples", name));
        }

        // Capital shown in the last HUD line before the given output position.
        static string CapitalBefore(string output, int end)
        {
            MatchCollection m = Regex.Matches(output.Substring(0, end), @"CAPITAL :(\d+)");
            return m[m.Count - 1].Groups[1].Value;
        }

        // examples/stage_clear.keys: strong weapons bought with a large capital, stage 1 played
        // to its boss's death, then the start row of the weapon menu starts the next stage.
        [Fact]
        public void BeatingTheStage1BossSavesTheReplayAndLeadsToStage2()
        {
            var run = GameRun.Play(Example("stage_clear.keys"), "3\n10000000\n1\n");
            string o = run.Output;

            int boss = o.IndexOf("cue: stage1 boss loop");
            int menu = o.IndexOf("cue: menu", boss + 1);
            int next = o.IndexOf("cue: stage2 loop", menu + 1);
            Assert.True(boss > 0 && menu > boss && next > menu, o.Substring(Math.Max(0, o.Length - 2000)));

            string[] reps = Directory.GetFiles(Path.Combine(run.Folder, "rep"), "replay_*");
            Assert.Single(reps);
            Assert.Matches(@"^replay_\d{10}_st1\.txt$", Path.GetFileName(reps[0]));

            // The money earned in stage 1 is still there when stage 2 starts.
            int stage2Hud = o.IndexOf("CAPITAL", menu);
            Assert.Equal(CapitalBefore(o, menu), Regex.Match(o.Substring(stage2Hud), @"CAPITAL :(\d+)").Groups[1].Value);
            Assert.True(long.Parse(CapitalBefore(o, menu)) > 10000000 - 185000);
        }
    
        // Ends the stage running in Game1 the way a beaten stage-6 boss does (change_flg 99), once.
        class BossBeaten : GameComponent
        {
            int frames;
            public BossBeaten(Game game) : base(game) { }
            public override void Update(GameTime gameTime)
            {
                object stage = typeof(Game1).GetField("stage", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game);
                if (stage != null && ++frames == 120)
                    stage.GetType().GetField("change_flg").SetValue(stage, 99);
            }
        }

        // No key script outlasts the stage 6 boss for every seed (see README), so the boss's
        // death is stood in for; what follows is the game's own: replay, ending, logo, start menu.
        [Fact]
        public void StageSixClearShowsTheEndingThenTheLogoAndStartMenu()
        {
            const string exit = "1 Down\n1\n1 Down\n1\n1 Down\n1\n1 Z\n";
            // Exit is tried while the ending runs (ignored), then again on the start menu.
            string keys = "300\n1 Z\n10\n1 Z\n200\n1 Down\n1\n1 Down\n1\n1 Down\n1\n1 Z\n300 Z\n600\n"
                + exit + "2000\n" + exit + "5000\n";
            var run = GameRun.With(keys, GameRun.NewFolder("3\n0\n6\n"), () =>
            {
                using (Game1 game = new Game1())
                {
                    game.Components.Add(new BossBeaten(game));
                    game.Run();
                }
            });
            Assert.StartsWith("5000", run.Left);
            Assert.Equal(2, Regex.Matches(run.Output, "cue: menu").Count);
            Assert.Single(Directory.GetFiles(Path.Combine(run.Folder, "rep"), "replay_*_st6.txt"));
        }
}
}
