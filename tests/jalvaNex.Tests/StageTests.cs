using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;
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

        // Stage 1's enemy bullets, hit by the ship's body at the origin once the stage plays: with
        // one bullet touched and one 3 away, and with two touched.
        class BodyHits : GameComponent
        {
            public int Apart = -1, Together = -1;
            public BodyHits(Game game) : base(game) { }

            enemy_01_shot_01 Hit(params float[] xs)
            {
                var pool = new enemy_01_shot_01(Game, (EYE_STATE)GameRun.Field(Game, "eye_state"), (All_effect)GameRun.Field(Game, "all_e"), 0);
                pool.Initialize();
                foreach (float x in xs)
                    pool.set_obj(new Vector3(x, 0, 0), Vector3.Zero, 2);
                pool.hit_check_damage(Vector3.Zero, new Vector4(1, 0, 0, 1), 100);
                return pool;
            }

            public override void Update(GameTime gameTime)
            {
                if (Apart >= 0 || GameRun.Field(Game, "stage") == null)
                    return;
                enemy_01_shot_01 apart = Hit(0, 3);
                apart.Update(gameTime);     // a bullet whose HP fell below 0 bursts here
                Apart = apart.get_max();
                Together = Hit(0, 0).get_max();
            }
        }

        [Fact]
        public void ABodyHitDestroysTheBulletsItTouchesAndNoOther()
        {
            BodyHits hits = null;
            GameRun.With(PlayOn(0) + "100\n", GameRun.NewFolder(), () =>
            {
                using (Game1 game = new Game1())
                {
                    game.Components.Add(hits = new BodyHits(game));
                    game.Run();
                }
            });
            Assert.Equal(1, hits.Apart);
            Assert.Equal(0, hits.Together);
        }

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
