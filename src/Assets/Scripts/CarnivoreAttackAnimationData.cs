/*
 * Holds one carnivore attack's attacker, prey and outcome flags as public mutable fields with no
 * behavior.
 */
using System.Collections.Generic;
using Core.API;

public class CarnivoreAttackAnimationData {
    public int PlayerIndex;
    public int PreyPlayerIndex;
    public PlayerType TypeOfPlayer;
    public ISpecies Species;
    public ISpecies PreySpecies;
    public bool LostPopulationToHorns;
    public bool IsPreyExtinct;
    public bool WasAnIntelligentAttack;
    /// <summary>
    /// Starts empty rather than null, so callers can add entries directly.
    /// </summary>
    public Dictionary<string, int> FoodContainers = new Dictionary<string, int>();
}
