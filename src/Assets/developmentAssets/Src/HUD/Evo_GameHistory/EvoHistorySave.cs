/*
 * Stores only the serializable info part of each history line, in one list per line type, and
 * rebuilds lines from those parts. AddLine files a line by its LineType. The GetNew*Line methods
 * wrap a stored part in a fresh line that shares that part's instance rather than a copy. The
 * EvoHistoryLine base fields, such as player names, are not kept here.
 */
using System;
using System.Collections.Generic;
using EvoHistory;

namespace Evo.PlaySpace
{
    /// <summary>
    /// The game history log of a single player game, kept as JSON (JsonUtility) in PlatformManager.SavedHistory
    /// so the log can be rebuilt when the game is reloaded. Each round adds a trait play, a food card and a feeding line.
    /// </summary>
    [Serializable]
    public class EvoHistorySave
    {
        public List<TraitPlayInfo> TraitPlayRounds = new List<TraitPlayInfo>();
        public List<FoodCardRoundInfo> FoodCardRounds = new List<FoodCardRoundInfo>();
        public List<FeedingRoundInfo> FeedingRounds = new List<FeedingRoundInfo>();

        /// <summary>
        /// Returns the Round of the last added entry, or 0 when the list is empty. Entries are kept
        /// in add order, so this is the last one added, not the highest round.
        /// </summary>
        public int GetMostRecentTraitPlayRound()
        {
            return TraitPlayRounds.Count > 0 ? TraitPlayRounds[TraitPlayRounds.Count - 1].Round : 0;
        }

        public int GetMostRecentFoodCardRound()
        {
            return FoodCardRounds.Count > 0 ? FoodCardRounds[FoodCardRounds.Count - 1].Round : 0;
        }

        public int GetMostRecentFeedingRound()
        {
            return FeedingRounds.Count > 0 ? FeedingRounds[FeedingRounds.Count - 1].Round : 0;
        }

        public void AddLine(EvoHistoryLine line)
        {
            // Each case casts to the subclass whose constructor sets that LineType.
            switch (line.LineType)
            {
                case EvoHistoryLineType.TraitPlay:
                    TraitPlayRounds.Add(((EvoHistoryTraitPlayLine)line).TraitPlayInfo);
                    break;
                case EvoHistoryLineType.FoodCard:
                    FoodCardRounds.Add(((EvoHistoryFoodCardLine)line).FoodCardRoundInfo);
                    break;
                case EvoHistoryLineType.Feeding:
                    FeedingRounds.Add(((EvoHistoryFeedingLine)line).FeedingRoundInfo);
                    break;
            }
        }

        public int LinesCount()
        {
            return TraitPlayRounds.Count + FoodCardRounds.Count + FeedingRounds.Count;
        }

        /// <summary>
        /// round is a list index, not a Round value: 0 is the first stored entry, and an index past
        /// the end throws ArgumentOutOfRangeException.
        /// </summary>
        public EvoHistoryTraitPlayLine GetNewTraitPlayLine(int round)
        {
            return new EvoHistoryTraitPlayLine { TraitPlayInfo = TraitPlayRounds[round] };
        }

        public EvoHistoryFoodCardLine GetNewFoodCardLine(int round)
        {
            return new EvoHistoryFoodCardLine { FoodCardRoundInfo = FoodCardRounds[round] };
        }

        public EvoHistoryFeedingLine GetNewFeedingLine(int round)
        {
            return new EvoHistoryFeedingLine { FeedingRoundInfo = FeedingRounds[round] };
        }
    }
}
