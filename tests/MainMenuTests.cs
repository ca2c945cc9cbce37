/*
 * Exercises the main menu's Field Guide book. Each test starts the host on a fresh temporary data
 * directory, passes the Loading scene with its continue button, and drives the UI with text
 * commands such as click, drag, type, wait and frames sent to the host's interpreter. Assertions
 * read objects back by hierarchy path, through their TextMeshPro text or localization term, and
 * through the platform manager's state. Persistence tests start the host a second time on the same
 * directory and expect settings, the AI roster, read news or a saved game to return. The paywall
 * lifts only after TestStore has marked the purchase complete.
 */
using System;
using System.IO;
using System.Linq;
using Core.API;
using Evo;
using Evo.FieldGuide;
using HostProgram = Evolution.Host.Host;
using TMPro;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Evolution.Tests
{
    // The main menu's jobs (the Field Guide book), run from the host's start on a temporary data directory each.
    public class MainMenuTests
    {
        private static string NewDataDirectory()
        {
            // The GUID keeps each directory unique, so no test reads another test's saves.
            string dir = Path.Combine(Path.GetTempPath(), "evo-menu-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        private static void Start(string data)
        {
            // Each start shuts the previous loop down first and then runs 0.2 s of frames.
            // Properties such as the alias are therefore set while Loading is shown, and they
            // appear on the menu after continuing.
            EngineLoop.Shutdown();
            HostProgram.Start(new[] { "--data", data, "--seed", "5" });
            Step(0.2f);
        }

        private static void Step(float seconds)
        {
            for (float t = 0; t < seconds; t += HostProgram.FrameTime) EngineLoop.Step(HostProgram.FrameTime);
        }

        private static void Run(params string[] lines)
        {
            // Lines run in the given order, one Execute call each, with output sent to
            // TextWriter.Null.
            foreach (string line in lines) HostProgram.Execute(line, TextWriter.Null);
        }

        private static string Scene => SceneManager.GetActiveScene().name;
        private static PlatformManager PM => PlatformManager.Instance;

        // Through Loading (continue) to the next scene; the book's intro takes about five seconds
        private static void Continue(float seconds = 6f)
        {
            Step(0.3f);
            Assert.Equal("Loading", Scene);
            Run("click ContinueButton");
            // The default six seconds cover the book's intro. Shorter or longer waits suit moves
            // into PlaySpace, such as 3.5 s for a game start or 10 s to reach the first phase.
            Step(seconds);
        }

        /// <summary>
        /// GameObject.Find returns only active objects, so Shown works as a visibility check. Text
        /// and Term assume that the object is there.
        /// </summary>
        private static GameObject Find(string path) => GameObject.Find(path);
        private static bool Shown(string path) => GameObject.Find(path) != null;
        private static string Text(string path) => Find(path).GetComponent<TMP_Text>().text;
        private static string Term(string path) => Find(path).GetComponent<I2.Loc.Localize>().Term;

        [Fact]
        public void StartOpensTheBookWithNameAndRankBehindThePaywallThatOnlyAPurchaseLifts()
        {
            string data = NewDataDirectory();
            Start(data);
            // The alias is set during Loading. After continuing, the left page shows it, and the
            // rank label reads "Rank_" followed by the ranking number.
            PM.PlayerAlias = "Ada";
            Continue();
            Assert.Equal("MainMenu", Scene);
            Assert.Equal("Ada", Text("MainMenuPage/LeftPage/PlayerName"));
            Assert.Equal("Rank_" + PM.StatRanking, Text("MainMenuPage/LeftPage/Rank"));
            Assert.False(Shown("Paywall(Clone)"));
            // The multiplayer button of the online scroll is the paywalled path. The paywall clone
            // appears only after it is pressed while locked.
            Run("click OnlineButton", "click MultiplayerButton");
            Assert.True(Shown("Paywall(Clone)"));

            // Buy and Restore with nothing completed in TestStore both leave the platform locked,
            // with the buy button still shown after two frames.
            Run("click Paywall(Clone)/BuyButton", "frames 2");
            Assert.False(PM.PlatformUnlocked);
            Assert.True(Shown("Paywall(Clone)/BuyButton"));
            Run("click Paywall(Clone)/RestoreButton", "frames 2");
            Assert.False(PM.PlatformUnlocked);

            // Only once the store has completed the unlock product does Buy unlock the platform.
            TestStore.CompletePurchase("com.dalteza.evolutiongame.unlock");
            Run("click Paywall(Clone)/BuyButton", "frames 2");
            Assert.True(PM.PlatformUnlocked);
            // Unlocking returns through Loading. The same clicks then open the multiplayer screen,
            // and no paywall appears.
            Continue();
            Assert.Equal("MainMenu", Scene);
            Run("click OnlineButton", "click MultiplayerButton", "wait 1");
            Assert.False(Shown("Paywall(Clone)"));
            Assert.True(FieldGuide().OnlineScroll.Multiplayer.Visible);
        }

        [Fact]
        public void TabsFlipPagesAndScrollsOpenAndClose()
        {
            Start(NewDataDirectory());
            Continue();
            // A fresh profile starts logged in, with the Discovery tab present.
            Assert.True(PM.IsLoggedIn);
            Assert.True(Shown("Tabs/DiscoveryTab"));
            Run("click HelpTab", "wait 0.5");
            Assert.True(Shown("HelpPage/RightPage/Tutorial0"));
            // Opening a tab takes the main menu's right page out of view, so Find no longer
            // reaches it.
            Assert.False(Shown("MainMenuPage/RightPage"));
            Run("click AccountTab", "wait 0.5");
            Assert.True(Shown("AccountPage/RightPage"));
            Run("click LinkAccountButton", "wait 0.5");
            Assert.True(Shown("LinkedAccountPage/RightPage"));
            Run("click MainMenuTab", "wait 0.5", "click LocalButton", "click QuickplayButton", "wait 1");
            Assert.True(FieldGuide().LocalScroll.QuickplayScreen.Visible);
            Run("click Quickplay/BackButton", "wait 1");
            Assert.False(FieldGuide().LocalScroll.QuickplayScreen.Visible);
            Assert.True(FieldGuide().LocalScroll.MainPage.Visible);
            // Screen lists the paths of shown objects. After Quickplay closes, the local scroll's
            // main page is listed again, and after the scroll closes none of its paths remain.
            Assert.Contains("LocalScroll/MainPage/QuickplayButton", HostProgram.Screen());
            Run("click LocalScroll/BackButton", "wait 0.5");
            Assert.DoesNotContain("LocalScroll", HostProgram.Screen());
        }

        [Fact]
        public void LoggedOutTheFriendsTabOpensTheRegistrationPage()
        {
            Start(NewDataDirectory());
            Continue();
            // Logging out once the menu is up makes the Friends tab open registration in place of
            // the friends page.
            PM.Logout();
            Run("click FriendsTab", "wait 0.5");
            Assert.True(Shown("RegistrationPage/RightPage"));
            Assert.False(Shown("FriendsPage/RightPage"));
        }

        /// <summary>
        /// Returns the first active FieldGuideManager, whose scrolls and screens expose a Visible
        /// flag.
        /// </summary>
        private static FieldGuideManager FieldGuide() => UnityEngine.Object.FindObjectOfType<FieldGuideManager>();

        /// <summary>
        /// Needs the main menu to be showing. The one-second wait runs before the roster is used.
        /// </summary>
        private static void OpenQuickplay() => Run("click LocalButton", "click QuickplayButton", "wait 1");

        [Fact]
        public void TheQuickPlayRosterTakesClicksAndDropsAndIsKeptInTheSave()
        {
            string data = NewDataDirectory();
            Start(data);
            // Tutorial progress 10 lets beginner AIs be added. On the fresh profile in the next
            // test, the same drag adds nothing.
            PM.TutorialProgress = 10;
            Continue();
            OpenQuickplay();
            // The click puts Balanced into slot 1, and the Carnivore drop fills slot 2. The
            // Scavenger drop then replaces Balanced in slot 1, giving [Scavenger, Carnivore].
            Run("click Beginner_Balanced", "drag Beginner_Carnivore Slot2", "drag Beginner_Scavenger Slot1");
            Assert.Equal(new[] { AIPersonality.Scavenger, AIPersonality.Carnivore }, Enumerable.Range(0, PM.AICount).Select(PM.GetAIPersonality));
            Assert.Equal("AI_Beginner_Scavenger_Name", Text("Slot1/PlayerName"));
            // Removing slot 1 moves the Carnivore up into it and leaves slot 2 empty.
            Run("click Slot1/RemoveButton");
            Assert.Equal(1, PM.AICount);
            Assert.Equal("AI_Beginner_Carnivore_Name", Text("Slot1/PlayerName"));
            Assert.False(Shown("Slot2/PlayerName"));

            // A second start on the same directory brings back the one-AI roster.
            Start(data);
            Continue();
            OpenQuickplay();
            Assert.Equal(1, PM.AICount);
            Assert.Equal("AI_Beginner_Carnivore_Name", Text("Slot1/PlayerName"));
        }

        [Fact]
        public void ALockedOrUndiscoveredAICannotBeAdded()
        {
            Start(NewDataDirectory());
            Continue();
            OpenQuickplay();
            // On a fresh profile no expert, intermediate or beginner AI goes in, by drag or by
            // click. With an empty roster there is no Play Now button.
            Run("drag Expert_Balanced Slot1", "click Intermediate_Glutton", "drag Beginner_Carnivore Slot1");
            Assert.Equal(0, PM.AICount);
            Assert.False(Shown("Quickplay/PlayNowButton"));
        }

        [Fact]
        public void PlayStartsAQuickGameWithTheRostersAIsAndTheAlias()
        {
            Start(NewDataDirectory());
            PM.PlayerAlias = "Bea";
            Continue();
            OpenQuickplay();
            // Clicking the same AI twice fills two slots. The new single-player game lists the
            // alias first, then two beginner balanced AIs, with no sequence selected.
            Run("click Beginner_Balanced", "click Beginner_Balanced", "click PlayNowButton");
            Continue(3.5f);
            Assert.Equal("PlaySpace", Scene);
            EvoApi api = EvoManager.Instance.EvoAPI;
            Assert.Equal(GameFormat.SP_New, api.GetCurrentGameFormat());
            Assert.Equal(new[] { "Bea", "AI_Beginner_Balanced_Name", "AI_Beginner_Balanced_Name" }, api.Players.Select(p => p.PlayerName));
            Assert.Equal(EvoSequence.SequenceType.None, PM.SelectedSequenceType);
        }

        // A quick game played to its first phase leaves a saved game behind
        private static string DataWithASavedGame()
        {
            string data = NewDataDirectory();
            Start(data);
            // The AI is added before continuing, so Play Now is available as soon as Quickplay
            // opens.
            PM.AddAI(AIDifficulty.Beginner, AIPersonality.Balanced);
            Continue();
            OpenQuickplay();
            Run("click PlayNowButton");
            // Ten seconds reach the first phase, and by then the game has been saved.
            Continue(10f);
            Assert.True(PM.HasSavedGame);
            return data;
        }

        [Fact]
        public void ASavedGameIsResumedFromTheAlert()
        {
            string data = DataWithASavedGame();
            Start(data);
            Continue();
            // With a saved game, opening Quickplay first shows a yes/no alert about resuming,
            // which can be read without a wait.
            Run("click LocalButton", "click QuickplayButton");
            Assert.Equal("Restart_Single", Term("YesNoAlert/Text"));
            // Yes sets the reload flag and leads through Loading into the resumed game, which is
            // in the food-card phase.
            Run("click YesNoAlert/YesButton");
            Assert.True(PM.ReloadSavedGame);
            Continue(10f);
            Assert.Equal("PlaySpace", Scene);
            Assert.Equal(Phase.FOOD_CARD, EvoManager.Instance.EvoAPI.ActivePhase);
        }

        [Fact]
        public void DiscardingTheSavedGameClearsItAndOpensQuickPlay()
        {
            Start(DataWithASavedGame());
            Continue();
            // No clears the save, closes the alert and goes on to the Quickplay screen.
            Run("click LocalButton", "click QuickplayButton", "click YesNoAlert/NoButton", "wait 1");
            Assert.False(PM.HasSavedGame);
            Assert.False(Shown("YesNoAlert"));
            Assert.True(Shown("Quickplay/PlayNowButton"));
        }

        [Fact]
        public void AChallengeButtonStartsAGameWithThatWinCondition()
        {
            Start(NewDataDirectory());
            PM.AddAI(AIDifficulty.Beginner, AIPersonality.Balanced);
            Continue();
            // The challenge button starts a game with the vegetarian win condition, and the
            // challenge state has been consumed by the time PlaySpace runs.
            Run("click LocalButton", "click Challenges/WinPlant");
            Continue(3.5f);
            EvoApi api = EvoManager.Instance.EvoAPI;
            Assert.Equal(GameFormat.Challenge, api.GetCurrentGameFormat());
            Assert.Equal(WinCondition.Vegetarian, api.WinCondition);
            Assert.Null(PM.CurrentChallenge);
        }

        [Fact]
        public void AChallengeWithItsOwnDeckDealsFromIt()
        {
            Start(NewDataDirectory());
            PM.AddAI(AIDifficulty.Beginner, AIPersonality.Balanced);
            Continue();
            Run("click LocalButton", "click Challenges/NoCarni");
            Continue(3.5f);
            // Player 0's JSON view is read back. Deck, discard and all hands are counted together
            // so that dealt cards are included, and no card is named Carnivore.
            GameState state = JsonUtility.FromJson<GameState>(EvoManager.Instance.EvoAPI.ToJSON(0));
            var cards = state.Deck.Concat(state.Discard).Concat(state.Players.SelectMany(p => p.Hand)).ToList();
            Assert.Equal(112, cards.Count);
            Assert.DoesNotContain(cards, c => c.Name == "Carnivore");
        }

        [Fact]
        public void TutorialsFromHelpAndExploreLoadThatTutorialLevel()
        {
            Start(NewDataDirectory());
            Continue();
            // The help page's Tutorial2 selects tutorial index 2 in the Pastoral biome, and its
            // scene is reached half a second after continuing.
            Run("click HelpTab", "wait 0.5", "click HelpPage/RightPage/Tutorial2");
            Assert.Equal(EvoSequence.SequenceType.Tutorial, PM.SelectedSequenceType);
            Assert.Equal(2, PM.SelectedSequenceIndex);
            Assert.Equal(Biome.Pastoral, PM.SelectedBiome);
            Continue(0.5f);
            Assert.Equal("PlaySpace", Scene);

            // The second path needs its own start, because the first one left the game in
            // PlaySpace.
            Start(NewDataDirectory());
            Continue();
            Run("click LocalButton", "click Explore/Tutorial1");
            Assert.Equal(EvoSequence.SequenceType.Tutorial, PM.SelectedSequenceType);
            Assert.Equal(1, PM.SelectedSequenceIndex);
            Continue(0.5f);
            Assert.Equal("PlaySpace", Scene);
        }

        [Fact]
        public void SettingsAreAppliedSavedAndShownAgainAfterARestart()
        {
            string data = NewDataDirectory();
            Start(data);
            Continue();
            // Music minimum sets the music mixer level to -80, and SFX 0.5 gives about -6.02,
            // which is 20·log10(0.5). The advanced dropdowns take zoom, quality and speed by
            // index.
            Run("click SettingsButton", "click MusicMinButton", "type SFXSlider 0.5", "click AdvancedButton",
                "type ZoomDropdown 1", "type QualityDropdown 0", "type SpeedDropdown 1", "click ReturnButton", "click FeedbackButton");
            FieldGuideSettings settings = UnityEngine.Object.FindObjectOfType<FieldGuideSettings>();
            Assert.True(settings.MasterMixer.GetFloat("VolumeBGM", out float music) && music == -80f);
            Assert.True(settings.MasterMixer.GetFloat("VolumeSFX", out float sfx) && Math.Abs(sfx + 6.02f) < 0.01f);
            Assert.True(settings.Feedback.IsOpen);

            // After a restart, the sliders and dropdowns show the stored values. Zoom index 1
            // reads back as YourPlayer, speed index 1 as 1.5, and dynamic plants are on.
            Start(data);
            Continue();
            settings = UnityEngine.Object.FindObjectOfType<FieldGuideSettings>();
            Assert.Equal(0f, settings.MusicSlider.value);
            Assert.Equal(0.5f, settings.SFXSlider.value);
            Assert.Equal(AutoZoomProfiles.YourPlayer, PM.AutoZoom);
            Assert.Equal(1, settings.ZoomDropdown.value);
            Assert.Equal(0, settings.QualityDropdown.value);
            Assert.True(PM.DynamicPlantsEnabled);
            Assert.Equal(1.5f, PM.AnimationSpeed);
            Assert.Equal(1, settings.SpeedDropdown.value);
        }

        [Fact]
        public void NewsIsListedNewestFirstAndOpeningOneMarksItReadForGood()
        {
            string data = NewDataDirectory();
            Start(data);
            Continue();
            // Each announcement sits in a cloned line under News, and an unread title is drawn in
            // bold.
            string line = "News/Line(Clone)/Announcement(Clone)";
            Assert.Equal("Weekly challenges", Text(line + "/Title"));
            Assert.Equal(FontStyles.Bold, Find(line + "/Title").GetComponent<TMP_Text>().fontStyle);
            Run("click " + line);
            Assert.Equal("Weekly challenges", Text("AnnouncementAlert/Title"));
            // Opening the announcement records its id, 2, in ReadNews.
            Assert.Equal(new[] { 2 }, PM.ReadNews);
            Run("click AnnouncementAlert/CloseButton");
            Assert.False(Shown("AnnouncementAlert"));

            // After a restart the id is still recorded, and the title is drawn in normal style.
            Start(data);
            Continue();
            Assert.Equal(new[] { 2 }, PM.ReadNews);
            Assert.Equal(FontStyles.Normal, Find(line + "/Title").GetComponent<TMP_Text>().fontStyle);
        }

        [Fact]
        public void AnOlderGameShowsTheOutOfDateAlertAndAFinishedCampaignTheReviewAlert()
        {
            // Application.version is set to an older value and restored in finally, so later tests
            // see the real version.
            string version = Application.version;
            try
            {
                Application.version = "0.9";
                Start(NewDataDirectory());
                // With the campaign marked complete, continuing shows both the review alert and
                // the out-of-date message, and closing each one removes it.
                PM.CampaignCompleted = true;
                Continue();
                Assert.True(PM.OutOfDate);
                Assert.Equal("Version_Message", Term("MessageAlert/Text"));
                Assert.True(Shown("ReviewAlert"));
                Run("click ReviewAlert/NoButton", "click MessageAlert/OkButton");
                Assert.False(Shown("ReviewAlert"));
                Assert.False(Shown("MessageAlert"));
            }
            finally
            {
                Application.version = version;
            }
        }
    }
}
