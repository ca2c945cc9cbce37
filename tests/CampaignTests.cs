/*
 * Xunit tests that drive the host program headlessly through the campaign: its map, paywall,
 * onboarding, settings and guided levels. Each test starts the host on a fresh temporary data
 * directory with a fixed seed, advances the engine loop in simulated frames, sends text commands
 * (click, drag, type, wait) through HostProgram.Execute, and asserts on the active scene, the
 * platform's saved values and the textual screen dump. The helpers build on each other: Start and
 * StartAgain create or restart the host, Step and WaitUntil advance time, OpenMap and OpenMapAgain
 * reach the map, and Play, PlayTheFoodCard, PlayTheTrait and FinishTheGame play a level through.
 * Tests often write progress values on the platform singleton directly before navigating, instead
 * of playing the earlier levels.
 */
using System;
using System.IO;
using System.Linq;
using Core.API;
using Evo;
using HostProgram = Evolution.Host.Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Evolution.Tests
{
    // The campaign's jobs, run from the host's scenes on a temporary data directory each, behind the paywall.
    public class CampaignTests
    {
        /// <summary>
        /// Platform singleton holding saved progress and flags; tests set its properties before a
        /// navigation so the next screen reads them.
        /// </summary>
        private static PlatformManager Platform => PlatformManager.Instance;

        private static string Scene => SceneManager.GetActiveScene().name;

        /// <summary>
        /// Data directory of the current run, set by Start and reused by StartAgain, so StartAgain
        /// is only meaningful after Start in the same test. Being static, it is shared by every
        /// test in the class.
        /// </summary>
        private static string _data;

        private static void Start(params string[] args)
        {
            // A new GUID in "N" format (32 hex digits, no dashes) makes each run's directory
            // unique, so no saved progress from an earlier test is found.
            _data = Path.Combine(Path.GetTempPath(), "evo-campaign-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_data);
            StartAgain(args);
        }

        // Quits and starts the program again on the same data directory, from the saved files.
        private static void StartAgain(params string[] args)
        {
            // Stops the previous host's loop before the next host starts; Start goes through here
            // too, so each test begins without the last test's running program.
            EngineLoop.Shutdown();
            // The fixed arguments come first, then the caller's: Start("--scene", "CampaignMap")
            // gives --data <dir> --seed 5 --scene CampaignMap, so every run uses seed 5.
            HostProgram.Start(new[] { "--data", _data, "--seed", "5" }.Concat(args).ToArray());
        }

        private static void Step(float seconds)
        {
            // Steps whole frames while the accumulated time is below seconds, so at least that
            // much simulated time passes, rounded up to a frame; Step(0) does nothing. With a
            // frame time of 0.1, Step(0.5f) would take about five frames.
            for (float t = 0; t < seconds; t += HostProgram.FrameTime) EngineLoop.Step(HostProgram.FrameTime);
        }

        private static string Run(params string[] commands)
        {
            // One writer collects the output of all commands, which run in the given order; "wait
            // N" entries are commands like any other, so waits between clicks happen inside the
            // sequence.
            var output = new StringWriter();
            foreach (string command in commands) HostProgram.Execute(command, output);
            return output.ToString();
        }

        /// <summary>
        /// Text dump of the current UI; assertions look in it for lines such as "&lt;path&gt;:
        /// WateringHole Complete" or "&lt;path&gt;: \"text\"".
        /// </summary>
        private static string Screen => HostProgram.Screen();

        /// <summary>
        /// Reaches the map through the loading screen without the main menu, for hard mode, where
        /// the map reads the hard campaign's progress.
        /// </summary>
        private static void OpenMapAgain(int hardProgress)
        {
            Platform.CampaignHardProgress = hardProgress;
            // The cached value is one below the progress, matching OpenMap's default for the
            // normal campaign.
            Platform.CampaignProgressCached = hardProgress - 1;
            // Normal progress is fixed at 4 here; the hard-mode test later checks it is still 4
            // after a hard win.
            Platform.TutorialProgress = 4;
            Platform.Onboarded = true;
            Platform.LoadCampaignMap();
            Step(0.5f);
            // LoadCampaignMap opens the loading screen, whose ContinueButton must be clicked; the
            // 3 seconds let the map load before the scene is checked.
            Run("click ContinueButton");
            Step(3f);
            Assert.Equal("CampaignMap", Scene);
        }

        // The map opened with the menu's Campaign button from saved progress, through the loading screen, its path drawn.
        private static void OpenMap(int progress, bool onboarded = true, int cached = -1)
        {
            // Calls Start, so each OpenMap is a fresh host on a new data directory; a test that
            // calls it twice begins its second part from a new run.
            Start();
            Step(0.2f);
            Platform.TutorialProgress = progress;
            // A negative cached means not given: it then defaults to progress - 1, clamped at 0,
            // so OpenMap(6) gives 5, OpenMap(0) gives 0, and OpenMap(25, true, 24) passes 24
            // explicitly.
            Platform.TutorialProgressCached = cached >= 0 ? cached : Math.Max(0, progress - 1);
            Platform.Onboarded = onboarded;
            // The first Continue leaves the screen shown at start; the menu's Campaign button then
            // opens the loading screen, whose Continue loads the map.
            Run("click ContinueButton");
            Step(0.5f);
            Run("click LocalScroll/MainPage/CampaignButton");
            Step(0.5f);
            Run("click ContinueButton");
            Step(3f);
            Assert.Equal("CampaignMap", Scene);
        }

        /// <summary>
        /// Two-digit index: Hole(6) is "CampaignMap/WateringHoles/06" and Hole(13) is ".../13".
        /// </summary>
        private static string Hole(int index) => "CampaignMap/WateringHoles/" + index.ToString("00");

        private static PlaySpaceController PlaySpace => EvoManager.Instance.PlaySpaceController;

        private static EvoApi Api => EvoManager.Instance.EvoAPI;

        /// <summary>
        /// Null until the level's sequence is running, so waits check both PlaySpace and Level.
        /// </summary>
        private static EvoSequence.SequenceController Level => PlaySpace.SequenceManager;

        /// <summary>
        /// GameObject.Find returns null while the parchment is absent, and GetComponent would then
        /// throw, so WaitForGuide checks the object before reading this.
        /// </summary>
        private static string Guide => GameObject.Find("SequenceHost(Clone)/Parchment/Text").GetComponent<TMPro.TMP_Text>().text;

        private static bool WaitUntil(Func<bool> condition, float seconds = 60f)
        {
            // Checks before each frame and stops as soon as the condition holds; the final check
            // is returned, so a condition met exactly at the limit still passes. After 60
            // simulated seconds by default it returns false, and callers wrap it in Assert.True.
            for (float t = 0; t < seconds && !condition(); t += HostProgram.FrameTime) EngineLoop.Step(HostProgram.FrameTime);
            return condition();
        }

        // Until the table waits for the local player in that phase and the guide has finished its text.
        private static void WaitForMyTurn(Phase phase)
        {
            // PlaySpace uses Unity's object-to-bool test, false while missing or destroyed. In
            // FEEDING the turn is the active player's number; in other phases it is the local hand
            // container not being disabled. An empty animation queue and no typing keep commands
            // from landing mid-animation, and the failure message carries the screen.
            Assert.True(WaitUntil(() => EvoManager.Instance.IsGameInitialized && PlaySpace && Api.ActivePhase == phase && PlaySpace.AnimationQueue.IsEmpty()
                && !Level.IsTyping && (phase == Phase.FEEDING ? Api.ActivePlayer == Api.GetLocalPlayer().PlayerNum : !PlaySpace.GetLocalPlayerCardContainer().IsDisabled)),
                "waiting for " + phase + ": " + Screen);
        }

        // Picks the watering hole on the map and plays it: through the loading screen into the play space.
        private static void Play(int hole)
        {
            // Selects the hole and presses the info panel's Play in one sequence; the half-second
            // lets the loading screen appear before its Continue.
            Run("click " + Hole(hole), "click InfoPanel/PlayButton");
            Step(0.5f);
            Run("click ContinueButton");
            Assert.True(WaitUntil(() => PlaySpace && Level != null));
        }

        // Until the guide has finished its text (the player may not have the table yet).
        private static void WaitForGuide()
        {
            // Comparing the shown text with CompleteText means the whole text has been typed, not
            // just that typing paused or has yet to start.
            Assert.True(WaitUntil(() => PlaySpace && Level != null && GameObject.Find("SequenceHost(Clone)/Parchment/Text") != null && !Level.IsTyping
                && !Level.IsWaitingForGuideAnimationToStartTyping() && Guide == Level.CompleteText && PlaySpace.AnimationQueue.IsEmpty()), "waiting for the guide: " + Screen);
        }

        // The guide's first step: the tap gate, then next; the food card.
        private static void PlayTheFoodCard(string foodCard)
        {
            WaitForGuide();
            // Two Next clicks, each followed by a second's wait, step past the tap gate and the
            // next page; then the food card goes on the food spot.
            Run("click SequenceHost(Clone)/Buttons/NextButton", "wait 1", "click SequenceHost(Clone)/Buttons/NextButton", "wait 1");
            Run("drag " + foodCard + " foodspot");
            WaitForMyTurn(Phase.TRAIT_PLAY);
        }

        // ... and the level's trait on the species.
        private static void PlayTheTrait(string foodCard)
        {
            PlayTheFoodCard(foodCard);
            // Plays the first trait named by the current step's single TraitsCondition onto player
            // 1's first species, first trait slot; Single throws unless the step has exactly one
            // such condition.
            Run("drag " + CardName(Level.CurrentStep.Conditions.OfType<EvoSequence.TraitsCondition>().Single().Traits[0]) + " p1.s1.trait1", "wait 3");
        }

        private static string CardName(string type)
        {
            var hand = PlaySpace.GetLocalPlayerCardContainer();
            // Hand positions are 1-based in commands: a match at index 0 gives "card1". First
            // throws when no card in hand has that type.
            return "card" + (Enumerable.Range(0, hand.Count).First(c => hand.GetItem(c).card.CardType == type) + 1);
        }

        // Ends the turn and feeds until the game is over and the guide shows the win or lose step.
        private static void FinishTheGame()
        {
            Run("click endturn");
            // Each round waits for either the game's end or the local feeding turn with animations
            // done, and on a feeding turn feeds p1.s1. The loop ends when the game ends or a wait
            // times out, and then the following assert fails with the screen.
            while (WaitUntil(() => Api.ActivePhase == Phase.GAME_END || (Api.ActivePhase == Phase.FEEDING && PlaySpace.AnimationQueue.IsEmpty()
                && Api.ActivePlayer == Api.GetLocalPlayer().PlayerNum)) && Api.ActivePhase != Phase.GAME_END)
                Run("click p1.s1", "wait 2");
            // The end tally's NewGameButton appearing marks the end screen; the guide's win or
            // lose text follows it.
            Assert.True(WaitUntil(() => GameObject.Find("EndGamePipTally/Menu/NewGameButton") != null), Screen);
            WaitForGuide();
        }

        [Fact]
        public void TheMapShowsTheWateringHolesFromTheSavedProgress()
        {
            // Progress 6: holes 0 to 5 complete, 6 discovered and selected, 7 upcoming and 8
            // future.
            OpenMap(6);
            string screen = Screen;
            Assert.Contains(Hole(0) + ": WateringHole Complete", screen);
            Assert.Contains(Hole(5) + ": WateringHole Complete", screen);
            Assert.Contains(Hole(6) + ": WateringHole DiscoveredAndSelected", screen);
            Assert.Contains(Hole(7) + ": WateringHole Upcoming", screen);
            Assert.Contains(Hole(8) + ": WateringHole Future", screen);
            Assert.Contains("InfoPanel/Title: \"Watering Hole 6: Scavenger\"", screen);
        }

        [Fact]
        public void AFirstVisitPlaysTheTrailerThenAsksExperiencedOrNovice()
        {
            // A new data directory started straight on the map has no progress, which makes it the
            // first visit.
            Start("--scene", "CampaignMap");
            Step(1f);
            Assert.Contains("TrailerViewer(Clone)/SkipButton", Screen);
            Assert.DoesNotContain("CampaignInitial", Screen);
            // Waits the trailer's full length plus a second, so it ends without the skip button.
            Step(Evolution.Host.CampaignMapScene.TrailerLength + 1f);
            Assert.DoesNotContain("TrailerViewer", Screen);
            Run("click NoviceButton");
            Step(3f);
            // The novice answer sets progress to 1, selecting hole 1.
            Assert.Equal(1, Platform.TutorialProgress);
            Assert.Contains(Hole(1) + ": WateringHole DiscoveredAndSelected", Screen);
            Assert.Contains("Watering Hole 1: Foraging", Screen);
        }

        [Fact]
        public void LoggingInOnTheFirstVisitAsksForTheEmailFirst()
        {
            Start("--scene", "CampaignMap");
            Step(1f);
            Run("click SkipButton");
            Step(1.5f);
            // Only the password is typed, so the login fails with an error and the panel stays
            // open.
            Run("click LogInButton", "type LoginPanel/Password secret1", "click LoginButton");
            Assert.Contains("LoginPanel/Error: \"Error_0001\"", Screen);
            Assert.Contains("LoginPanel/LoginButton", Screen);
        }

        [Fact]
        public void PickingAWateringHoleShowsItsInfoAndPlayLoadsTheLevel()
        {
            OpenMap(6);
            Run("click " + Hole(3));
            Assert.Contains("InfoPanel/Title: \"Watering Hole 3: Carnivore\"", Screen);
            Assert.Contains(Hole(3) + ": WateringHole CompleteAndSelected", Screen);
            // Hole 9 lies beyond progress 6; clicking it leaves the info panel on hole 3.
            Run("click " + Hole(9));
            Assert.Contains("Watering Hole 3: Carnivore", Screen);
            Run("click InfoPanel/PlayButton");
            Step(0.5f);
            Assert.Equal("Loading", Scene);
            // Playing records the choice as a Tutorial sequence with index 3.
            Assert.Equal(EvoSequence.SequenceType.Tutorial, Platform.SelectedSequenceType);
            Assert.Equal(3, Platform.SelectedSequenceIndex);
            Run("click ContinueButton");
            Step(0.5f);
            Assert.Equal("PlaySpace", Scene);
        }

        [Fact]
        public void BehindThePaywallALevelFrom13OnShowsThePaywallAndStaysLocked()
        {
            // With progress 14 hole 12 loads; the map is then opened again on a fresh run to try
            // hole 13.
            OpenMap(14);
            Run("click " + Hole(12), "click InfoPanel/PlayButton");
            Step(0.5f);
            Assert.Equal("Loading", Scene);
            OpenMap(14);
            Run("click " + Hole(13), "click InfoPanel/PlayButton");
            Step(0.5f);
            Assert.Equal("CampaignMap", Scene);
            Assert.Contains("Paywall(Clone)/BuyButton", Screen);
            // Pressing Buy without a completed purchase leaves the platform locked, and Play stays
            // on the map.
            Run("click Paywall(Clone)/BuyButton");
            Step(1f);
            Assert.False(Platform.PlatformUnlocked);
            Run("click Paywall(Clone)/CloseButton", "click InfoPanel/PlayButton");
            Step(0.5f);
            Assert.Equal("CampaignMap", Scene);
        }

        [Fact]
        public void BehindThePaywallLevel12sNextOptionLeadsToTheMapNotToLevel13()
        {
            OpenMap(12);
            Play(12);
            // card2 is the food card for this level.
            PlayTheTrait("card2");
            FinishTheGame();
            Assert.Contains("You won!", Guide);
            Run("click EndGamePipTally/Menu/NewGameButton");
            // A win on 12 sets progress to 13; the next option then goes through the loading
            // screen to the map, where 13 shows the paywall.
            Assert.Equal(13, Platform.TutorialProgress);
            Step(0.5f);
            Run("click ContinueButton");
            Step(3f);
            Assert.Equal("CampaignMap", Scene);
            Run("click " + Hole(13), "click InfoPanel/PlayButton");
            Assert.Contains("Paywall(Clone)/BuyButton", Screen);
        }

        [Fact]
        public void TheDifficultySwitchOpensThePaywallUntilBoughtThenAsksForAWinFirst()
        {
            OpenMap(6);
            Run("click CampaignHUD/DifficultyButton");
            Assert.Contains("Paywall(Clone)/BuyButton", Screen);
            Assert.DoesNotContain("DifficultyUnlockDialog", Screen);
            Run("click Paywall(Clone)/CloseButton");
            // The test store completes the unlock purchase directly; the step lets the platform
            // register it.
            UnityEngine.Purchasing.TestStore.CompletePurchase("com.dalteza.evolutiongame.unlock");
            Step(0.5f);
            Assert.True(Platform.PlatformUnlocked);
            Run("click CampaignHUD/DifficultyButton");
            // Once unlocked, the difficulty switch still asks for a win first, offering Play Now
            // instead of the save dialog.
            Assert.Contains("DifficultyUnlockDialog/PlayNowButton", Screen);
            Assert.DoesNotContain("DifficultyDialog/SaveButton", Screen);
            Run("click DifficultyUnlockDialog/PlayNowButton");
            Step(0.5f);
            Assert.Equal("Loading", Scene);
        }

        [Fact]
        public void OnboardingAtTheBaseCampRefusesTakenNamesAndShowsThePaywallBeforeRegistering()
        {
            Start();
            Step(0.5f);
            // The alias is set in a first run; OpenMap then restarts on a new data directory, yet
            // the name is reported as taken.
            Platform.PlayerAlias = "Darwin";
            Step(0.5f);
            // Progress 4, not onboarded, cached 3: the map opens onboarding's name panel.
            OpenMap(4, false, 3);
            Assert.Contains("Onboarding(Clone)/NamePanel", Screen);
            Run("type Onboarding(Clone)/NamePanel/Name Darwin");
            Step(0.5f);
            Assert.Contains("NamePanel/Error: \"Onboarding_Name_Error\"", Screen);
            Run("type Onboarding(Clone)/NamePanel/Name Bullshit");
            Step(0.5f);
            Assert.Contains("NamePanel/Error: \"Onboarding_Name_Profane\"", Screen);
            Run("type Onboarding(Clone)/NamePanel/Name Wallace");
            Step(0.5f);
            Run("click NamePanel/ContinueButton");
            Step(0.5f);
            // The paywall comes before the email panel; closing it reveals that panel.
            Assert.Contains("Paywall(Clone)/BuyButton", Screen);
            Assert.DoesNotContain("EmailPanel/SkipButton", Screen);
            Run("click Paywall(Clone)/CloseButton", "type EmailPanel/Email wallace@example.com", "type EmailPanel/Password malay123", "click EmailPanel/CreateAccountButton");
            Step(1f);
            Assert.True(Platform.Onboarded);
            Assert.False(Platform.PlatformUnlocked);
            Run("click NotificationPanel/GotItButton", "click ConfirmPanel/ContinueButton");
            Step(2f);
            Assert.DoesNotContain("Onboarding(Clone)", Screen);
            Assert.Contains("CampaignHUD/DifficultyButton", Screen);
        }

        [Fact]
        public void TheCompletedCampaignShowsItsEndingAndPlayNowGoesToTheMainMenu()
        {
            // Progress 25 with cached 24 shows the campaign ending.
            OpenMap(25, true, 24);
            Assert.Contains("CampaignEnding(Clone)/PlayNowButton", Screen);
            Run("click CampaignEnding(Clone)/PlayNowButton");
            Assert.True(Platform.CampaignCompleted);
            Step(0.5f);
            Run("click ContinueButton");
            Step(0.5f);
            Assert.Equal("MainMenu", Scene);
        }

        [Fact]
        public void TheDemoEndingStartsTheCampaignOver()
        {
            Start("--scene", "DemoEnding");
            // Progress is set after the start; the ending's Continue resets it to 0.
            Platform.TutorialProgress = 7;
            Run("click DemoEnding/ContinueButton");
            Assert.Equal(0, Platform.TutorialProgress);
            Step(0.5f);
            Run("click ContinueButton");
            Step(0.5f);
            Assert.Equal("CampaignMap", Scene);
        }

        [Fact]
        public void OnceOnboardedTheSettingsAndBackButtonsLeaveForTheMainMenu()
        {
            OpenMap(6);
            Run("click SettingsButton");
            Step(0.5f);
            Run("click Settings/Panel/MainMenuButton");
            Step(0.5f);
            Assert.Equal("Loading", Scene);
            // A second fresh map checks the HUD's Back button the same way.
            OpenMap(6);
            Run("click CampaignHUD/BackButton");
            Step(0.5f);
            Run("click ContinueButton");
            Step(0.5f);
            Assert.Equal("MainMenu", Scene);
        }

        [Fact]
        public void TheSettingsPanelSetsVolumesAndQuitsAfterConfirming()
        {
            // Not onboarded, so the settings panel has no main-menu button.
            OpenMap(2, false);
            Run("click SettingsButton");
            Step(0.5f);
            Assert.DoesNotContain("Settings/Panel/MainMenuButton", Screen);
            Run("click Settings/Panel/MusicMin");
            Assert.Equal(0f, Platform.MusicVolume);
            Run("click Settings/Panel/QuitButton", "click LeaveConfirm/YesButton");
            Step(0.5f);
            Assert.True(Application.QuitRequested);
        }

        [Fact]
        public void TheChoiceSequenceStartedByItselfShowsTheInitialSequenceAndItsOptionLoadsTheLevel()
        {
            Start("--scene", "ChoiceSequence");
            Step(2f);
            Assert.Contains("SequenceOption(Clone)/Text: \"Have you played Evolution before?\"", Screen);
            Run("click SequenceOption(Clone)/Option0");
            Step(0.5f);
            Run("click ContinueButton");
            Assert.True(WaitUntil(() => PlaySpace && Level != null));
            // Option 0 of the initial question loads sequence index 1.
            Assert.Equal(1, Level.SequenceIndex);
        }

        [Fact]
        public void ALevelPlaysItsIntroAndGuideAndAWrongMoveFailsUntilTheRetryUndoesIt()
        {
            OpenMap(2, false);
            Platform.SelectedCampaignProgress = 2;
            Play(2);
            Assert.True(WaitUntil(() => Screen.Contains("SequenceIntro(Clone)/Bubble/Text: \"Welcome to the island!")));
            Run("click SequenceIntro(Clone)/NextButton");
            Assert.True(WaitUntil(() => Screen.Contains("SequenceIntro(Clone)/Bubble/Text: \"This one is about Long Neck.\"")));
            Run("click SequenceIntro(Clone)/NextButton");
            WaitForGuide();
            Assert.Contains("Long Neck gives its species", Guide);
            Run("click SequenceHost(Clone)/Buttons/NextButton", "wait 1");
            // After the first Next the level is still on step 0.
            Assert.Equal(0, Level.StepIndex);
            Run("click SequenceHost(Clone)/Buttons/NextButton");
            WaitForGuide();
            Assert.Contains("Choose a food card", Guide);

            // The food card's phase change opens the trait step; a card played as a new species fails it
            Run("drag card2 foodspot");
            WaitForMyTurn(Phase.TRAIT_PLAY);
            Assert.Contains("Now play Long Neck on your species.", Guide);
            // card1 dragged to p1.right makes a new species, which fails the step; the retry
            // removes it again, leaving one species and three cards in hand.
            Run("drag card1 p1.right", "wait 3");
            Assert.True(Level.HasFailed);
            Assert.Contains("That was not Long Neck on your species.", Screen);
            Assert.Equal(2, Api.GetLocalPlayer().AllSpecies.Count);
            Run("click SequenceHost(Clone)/Buttons/RetryButton", "wait 3");
            Assert.False(Level.HasFailed);
            Assert.Single(Api.GetLocalPlayer().AllSpecies);
            Assert.Equal(3, Api.GetLocalPlayer().CardsInHand.Count);

            Run("drag " + CardName("LongNeck") + " p1.s1.trait1", "wait 3");
            Assert.Contains("traits LongNeck", Screen);
            Assert.Contains("end your turn", Guide);
            FinishTheGame();
            Assert.Contains("You won!", Guide);
        }

        [Fact]
        public void FinishingALevelSavesTheProgressAndTheMapOpensAfterIt()
        {
            // The experienced answer followed by a win leaves progress 4.
            Start("--scene", "CampaignMap");
            Step(1f);
            Run("click SkipButton");
            Step(1.5f);
            Run("click ExperiencedButton");
            Step(3f);
            Run("click InfoPanel/PlayButton");
            Step(0.5f);
            Run("click ContinueButton");
            Assert.True(WaitUntil(() => PlaySpace && Level != null));
            PlayTheTrait("card2");
            FinishTheGame();
            Assert.Contains("You won!", Guide);
            Run("click EndGamePipTally/Menu/MainMenuButton");
            Assert.Equal(4, Platform.TutorialProgress);
            Step(0.5f);
            Run("click ContinueButton");
            Step(4f);
            Assert.Equal("CampaignMap", Scene);
            // Not yet onboarded, so the reopened map shows the name panel.
            Assert.Contains(Hole(0) + ": WateringHole Complete", Screen);
            Assert.Contains("Onboarding(Clone)/NamePanel", Screen);
        }

        [Fact]
        public void InHardModeTheLevelsProgressIsTheHardCampaignsAndTheNextOptionLoadsTheNextLevel()
        {
            Start();
            Step(0.2f);
            Platform.SequenceHardMode = true;
            OpenMapAgain(hardProgress: 9);
            Play(9);
            // In hard mode at level 9 the second player's difficulty in the serialized state is
            // Intermediate.
            Assert.Equal(AIDifficulty.Intermediate.ToString(), JsonUtility.FromJson<GameState>(Api.ToJSON(0)).Players[1].Difficulty);
            PlayTheTrait("card2");
            FinishTheGame();
            Run("click EndGamePipTally/Menu/NewGameButton");
            // A hard win raises only the hard progress, 9 to 10; the next option loads level 10
            // directly.
            Assert.Equal(10, Platform.CampaignHardProgress);
            Assert.Equal(4, Platform.TutorialProgress);
            Step(0.5f);
            Assert.Equal("Loading", Scene);
            Assert.Equal(10, Platform.SelectedSequenceIndex);
        }

        // The first visit's novice start of the first level, up to its food-card step.
        private static void StartTheFirstLevel()
        {
            Start("--scene", "CampaignMap");
            Step(1f);
            Run("click SkipButton");
            Step(1.5f);
            Run("click NoviceButton");
            Step(3f);
            Run("click InfoPanel/PlayButton");
            Step(0.5f);
            Run("click ContinueButton");
            // Waits for the intro's skip button, then skips the intro.
            Assert.True(WaitUntil(() => GameObject.Find("SequenceIntro(Clone)/SkipButton") != null));
            Run("click SequenceIntro(Clone)/SkipButton");
            WaitForGuide();
            Run("click SequenceHost(Clone)/Buttons/NextButton", "wait 1", "click SequenceHost(Clone)/Buttons/NextButton", "wait 1");
            WaitForGuide();
            Assert.Contains("Put your Warning Call card on the food spot", Guide);
        }

        [Fact]
        public void AWrongFoodCardFailsTheStepAndAfterTheRetryThatCardIsPlayedAsTheTrait()
        {
            StartTheFirstLevel();
            // A wrong food card fails the step; four cards stay in hand, and after the retry the
            // same card is played as the trait.
            Run("drag " + CardName("Foraging") + " foodspot", "wait 3");
            Assert.True(Level.HasFailed);
            Assert.Equal(4, Api.GetLocalPlayer().CardsInHand.Count);
            Run("click SequenceHost(Clone)/Buttons/RetryButton", "wait 3");
            Assert.False(Level.HasFailed);

            Run("drag " + CardName("WarningCall") + " foodspot");
            WaitForMyTurn(Phase.TRAIT_PLAY);
            Run("drag " + CardName("Foraging") + " p1.s1.trait1", "wait 3");
            Assert.Contains("p1.s1: population 1, body size 1, food 0, traits Foraging", Screen);
        }

        [Fact]
        public void TheFirstLevelsSecondPartFollowsTheFirstAndItsNextOptionOpensTheMap()
        {
            StartTheFirstLevel();
            // card3 goes on the food spot.
            Run("drag card3 foodspot");
            WaitForMyTurn(Phase.TRAIT_PLAY);
            Run("drag " + CardName("Foraging") + " p1.s1.trait1", "wait 3");
            FinishTheGame();
            Run("click EndGamePipTally/Menu/NewGameButton");
            Step(0.5f);
            // The next option of the first part selects part 2 of level 1.
            Assert.Equal(2, Platform.SelectedSequencePart);
            Run("click ContinueButton");
            Assert.True(WaitUntil(() => PlaySpace && Level != null));
            Assert.Equal(1, Level.SequenceIndex);
            Assert.Equal(2, Level.SequencePart);

            // The second part keeps its part number, so its next option leads to the map, where level 2 is next
            WaitForGuide();
            PlayTheTrait(CardName("WarningCall"));
            WaitForGuide();
            // Burrowing goes on the species' size slot.
            Run("drag " + CardName("Burrowing") + " p1.s1.size", "wait 3");
            FinishTheGame();
            Assert.Contains("You won!", Guide);
            Run("click EndGamePipTally/Menu/NewGameButton");
            Step(0.5f);
            Run("click ContinueButton");
            Step(3f);
            Assert.Equal("CampaignMap", Scene);
            // Finishing the second part leaves progress 2.
            Assert.Equal(2, Platform.TutorialProgress);
        }

        [Fact]
        public void AHalfPlayedLevelIsResumedFromTheMenusCampaignButtonAfterAStart()
        {
            OpenMap(6);
            Play(6);
            PlayTheFoodCard("card2");
            // The step index is kept; StartAgain reuses the data directory, so the half-played
            // level is found in the saved files.
            int step = Level.StepIndex;
            StartAgain();
            Step(0.2f);
            Run("click ContinueButton");
            Step(1f);
            Run("click LocalScroll/MainPage/CampaignButton");
            // The Campaign button asks whether to restart the sequence; Yes resumes it at the same
            // step.
            Assert.Contains("Alerts/YesNoAlert/Text: term Restart_Sequence", Screen);
            Run("click YesNoAlert/YesButton");
            Step(0.5f);
            Run("click ContinueButton");
            Assert.True(WaitUntil(() => PlaySpace && Level != null));
            WaitForMyTurn(Phase.TRAIT_PLAY);
            Assert.Equal(6, Level.SequenceIndex);
            Assert.Equal(step, Level.StepIndex);
            WaitForGuide();
            Assert.Contains("Now play Scavenger on your species.", Guide);
            Run("drag card1 p1.s1.trait1", "wait 3");
            Assert.Contains("traits Scavenger", Screen);
            // Playing the step's trait advances the level by exactly one step.
            Assert.Equal(step + 1, Level.StepIndex);
        }

        [Fact]
        public void AHalfPlayedLevelLeftForTheMapIsResumedOnTheMapAfterAStart()
        {
            OpenMap(6);
            Play(6);
            PlayTheFoodCard("card2");
            int step = Level.StepIndex;
            // Leaving through the play space's settings brings the map back, not the main menu.
            Run("click SettingsButton", "wait 1", "click PlaySpaceSettings/Main/MainMenuButton");
            Step(0.5f);
            Run("click ContinueButton");
            Step(3f);
            Assert.Equal("CampaignMap", Scene);
            // Restarting straight on the map, picking hole 6 offers to resume the level that was
            // left.
            StartAgain("--scene", "CampaignMap");
            Step(3f);
            Run("click " + Hole(6), "click InfoPanel/PlayButton");
            Assert.Contains("ResumeAlert/Text: \"Resume the level you left, or discard it?\"", Screen);
            Run("click ResumeAlert/ResumeButton");
            Step(0.5f);
            Run("click ContinueButton");
            Assert.True(WaitUntil(() => PlaySpace && Level != null));
            WaitForMyTurn(Phase.TRAIT_PLAY);
            Assert.Equal(6, Level.SequenceIndex);
            Assert.Equal(step, Level.StepIndex);
            WaitForGuide();
            Assert.Contains("Now play Scavenger on your species.", Guide);
        }
    }
}
