using System.Text.RegularExpressions;
using Xunit;

namespace jalvaNex.Tests
{
    public class SlotWeaponTests
    {
        // Start, Normal; in the weapon menu each slot steps Right to id 1 (gun once: GUN_02 5000,
        // arm twice past id 4: ARM_02 10000, pod once: POD_02 5000), buys and equips it; starts.
        const string Buy = "Z\n10\nZ\n150\n5 Right\n5\nZ\n5\nDown\n5\nRight\n5\nRight\n5\nZ\n5\nDown\n5\nRight\n5\nZ\n5\nDown\n5\nZ\n300\n";
        // To the top right corner, under the first enemy of stage 1.
        const string Corner = "5\n70 Right\n30 Up\n";

        [Fact]
        public void SlotWeaponsAreBoughtAndEachOnesShotsHit()
        {
            // Three runs with the same purchases, one weapon fired in each; Escape ends a run.
            string keys = "600\n"
                + Buy + "1\n" + Corner + "40\n300 Z\n1 Escape\n300\n"    // gun: Z
                + Buy + "X\n" + Corner + "40\n300 Z\n1 Escape\n300\n"    // arm: X, then Z
                + Buy + "1\n" + Corner + "240\n1 C\n15\n1 C\n15\n1 C\n15\n1 C\n29\n80 Left\n80 Down\n"; // pod: C, then out of aim
            string[] runs = GameRun.Play(keys, "3\n999999\n1\n").Output.Split("cue: menu").Skip(1).ToArray();
            Assert.Equal(3, runs.Length);
            string[] sp = { "100", "100", "0" };   // only the pod spends SP, 25% a shot
            for (int i = 0; i < 3; i++)
            {
                Assert.Matches(@"-5000 \| 994999[\s\S]*-10000 \| 984999[\s\S]*-5000 \| 979999", runs[i]);
                Assert.Equal("979999", Regex.Match(runs[i], @"CAPITAL :(\d+)").Groups[1].Value);
                // The first score comes at full HP: the shots hit before the ship was hit.
                Match hit = Regex.Match(runs[i], @"ST_SCORE:[1-9]\d* CAPITAL :\d+ STOCK:\d+ CREDIT:\d+  HP:(\d+) SP:(\d+)%");
                Assert.True(hit.Success, runs[i]);
                Assert.Equal("100", hit.Groups[1].Value);
                Assert.Equal(sp[i], hit.Groups[2].Value);
            }
        }
    }
}
