/*
 * Builds a round-by-round game history from game API events and logged per-round statistics. Each
 * round produces three kinds of line: trait play, food card reveal and feeding. InitializeLog
 * caches player avatars and colours, optionally rebuilds the view from a saved JSON history, and
 * then subscribes the handlers; DisableEvents removes them. Entering FEEDING builds the trait-play
 * line and starts a fresh feeding line, extinction and starvation events add species snapshots to
 * that feeding line, and ROUND_END posts it. Every posted line goes into the chat history view; in
 * single player it is also appended to _historySave and the whole save is re-serialized to
 * PlatformManager.
 */
using System;
using System.Collections.Generic;
using Core;
using Core.API;
using TMPro;
using UnityEngine;

namespace Evo.PlaySpace
{
    public class GameHistoryLog : MonoBehaviour
    {
        public TextMeshProUGUI Text;
        public GameObject ChildObject;
        
        /// <summary>
        /// Source of per-round, per-player statistics. While it is null, GetStatValue returns -1
        /// for every query.
        /// </summary>
        private EvoStatistics _gameStatistics;
        /// <summary>
        /// Round index taken from the API at ROUND_START, or the count of complete rounds after a
        /// reload. The Round fields on lines store this value plus one.
        /// </summary>
        private int _currentRoundIndex;
        private int _numOfPlayers;

        /// <summary>
        /// Filled once in InitializeLog, in the order of the players list, and assigned to the
        /// PlayerAvatars field of every line built here.
        /// </summary>
        private List<int> _playerAvatars = new List<int>();
        private List<int> _playerColors = new List<int>();
        /// <summary>
        /// Overwritten on each GetStatValue call with the stats for the requested round, indexed by
        /// player number and then by stat.
        /// </summary>
        private List<Dictionary<EvoStat, int>> _currentRoundStats = new List<Dictionary<EvoStat, int>>();

        [SerializeField]
        public EvoHistorySave _historySave = new EvoHistorySave();
        /// <summary>
        /// The three lines currently being built. _feedingLine collects species snapshots
        /// throughout the feeding phase until ROUND_END posts it.
        /// </summary>
        private EvoHistory.EvoHistoryFoodCardLine _foodCardLine = new EvoHistory.EvoHistoryFoodCardLine();
        private EvoHistory.EvoHistoryTraitPlayLine _traitPlayLine = new EvoHistory.EvoHistoryTraitPlayLine();
        private EvoHistory.EvoHistoryFeedingLine _feedingLine = new EvoHistory.EvoHistoryFeedingLine();

        private string GHL_TEXT_PLAYER = "GHL_TEXT_PLAYER";
        
        private string WORD_ROUND = "Word_Round";
        private string GHL_TEXT_EXTINCT_SPECIES = "GHL_TEXT_EXTINCT_SPECIES";
        private string GHL_TEXT_TRAITS_ADDED = "GHL_TEXT_TRAITS_ADDED";
        private string GHL_TEXT_TOTAL_POP = "GHL_TEXT_TOTAL_POP";
        private string GHL_TEXT_TOTAL_BS = "GHL_TEXT_TOTAL_BS";
        private string GHL_TEXT_POP_LOSS_CARNIVORE = "GHL_TEXT_POP_LOSS_CARNIVORE";
        private string GHL_TEXT_POP_LOSS_STARVATION = "GHL_TEXT_POP_LOSS_STARVATION";
        private string GHL_TEXT_TOTAL_FOOD = "GHL_TEXT_TOTAL_FOOD";
        private string GHL_TEXT_PHASE_TRAIT = "GHL_TEXT_PHASE_TRAIT";
        private string GHL_TEXT_FOOD_ADDED_TO_WH = "GHL_TEXT_FOOD_ADDED_TO_WH";
        private string GHL_TEXT_FOOD_REMOVED_FROM_WH = "GHL_TEXT_FOOD_REMOVED_FROM_WH";
        
        /// <summary>
        /// The order of steps matters. Statistics and the avatar and colour lists are set first
        /// because the reload helpers assign those lists to the rebuilt lines. Events are
        /// subscribed last, so live events build on the _currentRoundIndex restored by the reload.
        /// Calling this again appends the players a second time and adds another subscription to
        /// each event.
        /// </summary>
        public void InitializeLog(List<PlayerState> players, string historySave)
        {
            // If this returns null, every statistic recorded in a line will be -1.
            _gameStatistics = EvoManager.Instance.GameController.GetGameStatistics();

            _numOfPlayers = players.Count;
            // Index i in both lists matches the player's position in players, which later code
            // treats as the player number.
            for (int i = 0; i < _numOfPlayers; i++)
            {
                _playerAvatars.Add(players[i].PlayerAvatar);
                _playerColors.Add(players[i].PlayerColor);
            }

            // A null string skips loading here; an empty string is handled inside LoadHistoryFile.
            if (historySave != null)
            {
                LoadHistoryFile(players, historySave);
            }

            // Each subscription has a matching removal in DisableEvents.
            EvoManager.Instance.EvoAPI.onPhaseChange += OnPhaseChange;
            EvoManager.Instance.EvoAPI.onFoodCardsRevealed += OnFoodCardsRevealedEvent;
            EvoManager.Instance.EvoAPI.onGameEnd += OnGameEnd;
            EvoManager.Instance.EvoAPI.onSpeciesExtinct += OnSpeciesExtinct;
            EvoManager.Instance.EvoAPI.onPlayerStarvationEvent += OnPlayerStarvation;
        }
            
        // Updates the history log data on each phase change.
        public void OnPhaseChange(Phase newPhase)
        {
            // ROUND_START only records the round. FEEDING closes the trait phase by posting its
            // line and resets the feeding line. ROUND_END posts the feeding line. GAME_END and
            // every other phase do nothing.
            switch (newPhase)
            {
                case Phase.ROUND_START:
                {
                    _currentRoundIndex = EvoManager.Instance.EvoAPI.CurrentRound;
                    break;
                }
                case Phase.FEEDING:
                {
                    // Traits are snapshotted when feeding begins, so the line reflects each
                    // player's species after all trait plays of the round.
                    AddTraitPlayData();
                    // The feeding line is replaced before any feeding events arrive, so snapshots
                    // of extinct species from earlier rounds do not carry into this round.
                    SetupFeedingLine();
                    break;
                }
                case Phase.ROUND_END:
                {
                    StoreSpeciesSnapshotsFeeding();
                    break;
                }
                case Phase.GAME_END:
                {
                    break;
                }
            }
        }
        
        // When the food cards are revealed, create food card line. Before the cards are discarded
        public void OnFoodCardsRevealedEvent(FoodSourceType foodSource, int amount)
        {            
            // Nothing is recorded in sequence mode or when no food cards are present. The loop
            // below reads FoodCards by player index, so it expects one revealed card per player.
            if (!EvoManager.Instance.PlaySpaceController.IsSequenceMode
                && EvoManager.Instance.PlaySpaceController.FoodCards != null 
                && EvoManager.Instance.PlaySpaceController.FoodCards.Count > 0)
            {
                _foodCardLine = new EvoHistory.EvoHistoryFoodCardLine();
                _foodCardLine.Round = _currentRoundIndex + 1;
                
                // Sums the food value of every revealed card. For example, cards worth 3, -1 and 2
                // give a change of 4. The total is read from the watering hole at the moment of
                // the event.
                int foodChange = 0;
                for (int i = 0; i < EvoManager.Instance.EvoAPI.Players.Count; i++)
                {
                    foodChange += EvoManager.Instance.PlaySpaceController.FoodCards[i].card.FoodValue;
                    AddFoodCardRevealData(_foodCardLine, i, 
                        EvoManager.Instance.PlaySpaceController.FoodCards[i].card.CardType,
                        EvoManager.Instance.PlaySpaceController.FoodCards[i].card.FoodValue);
                }

                _foodCardLine.FoodCardRoundInfo.FoodChangeInWH = foodChange;
                _foodCardLine.FoodCardRoundInfo.TotalFoodInWH = EvoManager.Instance.EvoAPI.WateringHole.GetFood();
                AddLineToHistoryView(_foodCardLine);
            }
        }
        
        public void OnGameEnd()
        {
        }
        
        // When the onSpeciesExtinct event happens, store the species in the extinction lists 
        public void OnSpeciesExtinct(List<SpeciesExtinctionInfo> speciesExtinctionInfo)
        {
            // Extinctions of type Undo are ignored. Every other extinct species is snapshotted
            // now, while it still holds its traits, population and body size, into its owner's
            // list on the current feeding line.
            for (int i = 0; i < speciesExtinctionInfo.Count; i++)
            {
                if (speciesExtinctionInfo[i].ExtinctionType != ExtinctionType.Undo)
                {
                    _feedingLine.GetPlayerSpeciesSnapshots(speciesExtinctionInfo[i].Player.PlayerNum)
                        .Add(GenerateSnapshot(speciesExtinctionInfo[i].Species));
                }
            }
        }

        /// <summary>
        /// Each species that went extinct through starvation is snapshotted into the same
        /// per-player lists as other extinctions. Entries here are not filtered by extinction type.
        /// </summary>
        private void OnPlayerStarvation(List<PlayerStarvationInfo> playerStarvationInfo)
        {
            for (int i = 0; i < playerStarvationInfo.Count; i++)
            {
                for (int j = 0; j < playerStarvationInfo[i].ExtinctSpeciesList.Count; j++)
                {
                    _feedingLine.GetPlayerSpeciesSnapshots(playerStarvationInfo[i].ExtinctSpeciesList[j].Player.PlayerNum)
                        .Add(GenerateSnapshot(playerStarvationInfo[i].ExtinctSpeciesList[j].Species));
                }
            }
        }

        // Adds the player's species to the snapshot list at the end of the trait play phase 
        public void StoreSpeciesSnapshotsTraitPlay(EvoHistory.EvoHistoryTraitPlayLine line, IPlayer player)
        {
            // Each call appends one value per list, so these lists line up with player numbers
            // only because AddTraitPlayData calls this in player index order. A missing statistic
            // is stored as -1.
            line.TraitPlayInfo.Populations.Add(GetStatValue(EvoStat.PlayerGainedPopulation, _currentRoundIndex, player.PlayerNum));
            line.TraitPlayInfo.BodySizes.Add(GetStatValue(EvoStat.PlayerGainedBodySize, _currentRoundIndex, player.PlayerNum));
            line.TraitPlayInfo.Species.Add(GetStatValue(EvoStat.PlayerGainedSpecies, _currentRoundIndex, player.PlayerNum));

            // Records every species the player currently has, in the order of AllSpecies.
            for (int j = 0; j < player.AllSpecies.Count; j++)
            {
                ISpecies currentSpecies = player.AllSpecies[j];
                line.GetPlayerSnapshots(player.PlayerNum).Add(GenerateSnapshot(currentSpecies));
            }
        }
        
        /// <summary>
        /// Walks every CardType value and skips those that CardTypeToEvoStat maps to Null. Each
        /// remaining trait is added once per play counted in the round's stats. For example, a
        /// Horns count of 2 adds "Horns" twice; a count of 0 or -1 adds nothing. Names come from
        /// the enum's ToString.
        /// </summary>
        private void StoreTraitsAdded(EvoHistory.EvoHistoryTraitPlayLine line, IPlayer player)
        {
            foreach (CardType type in Enum.GetValues(typeof(CardType)))
            {
                EvoStat stat = CardTypeToEvoStat(type);
                if (stat != EvoStat.Null)
                {
                    int numTraitsAdded = GetStatValue(stat, _currentRoundIndex, player.PlayerNum);
                    if (numTraitsAdded > 0)
                    {
                        for (int k = 0; k < numTraitsAdded; k++)
                        {
                            line.GetPlayerTraits(player.PlayerNum).Add(type.ToString());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Traits are stored as the int values of their CardType, in the species' trait order. A
        /// null trait becomes Empty, and a trait name StringToCardType does not recognise throws.
        /// </summary>
        private SpeciesSnapshot GenerateSnapshot(ISpecies species)
        {
            SpeciesSnapshot snapshot = new SpeciesSnapshot(species.Traits.Count);
     
            for (int i = 0; i < species.Traits.Count; i++)
            {
                snapshot.Traits[i] = (int)CardToCardType(species.Traits[i]);
            }
            snapshot.Population = species.Population;
            snapshot.BodySize = species.BodySize;

            return snapshot;
        }
        
        /// <summary>
        /// Each player's total food is the sum of three statistics. For example, 2 from omnivores,
        /// 3 from regular attacks and 0 from intelligent attacks give 5. With no statistics
        /// available, each term is -1 and the total is -3. Player number i is used both for the
        /// stats lookup and for the Players index.
        /// </summary>
        public void StoreSpeciesSnapshotsFeeding()
        {
            _feedingLine.FeedingRoundInfo.Round = _currentRoundIndex + 1;
            
            for (int i = 0; i < EvoManager.Instance.EvoAPI.Players.Count; i++)
            {
                int totalFood = GetStatValue(EvoStat.PlayerGainedTotalFoodFromOmnivores, _currentRoundIndex, i) +
                                GetStatValue(EvoStat.PlayerGainedFoodFromRegularCarnivoreAttacks, _currentRoundIndex, i) +
                                GetStatValue(EvoStat.PlayerGainedFoodFromIntelligentCarnivoreAttacks, _currentRoundIndex, i);

                AddFeedingData(_feedingLine, i, totalFood, 
                    GetStatValue(EvoStat.PlayerStarvedPopulation, _currentRoundIndex, i),
                    GetStatValue(EvoStat.PlayerLostPopulationToCarnivore, _currentRoundIndex, i));
            }

            // This posts whatever snapshots were added to the feeding line since the last FEEDING
            // phase.
            AddLineToHistoryView(_feedingLine);
        }

        private void SetupFeedingLine()
        {
            _feedingLine = new EvoHistory.EvoHistoryFeedingLine();
        }

        // Logs out everything in the recorded array 
        private void LogOutRecordedStats()
        {
            for (int i = 0; i < EvoManager.Instance.PlaySpaceController.UIController.PlaySpaceChat.HistoryView.DataSource.Count; i++)
            {
                var line = EvoManager.Instance.PlaySpaceController.UIController.PlaySpaceChat.HistoryView.DataSource[i];
                if (line is EvoHistory.EvoHistoryTraitPlayLine)
                {
                    LogOutTraitPlayLine(line as EvoHistory.EvoHistoryTraitPlayLine);
                }
                else if (line is EvoHistory.EvoHistoryFoodCardLine)
                {
                    LogOutFoodCardLine(line as EvoHistory.EvoHistoryFoodCardLine);
                }
                else if (line is EvoHistory.EvoHistoryFeedingLine)
                {
                    LogOutFeedingLine(line as EvoHistory.EvoHistoryFeedingLine);
                }
            }
        }

        private void LogOutTraitPlayLine(EvoHistory.EvoHistoryTraitPlayLine line)
        {
            string debug = "Round : " + line.TraitPlayInfo.Round;
            // Indexes the per-player lists up to PlayerNames.Count, so each of those lists must
            // hold at least that many entries or the indexer throws.
            for (int i = 0; i < line.PlayerNames.Count; i++)
            {
                debug += "\n Player " + i + " Traits : ";
                
                List<string> traits = line.GetPlayerTraits(i);
                for (int j = 0; j < traits.Count; j++)
                {
                    debug += traits[j] + " ";
                }
                
                debug += "\n Player " + i + " Population : " + line.TraitPlayInfo.Populations[i];
                debug += "\n Player " + i + " Bodysize : " + line.TraitPlayInfo.BodySizes[i];
                debug += "\n Player " + i + " New species : " + line.TraitPlayInfo.Species[i];
            }
            
            Debug.Log(debug);
        }
        
        private void LogOutFoodCardLine(EvoHistory.EvoHistoryFoodCardLine line)
        {
            string debug = string.Empty;
            debug += "Total Food In WH : " + line.FoodCardRoundInfo.TotalFoodInWH;
            debug += "Food Added/Removed WH : " + line.FoodCardRoundInfo.FoodChangeInWH;
            // FoodCardTypes and FoodCardValues are indexed by the same position as PlayerNames,
            // which holds because AddFoodCardRevealData appends all three together.
            for (int i = 0; i < line.PlayerNames.Count; i++)
            {
                debug += "\n Player " + i + " Food Value : " + line.FoodCardRoundInfo.FoodCardValues[i];
                debug += "\n Player " + i + " Food Card Type : " + line.FoodCardRoundInfo.FoodCardTypes[i];
            }
            
            Debug.Log(debug);
        }
        
        private void LogOutFeedingLine(EvoHistory.EvoHistoryFeedingLine line)
        {
            string debug = string.Empty;
            // FoodCollected, PopulationStarved and PopulationLostToCarnivores are appended
            // together in AddFeedingData, one entry per player.
            for (int i = 0; i < line.PlayerNames.Count; i++)
            {
                debug += "\n Player " + i + " Total food : " + line.FeedingRoundInfo.FoodCollected[i];
                debug += "\n Player " + i + " Pop Starved : " + line.FeedingRoundInfo.PopulationStarved[i];
                debug += "\n Player " + i + " Pop loss Carnivore : " + line.FeedingRoundInfo.PopulationLostToCarnivores[i];
            }
            
            Debug.Log(debug);
        }

        // Get stats for the round from the stats library
        private int GetStatValue(EvoStat stat, int roundIndex, int playerNum)
        {
            if (_gameStatistics != null)
            {
                _currentRoundStats = _gameStatistics.GetLoggedStatsForRound(roundIndex);
                if (_currentRoundStats != null)
                {
                    return _currentRoundStats[playerNum][stat];
                }
            }

            return -1;
        }

        /// <summary>
        /// On reload, the duplicate check and the save are both skipped, because those lines
        /// already come from the save. Otherwise a line is appended only if the save has no equal
        /// or later round of its kind. A vertical position of 0 scrolls the view to the bottom so
        /// the newest line is visible.
        /// </summary>
        public void AddLineToHistoryView(EvoHistory.EvoHistoryLine line, bool isReload = false)
        {
            // avoids adding duplicate lines caused by event being called multiple times
            bool lineAlreadyAdded = !isReload && LineForRoundAlreadyAdded(line);

            if (!lineAlreadyAdded)
            {
                EvoManager.Instance.PlaySpaceController.UIController.PlaySpaceChat.HistoryView.DataSource.Add(line);
                EvoManager.Instance.PlaySpaceController.UIController.PlaySpaceChat.HistoryView.ScrollRect.verticalNormalizedPosition = 0;

                // Only single-player lines are written to the save. In other modes, _historySave
                // holds only what was loaded at startup, so duplicate checks compare against that.
                if (!isReload && EvoManager.Instance.EvoAPI.IsSinglePlayer())
                {
                    AddLineToHistorySaveFile(line);
                }
            }
        }

        // Used to avoid adding duplicate lines 
        private bool LineForRoundAlreadyAdded(EvoHistory.EvoHistoryLine line)
        {
            int lineRound = -1;
            if (line.LineType == EvoHistory.EvoHistoryLineType.TraitPlay)
            {
                lineRound = ((EvoHistory.EvoHistoryTraitPlayLine)line).TraitPlayInfo.Round;
                if (_historySave.TraitPlayRounds.Count > 0)
                {
                    return _historySave.GetMostRecentTraitPlayRound() >= lineRound;
                }
            }
            else if (line.LineType == EvoHistory.EvoHistoryLineType.FoodCard)
            {
                lineRound = ((EvoHistory.EvoHistoryFoodCardLine)line).Round;
                if (_historySave.FeedingRounds.Count > 0)
                {
                    return _historySave.GetMostRecentFoodCardRound() >= lineRound;
                }
            }
            else if (line.LineType == EvoHistory.EvoHistoryLineType.Feeding)
            {
                lineRound = ((EvoHistory.EvoHistoryFeedingLine)line).FeedingRoundInfo.Round;
                if (_historySave.FeedingRounds.Count > 0)
                {
                    return _historySave.GetMostRecentFeedingRound() >= lineRound;
                }
            }

            return false;
        }
        
        // Functions to populate the lines
        // Traits
        public void AddTraitPlayData()
        {
            _traitPlayLine = new EvoHistory.EvoHistoryTraitPlayLine();
            _traitPlayLine.TraitPlayInfo.Round = _currentRoundIndex + 1;
            
            _traitPlayLine.LocalPlayer = EvoManager.Instance.LocalPlayerIndex;
            _traitPlayLine.TraitPlayInfo.StartingPlayer = EvoManager.Instance.EvoAPI.StartingPlayer;

            for (int i = 0; i < EvoManager.Instance.TotalPlayers; i++)
            {
                IPlayer player = EvoManager.Instance.EvoAPI.Players[i];
                StoreSpeciesSnapshotsTraitPlay(_traitPlayLine, player);
                StoreTraitsAdded(_traitPlayLine, player);
                AddTraitPlayData(_traitPlayLine, i);
            }
            
            AddLineToHistoryView(_traitPlayLine);
        }
        
        /// <summary>
        /// Rebuilds per-player identity on a loaded trait line, in the order of the saved players
        /// list.
        /// </summary>
        private void AddTraitPlayDataOnReload(EvoHistory.EvoHistoryTraitPlayLine line, List<PlayerState> players)
        {
            for (int i = 0; i < players.Count; i++)
            {
                AddTraitPlayDataOnReload(line, players[i]);
            }
        }

        /// <summary>
        /// PlayerType is compared to the literal "AI". For AI players, the difficulty and
        /// personality strings are parsed with Enum.Parse, which throws on names the enums lack.
        /// Human players get Beginner and Balanced placeholders so the per-player lists stay
        /// aligned.
        /// </summary>
        public void AddTraitPlayDataOnReload(EvoHistory.EvoHistoryTraitPlayLine line, PlayerState playerState)
        {
            line.PlayerNames.Add(playerState.Name);
            line.PlayerAI.Add(playerState.Type == "AI");
            
            if (playerState.Type == "AI")
            {
                AIDifficulty difficulty = (AIDifficulty)Enum.Parse(typeof(AIDifficulty), playerState.Difficulty);
                AIPersonality personality = (AIPersonality)Enum.Parse(typeof(AIPersonality), playerState.Personality);
                line.AIDifficulties.Add(difficulty);
                line.AIPersonalities.Add(personality);
            }
            else
            {
                line.AIDifficulties.Add(AIDifficulty.Beginner);
                line.AIPersonalities.Add(AIPersonality.Balanced);
            }

            line.PlayerAvatars = _playerAvatars;
            line.PlayerColors = _playerColors;

            line.LocalPlayer = EvoManager.Instance.LocalPlayerIndex;
        }

        /// <summary>
        /// The live counterpart of the reload helper. It reads identity from the game's player
        /// object and casts AI players to AIPlayer to get their difficulty and personality.
        /// </summary>
        public void AddTraitPlayData(EvoHistory.EvoHistoryTraitPlayLine line, int playerNum)
        {
            IPlayer player = EvoManager.Instance.EvoAPI.Players[playerNum];

            line.PlayerNames.Add(player.PlayerName);
            line.PlayerAI.Add(player.IsAI());
            
            if (player.IsAI())
            {
                AIPlayer aiPlayer = (AIPlayer) player;
                line.AIDifficulties.Add(aiPlayer.Difficulty);
                line.AIPersonalities.Add(aiPlayer.Personality);

            }
            else
            {
                line.AIDifficulties.Add(AIDifficulty.Beginner);
                line.AIPersonalities.Add(AIPersonality.Balanced);
            }
            
            line.PlayerAvatars = _playerAvatars;
            line.PlayerColors = _playerColors;
            
            line.LocalPlayer = EvoManager.Instance.LocalPlayerIndex;
            line.TraitPlayInfo.StartingPlayer = EvoManager.Instance.EvoAPI.StartingPlayer;
        }
        
        // Food Cards
        private void AddFoodCardRevealData(EvoHistory.EvoHistoryFoodCardLine line, int playerNum, string foodCard, int foodCardValue)
        {
            IPlayer player = EvoManager.Instance.EvoAPI.Players[playerNum];

            line.PlayerNames.Add(player.PlayerName);
            line.PlayerAI.Add(player.IsAI());
            
            if (player.IsAI())
            {
                AIPlayer aiPlayer = (AIPlayer) player;
                line.AIDifficulties.Add(aiPlayer.Difficulty);
                line.AIPersonalities.Add(aiPlayer.Personality);

            }
            else
            {
                line.AIDifficulties.Add(AIDifficulty.Advanced);
                line.AIPersonalities.Add(AIPersonality.Balanced);
            }
            
            line.PlayerAvatars = _playerAvatars;
            line.PlayerColors = _playerColors;

            line.FoodCardRoundInfo.FoodCardTypes.Add(foodCard);
            line.FoodCardRoundInfo.FoodCardValues.Add(foodCardValue);
        }
        
        /// <summary>
        /// Rebuilds identity on a loaded food card line, one entry per saved player, in order.
        /// </summary>
        private void AddFoodCardDataOnReload(EvoHistory.EvoHistoryFoodCardLine line, List<PlayerState> players)
        {
            for (int i = 0; i < players.Count; i++)
            {
                AddFoodCardDataOnReload(line, players[i]);
            }
        }

        /// <summary>
        /// The same PlayerState parsing as AddTraitPlayDataOnReload, with Beginner and Balanced for
        /// human players.
        /// </summary>
        private void AddFoodCardDataOnReload(EvoHistory.EvoHistoryFoodCardLine line, PlayerState playerState)
        {
            line.PlayerNames.Add(playerState.Name);
            line.PlayerAI.Add(playerState.Type == "AI");
            
            if (playerState.Type == "AI")
            {
                AIDifficulty difficulty = (AIDifficulty)Enum.Parse(typeof(AIDifficulty), playerState.Difficulty);
                AIPersonality personality = (AIPersonality)Enum.Parse(typeof(AIPersonality), playerState.Personality);
                line.AIDifficulties.Add(difficulty);
                line.AIPersonalities.Add(personality);
            }
            else
            {
                line.AIDifficulties.Add(AIDifficulty.Beginner);
                line.AIPersonalities.Add(AIPersonality.Balanced);
            }

            line.PlayerAvatars = _playerAvatars;
            line.PlayerColors = _playerColors;
        }
        
        
        // Feeding
        private void AddFeedingData(EvoHistory.EvoHistoryFeedingLine line, int playerNum, int totalFood, int popStarved, int popLostToCarnivore)
        {
            IPlayer player = EvoManager.Instance.EvoAPI.Players[playerNum];

            line.PlayerNames.Add(player.PlayerName);
            line.PlayerAI.Add(player.IsAI());
            
            if (player.IsAI())
            {
                AIPlayer aiPlayer = (AIPlayer) player;
                line.AIDifficulties.Add(aiPlayer.Difficulty);
                line.AIPersonalities.Add(aiPlayer.Personality);

            }
            else
            {
                line.AIDifficulties.Add(AIDifficulty.Advanced);
                line.AIPersonalities.Add(AIPersonality.Balanced);
            }
            
            line.PlayerAvatars = _playerAvatars;
            line.PlayerColors = _playerColors;

            line.FeedingRoundInfo.FoodCollected.Add(totalFood);
            line.FeedingRoundInfo.PopulationStarved.Add(popStarved);
            line.FeedingRoundInfo.PopulationLostToCarnivores.Add(popLostToCarnivore);
            line.FeedingRoundInfo.SpeciesExtinct.Add(0);
        }
        
        /// <summary>
        /// Rebuilds identity on a loaded feeding line, one entry per saved player, in order.
        /// </summary>
        private void AddFeedingDataOnReload(EvoHistory.EvoHistoryFeedingLine line, List<PlayerState> players)
        {
            for (int i = 0; i < players.Count; i++)
            {
                AddFeedingDataOnReload(line, players[i]);
            }
        }

        /// <summary>
        /// The same PlayerState parsing as the other reload helpers, and it also sets the local
        /// player index.
        /// </summary>
        private void AddFeedingDataOnReload(EvoHistory.EvoHistoryFeedingLine line, PlayerState playerState)
        {
            line.PlayerNames.Add(playerState.Name);
            line.PlayerAI.Add(playerState.Type == "AI");
            
            if (playerState.Type == "AI")
            {
                AIDifficulty difficulty = (AIDifficulty)Enum.Parse(typeof(AIDifficulty), playerState.Difficulty);
                AIPersonality personality = (AIPersonality)Enum.Parse(typeof(AIPersonality), playerState.Personality);
                line.AIDifficulties.Add(difficulty);
                line.AIPersonalities.Add(personality);
            }
            else
            {
                line.AIDifficulties.Add(AIDifficulty.Beginner);
                line.AIPersonalities.Add(AIPersonality.Balanced);
            }

            line.PlayerAvatars = _playerAvatars;
            line.PlayerColors = _playerColors;
            line.LocalPlayer = EvoManager.Instance.LocalPlayerIndex;
        }

        // Helper functions
        public static CardType StringToCardType(string card)
        {
            if (card == string.Empty)
            {
                return CardType.Empty;
            }
            
            switch (card)
            {
                case "Ambush":
                    return CardType.Ambush;
                case "Burrowing":
                    return CardType.Burrowing;
                case "Carnivore":
                    return CardType.Carnivore;
                case "Climbing":
                    return CardType.Climbing;
                case "CoOperation":
                    return CardType.CoOperation;
                case "DefensiveHerding":
                    return CardType.DefensiveHerding;
                case "FatTissue":
                    return CardType.FatTissue;
                case "Fertile":
                    return CardType.Fertile;
                case "Foraging":
                    return CardType.Foraging;
                case "HardShell":
                    return CardType.HardShell;
                case "Horns":
                    return CardType.Horns;
                case "Intelligence":
                    return CardType.Intelligence;
                case "LongNeck":
                    return CardType.LongNeck;
                case "PackHunting":
                    return CardType.PackHunting;
                case "Scavenger":
                    return CardType.Scavenger;
                case "Symbiosis":
                    return CardType.Symbiosis;
                case "WarningCall":
                    return CardType.WarningCall;
                case "Insectivore":
                    return CardType.Insectivore;
                case "Trampling":
                    return CardType.Trampling;
                case "Timid":
                    return CardType.Timid;
            }
            
            throw new Exception("No other traits");
        }
        
        /// <summary>
        /// A null card maps to Empty; otherwise the card's CardType string goes through
        /// StringToCardType.
        /// </summary>
        public static CardType CardToCardType(Card card)
        {
            if (card == null)
            {
                return CardType.Empty;
            }
            
            return StringToCardType(card.CardType);
        }
        
        /// <summary>
        /// Empty and any value not listed map to the empty string. Hidden maps to "Hidden", which
        /// StringToCardType does not accept back.
        /// </summary>
        public static string CardTypeToString(CardType cardType)
        {
            switch (cardType)
            {
                case CardType.Empty:
                    return string.Empty;
                case CardType.Ambush:
                    return "Ambush";
                case CardType.Burrowing:
                    return "Burrowing";
                case CardType.Carnivore:
                    return "Carnivore";
                case CardType.Climbing:
                    return "Climbing";
                case CardType.CoOperation:
                    return "CoOperation";
                case CardType.DefensiveHerding:
                    return "DefensiveHerding";
                case CardType.FatTissue:
                    return "FatTissue";
                case CardType.Fertile:
                    return "Fertile";
                case CardType.Foraging:
                    return "Foraging";
                case CardType.HardShell:
                    return "HardShell";
                case CardType.Horns:
                    return "Horns";
                case CardType.Insectivore:
                    return "Insectivore";
                case CardType.Intelligence:
                    return "Intelligence";
                case CardType.LongNeck:
                    return "LongNeck";
                case CardType.PackHunting:
                    return "PackHunting";
                case CardType.Scavenger:
                    return "Scavenger";
                case CardType.Symbiosis:
                    return "Symbiosis";
                case CardType.Timid:
                    return "Timid";
                case CardType.Trampling:
                    return "Trampling";
                case CardType.WarningCall:
                    return "WarningCall";
                case CardType.Hidden:
                    return "Hidden";
                    
            }
            
            return string.Empty;
        }

        /// <summary>
        /// Insectivore, Timid and Trampling map to Null, as do Empty, Hidden and any value not
        /// listed. StoreTraitsAdded skips Null, so those traits never appear in trait lists.
        /// </summary>
        public static EvoStat CardTypeToEvoStat(CardType cardType)
        {
            switch (cardType)
            {
                case CardType.Ambush:
                    return EvoStat.PlayerPlayedAmbush;
                case CardType.Burrowing:
                    return EvoStat.PlayerPlayedBurrowing;
                case CardType.Carnivore:
                    return EvoStat.PlayerPlayedCarnivore;
                case CardType.Climbing:
                    return EvoStat.PlayerPlayedClimbing;
                case CardType.CoOperation:
                    return EvoStat.PlayerPlayedCooperation;
                case CardType.DefensiveHerding:
                    return EvoStat.PlayerPlayedDefensiveHerding;
                case CardType.FatTissue:
                    return EvoStat.PlayerPlayedFatTissue;
                case CardType.Fertile:
                    return EvoStat.PlayerPlayedFertile;
                case CardType.Foraging:
                    return EvoStat.PlayerPlayedForaging;
                case CardType.HardShell:
                    return EvoStat.PlayerPlayedHardShell;
                case CardType.Horns:
                    return EvoStat.PlayerPlayedHorns;
                case CardType.Insectivore:
                    return EvoStat.Null;
                case CardType.Intelligence:
                    return EvoStat.PlayerPlayedIntelligence;
                case CardType.LongNeck:
                    return EvoStat.PlayerPlayedLongNeck;
                case CardType.PackHunting:
                    return EvoStat.PlayerPlayedPackHunting;
                case CardType.Scavenger:
                    return EvoStat.PlayerPlayedScavenger;
                case CardType.Symbiosis:
                    return EvoStat.PlayerPlayedSymbiosis;
                case CardType.Timid:
                    return EvoStat.Null;
                case CardType.Trampling:
                    return EvoStat.Null;
                case CardType.WarningCall:
                    return EvoStat.PlayerPlayedWarningCall;
                
            }
            
            return EvoStat.Null;
        }
        
        
        // Iconography/Images
        public string GetSpriteIconRichText(string icon)
        {
            return "<sprite=\"history_icons_spritesheet\" name=\"" + icon + "\">";
        }
        
        // History File Functions 
        private void AddLineToHistorySaveFile(EvoHistory.EvoHistoryLine line)
        {
            _historySave.AddLine(line);
            string historyString = JsonUtility.ToJson(_historySave);
            PlatformManager.Instance.SavedHistory = historyString;
        }

        /// <summary>
        /// Replays saved lines on the assumption that each round holds exactly three lines in the
        /// order trait play, food card, feeding. Counting i from 1, a remainder of 1 is trait play,
        /// 2 is food card and 0 is feeding, which also ends the round. For example, 7 lines give
        /// two full rounds plus the trait line of round index 2, leaving round at 2. Lines are
        /// added with isReload true, so they are neither checked for duplicates nor saved again.
        /// </summary>
        private void LoadHistoryFile(List<PlayerState> players, string historySaveString)
        {
            // An empty string keeps the default empty save.
            if (string.IsNullOrEmpty(historySaveString))
            {
                return;
            }

            // Replacing the save means later duplicate checks compare against the rounds loaded
            // here.
            _historySave = JsonUtility.FromJson<EvoHistorySave>(historySaveString);
            int round = 0;
            for (int i = 1; i <= _historySave.LinesCount(); i++)
            {
                int mod = i % 3;
                
                if (mod == 1)
                {
                    _traitPlayLine = _historySave.GetNewTraitPlayLine(round);
                    AddTraitPlayDataOnReload(_traitPlayLine, players);
                    AddLineToHistoryView(_traitPlayLine, true);
                }
                
                else if (mod == 2)
                {
                    _foodCardLine = _historySave.GetNewFoodCardLine(round);
                    AddFoodCardDataOnReload(_foodCardLine, players);
                    AddLineToHistoryView(_foodCardLine, true);
                }

                else if (mod == 0)
                {
                    _feedingLine = _historySave.GetNewFeedingLine(round);
                    AddFeedingDataOnReload(_feedingLine, players);
                    AddLineToHistoryView(_feedingLine, true);
                    round++;
                }
            }

            // Holds the number of complete rounds replayed; the next ROUND_START overwrites it
            // from the API.
            _currentRoundIndex = round;
        }
        
        /// <summary>
        /// Removes each handler added in InitializeLog; until this runs, the API keeps invoking
        /// them.
        /// </summary>
        public void DisableEvents()
        {
            EvoManager.Instance.EvoAPI.onPhaseChange -= OnPhaseChange;
            EvoManager.Instance.EvoAPI.onFoodCardsRevealed -= OnFoodCardsRevealedEvent;
            EvoManager.Instance.EvoAPI.onGameEnd -= OnGameEnd;
            EvoManager.Instance.EvoAPI.onSpeciesExtinct -= OnSpeciesExtinct;
            EvoManager.Instance.EvoAPI.onPlayerStarvationEvent -= OnPlayerStarvation;
        }
    }
}
