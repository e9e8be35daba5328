using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;
using Xunit;

namespace jalvaNex.Tests
{
    public class MenuTests
    {
        // Past the logo: Start, then Normal (Z) or Hard (Right, Z), then the fade to the weapon menu.
        const string ToWeaponMenu = "300\n1 Z\n10\n1 Z\n200\n";
        const string ToWeaponMenuHard = "300\n1 Z\n10\n1 Right\n10\n1 Z\n200\n";
        // Weapon menu: down to the start row, Z.
        const string StartRow = "1 Down\n1\n1 Down\n1\n1 Down\n1\n1 Z\n";

        static string[] Replays(string folder) =>
            Directory.GetFiles(Path.Combine(folder, "rep"), "replay_*");

        static int FirstFrame(string output, string pattern) =>
            int.Parse(Regex.Match(output, @"frame (\d+):[^\n]*" + pattern).Groups[1].Value);

        [Fact]
        public void NewGame_HardWithBoughtGun_DeathSpendsCreditSavesReplayAndRestartsStage()
        {
            // Hard, buy gun 1 (5000), start, idle until the 4th ship is lost, start again.
            string keys = ToWeaponMenuHard + "1 Right\n10\n1 Z\n10\n" + StartRow + "4500\n" + StartRow + "100\n";
            var run = GameRun.Play(keys, "3\n5000\n1\n");

            Assert.Contains("CAPITAL :0 STOCK:4 CREDIT:3  HP:100", run.Output);
            Assert.Contains("STOCK:0 CREDIT:2", run.Output);
            // Back in the weapon menu, the same stage starts again with the credit left.
            Assert.Contains("STOCK:4 CREDIT:2  HP:100", run.Output);
            Assert.Equal(2, Regex.Matches(run.Output, "cue: stage1 loop").Count);

            string[] reps = Replays(run.Folder);
            Assert.Single(reps);
            Assert.Matches(@"replay_\d{10}_st1\.txt$", reps[0]);
            byte[] b = File.ReadAllBytes(reps[0]);
            Assert.InRange(b[0], 0, 99);                                   // seed
            Assert.Equal(new byte[] { 1, 0, 1, 1, 0, 0 }, b[1..7]);        // stage, difficulty, hard, gun, arm, pod
        }

        [Fact]
        public void NewGame_NoCreditLeft_GameOverShowsLogoThenStartMenu()
        {
            // Idle until the last ship is lost, then press Z every other frame: the logo ignores it,
            // the start menu takes Start and Normal and opens the weapon menu.
            string keys = ToWeaponMenuHard + StartRow + "3700\n" + string.Concat(Enumerable.Repeat("1 Z\n1\n", 400));
            var run = GameRun.Play(keys, "0\n0\n1\n");

            Assert.Contains("STOCK:0 CREDIT:0", run.Output);
            var lines = run.Output.Split('\n');
            int last = Array.FindLastIndex(lines, l => l.Contains("SCORE"));
            int gone = int.Parse(Regex.Match(lines[last + 1], @"^frame (\d+): FPS").Groups[1].Value);
            int menu = Array.FindIndex(lines, last + 1, l => Regex.IsMatch(l, @"^frame \d+: 0 \|"));
            Assert.True(menu > last, "no weapon menu after the game over");
            Assert.Contains("cue: menu", lines[(last + 1)..menu]);
            // Logo (180 frames) and start menu: a start menu right away would open it ~125 frames on.
            int opened = int.Parse(Regex.Match(lines[menu], @"^frame (\d+)").Groups[1].Value);
            Assert.True(opened - gone > 220, $"weapon menu {opened}, HUD gone {gone}");
        }

        [Fact]
        public void Pause_FreezesPlay_RetrySpendsCredit_QuitAndEscapeEndTheRun_NothingSaved()
        {
            var plain = GameRun.Play(ToWeaponMenu + StartRow + "1000\n");
            int hit = FirstFrame(plain.Output, @"HP:(?!100 )");

            string keys = ToWeaponMenu + StartRow + "100\n"
                + "1 Space\n500\n1 Z\n100\n"                       // pause, Continue (501 frames frozen)
                + "1 Space\n10\n1 X\n900\n"                        // pause, X resumes (11 frozen)
                + "1 Space\n10\n1 Down\n10\n1 Z\n300\n"            // pause, Retry
                + StartRow + "100\n"
                + "1 Space\n10\n1 Down\n1\n1 Down\n10\n1 Z\n300\n" // pause, Quit
                + "1 Z\n10\n1 Z\n200\n" + StartRow + "100\n"
                + "1 Escape\n300\n";
            var run = GameRun.Play(keys);

            int pausedHit = FirstFrame(run.Output, @"HP:(?!100 )");
            Assert.InRange(pausedHit - hit, 512 - 2, 512 + 2);
            // The shown frame rate counts the paused frames with their time.
            Assert.All(run.Output.Split('\n').Where(l => l.StartsWith("frame ")), l => Assert.EndsWith("FPS: 60", l));
            // Retry spends a credit and goes back to the weapon menu; starting again shows it.
            Assert.Contains("STOCK:4 CREDIT:2  HP:100", run.Output);
            // Quit goes to the start menu: the new game reads def.txt again (3 credits).
            string afterRetry = run.Output.Substring(run.Output.IndexOf("CREDIT:2"));
            Assert.Contains("STOCK:4 CREDIT:3  HP:100", afterRetry);
            Assert.Equal(4, Regex.Matches(run.Output, "cue: menu").Count);
            // After Escape: the start menu, no weapon menu.
            string afterEscape = run.Output.Substring(run.Output.LastIndexOf("cue: menu"));
            Assert.DoesNotMatch(@"frame \d+: -?\d+ \|", afterEscape);
            Assert.Empty(Replays(run.Folder));
        }

        [Fact]
        public void Practice_StartsFromSubMenu_EndsInWeaponMenuWithShownGun()
        {
            string keys = ToWeaponMenu + "1 Right\n10\n1 X\n10\n1 Z\n300\n1 Escape\n300\n";
            var run = GameRun.Play(keys);

            Assert.Contains("|  LIMIT: 60.00 |", run.Output);
            Assert.DoesNotContain("cue: stage1 loop", run.Output);
            string after = run.Output.Substring(run.Output.LastIndexOf("LIMIT"));
            Assert.Matches(@"cue: menu\nframe \d+: 0 \| -5000 \| -5000 \|", after);
            Assert.Empty(Replays(run.Folder));
        }

        [Fact]
        public void F4_TogglesFullScreenOnEachPress()
        {
            // Held 4 frames counts once: three presses.
            GameRun.With("10\n4 F4\n1\n1 F4\n1\n1 F4\n5\n", GameRun.NewFolder(), () =>
            {
                using (Game1 game = new Game1())
                {
                    game.Run();
                    var gdm = (GraphicsDeviceManager)game.Services.GetService(typeof(IGraphicsDeviceManager));
                    Assert.True(gdm.IsFullScreen);
                }
            });
        }

        [Fact]
        public void KeyConfig_BindSave_ThenDefaultsSave_WriteConfigBytes()
        {
            const string ToConfig = "300\n1 Down\n1\n1 Z\n200\n";
            string bind = ToConfig + "5 Button5\n1\n" + string.Concat(Enumerable.Repeat("1 Down\n1\n", 5)) + "1 Z\n300\n";
            var run = GameRun.Play(bind);
            string config = Path.Combine(run.Folder, "conf/config.txt");
            Assert.Equal(new byte[] { 5, 7, 2, 6, 9 }, File.ReadAllBytes(config));
            Assert.Equal(2, Regex.Matches(run.Output, "cue: menu").Count);   // back to the start menu

            // Load (row 6), Defaults (row 7), Save (row 5).
            string defaults = ToConfig + string.Concat(Enumerable.Repeat("1 Down\n1\n", 6)) + "1 Z\n1\n1 Down\n1\n1 Z\n1\n1 Up\n1\n1 Up\n1\n1 Z\n300\n";
            GameRun.Play(defaults, folder: run.Folder);
            Assert.Equal(new byte[] { 3, 7, 2, 6, 9 }, File.ReadAllBytes(config));
        }
    }
}
