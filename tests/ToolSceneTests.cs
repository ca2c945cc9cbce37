/*
 * Boots the developer tool scenes through the host program and checks their results in the host's
 * text dump of the screen. Each test restarts the engine loop with a new temporary data directory,
 * seed 5 and one scene, then sends commands such as click, key, wait and frames. Lines filters the
 * dump, which shows one object per line: its path, then position, rotation, scale, text or
 * selection. Badges narrows that to one badge container without the trait children. A few tests
 * also read scene components or the Unity log directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HostProgram = Evolution.Host.Host;
using UnityEngine;
using Xunit;

namespace Evolution.Tests
{
    // The developer tools' scenes, each started with --scene and driven by the host's commands.
    public class ToolSceneTests
    {
        private static void Start(string scene)
        {
            // The previous test's engine loop is shut down first, so no scene or object carries
            // over.
            EngineLoop.Shutdown();
            // A unique directory per test keeps saved data from one run out of the next.
            string data = Path.Combine(Path.GetTempPath(), "evo-tools-" + Guid.NewGuid().ToString("N"));
            HostProgram.Start(new[] { "--data", data, "--seed", "5", "--scene", scene });
        }

        private static void Run(params string[] commands)
        {
            // Command output is thrown away, but exceptions still reach the test, as the
            // unknown-key check relies on.
            foreach (string command in commands) HostProgram.Execute(command, TextWriter.Null);
        }

        /// <summary>
        /// An ordinal prefix match, so the path must match exactly from its start.
        /// </summary>
        private static string[] Lines(string prefix) =>
            HostProgram.Screen().Split('\n').Where(l => l.StartsWith(prefix, StringComparison.Ordinal)).ToArray();

        private static string[] Badges(string container) =>
            Lines("BadgeContainer_" + container + "/").Where(l => !l.Contains("/Trait")).ToArray();

        [Fact]
        public void CardDealerDealsRoundTheFourHandsAndFansThem()
        {
            Start("CardDealing");
            // Three and a half seconds gives the dealing animation time to finish.
            Run("wait 3.5");
            foreach (string hand in new[] { "Hand_Bottom", "Hand_Left", "Hand_Top", "Hand_Right" })
                Assert.Equal(5, Lines(hand + "/").Length);
            // The bottom fan steps x by 1.5 and y by 0.01 per card, curves z from -6 to -5.72 at
            // the middle, and turns y from -10 to 10 in steps of 5, face down at z 180.
            Assert.Equal(new[]
            {
                "Hand_Bottom/Hand_Bottom0: at (-3, 0, -6) rot (0, -10, 180)",
                "Hand_Bottom/Hand_Bottom1: at (-1.5, 0.01, -5.86) rot (0, -5, 180)",
                "Hand_Bottom/Hand_Bottom2: at (0, 0.02, -5.72) rot (0, 0, 180)",
                "Hand_Bottom/Hand_Bottom3: at (1.5, 0.03, -5.86) rot (0, 5, 180)",
                "Hand_Bottom/Hand_Bottom4: at (3, 0.04, -6) rot (0, 10, 180)"
            }, Lines("Hand_Bottom/"));
        }

        [Fact]
        public void CardFanSortsItsCardsAlongTheCurves()
        {
            Start("CardFanning");
            Run("click SortCards", "wait 0.5");
            // Card0 and Card5 are the two ends of the six-card fan, mirrored in x and in rotation.
            Assert.Equal("CardFan/Card0: at (-3, 0.1, 0) rot (0, -10, 0)", Lines("CardFan/Card0")[0]);
            Assert.Equal("CardFan/Card5: at (3, 0.15, 0) rot (0, 10, 0)", Lines("CardFan/Card5")[0]);
        }

        [Fact]
        public void BadgeButtonsAdjustPopulationAndBodySizeWithinLimitsAndFeed()
        {
            Start("Badges");
            // Badge0 gains two population and loses one body size. Badge1 loses one population and
            // gains one body size.
            Run("click AddPopulation0", "click AddPopulation0", "click RemovePopulation1", "click AddBodySize1",
                "click RemoveBodySize0", "wait 1");
            Assert.Equal(2, Lines("Badge0/PopulationWedge(Clone)").Length);
            // Badge1 has no population wedges left after one removal.
            Assert.Empty(Lines("Badge1/PopulationWedge(Clone)"));
            Assert.Equal(new[] { "Badge0/BodySizeText: \"1\"" }, Lines("Badge0/BodySizeText"));
            Assert.Equal(new[] { "Badge1/BodySizeText: \"2\"" }, Lines("Badge1/BodySizeText"));
            // Removing one more leaves Badge0 with a single wedge.
            Run("click RemovePopulation0", "wait 1");
            Assert.Single(Lines("Badge0/PopulationWedge(Clone)"));
            Run("click Feed1", "wait 3");
            // Feeding Badge1 puts two food pips on its population wedge, and the badge ends at (3,
            // 0, -4).
            Assert.Equal(2, Lines("Badge1/PopulationWedge/PipLockSpot/FoodPip").Length);
            Assert.Equal("Badge1: at (3, 0, -4)", Lines("Badge1:")[0]);
        }

        [Fact]
        public void BadgesTakeTurnsFeedingFromTheWateringHole()
        {
            Start("BadgeMovement");
            // The watering hole starts at 25 food.
            Assert.Equal(new[] { "WateringHole/FoodText: \"25\"" }, Lines("WateringHole/FoodText"));
            Run("wait 1.1");
            // By 1.1 seconds, Badge1 has left its place at z -6.
            Assert.DoesNotContain("-6)", Lines("BadgeContainer_Bottom/Badge1")[0]);
            Run("wait 1.6");
            // By 2.7 seconds it is back at (1.25, 0, -6) and has taken one food, 25 to 24.
            Assert.Equal("BadgeContainer_Bottom/Badge1: at (1.25, 0, -6)", Lines("BadgeContainer_Bottom/Badge1")[0]);
            Assert.Equal(new[] { "WateringHole/FoodText: \"24\"" }, Lines("WateringHole/FoodText"));
            Run("wait 2.7");
            Assert.Equal(new[] { "WateringHole/FoodText: \"23\"" }, Lines("WateringHole/FoodText"));
            // After the alpha1 key, the scene's ActiveFeeding flag is true.
            Run("key alpha1");
            Assert.True(UnityEngine.Object.FindObjectOfType<Evo.PlaySpace.NewBadgeMovementTest>().ActiveFeeding);
        }

        [Fact]
        public void BadgePreviewerButtonsKeepEachContainerBetweenNoneAndFiveBadges()
        {
            Start("BadgePreviewer");
            // The bottom container starts with one badge.
            Assert.Single(Badges("Bottom"));
            // Six presses on the bottom plus stop at five badges, and two minuses on the left
            // empty it.
            Run(Enumerable.Repeat("click Plus_Bottom", 6).Concat(new[] { "click Minus_Left", "click Minus_Left" }).ToArray());
            Assert.Equal(5, Badges("Bottom").Length);
            // The fifth badge, Badge4, sits at (5, 0, -3).
            Assert.Equal("BadgeContainer_Bottom/BadgeContainer_Bottom_Badge4: at (5, 0, -3)", Badges("Bottom").Last());
            Assert.Empty(Badges("Left"));
            Run("click Plus_Left");
            Assert.Single(Badges("Left"));
        }

        [Fact]
        public void PlantsGrowWhereNoBadgeStands()
        {
            Start("Plants");
            Run("wait 1");
            string[] plants = Lines("DynamicPlants/");
            // Of six plants, those at indexes 1, 2 and 5 are showing, and the rest are at scale
            // zero.
            Assert.Equal(new[] { false, true, true, false, false, true }, plants.Select(p => !p.Contains("scale (0, 0, 0)")).ToArray());
            // The showing plants' lines carry no scale text at all.
            Assert.DoesNotContain(plants, p => p.Contains("scale") && !p.Contains("scale (0, 0, 0)"));
        }

        [Fact]
        public void WKeyPlaysTucksAndRevealsTheFoodCardsThenTheWateringHoleLosesFood()
        {
            Start("WateringHoleCards");
            Run("key w", "wait 1.5");
            // After the first press, card 2 lies at (0, 0, 1) turned over at z 180.
            Assert.Equal("WHCard2: at (0, 0, 1) rot (0, 0, 180)", Lines("WHCard2")[0]);
            Run("key w", "wait 1.5");
            // After the second press, the hole shows five food pips.
            Assert.Equal(5, UnityEngine.Object.FindObjectOfType<WateringHoleCardTest>().WHPips.Count);
            Run("key w", "wait 6");
            // The third press and six seconds later, one pip is gone and one sits at (0, 5, 0).
            Assert.Equal(4, UnityEngine.Object.FindObjectOfType<WateringHoleCardTest>().WHPips.Count);
            Assert.Single(Lines("WateringHole/Pip"), l => l.EndsWith("at (0, 5, 0)"));
            // An unrecognised key makes the host throw ArgumentException.
            Assert.Throws<ArgumentException>(() => Run("key x"));
        }

        [Fact]
        public void CardTesterRemovesItsCardThreeSecondsAfterTheTest()
        {
            Start("CardTester");
            Run("click RunTest", "wait 2.5");
            // The card is still present 2.5 seconds after the click and gone by 3.1.
            Assert.Single(Lines("TestCard"));
            Run("wait 0.6");
            Assert.Empty(Lines("TestCard"));
        }

        [Fact]
        public void TrailerDataSetsUpBothHandsAndSpeciesOnceTheGameIsSetUp()
        {
            Start("Trailer");
            Run("wait 3.5");
            TrailerData trailer = UnityEngine.Object.FindObjectOfType<TrailerData>();
            // Player 1's dealt cards, checked by type and in order.
            Assert.Equal(new[] { "Ambush", "Fertile", "PackHunting", "LongNeck", "Carnivore" }, trailer.P1Cards.Select(c => c.CardType));
            Assert.Equal(5, trailer.P2Cards.Count);
            Assert.All(trailer.P1Species.Concat(trailer.P2Species), s => Assert.Equal(1, s.Population));
            // The top seat's player is named Opponent.
            Assert.Equal("Opponent", trailer.TopPlayer.PlayerName);
        }

        [Fact]
        public void TabAndShiftTabMoveBetweenTheFieldGuideFormsFields()
        {
            Start("Boot");
            // Five frames let the boot scene start. The clicks and waits then walk the menus to
            // the account page's completion dialog and focus its password field.
            Run("frames 5", "click ContinueButton", "wait 8", "click AccountTab", "wait 6",
                "click CompleteButton", "wait 1", "click CompletePasswordField");
            const string form = "Canvas/MenuScene/FieldGuide/AccountPage/RightPage/CompleteDialog/";
            Assert.Equal(new[] { form + "CompletePasswordField: [selected]" }, Lines(form).Where(l => l.Contains("[selected]")));
            // Two tabs from the password field land on the cancel button.
            Run("key tab", "key tab");
            Assert.Equal(new[] { form + "CompleteCancelButton: [button] [selected]" }, Lines(form).Where(l => l.Contains("[selected]")));
            // One more tab wraps back to the password field.
            Run("key tab");
            Assert.Equal(new[] { form + "CompletePasswordField: [selected]" }, Lines(form).Where(l => l.Contains("[selected]")));
            // Shift+tab from the password field goes back to the cancel button.
            Run("key shift+tab");
            Assert.Equal(new[] { form + "CompleteCancelButton: [button] [selected]" }, Lines(form).Where(l => l.Contains("[selected]")));
        }

        [Fact]
        public void MLogsTheTraitLocationsOfTheBottomPlayersBadge()
        {
            Start("PlaySpace");
            Run("wait 8");
            var logged = new List<string>();
            // Every Unity log message is captured while the key is handled. The handler is removed
            // in finally, so later tests are not logged.
            Application.LogCallback log = (text, stack, type) => logged.Add(text);
            Application.logMessageReceived += log;
            try { Run("key m"); }
            finally { Application.logMessageReceived -= log; }
            // The three trait spots are 1.05 apart in x at the same height and depth.
            Assert.Equal(new[]
            {
                "Badge(Clone) Badge Trait #0: (-1.05, 0.30, -3.95)",
                "Badge(Clone) Badge Trait #1: (0.00, 0.30, -3.95)",
                "Badge(Clone) Badge Trait #2: (1.05, 0.30, -3.95)"
            }, logged.Where(l => l.Contains("Badge Trait")));
        }

        [Fact]
        public void AdminButtonsSwitchPages()
        {
            Start("Admin");
            // The main page is shown first, and opening the players page removes every MainPage
            // line.
            Assert.NotEmpty(Lines("EvoAdmin/MainPage/GamesButton"));
            Run("click PlayersButton");
            Assert.Empty(Lines("EvoAdmin/MainPage"));
            Assert.NotEmpty(Lines("EvoAdmin/PlayerPage/SearchButton"));
            // Returning to the main page and then opening games shows the game page instead.
            Run("click MainPageButton", "click GamesButton");
            Assert.Empty(Lines("EvoAdmin/MainPage"));
            Assert.NotEmpty(Lines("EvoAdmin/GamePage/MainPageButton"));
            Run("click MainPageButton");
            Assert.NotEmpty(Lines("EvoAdmin/MainPage/PlayersButton"));
        }
    }
}
