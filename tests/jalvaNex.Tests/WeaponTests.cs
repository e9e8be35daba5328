using System.Text.RegularExpressions;
using Xunit;

namespace jalvaNex.Tests
{
    public class WeaponTests
    {
        // Past the logo, Start, Normal; in the weapon menu to the arm row, steps Left/Right to the
        // arm, buys and equips it with Z, starts; in play X selects the arm, then fire.
        static string BuyArmAndFire(string step, int steps, string fire)
        {
            string keys = "600\nZ\n10\nZ\n150\nDown\n5\n";
            for (int i = 0; i < steps; i++)
                keys += step + "\n5\n";
            return keys + "Z\n5\nDown\n5\nDown\n5\nZ\n300\nX\n5\n" + fire;
        }

        // The first HUD line that scores must still show full HP: the arm's shots hit before the
        // ship was rammed by anything.
        static void AssertBoughtAndHit(string output, int capitalLeft)
        {
            Match first = Regex.Match(output, @"CAPITAL :(\d+) STOCK:\d+ CREDIT:\d+  HP:(\d+)", RegexOptions.None);
            Assert.Equal(capitalLeft, int.Parse(first.Groups[1].Value));
            Match hit = Regex.Match(output, @"ST_SCORE:[1-9]\d* CAPITAL :\d+ STOCK:\d+ CREDIT:\d+  HP:(\d+)");
            Assert.True(hit.Success, output);
            Assert.Equal("100", hit.Groups[1].Value);
        }

        [Fact]
        public void MissingArmsAreBoughtAndTheirShotsHit()
        {
            const string rich = "3\n999999\n1\n";
            string hold = "50 Z Right\n1200 Z\n";
            string swing = "50 Right\n40 Up\n" + string.Concat(Enumerable.Repeat("30 Z\n30\n", 20));
            AssertBoughtAndHit(GameRun.Play(BuyArmAndFire("Right", 1, hold), rich).Output, 994999);   // ARM_05
            AssertBoughtAndHit(GameRun.Play(BuyArmAndFire("Left", 3, hold), rich).Output, 954999);    // ARM_08
            AssertBoughtAndHit(GameRun.Play(BuyArmAndFire("Right", 5, swing), rich).Output, 974999);  // ARM_15
        }
    }
}
