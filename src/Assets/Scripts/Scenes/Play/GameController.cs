/*
 * Builds the starting GameState for every way a match can begin and hands it to the script
 * controller. The paths are an AI-only simulation batch driven by a settings file, tutorial
 * sequences (new or reloaded), challenges, new or reloaded single-player games, and multiplayer
 * starts and restarts. Awake registers this component and a new EvoScriptController on the
 * EvoManager singleton, and Start schedules a fallback setup three seconds later if nothing has
 * initialized a game by then. Most paths then create EvoStatistics and end in
 * RegisterOtherModules, which wires the play space, creates the AI interface and calls StartGame.
 * The sequence paths do that wiring themselves. Shuffles share the static
 * ListExtensions.RandomSeed, so the seed is set right before each shuffle.
 */
using System.Collections.Generic;
using UnityEngine;
using Core.API;
using Core.EvoScript;

namespace Evo
{
    public class GameController : MonoBehaviour
    {
        public int value;
        /// <summary>
        /// When this is null, setup skips play space registration; SetupSequence also skips
        /// creating statistics in that case.
        /// </summary>
        public PlaySpaceController PlaySpaceController;

        // Component responsible for interpreting and executing the commands for the gamestate
        private EvoScriptController _evoScriptController;

        // Component responsible for keeping track of gameplay statistics
        private EvoStatistics _stats;

        // Component to carry simulation information
        private SimulationInfo _simulationInfo;
        
        /// <summary>
        /// Serves both as the fallback display name for the local human and as the Type value that
        /// marks human entries in multiplayer start and restart info.
        /// </summary>
        private const string PLAYER_HUMAN = "Human";
        /// <summary>
        /// Type given to the human seated on this device; ReloadSPGame uses it to decide which
        /// player gets the current profile picture and color.
        /// </summary>
        private const string PLAYER_LOCAL = "LocalPlayer";
        /// <summary>
        /// Type given to humans on other devices in multiplayer games, decided by comparing each
        /// seat with EvoManager.Instance.LocalPlayerIndex.
        /// </summary>
        private const string PLAYER_PROXY = "ProxyPlayer";

        /// <summary>
        /// Runs before Start, so the script controller exists before any setup method here
        /// dereferences _evoScriptController, including the delayed scene fallback.
        /// </summary>
        private void Awake()
        {
            EvoManager.Instance.GameController = this;
            _evoScriptController = new EvoScriptController();
            EvoManager.Instance.EvoScriptController = _evoScriptController;
        }

        private void Start()
        {
            // Invoke looks the method up by its name string, so renaming LoadGameDirectFromScene
            // would silently stop this fallback from running.
            Invoke("LoadGameDirectFromScene", 3.0f);
        }

        /// <summary>
        /// Statistics and script controller are only unregistered when they were created; _stats
        /// stays null until one of the setup paths has run.
        /// </summary>
        private void OnDisable()
        {
            if (_evoScriptController != null)
                _evoScriptController.DisableEvents();

            if (_stats != null)
                _stats.DisableEvents();

            EvoManager.Instance.AIProdInterface.DisableEvents();
        }

        /// <summary>
        /// If game is launched directly from Play Scene, create a default game.
        /// </summary>
        private void LoadGameDirectFromScene()
        {
            // IsGameInitialized is set by StartGame, so any setup that completed during the
            // three-second delay makes this fallback do nothing.
            if (!EvoManager.Instance.IsGameInitialized)
                SetupSPGameFromScene();
        }

        // Used for AI vs AI
        private void SetupHardAISimulation(int gameFormat)
        {
            // Fills _simulationInfo from the settings file; the rest of this method reads it, and
            // this path is reached only after SetupSPGameFromScene has found that file.
            LoadAITypes();

            // Build and shuffle deck
            List<CardState> shuffledDeck = _evoScriptController.LoadDeck("deck = standard");
            // The seed is set immediately before the shuffle and replaced straight after it;
            // unlike SetupNewSPGame, the shuffle seed is not stored in the state.
            ListExtensions.RandomSeed = ListExtensions.GetRandomSeed();
            ListExtensions.Shuffle(shuffledDeck);
            ListExtensions.RandomSeed = ListExtensions.GetRandomSeed();

            // Hands the batch size from the settings file to the platform manager.
            PlatformManager.Instance.MaxNumberOfSimulations = _simulationInfo.MaxNumberOfSimulations;
            
            // Create game state object
            GameState startState = new GameState();
            startState.GameFormat = gameFormat;
            startState.Deck = shuffledDeck;
            startState.Discard = new List<CardState>();
            startState.Phase = 1; // always start at cards phase.

            startState.TotalPlayers = _simulationInfo.Players;
            startState.Players = new List<PlayerState>();

            // The seat named BottomPlayerIndex in the settings is treated as the local seat even
            // though every player here is AI.
            EvoManager.Instance.LocalPlayerIndex = _simulationInfo.BottomPlayerIndex;

            // Create list of human specified avatars
            List<int> avatarList = new List<int>();
            avatarList.Add(PlatformManager.Instance.SelectedAvatar);
            // The result is indexed by seat below, so it must hold at least
            // _simulationInfo.Players entries.
            List<int> avatars = PlatformManager.Instance.GetRandomAvatars(avatarList, _simulationInfo.Players);

            // Pre-filling with nulls lets the loop below assign seats by index in rotated order
            // rather than appending.
            for (int i = 0; i < _simulationInfo.Players; i++)
                startState.Players.Add(null);

            for (int i = 0; i < _simulationInfo.Players; i++)
            {
                // make sure bottom player is the one selected
                var index = i + _simulationInfo.BottomPlayerIndex > _simulationInfo.Players - 1
                    ? i + _simulationInfo.BottomPlayerIndex - _simulationInfo.Players
                    : i + _simulationInfo.BottomPlayerIndex;

                var player = new PlayerState();
                // The localization key combines difficulty and personality, for example
                // AI_Expert_Balanced_Name.
                player.Name = I2.Loc.LocalizationManager.GetTermTranslation($"AI_{_simulationInfo.AIDifficulties[index]}_{_simulationInfo.AIPersonalities[index]}_Name");
                player.Type = "AI";
                player.Difficulty = _simulationInfo.AIDifficulties[index].ToString();
                player.Personality = _simulationInfo.AIPersonalities[index].ToString();
                // Every simulated AI is marked as running on this device.
                player.IsLocal = true;
                player.Avatar = avatars[index];

                startState.Players[index] = player;
            }

            // Choose starting player as random.
            startState.StartingPlayer = Random.Range(0, _simulationInfo.Players);

            _evoScriptController.SetupGame(startState);
            _stats = new EvoStatistics(startState);
            _stats.RegisterEvents();
            // registerPlaySpace is true only for SP_SIM; SetupSPGameFromScene passes
            // Simulation_No_PlaySpace, so that path ends through the PlaySpaceBypass rather than
            // the play space.
            RegisterOtherModules(gameFormat, startState.Players, null, gameFormat == (int)GameFormat.SP_SIM);
        }

        private void LoadAITypes()
        {
            // The presence of this file in the temporary cache is what switches
            // SetupSPGameFromScene into simulation mode.
            var path = Application.temporaryCachePath + "/Game Scenarios/AITypesForSimulation.json";
            if (System.IO.File.Exists(path))
            {
                var data = System.IO.File.ReadAllText(path);
                // _simulationInfo keeps its previous value when the file is absent.
                _simulationInfo = FromJSONSimulationInfo(data);
            }
        }

        private SimulationInfo FromJSONSimulationInfo(string data)
        {
            // JsonUtility leaves fields that are missing from the text at their default values.
            return JsonUtility.FromJson<SimulationInfo>(data);
        }

        /// <summary>
        /// Checks the entry modes in a fixed priority: simulation settings file, then a tutorial
        /// sequence, then a pending challenge, then a saved or new single-player game.
        /// </summary>
        public void SetupSPGameFromScene()
        {
            // An AI simulation batch is set up by its settings file; its games end through the PlaySpaceBypass
            if (System.IO.File.Exists(Application.temporaryCachePath + "/Game Scenarios/AITypesForSimulation.json"))
            {
                // Reuses a PlaySpaceBypass already on this object, or adds one, and registers it
                // on EvoManager before the simulation starts.
                EvoManager.Instance.PlaySpaceBypass = GetComponent<PlaySpaceBypass>() ? GetComponent<PlaySpaceBypass>() : gameObject.AddComponent<PlaySpaceBypass>();
                SetupHardAISimulation((int)GameFormat.Simulation_No_PlaySpace);
            }
            else if (PlatformManager.Instance.SelectedSequenceType == EvoSequence.SequenceType.Tutorial)
            {
                // A saved sequence is reloaded only when both the saved text exists and the reload
                // flag is set; otherwise a fresh sequence is built from the selected type, index
                // and part.
                if (!string.IsNullOrEmpty(PlatformManager.Instance.SavedSequence) && PlatformManager.Instance.ReloadSavedSequence)
                {
                    GameState state = JsonUtility.FromJson<GameState>(PlatformManager.Instance.SavedSequence);

                    // Unlike RestartMPGame, which keeps HasEndedTurn in the Evolution and Feeding
                    // phases, a reloaded single-player state always drops it.
                    state.HasEndedTurn = null;

                    // Finish reloading step - Clear watching hole cards and register events
                    for (int i = 0; i < state.WateringHole.Cards.Count; i++)
                    {
                        // JsonUtility cannot store null entries of a serializable class, so an
                        // empty watering hole slot comes back as a card with no name; this turns
                        // those entries back into empty slots.
                        if (state.WateringHole.Cards[i] != null && string.IsNullOrEmpty(state.WateringHole.Cards[i].Name))
                            state.WateringHole.Cards[i] = null;
                    }

                    // Clearing the flag keeps a later scene load from reloading the same save
                    // again.
                    PlatformManager.Instance.ReloadSavedSequence = false;

                    PlatformManager.Instance.SelectedSequenceIndex = state.SequenceIndex;
                    // ReloadSequence builds the asset path from the index alone, without a part
                    // suffix, so the part is reset here.
                    PlatformManager.Instance.SelectedSequencePart = 0;

                    ReloadSequence(state);
                }
                else
                {
                    SetupSequence(PlatformManager.Instance.SelectedSequenceType, PlatformManager.Instance.SelectedSequenceIndex,
                        PlatformManager.Instance.SelectedSequencePart, PlatformManager.Instance.SequenceHardMode);
                }
            }
            else if (PlatformManager.Instance.CurrentChallenge != null)
            {
                SetupChallenge(PlatformManager.Instance.CurrentChallenge);

                // The challenge is consumed so the next scene load falls through to another mode.
                PlatformManager.Instance.CurrentChallenge = null;
            }
            else
            {
                if (!string.IsNullOrEmpty(PlatformManager.Instance.SavedGame) && PlatformManager.Instance.ReloadSavedGame)
                {
                    GameState reloadState = JsonUtility.FromJson<GameState>(PlatformManager.Instance.SavedGame);

                    reloadState.HasEndedTurn = null;

                    // Finish reloading step - Clear watching hole cards and register events
                    for (int i = 0; i < reloadState.WateringHole.Cards.Count; i++)
                    {
                        if (reloadState.WateringHole.Cards[i] != null && string.IsNullOrEmpty(reloadState.WateringHole.Cards[i].Name))
                            reloadState.WateringHole.Cards[i] = null;
                    }

                    PlatformManager.Instance.ReloadSavedGame = false;
                    // The format is forced to SP_Reload whatever value the save held.
                    reloadState.GameFormat = (int)GameFormat.SP_Reload;

                    ReloadSPGame(reloadState);
                }
                else
                {
                    SetupNewSPGame();
                }
            }
        }

        public void SetupNewSPGame()
        {
            // Build and shuffle deck
            List<CardState> shuffledDeck = _evoScriptController.LoadDeck("deck = standard");
            List<CardState> discardPile = new List<CardState>();
            // One AI means a two-player game, which moves TwoPlayerCards cards from the bottom of
            // the shuffled deck into the discard pile; games with more players keep the whole
            // deck.
            if (PlatformManager.Instance.AICount == 1)
            {
                ListExtensions.RandomSeed = ListExtensions.GetRandomSeed();
                ListExtensions.Shuffle(shuffledDeck);

                for (int i = 0; i < PlatformManager.Instance.TwoPlayerCards; i++)
                {
                    // Inserting at the front keeps deck order: with TwoPlayerCards 2 and a deck
                    // ending in X, Y, Y is inserted first and then X in front of it, giving a
                    // discard pile of X, Y.
                    discardPile.Insert(0, shuffledDeck[shuffledDeck.Count - 1]);
                    shuffledDeck.RemoveAt(shuffledDeck.Count - 1);
                }
            }
            else
            {
                ListExtensions.RandomSeed = ListExtensions.GetRandomSeed();
                ListExtensions.Shuffle(shuffledDeck);
            }

            // Create game state object
            GameState startState = new GameState();
            startState.GameFormat = (int)GameFormat.SP;
            // Stores the seed that was set just before the shuffle above.
            startState.ShuffleSeed = ListExtensions.RandomSeed;
            startState.DeckName = "standard";
            startState.Deck = shuffledDeck;
            startState.Discard = discardPile;
            startState.Phase = 1; // always start at cards phase.

            // One human plus the configured number of AIs.
            startState.TotalPlayers = PlatformManager.Instance.AICount + 1;
            startState.Players = new List<PlayerState>();
            
            PlayerState human = new PlayerState();
            // The local human always takes seat 0 in single-player games.
            EvoManager.Instance.LocalPlayerIndex = 0;
            human.Name = !string.IsNullOrEmpty(PlatformManager.Instance.PlayerAlias) ? PlatformManager.Instance.PlayerAlias : PLAYER_HUMAN;
            human.Type = PLAYER_LOCAL;
            human.Avatar = PlatformManager.Instance.SelectedAvatar;
            human.AvatarColor = PlatformManager.Instance.SelectedAvatarColor;
            human.PlayerAvatar = PlatformManager.Instance.ProfilePicture;
            human.PlayerColor = PlatformManager.Instance.ProfileColor;

            startState.Players.Add(human);

            int counter = 0;
            for (int i = 0; i < PlatformManager.Instance.AICount; i++)
            {
                PlayerState AI = new PlayerState();
                AI.Name = I2.Loc.LocalizationManager.GetTermTranslation($"AI_{PlatformManager.Instance.GetAIDifficulty(i)}_{PlatformManager.Instance.GetAIPersonality(i)}_Name");
                AI.Type = "AI";
                AI.Difficulty = PlatformManager.Instance.GetAIDifficulty(i).ToString();
                AI.Personality = PlatformManager.Instance.GetAIPersonality(i).ToString();
                // For AI players PlayerAvatar is a running number 0, 1, 2 and so on, while the
                // human's PlayerAvatar holds the profile picture.
                AI.PlayerAvatar = counter++;
                AI.IsLocal = true;
                AI.Avatar = GetAvatarForAI(PlatformManager.Instance.GetAIDifficulty(i));
                // Gives a color index from 0 to 3, since the upper bound is excluded.
                AI.AvatarColor = Random.Range(0, 4);

                startState.Players.Add(AI);
            }

            // Choose starting player as random.
            startState.StartingPlayer = Random.Range(0, startState.Players.Count);

            _evoScriptController.SetupGame(startState);
            _stats = new EvoStatistics(startState);
            _stats.RegisterEvents();

            // Clearing the saved history keeps this new game from receiving a previous game's
            // history, which ReloadSPGame passes to the play space.
            PlatformManager.Instance.SavedHistory = null;

            RegisterOtherModules(startState.GameFormat, startState.Players);
        }

        /// <summary>
        /// Starts the script controller and statistics on the saved state, then refreshes cosmetic
        /// player fields before wiring the other modules with the saved history.
        /// </summary>
        public void ReloadSPGame(GameState startState)
        {
            _evoScriptController.SetupGame(startState);
            _stats = new EvoStatistics(startState);
            _stats.RegisterEvents();

            int counter = 0;
            // Single-player saves always seat the local human at index 0.
            EvoManager.Instance.LocalPlayerIndex = 0;

            for (int i = 0; i < startState.Players.Count; i++)
            {
                var player = startState.Players[i];
                
                // Only the LocalPlayer entry takes the current profile picture and color; every
                // other player gets a running PlayerAvatar number, so with players Local, AI, AI
                // the AIs get 0 and 1.
                if (startState.Players[i].Type == PLAYER_LOCAL)
                {
                    player.PlayerAvatar = PlatformManager.Instance.ProfilePicture;
                    player.PlayerColor = PlatformManager.Instance.ProfileColor;
                }
                else
                {
                    player.PlayerAvatar = counter++;
                }
            }

            RegisterOtherModules(startState.GameFormat, startState.Players, PlatformManager.Instance.SavedHistory);
        }

        /// <summary>
        /// Rebuilds the deck from card positions in the named deck, so every client that loads the
        /// same deck with the same ShuffleOrder gets the same card order.
        /// </summary>
        public void SetupMPGame(StartState gameStartInfo)
        {
            List<CardState> shuffledDeck = new List<CardState>();
            List<CardState> discardPile = new List<CardState>();
            var cards = _evoScriptController.LoadDeck("deck = " + gameStartInfo.DeckName);

            for (int i = 0; i < gameStartInfo.ShuffleOrder.Count; i++)
            {
                // Each entry is an index into the freshly loaded deck: ShuffleOrder 2, 0, 1 over
                // cards A, B, C gives C, A, B.
                shuffledDeck.Add(cards[gameStartInfo.ShuffleOrder[i]]);
            }

            // ReshuffleOrder is read only for two-player games, where it lists the cards that
            // start in the discard pile.
            if (gameStartInfo.Players.Count == 2)
            {
                for (int i = 0; i < gameStartInfo.ReshuffleOrder.Count; i++)
                {
                    discardPile.Add(cards[gameStartInfo.ReshuffleOrder[i]]);
                }
            }

            // Create game state object
            GameState startState = new GameState();
            startState.GameFormat = (int)GameFormat.MP;
            // Both orders are stored in the state alongside the rebuilt deck and discard pile.
            startState.ShuffleOrder = gameStartInfo.ShuffleOrder;
            startState.ReshuffleOrder = gameStartInfo.ReshuffleOrder;
            startState.DeckName = gameStartInfo.DeckName;
            startState.Deck = shuffledDeck;
            startState.Discard = discardPile;
            startState.Phase = 1;

            startState.SimulPlay = gameStartInfo.SimulPlay;
            startState.FoodCardTime = gameStartInfo.FoodCardTime;
            startState.TraitsTime = gameStartInfo.TraitsTime;

            startState.TotalPlayers = gameStartInfo.Players.Count;
            startState.Players = new List<PlayerState>();

            // Counts AI players only, so the first AI gets 0 whatever its seat.
            int aiID = 0;

            for (int i = 0; i < gameStartInfo.Players.Count; i++)
            {
                PlayerState player = new PlayerState();
                player.Avatar = gameStartInfo.Players[i].Avatar;
                player.AvatarColor = gameStartInfo.Players[i].AvatarColor;
                player.PlayerAvatar = gameStartInfo.Players[i].PlayerAvatar;
                player.PlayerColor = gameStartInfo.Players[i].PlayerColor;
                player.PID = gameStartInfo.Players[i].PID;

                if (gameStartInfo.Players[i].Type == PLAYER_HUMAN)
                {
                    player.Name = gameStartInfo.Players[i].Name;
                    // LocalPlayerIndex is read here, not set, so it must already hold this
                    // device's seat when this method runs.
                    player.Type = (i == EvoManager.Instance.LocalPlayerIndex) ? PLAYER_LOCAL : PLAYER_PROXY;
                    player.Ranking = gameStartInfo.Players[i].Ranking;
                    player.Wins = gameStartInfo.Players[i].Wins;
                    player.Elo = gameStartInfo.Players[i].Elo;
                }
                else
                {
                    player.Name = I2.Loc.LocalizationManager.GetTermTranslation($"AI_{gameStartInfo.Players[i].Difficulty}_{gameStartInfo.Players[i].Personality}_Name");
                    player.Type = "AI";
                    player.Difficulty = gameStartInfo.Players[i].Difficulty;
                    player.Personality = gameStartInfo.Players[i].Personality;
                    // Replaces the PlayerAvatar copied from the start info above with the running
                    // AI number.
                    player.PlayerAvatar = aiID++;

                    // assign local flag to match the host flag 
                    // note that this can be reset after the initial game setup when a new host is chosen
                    player.IsLocal = PlatformManager.Instance.IsHost;
                }

                startState.Players.Add(player);
            }

            // The starting seat comes from the start info instead of being rolled locally.
            startState.StartingPlayer = gameStartInfo.StartingPlayer;

            _evoScriptController.SetupGame(startState);
            _stats = new EvoStatistics(startState);
            _stats.RegisterEvents();
            RegisterOtherModules(startState.GameFormat, startState.Players);
        }

        /// <summary>
        /// Rebuilds a running multiplayer game from restart info, restoring the deck and discard by
        /// card index as well as phase, round, timers, watering hole food, hands, species and
        /// player food.
        /// </summary>
        public void RestartMPGame(RestartState restartInfo)
        {
            List<CardState> shuffledDeck = new List<CardState>();
            List<CardState> discardPile = new List<CardState>();
            var cards = _evoScriptController.LoadDeck("deck = " + restartInfo.DeckName);

            // Deck and Discard in the restart info are index lists into the loaded deck, in the
            // same form as ShuffleOrder in SetupMPGame.
            for (int i = 0; i < restartInfo.Deck.Count; i++)
            {
                shuffledDeck.Add(cards[restartInfo.Deck[i]]);
            }
            for (int i = 0; i < restartInfo.Discard.Count; i++)
            {
                discardPile.Add(cards[restartInfo.Discard[i]]);
            }

            // Create game state object
            GameState startState = new GameState();
            startState.GameFormat = (int)GameFormat.MP_Reload;
            startState.Deck = shuffledDeck;
            startState.Discard = discardPile;
            startState.ShuffleOrder = restartInfo.ShuffleOrder;
            startState.ReshuffleOrder = restartInfo.ReshuffleOrder;
            startState.DeckReshuffled = restartInfo.DeckReshuffled;
            startState.Phase = restartInfo.Phase;
            startState.Round = restartInfo.Round;

            startState.SimulPlay = restartInfo.SimulPlay;
            startState.FoodCardTime = restartInfo.FoodCardTime;
            startState.TraitsTime = restartInfo.TraitsTime;

            startState.TotalPlayers = restartInfo.Players.Count;
            startState.WateringHole = new WateringHoleState();
            startState.WateringHole.FoodValue = restartInfo.WateringHole.FoodValue;
            startState.Players = new List<PlayerState>();

            // Turn-ended flags are restored only in the Evolution and Feeding phases; in any other
            // phase the new state keeps its own value.
            if (restartInfo.HasEndedTurn != null)
            {
                if (restartInfo.Phase == (int)Phase.Evolution || restartInfo.Phase == (int)Phase.Feeding)
                {
                    startState.HasEndedTurn = restartInfo.HasEndedTurn;
                }
            }

            int aiID = 0;

            for (int i = 0; i < restartInfo.Players.Count; i++)
            {
                PlayerState player = new PlayerState();
                player.Avatar = restartInfo.Players[i].Avatar;
                player.AvatarColor = restartInfo.Players[i].AvatarColor;
                player.PlayerAvatar = restartInfo.Players[i].PlayerAvatar;
                player.PlayerColor = restartInfo.Players[i].PlayerColor;
                player.PID = restartInfo.Players[i].PID;
                player.Food = restartInfo.Players[i].Food;
                player.PlantFood = restartInfo.Players[i].PlantFood;
                player.MeatFood = restartInfo.Players[i].MeatFood;

                if (restartInfo.Players[i].Type == PLAYER_HUMAN)
                {
                    player.Name = restartInfo.Players[i].Name;
                    player.Type = (i == EvoManager.Instance.LocalPlayerIndex) ? PLAYER_LOCAL : PLAYER_PROXY;
                    player.Ranking = restartInfo.Players[i].Ranking;
                    player.Wins = restartInfo.Players[i].Wins;
                    player.Elo = restartInfo.Players[i].Elo;
                }
                else
                {
                    player.Name = I2.Loc.LocalizationManager.GetTermTranslation($"AI_{restartInfo.Players[i].Difficulty}_{restartInfo.Players[i].Personality}_Name");
                    player.Type = "AI";
                    player.Difficulty = restartInfo.Players[i].Difficulty;
                    player.Personality = restartInfo.Players[i].Personality;
                    player.PlayerAvatar = aiID++;

                    // assign local flag to match the host flag 
                    // note that this can be reset after the initial game setup when a new host is chosen
                    player.IsLocal = PlatformManager.Instance.IsHost;
                }

                // Watering hole slots are read by player index, one per player; when the restart
                // list is empty every slot is empty, otherwise it needs at least as many entries
                // as there are players.
                if (restartInfo.WateringHole.Cards.Count > 0 && restartInfo.WateringHole.Cards[i] != null)
                    startState.WateringHole.Cards.Add(restartInfo.WateringHole.Cards[i]);
                else
                    startState.WateringHole.Cards.Add(null);

                // Hand entries are appended to the new player's Hand in their saved order.
                for (int k = 0; k < restartInfo.Players[i].Hand.Count; k++)
                {
                    player.Hand.Add(restartInfo.Players[i].Hand[k]);
                }
                for (int j = 0; j < restartInfo.Players[i].Species.Count; j++)
                {
                    // Species are rebuilt field by field: population, body size, food and traits.
                    SpeciesState reloadedSpecies = new SpeciesState();
                    reloadedSpecies.Population = restartInfo.Players[i].Species[j].Population;
                    reloadedSpecies.BodySize = restartInfo.Players[i].Species[j].BodySize;
                    reloadedSpecies.Food = restartInfo.Players[i].Species[j].Food;

                    for (int k = 0; k < restartInfo.Players[i].Species[j].Traits.Count; k++)
                    {
                        // Trait slots keep their positions, empty ones included, so trait indices
                        // match the saved species.
                        if (restartInfo.Players[i].Species[j].Traits[k] != null)
                            reloadedSpecies.Traits.Add(restartInfo.Players[i].Species[j].Traits[k]);
                        else
                            reloadedSpecies.Traits.Add(null);
                    }

                    player.Species.Add(reloadedSpecies);
                }

                startState.Players.Add(player);
            }

            startState.StartingPlayer = restartInfo.StartingPlayer;
            // Unlike a fresh start, the restart also restores whose turn it currently is.
            startState.ActivePlayer = restartInfo.ActivePlayer;

            _evoScriptController.SetupGame(startState);
            _stats = new EvoStatistics(startState);
            _stats.RegisterEvents();
            RegisterOtherModules(startState.GameFormat, startState.Players);
        }

        /// <summary>
        /// Builds a tutorial sequence from a ScriptedSequence asset and wires the play space itself
        /// instead of through RegisterOtherModules, so it can hold back StartGame until the intro
        /// has run.
        /// </summary>
        public void SetupSequence(EvoSequence.SequenceType sequenceType, int sequenceIndex, int sequencePart, bool hard)
        {
            // Pads the index to two digits and adds a part suffix only for parts above 1: index 3
            // part 2 gives 03-2, index 12 part 0 gives 12.
            string index = (sequenceIndex < 10) ? "0" + sequenceIndex : sequenceIndex.ToString();
            if (sequencePart > 1) // part 0 means that there's only one part to the sequence.
            {
                index += "-" + sequencePart;
            }

            EvoManager.Instance.LocalPlayerIndex = 0;
            // For a Tutorial sequence with index 03-2 this loads
            // ScriptedSequence/Sequences/Tutorial/ScriptedSequences/Tutorial03-2.
            EvoSequence.ScriptedSequence scriptedSequence = Resources.Load<EvoSequence.ScriptedSequence>(
                "ScriptedSequence/Sequences/" + sequenceType.ToString() + "/ScriptedSequences/" + sequenceType.ToString() + index);

            GameState startState = new GameState();
            // The stored type is Tutorial whatever sequenceType was passed; ReloadSequence
            // rebuilds the asset path from this value.
            startState.SequenceType = (int)EvoSequence.SequenceType.Tutorial;
            startState.SequenceIndex = sequenceIndex;
            // Assets with scripted steps run as Sequence, and the rest run as ChangeGame, which
            // changes how the starting player is chosen below.
            startState.GameFormat = (scriptedSequence.HasScriptedSteps ? (int)GameFormat.Sequence : (int)GameFormat.ChangeGame);
            // A fresh seed is stored here and applied to ListExtensions just before the shared
            // deck is shuffled.
            startState.ShuffleSeed = ListExtensions.GetRandomSeed();

            startState.Phase = scriptedSequence.StartState.Phase;
            startState.Round = scriptedSequence.StartState.Round;
            startState.MaximumRounds = scriptedSequence.StartState.MaximumRounds;
            startState.MaximumPopulation = scriptedSequence.StartState.MaximumPopulation;
            startState.MaximumBodySize = scriptedSequence.StartState.MaximumBodySize;
            startState.MaximumTraits = scriptedSequence.StartState.MaximumTraits;
            startState.TotalPlayers = scriptedSequence.StartState.TotalPlayers;
            startState.SimulPlay = scriptedSequence.StartState.SimulPlay;
            startState.MinimumCardsToDeal = scriptedSequence.StartState.MinimumCardsToDeal;
            startState.MaximumSpeciesPerPlayer = scriptedSequence.StartState.MaximumSpeciesPerPlayer;
            startState.BypassFoodCard = scriptedSequence.StartState.BypassFoodCard;
            startState.BypassTraits = scriptedSequence.StartState.BypassTraits;
            startState.RoundFood = scriptedSequence.StartState.RoundFood;
            startState.StarveSpecies = scriptedSequence.StartState.StarveSpecies;
            startState.GiftSpecies = scriptedSequence.StartState.GiftSpecies;
            startState.GiftCards = scriptedSequence.StartState.GiftCards;
            startState.RotateStartingPlayer = scriptedSequence.StartState.RotateStartingPlayer;
            startState.UsePersonalDecks = scriptedSequence.StartState.UsePersonalDecks;
            startState.FoodCardTime = scriptedSequence.StartState.FoodCardTime;
            startState.TraitsTime = scriptedSequence.StartState.TraitsTime;
            startState.WateringHole = scriptedSequence.StartState.WateringHole;
            startState.Discard = scriptedSequence.StartState.Discard;

            // ChangeGame rolls a random starting seat from 0 to TotalPlayers - 1; scripted games
            // take both starting and active player from the asset.
            if (startState.GameFormat == (int)GameFormat.ChangeGame)
            {
                //Random assignment of characters for simple games
                startState.StartingPlayer = Random.Range(0, startState.TotalPlayers);
            }
            else
            {
                //set these if scripted sequence as they guarantee no issue with the Script Editor
                startState.StartingPlayer = scriptedSequence.StartState.StartingPlayer;
                startState.ActivePlayer = scriptedSequence.StartState.ActivePlayer;
            }

            // Counts AI seats so that a single AI opponent triggers the two-player discard rule
            // further down.
            int aiPlayers = 0;
            for (int i = 0; i < scriptedSequence.StartState.Players.Count; i++)
            {
                PlayerState player = new PlayerState();
                startState.Players.Add(player);

                if (scriptedSequence.StartState.Players[i].Type.Equals("AI"))
                {
                    aiPlayers++;
                    player.Personality = scriptedSequence.StartState.Players[i].Personality;
                    // Hard mode raises each AI by one level, from Beginner to Intermediate,
                    // Intermediate to Advanced and Advanced to Expert; any other value is kept and
                    // gets an Expert avatar.
                    if (hard)
                    {
                        if (scriptedSequence.StartState.Players[i].Difficulty.Equals(AIDifficulty.Beginner.ToString()))
                        {
                            //Opponent is Beginner > Intermediate
                            player.Difficulty = AIDifficulty.Intermediate.ToString();
                            player.Avatar = GetAvatarForAI(AIDifficulty.Intermediate);
                        }
                        else if (scriptedSequence.StartState.Players[i].Difficulty.Equals(AIDifficulty.Intermediate.ToString()))
                        {
                            //Opponent is Intermediate > Advanced
                            player.Difficulty = AIDifficulty.Advanced.ToString();
                            player.Avatar = GetAvatarForAI(AIDifficulty.Advanced);
                        }
                        else if (scriptedSequence.StartState.Players[i].Difficulty.Equals(AIDifficulty.Advanced.ToString()))
                        {
                            //Opponent is Advanced > Expert
                            player.Difficulty = AIDifficulty.Expert.ToString();
                            player.Avatar = GetAvatarForAI(AIDifficulty.Expert);
                        }
                        else
                        {
                            //Opponent is already Expert
                            player.Difficulty = scriptedSequence.StartState.Players[i].Difficulty;
                            player.Avatar = GetAvatarForAI(AIDifficulty.Expert);
                        }
                    }
                    else
                    {
                        player.Difficulty = scriptedSequence.StartState.Players[i].Difficulty;
                        // Outside hard mode the avatar follows the platform manager's difficulty
                        // for slot i, while the stored difficulty stays the one from the asset.
                        player.Avatar = GetAvatarForAI(PlatformManager.Instance.GetAIDifficulty(i));
                    }

                    player.AvatarColor = Random.Range(0, 4);
                    // With UseSavedProfile the AI is named through the localization key for its
                    // final difficulty and personality; otherwise the asset's name is used.
                    player.Name = scriptedSequence.StartState.Players[i].UseSavedProfile
                        ? I2.Loc.LocalizationManager.GetTermTranslation($"AI_{player.Difficulty}_{player.Personality}_Name")
                        : scriptedSequence.StartState.Players[i].Name;
                    player.Type = "AI";
                    player.IsLocal = true;
                }
                else
                {
                    // With UseSavedProfile the human uses the player's alias, falling back to
                    // Human, plus the selected avatar and color; otherwise the asset's name, its
                    // avatar and color 0.
                    player.Name = scriptedSequence.StartState.Players[i].UseSavedProfile
                        ? !string.IsNullOrEmpty(PlatformManager.Instance.PlayerAlias) ? PlatformManager.Instance.PlayerAlias : PLAYER_HUMAN
                        : scriptedSequence.StartState.Players[i].Name;
                    player.Avatar = scriptedSequence.StartState.Players[i].UseSavedProfile
                        ? PlatformManager.Instance.SelectedAvatar
                        : scriptedSequence.StartState.Players[i].Avatar;
                    player.AvatarColor = scriptedSequence.StartState.Players[i].UseSavedProfile
                        ? PlatformManager.Instance.SelectedAvatarColor
                        : 0;
                    player.PlayerAvatar = PlatformManager.Instance.ProfilePicture;
                    player.PlayerColor = PlatformManager.Instance.ProfileColor;
                    player.Type = PLAYER_LOCAL;
                }

                // Deck, hand and species for each player come straight from the asset.
                player.Deck = scriptedSequence.StartState.Players[i].Deck;
                player.Hand = scriptedSequence.StartState.Players[i].Hand;
                player.Species = scriptedSequence.StartState.Players[i].Species;
            }

            // A shared deck is built only when personal decks are off: the asset's explicit card
            // list wins when it has cards, otherwise the named deck is loaded, and with neither
            // the deck is left as the state created it.
            if (!startState.UsePersonalDecks)
            {
                // Seeds the shuffles below with the value stored in ShuffleSeed.
                ListExtensions.RandomSeed = startState.ShuffleSeed;
                if (scriptedSequence.StartState.Deck.Count > 0)
                {
                    for (int i = 0; i < scriptedSequence.StartState.Deck.Count; i++)
                    {
                        startState.Deck.Add(scriptedSequence.StartState.Deck[i]);
                    }

                    //Random order for simple games
                    ListExtensions.Shuffle(startState.Deck);
                }
                else if (!string.IsNullOrEmpty(scriptedSequence.StartState.DeckName))
                {
                    startState.Deck = _evoScriptController.LoadDeck("deck = " + scriptedSequence.StartState.DeckName);

                    //Random order for simple games
                    ListExtensions.Shuffle(startState.Deck);

                    // Same two-player rule as SetupNewSPGame: TwoPlayerCards cards move from the
                    // deck's end to the front of the discard pile, keeping their order.
                    if (aiPlayers == 1)
                    {
                        for (int i = 0; i < PlatformManager.Instance.TwoPlayerCards; i++)
                        {
                            startState.Discard.Insert(0, startState.Deck[startState.Deck.Count - 1]);
                            startState.Deck.RemoveAt(startState.Deck.Count - 1);
                        }
                    }
                }
            }

            _evoScriptController.SetupGame(startState);
            // Set here directly because this path does not go through RegisterOtherModules.
            EvoManager.Instance.TotalPlayers = startState.Players.Count;

            // Statistics are created only when a play space is present, unlike ReloadSequence,
            // which always creates them.
            if (PlaySpaceController != null)
            {
                EvoManager.Instance.PlaySpaceController = PlaySpaceController;
                PlaySpaceController.SequenceManager = new EvoSequence.SequenceController(sequenceIndex, hard, scriptedSequence, true);

                _stats = new EvoStatistics(startState);
                _stats.RegisterEvents();

                PlaySpaceController.Initialize(startState.Players, startState.GameFormat);
            }

            EvoManager.Instance.AIProdInterface = new AI.AIProdInterface();
            // When this is skipped, IsGameInitialized stays false until StartGame is called.
            if (!scriptedSequence.HasIntroduction)
                StartGame(); // otherwise wait until intro is finished
        }

        /// <summary>
        /// Resumes a saved tutorial sequence: it finds the same asset, refreshes the human's
        /// profile fields and resumes the sequence controller at the saved step.
        /// </summary>
        public void ReloadSequence(GameState reloadState)
        {
            int sequenceIndex = reloadState.SequenceIndex;
            EvoSequence.SequenceType sequenceType = (EvoSequence.SequenceType)reloadState.SequenceType;
            int sequenceStep = reloadState.SequenceStep;

            // No part suffix is added, so index 7 loads the asset ending in 07.
            string index = (sequenceIndex < 10) ? "0" + sequenceIndex : sequenceIndex.ToString();

            EvoSequence.ScriptedSequence scriptedSequence = Resources.Load<EvoSequence.ScriptedSequence>(
                "ScriptedSequence/Sequences/" + sequenceType.ToString() + "/ScriptedSequences/" + sequenceType.ToString() + index);

            // Uses the reload variant of whichever format the asset implies.
            reloadState.GameFormat = (scriptedSequence.HasScriptedSteps ? (int)GameFormat.SequenceReload : (int)GameFormat.ChangeGameReload);

            // Starts true and stays true only if every AI's saved difficulty differs from the
            // asset's, as it does after a hard-mode raise; this value goes where SetupSequence
            // passes its hard flag.
            bool isSimple = true;
            for (int i = 0; i < reloadState.Players.Count; i++)
            {
                // Asset players are read by the saved player's index, so the asset must have at
                // least as many players as the save.
                if (scriptedSequence.StartState.Players[i].Type.Equals("AI"))
                {
                    // An AI that was already Expert keeps its difficulty in hard mode, so it
                    // compares equal and turns the flag false.
                    isSimple = isSimple && !reloadState.Players[i].Difficulty.Equals(scriptedSequence.StartState.Players[i].Difficulty);
                }
                else
                {
                    // The human's name, avatar and color follow the same UseSavedProfile rules as
                    // in SetupSequence, using the current profile rather than the saved values.
                    reloadState.Players[i].Name = scriptedSequence.StartState.Players[i].UseSavedProfile ? (!string.IsNullOrEmpty(PlatformManager.Instance.PlayerAlias) ? PlatformManager.Instance.PlayerAlias : PLAYER_HUMAN) : scriptedSequence.StartState.Players[i].Name;
                    reloadState.Players[i].Avatar = scriptedSequence.StartState.Players[i].UseSavedProfile ? PlatformManager.Instance.SelectedAvatar : scriptedSequence.StartState.Players[i].Avatar;
                    reloadState.Players[i].AvatarColor = scriptedSequence.StartState.Players[i].UseSavedProfile ? PlatformManager.Instance.SelectedAvatarColor : 0;
                    reloadState.Players[i].PlayerAvatar = PlatformManager.Instance.ProfilePicture;
                    reloadState.Players[i].PlayerColor = PlatformManager.Instance.ProfileColor;
                }
            }

            // Sequences always seat the local human at index 0.
            EvoManager.Instance.LocalPlayerIndex = 0;

            _evoScriptController.SetupGame(reloadState);
            EvoManager.Instance.TotalPlayers = reloadState.Players.Count;

            // Statistics are created whether or not a play space is attached.
            _stats = new EvoStatistics(reloadState);
            _stats.RegisterEvents();

            if (PlaySpaceController != null)
            {
                EvoManager.Instance.PlaySpaceController = PlaySpaceController;
                // The saved step is passed so the sequence resumes at that step.
                PlaySpaceController.SequenceManager = new EvoSequence.SequenceController(sequenceIndex, sequenceStep, isSimple, scriptedSequence, true);
                PlaySpaceController.Initialize(reloadState.Players, reloadState.GameFormat);
            }

            EvoManager.Instance.AIProdInterface = new AI.AIProdInterface();
            StartGame(); // always start - even if at intro point.
        }
        
        /// <summary>
        /// Builds a single-player challenge: the deck can be overridden, the win condition comes
        /// from the challenge, and start settings change only when their override flag is set.
        /// </summary>
        public void SetupChallenge(ChallengeState challengeState)
        {
            // Build and shuffle deck
            List<CardState> shuffledDeck;
            if (challengeState.OverrideDeck)
                shuffledDeck = _evoScriptController.LoadDeck("deck = " + challengeState.Deck);
            else
                shuffledDeck = _evoScriptController.LoadDeck("deck = standard");

            // A fresh seed is set before the shuffle and stored in the state below.
            ListExtensions.RandomSeed = ListExtensions.GetRandomSeed();
            ListExtensions.Shuffle(shuffledDeck);

            // Create game state object
            GameState startState = new GameState();
            startState.GameFormat = (int)GameFormat.SP_Challenge; // SP Challenge specific flag for challenge logic
            startState.ShuffleSeed = ListExtensions.RandomSeed;
            startState.DeckName = challengeState.OverrideDeck ? challengeState.Deck : "standard";
            startState.Deck = shuffledDeck;
            startState.Discard = new List<CardState>();
            startState.Phase = 1; // always start at cards phase.
            startState.WinCondition = challengeState.WinState;
            startState.WinFactor = challengeState.WinFactor;

            startState.TotalPlayers = PlatformManager.Instance.AICount + 1;
            startState.Players = new List<PlayerState>();

            // When an override flag is off, the matching setting keeps the value a new GameState
            // starts with.
            if (challengeState.OverrideStartingPopulation)
                startState.StartingPopulation = challengeState.StartingPopulation;

            if (challengeState.OverrideStartingBodySize)
                startState.StartingBodySize = challengeState.StartingBodySize;

            if (challengeState.OverrideStartingCards)
                startState.StartingCards = challengeState.StartingCards;

            if (challengeState.OverrideMinimumDealtCards)
                startState.MinimumCardsToDeal = challengeState.MinimumCardsToDeal;

            if (challengeState.OverrideCardsPerSpecies)
                startState.CardsPerSpecies = challengeState.CardsPerSpecies;

            PlayerState human = new PlayerState();
            // The local human takes seat 0, as in SetupNewSPGame.
            EvoManager.Instance.LocalPlayerIndex = 0;
            human.Name = !string.IsNullOrEmpty(PlatformManager.Instance.PlayerAlias) ? PlatformManager.Instance.PlayerAlias : PLAYER_HUMAN;
            human.Type = PLAYER_LOCAL;
            human.Avatar = PlatformManager.Instance.SelectedAvatar;
            human.AvatarColor = PlatformManager.Instance.SelectedAvatarColor;
            human.PlayerAvatar = PlatformManager.Instance.ProfilePicture;
            human.PlayerColor = PlatformManager.Instance.ProfileColor;

            startState.Players.Add(human);

            int counter = 0;
            for (int i = 0; i < PlatformManager.Instance.AICount; i++)
            {
                PlayerState AI = new PlayerState();
                // Every challenge AI is Advanced and Balanced, named through a single localization
                // key rather than the difficulty and personality key used elsewhere.
                AI.Name = I2.Loc.LocalizationManager.GetTermTranslation("AI_Advanced_Name");
                AI.Type = "AI";
                AI.Difficulty = AIDifficulty.Advanced.ToString();
                AI.Personality = AIPersonality.Balanced.ToString();
                AI.PlayerAvatar = counter++;
                AI.IsLocal = true;
                AI.Avatar = GetAvatarForAI(AIDifficulty.Advanced);
                AI.AvatarColor = Random.Range(0, 4);

                startState.Players.Add(AI);
            }

            // Choose starting player as random.
            startState.StartingPlayer = Random.Range(0, startState.Players.Count);

            _evoScriptController.SetupGame(startState);
            _stats = new EvoStatistics(startState);
            _stats.RegisterEvents();

            RegisterOtherModules(startState.GameFormat, startState.Players);
        }

        /// <summary>
        /// Shared last step of the non-sequence paths: records the player count, initializes the
        /// play space unless told not to, creates the AI interface, enables backend game events for
        /// multiplayer formats and starts the game.
        /// </summary>
        private void RegisterOtherModules(int format, List<PlayerState> players, string historySave = null, bool registerPlaySpace = true)
        {
            EvoManager.Instance.TotalPlayers = players.Count;

            // registerPlaySpace is false only from the simulation path; a missing
            // PlaySpaceController also skips this step.
            if (registerPlaySpace && PlaySpaceController != null)
            {
                EvoManager.Instance.PlaySpaceController = PlaySpaceController;
                // historySave is non-null only when ReloadSPGame passes the saved history.
                PlaySpaceController.Initialize(players, format, historySave);
            }

            EvoManager.Instance.AIProdInterface = new AI.AIProdInterface();

            GameFormat switchFormat = (GameFormat)format;
            // Only MP and MP_Reload formats turn on backend game events.
            if (switchFormat == GameFormat.MP || switchFormat == GameFormat.MP_Reload)
            {
                PlatformManager.Instance.EnableBackendGameEvents();
            }

            // StartGame runs last, after the play space and AI interface are in place on
            // EvoManager.
            StartGame();
        }

        public void StartGame()
        {
            _evoScriptController.StartGame();
            // Setting this flag is what stops the delayed LoadGameDirectFromScene from building a
            // second game.
            EvoManager.Instance.IsGameInitialized = true;
        }

        /// <summary>
        /// Returns null until a setup path has created the statistics.
        /// </summary>
        public EvoStatistics GetGameStatistics()
        {
            return (_stats);
        }

        /// <summary>
        /// Stays unset unless LoadAITypes found and read the simulation settings file.
        /// </summary>
        public SimulationInfo GetSimulationInfo()
        {
            return (_simulationInfo);
        }

        /// <summary>
        /// Select a random Avatar for Player based on Difficulty.
        /// Beginner 0 to 1 (Cute Creature 1 - 2)
        /// Intermediate 2 to 3 (Cute Creature 3 - 4)
        /// Advanced 4 to 5 (Cute Creature 5 - 6)
        /// Expert 6 to 7 (Cute Creature 7 - 8)
        /// </summary>
        /// <param name="difficulty">Difficulty of Player to get avatar.</param>
        /// <returns>Sprite ID for Player Avatar Cute Creature.</returns>
        private int GetAvatarForAI(AIDifficulty difficulty)
        {
            // Any value not listed falls back to the Beginner range.
            switch (difficulty)
            {
                case AIDifficulty.Beginner:
                    return Random.Range(0, 2);

                case AIDifficulty.Intermediate:
                    return Random.Range(2, 4);

                case AIDifficulty.Advanced:
                    return Random.Range(4, 6);

                case AIDifficulty.Expert:
                    return Random.Range(6, 8);

                default:
                    return Random.Range(0, 2);
            }
        }

        /// <summary>
        /// Integer Random.Range excludes the upper bound, so each range spans five ids and overlaps
        /// its neighbours: Beginner 0 to 4, Intermediate 2 to 6, Advanced 4 to 8, Expert 6 to 10.
        /// </summary>
        private int GetAvatarForAI(string difficulty)
        {
            // Matching is exact and case-sensitive; any other string falls back to the Beginner
            // range.
            switch (difficulty)
            {
                case "Beginner":
                    return Random.Range(0, 5);

                case "Intermediate":
                    return Random.Range(2, 7);

                case "Advanced":
                    return Random.Range(4, 9);

                case "Expert":
                    return Random.Range(6, 11);

                default:
                    return Random.Range(0, 5);
            }
        }
    }
}
