using System.Collections.Generic;
using Core.API;

namespace EvoHistory
{
    public enum EvoHistoryLineType
    {
        TraitPlay,
        FoodCard,
        Feeding
    }

    /// <summary>
    /// One line of the game history log: the players of the game and, in the subclasses, what happened in one phase of a round.
    /// Player lists are indexed by player number.
    /// </summary>
    public abstract class EvoHistoryLine
    {
        public EvoHistoryLineType LineType { get; private set; }

        public List<string> PlayerNames = new List<string>();
        public List<bool> PlayerAI = new List<bool>();
        public List<AIDifficulty> AIDifficulties = new List<AIDifficulty>();
        public List<AIPersonality> AIPersonalities = new List<AIPersonality>();
        public List<int> PlayerAvatars = new List<int>();
        public List<int> PlayerColors = new List<int>();
        public int LocalPlayer;

        protected EvoHistoryLine(EvoHistoryLineType lineType)
        {
            LineType = lineType;
        }
    }
}
