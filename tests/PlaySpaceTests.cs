using System;
using System.IO;
using System.Linq;
using Core.API;
using Evo;
using Evo.PlaySpace;
using HostProgram = Evolution.Host.Host;
using UnityEngine;
using Xunit;

namespace Evolution.Tests
{
    // A person's game against an AI in the play space, played through the host's table commands.
    public class PlaySpaceTests
    {
        /// <summary>
        /// Each of these is read again on every use, so after a restart or Resume they reach the
        /// new play space and not a destroyed one.
        /// </summary>
        private static PlaySpaceController PlaySpace => EvoManager.Instance.PlaySpaceController;
        private static EvoApi Api => EvoManager.Instance.EvoAPI;
        private static IPlayer Me => Api.GetLocalPlayer();
        private static CardContainer Hand => PlaySpace.GetLocalPlayerCardContainer();

        private static void StartGame(AIPersonality personality = AIPersonality.Glutton)
        {
            // A fresh data folder per test keeps earlier saved games and stats out; the game count
            // of 1 checked later relies on it.
            string data = Path.Combine(Path.GetTempPath(), "evo-ps-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            EngineLoop.Shutdown();
            HostProgram.Start(new[] { "--data", data, "--seed", "5" });
            PlatformManager.Instance.AddAI(AIDifficulty.Beginner, personality);
            // The first run only adds the AI; the second reopens the same data folder and seed
            // straight into the play space, so that game is played against it.
            EngineLoop.Shutdown();
            HostProgram.Start(new[] { "--data", data, "--seed", "5", "--scene", "PlaySpace" });
            Assert.True(WaitForMyTurn(Phase.FOOD_CARD));
        }

        // Runs frames until the table waits for the local player in that phase (its hand or its species are live).
        private static bool WaitForMyTurn(Phase phase, float seconds = 60f)
        {
            // Time is counted in simulated frames, so the limit bounds the steps taken, not
            // wall-clock time.
            for (float t = 0; t < seconds; t += HostProgram.FrameTime)
            {
                // `PlaySpace &&` is Unity's object test, false while the play space is missing or
                // destroyed, as during a reload. In feeding the hand is not the signal, so the
                // active player is compared instead.
                if (EvoManager.Instance.IsGameInitialized && PlaySpace && Api.ActivePhase == phase && PlaySpace.AnimationQueue.IsEmpty()
                    && (phase == Phase.FEEDING ? Api.ActivePlayer == Me.PlayerNum : !Hand.IsDisabled))
                    return true;
                EngineLoop.Step(HostProgram.FrameTime);
            }
            return false;
        }

        // Resumes the saved game (saved at the food-card phase) after the test has changed it: hands and species
        // of the test's own, their cards taken from the deck.
        private static void ResumeWith(Action<GameState> change)
        {
            GameState state = JsonUtility.FromJson<GameState>(PlatformManager.Instance.SavedGame);
            foreach (PlayerState player in state.Players)
            {
                // Dealt cards go back to the deck before the change, so Take can find any card by
                // name and the hands the change replaces do not drop out of the game.
                state.Deck.AddRange(player.Hand);
                player.Hand.Clear();
            }
            change(state);
            PlatformManager.Instance.SavedGame = JsonUtility.ToJson(state);
            Resume();
        }

        // Quits to the saved game and starts it again, as the main menu's resume does (ReloadSavedGame).
        private static void Resume()
        {
            PlatformManager.Instance.ReloadSavedGame = true;
            PlatformManager.Instance.ReloadPlaySpace();
            // The loading screen waits for its continue button once the play space has loaded
            Assert.True(WaitUntil(() => PlatformManager.Instance.LoadProgress >= 0.9f && GameObject.Find("ContinueButton") != null, 10f));
            Run("wait 0.2", "click ContinueButton");
            Assert.True(WaitForMyTurn(Phase.FOOD_CARD));
        }

        private static void ResumeWith(string[] hand) => ResumeWith(state =>
        {
            state.Players[0].Hand = hand.Select(name => Take(state, name)).ToList();
            // A fixed hand for the AI, so its play does not depend on the deal.
            state.Players[1].Hand = new[] { "WarningCall", "WarningCall", "WarningCall" }.Select(name => Take(state, name)).ToList();
        });

        private static SpeciesState Species(GameState state, int population, int bodySize, params string[] traits) =>
            new SpeciesState { Population = population, BodySize = bodySize, Traits = traits.Select(name => Take(state, name)).ToList() };

        private static CardState Take(GameState state, string name, int foodValue = int.MinValue)
        {
            // From the deck, or from the cards a two-player game puts aside
            CardState card = state.Deck.Concat(state.Discard).First(c => c.Name == name && (foodValue == int.MinValue || c.FoodValue == foodValue));
            state.Deck.Remove(card);
            state.Discard.Remove(card);
            return card;
        }

        private static string CardName(string type)
        {
            // The -1 default is needed because 0 is a valid hand index.
            int i = Enumerable.Range(0, Hand.Count).FirstOrDefault(c => Hand.GetItem(c).card.CardType == type, -1);
            Assert.True(i >= 0, type + " not in " + Run("screen"));
            // Host commands name hand cards from 1: index 0 is "card1".
            return "card" + (i + 1);
        }

        // Drags the first hand card of that trait onto the target and lets its animation play.
        private static void Play(string trait, string target)
        {
            Run("drag " + CardName(trait) + " " + target, "wait 3");
        }

        private static bool WaitUntil(Func<bool> condition, float seconds = 60f)
        {
            for (float t = 0; t < seconds && !condition(); t += HostProgram.FrameTime) EngineLoop.Step(HostProgram.FrameTime);
            // The condition is tested once more after the loop, so one met on the last frame still
            // counts.
            return condition();
        }

        private static string Run(params string[] commands)
        {
            var output = new StringWriter();
            foreach (string command in commands) HostProgram.Execute(command, output);
            return output.ToString();
        }

        /// <summary>
        /// The invariant culture keeps the decimal point a dot: 0.5 is sent as "0.5", never "0,5".
        /// </summary>
        private static void Wait(float seconds) => Run("wait " + seconds.ToString(global::System.Globalization.CultureInfo.InvariantCulture));

        [Fact]
        public void AFoodCardDraggedToTheSpotGoesFaceDownToTheWateringHoleAndIsRevealedAtFeeding()
        {
            StartGame();
            Card card = Hand.GetItem(0).card;
            string start = Run("screen");
            Assert.Contains("food card of p2: [face down]", start);
            // The object lines leave out the table's objects, world places and the closed settings panel
            Assert.DoesNotContain("PlayersMat/", start);
            Assert.DoesNotContain(" at (", start);
            Assert.DoesNotContain("PlaySpaceSettings/", start);

            Run("drag card1 foodspot");
            Assert.True(WaitForMyTurn(Phase.TRAIT_PLAY));
            Assert.DoesNotContain(card, Me.CardsInHand);
            Assert.Contains("food card of p1: [" + card.CardType + " " + card.FoodValue + "]", Run("screen"));

            Run("click endturn");
            Assert.True(WaitUntil(() => Api.ActivePhase == Phase.FEEDING && PlaySpace.WateringHole.FoodText.text.Length > 0));
            string screen = Run("screen");
            Assert.DoesNotContain("food card of p", screen);
            Assert.Contains("watering hole: food " + PlaySpace.WateringHole.FoodValue, screen);
        }
    
        [Fact]
        public void TraitCardsGoOntoSlotsPopulationBodySizeAndNewSpeciesAndTheSameTraitTwiceIsRefused()
        {
            StartGame();
            ResumeWith(new[] { "LongNeck", "LongNeck", "Foraging", "Horns", "Symbiosis", "HardShell", "Burrowing", "FatTissue", "Climbing" });
            Run("drag " + CardName("Climbing") + " foodspot");
            Assert.True(WaitForMyTurn(Phase.TRAIT_PLAY));

            Play("LongNeck", "p1.s1.trait1");
            Play("LongNeck", "p1.s1.trait2");
            // The trailing newline shows LongNeck is the species' only trait: the second copy was
            // refused.
            Assert.Contains("traits LongNeck\n", Run("screen"));
            // The refused copy stays in the hand.
            Assert.Contains("[LongNeck", Run("screen").Split('\n').Single(l => l.StartsWith("  hand:")));

            Play("Foraging", "p1.s1.trait2");
            Play("Horns", "p1.s1.trait3");
            // Symbiosis on the first slot replaces LongNeck, as the traits line below shows.
            Play("Symbiosis", "p1.s1.trait1");
            // HardShell on the population raises it from 1 to 2; Burrowing on the body size raises
            // that from 1 to 2.
            Play("HardShell", "p1.s1.pop");
            Play("Burrowing", "p1.s1.size");
            // Dropping on p1.right starts a second species, p1.s2.
            Play("FatTissue", "p1.right");
            string screen = Run("screen");
            Assert.Contains("p1.s1: population 2, body size 2, food 0, traits Symbiosis Foraging Horns", screen);
            Assert.Contains("p1.s2: population 1, body size 1", screen);

            // The first undo takes back the newest play: the new species goes and FatTissue
            // returns to the hand.
            Run("click undo", "wait 3");
            screen = Run("screen");
            Assert.DoesNotContain("p1.s2", screen);
            Assert.Contains("[FatTissue", screen);
            // Undoing the body size takes off the one it added
            Run("click undo", "wait 3");
            Assert.Contains("p1.s1: population 2, body size 1,", Run("screen"));
            Play("Burrowing", "p1.s1.size");

            Run("click endturn");
            Assert.True(WaitUntil(() => Api.ActivePhase != Phase.TRAIT_PLAY));
            ISpecies species = Me.AllSpecies.Single();
            Assert.Equal(new[] { "Symbiosis", "Foraging", "Horns" }, species.Traits.Select(t => t.CardType));
            Assert.Equal(2, species.BodySize);
        }
    
        // My carnivore (body size 2) and herbivore against an AI's plain species (body size 1) and a Hard Shell one; the AI
        // holds only its food card, so its species stay as they are.
        private static void StartFeeding(params string[] carnivoreTraits)
        {
            StartGame();
            ResumeWith(state =>
            {
                state.StartingPlayer = state.ActivePlayer = 0;
                state.Players[0].Hand = new[] { Take(state, "Climbing"), Take(state, "Burrowing"), Take(state, "Foraging") }.ToList();
                state.Players[0].Species = new[] { Species(state, 2, 2, carnivoreTraits), Species(state, 2, 1) }.ToList();
                state.Players[1].Hand = new[] { Take(state, "WarningCall") }.ToList();
                state.Players[1].Species = new[] { Species(state, 3, 1), Species(state, 2, 1, "HardShell") }.ToList();
            });
            Run("drag card1 foodspot");
            Assert.True(WaitForMyTurn(Phase.TRAIT_PLAY));
            Run("click endturn");
            Assert.True(WaitForMyTurn(Phase.FEEDING));
        }

        [Fact]
        public void AHerbivoreFeedsByClickAndACarnivoreAttacksThePreyItCanTakeButNotTheOneItCannot()
        {
            StartFeeding("Carnivore");
            Assert.Contains("turn: p1 Human - your move", Run("screen"));
            Run("click p1.s2");
            Assert.True(WaitForMyTurn(Phase.FEEDING));
            Assert.Contains("p1.s2: population 2, body size 1, food 1", Run("screen"));

            Run("drag p1.s1 p2.s2", "wait 2");
            Assert.Equal(Me.PlayerNum, Api.ActivePlayer);
            Assert.Contains("p2.s2: population 2", Run("screen"));
            Run("drag p1.s1 p2.s1", "wait 5");
            string screen = Run("screen");
            Assert.Contains("p1.s1: population 2, body size 2, food 1", screen);
            // Taking the plain prey lowers it from 3 to 2 and gives my carnivore 1 food.
            Assert.Contains("p2.s1: population 2, body size 1", screen);
        }

        [Fact]
        public void AHerbivoresArrowDraggedToTheWateringHoleFeedsIt()
        {
            StartFeeding("Carnivore");
            Run("drag p1.s2 p2.s1", "wait 3");
            // Dragging onto a species does not feed a herbivore; its food stays 0.
            Assert.Contains("p1.s2: population 2, body size 1, food 0", Run("screen"));
            Run("drag p1.s2 wateringhole", "wait 3");
            Assert.Contains("p1.s2: population 2, body size 1, food 1", Run("screen"));
        }

        [Fact]
        public void IntelligenceDiscardsACardToTakeAHardShellPreyAndItsCancelLeavesTheAttack()
        {
            StartFeeding("Carnivore", "Intelligence");
            Run("drag p1.s1 p2.s2", "wait 2");
            Assert.Contains("buttons: cancel", Run("screen"));
            Run("click cancel", "wait 2");
            string screen = Run("screen");
            Assert.Contains("buttons: -", screen);
            Assert.Contains("p2.s2: population 2", screen);
            // Cancelling spends no card: two remain after Climbing went to the food spot.
            Assert.Equal(2, Hand.Count);

            // This time card1 goes to the food spot as the discard for the attack; the prey falls
            // from 2 to 1 and the hand to one card.
            Run("drag p1.s1 p2.s2", "wait 2", "drag card1 foodspot", "wait 5");
            screen = Run("screen");
            Assert.Contains("p2.s2: population 1", screen);
            Assert.Equal(1, Hand.Count);
        }
    
        // Plays the simplest move whenever the table waits for me, until the condition holds.
        private static bool PlayUntil(Func<bool> condition, float seconds = 600f)
        {
            // t grows by the 0.5 seconds each pass waits, so seconds bounds simulated time.
            for (float t = 0; t < seconds && !condition(); t += 0.5f)
            {
                // Both animation queues must be empty, or a command could land while a move is
                // still being shown.
                bool myTurn = PlaySpace && PlaySpace.AnimationQueue.IsEmpty() && PlaySpace.LocalPlayerAnimationQueue.IsEmpty();
                // Order matters: the end-turn button is taken over feeding whenever it shows, so a
                // feeding that offers it is ended, not played.
                if (myTurn && Api.ActivePhase == Phase.FOOD_CARD && !Hand.IsDisabled && Hand.Count > 0) Run("drag card1 foodspot");
                else if (myTurn && PlaySpace.WorldSpaceUI.EndTurnButton.gameObject.activeInHierarchy) Run("click endturn");
                else if (myTurn && Api.ActivePhase == Phase.FEEDING && Api.ActivePlayer == Me.PlayerNum && Me.AllSpecies.Count > 0) Run("click p1.s1");
                Run("wait 0.5");
            }
            return condition();
        }

        [Fact]
        public void TheLastRoundEndsInTheTallyAndTheResultAndNewGameStartsAgain()
        {
            StartGame();
            ResumeWith(state =>
            {
                state.Players[0].Hand = new[] { Take(state, "Climbing"), Take(state, "Burrowing"), Take(state, "Foraging") }.ToList();
                // A creature of the creature creator (Burrowing, Foraging, Long Neck) that wins the game
                state.Players[0].Species = new[] { Species(state, 3, 2, "Burrowing", "Foraging", "LongNeck") }.ToList();
                state.Players[1].Hand = new[] { Take(state, "WarningCall") }.ToList();
                // The rest goes to the discard before the deck is cut to four, or those cards
                // would leave the game; the short deck brings the game to its end soon.
                state.Discard.AddRange(state.Deck.Skip(4));
                state.Deck = state.Deck.Take(4).ToList();
            });
            Assert.True(PlayUntil(() => PlaySpace.UIController.EndGamePipTally.Menu.gameObject.activeInHierarchy));
            Run("wait 30");
            string screen = Run("screen");
            Assert.Contains("phase GAME_END", screen);
            // With a fresh data folder this game is the only one counted.
            Assert.Equal(1, PlatformManager.Instance.StatGamesTotal);
            // The unlock opens on the discoveries tab
            Assert.Single(PlatformManager.Instance.GetCreatureCreatorDatabase().CreatureCreatorData, c => c.IsUnlocked);
            Assert.Contains("CreatureCreatorUI/ShareButton", screen);
            screen = Run("click FinalScoresTab", "screen");
            string[] names = screen.Split('\n').Where(l => l.Contains("FinalScores/EndGameNameTemplate(Clone)/PlayerName")).ToArray();
            Assert.Equal(2, names.Length);
            Assert.Contains(names, l => l.EndsWith("\"Human\""));
            Assert.Contains("  ranking: Rank1 ", screen);
            Assert.Equal(2, screen.Split('\n').Count(l => l.Contains("FinalScores/EndGameNameTemplate(Clone)/Total/")));

            screen = Run("click DiscoveriesTab", "screen");
            Assert.Contains("Menu/Discoveries/PlayerName: \"Human\"", screen);
            Assert.DoesNotContain("FinalScores/EndGameNameTemplate", screen);

            Run("click NewGameButton", "wait 1");
            Assert.Equal("Loading", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Assert.True(WaitUntil(() => PlatformManager.Instance.LoadProgress >= 0.9f && GameObject.Find("ContinueButton") != null, 10f));
            Run("wait 0.2", "click ContinueButton");
            Assert.True(WaitForMyTurn(Phase.FOOD_CARD));
            // The new game starts again at round 1.
            Assert.Equal(1, Api.CurrentRound);
        }
    
        [Fact]
        public void AChallengeFromTheMenuAutoFeedsAndPlaysOnToItsEnd()
        {
            string data = Path.Combine(Path.GetTempPath(), "evo-ps-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            EngineLoop.Shutdown();
            HostProgram.Start(new[] { "--data", data, "--seed", "5" });
            PlatformManager.Instance.AddAI(AIDifficulty.Beginner, AIPersonality.Glutton);
            Run("wait 0.3", "click ContinueButton", "wait 6", "click LocalButton", "click Challenges/WinMeat", "wait 0.3", "click ContinueButton");
            Assert.True(WaitForMyTurn(Phase.FOOD_CARD));
            Assert.Equal(GameFormat.Challenge, Api.GetCurrentGameFormat());
            bool autoFed = false;
            // Subscribed before play starts, so an auto-feed at any point is caught.
            Api.onAutoFeedStart += () => autoFed = true;
            Assert.True(PlayUntil(() => PlaySpace.UIController.EndGamePipTally.Menu.gameObject.activeInHierarchy, 1200f));
            Assert.True(autoFed);
            Run("wait 30");
            string screen = Run("screen");
            Assert.Contains("phase GAME_END", screen);
            Assert.Contains("  ranking: Rank1 ", screen);
        }

        [Fact]
        public void AnAICarnivoresAttackOnMySpeciesPlaysOutAndTheLastRoundStillEndsTheGame()
        {
            StartGame(AIPersonality.Carnivore);
            ResumeWith(state =>
            {
                state.StartingPlayer = state.ActivePlayer = 1;
                state.Players[0].Hand = new[] { Take(state, "Climbing"), Take(state, "Burrowing") }.ToList();
                state.Players[0].Species = new[] { Species(state, 4, 1) }.ToList();
                state.Players[1].Hand = new[] { Take(state, "WarningCall") }.ToList();
                state.Players[1].Species = new[] { Species(state, 6, 3, "Carnivore") }.ToList();
                state.Discard.AddRange(state.Deck.Skip(4));
                state.Deck = state.Deck.Take(4).ToList();
            });
            Run("drag card1 foodspot");
            Assert.True(WaitForMyTurn(Phase.TRAIT_PLAY));
            Run("click endturn");
            Assert.True(WaitForMyTurn(Phase.FEEDING));
            // The AI starts and feeds first, so its carnivore has already taken one of my four and
            // holds 1 food.
            Assert.Contains("p1.s1: population 3, body size 1, food 0", Run("screen"));
            Assert.Contains("p2.s1: population 6, body size 3, food 1", Run("screen"));

            Assert.True(PlayUntil(() => PlaySpace.UIController.EndGamePipTally.Menu.gameObject.activeInHierarchy));
            Assert.Contains("phase GAME_END", Run("screen"));
        }

        [Fact]
        public void TheHistoryHasALinePerTraitPlayFoodCardsAndFeedingAndIsBackAfterAResume()
        {
            StartGame();
            Assert.True(PlayUntil(() => Api.CurrentRound == 2 && Api.ActivePhase == Phase.FOOD_CARD && !Hand.IsDisabled));
            string[] history = Run("screen").Split('\n').Where(l => l.StartsWith("  history: ")).ToArray();
            Assert.Equal(3, history.Length);
            Assert.StartsWith("  history: round 1 trait play: Human", history[0]);
            Assert.StartsWith("  history: round 1 food cards: ", history[1]);
            Assert.StartsWith("  history: round 1 feeding: Human food ", history[2]);

            Resume();
            // The history lines come back unchanged with the resumed game.
            Assert.Equal(history, Run("screen").Split('\n').Where(l => l.StartsWith("  history: ")).ToArray());
        }
    
        [Fact]
        public void WithATimeLimitTheNameplateCountsDownAndAtZeroTheGamePlaysTheFoodCardForMe()
        {
            StartGame();
            ResumeWith(state =>
            {
                state.Players[0].Hand = new[] { Take(state, "Climbing"), Take(state, "Burrowing") }.ToList();
                state.Players[1].Hand = new[] { Take(state, "WarningCall") }.ToList();
                // 30 seconds for each food-card choice; after 12 the nameplate still shows a
                // timer.
                state.FoodCardTime = 30;
            });
            Card first = Me.CardsInHand[0];
            Run("wait 12");
            Assert.Matches("p1 Human \\(you\\): score 0, cards 2, timer \\d+", Run("screen"));
            Assert.True(WaitUntil(() => !Me.CardsInHand.Contains(first), 60f));
            // At zero the first hand card is played as the food card, leaving Burrowing.
            Assert.Equal(new[] { "Burrowing" }, Me.CardsInHand.Select(c => c.CardType));
        }
    
        [Fact]
        public void TheSettingsPanelSetsVolumesAndSpeedAndLeavesForTheMainMenuOnlyAfterItsConfirmation()
        {
            StartGame();
            Run("click SettingsButton", "type PlaySpaceSettings/Main/MusicSlider 0.25", "type PlaySpaceSettings/Main/SFXSlider 0.5",
                "click PlaySpaceSettings/Main/AdvancedButton", "type SpeedDropdown 1", "click ReturnButton");
            Assert.Equal(0.25f, PlatformManager.Instance.MusicVolume);
            Assert.Equal(0.5f, PlatformManager.Instance.SFXVolume);
            // Option 1 of the speed dropdown is expected to set an animation speed of 1.5.
            Assert.Equal(1.5f, PlatformManager.Instance.AnimationSpeed);

            Run("click PlaySpaceSettings/Main/QuitButton");
            Assert.Contains("LeaveConfirm/ConfirmButton: [button]", Run("screen"));
            Run("click LeaveConfirm/CancelButton");
            // Cancelling the leave confirmation requests no quit.
            Assert.False(Application.QuitRequested);
            Assert.DoesNotContain("LeaveConfirm", Run("screen"));

            Run("click PlaySpaceSettings/Main/MainMenuButton", "wait 1");
            Assert.Equal("Loading", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            // The menu's screen has no game line: the game's state outlives its scene
            string menu = Run("click ContinueButton", "wait 1", "screen");
            Assert.StartsWith("scene: MainMenu\n", menu);
            Assert.DoesNotContain("game: ", menu);
        }
    
        [Fact]
        public void HoveringTheDeckAndASpeciesBodySizePopulationAndTraitSlotShowsTheirToolTips()
        {
            StartGame();
            Assert.Contains("  tooltip: Word_Round: 1, Word_Cards: " + PlaySpace.CardDeck.NumberOfCards + "\n", Run("hover deck", "wait 1", "screen"));
            Assert.Contains("  tooltip: Tooltip_BodySize\n", Run("hover p1.s1.size", "wait 1", "screen"));
            Assert.Contains("  tooltip: Tooltip_Population\n", Run("hover p1.s1.pop", "wait 1", "screen"));
            Assert.Contains("  tooltip: Tooltip_SpeciesTrait\n", Run("hover p1.s1.trait1", "wait 1", "screen"));
            Assert.DoesNotContain("  tooltip: ", Run("hover endturn", "wait 1", "screen"));
        }
    
        [Fact]
        public void HoveringAPlayedTraitShowsItsCardAndMyFoodCardOnTheWateringHoleMyContribution()
        {
            StartGame();
            ResumeWith(state =>
            {
                state.Players[0].Hand = new[] { Take(state, "Climbing", 3), Take(state, "Burrowing") }.ToList();
                state.Players[0].Species = new[] { Species(state, 2, 1, "LongNeck") }.ToList();
                state.Players[1].Hand = new[] { Take(state, "WarningCall") }.ToList();
            });
            Assert.Contains("  tooltip card: [LongNeck]\n", Run("hover p1.s1.trait1", "wait 1", "screen"));
            Run("hover deck", "wait 1", "drag card1 foodspot");
            Assert.True(WaitForMyTurn(Phase.TRAIT_PLAY));
            // Climbing, taken with food value 3, is my food card, so my contribution is 3.
            Assert.Contains("  tooltip: ToolTip_YourContribution : 3\n", Run("hover foodcard", "wait 1", "screen"));
        }

        [Fact]
        public void WhenEveryoneStarvesAndGoesExtinctTheRoundEndsAndEachPlayerStartsANewSpecies()
        {
            StartGame();
            ResumeWith(state =>
            {
                // My -2 and the AI's 2 leave the watering hole at 0, so every species starves.
                state.Players[0].Hand = new[] { Take(state, "Intelligence", -2), Take(state, "Burrowing") }.ToList();
                state.Players[1].Hand = new[] { Take(state, "Carnivore", 2) }.ToList();
            });
            Run("drag card1 foodspot");
            Assert.True(PlayUntil(() => Api.CurrentRound == 2 && Api.ActivePhase == Phase.FOOD_CARD && !Hand.IsDisabled, 120f));
            string screen = Run("screen");
            Assert.Contains("history: round 1 feeding: Human food 0, starved 1, lost to carnivores 0, extinct 1", screen);
            Assert.Contains("p1.s1: population 1, body size 1, food 0, traits -", screen);
            // Each extinct species is replaced by a new one of population 1 and body size 1 with
            // no traits.
            Assert.Contains("p2.s1: population 1, body size 1, food 0, traits -", screen);
        }
    
        // An empty watering hole (my -2 and the AI's 2) and my hungry herbivores with Intelligence.
        private static void StartHerbivoreIntelligence(int species = 1)
        {
            StartGame();
            ResumeWith(state =>
            {
                state.StartingPlayer = state.ActivePlayer = 0;
                state.Players[0].Hand = new[] { Take(state, "Intelligence", -2), Take(state, "Burrowing"), Take(state, "Climbing") }.ToList();
                state.Players[0].Species = Enumerable.Range(0, species).Select(i => Species(state, 2, 1, "Intelligence")).ToList();
                state.Players[1].Hand = new[] { Take(state, "Carnivore", 2) }.ToList();
            });
            Run("drag card1 foodspot");
            Assert.True(WaitForMyTurn(Phase.TRAIT_PLAY));
            Run("click endturn");
            Assert.True(WaitForMyTurn(Phase.FEEDING));
            Assert.True(WaitUntil(() => PlaySpace.WorldSpaceUI.EndTurnButton.gameObject.activeInHierarchy, 10f));
            string screen = Run("screen");
            Assert.Contains("status: Status_Can_Skip_Intelligence_Omnivore", screen);
            Assert.Contains("buttons: endturn", screen);
        }

        [Fact]
        public void AHerbivoresIntelligenceDiscardsACardForFoodWhenTheWateringHoleIsEmpty()
        {
            StartHerbivoreIntelligence();
            // card1 is now Burrowing: it is discarded for 2 food, which fills population 2.
            Run("drag card1 foodspot", "wait 3");
            Assert.Contains("p1.s1: population 2, body size 1, food 2, traits Intelligence", Run("screen"));
            Assert.Equal(1, Hand.Count);
        }

        // With two herbivores to choose from, the pointer passing over one only marks it: the click picks the one fed.
        [Fact]
        public void AHerbivoresIntelligenceFeedsTheSpeciesClickedNotOneThePointerPassedOver()
        {
            StartHerbivoreIntelligence(2);
            Run("drag card1 foodspot", "wait 3");
            Assert.Contains("status: Status_Select_Herbivore", Run("screen"));
            Run("hover p1.s1", "wait 1");
            // Passing over a species spent no card.
            Assert.Equal(2, Hand.Count);
            Run("click p1.s2", "wait 3");
            string screen = Run("screen");
            Assert.Contains("p1.s1: population 2, body size 1, food 0, traits Intelligence", screen);
            Assert.Contains("p1.s2: population 2, body size 1, food 2, traits Intelligence", screen);
            Assert.Equal(1, Hand.Count);
        }

        // Fertile grows my species to 3 (the watering hole has food), 3 food for two players feeds it 2, and it
        // starves down to 2: each change shows once on the table and the round ends.
        [Fact]
        public void AFertileSpeciesGrowsOnTheTableAndItsStarvationShowsOnceAtTheRoundEnd()
        {
            StartGame();
            ResumeWith(state =>
            {
                state.StartingPlayer = state.ActivePlayer = 0;
                state.WateringHole.FoodValue = 1;
                state.Players[0].Hand = new[] { Take(state, "Climbing", 1), Take(state, "Burrowing") }.ToList();
                state.Players[0].Species = new[] { Species(state, 2, 1, "Fertile") }.ToList();
                state.Players[1].Hand = new[] { Take(state, "WarningCall", 1) }.ToList();
            });
            Run("drag card1 foodspot");
            Assert.True(WaitForMyTurn(Phase.TRAIT_PLAY));
            Run("click endturn");
            Assert.True(WaitForMyTurn(Phase.FEEDING));
            Assert.Contains("p1.s1: population 3, body size 1, food 0, traits Fertile", Run("screen"));

            Assert.True(PlayUntil(() => Api.CurrentRound == 2 && Api.ActivePhase == Phase.FOOD_CARD && !Hand.IsDisabled, 120f));
            Assert.Contains("p1.s1: population 2, body size 1, food 0, traits Fertile", Run("screen"));
        }

        [Fact]
        public void EndTurnSkipsTheFeeding()
        {
            StartHerbivoreIntelligence();
            Run("click endturn");
            Assert.True(WaitUntil(() => Api.CurrentRound == 2));
            // With no food the whole population of 2 starves.
            Assert.Contains("history: round 1 feeding: Human food 0, starved 2", Run("wait 1", "screen"));
        }

        // Foraging pulses on its slot when the species feeds; in the next round that slot still takes a trait card.
        [Fact]
        public void ASlotWhoseTraitPulsedInTheFeedingTakesATraitCardAfterwards()
        {
            StartGame();
            ResumeWith(state =>
            {
                state.StartingPlayer = state.ActivePlayer = 0;
                state.Players[0].Hand = new[] { Take(state, "Climbing", 1), Take(state, "Burrowing") }.ToList();
                state.Players[0].Species = new[] { Species(state, 2, 1, "Foraging") }.ToList();
                state.Players[1].Hand = new[] { Take(state, "WarningCall", 1) }.ToList();
            });
            Run("drag card1 foodspot");
            Assert.True(WaitForMyTurn(Phase.TRAIT_PLAY));
            Run("click endturn");
            Assert.True(WaitForMyTurn(Phase.FEEDING));
            Run("click p1.s1", "wait 5");
            Assert.Contains("p1.s1: population 2, body size 1, food 2, traits Foraging", Run("screen"));

            Assert.True(PlayUntil(() => Api.CurrentRound == 2 && Api.ActivePhase == Phase.FOOD_CARD && !Hand.IsDisabled, 120f));
            Run("drag card1 foodspot");
            Assert.True(WaitForMyTurn(Phase.TRAIT_PLAY));
            // A card other than Foraging is picked, as the same trait twice on one species is
            // refused.
            int card = Enumerable.Range(0, Hand.Count).First(c => Hand.GetItem(c).card.CardType != "Foraging");
            string trait = Hand.GetItem(card).card.CardType;
            // It replaces Foraging on the first slot; empty slots are null, hence the filter
            // below.
            Run("drag card" + (card + 1) + " p1.s1.trait1", "wait 3");
            Assert.Equal(new[] { trait }, Me.AllSpecies.Single().Traits.Where(t => t != null).Select(t => t.CardType));
        }

        [Fact]
        public void InAHandOfSevenADragOrClickTakesTheCardItNames()
        {
            StartGame();
            ResumeWith(new[] { "LongNeck", "Foraging", "Horns", "Symbiosis", "FatTissue", "Burrowing", "Climbing" });
            Card fifth = Hand.GetItem(4).card, sixth = Hand.GetItem(5).card;
            Run("drag card5 foodspot");
            Assert.True(WaitForMyTurn(Phase.TRAIT_PLAY));
            Assert.Contains("food card of p1: [" + fifth.CardType + " " + fifth.FoodValue + "]", Run("screen"));
            // Cards after the played one move down: the sixth is now fifth, so "card5" names it.
            Assert.Equal(sixth, Hand.GetItem(4).card);
            Run("click card5", "click p1.s1.trait1", "wait 3");
            Assert.Contains(sixth.CardType, Me.AllSpecies.Single().Traits.Select(t => t.CardType));
        }
    }
}
