/*
 * Carries one omnivore feeding event's player, species, prey, food type, source and food counts as
 * public fields.
 */
using System.Collections.Generic;
using Core.API;
using UnityEngine;

public class OmnivoreFeedingAnimationData {
    public int PlayerIndex;
    public int PreyPlayerIndex;
    public PlayerType TypeOfPlayer;
    public int SpeciesIndex;
    public ISpecies Species;
    public ISpecies PreySpecies;
    public bool IsPreyExtinct;
    /// <summary>
    /// Starts empty, not null, so callers may add counts directly.
    /// </summary>
    public Dictionary<string, int> FoodContainers = new Dictionary<string, int>();
    /// <summary>
    /// Unless a caller overrides them, these default to setup feeding, plant food, the WH source
    /// and the origin position.
    /// </summary>
    public FeedingType FeedingType = FeedingType.Setup;
    public FoodType Food = FoodType.plantfood;
    public FoodSourceType Source = FoodSourceType.WH;
    public Vector3 SourcePosition = Vector3.zero;
}
