using System;
using System.Collections.Generic;

namespace EvoHistory
{
    /// <summary>
    /// The food cards revealed at the watering hole in a round.
    /// </summary>
    public class EvoHistoryFoodCardLine : EvoHistoryLine
    {
        public FoodCardRoundInfo FoodCardRoundInfo = new FoodCardRoundInfo();

        public int Round
        {
            get { return FoodCardRoundInfo.Round; }
            set { FoodCardRoundInfo.Round = value; }
        }

        public EvoHistoryFoodCardLine() : base(EvoHistoryLineType.FoodCard)
        {
        }
    }

    /// <summary>
    /// Saved part of a food card line; card lists are indexed by player number.
    /// </summary>
    [Serializable]
    public class FoodCardRoundInfo
    {
        public int Round;
        public int FoodChangeInWH;
        public int TotalFoodInWH;
        public List<string> FoodCardTypes = new List<string>();
        public List<int> FoodCardValues = new List<int>();
    }
}
