using System;
using System.Collections.Generic;
using UnityEngine;
using Core.API;

namespace Evo.PlaySpace
{
    /// <summary>
    /// Tracks rank and points toward the next rank. Ranking counts down toward 1 as the player
    /// improves.
    /// </summary>
    public class PlayerProgression : MonoBehaviour 
    {
        [HideInInspector]
        public PlayerProgressionData PlayerProgressionData;

        private int _points;
        public int Points
        {
            get
            {
                return _points;
            }
            set
            {
                // If our ranking is greater than our non loss cap, and the new value of points is lower than what we currently have,
                // do not apply points
                if (Ranking > PlatformManager.Instance.MaxRankingLose &&
                    _points > value)
                {
                    // Gains still go through, so above MaxRankingLose the point count can only
                    // rise.
                    return;
                }

                _points = value;

                // We gained an extra rank
                if (value == PlatformManager.Instance.PointsToRank ||
                    (value == 2 && Ranking == PlatformManager.Instance.MaxRankingTotal))
                {
                    _points = 0;
                    Ranking--;
                    Dictionary<string, object> parameters = new Dictionary<string, object>();
                    parameters.Clear();
                    parameters.Add("version", Application.version);
                    parameters.Add("os", SystemInfo.operatingSystem);
                    // Ranking has already been decremented, so the event name carries the rank
                    // just reached.
                    EvoAnalytics.LogCustomEvent("rankGained" + Ranking, parameters);
                    // Check if we actually have the avatar unlocked still
                    if (!PlatformManager.Instance.IsAvatarUnlocked(PlatformManager.Instance.MaxRankingTotal - Ranking))
                    {
                        // The avatar index counts ranks gained: MaxRankingTotal - Ranking is 1
                        // after the first rank-up and grows by one per rank.
                        PlatformManager.Instance.UnlockAvatar(PlatformManager.Instance.MaxRankingTotal - Ranking);
                        // Auto update the avatar if the setting is on
                        if (PlatformManager.Instance.AutoUpdateAvatar)
                        {
                            PlatformManager.Instance.UpdateSpeciesAvatar(PlatformManager.Instance.MaxRankingTotal - Ranking, 0);
                        }
                    }
                }
                // Check if we lost a ranking and the value calculated caused negative
                else if (value == -1 && Ranking < PlatformManager.Instance.MaxRankingLose)
                {
                    // The rank being entered starts at 3 points, so the -1 is never stored.
                    _points = 3;
                    Ranking++;
                    Dictionary<string, object> parameters = new Dictionary<string, object>();
                    parameters.Clear();
                    parameters.Add("version", Application.version);
                    parameters.Add("os", SystemInfo.operatingSystem);
                    EvoAnalytics.LogCustomEvent("rankLost" + Ranking, parameters);
                }
            }
        }

        private int _ranking = 24;
        public int Ranking
        {
            get
            {
                return _ranking;
            }
            set
            {
                // Zero and negative values are ignored, so 1 is the best rank the setter can
                // reach. Lower numbers are better ranks.
                if (value > 0)
                {
                    _ranking = value;
                }
            }
        }

        /// <summary>
        /// Loads progression from the Platform Manager
        /// </summary>
        public void Initialize()
        {
            // Writes the backing fields directly, so the setter's guards, rank changes and
            // analytics are skipped while loading.
            _ranking = PlatformManager.Instance.StatRanking;
            _points = PlatformManager.Instance.StatPoints;
        }

        // This should only be called by PlaySpace_Controller
        public void OnGameEndEvent()
        {
            // If any progression was lost, we need to make sure the local progression is reloaded from the platform before calculating progression for this end game
            _ranking = PlatformManager.Instance.StatRanking;
            _points = PlatformManager.Instance.StatPoints;

            // Close the creature creator ui before asking the player if they unlocked an avatar
            EvoManager.Instance.PlaySpaceController.UIController.CreatureCreatorUI.OnGameEndEvent();

            // Cleared before the early return so entries from an earlier game are never read.
            _gameEndLeaderboard.Clear();
            IPlayer _localPlayer = EvoManager.Instance.EvoAPI.GetLocalPlayer();
            int totalPlayers = EvoManager.Instance.EvoAPI.Players.Count;
            
            // Don't progress if there aren't at least 2 players or if it's an AI
            if (totalPlayers < 2 || _localPlayer.IsAI())
                return;

            // Grab the leaderboard information from the API
            EvoManager.Instance.EvoAPI.GetGameEndLeaderboard(_gameEndLeaderboard);
            GameFormat curPlaySpaceProg = EvoManager.Instance.EvoAPI.GetCurrentGameFormat();
            if (curPlaySpaceProg == GameFormat.SinglePlayer ||
                curPlaySpaceProg == GameFormat.Scenario ||
                curPlaySpaceProg == GameFormat.Sequence)
            {
                PlayerProgressionData = OnHandlePlayerProgressionSP(_localPlayer, curPlaySpaceProg);
            }
            else if (curPlaySpaceProg == GameFormat.MP)
            {
                PlayerProgressionData = OnHandlePlayerProgressionMP(_localPlayer);
            }
        }

        private List<IPlayer> _gameEndLeaderboard = new List<IPlayer>();

        /// <summary>
        /// Single player progression
        /// </summary>
        private PlayerProgressionData OnHandlePlayerProgressionSP(IPlayer localPlayer, GameFormat format)
        {
            // Single player stops granting progress once the rank reaches MaxRankingSingle. This
            // check must stay ahead of GetMinAIDifficultyForNextProgression, which throws at that
            // rank.
            if (Ranking <= PlatformManager.Instance.MaxRankingSingle)
            {
                return null;
            }

            bool isPracticeScenario = EvoManager.Instance.EvoAPI.GetSequenceIndex() == 2 ||
                EvoManager.Instance.EvoAPI.GetSequenceIndex() == 3;

            // If we're in sequence we only progress with the practice scenarios. The 2 other scenarios cannot grant progress
            if (format == GameFormat.Sequence && !isPracticeScenario)
            {
                return null;
            }

            // Index 0 is first place. This assumes the leaderboard has at least one entry.
            if (_gameEndLeaderboard[0] != localPlayer)
            {
                return null;
            }

            // Check if we meet the criteria to gain a point
            if (!DefeatedAIDifficulty(GetMinAIDifficultyForNextProgression()))
            {
                return null;
            }

            PlayerProgressionData data = new PlayerProgressionData();
            // Data is built only after every check passes, so null means no progress this game.
            data.OverallWinDiscovery++;
            Points++;
            return data;
        }

        /// <summary>
        /// Gets the minimum AI Difficulty required in order to gain a point and progress
        /// </summary>
        private AIDifficulty GetMinAIDifficultyForNextProgression()
        {
            // The thresholds are tested from the worst rank down, so they must satisfy
            // MaxRankingBeginner > MaxRankingIntermediate > MaxRankingAdvanced > MaxRankingSingle.
            if (Ranking > PlatformManager.Instance.MaxRankingBeginner)
            {
                return AIDifficulty.Beginner;
            }
            else if(Ranking > PlatformManager.Instance.MaxRankingIntermediate)
            {
                return AIDifficulty.Intermediate;
            }
            else if(Ranking > PlatformManager.Instance.MaxRankingAdvanced)
            {
                return AIDifficulty.Advanced;
            }
            else if(Ranking > PlatformManager.Instance.MaxRankingSingle)
            {
                return AIDifficulty.Expert;
            }
            else
            {
                throw new Exception("Can't progress with AI beyond 13");
            }
        }

        /// <summary>
        /// Checks the leaderboard to see if the minDifficultyToProgress was met. Does not check to see if that AI is Human Controlled
        /// </summary>
        /// <param name="minDifficultyToProgress"></param>
        private bool DefeatedAIDifficulty(AIDifficulty minDifficultyToProgress)
        {
            // Starts at 1 to skip first place, which the caller has already checked is the local
            // player. Any AI placed below counts, whatever its position.
            for (int i = 1; i < _gameEndLeaderboard.Count; i++)
            {
                if (_gameEndLeaderboard[i].IsAI())
                {
                    // The cast assumes any player reporting IsAI is an AIPlayer. The comparison
                    // below relies on AIDifficulty values rising with difficulty.
                    AIPlayer aiPlayer = (AIPlayer)_gameEndLeaderboard[i];
                    // Return true if we beat this level OR exceeded it
                    if (aiPlayer.Difficulty == minDifficultyToProgress ||
                        aiPlayer.Difficulty > minDifficultyToProgress)
                    {
                        return true;
                    }
                }
            }

            // Was not found
            return false;
        }

        /// <summary>
        /// Multiplayer progression
        /// </summary>
        private PlayerProgressionData OnHandlePlayerProgressionMP(IPlayer localPlayer)
        {
            // If we are in a private game, we don't progress
            if (PlatformManager.Instance.InPrivateGame)
            {
                return null;
            }

            PlayerProgressionData data = new PlayerProgressionData();

            // Need to check for Playing multiplayer for the first time before we check for wins/losses, ie we can get multiple progression
            // discoveries in a single play session, but only 1 for playing x multiplayer for the day. Thus we check of the day discovery first
            if (PlatformManager.Instance.StatMPCurrency > 0)
            {
                data.MultiplayerADayDiscovery++;
                // Every Points++ passes through the setter, which resets to 0 and moves Ranking
                // the moment PointsToRank is hit. Later increments in this method then count
                // toward the new rank, so the order of these awards decides when rank-ups happen.
                Points++;
            }

            // Assume any player connected to this function is a human. We check if the player we lost to is actually a human down below
            int localPlayerLeaderboardIndex = _gameEndLeaderboard.IndexOf(localPlayer);
            // Check for a win first
            if (localPlayerLeaderboardIndex == 0)
            {
                data.OverallWinDiscovery++;
                Points++;
                // Check for same day win streaks! This needs to be after overall win discovery since if we get the day discovery and an overall win on the same play session
                // it'd get too confusing...
                if (PlatformManager.Instance.StatWinStreak > 0)
                {
                    data.SameDayWinStreakDiscovery++;
                    Points++;
                }
            }

            // Check for beating humans
            for (int i = localPlayerLeaderboardIndex + 1; i < _gameEndLeaderboard.Count; i++)
            {
                // Each human placed below the local player awards its own point.
                if (!_gameEndLeaderboard[i].IsAI())
                {
                    data.BeatAHumanDiscovery++;
                    Points++;
                }
            }

            // Check for losing to humans
            for (int i = 0; i < localPlayerLeaderboardIndex; i++)
            {
                if (!_gameEndLeaderboard[i].IsAI())
                {
                    // Lose a point if the player is above the safe for losing to humans ranking,
                    // OR
                    // if they are in that ranking but have 1 point and would not lose rank as a result
                    if (Ranking < PlatformManager.Instance.MaxRankingLose ||
                        (Ranking == PlatformManager.Instance.MaxRankingLose && Points > 0))
                    {
                        data.LoseToAHumanDiscovery++;
                        Points--;
                    }
                }
            }

            return data;
        }
    }

    public class PlayerProgressionData
    {
        /// <summary>
        /// Placed 1st against any opponent
        /// </summary>
        public int OverallWinDiscovery = 0;

        /// <summary>
        /// Placed above a human player in the same game
        /// </summary>
        public int BeatAHumanDiscovery = 0;

        /// <summary>
        /// Placed behind a human player in the same game
        /// </summary>
        public int LoseToAHumanDiscovery = 0;

        /// <summary>
        /// Bonus discovery for playing multiplayer for the first time in a day
        /// </summary>
        public int MultiplayerADayDiscovery = 0;

        /// <summary>
        /// Bonus discovery for winning 2 multiplayer games in a row on the same day
        /// </summary>
        public int SameDayWinStreakDiscovery = 0;

        /// <summary>
        /// Returns true if the player discoveries == 0. Good for checking if we should skip showing the popup to the player
        /// </summary>
        public bool NoDiscoveryLossOrGain()
        {
            // True only when every counter is zero.
            if (OverallWinDiscovery == 0 &&
                BeatAHumanDiscovery == 0 &&
                LoseToAHumanDiscovery == 0 &&
                MultiplayerADayDiscovery == 0 &&
                SameDayWinStreakDiscovery == 0)
            {
                return true;
            }

            return false;
        }
    }
}
