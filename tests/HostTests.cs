/*
 * Drives the host program through its scenes in-process, with each test on a fresh temporary data
 * directory. Each test restarts the engine loop with that directory and a fixed seed, then
 * advances simulated time in fixed frames. It then checks the active scene and the state held by
 * the platform and game singletons. Those singletons and the engine loop are shared by the whole
 * process, so the assembly-level attribute turns off parallel test runs. Files on disk link two
 * starts on one directory: AIs added in one start come back in the next.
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

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Evolution.Tests
{
    // The program's jobs, run from the host's scenes on a temporary data directory each.
    public class HostTests
    {
        private static string NewDataDirectory()
        {
            // The GUID in compact "N" form makes each directory name unique, so no test sees
            // another test's save files.
            string dir = Path.Combine(Path.GetTempPath(), "evo-host-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        private static void Start(string data, params string[] args)
        {
            // Runs before every start, so a second start within one test, as after SaveTwoAIs,
            // begins from a stopped loop.
            EngineLoop.Shutdown();
            // The directory and seed come first, and the test's extra arguments are appended:
            // Start(d, "--scene", "PlaySpace") passes --data d --seed 5 --scene PlaySpace.
            HostProgram.Start(new[] { "--data", data, "--seed", "5" }.Concat(args).ToArray());
        }

        private static void Step(float seconds)
        {
            // Whole frames of FrameTime are stepped until the summed time reaches the request, so
            // about ceiling(seconds / FrameTime) frames run. If FrameTime were 0.02, Step(0.2f)
            // would run ten frames, or eleven if float rounding leaves t just below 0.2.
            for (float t = 0; t < seconds; t += HostProgram.FrameTime) EngineLoop.Step(HostProgram.FrameTime);
        }

        private static string Scene => SceneManager.GetActiveScene().name;

        private static void Continue()
        {
            // Needs the Loading scene to be up after a short wait. The button is pressed through
            // the host's command interpreter with output discarded, and the extra step lets the
            // next scene become active.
            Step(0.2f);
            Assert.Equal("Loading", Scene);
            HostProgram.Execute("click ContinueButton", TextWriter.Null);
            Step(0.2f);
        }

        private static void SaveTwoAIs(string data)
        {
            // The two AIs are added on a running start. Tests that start again on the same
            // directory find them there, which gives three players with the human.
            Start(data);
            PlatformManager.Instance.AddAI(AIDifficulty.Expert, AIPersonality.Carnivore);
            PlatformManager.Instance.AddAI(AIDifficulty.Beginner, AIPersonality.Glutton);
        }

        [Fact]
        public void StartGoesFromBootThroughLoadingToTheMainMenuBehindThePaywall()
        {
            string data = NewDataDirectory();
            // A persistent save file already exists while Loading is shown, and the platform stays
            // locked through to the main menu.
            Start(data);
            Step(0.2f);
            Assert.Equal("Loading", Scene);
            Assert.True(File.Exists(Path.Combine(data, "Persistent", "save.bin")));
            Assert.False(PlatformManager.Instance.PlatformUnlocked);
            Continue();
            Assert.Equal("MainMenu", Scene);
            Assert.False(PlatformManager.Instance.PlatformUnlocked);
        }

        [Fact]
        public void PlaySceneLaunchedDirectlyBuildsTheSavedAIGameInTheFoodCardPhase()
        {
            string data = NewDataDirectory();
            SaveTwoAIs(data);
            // Launching straight into PlaySpace skips the menu, and the game is built from the AIs
            // recorded by the previous start.
            Start(data, "--scene", "PlaySpace");
            Step(12f); // the nameplates and phase banners play before the food-card phase
            EvoApi api = EvoManager.Instance.EvoAPI;
            Assert.Equal("PlaySpace", Scene);
            Assert.Equal(Phase.FOOD_CARD, api.ActivePhase);
            Assert.Equal(1, api.CurrentRound);
            Assert.Equal(3, api.Players.Count);
            // Player 1 is the first AI added. Its name is the localized translation of a term
            // built from its difficulty and personality.
            Assert.Equal(I2.Loc.LocalizationManager.GetTermTranslation("AI_Expert_Carnivore_Name"), api.Players[1].PlayerName);
            // The saved game is JSON that reads back as a GameState and already lists all three
            // players.
            GameState saved = JsonUtility.FromJson<GameState>(PlatformManager.Instance.SavedGame);
            Assert.Equal(3, saved.Players.Count);
        }

        [Fact]
        public void LoadPlaySpaceGoesThroughLoadingAndWaitsForTheContinueButton()
        {
            string data = NewDataDirectory();
            SaveTwoAIs(data);
            // This Continue acts on the start made inside SaveTwoAIs, whose loading pass is still
            // waiting for the button.
            Continue();
            Assert.Equal("MainMenu", Scene);
            PlatformManager.Instance.LoadPlaySpace();
            Step(0.5f);
            Assert.Equal("Loading", Scene);
            // Loading has reached at least 0.9 while scene activation is still held back, so
            // PlaySpace waits for the continue button.
            Assert.True(PlatformManager.Instance.LoadProgress >= 0.9f);
            Assert.False(PlatformManager.Instance.LoadAllowSceneActivation);
            Continue();
            Assert.Equal("PlaySpace", Scene);
            Step(12f);
            Assert.Equal(Phase.FOOD_CARD, EvoManager.Instance.EvoAPI.ActivePhase);
        }

        [Fact]
        public void ASavedGameIsResumedInTheSamePhase()
        {
            string data = NewDataDirectory();
            SaveTwoAIs(data);
            Start(data, "--scene", "PlaySpace");
            Step(12f);
            // Names and deck size are captured before the reload so that the resumed game can be
            // compared with them.
            string[] players = EvoManager.Instance.EvoAPI.Players.Select(p => p.PlayerName).ToArray();
            int deckSize = EvoManager.Instance.EvoAPI.DeckSize;
            // The flag is set before ReloadPlaySpace, and it reads false again once the reloaded
            // game is running.
            PlatformManager.Instance.ReloadSavedGame = true;
            PlatformManager.Instance.ReloadPlaySpace();
            Continue();
            Assert.Equal("PlaySpace", Scene);
            Step(12f);
            EvoApi api = EvoManager.Instance.EvoAPI;
            // SP_Reload: once the reloaded phase is under way the game goes on as SP_New (EvoApi)
            Assert.Equal(deckSize, api.DeckSize);
            Assert.Equal(Phase.FOOD_CARD, api.ActivePhase);
            Assert.Equal(1, api.CurrentRound);
            Assert.Equal(players, api.Players.Select(p => p.PlayerName).ToArray());
            Assert.False(PlatformManager.Instance.ReloadSavedGame);
        }

        [Fact]
        public void AChallengeIsPlayedWithItsSettingsAndWinCondition()
        {
            string data = NewDataDirectory();
            SaveTwoAIs(data);
            Start(data, "--scene", "PlaySpace");
            // The challenge is assigned after the start but before any frame runs. It is consumed
            // during setup, which leaves CurrentChallenge null.
            PlatformManager.Instance.CurrentChallenge = new ChallengeState
            {
                WinState = WinCondition.Vegetarian, WinFactor = 3,
                OverrideStartingPopulation = true, StartingPopulation = 2,
            };
            Step(3.2f);
            EvoApi api = EvoManager.Instance.EvoAPI;
            Assert.Equal(GameFormat.Challenge, api.GetCurrentGameFormat());
            Assert.Equal(WinCondition.Vegetarian, api.WinCondition);
            Assert.Equal(3, api.WinFactor);
            // The starting-population override leaves the player count alone: the two saved AIs
            // plus the human.
            Assert.Equal(3, api.Players.Count);
            Assert.Null(PlatformManager.Instance.CurrentChallenge);
        }

        [Fact]
        public void AnAISimulationBatchPlaysItsGamesAndWritesItsDataFileWithTheStatistics()
        {
            string data = NewDataDirectory();
            // A settings file under Cache/Game Scenarios turns the PlaySpace launch into a batch
            // of two simulated games with statistics switched on.
            Directory.CreateDirectory(Path.Combine(data, "Cache", "Game Scenarios"));
            File.WriteAllText(Path.Combine(data, "Cache", "Game Scenarios", "AITypesForSimulation.json"),
                "{\"MaxNumberOfSimulations\":2,\"Players\":2,\"AIDifficulties\":[2,3],\"AIPersonalities\":[1,1],"
                + "\"ShowTraitStatistics\":true,\"NewSpeciesCreated\":true,\"ShowFeedingStatistics\":true,\"FoodFromPlants\":true}");
            Start(data, "--scene", "PlaySpace");
            string results = Path.Combine(data, "Cache", "AI Simulation data");
            // Polls frame by frame, for at most 3000 frames, until the results directory appears.
            // If it never appears, the loop ends and Single below fails.
            for (int i = 0; i < 3000 && !Directory.Exists(results); i++) EngineLoop.Step(HostProgram.FrameTime);
            Assert.Equal(2, PlatformManager.Instance.SimulationsRun);
            string file = Directory.GetFiles(results).Single();
            Assert.Contains("Total Simulations Run : 2", File.ReadAllText(file));
            Assert.Contains("AI_Expert_Balanced New Species- ", File.ReadAllText(file));
            Assert.Contains("AI_Expert_Balanced Food (Plant)- ", File.ReadAllText(file));
            // Once the batch is finished and its file is written, the application has asked to
            // quit.
            Assert.True(Application.QuitRequested);
        }
    }
}
