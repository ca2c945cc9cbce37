/*
 * Collects per-player gameplay statistics for one game by listening to game API events, keeping a
 * running total table per player plus a separate table for each round, and sends summary analytics
 * events when the game ends. The constructor seeds the totals from the start state; RegisterEvents
 * attaches the handlers and DisableEvents detaches the same set, so the two calls must be paired.
 * Phase changes advance the round counter, create per-round tables and time each phase, while
 * gameplay handlers add counts into both tables. At game end it logs timing, AI comparison and top
 * trait combo events, and public query methods read the running totals.
 */
using System;
using System.Collections.Generic;
using Core.API;
using CardType = Database.Gameplay;
using Evo;
using EvoLogger;
using UnityEngine;

/// <summary>
/// Keys of every statistics table. Each table is filled by iterating Enum.GetValues, so a member
/// added here automatically gets a zeroed entry in every per-player and per-round table.
/// </summary>
public enum EvoStat
{
    /// <summary>
    /// First member, value 0; it gets a table entry like the others.
    /// </summary>
    Null,
    PlayerGainedTotalCards,
    PlayerPlayedFood,
    PlayerGainedPlantFood,
    PlayerGainedMeatFood,
    PlayerGainedSpecies,
    PlayerLostSpeciesToStarvation,
    PlayerLostSpeciesToCarnivore,
    PlayerLostSpecies,
    PlayerTotalScore,
    PlayerTraitScore,
    PlayerPopulationScore,
    PlayerGainedPopulation,
    PlayerLostPopulation,
    PlayerLostPopulationToStarvation,
    PlayerLostPopulationToCarnivore,
    PlayerLostPopulationToHorns,
    PlayerStarvedPopulation,
    PlayerGainedBodySize,
    PlayerPlayedAmbush,
    PlayerPlayedBurrowing,
    PlayerPlayedCarnivore,
    PlayerPlayedClimbing,
    PlayerPlayedCooperation,
    PlayerPlayedDefensiveHerding,
    PlayerPlayedFatTissue,
    PlayerPlayedFertile,
    PlayerPlayedForaging,
    PlayerPlayedHardShell,
    PlayerPlayedHorns,
    PlayerPlayedIntelligence,
    PlayerPlayedLongNeck,
    PlayerPlayedPackHunting,
    PlayerPlayedScavenger,
    PlayerPlayedSymbiosis,
    PlayerPlayedWarningCall,
    PlayerGainedFoodFromWateringHole,
    PlayerGainedTotalFoodFromOmnivores,
    PlayerGainedFoodFromRegularCarnivoreAttacks,
    PlayerGainedFoodFromIntelligentCarnivoreAttacks,
    PlayerGainedFoodFromLongNeck,
    PlayerGainedFoodFromCoOperation,
    PlayerGainedFoodFromCarnivoreCoOperation,
    PlayerGainedFoodFromScavenger,
    PlayerGainedFoodFromIntelligence,
    PlayerGainedFoodFromForaging,

    PlayerGainedPackHuntingAttack,
    PlayerDiscardedCardsForIntelligentAttacks
}

public class EvoStatistics
{
    /// <summary>
    /// Overwritten with Time.time in the constructor; used at game end to compute the total game
    /// duration.
    /// </summary>
    private float _gameStartTime = -10f;
    /// <summary>
    /// Time.time at which the current timed phase began; reset at each FOOD_CARD, TRAIT_PLAY and
    /// FEEDING change.
    /// </summary>
    private float _phaseStartTime = -10f;
    /// <summary>
    /// Current round number; per-round writes go to _roundStats[_round - 1], so while it is 0 only
    /// the running totals change.
    /// </summary>
    private int _round;
    /// <summary>
    /// Accumulated seconds spent in the feeding phase across all rounds; divided by _round at game
    /// end to log an average.
    /// </summary>
    private float _timeFeeding;
    private float _timeFoodCard;
    private float _timeTraitPlay;
    /// <summary>
    /// Running totals, one dictionary per player indexed by player number, each holding an entry
    /// for every EvoStat.
    /// </summary>
    private List<Dictionary<EvoStat, int>> _loggedStats = new List<Dictionary<EvoStat, int>>();
    /// <summary>
    /// Per-round statistics: the outer list is indexed by round minus one, the inner list by player
    /// number.
    /// </summary>
    private List<List<Dictionary<EvoStat, int>>> _roundStats = new List<List<Dictionary<EvoStat, int>>>();
    /// <summary>
    /// Per-player species scoring data, indexed the same way as _loggedStats; fed from species food
    /// events and read at game end to find the top scoring trait combo.
    /// </summary>
    private List<SpeciesScoreData> _speciesScoreDataList = new List<SpeciesScoreData>();
    private Dictionary<Core.API.CardType, int> _favoriteTraits = new Dictionary<Core.API.CardType, int>();
    /// <summary>
    /// Reused buffer filled by the game API when the winner is looked up.
    /// </summary>
    private List<IPlayer> _gameEndLeaderboard = new List<IPlayer>();
    /// <summary>
    /// Receives forwarded move events and the phase changes when no play space controller exists,
    /// and is told when the game ends.
    /// </summary>
    PlayerMovesHistory _playerMovesHistory;

    /// <summary>
    /// Builds one zeroed table and one species score record per player, in player order, so
    /// startState.Players must hold at least TotalPlayers entries. Also logs a "gameStarted"
    /// analytics event with the app version and operating system.
    /// </summary>
    public EvoStatistics(GameState startState)
    {
        _gameStartTime = Time.time;
        _playerMovesHistory = new PlayerMovesHistory();
        EvoAnalytics.LogCustomEvent("gameStarted", new Dictionary<string, object>
        {
            {"version", Application.version}, {"os", SystemInfo.operatingSystem}, {"mode", "singleplayer"},
        });

        // Loop index i equals the position in _loggedStats, which is later indexed by PlayerNum;
        // the two line up when players are numbered by their position.
        for (var i = 0; i < startState.TotalPlayers; i++)
        {
            var newDict = new Dictionary<EvoStat, int>();
            foreach (EvoStat stat in Enum.GetValues(typeof(EvoStat)))
            {
                newDict.Add(stat, 0);
            }

            _loggedStats.Add(newDict);
            _speciesScoreDataList.Add(new SpeciesScoreData());

            // Starting plant and meat food counts as gained food, so a player that begins with 2
            // plant food starts with PlayerGainedPlantFood at 2.
            _loggedStats[i][EvoStat.PlayerGainedPlantFood] = startState.Players[i].PlantFood;
            _loggedStats[i][EvoStat.PlayerGainedMeatFood] = startState.Players[i].MeatFood;
        }
    }

    /// <summary>
    /// Subscribes every handler in this class to the game API singleton. Subscribing twice adds
    /// each delegate twice, so each event would then be counted twice; DisableEvents must remove
    /// exactly this set.
    /// </summary>
    public void RegisterEvents()
    {
        EvoManager.Instance.EvoAPI.onPhaseChange += OnPhaseChange;
        EvoManager.Instance.EvoAPI.mpOnPlayFoodCard += MPOnPlayFoodCard;
        EvoManager.Instance.EvoAPI.mpOnTraitPlayAction += MPOnTraitPlayAction;
        EvoManager.Instance.EvoAPI.mpOnUndoTraitPlayAction += MPOnUndoTraitPlayAction;
        EvoManager.Instance.EvoAPI.mpOnEndTraitPlayTurn += MPOnEndTraitsPlayTurn;
        EvoManager.Instance.EvoAPI.mpOnEatWateringHole += MPOnEatWateringHole;
        EvoManager.Instance.EvoAPI.mpOnEatCarnivore += MPOnEatCarnivore;
        EvoManager.Instance.EvoAPI.mpOnIntelligenceDiscard += MPOnIntelligenceDiscard;
        EvoManager.Instance.EvoAPI.mpOnSkipFeedingTurn += MPOnSkipFeedingTurn;

        EvoManager.Instance.EvoAPI.onSpeciesFoodEvent += OnSpeciesFoodEvent;
        EvoManager.Instance.EvoAPI.onDealCardToPlayer += OnDealCardToPlayer;
        EvoManager.Instance.EvoAPI.onFoodCardDiscard += OnFoodCardDiscard;
        EvoManager.Instance.EvoAPI.onAddTrait += OnAddTrait;
        EvoManager.Instance.EvoAPI.onRemoveTrait += OnRemoveTrait;
        EvoManager.Instance.EvoAPI.onAddBodySize += OnAddBodySize;
        EvoManager.Instance.EvoAPI.onRemoveBodySize += OnRemoveBodySize;
        EvoManager.Instance.EvoAPI.onAddPopulation += OnAddPopulation;
        EvoManager.Instance.EvoAPI.onRemovePopulation += OnRemovePopulation;
        EvoManager.Instance.EvoAPI.onPlayerStarvationEvent += OnPlayerStarvation;
        EvoManager.Instance.EvoAPI.onNewSpecies += OnNewSpecies;
        EvoManager.Instance.EvoAPI.onSpeciesExtinct += OnSpeciesExtinct;
        EvoManager.Instance.EvoAPI.onGameEnd += OnGameEndEvent;
    }

    /// <summary>
    /// Removes the handlers added by RegisterEvents; keep the two lists identical when adding or
    /// removing an event.
    /// </summary>
    public void DisableEvents()
    {
        EvoManager.Instance.EvoAPI.onPhaseChange -= OnPhaseChange;
        EvoManager.Instance.EvoAPI.mpOnPlayFoodCard -= MPOnPlayFoodCard;
        EvoManager.Instance.EvoAPI.mpOnTraitPlayAction -= MPOnTraitPlayAction;
        EvoManager.Instance.EvoAPI.mpOnUndoTraitPlayAction -= MPOnUndoTraitPlayAction;
        EvoManager.Instance.EvoAPI.mpOnEndTraitPlayTurn -= MPOnEndTraitsPlayTurn;
        EvoManager.Instance.EvoAPI.mpOnEatWateringHole -= MPOnEatWateringHole;
        EvoManager.Instance.EvoAPI.mpOnEatCarnivore -= MPOnEatCarnivore;
        EvoManager.Instance.EvoAPI.mpOnIntelligenceDiscard -= MPOnIntelligenceDiscard;
        EvoManager.Instance.EvoAPI.mpOnSkipFeedingTurn -= MPOnSkipFeedingTurn;

        EvoManager.Instance.EvoAPI.onSpeciesFoodEvent -= OnSpeciesFoodEvent;
        EvoManager.Instance.EvoAPI.onDealCardToPlayer -= OnDealCardToPlayer;
        EvoManager.Instance.EvoAPI.onFoodCardDiscard -= OnFoodCardDiscard;
        EvoManager.Instance.EvoAPI.onAddTrait -= OnAddTrait;
        EvoManager.Instance.EvoAPI.onRemoveTrait -= OnRemoveTrait;
        EvoManager.Instance.EvoAPI.onAddBodySize -= OnAddBodySize;
        EvoManager.Instance.EvoAPI.onRemoveBodySize -= OnRemoveBodySize;
        EvoManager.Instance.EvoAPI.onAddPopulation -= OnAddPopulation;
        EvoManager.Instance.EvoAPI.onRemovePopulation -= OnRemovePopulation;
        EvoManager.Instance.EvoAPI.onPlayerStarvationEvent -= OnPlayerStarvation;
        EvoManager.Instance.EvoAPI.onNewSpecies -= OnNewSpecies;
        EvoManager.Instance.EvoAPI.onSpeciesExtinct -= OnSpeciesExtinct;
        EvoManager.Instance.EvoAPI.onGameEnd -= OnGameEndEvent;
    }

    /// <summary>
    /// Adds val to the player's running total and, when a table exists for the current round, to
    /// that round's entry too. val may be negative to reverse an earlier count. With _round 3 and
    /// three round tables present, the write lands in _roundStats[2].
    /// </summary>
    public void AddStatistic(int playerNum, EvoStat stat, int val)
    {
        _loggedStats[playerNum][stat] += val;
        // The guards skip the round write before the first round (_round 0), when fewer tables
        // exist than rounds, or when the slot is null.
        if (_round > 0 && _round - 1 < _roundStats.Count && _roundStats[_round - 1] != null)
        {
            _roundStats[_round - 1][playerNum][stat] += val;
        }
    }

    /// <summary>
    /// Same per-round write as AddStatistic but leaves the running totals untouched; used for
    /// end-of-round score snapshots.
    /// </summary>
    private void AddStatisticOnlyForRound(int playerNum, EvoStat stat, int val)
    {
        if (_round > 0 && _round - 1 < _roundStats.Count && _roundStats[_round - 1] != null)
        {
            _roundStats[_round - 1][playerNum][stat] += val;
        }
    }

    /// <summary>
    /// Maps a trait card string to its PlayerPlayed counter. Unknown strings throw, so every trait
    /// that can be added or undone needs a case here.
    /// </summary>
    private EvoStat GetStatForTrait(string trait)
    {
        switch (trait)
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
            case CardType.WarningCall:
                return EvoStat.PlayerPlayedWarningCall;
            default:
                throw new Exception("No other traits");
        }
    }

    /// <summary>
    /// Lower-cases the first letter of the enum name, turning PlayerTotalScore into
    /// "playerTotalScore".
    /// </summary>
    private static string TranslateStatName(EvoStat stat)
    {
        var str = stat.ToString();
        return str.Substring(0, 1).ToLowerInvariant() + str.Substring(1);
    }


    #region game start

    /// <summary>
    /// Each MP handler forwards its event to the moves history only when the play space controller
    /// is null; otherwise the event is ignored here.
    /// </summary>
    private void MPOnPlayFoodCard(IPlayer player, int foodCardIndex)
    {
        if (EvoManager.Instance.PlaySpaceController == null)
            _playerMovesHistory.MPOnPlayFoodCard(player, foodCardIndex);
    }

    private void MPOnTraitPlayAction(IPlayer player, TraitAction traitAction)
    {
        if (EvoManager.Instance.PlaySpaceController == null)
            _playerMovesHistory.MPOnTraitPlayAction(player, traitAction);
    }

    private void MPOnUndoTraitPlayAction(IPlayer player)
    {
        if (EvoManager.Instance.PlaySpaceController == null)
            _playerMovesHistory.MPOnUndoTraitPlayAction(player);
    }

    private void MPOnEndTraitsPlayTurn(IPlayer player)
    {
        if (EvoManager.Instance.PlaySpaceController == null)
            _playerMovesHistory.MPOnEndTraitsPlayTurn(player);
    }

    /// <summary>
    /// The auto-feed flag is not passed on to the moves history.
    /// </summary>
    private void MPOnEatWateringHole(IPlayer player, int speciesIndex, bool isAutoFeed)
    {
        if (EvoManager.Instance.PlaySpaceController == null)
            _playerMovesHistory.MPOnEatWateringHole(player, speciesIndex);
    }

    private void MPOnEatCarnivore(IPlayer attackerPlayer, IPlayer preyPlayer, int attackerIndex, int preyIndex)
    {
        if (EvoManager.Instance.PlaySpaceController == null)
            _playerMovesHistory.MPOnEatCarnivore(attackerPlayer, preyPlayer, attackerIndex, preyIndex);
    }

    private void MPOnIntelligenceDiscard(IPlayer player, int speciesIndex, int discardedCardIndex)
    {
        if (EvoManager.Instance.PlaySpaceController == null)
            _playerMovesHistory.MPOnIntelligenceDiscard(player, speciesIndex, discardedCardIndex);
    }

    private void MPOnSkipFeedingTurn(IPlayer player)
    {
        if (EvoManager.Instance.PlaySpaceController == null)
            _playerMovesHistory.MPOnSkipFeedingTurn(player);
    }

    /// <summary>
    /// Phase changes drive round counting and phase timing. The moves history sees the phase first,
    /// under the same null-controller condition as the MP handlers.
    /// </summary>
    private void OnPhaseChange(Phase phase)
    {
        if (EvoManager.Instance.PlaySpaceController == null)
            _playerMovesHistory.OnPhaseChange(phase);

        switch (phase)
        {
            // A new round gets its own zeroed table before the counter moves, so after this _round
            // - 1 points at the table just added.
            case Phase.ROUND_START:
                _roundStats.Add(GetEmptyDictionary());
                _round++;
                break;
            // Starts the clock for the food card phase; the tables are padded first in case
            // ROUND_START was missed.
            case Phase.FOOD_CARD:
                AddRoundStatsIfEmpty();
                _phaseStartTime = Time.time;
                break;
            // Closes the food card phase timing and starts the trait play timer. For example,
            // FOOD_CARD at 10s and TRAIT_PLAY at 25s adds 15s to _timeFoodCard.
            case Phase.TRAIT_PLAY:
                AddRoundStatsIfEmpty();
                _timeFoodCard += Time.time - _phaseStartTime;
                _phaseStartTime = Time.time;
                break;
            // Closes trait play timing and starts the feeding timer.
            case Phase.FEEDING:
                AddRoundStatsIfEmpty();
                _timeTraitPlay += Time.time - _phaseStartTime;
                _phaseStartTime = Time.time;
                break;
            // Closes feeding timing and snapshots each player's scores into the current round's
            // table.
            case Phase.ROUND_END:
                _timeFeeding += Time.time - _phaseStartTime;
                RecordRoundEndScores();
                break;
        }
    }

    /// <summary>
    /// Syncs _round with the API's current round. If no round tables exist yet, one is added per
    /// round so far, so that _round - 1 becomes a valid index; with CurrentRound 3 and no tables,
    /// three tables are added.
    /// </summary>
    private void AddRoundStatsIfEmpty()
    {
        _round = EvoManager.Instance.EvoAPI.CurrentRound;
        if (_roundStats.Count == 0)
        {
            for (var i = 0; i < _round; i++)
            {
                _roundStats.Add(GetEmptyDictionary());
            }
        }
    }

    /// <summary>
    /// Creates a per-round entry of four zeroed per-player tables, independent of the actual player
    /// count.
    /// </summary>
    private List<Dictionary<EvoStat, int>> GetEmptyDictionary()
    {
        var roundStats = new List<Dictionary<EvoStat, int>>();
        for (var j = 0; j < 4; j++)
        {
            var newDict = new Dictionary<EvoStat, int>();
            foreach (EvoStat stat in Enum.GetValues(typeof(EvoStat)))
            {
                newDict.Add(stat, 0);
            }

            roundStats.Add(newDict);
        }
        return roundStats;
    }

    /// <summary>
    /// Runs the end-of-game reporting in order: the "gameEnded" event with duration, the local
    /// player's score and per-round phase averages, then AI statistics for non-multiplayer games,
    /// then final scores and the top trait combo, and finally tells the moves history the game
    /// ended.
    /// </summary>
    private void OnGameEndEvent()
    {
        RecordFavoriteTraits();
        var localPlayerTotalScore = EvoManager.Instance.EvoAPI.GetLocalPlayer().GetTotalScore();

        EvoAnalytics.LogCustomEvent("gameEnded", new Dictionary<string, object>
        {
            {"version", Application.version},
            {"os", SystemInfo.operatingSystem},
            {"time", Time.time - _gameStartTime},
            {"score", localPlayerTotalScore},
            {"rounds", _round},
            {"foodCardTime", _timeFoodCard/_round},
            {"traitPlayTime", _timeTraitPlay/_round},
            {"feedingTime", _timeFeeding/_round},
        });

        // Builds the "gameEndAIStats" event. For each AI player it records score differences
        // against each lower-difficulty AI (only when AI difficulties differ) and against each
        // human player, and tracks the best-scoring AI's difficulty.
        if (!EvoManager.Instance.EvoAPI.IsMultiplayer())
        {
            var data = new Dictionary<string, object>();
            data.Add("version", Application.version);

            var players = EvoManager.Instance.EvoAPI.Players;
            var isSimulation = EvoManager.Instance.EvoAPI.IsSimulation();

            var allAIAreSameStrength = AreAllAISameDifficulty(players);

            // The highest score starts at 0 and is replaced only on a strictly greater score, so
            // if no AI scores above 0 the recorded difficulty stays Beginner.
            var highestAIDifficulty = AIDifficulty.Beginner;
            int highestAIScore = 0;
            for (int i = 0; i < players.Count; i++)
            {
                var thisPlayer = players[i];
                if (thisPlayer.IsAI())
                {
                    var thisAI = thisPlayer as AIPlayer;
                    var thisScore = thisPlayer.GetTotalScore();
                    if (thisScore > highestAIScore)
                    {
                        highestAIScore = thisScore;
                        highestAIDifficulty = thisAI.Difficulty;
                    }

                    // The inner loop also visits the AI itself; that pairing fails the difficulty
                    // comparison and the human check, so nothing is recorded for it.
                    for (int j = 0; j < players.Count; j++)
                    {
                        var otherPlayer = players[j];
                        if (!allAIAreSameStrength && otherPlayer.IsAI() && IsAIHigherDifficulty(thisAI.Difficulty, (otherPlayer as AIPlayer).Difficulty))
                        {
                            // Key built from the two difficulty values as ints, such as "AI
                            // 2_vs_AI 0" for a difficulty 2 AI scored against a difficulty 0 AI.
                            var statName = "AI " + (int)thisAI.Difficulty + "_vs_AI " + (int)(otherPlayer as AIPlayer).Difficulty;
                            var otherScore = otherPlayer.GetTotalScore();
                            AddOrReplaceValueOnDictionary(data, statName, thisScore, otherScore);
                        }
                        else if(!otherPlayer.IsAI())
                        {
                            // One key per AI difficulty against humans, such as "AI 1_vs_humans";
                            // with several humans the helper decides which difference is kept.
                            var statName = "AI " + (int)thisAI.Difficulty + "_vs_humans";
                            var otherScore = otherPlayer.GetTotalScore();
                            AddOrReplaceValueOnDictionary(data, statName, thisScore, otherScore);
                        }
                    }
                }
            }

            // A win or loss count is only logged when every AI shares one difficulty and the game
            // is not a simulation; an exact tie with the local player logs neither. With four
            // players a win key reads like "AI 1_win_vs_human_4_players".
            if (allAIAreSameStrength && !isSimulation)
            {
                if (highestAIScore > localPlayerTotalScore)
                {
                    data.Add("AI " + (int)highestAIDifficulty + "_win_vs_human_" + players.Count.ToString() + "_players", 1);
                }
                else if (highestAIScore < localPlayerTotalScore)
                {
                    data.Add("AI " + (int)highestAIDifficulty + "_loss_vs_human_" + players.Count.ToString() + "_players", 1);
                }
            }

            EvoAnalytics.LogCustomEvent("gameEndAIStats", data);
        }


        // Final scores are added to the totals before the combo lookups.
        RecordFinalScores();
        if (EvoManager.Instance.EvoAPI.IsMultiplayer())
        {
            AddDominantTraitComboMultiplayer();
        }
        else
        {
            AddTopScoringTraitComboSinglePlayer();
        }

        // The moves history is finished when no play space controller exists or when that
        // controller is not in sequence mode.
        if(EvoManager.Instance.PlaySpaceController == null || !EvoManager.Instance.PlaySpaceController.IsSequenceMode)
            _playerMovesHistory.OnGameEnd();
    }

    /// <summary>
    /// Writes each player's current trait, population and total scores into the current round's
    /// table only, leaving the totals untouched.
    /// </summary>
    private void RecordRoundEndScores()
    {
        for (var i = 0; i < EvoManager.Instance.EvoAPI.Players.Count; i++)
        {
            var player = EvoManager.Instance.EvoAPI.Players[i];
            AddStatisticOnlyForRound(player.PlayerNum, EvoStat.PlayerTraitScore, player.GetTraitsOnAllSpecies());
            AddStatisticOnlyForRound(player.PlayerNum, EvoStat.PlayerPopulationScore, player.GetPopulationOnAllSpecies());
            AddStatisticOnlyForRound(player.PlayerNum, EvoStat.PlayerTotalScore, player.GetTotalScore());
        }
    }

    /// <summary>
    /// Adds each player's final trait, population and total scores through AddStatistic, so the
    /// running totals for these stats hold the end-of-game values.
    /// </summary>
    private void RecordFinalScores()
    {
        for (var i = 0; i < EvoManager.Instance.EvoAPI.Players.Count; i++)
        {
            var player = EvoManager.Instance.EvoAPI.Players[i];
            AddStatistic(player.PlayerNum, EvoStat.PlayerTraitScore, player.GetTraitsOnAllSpecies());
            AddStatistic(player.PlayerNum, EvoStat.PlayerPopulationScore, player.GetPopulationOnAllSpecies());
            AddStatistic(player.PlayerNum, EvoStat.PlayerTotalScore, player.GetTotalScore());
        }
    }

    /// <summary>
    /// Logs a "topScoringSpeciesData" event naming the local human player's top scoring trait
    /// combo, prefixed "SP_" and built by concatenating the first three combo entries. Positions in
    /// _speciesScoreDataList are matched to Players by index, and the combo must have at least
    /// three entries.
    /// </summary>
    private void AddTopScoringTraitComboSinglePlayer()
    {
        var data = new Dictionary<string, object>();
        data.Add("version", Application.version);;
        for (var i = 0; i < _speciesScoreDataList.Count; i++)
        {
            var p = EvoManager.Instance.EvoAPI.Players[i];
            if (p.IsLocalPlayer() && !p.IsAI())
            {
                _speciesScoreDataList[i].SortTopScoringSpeciesCombo();
                var tcc = _speciesScoreDataList[i].GetTopScoringSpeciesForPlayer();
                var comboName = "SP_" + tcc.TraitCombo[0] + tcc.TraitCombo[1] + tcc.TraitCombo[2];
                data.Add(comboName, 1);
            }
        }
        EvoAnalytics.LogCustomEvent("topScoringSpeciesData", data);
    }

    static Dictionary<string, int> top_Combos;

    static Dictionary<string, int> bottom_Combos;

    /// <summary>
    /// Multiplayer counterpart with an "MP_" prefix; only the winning player's combo is considered,
    /// and the event is logged only when that winner is the local human player.
    /// </summary>
    private void AddDominantTraitComboMultiplayer()
    {

        var data = new Dictionary<string, object>();
        data.Add("version", Application.version);;
        var playerNum = WinningPlayerIndex();
        var p = EvoManager.Instance.EvoAPI.Players[playerNum];
        if (p.IsLocalPlayer() && !p.IsAI())
        {
            _speciesScoreDataList[playerNum].SortTopScoringSpeciesCombo();
            var tcc = _speciesScoreDataList[playerNum].GetTopScoringSpeciesForPlayer();
            var s = tcc.TraitCombo[0].ToString() + tcc.TraitCombo[1].ToString() + tcc.TraitCombo[2].ToString();
            var comboName = "MP_" + s;
            data.Add(comboName, 1);
            EvoAnalytics.LogCustomEvent("topScoringSpeciesData", data);
        }
    }

    /// <summary>
    /// Asks the API to fill the leaderboard buffer and returns the PlayerNum of its first entry,
    /// which the callers treat as the winner.
    /// </summary>
    private int WinningPlayerIndex()
    {
        EvoManager.Instance.EvoAPI.GetGameEndLeaderboard(_gameEndLeaderboard);
        var winnerIndex = _gameEndLeaderboard[0].PlayerNum;
        return winnerIndex;
    }

    private void RecordFavoriteTraits()
    {

    }
    #endregion game end

    /// <summary>
    /// Counts one card per entry in the dealing list, skipping undo deals and replacement cards.
    /// </summary>
    private void OnDealCardToPlayer(List<CardDealingInfo> dealingInfo, bool isUndo, bool areReplacementCards, Card newAddOrReplaceCard)
    {
        if (!isUndo && !areReplacementCards)
        {
            for (var i = 0; i < dealingInfo.Count; i++)
            {
                var player = dealingInfo[i];
                AddStatistic(player.Player.PlayerNum, EvoStat.PlayerGainedTotalCards, 1);
            }
        }
    }

    /// <summary>
    /// Adds the discarded food card's food value to the player's PlayerPlayedFood total.
    /// </summary>
    private void OnFoodCardDiscard(IPlayer player, Card card)
    {
        var foodValue = card.FoodValue;
        AddStatistic(player.PlayerNum, EvoStat.PlayerPlayedFood, foodValue);
    }

    /// <summary>
    /// Attributes each species' food in a feeding group to its owning player. Food from fat tissue
    /// is left out of the meat/plant totals and the species score, but is still counted by the
    /// source and feeding-type checks below.
    /// </summary>
    private void OnSpeciesFoodEvent(GroupFeedingInfo groupFeedingInfo)
    {
        for (var i = 0; i < groupFeedingInfo.SpeciesFeedingInfoList.Count; i++)
        {
            var foodEvent = groupFeedingInfo.SpeciesFeedingInfoList[i];
            var player = EvoManager.Instance.EvoAPI.GetPlayerWithSpecies(foodEvent.Species);
            if (player == null)
            {
                return;
            }

            var playerNum = player.PlayerNum;
            // The amount is the sum over all fed food containers of the species.
            var foodGiven = GetTotalFood(foodEvent);

            if (foodEvent.FeedingType != FeedingType.FatTissue)
            {
                if (foodEvent.FoodType == FoodType.Meat)
                {
                    AddStatistic(playerNum, EvoStat.PlayerGainedMeatFood, foodGiven);
                }
                else
                {
                    AddStatistic(playerNum, EvoStat.PlayerGainedPlantFood, foodGiven);
                }

                _speciesScoreDataList[playerNum].AddScore(foodEvent.Species, foodGiven);
            }


            // Food for any species that is not a carnivore is counted under
            // PlayerGainedTotalFoodFromOmnivores.
            if (!foodEvent.Species.IsCarnivore())
            {
                AddStatistic(playerNum, EvoStat.PlayerGainedTotalFoodFromOmnivores, foodGiven);
            }

            // Watering hole food is counted by food source, independently of the feeding type
            // switch below.
            if (foodEvent.FoodSourceType == FoodSourceType.WH)
            {
                AddStatistic(playerNum, EvoStat.PlayerGainedFoodFromWateringHole, foodGiven);
            }

            switch (foodEvent.FeedingType)
            {
                // A carnivore feed counts as an intelligent attack when the group discarded any
                // intelligence cards; each carnivore entry in the group then also adds the group's
                // full discard count.
                case FeedingType.Carnivore:
                    if (groupFeedingInfo.DiscardedIntelligenceCards.Count > 0)
                    {
                        AddStatistic(playerNum, EvoStat.PlayerGainedFoodFromIntelligentCarnivoreAttacks, foodGiven);
                        AddStatistic(playerNum, EvoStat.PlayerDiscardedCardsForIntelligentAttacks, groupFeedingInfo.DiscardedIntelligenceCards.Count);
                    }
                    else
                    {
                        AddStatistic(playerNum, EvoStat.PlayerGainedFoodFromRegularCarnivoreAttacks, foodGiven);
                    }

                    break;
                case FeedingType.LongNeck:
                    AddStatistic(playerNum, EvoStat.PlayerGainedFoodFromLongNeck, foodGiven);
                    break;
                // Cooperation food is split by food type into a meat and a plant counter.
                case FeedingType.CoOperation:
                    if (foodEvent.FoodType == FoodType.Meat)
                    {
                        AddStatistic(playerNum, EvoStat.PlayerGainedFoodFromCarnivoreCoOperation, foodGiven);
                    }
                    else
                    {
                        AddStatistic(playerNum, EvoStat.PlayerGainedFoodFromCoOperation, foodGiven);
                    }

                    break;
                case FeedingType.Scavenger:
                    AddStatistic(playerNum, EvoStat.PlayerGainedFoodFromScavenger, foodGiven);
                    break;
                case FeedingType.Intelligence:
                    AddStatistic(playerNum, EvoStat.PlayerGainedFoodFromIntelligence, foodGiven);
                    break;
                case FeedingType.Foraging:
                    AddStatistic(playerNum, EvoStat.PlayerGainedFoodFromForaging, foodGiven);
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Sums the values of the species' fed food containers; for example containers holding 1 and 2
    /// give 3, and no containers give 0.
    /// </summary>
    private int GetTotalFood(SpeciesFeedingInfo speciesFeedingInfo)
    {
        var total = 0;
        foreach (var kvp in speciesFeedingInfo.FedFoodContainers)
        {
            total += kvp.Value;
        }

        return total;
    }

    /// <summary>
    /// Counts population gains except those from Fertile.
    /// </summary>
    public void OnAddPopulation(IPlayer player, ISpecies species, int change, SpeciesStatChangeType changeType, Card discardedCard)
    {
        if (changeType != SpeciesStatChangeType.Fertile)
        {
            AddStatistic(player.PlayerNum, EvoStat.PlayerGainedPopulation, change);
        }
    }

    /// <summary>
    /// Negates the incoming change before recording. For an incoming change of -2, change becomes
    /// 2: an undo subtracts 2 from PlayerGainedPopulation, while a carnivore or horns loss adds 2
    /// to its specific counter and to PlayerLostPopulation. Other change types are not recorded.
    /// </summary>
    public void OnRemovePopulation(IPlayer player, ISpecies species, int change, SpeciesStatChangeType changeType)
    {
        change *= -1;
        switch (changeType)
        {
            case SpeciesStatChangeType.Undo:
                AddStatistic(player.PlayerNum, EvoStat.PlayerGainedPopulation, -change);
                break;
            case SpeciesStatChangeType.CarnivoreAttack:
                AddStatistic(player.PlayerNum, EvoStat.PlayerLostPopulationToCarnivore, change);
                AddStatistic(player.PlayerNum, EvoStat.PlayerLostPopulation, change);
                break;
            case SpeciesStatChangeType.Horns:
                AddStatistic(player.PlayerNum, EvoStat.PlayerLostPopulationToHorns, change);
                AddStatistic(player.PlayerNum, EvoStat.PlayerLostPopulation, change);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// For each starvation record, extinct species add one lost species and their whole population
    /// as starved and lost population; partial losses add the negated Amount to the same two
    /// population counters, so an Amount of -1 adds 1.
    /// </summary>
    private void OnPlayerStarvation(List<PlayerStarvationInfo> playerStarvationInfo)
    {
        for (var i = 0; i < playerStarvationInfo.Count; i++)
        {
            for (int j = 0; j < playerStarvationInfo[i].ExtinctSpeciesList.Count; j++)
            {
                AddStatistic(playerStarvationInfo[i].ExtinctSpeciesList[j].Player.PlayerNum, EvoStat.PlayerLostSpeciesToStarvation, 1);
                AddStatistic(playerStarvationInfo[i].ExtinctSpeciesList[j].Player.PlayerNum, EvoStat.PlayerLostSpecies, 1);
                AddStatistic(playerStarvationInfo[i].ExtinctSpeciesList[j].Player.PlayerNum, EvoStat.PlayerStarvedPopulation, playerStarvationInfo[i].ExtinctSpeciesList[j].Species.Population);
                AddStatistic(playerStarvationInfo[i].ExtinctSpeciesList[j].Player.PlayerNum, EvoStat.PlayerLostPopulation, playerStarvationInfo[i].ExtinctSpeciesList[j].Species.Population);
            }

            for (int j = 0; j < playerStarvationInfo[i].PopLossSpeciesList.Count; j++)
            {
                AddStatistic(playerStarvationInfo[i].PopLossSpeciesList[j].Player.PlayerNum, EvoStat.PlayerStarvedPopulation, -playerStarvationInfo[i].PopLossSpeciesList[j].Amount);
                AddStatistic(playerStarvationInfo[i].PopLossSpeciesList[j].Player.PlayerNum, EvoStat.PlayerLostPopulation, -playerStarvationInfo[i].PopLossSpeciesList[j].Amount);
            }
        }
    }

    /// <summary>
    /// Adds the body size change as gained regardless of change type.
    /// </summary>
    private void OnAddBodySize(IPlayer player, ISpecies species, int change, SpeciesStatChangeType changeType, Card discardedCard)
    {
        AddStatistic(player.PlayerNum, EvoStat.PlayerGainedBodySize, change);
    }

    /// <summary>
    /// Only undo removals are recorded, by adding the change as given; any other change type logs
    /// an error and records nothing.
    /// </summary>
    private void OnRemoveBodySize(IPlayer player, ISpecies species, int change, SpeciesStatChangeType changeType)
    {
        if (changeType == SpeciesStatChangeType.Undo)
        {
            AddStatistic(player.PlayerNum, EvoStat.PlayerGainedBodySize, change);
        }
        else
        {
            EvoLog.LogError("No other way to remove bodysize currently");
        }
    }

    /// <summary>
    /// Counts a played trait, or reverses one on undo. The trait lookup runs first, so an unmapped
    /// trait string throws in either case.
    /// </summary>
    public void OnAddTrait(IPlayer player, ISpecies species, Card trait, int traitSlot, bool isUndo, bool hideTrait, bool isReset)
    {
        var stat = GetStatForTrait(trait.CardType);
        if (!isUndo)
        {
            AddStatistic(player.PlayerNum, stat, 1);
        }
        else
        {
            AddStatistic(player.PlayerNum, stat, -1);
        }
    }

    /// <summary>
    /// Only undo removals reduce the played count; ordinary removals leave it unchanged.
    /// </summary>
    public void OnRemoveTrait(IPlayer player, ISpecies species, Card trait, int traitSlot, bool isUndo, bool hideTrait, bool isReset)
    {
        if (isUndo)
        {
            var stat = GetStatForTrait(trait.CardType);
            AddStatistic(player.PlayerNum, stat, -1);
        }
    }

    /// <summary>
    /// Counts species the player gains, except free ones.
    /// </summary>
    public void OnNewSpecies(TraitPlayAnimationData traitData, bool isAFreeSpecies)
    {
        if (!isAFreeSpecies)
        {
            AddStatistic(traitData.PlayerIndex, EvoStat.PlayerGainedSpecies, 1);
        }
    }

    /// <summary>
    /// Records extinctions by cause. Horns extinctions only raise PlayerLostSpecies, and an undo
    /// extinction reverses a species gain instead of counting a loss.
    /// </summary>
    public void OnSpeciesExtinct(List<SpeciesExtinctionInfo> speciesExtinctionInfo)
    {
        for (var i = 0; i < speciesExtinctionInfo.Count; i++)
        {
            var player = speciesExtinctionInfo[i].Player;
            switch (speciesExtinctionInfo[i].ExtinctionType)
            {
                case ExtinctionType.Starvation:
                    AddStatistic(player.PlayerNum, EvoStat.PlayerLostSpeciesToStarvation, 1);
                    AddStatistic(player.PlayerNum, EvoStat.PlayerLostSpecies, 1);
                    break;
                case ExtinctionType.Horns:
                    AddStatistic(player.PlayerNum, EvoStat.PlayerLostSpecies, 1);
                    break;
                case ExtinctionType.Carnivore:
                    AddStatistic(player.PlayerNum, EvoStat.PlayerLostSpecies, 1);
                    AddStatistic(player.PlayerNum, EvoStat.PlayerLostSpeciesToCarnivore, 1);
                    break;
                case ExtinctionType.Undo:
                    AddStatistic(player.PlayerNum, EvoStat.PlayerGainedSpecies, -1);
                    break;
                default:
                    break;
            }
        }
    }

    public int GetLoggedStat(int playerNum, EvoStat stat)
    {
        return _loggedStats[playerNum][stat];
    }

    /// <summary>
    /// Returns the live totals list, not a copy, so changes made by a caller alter the statistics.
    /// </summary>
    public List<Dictionary<EvoStat, int>> GetLoggedStats()
    {
        return _loggedStats;
    }

    /// <summary>
    /// Takes a zero-based round index (round 1 is index 0) and returns that round's per-player
    /// tables, or null when no table exists at that index.
    /// </summary>
    public List<Dictionary<EvoStat, int>> GetLoggedStatsForRound(int roundNumber)
    {
        if (_roundStats != null && _roundStats.Count > 0 && _roundStats.Count > roundNumber)
        {
            return _roundStats[roundNumber];
        }

        return null;
    }

    public bool DidPlayerEatFromWateringHole(int playerNum)
    {
        return AmountWateringHoleFoodEaten(playerNum) > 0;
    }

    public int AmountWateringHoleFoodEaten(int playerNum)
    {
        return _loggedStats[playerNum][EvoStat.PlayerGainedFoodFromWateringHole];
    }

    public bool DidPlayerEatPlantFood(int playerNum)
    {
        return AmountPlantFoodEaten(playerNum) > 0;
    }

    /// <summary>
    /// Sums the plant food sources: watering hole, plant cooperation, long neck, foraging and
    /// intelligence.
    /// </summary>
    public int AmountPlantFoodEaten(int playerNum)
    {
        var foodEaten = 0;
        foodEaten += _loggedStats[playerNum][EvoStat.PlayerGainedFoodFromWateringHole];
        foodEaten += _loggedStats[playerNum][EvoStat.PlayerGainedFoodFromCoOperation];
        foodEaten += _loggedStats[playerNum][EvoStat.PlayerGainedFoodFromLongNeck];
        foodEaten += _loggedStats[playerNum][EvoStat.PlayerGainedFoodFromForaging];
        foodEaten += _loggedStats[playerNum][EvoStat.PlayerGainedFoodFromIntelligence];
        return foodEaten;
    }

    public bool DidPlayerEatMeatFood(int playerNum)
    {
        return AmountMeatFoodEaten(playerNum) > 0;
    }

    /// <summary>
    /// Sums the meat food sources: regular and intelligent carnivore attacks, carnivore cooperation
    /// and scavenging.
    /// </summary>
    public int AmountMeatFoodEaten(int playerNum)
    {
        var foodEaten = 0;
        foodEaten += _loggedStats[playerNum][EvoStat.PlayerGainedFoodFromRegularCarnivoreAttacks];
        foodEaten += _loggedStats[playerNum][EvoStat.PlayerGainedFoodFromIntelligentCarnivoreAttacks];
        foodEaten += _loggedStats[playerNum][EvoStat.PlayerGainedFoodFromCarnivoreCoOperation];
        foodEaten += _loggedStats[playerNum][EvoStat.PlayerGainedFoodFromScavenger];
        return foodEaten;
    }

    public bool WasPlayerAttackedByCarnivore(int playerNum)
    {
        return AmountLostToCarnivoreAttack(playerNum) > 0;
    }

    /// <summary>
    /// Population lost to carnivore attacks, taken from the running total that OnRemovePopulation
    /// fills.
    /// </summary>
    public int AmountLostToCarnivoreAttack(int playerNum)
    {
        return _loggedStats[playerNum][EvoStat.PlayerLostPopulationToCarnivore];
    }

    /// <summary>
    /// True when any single trait's play count is strictly greater than times, so times 2 needs a
    /// count of at least 3. Traits are checked in enum order and the first match returns.
    /// </summary>
    public bool WasAnyTraitPlayedMore(int playerNum, int times)
    {
        if (AmountTraitUsed(playerNum, CardType.Ambush) > times)
        {
            return true;
        }

        if (AmountTraitUsed(playerNum, CardType.Burrowing) > times)
        {
            return true;
        }

        if (AmountTraitUsed(playerNum, CardType.Carnivore) > times)
        {
            return true;
        }

        if (AmountTraitUsed(playerNum, CardType.Climbing) > times)
        {
            return true;
        }

        if (AmountTraitUsed(playerNum, CardType.CoOperation) > times)
        {
            return true;
        }

        if (AmountTraitUsed(playerNum, CardType.DefensiveHerding) > times)
        {
            return true;
        }

        if (AmountTraitUsed(playerNum, CardType.FatTissue) > times)
        {
            return true;
        }

        if (AmountTraitUsed(playerNum, CardType.Fertile) > times)
        {
            return true;
        }

        if (AmountTraitUsed(playerNum, CardType.Foraging) > times)
        {
            return true;
        }

        if (AmountTraitUsed(playerNum, CardType.HardShell) > times)
        {
            return true;
        }

        if (AmountTraitUsed(playerNum, CardType.Horns) > times)
        {
            return true;
        }

        if (AmountTraitUsed(playerNum, CardType.Intelligence) > times)
        {
            return true;
        }

        if (AmountTraitUsed(playerNum, CardType.LongNeck) > times)
        {
            return true;
        }

        if (AmountTraitUsed(playerNum, CardType.PackHunting) > times)
        {
            return true;
        }

        if (AmountTraitUsed(playerNum, CardType.Scavenger) > times)
        {
            return true;
        }

        if (AmountTraitUsed(playerNum, CardType.Symbiosis) > times)
        {
            return true;
        }

        if (AmountTraitUsed(playerNum, CardType.WarningCall) > times)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Reads the running played count for a trait string; unlike GetStatForTrait an unknown string
    /// returns 0 instead of throwing.
    /// </summary>
    public int AmountTraitUsed(int playerNum, string trait)
    {
        switch (trait)
        {
            case CardType.Ambush:
                return _loggedStats[playerNum][EvoStat.PlayerPlayedAmbush];
            case CardType.Burrowing:
                return _loggedStats[playerNum][EvoStat.PlayerPlayedBurrowing];
            case CardType.Carnivore:
                return _loggedStats[playerNum][EvoStat.PlayerPlayedCarnivore];
            case CardType.Climbing:
                return _loggedStats[playerNum][EvoStat.PlayerPlayedClimbing];
            case CardType.CoOperation:
                return _loggedStats[playerNum][EvoStat.PlayerPlayedCooperation];
            case CardType.DefensiveHerding:
                return _loggedStats[playerNum][EvoStat.PlayerPlayedDefensiveHerding];
            case CardType.FatTissue:
                return _loggedStats[playerNum][EvoStat.PlayerPlayedFatTissue];
            case CardType.Fertile:
                return _loggedStats[playerNum][EvoStat.PlayerPlayedFertile];
            case CardType.Foraging:
                return _loggedStats[playerNum][EvoStat.PlayerPlayedForaging];
            case CardType.HardShell:
                return _loggedStats[playerNum][EvoStat.PlayerPlayedHardShell];
            case CardType.Horns:
                return _loggedStats[playerNum][EvoStat.PlayerPlayedHorns];
            case CardType.Intelligence:
                return _loggedStats[playerNum][EvoStat.PlayerPlayedIntelligence];
            case CardType.LongNeck:
                return _loggedStats[playerNum][EvoStat.PlayerPlayedLongNeck];
            case CardType.PackHunting:
                return _loggedStats[playerNum][EvoStat.PlayerPlayedPackHunting];
            case CardType.Scavenger:
                return _loggedStats[playerNum][EvoStat.PlayerPlayedScavenger];
            case CardType.Symbiosis:
                return _loggedStats[playerNum][EvoStat.PlayerPlayedSymbiosis];
            case CardType.WarningCall:
                return _loggedStats[playerNum][EvoStat.PlayerPlayedWarningCall];
            default:
                return 0;
        }
    }

    /// <summary>
    /// Fills the list only when the local player is the game winner; otherwise it is left
    /// untouched.
    /// </summary>
    public void GetUnlockableTraitCombinations(List<TraitComboContainer> unlockableCombos)
    {
        if (WinningPlayerIndex() != EvoManager.Instance.LocalPlayerIndex)
        {
            return;
        }

        _speciesScoreDataList[EvoManager.Instance.LocalPlayerIndex].GetUnlockableTraitCombinations(unlockableCombos);
    }
    
    /// <summary>
    /// Compares difficulties by their underlying enum values, strictly, so equal difficulties
    /// return false.
    /// </summary>
    public static bool IsAIHigherDifficulty(AIDifficulty first, AIDifficulty second)
    {
        var firstInt = (int) first;
        var secondInt = (int) second;

        if (firstInt > secondInt)
            return true;

        return false;
    }



    /// <summary>
    /// Stores the AI score minus the other player's score under statName. When the key already
    /// exists, the stored value is compared with the incoming other-player score and is replaced
    /// only when smaller; for example a stored 5 with AI 12 and other 10 becomes 2, while a stored
    /// 5 with other 3 is kept.
    /// </summary>
    public static void AddOrReplaceValueOnDictionary(Dictionary<string, object> data, string statName, int aiScore, int otherPlayerScore)
    {


        if (data.ContainsKey(statName))
        {
            if ((int) data[statName] < otherPlayerScore)
            {
                data[statName] = aiScore - otherPlayerScore;
            }
        }
        else
        {
            data.Add(statName, aiScore - otherPlayerScore);
        }
    }

    /// <summary>
    /// Uses -1 to mean no AI seen yet; the first AI's difficulty becomes the reference and any
    /// differing AI returns false. A list with no AI players, or only one, returns true.
    /// </summary>
    public static bool AreAllAISameDifficulty(List<IPlayer> players)
    {
        var initialDifficulty = -1;
        for (int i = 0; i < players.Count; i++)
        {
            var player = players[i];
            if (player.IsAI())
            {
                var thisDifficulty = (int)(player as AIPlayer).Difficulty;
                if (initialDifficulty == -1)
                {
                    initialDifficulty = thisDifficulty;
                }
                else if (initialDifficulty != thisDifficulty)
                {
                    return false;
                }
            }
        }

        return true;
    }
}
