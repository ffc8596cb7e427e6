/*
 * Runs the mod end to end through the console host and checks what it prints. Each test builds a
 * session of host commands (spawn, key, click, drag, wait, screen, scene) and runs it in a new
 * GameHost process. It then looks for the UI rows that "screen" prints as "left top width height
 * what", or for the object lines from "scene". Lines picks out rows by a fragment, and when the
 * same row appears once per snapshot, indexing it selects the snapshot, in the order the session
 * took them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace GBCouchTest.Tests
{
    /// <summary>
    /// Each test starts GameHost afresh (the mod keeps static state), feeds it a session and reads
    /// what it prints. Clicks go to screen points: the 640x480 panel's corner is at (640, 300).
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Screen points of the four tab buttons, which sit in one row 124 apart; they are written
        /// as whole commands so they can go straight into a session.
        /// </summary>
        const string ControlsTab = "click 710 349", TrollsTab = "click 834 349", PlayersTab = "click 958 349", VerifyTab = "click 1082 349";
        const string Away = "click 100 100";

        /// <summary>
        /// Writes the whole session and closes standard input, so the host's ReadLine loop reaches
        /// end of input and the process exits after the last command.
        /// </summary>
        static string Run(params string[] session)
        {
            var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "GameHost.dll"));
            using (Process host = Process.Start(start))
            {
                host.StandardInput.Write(string.Join("\n", session) + "\n");
                host.StandardInput.Close();
                // Output is read to the end before WaitForExit, because a host blocked on a full
                // output pipe would never exit.
                string output = host.StandardOutput.ReadToEnd();
                host.WaitForExit();
                return output;
            }
        }

        /// <summary>
        /// The printed lines that hold part, in the order printed.
        /// </summary>
        static string[] Lines(string output, string part) => output.Split('\n').Where(l => l.Contains(part)).ToArray();

        [Fact]
        public void J1_LoaderFindsTheModAndItSaysReady()
        {
            // An empty session only loads and initializes the mod, so the ready message must be
            // the first thing printed.
            Assert.StartsWith("[GBCouchTest] ready. Press F2 to open the test menu.", Run());
        }

        [Fact]
        public void J2_F2OpensTheMenuBuiltOnceAndF2OrEscCloseIt()
        {
            // The panel is printed only in the first and fourth snapshots, because "screen" skips
            // inactive objects. That accounts for the count of 2, and the single "UI built" line
            // shows that reopening the menu does not rebuild it.
            string o = Run("key F2", "screen", "key F2", "screen", "key F2", "key ESCAPE", "screen", "key F2", VerifyTab, "screen");
            Assert.Single(Lines(o, "UI built: canvas ok, text=TMP"));
            Assert.Equal(2, Lines(o, "640 300 640 480 image").Length);
            Assert.Contains("652 305 250 20 text \"GBCOUCHPLUS v1.0.0\" RGBA(1.00, 1.00, 1.00, 1.00)", o);
            Assert.Contains("text \"canvas ok, text=TMP\"", o);
            Assert.Contains("652 336 116 26 text \"[ Controls ]\"", o);
            Assert.Contains("text \"[PASS] Menu opens and closes with F2\"", o);
        }

        [Fact]
        public void J3_ATabClickRebuildsThePanelAndTheHoveredButtonLightsUp()
        {
            string o = Run("key F2", PlayersTab, "screen", TrollsTab, "screen");
            Assert.Contains("900 336 116 26 text \"[ Players ]\"", o);
            Assert.Contains("900 336 116 26 image RGBA(0.45, 0.45, 0.55, 1.00)", o);
            Assert.Contains("652 336 116 26 image RGBA(0.28, 0.28, 0.33, 1.00)", o);
            // The same label position is printed in both snapshots. The first shows the unselected
            // "Trolls" and the second shows the bracketed selected form.
            string[] trolls = Lines(o, "776 336 116 26 text");
            Assert.Contains("text \"Trolls\"", trolls[0]);
            Assert.Contains("text \"[ Trolls ]\"", trolls[1]);
            Assert.Contains("text \"Target: (none - Rescan in Players)\"", o);
        }

        [Fact]
        public void J4_ControlsTogglesSlidersAndModeWork()
        {
            string o = Run("key F2", "click 700 383", "drag 670 460 940 460", "drag 670 508 1300 508",
                           "click 1077 547", "screen", "click 1117 547", "click 1117 547", "screen", VerifyTab, "screen");
            Assert.Contains("text \"Toggle A (announce on flip)  [ON]\"", o);
            Assert.Contains("text \"Toggle B (dummy)  [OFF]\"", o);
            Assert.Contains("1130 438 90 22 text \"5.0\"", o);
            Assert.Contains("1130 486 90 22 text \"100.0\"", o);
            // The first snapshot follows one click on the mode control and the second follows two
            // more, so the order of the matches gives the order of the modes.
            string[] mode = Lines(o, "830 534 220 26 text");
            Assert.Contains("\"[Drama]\"", mode[0]);
            Assert.Contains("\"[Chaos]\"", mode[1]);
            Assert.Contains("text \"A=True\"", o);
            Assert.Contains("text \"B=100\"", o);
            Assert.Contains("text \"[PASS] Cycle-dropdown changes selection\"", o);
            Assert.Contains("1040 476 220 22 text \"Chaos\"", o);
        }

        [Fact]
        public void J5_PlayersListsSortedCandidatesWithColoursAndSelectsTheTarget()
        {
            // The three trailing numbers become the renderer colour, so PlayerID:0 is red and
            // PlayerID:1 is blue. With ten more Actors and Big Guy, whose spawn comes after the
            // menu opens, that makes 13 candidates. The Tree is left out.
            var session = new[] { "spawn Actor [PlayerID:1, GangID:1] 0 0 1", "spawn Actor [PlayerID:0, GangID:0] 1 0 0", "spawn Tree 0 1 0" }
                .Concat(Enumerable.Range(2, 10).Select(i => "spawn Actor [PlayerID:" + i + ", GangID:0]"))
                .Concat(new[] { "key F2", "spawn Big Guy", PlayersTab, "click 700 383", "screen",
                                "click 1100 449", Away, "screen", "click 1100 749", "key TAB", "key TAB", "screen", VerifyTab, "screen" });
            string o = Run(session.ToArray());
            Assert.Contains("text \"13 candidates | TAB cycles target\"", o);
            Assert.DoesNotContain("Tree", o.Substring(o.IndexOf("UI built")));
            Assert.Equal(3 * 12, Lines(o, "text \"select\"").Length);  // three screens of 12 rows
            Assert.Contains("660 407 24 24 image RGBA(1.00, 0.00, 0.00, 1.00)", o);
            Assert.Contains("692 406 330 26 text \"Actor [PlayerID:0, GangID:0]\"", o);
            Assert.Contains("692 436 330 26 text \"Actor [PlayerID:1, GangID:1]\"", o);
            Assert.Contains("692 466 330 26 text \"Actor [PlayerID:2, GangID:0] (placeholder)\"", o);
            Assert.Contains("660 467 24 24 image RGBA(1.00, 1.00, 0.00, 1.00)", o);
            const string orange = "RGBA(0.80, 0.60, 0.20, 1.00)";
            // In the last three snapshots this row is orange in the second only, and the top row
            // is orange in the third, after TAB has moved the target.
            Assert.DoesNotContain(orange, Lines(o, "1040 436 120 26 image")[0]);
            Assert.Contains(orange, Lines(o, "1040 436 120 26 image")[1]);
            Assert.Contains(orange, Lines(o, "1040 406 120 26 image")[2]);
            Assert.Contains("text \"[PASS] Player color rows render and select\"", o);
        }

        [Fact]
        public void J6_TheSelfIsFrozenWhileTheMenuIsOpenAndReleasedOnClose()
        {
            string o = Run("spawn Actor [PlayerID:0, GangID:0]", "spawn Keyboard Beast", "key F2", "scene", "key ESCAPE", "scene", "key F2", VerifyTab, "screen");
            string[] self = Lines(o, "Keyboard Beast");
            // The first scene is taken with the menu open and the second after ESCAPE. The other
            // Actor must stay untouched in both.
            Assert.Contains("kinematic=True mass=1 velocity=(0.00, 0.00, 0.00) animator=0", self[0]);
            Assert.Contains("kinematic=False mass=1 velocity=(0.00, 0.00, 0.00) animator=1", self[1]);
            Assert.All(Lines(o, "Actor [PlayerID:0"), l => Assert.Contains("kinematic=False mass=1 velocity=(0.00, 0.00, 0.00) animator=1", l));
            Assert.Contains("text \"released on close\"", o);

            // "wait 6" runs 360 frames, moving Time.time 6 s on, which is past the 5 s that the
            // self search allows.
            string none = Run("key F2", "wait 6", VerifyTab, "screen");
            Assert.Contains("text \"[    ] Freeze engages on you while menu open\"", none);
            Assert.Contains("text \"no self found in 5s (expected pre-recon)\"", none);
        }

        [Fact]
        public void J7_VerifyRowsFlipByHandAndRunTestsLeavesTheSelfFreeOnClose()
        {
            string o = Run("spawn Actor [PlayerID:0, GangID:0]", "key F2", VerifyTab, "click 700 435", "click 860 705", "screen", "key F2", "scene");
            // The Verify tab shows eleven rows, and each one is either passed or blank.
            Assert.Equal(11, Lines(o, "text \"[PASS] ").Length + Lines(o, "text \"[    ] ").Length);
            Assert.Contains("text \"[PASS] Toggle flips and holds state\"", o);
            Assert.Contains("text \"[    ] Slider moves and applies value\"", o);
            Assert.Contains("1040 528 220 22 text \"1 candidates\"", o);
            Assert.Contains("1040 554 220 22 text \"Actor [PlayerID:0, GangID:0]\"", o);
            Assert.Contains("1040 580 220 22 text \"velocity pinned\"", o);
            Assert.Contains("1040 606 220 22 text \"released\"", o);
            Assert.Contains("text \"[PASS] Freeze releases on menu close\"", o);
            Assert.Contains("kinematic=False mass=1 velocity=(0.00, 0.00, 0.00) animator=1", Lines(o, "Actor [PlayerID:0, GangID:0] active")[0]);
        }

        [Fact]
        public void J8_TrollsActOnTheSelectedTarget()
        {
            // Player 1 is selected, then 740 473 and 740 443 are clicked twice each to turn the
            // effects on and off. The slider is dragged past its right end, and the four buttons
            // at y 607 are clicked once each.
            string o = Run("spawn Actor [PlayerID:0, GangID:0] 1 0 0", "spawn Actor [PlayerID:1, GangID:1] 0 0 1", "key F2", PlayersTab, "click 1100 449", TrollsTab,
                           "click 740 473", "click 740 443", "drag 670 520 1300 520", "scene", "click 740 473", "click 740 443", "scene",
                           "click 720 607", "click 850 607", "click 980 607", "click 1125 607", "scene", "screen", "click 740 413", "scene");
            string[] target = Lines(o, "Actor [PlayerID:1, GangID:1] active");
            // Tick multiplies mass 1 by 5, and Scale at its top of 2 doubles the own scale of 1.
            // Slippery zeroes both friction values.
            Assert.Contains("scale=(2.00, 2.00, 2.00) kinematic=False mass=5 ", target[0]);
            Assert.Contains("friction=0/0", target[0]);
            // Turning the effects off restores the saved mass of 1 and the PhysicMaterial defaults
            // of 0.6.
            Assert.Contains("mass=1 ", target[1]);
            Assert.Contains("friction=0.6/0.6", target[1]);
            // The target sits at the origin, so Yeet takes the outward direction (1, 0, 0). At
            // YeetPower 20, each of x and y is 20 × 0.7071 = 14.14.
            Assert.Contains("velocity=(14.14, 14.14, 0.00)", target[2]);
            // The final click must leave the velocity zero, which is what Freeze target does each
            // frame in Tick.
            Assert.Contains("velocity=(0.00, 0.00, 0.00)", target[3]);
            Assert.DoesNotContain("mass=5", Lines(o, "Actor [PlayerID:0, GangID:0] active")[0]);
            Assert.Equal(2 * 4, Lines(o, "GBCouch_Rock active=True").Length);  // four rocks in the last two scenes
            // SummonTruck gives the box a speed of 25 along x.
            Assert.Contains("velocity=(25.00, 0.00, 0.00)", Lines(o, "GBCouch_Truck")[0]);
            Assert.Contains("color=RGBA(1.00, 0.00, 0.00, 1.00)", Lines(o, "GBCouch_Soul")[0]);
            Assert.Contains("text \"Target: Actor [PlayerID:1, GangID:1]\"", o);
            Assert.Contains("660 632 600 22 text \"Soul summoned above Actor [PlayerID:1, GangID:1]\"", o);
        }

        [Fact]
        public void J8_WithNoTargetNothingHappensAndAToggleIsAppliedOnceAndUndoneWhenOff()
        {
            // With no target, every button only sets Status. After the first row is selected, the
            // Heavy toggle that was switched on earlier is applied by Tick during the 60 frames of
            // "wait 1", and is then undone when it is turned off.
            string o = Run("spawn Big Guy", "key F2", TrollsTab, "click 740 473", "click 720 607", "click 850 607", "click 980 607", "click 1125 607",
                           "screen", "scene", PlayersTab, "click 1100 419", "wait 1", "scene", TrollsTab, "click 740 473", "scene");
            Assert.Contains("text \"No target - pick one in Players (Rescan, select).\"", o);
            // No prank object can exist, since Target returned null before anything was spawned.
            Assert.DoesNotContain("GBCouch_", o);
            string[] guy = Lines(o, "Big Guy active");
            Assert.Contains("velocity=(0.00, 0.00, 0.00)", guy[0]);
            Assert.Contains("mass=1 ", guy[0]);
            Assert.Contains("mass=5 ", guy[1]);
            Assert.Contains("mass=1 ", guy[2]);
        }
    }
}
