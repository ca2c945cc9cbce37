using System;
using System.Collections.Generic;
using Core.API;


// This file is specifically so that we can serialize the entire
// game state (possibly, to send it over a network connection)

namespace Core.API
{
    /// <summary>
    /// Serializable card list; Cards starts empty rather than null.
    /// </summary>
    [Serializable]
    public class DeckState
    {

        public List<CardState> Cards;

        public DeckState()
        {
            Cards = new List<CardState>();
        }

    }
}
