using System;

// This file is specifically so that we can serialize the entire
// game state (possibly, to send it over a network connection)

namespace Core.API
{
    /// <summary>
    /// Snapshot of one card, serialized inside the deck, discard, hand, trait and watering hole
    /// states.
    /// </summary>
    [Serializable]
    public class CardState
    {
        public int Index;       // So we know which Card instance
        public string Name;     // So we know which type of Card
        public int FoodValue;   // The value of the Card's food
        public bool IsFaceDown;

        public int FoodOnCard; // This is a food token placed on the card not the cards food value


    }
}
