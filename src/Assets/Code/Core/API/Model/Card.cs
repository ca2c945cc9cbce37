/*
 * Holds a card's type, food value and an Index used for ordering. The three-argument constructor
 * also creates a CardDealingInfo that points back to this card. The two-argument constructor
 * leaves Index at 0 and DealingInfo null.
 */
using System;
using UnityEngine;

namespace Core.API
{   
	// Represents a physical card
	public class Card : IComparable
	{
        public Card(string cardType, int foodValue)
        {
            CardType = cardType;
            FoodValue = foodValue;
        }

        public Card(int index, string cardType, int foodValue)
        {
            Index = index;
            CardType = cardType;
            FoodValue = foodValue;
            _dealingInfo = new CardDealingInfo();
            _dealingInfo.Card = this;
        }

        private CardDealingInfo _dealingInfo;
        public CardDealingInfo DealingInfo
        {
            get { return _dealingInfo; }
        }
        /// <summary>
        /// A unique key to differentiate cards in a deck
        /// </summary>
        public int Index;
        public string CardType;
        public int FoodValue;

        #region IComparable Implementation
        public int CompareTo(object obj) 
        {
            Card c = obj as Card;        
            if (c != null)
            {
                // Sorts ascending by Index: comparing a card with Index 2 to one with Index 5
                // gives -3, so the first card comes earlier.
                return Index - c.Index;
            }
            else
            {                
                // A null or non-Card argument compares as equal rather than throwing.
                return 0;
            }             
        }                  
        #endregion
    }  
}
