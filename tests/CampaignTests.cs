using System;
using System.IO;
using System.Linq;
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
        private static PlatformManager Platform => PlatformManager.Instance;

        private static string Scene => SceneManager.GetActiveScene().name;

        private static void Start(params string[] args)
        {
            string data = Path.Combine(Path.GetTempPath(), "evo-campaign-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            EngineLoop.Shutdown();
            HostProgram.Start(new[] { "--data", data, "--seed", "5" }.Concat(args).ToArray());
        }

        private static void Step(float seconds)
        {
            for (float t = 0; t < seconds; t += HostProgram.FrameTime) EngineLoop.Step(HostProgram.FrameTime);
        }

        private static string Run(params string[] commands)
        {
            var output = new StringWriter();
            foreach (string command in commands) HostProgram.Execute(command, output);
            return output.ToString();
        }

        private static string Screen => HostProgram.Screen();

        // The map opened with the menu's Campaign button from saved progress, through the loading screen, its path drawn.
        private static void OpenMap(int progress, bool onboarded = true, int cached = -1)
        {
            Start();
            Step(0.2f);
            Platform.TutorialProgress = progress;
            Platform.TutorialProgressCached = cached >= 0 ? cached : Math.Max(0, progress - 1);
            Platform.Onboarded = onboarded;
            Run("click ContinueButton");
            Step(0.5f);
            Run("click LocalScroll/MainPage/CampaignButton");
            Step(0.5f);
            Run("click ContinueButton");
            Step(3f);
            Assert.Equal("CampaignMap", Scene);
        }

        private static string Hole(int index) => "CampaignMap/WateringHoles/" + index.ToString("00");

        [Fact]
        public void TheMapShowsTheWateringHolesFromTheSavedProgress()
        {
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
            Start("--scene", "CampaignMap");
            Step(1f);
            Assert.Contains("TrailerViewer(Clone)/SkipButton", Screen);
            Assert.DoesNotContain("CampaignInitial", Screen);
            Step(Evolution.Host.CampaignMapScene.TrailerLength + 1f);
            Assert.DoesNotContain("TrailerViewer", Screen);
            Run("click NoviceButton");
            Step(3f);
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
            Run("click " + Hole(9));
            Assert.Contains("Watering Hole 3: Carnivore", Screen);
            Run("click InfoPanel/PlayButton");
            Step(0.5f);
            Assert.Equal("Loading", Scene);
            Assert.Equal(EvoSequence.SequenceType.Tutorial, Platform.SelectedSequenceType);
            Assert.Equal(3, Platform.SelectedSequenceIndex);
            Run("click ContinueButton");
            Step(0.5f);
            Assert.Equal("PlaySpace", Scene);
        }

        [Fact]
        public void BehindThePaywallALevelFrom13OnShowsThePaywallAndStaysLocked()
        {
            OpenMap(14);
            Run("click " + Hole(12), "click InfoPanel/PlayButton");
            Step(0.5f);
            Assert.Equal("Loading", Scene);
            OpenMap(14);
            Run("click " + Hole(13), "click InfoPanel/PlayButton");
            Step(0.5f);
            Assert.Equal("CampaignMap", Scene);
            Assert.Contains("Paywall(Clone)/BuyButton", Screen);
            Run("click Paywall(Clone)/BuyButton");
            Step(1f);
            Assert.False(Platform.PlatformUnlocked);
            Run("click Paywall(Clone)/CloseButton", "click InfoPanel/PlayButton");
            Step(0.5f);
            Assert.Equal("CampaignMap", Scene);
        }

        [Fact]
        public void TheDifficultySwitchOpensThePaywallUntilBoughtThenAsksForAWinFirst()
        {
            OpenMap(6);
            Run("click CampaignHUD/DifficultyButton");
            Assert.Contains("Paywall(Clone)/BuyButton", Screen);
            Assert.DoesNotContain("DifficultyUnlockDialog", Screen);
            Run("click Paywall(Clone)/CloseButton");
            UnityEngine.Purchasing.TestStore.CompletePurchase("com.dalteza.evolutiongame.unlock");
            Step(0.5f);
            Assert.True(Platform.PlatformUnlocked);
            Run("click CampaignHUD/DifficultyButton");
            Assert.Contains("DifficultyUnlockDialog/PlayNowButton", Screen);
            Assert.DoesNotContain("DifficultyDialog/SaveButton", Screen);
            Run("click DifficultyUnlockDialog/PlayNowButton");
            Step(0.5f);
            Assert.Equal("Loading", Scene);
        }

        [Fact]
        public void AHalfPlayedLevelIsResumedOrDiscardedFromTheMap()
        {
            OpenMap(6);
            Platform.SavedSequence = "{}";
            Platform.SavedSequenceIndex = 5;
            Run("click InfoPanel/PlayButton");
            Assert.Contains("ResumeAlert/Text: \"Resume the level you left, or discard it?\"", Screen);
            Run("click ResumeAlert/DiscardButton");
            Step(0.5f);
            Assert.Equal("Loading", Scene);
            Assert.False(Platform.HasSavedSequence);
            Assert.False(Platform.ReloadSavedSequence);
            Assert.Equal(6, Platform.SelectedSequenceIndex);
        }

        [Fact]
        public void TheMenusCampaignButtonAsksToResumeAHalfPlayedLevelAndDiscardingOpensTheMap()
        {
            Start();
            Step(0.2f);
            Platform.SavedSequence = "{}";
            Platform.SavedSequenceIndex = 2;
            Run("click ContinueButton");
            Step(0.5f);
            Run("click LocalScroll/MainPage/CampaignButton");
            Assert.Contains("Alerts/YesNoAlert/Text: term Restart_Sequence", Screen);
            Run("click YesNoAlert/NoButton");
            Step(0.5f);
            Assert.False(Platform.HasSavedSequence);
            Run("click ContinueButton");
            Step(0.5f);
            Assert.Equal("CampaignMap", Scene);
        }

        [Fact]
        public void OnboardingAtTheBaseCampRefusesTakenNamesAndShowsThePaywallBeforeRegistering()
        {
            Start();
            Step(0.5f);
            Platform.PlayerAlias = "Darwin";
            Step(0.5f);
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
        public void AChoiceSequenceShowsItsTextAndItsOptionsLoadTheirLevel()
        {
            Start();
            Platform.SelectedSequenceType = EvoSequence.SequenceType.Tutorial;
            Platform.SelectedSequenceIndex = 1;
            SceneManager.LoadScene("ChoiceSequence");
            Step(2f);
            Assert.Contains("SequenceOption(Clone)/Text: \"Have you played Evolution before?\"", Screen);
            Run("click SequenceOption(Clone)/Option0");
            Step(0.5f);
            Assert.Equal("Loading", Scene);
            Assert.Equal(1, Platform.SelectedSequenceIndex);
        }
    }
}
