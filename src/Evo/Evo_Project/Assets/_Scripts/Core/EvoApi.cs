using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Evo;
using AI;
using Core.EvoScript;
using System.Collections;

namespace Core.API
{
    /// <summary>
    /// StartGame rebuilds decks, players, turn arrays and both modules, while the species queue,
    /// the watering hole and the delegate subscriptions set up in the constructor carry over
    /// between games started on the same instance.
    /// </summary>
    public class EvoApi : IApi
    {
        #region Public Member Variables
        #region EVENTS
        /// <summary>
        /// Multicast delegate fields that listeners attach to with +=; the class raises them as
        /// phases change, cards move and species are created, altered or lost.
        /// </summary>
        public OnAutoFeedStart onAutoFeedStart;
        public OnTagTriggered onTagTriggered;
        public OnPhaseChange onPhaseChange;
        /// <summary>
        /// Shares the OnPhaseChange signature with onPhaseChange but carries a phase that has been
        /// requested and not yet entered, while onPhaseChange reports the phase just stored in
        /// _activePhase.
        /// </summary>
        public OnPhaseChange onNewPhaseAvailable;
        public OnPlayerEvent onPlayerTakeTurn;
        public OnPlayerEvent onAllowLocalPlayerInput;
        public OnPlayerAddCardEvent onDealCardToPlayer;
        public OnPlayerRemoveCardEvent onRemoveCardFromPlayer;
        public OnPlayerStarvationEvent onPlayerStarvationEvent;
        public OnGameStart onGameStart;
        public OnGameEnd onGameEnd;
        public OnFoodCardDiscard onFoodCardDiscard;
        public OnFoodCardsTuckIn onFoodCardsTuckIn;
        public OnFoodCardReload onFoodCardReload;
        public OnNewSpeciesEvent onNewSpecies;
        /// <summary>
        /// The constructor subscribes OnSpeciesExtinct to this event, so any raise of it returns
        /// the listed species to _speciesPool.
        /// </summary>
        public OnExtinctSpeciesEvent onSpeciesExtinct;
        public OnSpeciesStatAddEvent onAddPopulation;
        public OnSpeciesStatRemoveEvent onRemovePopulation;
        public OnSpeciesStatAddEvent onAddBodySize;
        public OnSpeciesStatRemoveEvent onRemoveBodySize;
        public OnGroupStateChangeEvent onGroupStatChangeEvent;
        public OnSpeciesTraitEvent onAddTrait;
        public OnSpeciesTraitEvent onRemoveTrait;
        public OnFoodCardsRevealed onFoodCardsRevealed;
        public OnSpeciesFoodEvent onSpeciesFoodEvent;
        public OnSpeciesRemoveFoodEvent onSpeciesRemoveFoodEvent;
        public OnSetPlayerElement onSetPlayerSpotlight;
        /// <summary>
        /// Of the mp-prefixed delegates, this class itself raises mpOnDealtCards, mpOnPlayFoodCard,
        /// mpOnTraitPlayAction and mpOnDropPlayer.
        /// </summary>
        public MPOnDealtCards mpOnDealtCards;
        public OnPlayerEvent onSetFoodOnPlayerSpecies;
        public OnChangeFoodInWH onChangeFoodInWH;
        public OnPlayerEvent onPlayerStartTraitsResolve;
        public OnPlayerEvent onPlayerEndTraitsResolve;
        public OnPlayerEvent onPlayerTookFeedingTurn;
        public MPOnPlayFoodCard mpOnPlayFoodCard;
        public MPOnTraitPlayAction mpOnTraitPlayAction;
        public MPOnPlayerEvent mpOnUndoTraitPlayAction;
        public MPOnPlayerEvent mpOnEndTraitPlayTurn;
        public MPOnEatWateringHole mpOnEatWateringHole;
        public MPOnEatCarnivore mpOnEatCarnivore;
        public MPOnIntelligenceDiscard mpOnIntelligenceDiscard;
        public MPOnPlayerEvent mpOnSkipFeedingTurn;
        public MPOnSetTimer mpOnSetTimer;
        public MPOnPlayerDropEvent mpOnDropPlayer;
        #endregion
        #endregion

        #region Private Member Variables
        /// <summary>
        /// Private copy of the game settings plus the live counters (round, starting and active
        /// player, deck-reshuffled flag); most public properties read and write through it, and
        /// ToJSON fills its remaining fields before serialising it. It is null until StartGame
        /// runs, so properties that dereference it throw before then.
        /// </summary>
        private GameState _saveState;
        private TraitPlayModule _traitPlayModule;
        private FeedingModule _feedingModule;
        private GameFormat _gameFormat;
        /// <summary>
        /// Cards are drawn from index 0 and removed there, so the front of the list acts as the top
        /// of the deck.
        /// </summary>
        private List<Card> _deck;
        private List<Card> _discardPile;
        /// <summary>
        /// Indexed as [player number][round - 1]: each player owns a list of decks, and
        /// DrawCardsFromDeck draws from the one for the current round.
        /// </summary>
        private List<List<List<Card>>> _personalDecks;
        private List<IPlayer> _players;
        /// <summary>
        /// One stack per player number, rebuilt in InitializeGame and cleared when TRAIT_PLAY
        /// begins; AddTrait, ReplaceTrait, AddPopulation, AddBodySize, AddSpecies and RemoveTrait
        /// push onto it and UndoTraitPlay pops from it.
        /// </summary>
        private Stack<TraitAction>[] _undoStack;
        /// <summary>
        /// Row 0 marks players who have played a food card and row 1 players who have finished
        /// trait play; row 1 is allocated when IsFakeOrRealSimulPlay is true. OnRoundStart clears
        /// every entry.
        /// </summary>
        private bool[][] _playerTurnFinished;
        /// <summary>
        /// Per-player flag cleared at round start and set during a trait-play reload for seats
        /// already past in turn order; read through HasPlayerRegisteredTurnEnd.
        /// </summary>
        private bool[] _playerRegisteredTurnEnd;
        private Phase _activePhase;
        private FoodSource _wateringHole;
        /// <summary>
        /// Food card played this round by each player number, null meaning no card yet;
        /// RevealFoodCards replaces the array with an empty one, and ToJSON and RestartGame keep
        /// its slots aligned with player numbers.
        /// </summary>
        private Card[] _foodCardDiscards;
        private bool _hasReshuffledDeck;
        private bool _hasGameEnded;
        /// <summary>
        /// Set when a reshuffle happens while dealing for extinction with rounds uncapped;
        /// OnRoundStart then lets one more round start instead of ending the game, and IsRoundLast
        /// ignores the reshuffle flag while it is set.
        /// </summary>
        private bool _deckShuffledDuringExtinction;
        /// <summary>
        /// Pending-phase handshake: WaitForNewPhaseTriggerFromUI stores the target in
        /// _newPhaseToBeTriggered and sets this flag when a play space is present;
        /// TriggerNewPhaseChangeFromUI clears it and announces the stored phase.
        /// </summary>
        private bool _isWaitingForPhaseChangeTrigger;
        private Phase _newPhaseToBeTriggered;
        /// <summary>
        /// Avatar and colour per player number, held so ToJSON can write them back into each
        /// PlayerState.
        /// </summary>
        private List<int> _speciesAvatars = new List<int>();
        private List<int> _speciesColors = new List<int>();
        /// <summary>
        /// Taken from the loaded state and returned unchanged by GetSequenceIndex.
        /// </summary>
        private int _sequenceIndex = -1;
        private List<IPlayer> _playerPool;
        /// <summary>
        /// Reusable species objects: taken with Dequeue whenever a species is created or rebuilt
        /// and returned on extinction; Queue.Dequeue throws when the queue is empty.
        /// </summary>
        private Queue<ISpecies> _speciesPool;
        private List<Card> _cardPool;
        /// <summary>
        /// Read by IsFakeOrRealSimulPlay; while it is true, trait play in a non-simultaneous game
        /// still uses the per-player finished row for non-AI players (see CanTakeTurn).
        /// </summary>
        private bool _allowUserInputBeforeTraitTurn = true; //Temporary boolean for simul play
        #region Pooling Optimization Lists
        /// <summary>
        /// Reused across deals to avoid allocations: each deal fills one list per seat in
        /// _playerDealingList and merges them into _dealingList, and listeners receive that same
        /// list instance, which is cleared at the next deal.
        /// </summary>
        List<CardDealingInfo> _dealingList = new List<CardDealingInfo>(10);
        List<List<CardDealingInfo>> _playerDealingList = new List<List<CardDealingInfo>>(4);
        /// <summary>
        /// Refilled by RoundEndScoring with one starvation record per player, in player order.
        /// </summary>
        List<PlayerStarvationInfo> _playerStarvationInfo = new List<PlayerStarvationInfo>();
        #endregion
        #endregion

        #region Public Properties
        public bool SimulPlay
        {
            get { return _saveState.SimulPlay; }
            private set { _saveState.SimulPlay = value; }
        }
        public Phase ActivePhase
        {
            get { return _activePhase; }
        }
        public FoodSource WateringHole
        {
            get { return _wateringHole; }
            set { _wateringHole = value; }
        }
        public List<IPlayer> Players
        {
            get { return _players; }
            set { _players = value; }
        }
        /// <summary>
        /// The setter wraps a value equal to TotalPlayers back to 0, so incrementing past the last
        /// seat cycles: with 4 players, setting 4 stores 0. Only that exact value wraps; larger or
        /// negative values are stored unchanged.
        /// </summary>
        public int ActivePlayer
        {
            get { return _saveState.ActivePlayer; }
            set
            {
                _saveState.ActivePlayer = value;
                if (_saveState.ActivePlayer == _saveState.TotalPlayers)
                    _saveState.ActivePlayer = 0;
            }
        }
        /// <summary>
        /// Same wrap as ActivePlayer; ROUND_END relies on it when StartingPlayer++ rotates the
        /// first seat, e.g. with 3 players seat 2 becomes seat 0.
        /// </summary>
        public int StartingPlayer
        {
            get { return _saveState.StartingPlayer; }
            private set
            {
                _saveState.StartingPlayer = value;
                if (_saveState.StartingPlayer == _saveState.TotalPlayers)
                    _saveState.StartingPlayer = 0;
            }
        }
        public int MaxSpeciesPerPlayer
        {
            get { return _saveState.MaximumSpeciesPerPlayer; }
            private set { _saveState.MaximumSpeciesPerPlayer = value; }
        }
        public int CurrentRound
        {
            get { return _saveState.Round; }
            private set { _saveState.Round = value; }
        }
        /// <summary>
        /// With personal decks this sums every card left in every player's decks for every round,
        /// not just the current round's decks; otherwise it is the shared deck's size.
        /// </summary>
        public int DeckSize
        {
            get
            {
                if (_saveState.UsePersonalDecks)
                {
                    int personalDecksCount = 0;
                    for (int i = 0; i < _personalDecks.Count; i++)
                    {
                        for (int j = 0; j < _personalDecks[i].Count; j++)
                        {
                            personalDecksCount += _personalDecks[i][j].Count;
                        }
                    }
                    return personalDecksCount;
                }
                else
                    return _deck.Count;
            }
        }
        public int DiscardSize
        {
            get { return _discardPile.Count; }
        }
        /// <summary>
        /// True only when the bypass flag is set and RoundFood has at least one entry;
        /// RevealFoodCards then takes the round's food from RoundFood instead of from played cards.
        /// </summary>
        public bool BypassFoodCardPhase
        {
            get { return _saveState.BypassFoodCard && (_saveState.RoundFood != null) && _saveState.RoundFood.Count > 0; }
        }
        public bool BypassTraitPhase
        {
            get { return _saveState.BypassTraits; }
        }
        public bool GiftSpeciesOnFullExtinction
        {
            get { return _saveState.GiftSpecies; }
        }
        public bool GiftCardsOnLostSpecies
        {
            get { return _saveState.GiftCards; }
        }
        public bool RotateStartingPlayer
        {
            get { return _saveState.RotateStartingPlayer; }
        }
        public int MaximumRounds
        {
            get { return _saveState.MaximumRounds; }
        }
        public int StartingPopulation
        {
            get { return _saveState.StartingPopulation; }
        }
        public int MaximumPopulation
        {
            get { return _saveState.MaximumPopulation; }
        }
        public int StartingBodySize
        {
            get { return _saveState.StartingBodySize; }
        }
        public int MaximumBodySize
        {
            get { return _saveState.MaximumBodySize; }
        }
        public int MaximumTraits
        {
            get { return _saveState.MaximumTraits; }
        }
        public WinCondition WinCondition
        {
            get { return _saveState.WinCondition; }
        }
        public int WinFactor
        {
            get { return _saveState.WinFactor; }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// New game sequence in core
        /// </summary>
        public EvoApi()
        {
            // No listener can be attached yet and _saveState is still null, so this only stores
            // GAME_START: ChangeActivePhase has no work for that phase and OnPhaseChanged has no
            // case for it.
            ChangeActivePhase(Phase.GAME_START);

            // The watering hole is created once per instance with an int.MaxValue capacity;
            // RestartGame clears it, CreateNewGame does not.
            WateringHole = new FoodSource("WateringHole", int.MaxValue);

            // Twenty Species objects are built up front, each holding this instance; species in
            // play are dequeued from here rather than constructed.
            _speciesPool = new Queue<ISpecies>(4 * 5);
            for (var i = 0; i < 4; i++)
            {
                for (var j = 0; j < 5; j++)
                {
                    _speciesPool.Enqueue(new Species(this));
                }
            }
            // RoundEndScoring also calls OnSpeciesExtinct directly with each player's extinct
            // species list.
            onSpeciesExtinct += OnSpeciesExtinct;
        }
        /// <summary>
        /// Returns each listed species to the back of the queue; ResetSpecies runs when a species
        /// is taken out again, not here.
        /// </summary>
        private void OnSpeciesExtinct(List<SpeciesExtinctionInfo> speciesExtinctionInfo)
        {
            for (var i = 0; i < speciesExtinctionInfo.Count; i++)
            {
                _speciesPool.Enqueue(speciesExtinctionInfo[i].Species);
            }
        }
        /// <summary>
        /// The numeric format in the save picks a branch; a format outside both case lists leaves
        /// the game initialised but neither dealt nor rebuilt.
        /// </summary>
        public void StartGame(GameState gameState)
        {
            _gameFormat = (GameFormat)gameState.GameFormat;

            // InitializeGame must come first: both branches read Players, the decks,
            // _foodCardDiscards and the turn arrays that it creates.
            InitializeGame(gameState);

            switch (_gameFormat)
            {
                case GameFormat.SP_New:
                case GameFormat.MP:
                case GameFormat.Simulation:
                case GameFormat.Scenario:
                case GameFormat.Challenge:
                case GameFormat.Simulation_No_PlaySpace:
                    CreateNewGame(gameState);
                    break;
                case GameFormat.SP_Reload:
                case GameFormat.Sequence:
                case GameFormat.Scenario_Tool:
                case GameFormat.Sequence_Reload:
                case GameFormat.MP_Reload:
                case GameFormat.Scenario_Reload:
                    RestartGame(gameState);
                    break;
            }
        }
        /// <summary>
        /// This function initializes important data
        /// </summary>
        private void InitializeGame(GameState gameState)
        {
            // A new GameState receives the settings field by field, so property setters change
            // this copy; list-valued fields such as RoundFood, ReshuffleOrder and HasEndedTurn are
            // references shared with the caller's object.
            _saveState = new GameState();
            _saveState.GameFormat = gameState.GameFormat;
            _saveState.WinCondition = gameState.WinCondition;
            _saveState.WinFactor = gameState.WinFactor;
            _saveState.ShuffleSeed = gameState.ShuffleSeed;
            _saveState.ShuffleOrder = gameState.ShuffleOrder;
            _saveState.ReshuffleOrder = gameState.ReshuffleOrder;
            _saveState.SequenceType = gameState.SequenceType;
            _saveState.SequenceIndex = gameState.SequenceIndex;
            _saveState.MaximumRounds = gameState.MaximumRounds;
            _saveState.StartingPopulation = gameState.StartingPopulation;
            _saveState.MaximumPopulation = gameState.MaximumPopulation;
            _saveState.StartingBodySize = gameState.StartingBodySize;
            _saveState.MaximumBodySize = gameState.MaximumBodySize;
            _saveState.MaximumTraits = gameState.MaximumTraits;
            _saveState.StartingPlayer = gameState.StartingPlayer;
            _saveState.ActivePlayer = gameState.ActivePlayer;
            _saveState.TotalPlayers = gameState.TotalPlayers;
            _saveState.SimulPlay = gameState.SimulPlay;
            _saveState.StartingCards = gameState.StartingCards;
            _saveState.MinimumCardsToDeal = gameState.MinimumCardsToDeal;
            _saveState.CardsPerSpecies = gameState.CardsPerSpecies;
            _saveState.MaximumSpeciesPerPlayer = gameState.MaximumSpeciesPerPlayer;
            _saveState.BypassFoodCard = gameState.BypassFoodCard;
            _saveState.BypassTraits = gameState.BypassTraits;
            _saveState.RoundFood = gameState.RoundFood;
            _saveState.StarveSpecies = gameState.StarveSpecies;
            _saveState.GiftSpecies = gameState.GiftSpecies;
            _saveState.GiftCards = gameState.GiftCards;
            _saveState.RotateStartingPlayer = gameState.RotateStartingPlayer;
            _saveState.UsePersonalDecks = gameState.UsePersonalDecks;
            _saveState.FoodCardTime = gameState.FoodCardTime;
            _saveState.TraitsTime = gameState.TraitsTime;
            _sequenceIndex = gameState.SequenceIndex;

            // Saved end-of-turn flags are kept only for single- and multiplayer reloads paused in
            // FOOD_CARD or TRAIT_PLAY; OnPhaseChanged uses them to skip prompting players who had
            // already finished, then sets them to null.
            if (_gameFormat == GameFormat.SP_Reload || _gameFormat == GameFormat.MP_Reload)
            {
                if (gameState.HasEndedTurn != null)
                {
                    if (gameState.Phase == (int)Phase.FOOD_CARD || gameState.Phase == (int)Phase.TRAIT_PLAY)
                    {
                        _saveState.HasEndedTurn = gameState.HasEndedTurn;
                    }
                }
            }

            _deck = new List<Card>(130);
            _discardPile = new List<Card>(130);

            // With personal decks the shared deck and discard pile start empty, and cards come
            // from each player's Deck entries instead.
            if (!_saveState.UsePersonalDecks)
            {
                for (int i = 0; i < gameState.Deck.Count; i++)
                {
                    var cardState = gameState.Deck[i];
                    _deck.Add(new Card(cardState.Index, cardState.Name, cardState.FoodValue));
                }

                for (int i = 0; i < gameState.Discard.Count; i++)
                {
                    var cardState = gameState.Discard[i];
                    _discardPile.Add(new Card(cardState.Index, cardState.Name, cardState.FoodValue));
                }
            }

            Players = new List<IPlayer>(_saveState.TotalPlayers);
            _speciesAvatars = new List<int>(_saveState.TotalPlayers);
            _speciesColors = new List<int>(_saveState.TotalPlayers);
            _undoStack = new Stack<TraitAction>[_saveState.TotalPlayers];
            _foodCardDiscards = new Card[_saveState.TotalPlayers];
            _personalDecks = new List<List<List<Card>>>(_saveState.TotalPlayers);

            for (int i = 0; i < _saveState.TotalPlayers; i++)
            {

                if (_saveState.UsePersonalDecks)
                {
                    // Each player gets one card list per entry in its saved Deck list, in the same
                    // order, which DrawCardsFromDeck later selects by round.
                    _personalDecks.Add(new List<List<Card>>(10));
                    for (var j = 0; j < gameState.Players[i].Deck.Count; j++)
                    {
                        _personalDecks[i].Add(new List<Card>(10));
                        for (var k = 0; k < gameState.Players[i].Deck[j].Cards.Count; k++)
                        {
                            var cardState = gameState.Players[i].Deck[j].Cards[k];
                            _personalDecks[i][j].Add(new Card(cardState.Index, cardState.Name, cardState.FoodValue));
                        }
                    }
                }
                // Type, difficulty and personality are stored as enum names in strings; Enum.Parse
                // throws on an unknown name, and a type matched by no case adds no player for that
                // seat.
                switch ((PlayerType)Enum.Parse(typeof(PlayerType), gameState.Players[i].Type))
                {
                    case PlayerType.LocalPlayer:
                        Players.Add(new Player(i, PlayerType.LocalPlayer, gameState.Players[i].Name, this));
                        break;
                    case PlayerType.ProxyPlayer:
                        Players.Add(new Player(i, PlayerType.ProxyPlayer, gameState.Players[i].Name, this));
                        break;
                    case PlayerType.AI:
                        AIDifficulty _difficulty = (AIDifficulty)Enum.Parse(typeof(AIDifficulty), gameState.Players[i].Difficulty);
                        AIPersonality _personality = (AIPersonality)Enum.Parse(typeof(AIPersonality), gameState.Players[i].Personality);
                        Players.Add(new AIPlayer(i, _difficulty, _personality, gameState.Players[i].Name, gameState.Players[i].IsLocal, this));
                        break;
                }

                _speciesAvatars.Add(gameState.Players[i].Avatar);
                _speciesColors.Add(gameState.Players[i].AvatarColor);

                // Runs on the first pass only, so player 0 is made the multiplayer host in every
                // format.
                if (i < 1)
                {
                    Players[0].MakePlayerNewMPHost();
                }

                // The undo stack and the pooled dealing list are created per seat and indexed by
                // player number.
                _undoStack[i] = new Stack<TraitAction>(10);
                _playerDealingList.Add(new List<CardDealingInfo>(10));
            }

            // IsFakeOrRealSimulPlay reads SimulPlay from _saveState, which is set above; while
            // _allowUserInputBeforeTraitTurn is true it returns true whatever SimulPlay is, so two
            // rows are allocated.
            _playerTurnFinished = new bool[IsFakeOrRealSimulPlay() ? 2 : 1][];
            for (int i = 0; i < _playerTurnFinished.Length; i++)
            {
                _playerTurnFinished[i] = new bool[_saveState.TotalPlayers];
                for (int j = 0; j < _saveState.TotalPlayers; j++)
                    _playerTurnFinished[i][j] = false;
            }
            _playerRegisteredTurnEnd = new bool[_saveState.TotalPlayers];
            for (int i = 0; i < _playerRegisteredTurnEnd.Length; i++)
                _playerRegisteredTurnEnd[i] = false;

            // Both modules are rebuilt for each game and receive this instance.
            _traitPlayModule = new TraitPlayModule(this);
            _feedingModule = new FeedingModule(this);
        }
        private void CreateNewGame(GameState gameState)
        {
            // Sets GAME_START again, so onPhaseChange listeners see it, then raises onGameStart
            // before any species or card exists.
            ChangeActivePhase(Phase.GAME_START);
            if (onGameStart != null)
                onGameStart();
            #region SpeciesSetup
            _dealingList.Clear();

            // ROUND_START is announced as available, but ChangeActivePhase is not called here; the
            // opening deal below is done directly.
            if (onNewPhaseAvailable != null)
                onNewPhaseAvailable(Phase.ROUND_START);

            // Seats are visited from StartingPlayer with wrap-around: 4 players starting at seat 2
            // gives the order 2, 3, 0, 1.
            for (int i = 0; i < Players.Count; i++)
            {
                int playerNum = StartingPlayer + i;
                if (playerNum >= Players.Count)
                    playerNum -= Players.Count;

                var player = Players[playerNum];
                // First round - Create all species for each player now
                for (int k = 0; k < 1; k++)
                {
                    // The enclosing loop runs once, so each player starts with exactly one pooled
                    // species, announced at index 0 with true as the last onNewSpecies argument.
                    ISpecies newSpecies = _speciesPool.Dequeue();
                    newSpecies.ResetSpecies(player);
                    player.AllSpecies.Add(newSpecies);

                    if (onNewSpecies != null)
                    {
                        onNewSpecies(TraitPlayAnimationData.GetTraitPlayAnimationData(player, newSpecies, k, false), true);
                    }
                }
            }

            // Hands are drawn in seat order from 0 upward, StartingCards each, from the front of
            // the shared deck or of the player's personal deck for CurrentRound.
            for (int i = 0; i < Players.Count; i++)
            {
                var player = Players[i];
                _playerDealingList[i].Clear();
                var cards = DrawCardsFromDeck(player, gameState.StartingCards);
                for (int k = 0; k < gameState.StartingCards; k++)
                {
                    player.AddCardToHand(cards[k]);
                    _playerDealingList[i].Add(cards[k].DealingInfo);
                }
                
            }

            // Interleaves the hands one card per seat per pass, so listeners receive the cards
            // round-robin: with 3 players and 2 cards the order is seat 0, 1, 2, 0, 1, 2. This
            // pass starts at seat 0, not at StartingPlayer.
            _dealingList.Clear();
            for (int i = 0; i < Players.Count * gameState.StartingCards; i++)
            {
                var index = i % Players.Count;
                _dealingList.Add(_playerDealingList[index][0]);
                _playerDealingList[index].RemoveAt(0);
            }
            if (onDealCardToPlayer != null)
            {
                onDealCardToPlayer(_dealingList);
            }
            if (mpOnDealtCards != null)
            {
                mpOnDealtCards(_dealingList);
            }
            #endregion

            // Requests FOOD_CARD; WaitForNewPhaseTriggerFromUI swaps it for TRAIT_PLAY when the
            // food card phase is bypassed.
            WaitForNewPhaseTriggerFromUI(Phase.FOOD_CARD);
        }
        private void RestartGame(GameState gameState)
        {
            // The round number and deck-reshuffled flag come from the save here, because
            // InitializeGame does not copy them.
            ChangeActivePhase(Phase.GAME_START);

            _saveState.Round = gameState.Round;
            _saveState.DeckReshuffled = gameState.DeckReshuffled;

            if (onGameStart != null)
                onGameStart();

            // Removes any food left from an earlier game on this instance before the saved amount
            // is loaded.
            WateringHole.Clear();

            // Skipped only for a Scenario_Tool save in TRAIT_PLAY; otherwise the saved
            // watering-hole food is restored and announced, and the saved food cards fill
            // _foodCardDiscards by slot, a null slot leaving that seat without a card.
            if (_gameFormat != GameFormat.Scenario_Tool || gameState.Phase != (int)Phase.TRAIT_PLAY)
            {
                //Food Card Reveal
                WateringHole.AddFood(gameState.WateringHole.FoodValue);
                if (onFoodCardsRevealed != null)
                {
                    onFoodCardsRevealed(FoodSourceType.WH, gameState.WateringHole.FoodValue);
                }

                //Reload food cards
                for (int i = 0; i < gameState.WateringHole.Cards.Count; i++)
                {
                    CardState cardState = gameState.WateringHole.Cards[i];
                    if (cardState == null)
                        continue;
                    else
                        _foodCardDiscards[i] = (new Card(cardState.Index, cardState.Name, cardState.FoodValue));
                }
            }

            // SetupPlayerAndSpeciesData appends every player's hand to _dealingList player by
            // player in seat order, not interleaved.
            _dealingList.Clear();
            SetupPlayerAndSpeciesData(gameState);
            // The condition holds for every format except Scenario_Tool outside TRAIT_PLAY. Slot i
            // of the saved cards is paired with Players[i], and Card objects from the first pass
            // are replaced with fresh ones before onFoodCardReload fires.
            if (_gameFormat != GameFormat.Scenario_Tool || (_gameFormat == GameFormat.Scenario_Tool && gameState.Phase == (int)Phase.TRAIT_PLAY))
            {
                for (int i = 0; i < gameState.WateringHole.Cards.Count; i++)
                {
                    CardState cardState = gameState.WateringHole.Cards[i];
                    if (cardState == null)
                        continue;
                    else
                    {
                        _foodCardDiscards[i] = (new Card(cardState.Index, cardState.Name, cardState.FoodValue));
                        if (onFoodCardReload != null)
                            onFoodCardReload(Players[i], _foodCardDiscards[i], (Phase)gameState.Phase);
                    }
                }
            }
            if (onDealCardToPlayer != null)
            {
                onDealCardToPlayer(_dealingList);
            }

            // Sequence or scenario reloads paused in FOOD_CARD mark as finished exactly those
            // seats that already have a food card, so CanTakeTurn refuses them and only the others
            // may play.
            if ((_gameFormat == GameFormat.Sequence_Reload || _gameFormat == GameFormat.Scenario_Reload) && (gameState.Phase == (int)Phase.FOOD_CARD))
            {
                for (int i = 0; i < gameState.TotalPlayers; i++)
                {
                    _playerTurnFinished[0][i] = _foodCardDiscards[i] == null ? false : true;
                }
            }
            else if ((_gameFormat == GameFormat.Sequence_Reload || _gameFormat == GameFormat.Scenario_Reload) && gameState.Phase == (int)Phase.TRAIT_PLAY)
            {
                // In a TRAIT_PLAY reload, a starting seat above the active seat means turn order
                // has wrapped: with 4 players, start 2 and active 0, seats 2 and 3 have already
                // played and are marked done in row 1. When StartingPlayer is at or below
                // ActivePlayer nothing is marked.
                if (gameState.StartingPlayer > gameState.ActivePlayer)
                {
                    for (int i = StartingPlayer; i < gameState.TotalPlayers; i++)
                    {
                        _playerRegisteredTurnEnd[i] = true;
                        _playerTurnFinished[1][i] = true;
                    }
                }
            }
            
            // A save taken at GAME_START resumes at ROUND_START; any other phase is requested
            // again, subject to the bypass swaps.
            if (gameState.Phase == (int)Phase.GAME_START)
                WaitForNewPhaseTriggerFromUI(Phase.ROUND_START);
            else
                WaitForNewPhaseTriggerFromUI((Phase)gameState.Phase);
        }
        /// <summary>
        /// Assumes gameState.Players and Players share seat order, since InitializeGame built
        /// Players from the same list.
        /// </summary>
        private void SetupPlayerAndSpeciesData(GameState gameState)
        {
            #region SpeciesSetup
            for (int i = 0; i < gameState.Players.Count; i++)
            {
                PlayerState playerState = gameState.Players[i];
                IPlayer player = Players[i];
                player.FoodBagScore = playerState.Food;

                // Hand cards are rebuilt as new Card objects and added to the hand; their dealing
                // info is queued for the single onDealCardToPlayer that RestartGame raises.
                for (int j = 0; j < playerState.Hand.Count; j++)
                {
                    CardState cardState = playerState.Hand[j];
                    Card card = new Card(cardState.Index, cardState.Name, cardState.FoodValue);
                    player.AddCardToHand(card);
                    _dealingList.Add(card.DealingInfo);
                }

                for (int j = 0; j < playerState.Species.Count; j++)
                {
                    SpeciesState speciesState = playerState.Species[j];
                    // Each saved species takes a pooled object and is announced before its stats
                    // are applied; body size and population then use the Setup change type,
                    // followed by the food on its population.
                    ISpecies species = _speciesPool.Dequeue();
                    species.ResetSpecies(player);
                    player.AllSpecies.Add(species);
                    if (onNewSpecies != null)
                    {
                        onNewSpecies(TraitPlayAnimationData.GetTraitPlayAnimationData(player, species, j, false), false);
                    }
                    species.UpdateBodySize(speciesState.BodySize, SpeciesStatChangeType.Setup);
                    species.UpdatePopulation(speciesState.Population, SpeciesStatChangeType.Setup);
                    species.SetFoodOnPopulation(speciesState.Food);

                    for (int k = 0; k < speciesState.Traits.Count; k++)
                    {
                        CardState traitState = speciesState.Traits[k];
                        if (traitState == null)
                            continue;
                        // Null trait slots are skipped but k keeps counting, so traits return to
                        // their saved slots. When the player does not hold this newly built card
                        // or cannot take a turn, AddTrait places it directly and raises
                        // onAddTrait, which it does only when onAddTrait has a listener and the
                        // card type is not empty.
                        AddTrait(player, species, new Card(traitState.Index, traitState.Name, traitState.FoodValue), k, false, false, true, traitState.IsFaceDown);
                        // Food stored on a trait card is restored by trait name after the trait is
                        // placed.
                        if (traitState.FoodOnCard > 0)
                            species.SetFoodOnTrait(traitState.FoodOnCard, traitState.Name);
                    }
                }

                // Raised once per player, after all of that player's species, traits and food are
                // set.
                onSetFoodOnPlayerSpecies(player);
            }
            #endregion
        }
        /// <summary>
        /// This function converts the Core data into a GameStep state
        /// which can be used to build a GameAction.EvoSequence.
        /// 
        /// Typically called when recording a sequence.
        /// </summary>
        public string ToJSON(int sequenceStep)
        {
            // Stores the step index in the save before the full serialisation, so the JSON carries
            // it.
            _saveState.SequenceStep = sequenceStep;
            return ToJSON();
        }

        public string ToJSON()
        {
            // Statistics may be absent; the plant and meat food totals in each PlayerState then
            // keep their default values.
            EvoStatistics stats = EvoManager.Instance.GameController.GetGameStatistics();

            // The phase is stored as its int value, matching the (Phase) casts used when
            // reloading.
            _saveState.Phase = (int)_activePhase;
            // The watering-hole state is created on the first save and its card list cleared on
            // later ones, so repeated saves do not pile up cards.
            if (_saveState.WateringHole == null)
            {
                _saveState.WateringHole = new WateringHoleState();
                _saveState.WateringHole.Cards = new List<CardState>();
            }
            else
            {
                _saveState.WateringHole.Cards.Clear();
            }
            _saveState.WateringHole.FoodValue = WateringHole.GetFood();
            // One entry per seat, with null kept for a seat without a food card, because
            // RestartGame pairs list index i with Players[i].
            for (int i = 0; i < _foodCardDiscards.Length; i++)
            {
                if (_foodCardDiscards[i] == null)
                {
                    _saveState.WateringHole.Cards.Add(null);
                }
                else
                {
                    var wateringHoleCard = new CardState();
                    wateringHoleCard.FoodValue = _foodCardDiscards[i].FoodValue;
                    wateringHoleCard.Index = _foodCardDiscards[i].Index;
                    wateringHoleCard.Name = _foodCardDiscards[i].CardType;
                    wateringHoleCard.FoodOnCard = 0;
                    _saveState.WateringHole.Cards.Add(wateringHoleCard);
                }
            }
            // Deck and discard are written through the SerializeDeck extension; with personal
            // decks these are the shared lists, which may be empty.
            _saveState.Deck = _deck.SerializeDeck();
            _saveState.Discard = _discardPile.SerializeDeck();
            if (_saveState.Players == null)
            {
                _saveState.Players = new List<PlayerState>();
            }
            else
            {
                // The player list is cleared and rebuilt from scratch on every call.
                _saveState.Players.Clear();
            }
            for (int i = 0; i < Players.Count; i++)
            {
                var player = Players[i];
                PlayerState playerState = new PlayerState();
                _saveState.Players.Add(playerState);
                if (stats != null)
                {
                    playerState.PlantFood = stats.GetLoggedStat(i, EvoStat.PlayerGainedPlantFood);
                    playerState.MeatFood = stats.GetLoggedStat(i, EvoStat.PlayerGainedMeatFood);
                }
                playerState.Food = player.FoodBagScore;
                playerState.Name = player.PlayerName;
                playerState.Avatar = _speciesAvatars[i];
                playerState.AvatarColor = _speciesColors[i];
                playerState.Species = new List<SpeciesState>();
                playerState.Type = player.PlayerType.ToString();
                // AI settings are written only for AIPlayer instances, so InitializeGame can parse
                // them back; for other players these fields stay unset.
                if (player is AIPlayer)
                {
                    playerState.Difficulty = (player as AIPlayer).Difficulty.ToString();
                    playerState.Personality = (player as AIPlayer).Personality.ToString();
                    playerState.IsLocal = (player as AIPlayer).IsHostedLocally;
                }

                playerState.Hand = player.CardsInHand.SerializeDeck();

                // Personal decks are written as one DeckState per deck in the player's list,
                // including decks for rounds already played.
                if (_saveState.UsePersonalDecks)
                {
                    for (int j = 0; j < _personalDecks[i].Count; j++)
                    {
                        playerState.Deck.Add(new DeckState());
                        playerState.Deck[j].Cards = _personalDecks[i][j].SerializeDeck();
                    }
                }
                for (int j = 0; j < player.AllSpecies.Count; j++)
                {
                    ISpecies species = player.AllSpecies[j];
                    var speciesState = new SpeciesState();
                    speciesState.Traits = new List<CardState>();
                    // Trait slots keep null placeholders so slot positions survive a reload.
                    for (int k = 0; k < species.Traits.Count; k++)
                    {
                        Card card = species.Traits[k];
                        if (card == null)
                            speciesState.Traits.Add(null);
                        else
                        {
                            var newCard = new CardState();
                            newCard.Name = card.CardType;
                            newCard.FoodValue = card.FoodValue;
                            newCard.Index = card.Index;
                            newCard.FoodOnCard = 0;

                            // The face-down state is recorded only during TRAIT_PLAY; in saves
                            // from other phases IsFaceDown keeps its default.
                            if (ActivePhase == Phase.TRAIT_PLAY)
                                newCard.IsFaceDown = (species.HasFaceDownTrait(card.CardType) >= 0) ? true : false;

                            // A positive feeding order means the trait has its own food container
                            // at that index of FoodContainers, and that container's food is saved
                            // as FoodOnCard.
                            int feedingOrder = EvoManager.Instance.EvoScriptController.GetFeedingOrder(card.CardType);
                            if (feedingOrder > 0)
                                newCard.FoodOnCard = species.FoodContainers[feedingOrder].GetFood();
                            speciesState.Traits.Add(newCard);
                        }
                    }
                    speciesState.BodySize = species.BodySize;
                    speciesState.Population = species.Population;
                    speciesState.Food = species.GetFoodOnPopulation();
                    playerState.Species.Add(speciesState);
                }
            }
            // Serialised with Unity's JsonUtility, so only fields that JsonUtility handles on
            // GameState and its nested types appear in the string.
            return JsonUtility.ToJson(_saveState);
        }
        public bool CanTakeTurn(IPlayer player)
        {
            // Turns exist only in FOOD_CARD, TRAIT_PLAY and FEEDING.
            if (ActivePhase != Phase.FOOD_CARD && ActivePhase != Phase.FEEDING && ActivePhase != Phase.TRAIT_PLAY)
                return false;

            switch (ActivePhase)
            {
                case Phase.FOOD_CARD:
                    // Food cards are played simultaneously: any seat that has not played yet may
                    // act.
                    return !_playerTurnFinished[0][player.PlayerNum];
                case Phase.TRAIT_PLAY:
                    // Non-AI players act freely until they finish, and AI players do too when
                    // SimulPlay is on; otherwise an AI waits for ActivePlayer. Example with
                    // SimulPlay off: a non-AI player at seat 2 may act while seat 0 is active, an
                    // AI at seat 2 may not.
                    if (IsFakeOrRealSimulPlay() && (SimulPlay || !player.IsAI()))
                        return !_playerTurnFinished[1][player.PlayerNum];
                    return ActivePlayer == player.PlayerNum;
                case Phase.FEEDING:
                    // Feeding is strictly sequential by ActivePlayer.
                    return ActivePlayer == player.PlayerNum;
            }
            return false;
        }
        /// <summary>
        /// Runs after ChangeActivePhase has stored the phase and raised onPhaseChange; it starts
        /// each phase's turns, and in FEEDING it may end the round at once.
        /// </summary>
        private void OnPhaseChanged(Phase phase)
        {
            switch (phase)
            {
                case Phase.FOOD_CARD:
                    IPlayer player = GetLocalPlayer();
                    // HasEndedTurn is non-null only right after a single- or multiplayer reload;
                    // it suppresses prompts for players who had finished before the save, and it
                    // is discarded after this first phase.
                    if (_saveState.HasEndedTurn == null || _saveState.HasEndedTurn[player.PlayerNum] == false)
                        if (onAllowLocalPlayerInput != null)
                        {
                            onAllowLocalPlayerInput(player);
                        }
                    for (var i = 0; i < _saveState.TotalPlayers; i++)
                        if (_saveState.HasEndedTurn == null || _saveState.HasEndedTurn[i] == false)
                            if (onPlayerTakeTurn != null)
                            {
                                onPlayerTakeTurn(Players[i]);
                            }
                    // Called here, once the phase is past GAME_START, so reload formats behave
                    // like their live counterparts from now on.
                    UpdateGameFormatAfterReloading();
                    _saveState.HasEndedTurn = null;
                    break;
                case Phase.TRAIT_PLAY:
                    player = GetLocalPlayer();
                    if (_saveState.HasEndedTurn == null || _saveState.HasEndedTurn[player.PlayerNum] == false)
                        if (onAllowLocalPlayerInput != null)
                        {
                            onAllowLocalPlayerInput(player);
                        }
                    // Sequence and scenario reloads keep the saved active seat; other formats
                    // restart trait play at StartingPlayer. This format check runs before
                    // UpdateGameFormatAfterReloading, which is what lets a reload keep its seat.
                    if (_gameFormat != GameFormat.Sequence_Reload && _gameFormat != GameFormat.Scenario_Reload)
                        ActivePlayer = StartingPlayer;
                    UpdateGameFormatAfterReloading();
                    // Undo history left from the previous trait play is discarded.
                    for (int i = 0; i < _saveState.TotalPlayers; i++)
                        _undoStack[i].Clear();
                    // With simultaneous play every unfinished player is prompted at once;
                    // otherwise only the active seat is.
                    if (SimulPlay)
                    {
                        // In sim play, any number of people can take the turn at the same time. Must go one by one.
                        for (int i = 0; i < _saveState.TotalPlayers; i++)
                            if (_saveState.HasEndedTurn == null || _saveState.HasEndedTurn[i] == false)
                                if (onPlayerTakeTurn != null)
                                {
                                    onPlayerTakeTurn(Players[i]);
                                }
                    }
                    else
                    {
                        if (_saveState.HasEndedTurn == null || _saveState.HasEndedTurn[ActivePlayer] == false)
                            if (onPlayerTakeTurn != null)
                            {
                                onPlayerTakeTurn(Players[ActivePlayer]);
                            }
                    }
                    _saveState.HasEndedTurn = null;
                    break;
                case Phase.FEEDING:
                    // The feeding undo history starts empty in each feeding phase.
                    _feedingModule.UndoGroupFeeding.Clear();
                    // Sequence and scenario reloads do not reveal food cards again; single- and
                    // multiplayer reloads reveal them but keep the saved active seat.
                    if (_gameFormat != GameFormat.Sequence_Reload && _gameFormat != GameFormat.Scenario_Reload)
                    {
                        // Reveal all food cards
                        RevealFoodCards();
                        if (_gameFormat != GameFormat.MP_Reload && _gameFormat != GameFormat.SP_Reload)
                            ActivePlayer = StartingPlayer;
                    }
                    UpdateGameFormatAfterReloading();
                    //Check if any player has stuff to do for feeding
                    if (CanPlayersFeed() == false)
                    {
                        // No player has a feeding move: round-end scoring runs immediately and no
                        // one is prompted.
                        OnRoundEnd();
                        return;
                    }
                    else
                    {
                        // When auto-feed is active it takes over instead of prompting the active
                        // player.
                        if (_feedingModule.IsAutoFeedActive())
                            _feedingModule.ProcessAutoFeed();
                        else
                        {
                            // An active player with nothing to do ends its feeding turn
                            // immediately, passing true to EndFeedingTurn.
                            if (!Players[ActivePlayer].HasAvailableFeedingMoves())
                            {
                                _feedingModule.EndFeedingTurn(true);
                                return;
                            }
                            else
                            {
                                if (onPlayerTakeTurn != null)
                                {
                                    if (!Players[ActivePlayer].HasAvailableFeedingMoves())
                                        _feedingModule.EndFeedingTurn(false);
                                    else
                                        onPlayerTakeTurn(Players[ActivePlayer]);
                                }
                                // Input is enabled only when the active seat belongs to the local
                                // player.
                                if (onAllowLocalPlayerInput != null)
                                {
                                    if (Players[ActivePlayer].IsLocalPlayer())
                                        onAllowLocalPlayerInput(GetLocalPlayer());
                                }
                            }
                        }
                    }
                    break;
                case Phase.ROUND_END:
                    // Rotation relies on the StartingPlayer setter wrap, e.g. with 3 players seat
                    // 2 becomes seat 0; ActivePlayer then follows the new first seat.
                    if (_saveState.RotateStartingPlayer)
                        StartingPlayer++;
                    ActivePlayer = StartingPlayer;
                    // ROUND_START is announced directly, not through WaitForNewPhaseTriggerFromUI,
                    // so neither a bypass swap nor a UI hold applies here.
                    if (onNewPhaseAvailable != null)
                    {
                        onNewPhaseAvailable(Phase.ROUND_START);
                    }
                    break;
                case Phase.ROUND_START:
                    OnRoundStart();
                    break;
            }
        }
        /// <summary>
        /// Converts a reload format to its live counterpart once the active phase is past
        /// GAME_START. After that, the reload-specific branches in OnPhaseChanged and the format
        /// checks in DrawCardsFromDeck see the live format; Scenario_Tool is left unchanged.
        /// </summary>
        private void UpdateGameFormatAfterReloading()
        {
            if (_activePhase != Phase.GAME_START)
            {
                if (_gameFormat == GameFormat.Sequence_Reload)
                {
                    _gameFormat = GameFormat.Sequence;
                }
                else if (_gameFormat == GameFormat.Scenario_Reload)
                {
                    _gameFormat = GameFormat.Scenario;
                }
                else if (_gameFormat == GameFormat.SP_Reload)
                {
                    _gameFormat = GameFormat.SP_New;
                }
                else if (_gameFormat == GameFormat.MP_Reload)
                {
                    _gameFormat = GameFormat.MP;
                }
            }
        }
        /// <summary>
        /// Waits to change to the next Evo phase until its notified about the change
        /// between scenes in the UI layer.
        /// </summary>
        public void WaitForNewPhaseTriggerFromUI(Phase newPhase)
        {
            // One substitution is made at most: FOOD_CARD becomes TRAIT_PLAY when bypassed, even
            // if trait play is bypassed too, and TRAIT_PLAY becomes FEEDING only when TRAIT_PLAY
            // is the phase requested.
            if (newPhase == Phase.FOOD_CARD && BypassFoodCardPhase)
            {
                newPhase = Phase.TRAIT_PLAY;
            }
            else if (newPhase == Phase.TRAIT_PLAY && BypassTraitPhase)
            {
                newPhase = Phase.FEEDING;
            }

            _newPhaseToBeTriggered = newPhase;

            // With a play-space controller or a play-space bypass present, the request is held
            // until TriggerNewPhaseChangeFromUI; with neither, the phase is announced immediately.
            if (Evo.EvoManager.Instance.PlaySpaceController != null)
                _isWaitingForPhaseChangeTrigger = true;
            else if (Evo.EvoManager.Instance.PlaySpaceBypass != null)
                _isWaitingForPhaseChangeTrigger = true;
            else
                TriggerNewPhaseChangeFromUI();
        }
        public bool IsWaitingForPhaseChangeTrigger()
        {
            return _isWaitingForPhaseChangeTrigger;
        }
        /// <summary>
        /// Clears the hold and announces the stored phase through onNewPhaseAvailable; it does not
        /// call ChangeActivePhase itself, and a second call announces the same phase again.
        /// </summary>
        public void TriggerNewPhaseChangeFromUI()
        {
            _isWaitingForPhaseChangeTrigger = false;
            if (onNewPhaseAvailable != null)
            {
                onNewPhaseAvailable(_newPhaseToBeTriggered);
            }
        }
        /// <summary>
        /// Stops the game without raising onGameEnd: entering GAME_END clears the single-player
        /// autosave through ChangeActivePhase, and any pending phase request is dropped.
        /// </summary>
        public void HaltGame()
        {
            ChangeActivePhase(Phase.GAME_END);
            _isWaitingForPhaseChangeTrigger = false;
        }
        /// <summary>
        /// Ends the game normally: the phase switches to GAME_END first, then onGameEnd is raised.
        /// </summary>
        private void EndGame()
        {
            ChangeActivePhase(Phase.GAME_END);
            if (_gameFormat == GameFormat.SP_New)
                PlatformManager.Instance.SavedGame = string.Empty;

            if (onGameEnd != null)
            {
                onGameEnd();
            }

            // Headless simulation runs are counted in PlatformManager and restarted through the
            // play-space bypass until the count reaches MaxNumberOfSimulations: with a maximum of
            // 3, runs one and two restart and the third calls
            // PrintAISimulationDataAndCloseApplication.
            if (_gameFormat == GameFormat.Simulation_No_PlaySpace)
            {
                PlatformManager.Instance.SimulationsRun++;
                if (PlatformManager.Instance.SimulationsRun < PlatformManager.Instance.MaxNumberOfSimulations)
                {
                    Debug.Log("Starting simulation : " + (PlatformManager.Instance.SimulationsRun + 1));
                    Evo.EvoManager.Instance.PlaySpaceBypass.RestartSimulation();
                }
                else
                {
                    Evo.EvoManager.Instance.PlaySpaceBypass.PrintAISimulationDataAndCloseApplication();
                }
            }
        }
        /// <summary>
        /// Stores the phase, applies per-phase bookkeeping, raises onPhaseChange and then runs
        /// OnPhaseChanged, so listeners see the new phase before its turn logic starts.
        /// </summary>
        public void ChangeActivePhase(Phase newPhase)
        {
            _activePhase = newPhase;

            switch (_activePhase)
            {
                case Phase.FOOD_CARD:
                case Phase.TRAIT_PLAY:
                case Phase.FEEDING:
                    // New single-player games are autosaved on entering each playing phase, so a
                    // reload resumes at that phase.
                    if (_gameFormat == GameFormat.SP_New)
                    {
                        PlatformManager.Instance.SavedGame = ToJSON();
                    }
                    break;
                case Phase.ROUND_END:
                    // Marks the game as ended while entering ROUND_END of the final round, before
                    // onPhaseChange listeners run; the game itself ends at the next OnRoundStart.
                    if (IsRoundLast())
                    {
                        //This is repetitive but necessary
                        //We need to detect when onphasechange is called because of last round
                        //as well as call it every time without AND-ing anything
                        _hasGameEnded = true;
                    }
                    break;
                case Phase.GAME_END:
                    switch (_gameFormat)
                    {
                        case GameFormat.SP_New:
                            // A finished or halted new single-player game leaves no autosave
                            // behind.
                            PlatformManager.Instance.SavedGame = string.Empty;
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    break;

            }
            if (onPhaseChange != null)
                onPhaseChange(_activePhase);
            OnPhaseChanged(_activePhase);
        }
        /// <summary>
        /// Runs when ROUND_START is entered: ends the game after a last round, or else advances the
        /// round, clears the turn flags, deals cards and requests FOOD_CARD.
        /// </summary>
        private void OnRoundStart()
        {
            // A reshuffle marks the previous round as last, so the game ends here; a reshuffle
            // caused by extinction dealing instead clears its own flag and allows this one round,
            // after which IsRoundLast becomes true.
            if (_saveState.DeckReshuffled)
            {
                if (!_deckShuffledDuringExtinction)
                {
                    EndGame();
                    return;
                }
                else
                    _deckShuffledDuringExtinction = false;
            }
            // Reaching MaximumRounds flags the round as last: with MaximumRounds 5 the flag is set
            // when round 5 starts, ROUND_END of round 5 marks the game ended and the next
            // OnRoundStart calls EndGame. With MaximumRounds 0 or below, only a deck reshuffle
            // ends the game. The turn flags below are then cleared for the new round.
            CurrentRound++;
            if (MaximumRounds > 0 && CurrentRound == MaximumRounds)
                _saveState.DeckReshuffled = true;

            // Reset End Turn flags for upcoming phase
            for (int i = 0; i < _playerTurnFinished.Length; ++i)
                for (int j = 0; j < _playerTurnFinished[i].Length; ++j)
                    _playerTurnFinished[i][j] = false;

            for (int k = 0; k < _playerRegisteredTurnEnd.Length; k++)
                _playerRegisteredTurnEnd[k] = false;

            // Round 1 deals nothing here; CreateNewGame deals the opening hands.
            if (CurrentRound != 1)
            {
                int cardsDealt = 0;
                for (int i = 0; i < Players.Count; i++)
                {
                    int playerNum = StartingPlayer + i;
                    if (playerNum >= Players.Count)
                        playerNum -= Players.Count;

                    var player = Players[playerNum];

                    // With GiftSpecies on, a player who has lost every species gets a fresh one
                    // before dealing, so it counts toward that player's deal size.
                    if (player.AllSpecies.Count == 0 && _saveState.GiftSpecies)
                    {
                        ISpecies newSpecies = _speciesPool.Dequeue();
                        newSpecies.ResetSpecies(player);
                        player.AllSpecies.Add(newSpecies);

                        if (onNewSpecies != null)
                        {
                            onNewSpecies(TraitPlayAnimationData.GetTraitPlayAnimationData(player, newSpecies, 0, true), true);
                        }
                    }
                    _playerDealingList[i].Clear();
                    // Cards dealt = MinimumCardsToDeal + species count × CardsPerSpecies, e.g. 3 +
                    // 2 × 1 = 5 for a player with two species.
                    var numOfCards = _saveState.MinimumCardsToDeal + (player.AllSpecies.Count * _saveState.CardsPerSpecies);
                    cardsDealt += numOfCards;

                    DealCards(player, numOfCards, _playerDealingList[i]);
                }

                _dealingList.Clear();
                // Multiplayer - so cards are dealt in player turn order
                int dealingIndex = StartingPlayer;
                // Merges the per-seat lists round-robin from StartingPlayer, skipping empty lists,
                // until every dealt card is placed. With lists holding 2, 1 and 2 cards and
                // StartingPlayer 0, the order is list 0, 1, 2, 0, 2.
                while (cardsDealt > 0)
                {
                    if (dealingIndex >= Players.Count)
                        dealingIndex = 0;

                    if(_playerDealingList[dealingIndex].Count > 0)
                    {
                        _dealingList.Add(_playerDealingList[dealingIndex][0]);
                        _playerDealingList[dealingIndex].RemoveAt(0);
                        cardsDealt--;
                    }

                    dealingIndex++;
                }

                if (onDealCardToPlayer != null)
                {
                    onDealCardToPlayer(_dealingList);
                }
                if (mpOnDealtCards != null)
                {
                    mpOnDealtCards(_dealingList);
                }
            }
            // Requests FOOD_CARD, which becomes TRAIT_PLAY if food cards are bypassed.
            WaitForNewPhaseTriggerFromUI(Phase.FOOD_CARD);
        }
        /// <summary>
        /// Draws numOfCards in one go, then moves them into the hand front to back, appending each
        /// card's dealing info to the caller's list; isExtinction is passed on so a reshuffle
        /// during extinction dealing is remembered.
        /// </summary>
        public void DealCards(IPlayer player, int numOfCards, List<CardDealingInfo> dealingInfo, bool isExtinction = false)
        {
            List<Card> cards = DrawCardsFromDeck(player, numOfCards, isExtinction);
            for (int i = 0; i < numOfCards; i++)
            {
                Card card = cards[0];
                player.AddCardToHand(card);

                cards.RemoveAt(0);
                dealingInfo.Add(card.DealingInfo);
            }
        }
        /// <summary>
        /// Scores and resolves starvation before asking for ROUND_END, so that phase starts with
        /// starvation already resolved.
        /// </summary>
        public void OnRoundEnd()
        {
            RoundEndScoring();
            WaitForNewPhaseTriggerFromUI(Phase.ROUND_END);
        }
        /// <summary>
        /// Each player scores with a flag saying whether this is the final round and then reports
        /// starvation; that player's extinct species go back to the pool straight away.
        /// </summary>
        private void RoundEndScoring()
        {
            _playerStarvationInfo.Clear();
            for (int i = 0; i < Players.Count; i++)
            {
                Players[i].EndRoundScoring(IsRoundLast());
                _playerStarvationInfo.Add(Players[i].Starvation());
                OnSpeciesExtinct(_playerStarvationInfo[i].ExtinctSpeciesList);
            }
            
            // The starvation event is raised once for all players, and only when some species went
            // extinct or lost population.
            if (HasStarvationOccured() && onPlayerStarvationEvent != null)
            {
                onPlayerStarvationEvent(_playerStarvationInfo);
            }

            // Traits of each extinct species go to the shared discard pile; cards in a player's
            // CardList are then announced as a deal, with false and true as the extra
            // onDealCardToPlayer arguments.
            for (int i = 0; i < _playerStarvationInfo.Count; i++)
            {
                PlayerStarvationInfo extinctInfo = _playerStarvationInfo[i];
                for (int j = 0; j < extinctInfo.ExtinctSpeciesList.Count; j++)
                {
                    for (int k = 0; k < extinctInfo.ExtinctSpeciesList[j].Species.Traits.Count; k++)
                    {
                        if (extinctInfo.ExtinctSpeciesList[j].Species.Traits[k] != null)
                            DiscardCard(extinctInfo.ExtinctSpeciesList[j].Player, extinctInfo.ExtinctSpeciesList[j].Species.Traits[k]);
                    }
                }
                if (onDealCardToPlayer != null && extinctInfo.CardList.Count > 0)
                {
                    onDealCardToPlayer(extinctInfo.CardList, false, true);
                }
                if (mpOnDealtCards != null && extinctInfo.CardList.Count > 0)
                {
                    mpOnDealtCards(extinctInfo.CardList);
                }
            }
        }
        /// <summary>
        /// True as soon as any player's record lists an extinct or a population-loss species.
        /// </summary>
        private bool HasStarvationOccured()
        {
            for (int i = 0; i < _playerStarvationInfo.Count; i++)
            {
                if (_playerStarvationInfo[i].ExtinctSpeciesList.Count > 0 || _playerStarvationInfo[i].PopLossSpeciesList.Count > 0)
                {
                    return true;
                }
            }
            return false;
        }
        public void DiscardFoodCard(IPlayer player, Card card)
        {
            // Throws outside FOOD_CARD or when the player does not hold the card; a second play by
            // the same player throws at the end of the method.
            if (ActivePhase != Phase.FOOD_CARD || player.HasCard(card) == false)
                throw new Exception("Invalid function call");
            bool[] k = _playerTurnFinished[0];
            if (k[player.PlayerNum] == false)
            {
                // The card is recorded and the seat marked finished before listeners run, so
                // onFoodCardDiscard handlers already see the turn as done; the card leaves the
                // hand after that event.
                _foodCardDiscards[player.PlayerNum] = card;
                k[player.PlayerNum] = true;

                if (onFoodCardDiscard != null)
                {
                    onFoodCardDiscard(player, card);
                }
                Players[player.PlayerNum].RemoveCardFromHand(card, false, false, true);
                if(mpOnPlayFoodCard != null)
                {
                    mpOnPlayFoodCard(player, card.Index);
                }
                // Returns while any seat has not played; the last player to play triggers the
                // tuck-in event and the request for TRAIT_PLAY.
                for (int i = 0; i < _saveState.TotalPlayers; i++)
                    if (k[i] == false)
                        return;
                //When all players have played a food card;
                if (onFoodCardsTuckIn != null)
                {
                    onFoodCardsTuckIn();
                }
                WaitForNewPhaseTriggerFromUI(Phase.TRAIT_PLAY);
                return;
            }
            throw new Exception("This player has already taken their turn for this phase");
        }
        /// <summary>
        /// Returns null before the player has played a card and after RevealFoodCards resets the
        /// slots.
        /// </summary>
        public Card GetPlayerFoodCard(IPlayer player)
        {
            return _foodCardDiscards[player.PlayerNum];
        }
        /// <summary>
        /// Requires a non-null species and card and a slot from 0 to MaximumTraits - 1, then either
        /// records a trait-play move or, when the turn checks fail, places the trait directly.
        /// </summary>
        public void AddTrait(IPlayer player, ISpecies species, Card traitToAdd, int traitSlot, bool isUndo = false, bool isAutoUndoOnReplace = false, bool isReload = false, bool isFaceDown = false)
        {
            if (species == null || traitToAdd == null || traitSlot < 0 || traitSlot >= MaximumTraits)
                throw new Exception("Invalid arguments");

            Card cardToBeReplaced = null;
            // A previous AddTrait by this player on the same species slot is reused, so repeated
            // adds on one slot update a single action and a single undo entry instead of stacking
            // new ones.
            TraitAction actionOnSameTraitSlot = _traitPlayModule.GetPreviousPlayerMovesOnTraitSlot(player, species, traitSlot, TraitPlayOptions.AddTrait);
            bool isActionPresent = actionOnSameTraitSlot != null ? true : false;
            TraitAction action = isActionPresent == true ? actionOnSameTraitSlot : new TraitAction(player, species, TraitPlayOptions.AddTrait, traitToAdd, traitSlot);

            // The move path needs the card in hand and a turn that CanTakeTurn allows; when either
            // fails, as can happen for cards built during reload or feeding undo, the direct
            // branch below runs.
            if (player.HasCard(traitToAdd) && CanTakeTurn(player))
            {
                // ShouldUpdateGameStates returns true for every player, so the module applies the
                // move to the game state immediately and returns the card it displaced, if any.
                if(ShouldUpdateGameStates(player))
                {
                    cardToBeReplaced = _traitPlayModule.OnAddTraitUpdateGameState(action, isActionPresent, traitToAdd);
                    
                }
                else
                {
                    //Just update traitplay action data
                    cardToBeReplaced = _traitPlayModule.OnAddTraitUpdateTraitAction(action, traitToAdd, isActionPresent);
                    _traitPlayModule.EnqueuePlayerTraitMove(action, isActionPresent);
                }
                // Play-space events fire now when ShouldUpdatePSStates allows it; otherwise the
                // move is queued in the module.
                if (ShouldUpdatePSStates(player))
                {
                    _traitPlayModule.OnAddTraitRaisePSEvent(action, cardToBeReplaced);
                }
                else
                {
                    _traitPlayModule.EnqueuePlayerTraitMove(action, isActionPresent);
                }
                // A new action is pushed; a reused one is moved to the top, so the next undo
                // reverts the most recent change.
                if (!isActionPresent)
                    GetUndoStackForPlayer(player).Push(action);
                else
                    MoveActionToTopOfStack(action);
                return;
            }
            else if (onAddTrait != null && traitToAdd.CardType != string.Empty )
            {
                // Direct placement keeps no undo record and passes isFaceDown straight to the
                // species; it runs only when onAddTrait has a listener and the card type is not
                // empty.
                species.AddTrait(traitToAdd, traitSlot, isFaceDown);
                onAddTrait(player, species, traitToAdd, traitSlot, isUndo, isFaceDown, isReload);
            }
        }
        /// <summary>
        /// Removes the trait from the species at once and raises onRemoveTrait; unless this is an
        /// undo, the removal is also pushed for undo, the card goes to the discard pile and
        /// multiplayer is notified. Throws when the arguments or the turn check fail.
        /// </summary>
        public Card RemoveTrait(IPlayer player, ISpecies species, int traitSlot, bool isUndo = false)
        {
            if (species != null && traitSlot >= 0 && traitSlot < MaximumTraits && CanTakeTurn(player))
            {
                Card cardRemoved = species.RemoveTrait(traitSlot);
                TraitAction action = new TraitAction(Players[player.PlayerNum], species, -1, TraitPlayOptions.RemoveTrait, cardRemoved);
                if (onRemoveTrait != null)
                    onRemoveTrait(Players[player.PlayerNum], species, cardRemoved, traitSlot, false, true);
                if (!isUndo)
                {
                    _undoStack[player.PlayerNum].Push(action);
                    //This will immediately remove the trait in PS as well.
                    DiscardCard(player, cardRemoved);
                    if(mpOnTraitPlayAction != null)
                    {
                        mpOnTraitPlayAction(player, action);
                    }
                }
                return cardRemoved;
            }
            throw new Exception("Invalid arguments");
        }
        /// <summary>
        /// isUndo lets the new card be placed without being in hand. The return value is the
        /// replaced trait taken from the action in the game-state branch, which runs for every
        /// player given ShouldUpdateGameStates. Throws on bad arguments, a refused turn or a
        /// missing card.
        /// </summary>
        public Card ReplaceTrait(IPlayer player, ISpecies species, Card newTrait, int traitSlot, bool isUndo = false)
        {
            if (species != null && newTrait != null && traitSlot >= 0 && traitSlot < MaximumTraits && CanTakeTurn(player))
            {
                if (player.HasCard(newTrait) == true || isUndo == true)
                {
                    Card oldTrait = null;
                    Card cardReplaced = null;
                    Card cardInPlay = species.Traits[traitSlot];
                    // Same reuse as AddTrait: an earlier replacement by this player on the same
                    // slot is updated instead of adding a second action.
                    TraitAction actionOnSameTraitSlot = _traitPlayModule.GetPreviousPlayerMovesOnTraitSlot(player, species, traitSlot, TraitPlayOptions.ReplaceTrait);
                    bool isActionPresent = actionOnSameTraitSlot != null ? true : false;
                    TraitAction action = isActionPresent == true ? actionOnSameTraitSlot : new TraitAction(player, species, TraitPlayOptions.ReplaceTrait, cardInPlay, newTrait, traitSlot);
                    
                    if(ShouldUpdateGameStates(player))
                    {
                        cardReplaced = _traitPlayModule.OnReplaceTraitUpdateGameState(action, newTrait, isActionPresent);
                        oldTrait = action.replacedCard;
                    }
                    else
                    {
                        //Just update traitplay action data
                        cardReplaced = _traitPlayModule.OnReplaceTraitUpdateTraitAction(action, newTrait, isActionPresent);
                        _traitPlayModule.EnqueuePlayerTraitMove(action, isActionPresent);
                    }
                    if (ShouldUpdatePSStates(player))
                    {
                        _traitPlayModule.OnReplaceTraitRaisePSEvent(action, cardReplaced);
                    }
                    else
                    {
                        _traitPlayModule.EnqueuePlayerTraitMove(action, isActionPresent);
                    }
                    if (!isActionPresent)
                        GetUndoStackForPlayer(player).Push(action);
                    else
                        MoveActionToTopOfStack(action);

                    return oldTrait;
                }
            }
            throw new Exception("Invalid arguments");
        }
        /// <summary>
        /// The discarded card must be in hand and the turn allowed; the action is pushed for undo
        /// before the module applies it.
        /// </summary>
        public void AddPopulation(IPlayer player, ISpecies species, Card discardedCard)
        {
            if (discardedCard == null || CanTakeTurn(player) == false || player.HasCard(discardedCard) == false || species == null)
                throw new Exception("Invalid arguments");

            TraitAction action = new TraitAction(player, species, -1, TraitPlayOptions.AddPopulation, discardedCard);
            GetUndoStackForPlayer(player).Push(action);

            if(ShouldUpdateGameStates(player))
            {
                _traitPlayModule.OnAddPopulationUpdateGameState(action);
            }
            else
            {
                _traitPlayModule.EnqueuePlayerTraitMove(action, false);
            }
            if (ShouldUpdatePSStates(player))
            {
                _traitPlayModule.OnAddPopulationRaisePSEvent(action);
            }
            else
            {
                _traitPlayModule.EnqueuePlayerTraitMove(action, false);
            }
        }
        /// <summary>
        /// Same checks and order as AddPopulation, with the AddBodysize option.
        /// </summary>
        public void AddBodySize(IPlayer player, ISpecies species, Card discardedCard)
        {
            if (discardedCard == null || CanTakeTurn(player) == false || player.HasCard(discardedCard) == false || species == null)
                throw new Exception("Invalid arguments");

            TraitAction action = new TraitAction(player, species, -1, TraitPlayOptions.AddBodysize, discardedCard);
            GetUndoStackForPlayer(player).Push(action);

            if (ShouldUpdateGameStates(player))
            {
                _traitPlayModule.OnAddBodySizeUpdateGameState(action);
            }
            else
            {
                _traitPlayModule.EnqueuePlayerTraitMove(action, false);
            }
            if (ShouldUpdatePSStates(player))
            {
                _traitPlayModule.OnAddBodySizeRaisePSEvent(action);
            }
            else
            {
                _traitPlayModule.EnqueuePlayerTraitMove(action, false);
            }
        }
        /// <summary>
        /// The limit check counts existing species only. The new species is dequeued and reset for
        /// the player before the module is called, and the position enum travels as the action's
        /// slot argument.
        /// </summary>
        public void AddSpecies(IPlayer player, SpeciesPosition position, Card discardedCard)
        {
            if (discardedCard == null || CanTakeTurn(player) == false || player.HasCard(discardedCard) == false)
                throw new Exception("Invalid arguments");

            if (player.AllSpecies.Count >= MaxSpeciesPerPlayer)
                throw new Exception("Player has max species allowed.");

            ISpecies newSpecies = _speciesPool.Dequeue();
            newSpecies.ResetSpecies(player);
            TraitAction action = new TraitAction(player, newSpecies, (int)position, TraitPlayOptions.AddSpecies, discardedCard);

            GetUndoStackForPlayer(player).Push(action);

            if (ShouldUpdateGameStates(player))
            {
                _traitPlayModule.OnAddNewSpeciesUpdateGameState(action, newSpecies);
            }
            else
            {
                _traitPlayModule.EnqueuePlayerTraitMove(action, false);
            }
            if (ShouldUpdatePSStates(player))
            {
                _traitPlayModule.OnAddNewSpeciesRaisePSEvent(action);
            }
            else
            {
                _traitPlayModule.EnqueuePlayerTraitMove(action, false);
            }
        }
        /// <summary>
        /// Returns true for every player, so each caller in this class applies moves to the game
        /// state at once.
        /// </summary>
        private bool ShouldUpdateGameStates(IPlayer player)
        {
            return true;
        }
        /// <summary>
        /// Decides whether play-space events fire now or the move is queued. With simultaneous play
        /// the local player always updates, and another player only when the module reports it as
        /// the last remaining player; without it, the active or the local player updates.
        /// </summary>
        private bool ShouldUpdatePSStates(IPlayer player)
        {
            if (SimulPlay)
            {
                if (player.IsLocalPlayer())
                {
                    //If its the local player we want to update PS always
                    return true;
                }
                else
                {
                    //If we got here that means its the proxy player takingthe action and simul play is true
                    //When using simplay everytime a player moves we check if all the moves have been completed
                    //if its the case that there is only 1 proxy player left after local player took his move
                    //it means ai are done with their turn as well. So maybe dequeue all playermoves at once
                    //in this case.
                    if (_traitPlayModule.IsLastRemainingPlayer(player.PlayerNum))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            else
                return player.IsActivePlayer() || player.IsLocalPlayer();
        }
        /// <summary>
        /// Pops the most recent action; Stack.Pop throws on an empty stack, so check CanUndo first.
        /// Play-space events follow only when ShouldUpdatePSStates allows them.
        /// </summary>
        public void UndoTraitPlay(IPlayer player)
        {
            TraitAction action = _undoStack[player.PlayerNum].Pop();
            if (ShouldUpdateGameStates(player))
                _traitPlayModule.OnUndoUpdateGameState(action);
            else
                _traitPlayModule.DequeuePlayerLastMoveUponUndo(player);

            if (ShouldUpdatePSStates(player))
                _traitPlayModule.OnUndoRaisePSEvent(action);
        }
        /// <summary>
        /// Undo needs trait play, an allowed turn and at least one recorded action.
        /// </summary>
        public bool CanUndo(IPlayer player)
        {
            if (CanTakeTurn(player) == false || _undoStack[player.PlayerNum].Count <= 0
                || ActivePhase != Phase.TRAIT_PLAY)
                return false;
            return true;
        }
        /// <summary>
        /// Throws outside trait play or when the player's turn is refused, and otherwise hands the
        /// turn end to TraitPlayModule.
        /// </summary>
        public void EndTraitsPlayTurn(IPlayer player)
        {
            if (ActivePhase != Phase.TRAIT_PLAY)
            {
                throw new Exception("Phase is not traits Play");
            }
            if (!CanTakeTurn(player))
            {
                throw new Exception("Can't take turn");
            }
            _traitPlayModule.EndTraitPlayTurn(player);
        }
        public void ClearTraitsUndoStack(IPlayer player)
        {
            _undoStack[player.PlayerNum].Clear();
        }
        #region Food_Get_Phase_Functions
        /// <summary>
        /// Adds the round's food to the watering hole. Without the bypass, each played food card is
        /// discarded and its food value summed, and RevealTraits runs on every species of every
        /// player; with the bypass neither happens.
        /// </summary>
        private void RevealFoodCards()
        {
            int foodValue = 0;
            int wateringHoleFood = WateringHole.GetFood();
            // RoundFood is indexed by round and clamped to its last entry: with RoundFood [3, 5],
            // round 1 gives 3 and round 4 gives 5.
            if (BypassFoodCardPhase)
            {
                //Set the food for the round from the scenario data
                foodValue = _saveState.RoundFood[((CurrentRound - 1 < _saveState.RoundFood.Count) ? CurrentRound - 1 : _saveState.RoundFood.Count - 1)];
            }
            else
            {
                for (int i = 0; i < Players.Count; i++)
                {
                    IPlayer player = Players[i];
                    Card foodCard = _foodCardDiscards[player.PlayerNum];
                    if (foodCard != null)
                    {
                        DiscardCard(player, foodCard);
                        foodValue += foodCard.FoodValue;
                    }
                    //Trigger Trait reveal

                    for (int j = 0; j < player.AllSpecies.Count; j++)
                        player.AllSpecies[j].RevealTraits();
                }
            }
            // Food is clamped so the watering hole never drops below zero: holding 2 with cards
            // totalling -5 adds -2, and the event reports -2.
            if (wateringHoleFood + foodValue < 0)
                foodValue = -wateringHoleFood;
            WateringHole.AddFood(foodValue);
            if (onFoodCardsRevealed != null)
            {
                onFoodCardsRevealed(FoodSourceType.WH, foodValue);
            }
            // A fresh array clears every seat's food card for the next round.
            _foodCardDiscards = new Card[_saveState.TotalPlayers];
        }
        #endregion

        #region Feeding Phase Functions
        /// <summary>
        /// Does nothing, without any error, for a species with the Carnivore trait, an empty
        /// watering hole, no remaining food capacity or a diet that does not accept plant food.
        /// </summary>
        public void FeedFromWateringHole(ISpecies species, bool isAutoFeed = false)
        {
            //carnivores can't eat in the wateringHole
            if (!species.HasTrait("Carnivore"))
            {
                if (WateringHole.GetFood() > 0 && species.GetCurrentFoodCapacity() > 0)
                {
                    if (species.IsCorrectFoodType(FoodType.plantfood))
                    {
                        _feedingModule.FeedFromWateringHole(species, isAutoFeed);
                    }
                }
            }
        }
        /// <summary>
        /// Only the species' owner may discard, and only on its feeding turn; GetPlayerWithSpecies
        /// returns null for a species no player owns.
        /// </summary>
        public void IntelligenceDiscard(ISpecies species, List<Card> cards)
        {
            IPlayer player = GetPlayerWithSpecies(species);
            if (player.PlayerNum != ActivePlayer)
            {
                throw new Exception("It is not " + player.PlayerNum + " 's turn");
            }
            _feedingModule.IntelligenceDiscard(player, species, cards);
        }
        /// <summary>
        /// Carnivores ask the feeding module; any other species only needs to be able to feed.
        /// </summary>
        public bool CanDiscardForIntelligence(ISpecies species)
        {
            if (species.IsCarnivore())
            {
                return _feedingModule.CanDiscardForIntelligence(species);
            }
            else
                return species.CanFeed();
        }
        /// <summary>
        /// Feeds only when the attack score is exactly 0; a positive score, which needs
        /// Intelligence discards, or -1 throws.
        /// </summary>
        public void FeedCarnivore(ISpecies prey, ISpecies attacker)
        {
            // if prey has horns, you attacker needs to have intelligence to use discards to negate it
            if (GetAttackScore(prey, attacker) == 0)
                _feedingModule.FeedCarnivore(prey, attacker);
            else
                throw new Exception("Attacker can't attack the species");
        }
        /// <summary>
        /// For a given prey returns all the carnivores that can attack it
        /// </summary>
        /// <param name="prey"></param>
        /// <returns></returns>
        public Dictionary<ISpecies, int> PreyAttackers(ISpecies prey)
        {
            // Includes every carnivore of every player, the prey's owner too, whose score is 0 or
            // more, keyed to that score; the prey itself scores -1 and is left out.
            Dictionary<ISpecies, int> attackers = new Dictionary<ISpecies, int>();
            for (int i = 0; i < Players.Count; i++)
            {
                for (int j = 0; j < Players[i].AllSpecies.Count; j++)
                {
                    if (Players[i].AllSpecies[j].IsCarnivore())
                    {
                        int attack = GetAttackScore(prey, Players[i].AllSpecies[j]);
                        if (attack >= 0)
                            attackers.Add(Players[i].AllSpecies[j], attack);
                    }
                }
            }
            return attackers;
        }

        /// <summary>
        /// Appends to result without clearing it; every species whose score is not negative and
        /// does not exceed the attacker's hand size is added, including the attacker's owner's
        /// other species.
        /// </summary>
        public void CarnivoreTargets(ISpecies attacker, List<AttackInfo> result)
        {
            if (attacker.IsCarnivore() == false)
                throw new Exception("Jeez. You can't even attack other species");

            IPlayer attackerPlayer = GetPlayerWithSpecies(attacker);

            for (int i = 0; i < Players.Count; i++)
            {
                for (int j = 0; j < Players[i].AllSpecies.Count; j++)
                {
                    ISpecies prey = Players[i].AllSpecies[j];
                    AttackInfo attackInfo = GetAttackInfo(prey, attacker);
                    if (attackInfo.AttackScore >= 0 && attackerPlayer.CardsInHand.Count >= attackInfo.AttackScore)
                        result.Add(attackInfo);
                }
            }
        }
        public int GetAttackScore(ISpecies prey, ISpecies attacker)
        {
            return GetAttackInfo(prey, attacker).AttackScore;
        }
        /// <summary>
        /// Recomputes defense from scratch: buffs on both species are reset, then EvoScript tags
        /// run in order, writing into one shared parameter object: support defense from the left
        /// neighbour, from the right neighbour only if the prey's Defense is still 0, then defense,
        /// attack and late defense. Calling it changes BuffedBodySize, BuffedPopulation and Defense
        /// on both species.
        /// </summary>
        public AttackInfo GetAttackInfo(ISpecies prey, ISpecies attacker)
        {
            AttackInfo result = new AttackInfo();
            result.Species = prey;

            // A null species, a self-attack or a non-carnivore attacker scores -1 without running
            // any script.
            if (prey == null || attacker == null)
            {
                result.AttackScore = -1;
                result.CanDiscardForHorns = false;
                return result;
            }
            if (prey == attacker || !attacker.IsCarnivore())
            {
                result.AttackScore = -1;
                result.CanDiscardForHorns = false;
                return result;
            }
            ResetBuffs(prey);
            ResetBuffs(attacker);

            ISpecies left = prey.GetSpeciesToLeft();
            ISpecies right = prey.GetSpeciesToRight();

            IPlayer attackerPlayer = GetPlayerWithSpecies(attacker);
            var evoTagParamAttack = new EvoTagParamAttack(EvoScriptConstants.TAG_DEFENSE, prey, attacker);
            if (left != null)
            {
                evoTagParamAttack.species = left;
                EvoManager.Instance.EvoScriptController.InvokeTag(EvoScriptConstants.TAG_SUPPORTDEFENSE, evoTagParamAttack);
            }
            if (right != null && prey.Defense == 0)
            {
                evoTagParamAttack.species = right;
                EvoManager.Instance.EvoScriptController.InvokeTag(EvoScriptConstants.TAG_SUPPORTDEFENSE, evoTagParamAttack);
            }
            evoTagParamAttack.species = prey;
            EvoManager.Instance.EvoScriptController.InvokeTag(EvoScriptConstants.TAG_DEFENSE, evoTagParamAttack);
            EvoManager.Instance.EvoScriptController.InvokeTag(EvoScriptConstants.TAG_ATTACK, evoTagParamAttack);
            EvoManager.Instance.EvoScriptController.InvokeTag(EvoScriptConstants.TAG_LATEDEFENSE, evoTagParamAttack);

            result.AttackScore = GetAttackScore(prey, attacker, attackerPlayer, out result.IsDefendedByBodySize);
            result.CanDiscardForHorns = CanDiscardForHorns(prey, attacker, attackerPlayer);
            result.ActiveDefensiveTraits = evoTagParamAttack.ActiveDefensiveTraits;
            return result;
        }
        /// <summary>
        /// Returns -1 when the prey's buffed body size is at least the attacker's (flagged as a
        /// body-size defence); when defense exceeds attack it returns the difference if the
        /// attacker has Intelligence and that many cards, else -1; otherwise 0. Example: Defense 2,
        /// Attack 0, Intelligence and 3 cards gives 2; with 1 card it gives -1.
        /// </summary>
        private int GetAttackScore(ISpecies prey, ISpecies attacker, IPlayer attackerPlayer, out bool isDefendedByBS)
        {
            isDefendedByBS = false;
            int diff = prey.Defense - attacker.Attack;

            if (prey.BuffedBodySize >= attacker.BuffedBodySize)
            {
                isDefendedByBS = true;
                return -1;
            }

            if (diff > 0)
            {
                if (attacker.HasTrait("Intelligence") && attackerPlayer.CardsInHand.Count >= diff)
                    return diff;
                return -1;
            }

            return 0;
        }
        /// <summary>
        /// Needs Horns on the prey, Intelligence on the attacker, a body-size advantage and prey
        /// Defense below 3. For diff = Defense - Attack of 0 or more it needs diff + 1 cards, e.g.
        /// Defense 1 and Attack 0 need 2; a diff of -1 returns false and anything lower throws.
        /// </summary>
        private bool CanDiscardForHorns(ISpecies prey, ISpecies attacker, IPlayer attackerPlayer)
        {
            if (!prey.HasTrait("Horns") || !attacker.HasTrait("Intelligence"))
                return false;
            int diff = prey.Defense - attacker.Attack;

            if (prey.BuffedBodySize >= attacker.BuffedBodySize)
                return false;

            if (prey.Defense >= 3)
                return false;

            if (diff > -1)
            {
                if (attackerPlayer.CardsInHand.Count >= (diff + 1))
                    return true;
                return false;
            }
            else if (diff == -1)
            {
                return false;
            }
            else
            {
                throw new Exception("diff shouldn't be less than -1");
            }
        }
        /// <summary>
        /// Runs the full GetAttackInfo, including its buff side effects, to return the
        /// ActiveDefensiveTraits list gathered by the scripts.
        /// </summary>
        public List<string> GetActiveDefensiveTraits(ISpecies prey, ISpecies attacker)
        {
            AttackInfo info = GetAttackInfo(prey, attacker);
            return info.ActiveDefensiveTraits;
        }
        /// <summary>
        /// Reset buffed value for body size, population and defense
        /// </summary>
        /// <param name="species"></param>
        private void ResetBuffs(ISpecies species)
        {
            // Buffed values restart from the base stats and Defense restarts from 0; the EvoScript
            // tags in GetAttackInfo adjust them afterwards.
            species.BuffedBodySize = species.BodySize;
            species.Defense = 0;
            species.BuffedPopulation = species.Population;
        }
        /// <summary>
        /// Linear search over every player's species; returns null when no player owns it.
        /// </summary>
        public IPlayer GetPlayerWithSpecies(ISpecies species)
        {
            for (int i = 0; i < Players.Count; i++)
            {
                if (Players[i].AllSpecies.Contains(species))
                {
                    return Players[i];
                }
            }
            return null;
        }
        /// <summary>
        /// Throws when the player cannot skip; otherwise the feeding module handles the skip.
        /// </summary>
        public void SkipFeedingTurn(IPlayer player)
        {
            if (!player.CanSkipFeedingTurn())
            {
                throw new Exception("Can't skip feeding turn");
            }
            _feedingModule.SkipFeedingTurn(player);
        }
        /// <summary>
        /// returns true if any player has a valid move else false
        /// </summary>
        /// <returns></returns>
        public bool CanPlayersFeed()
        {
            // True as soon as one player has a feeding move; FEEDING treats false as the signal to
            // end the round at once.
            for (int i = 0; i < Players.Count; i++)
            {
                if (Players[i].HasAvailableFeedingMoves())
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Reverts the most recent feeding group; does nothing when the undo list is empty.
        /// </summary>
        public void UndoFeeding()
        {
            if (_feedingModule.UndoGroupFeeding.Count == 0)
                return;
            // A pending phase request is dropped, so IsWaitingForPhaseChangeTrigger returns false
            // afterwards; _newPhaseToBeTriggered keeps its value.
            if (_isWaitingForPhaseChangeTrigger)
                _isWaitingForPhaseChangeTrigger = false;
            GroupFeedingInfo fedInfo = _feedingModule.UndoGroupFeeding[_feedingModule.UndoGroupFeeding.Count - 1];
            if (fedInfo.FeedingTrigger == FeedingTriggerType.Carnivore)
            {
                //Re add the prey to the Player
                var prey = fedInfo.Prey;
                // For a carnivore attack the prey regains one population. If the attack removed
                // the prey from its owner, a pooled species is rebuilt at the old index with the
                // prey's body size, the raised population and its traits, and each trait card is
                // taken back out of the discard pile.
                var preyPlayer = fedInfo.PreyPlayer;
                prey.UpdatePopulation(prey.Population + 1, SpeciesStatChangeType.Undo);
                if (preyPlayer.AllSpecies.Contains(prey) == false)
                {
                    ISpecies newSpecies = _speciesPool.Dequeue();
                    newSpecies.ResetSpecies(preyPlayer);
                    preyPlayer.AllSpecies.Insert(fedInfo.PreyIndex, newSpecies);
                    if (onNewSpecies != null)
                    {
                        onNewSpecies(TraitPlayAnimationData.GetTraitPlayAnimationData(preyPlayer, newSpecies, fedInfo.PreyIndex, false), false);
                    }
                    newSpecies.UpdateBodySize(prey.BodySize, SpeciesStatChangeType.Setup);
                    newSpecies.UpdatePopulation(prey.Population, SpeciesStatChangeType.Setup);
                    for (int i = 0; i < prey.Traits.Count; i++)
                    {
                        Card card = prey.Traits[i];
                        if (card == null)
                            continue;
                        // For trait cards the owner does not hold, AddTrait falls to its direct
                        // placement branch and records no undo entry.
                        AddTrait(preyPlayer, newSpecies, card, i, false, false, false, false);
                        RemoveFromDiscardPile(preyPlayer, card);
                    }
                }
            }
            // Food is taken back from every fed container except the Foraging and CoOperation
            // ones; watering-hole food is returned only for Normal and CoOperation feeding from
            // the watering hole.
            foreach (var item in fedInfo.SpeciesFeedingInfoList)
            {
                foreach (var container in item.FedFoodContainers)
                {
                    if (!container.Key.name.Equals("Foraging") && !container.Key.name.Equals("CoOperation"))
                        item.Species.RemoveFood(container.Value, container.Key.name);
                    if (item.FoodSourceType == FoodSourceType.WH)
                    {
                        if (item.FeedingType == FeedingType.Normal || item.FeedingType == FeedingType.CoOperation)
                        {
                            WateringHole.AddFood(container.Value);
                        }
                    }
                }
            }
            if (onSpeciesRemoveFoodEvent != null)
                onSpeciesRemoveFoodEvent(fedInfo);
            // Cards discarded for Intelligence go back to the owner of the first fed species, each
            // with its own deal event, passing true as the extra argument.
            if (fedInfo.DiscardedIntelligenceCards.Count > 0)
            {
                IPlayer player = GetPlayerWithSpecies(fedInfo.SpeciesFeedingInfoList[0].Species);
                for (int i = 0; i < fedInfo.DiscardedIntelligenceCards.Count; i++)
                {
                    _dealingList.Clear();
                    player.AddCardToHand(fedInfo.DiscardedIntelligenceCards[i], true);
                    _dealingList.Add(fedInfo.DiscardedIntelligenceCards[i].DealingInfo);
                    if (onDealCardToPlayer != null)
                    {
                        onDealCardToPlayer(_dealingList, true);
                    }
                }
            }
            // After this entry is removed, a Scavenger-triggered entry also undoes the entry
            // before it, and this repeats while the entries undone are Scavenger-triggered.
            _feedingModule.RemoveLastItemInUndoList();
            if (fedInfo.FeedingTrigger == FeedingTriggerType.Scavenger)
            {
                UndoFeeding();
            }
        }
        /// <summary>
        /// Gives the turn back to the local player after an undo and re-enables its input.
        /// </summary>
        public void ResetFeedingAfterUndo()
        {
            IPlayer player = GetLocalPlayer();
            ActivePlayer = player.PlayerNum;
            if (onPlayerTakeTurn != null)
            {
                onPlayerTakeTurn(player);
            }
            if (onAllowLocalPlayerInput != null)
            {
                onAllowLocalPlayerInput(player);
            }
        }
        #endregion
        #region MP Methods
        /// <summary>
        /// When the host drops, the first other non-AI player becomes host; the dropped seat turns
        /// into an AI hosted locally only if that new host is local, and a local new host takes
        /// over running every AI. Otherwise the seat turns into an AI that is hosted and prompted
        /// locally only when the local player is host. mpOnDropPlayer receives null as the new host
        /// when the dropped player was not host.
        /// </summary>
        public void OnDropPlayer(IPlayer droppedPlayer)
        {
            IPlayer newHostPlayer = null;
            if (droppedPlayer.IsHost())
            {
                // since IsHost() was true, the local player couldnt possibly be the host
                newHostPlayer = NewHost(droppedPlayer.PlayerNum);
                newHostPlayer.MakePlayerNewMPHost();
                SwitchPlayerToAI(droppedPlayer, newHostPlayer.IsLocalPlayer(), false);
                if (newHostPlayer.IsLocalPlayer())
                {
                    HostAllAILocally(newHostPlayer, droppedPlayer);
                }
            }
            else
            {
                SwitchPlayerToAI(droppedPlayer, this.GetLocalPlayer().IsHost(), GetLocalPlayer().IsHost());
            }
            if(mpOnDropPlayer != null)
            {
                mpOnDropPlayer(droppedPlayer, newHostPlayer);
            }
        }
        /// <summary>
        /// Falls back to seat 0 when no other non-AI player exists.
        /// </summary>
        private IPlayer NewHost(int droppedPlayerIndex)
        {
            int newHostIndex = 0;
            for (int i = 0; i < this.Players.Count; i++)
            {
                if (i != droppedPlayerIndex && !this.Players[i].IsAI()) // first player that is not AI and not the dropped player
                {
                    newHostIndex = i;
                    break;
                }
            }
            return Players[newHostIndex];
        }
        /// <summary>
        /// Marks every AI as locally hosted and prompts those that can act now.
        /// </summary>
        private void HostAllAILocally(IPlayer localPlayer, IPlayer previousHost)
        {
            for (int i = 0; i < Players.Count; i++)
            {
                if (Players[i].PlayerType == PlayerType.AI)
                {
                    AIPlayer ai = (AIPlayer)Players[i];
                    ai.IsHostedLocally = true;
                    if (ai.CanTakeTurn() && onPlayerTakeTurn != null)
                    {
                        onPlayerTakeTurn(ai);
                    }
                }
            }
        }
        /// <summary>
        /// Replaces the seat in Players with a new Advanced, Balanced AIPlayer carrying the
        /// player's data; the constructor receives whether the local player is host, and
        /// IsHostedLocally is then set from the argument. Throws if the player is already an AI.
        /// </summary>
        public void SwitchPlayerToAI(IPlayer player, bool isHostedLocally, bool raiseTakeTurnEvent)
        {
            if (player.PlayerType == PlayerType.AI)
            {
                throw new Exception("Player is already an AI player");
            }
            else
            {

                AIPlayer aiPlayer = new AIPlayer(player.PlayerNum, AIDifficulty.Advanced, AIPersonality.Balanced, player.PlayerName, GetLocalPlayer().IsHost(), this);
                aiPlayer.PlayerType = PlayerType.AI;
                aiPlayer.Controller = new AIController(aiPlayer);
                aiPlayer.CopyDataFromPlayer(player);
                aiPlayer.IsHostedLocally = isHostedLocally;
                Players[aiPlayer.PlayerNum] = aiPlayer;
                if (raiseTakeTurnEvent && aiPlayer.CanTakeTurn())
                {
                    if (onPlayerTakeTurn != null)
                    {
                        onPlayerTakeTurn(aiPlayer);
                    }
                }
            }
        }
        /// <summary>
        /// Builds a locally hosted AI copy of the player and prompts it if it can act, without
        /// putting it into Players, so the seat keeps its original player object.
        /// </summary>
        public void HaveAITakeLocalPlayerAction(IPlayer player)
        {
            if (player.PlayerType == PlayerType.AI)
            {
                throw new Exception("Player is already an AI player");
            }
            else
            {

                AIPlayer aiPlayer = new AIPlayer(player.PlayerNum, AIDifficulty.Advanced, AIPersonality.Balanced, player.PlayerName, true, this);
                aiPlayer.PlayerType = PlayerType.AI;
                aiPlayer.Controller = new AIController(aiPlayer);
                aiPlayer.CopyDataFromPlayer(player);
                aiPlayer.IsHostedLocally = true;
                if (aiPlayer.CanTakeTurn() && onPlayerTakeTurn != null)
                {
                    onPlayerTakeTurn(aiPlayer);
                }
            }
        }
        #endregion
        #region Misc Public Methods
        /// <summary>
        /// Copies the players into the caller's list and orders it best first: for each position i,
        /// any later entry that ranks higher is swapped in. Ranking is total score, then traits on
        /// all species, then population.
        /// </summary>
        public void GetGameEndLeaderboard(List<IPlayer> playerLeaderBoard)
        {
            int playerCount = Players.Count;
            playerLeaderBoard.Clear();
            for (int i = 0; i < playerCount; i++)
            {
                playerLeaderBoard.Add(Players[i]);
            }

            for (int i = 0; i < playerCount; i++)
            {
                for (int j = i; j < playerCount; j++)
                {
                    if (HasHigherScore(playerLeaderBoard[j], playerLeaderBoard[i]))
                    {
                        var tp = playerLeaderBoard[i];
                        playerLeaderBoard[i] = playerLeaderBoard[j];
                        playerLeaderBoard[j] = tp;
                    }
                }
            }
        }
        /// <summary>
        /// Full ties on score and traits resolve to true because population uses &gt;=, so
        /// comparing a player with itself is also true and only swaps that player with itself.
        /// </summary>
        private bool HasHigherScore(IPlayer p1, IPlayer p2)
        {
            int p1TotalScore = p1.GetTotalScore();
            int p2TotalScore = p2.GetTotalScore();
            if (p1TotalScore > p2TotalScore)
                return true;
            else if (p1TotalScore < p2TotalScore)
                return false;
            else // Tied score, check for tie-breaker of total # of traits on all species
            {
                if (p1.GetTraitsOnAllSpecies() > p2.GetTraitsOnAllSpecies())
                    return true;
                else if (p1.GetTraitsOnAllSpecies() < p2.GetTraitsOnAllSpecies())
                    return false;
                else
                {
                    if (p1.GetPopulationOnAllSpecies() >= p2.GetPopulationOnAllSpecies())
                        return true;
                    else
                        return false;
                }
            }
        }
        /// <summary>
        /// Appends to the caller's list without clearing it, in player then species order; the
        /// other GetAll methods below follow the same pattern.
        /// </summary>
        public void GetAllSpeciesWithTrait(string traitName, List<ISpecies> speciesList)
        {
            for (int i = 0; i < Players.Count; i++)
            {
                for (int j = 0; j < Players[i].AllSpecies.Count; j++)
                {
                    var species = Players[i].AllSpecies[j];
                    if (species.HasTrait(traitName))
                    {
                        speciesList.Add(species);
                    }
                }
            }
        }
        /// <summary>
        /// A species is added only if it is a carnivore and has the named trait; whether that trait
        /// is face up is not checked here.
        /// </summary>
        public void GetAllCarnisWithTrait(string traitName, List<ISpecies> speciesList)
        {
            for (int i = 0; i < Players.Count; i++)
            {
                for (int j = 0; j < Players[i].AllSpecies.Count; j++)
                {
                    var species = Players[i].AllSpecies[j];
                    if (species.IsCarnivore() && species.HasTrait(traitName))
                    {
                        speciesList.Add(species);
                    }
                }
            }
        }
        public void GetAllSpeciesWithFaceUpTrait(string traitName, List<ISpecies> speciesList)
        {
            for (int i = 0; i < Players.Count; i++)
            {
                for (int j = 0; j < Players[i].AllSpecies.Count; j++)
                {
                    var species = Players[i].AllSpecies[j];
                    if (species.HasFaceUpTrait(traitName))
                    {
                        speciesList.Add(species);
                    }
                }
            }
        }
        /// <summary>
        /// Both the carnivore status and the named trait must be face up.
        /// </summary>
        public void GetAllCarnisWithFaceUpTrait(string traitName, List<ISpecies> speciesList)
        {
            for (int i = 0; i < Players.Count; i++)
            {
                for (int j = 0; j < Players[i].AllSpecies.Count; j++)
                {
                    var species = Players[i].AllSpecies[j];
                    if (species.IsFaceUpCarnivore() && species.HasFaceUpTrait(traitName))
                    {
                        speciesList.Add(species);
                    }
                }
            }
        }

        /// <summary>
        /// Skips the given player's species and, like GetAllCarnisWithFaceUpTrait, adds only
        /// face-up carnivores that have the face-up trait.
        /// </summary>
        public void GetOtherPlayerSpeciesWithFaceUpTrait(string traitName, IPlayer player, List<ISpecies> speciesList)
        {
            for (int i = 0; i < Players.Count; i++)
            {
                if (Players[i] != player)
                {
                    for (int j = 0; j < Players[i].AllSpecies.Count; j++)
                    {
                        var species = Players[i].AllSpecies[j];
                        if (species.IsFaceUpCarnivore() && species.HasFaceUpTrait(traitName))
                        {
                            speciesList.Add(species);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The seat comes from EvoManager.LocalPlayerIndex.
        /// </summary>
        public IPlayer GetLocalPlayer()
        {
            return Players[EvoManager.Instance.LocalPlayerIndex];
        }
        /// <summary>
        /// Does nothing if the action is not in its owner's stack. Otherwise it pops entries into a
        /// temporary stack until the action is found, hands both stacks to PushToPlayerUndoStack to
        /// restore the popped entries, and pushes the action on top. Example, top to bottom C, B,
        /// A, moving A: C and B are popped, A is found, C and B are restored, and A is pushed last.
        /// </summary>
        public void MoveActionToTopOfStack(TraitAction traitAction)
        {
            //check if same trait action in existing
            if (_undoStack[traitAction.player.PlayerNum].Contains(traitAction))
            {
                Stack<TraitAction> originalPlayerUndoStack = _undoStack[traitAction.player.PlayerNum];
                Stack<TraitAction> tempStack = new Stack<TraitAction>();
                int count = originalPlayerUndoStack.Count;
                for (int i = 0; i < count; i++)
                {
                    TraitAction action = originalPlayerUndoStack.Pop();
                    if (action == traitAction) {
                        _traitPlayModule.PushToPlayerUndoStack(originalPlayerUndoStack, tempStack);
                        originalPlayerUndoStack.Push(traitAction);
                        return;
                    }
                    else
                        tempStack.Push(action);
                }
            }
        }
        public Stack<TraitAction> GetUndoStackForPlayer(IPlayer player)
        {
            return _undoStack[player.PlayerNum];
        }
        /// <summary>
        /// Outside FOOD_CARD this returns true; during it, true only when every non-local seat has
        /// a food card.
        /// </summary>
        public bool HaveProxyPlayersPlayedFoodCard()
        {
            if (ActivePhase != Phase.FOOD_CARD)
                return true;
            for (int i = 0; i < Players.Count; ++i)
                if (Players[i] != GetLocalPlayer())
                    if (_foodCardDiscards[Players[i].PlayerNum] == null)
                        return false;
            return true;
        }
        /// <summary>
        /// The deck-reshuffled flag, set by a reshuffle or by reaching MaximumRounds, marks the
        /// last round, unless the reshuffle happened during extinction dealing.
        /// </summary>
        public bool IsRoundLast()
        {
            return _saveState.DeckReshuffled && !_deckShuffledDuringExtinction;
        }
        public bool HasGameEnded()
        {
            return _hasGameEnded;
        }
        public float GetTraitPlayTimeLimitPerTurn()
        {
            return _saveState.TraitsTime;
        }

        public float GetFoodCardTimeLimitPerTurn()
        {
            return _saveState.FoodCardTime;
        }
        public float GetFeedingTimeLimitPerTurn()
        {
            return _saveState.FoodCardTime;
        }
        /// <summary>
        /// Because _allowUserInputBeforeTraitTurn starts true and nothing in this class changes it,
        /// this returns true whatever SimulPlay is.
        /// </summary>
        public bool IsFakeOrRealSimulPlay()
        {
            return SimulPlay || (!SimulPlay && _allowUserInputBeforeTraitTurn);
        }
        #endregion

        #region Public Read Only Methods
        /// <summary>
        /// Returns the live array, so callers see later updates and their writes go straight into
        /// the turn state; index 0 is the food card row, 1 the trait-play row.
        /// </summary>
        public bool[] GetPlayerTurnsFinished(int phaseIndex)
        {
            return _playerTurnFinished[phaseIndex];
        }
        public bool GetPlayerTurnsFinished(int phaseIndex, int playerIndex)
        {
            return GetPlayerTurnsFinished(phaseIndex)[playerIndex];
        }
        public bool[] HasPlayerRegisteredTurnEnd()
        {
            return _playerRegisteredTurnEnd;
        }
        public bool HasPlayerRegisteredTurnEnd(int playerNum)
        {
            return HasPlayerRegisteredTurnEnd()[playerNum];
        }
        public bool HasAddedTraitOnceAlready(IPlayer player, ISpecies species, int traitSlot)
        {
            return _traitPlayModule.GetPreviousPlayerMovesOnTraitSlot(player, species, traitSlot, TraitPlayOptions.AddTrait) != null;
        }
        public GameFormat GetCurrentGameFormat()
        {
            return _gameFormat;
        }
        public bool IsSimulation()
        {
            return _gameFormat == GameFormat.Simulation || _gameFormat == GameFormat.Simulation_No_PlaySpace;
        }
        public bool IsMultiplayer()
        {
            return _gameFormat == GameFormat.MP || _gameFormat == GameFormat.MP_Reload;
        }
        public bool IsSinglePlayer()
        {
            return _gameFormat == GameFormat.SP_New || _gameFormat == GameFormat.SP_Reload;
        }
        public bool IsScenario()
        {
            return _gameFormat == GameFormat.Scenario || _gameFormat == GameFormat.Scenario_Reload;
        }
        public bool IsSequence()
        {
            return _gameFormat == GameFormat.Sequence || _gameFormat == GameFormat.Sequence_Reload;
        }
        public bool IsFoodCardPhase()
        {
            return _activePhase == Phase.FOOD_CARD;
        }
        public bool IsTraitPlayPhase()
        {
            return _activePhase == Phase.TRAIT_PLAY;
        }
        public bool IsFeedingPhase()
        {
            return _activePhase == Phase.FEEDING;
        }
        public bool IsSaveStateNull()
        {
            return _saveState == null;
        }
        public int GetSequenceIndex()
        {
            return _sequenceIndex;
        }
        #region PrivateHelperMethods
        /// <summary>
        /// Takes numOfCards from the front of the current source. When the source runs short, every
        /// remaining card is taken, a new deck is formed from the discard pile according to the
        /// format, and the rest is drawn recursively. Example: with 2 left and 5 wanted, both are
        /// taken, the discard pile becomes the deck and 3 more are drawn from it.
        /// </summary>
        private List<Card> DrawCardsFromDeck(IPlayer player, int numOfCards, bool isExtinction = false)
        {
            List<Card> cardsToDraw = new List<Card>();
            // CurrentRound - 1 selects the round's personal deck, so with personal decks
            // CurrentRound must be at least 1 here.
            List<Card> deck = _saveState.UsePersonalDecks ? _personalDecks[player.PlayerNum][CurrentRound - 1] : _deck;
            if (numOfCards <= deck.Count)
            {
                for (int i = 0; i < numOfCards; i++)
                {
                    cardsToDraw.Add(deck[0]);
                    deck.RemoveAt(0);
                }
            }
            else
            {
                int x = deck.Count;
                for (int i = 0; i < x; i++)
                {
                    cardsToDraw.Add(deck[0]);
                    deck.RemoveAt(0);
                }
                int remainingCards = numOfCards - x;
                // Multiplayer with a saved reshuffle order: with more than two players, discard
                // cards are moved into the deck in the order of the listed card indices, and cards
                // not listed stay in the discard pile; with two or fewer the piles are swapped as
                // they stand.
                if (_gameFormat == GameFormat.MP && _saveState.ReshuffleOrder != null)
                {
                    //Set order
                    if (_players.Count > 2)
                    {
                        for (int i = 0; i < _saveState.ReshuffleOrder.Count; i++)
                        {
                            for (int j = 0; j < _discardPile.Count; j++)
                            {
                                if (_discardPile[j].Index == _saveState.ReshuffleOrder[i])
                                {
                                    _deck.Add(_discardPile[j]);
                                    _discardPile.RemoveAt(j);
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        (_deck, _discardPile) = (_discardPile, _deck);
                    }
                    cardsToDraw.AddRange(DrawCardsFromDeck(player, remainingCards, isExtinction));
                    // With no round cap, a reshuffle marks the current round as last; during
                    // extinction dealing it also sets _deckShuffledDuringExtinction, so one more
                    // round is played.
                    if (MaximumRounds <= 0)
                    {
                        _saveState.DeckReshuffled = true;
                        if (isExtinction)
                            _deckShuffledDuringExtinction = true;
                    }
                }
                else if(_gameFormat != GameFormat.Sequence && 
                    _gameFormat != GameFormat.Scenario) // Cards are sorted in these formats, dont mess it up or it breaks visualization
                {
                    // With more than two players the discard pile is sorted and
                    // ListExtensions.RandomSeed is set from the saved seed just before Shuffle, so
                    // Shuffle gets the same input order and seed each time; with two or fewer the
                    // discard order is reused. The piles then swap, and the emptied old deck
                    // becomes the discard pile.
                    if (_players.Count > 2)
                    {
                        _discardPile.Sort();
                        ListExtensions.RandomSeed = _saveState.ShuffleSeed;
                        _discardPile.Shuffle();
                    }
                    (_deck, _discardPile) = (_discardPile, _deck);
                    cardsToDraw.AddRange(DrawCardsFromDeck(player, remainingCards, isExtinction));
                    if (MaximumRounds <= 0)
                    {
                        _saveState.DeckReshuffled = true;
                        if (isExtinction)
                            _deckShuffledDuringExtinction = true;
                    }
                }
                else
                {
                    if (_saveState.UsePersonalDecks)
                    {
                        // With personal decks in sequence or scenario games, the next round's deck
                        // takes the current round's slot when one exists; past the last deck, the
                        // shuffled shared discard pile itself, the same list object, takes it. No
                        // reshuffle flag is set in this branch.
                        if (CurrentRound < _personalDecks[player.PlayerNum].Count)
                        {
                            _personalDecks[player.PlayerNum][CurrentRound - 1] = _personalDecks[player.PlayerNum][CurrentRound];
                        }
                        else
                        {
                            _discardPile.Sort();
                            ListExtensions.RandomSeed = _saveState.ShuffleSeed;
                            _discardPile.Shuffle();
                            _personalDecks[player.PlayerNum][CurrentRound - 1] = _discardPile;
                        }
                        cardsToDraw.AddRange(DrawCardsFromDeck(player, remainingCards, isExtinction));
                    }
                    else
                    {
                        // Sequence and scenario games without personal decks refill as the general
                        // case does, shuffling first only with more than two players, and may flag
                        // the round as last.
                        if (_players.Count > 2)
                        {
                            _discardPile.Sort();
                            ListExtensions.RandomSeed = _saveState.ShuffleSeed;
                            _discardPile.Shuffle();
                        }
                        (_deck, _discardPile) = (_discardPile, _deck);
                        cardsToDraw.AddRange(DrawCardsFromDeck(player, remainingCards, isExtinction));
                        if (MaximumRounds <= 0)
                        {
                            _saveState.DeckReshuffled = true;
                            if (isExtinction)
                                _deckShuffledDuringExtinction = true;
                        }
                    }
                }
            }
            return cardsToDraw;
        }

        /// <summary>
        /// Every discard goes to the shared pile, personal decks included; DrawCardsFromDeck later
        /// refills from it.
        /// </summary>
        public void DiscardCard(IPlayer player, Card card)
        {
            _discardPile.Add(card);
        }
        /// <summary>
        /// UndoFeeding uses this to take a restored prey's trait cards back out of the shared pile;
        /// List.Remove drops only the first match.
        /// </summary>
        public void RemoveFromDiscardPile(IPlayer player, Card card)
        {
            if (_saveState.UsePersonalDecks)
            {
            }
            else
            {
                _discardPile.Remove(card);
            }
        }
        /// <summary>
        /// IndexOf returns -1 when the card is not in the hand.
        /// </summary>
        private int GetCardIndex(IPlayer player, Card card)
        {
            return player.CardsInHand.IndexOf(card);
        }
        /// <summary>
        /// IndexOf returns -1 when the species does not belong to the player.
        /// </summary>
        public int GetSpeciesIndex(IPlayer player, ISpecies species)
        {
            return player.AllSpecies.IndexOf(species);
        }
        #endregion
        #endregion
        #endregion
    }
}
