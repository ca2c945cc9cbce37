/*
 * Holds one pending trait play: the card, the chosen action, the target species, its position and
 * trait slot; ResetTraitPlay clears them, with -1 marking no slot.
 */
using Core.API;
using System;
using UnityEngine;

namespace Core
{
    public class TraitPlay
    {
        public API.Card Card;
        public TraitPlayOptions Action;
        public ISpecies Species;
        public SpeciesPosition Position;
        public Int32 TraitSlot;
        public TraitPlay()
        {
        }
        public void ResetTraitPlay()
        {
            this.Card = null;
            this.Action = TraitPlayOptions.None;
            this.Species = null;
            this.Position = SpeciesPosition.Left;
            this.TraitSlot = -1;
        }
    }
}
