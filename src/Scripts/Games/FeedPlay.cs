/*
 * Holds the species, target player, target species and discarded cards chosen for one feeding
 * action.
 */
using Core.API;
using System.Collections.Generic;
using UnityEngine;

namespace Core
{
    public class FeedPlay
    {
        public List<Card> Discard = new List<Card>();
        public ISpecies Species;
        public IPlayer TargetPlayer;
        public ISpecies TargetSpecies;

        public FeedPlay()
        {
        }

        /// <summary>
        /// Empties Discard in place, so the same list instance stays in use.
        /// </summary>
        public void ResetFeedPlay()
        {
            Species = null;
            TargetPlayer = null;
            TargetSpecies = null;
            Discard.Clear();
        }
    }
}
