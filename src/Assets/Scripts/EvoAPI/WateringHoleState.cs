using System;
using System.Collections.Generic;

// This file is specifically so that we can serialize the entire
// game state (possibly, to send it over a network connection)


namespace Core.API
{
    /// <summary>
    /// Cards starts empty rather than null, and FoodValue is 0 until set.
    /// </summary>
    [Serializable]
    public class WateringHoleState
    {

        public List<CardState> Cards;
        public int FoodValue;

        public WateringHoleState()
        {
            Cards = new List<CardState>();
        }

    }
}
