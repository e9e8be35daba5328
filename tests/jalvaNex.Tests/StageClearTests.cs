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
    
        // Stands in for the hits on the stage 6 boss, once it can take damage: HP just above half
        // in phase one, 1 in phase two. The ship's shots, the phase change, the death and the
        // stage's end are the game's own.
        class BossWorn : GameComponent
        {
            public BossWorn(Game game) : base(game) { }
            public override void Update(GameTime gameTime)
            {
                if (GameRun.Field(GameRun.Field(Game, "stage"), "boss") is not object boss)
                    return;
                var objects = (BOSS01Object[])GameRun.Field(boss, "gameObjects");
                if (objects[0].dead_timer == 0 && objects[0].dead_flg == 0 && objects[0].HP > 25010)
                    objects[0].HP = 25010;
                if (objects[0].dead_timer == 0 && objects[0].dead_flg == 2 && objects[0].HP > 1)
                    objects[0].HP = 1;
            }
        }

        // Keys as a player who watches the screen gives them: the given ones, then a weave along
        // the bottom firing Z and C until the ending shows (the boss's seeded attacks make its
        // time vary by thousands of frames), Exit there, Exit again on the start menu, then 5000
        // idle frames. Ends after 12000 weave frames if the ending never comes.
        class Player : TextReader
        {
            const string exit = "1 Down\n1\n1 Down\n1\n1 Down\n1\n1 Z";
            readonly Queue<string> lines;
            public Game Game;
            int weave, state;
            public Player(string keys) { lines = new Queue<string>(keys.Split('\n')); }

            public override string ReadLine()
            {
                object menu = GameRun.Field(Game, "menu");
                if (lines.Count == 0 && state == 0 && menu == GameRun.Field(Game, "end"))
                    Press(1, "100\n" + exit);
                if (lines.Count == 0 && state == 1 && menu == GameRun.Field(Game, "start"))
                    Press(2, "100\n" + exit + "\n5000");
                if (lines.Count > 0)
                    return lines.Dequeue();
                if (state == 0 && weave < 60)
                    return ++weave % 2 == 0 ? "200 Z C Down Left" : "200 Z C Down Right";
                return state == 1 ? "10" : null;
            }

            void Press(int next, string keys)
            {
                state = next;
                foreach (string l in keys.Split('\n'))
                    lines.Enqueue(l);
            }

            public override string ReadToEnd() => string.Join("\n", lines);
        }

        [Fact]
        public void StageSixClearShowsTheEndingThenTheLogoAndStartMenu()
        {
            // The loadout that stage_clear.keys buys, the gun kept.
            string buy = Example("stage_clear.keys");
            var player = new Player(buy.Substring(0, buy.IndexOf("1 X")));
            var run = GameRun.With(player, GameRun.NewFolder("9\n10000000\n6\n"), () =>
            {
                using (Game1 game = new Game1())
                {
                    player.Game = game;
                    game.Components.Add(new BossWorn(game));
                    game.Run();
                }
            });
            // Exit in the ending is ignored; on the start menu it ends the program.
            Assert.StartsWith("5000", run.Left);
            Assert.Equal(2, Regex.Matches(run.Output, "cue: menu").Count);
            Assert.Single(Directory.GetFiles(Path.Combine(run.Folder, "rep"), "replay_*_st6.txt"));
        }
}
}
