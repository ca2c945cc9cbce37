/*
 * Holds the fixed catalogue of creatures, each identified by a combination of three trait card
 * types, together with whether it is unlocked. The constructor builds the full list in a fixed
 * order. Each entry's position in that list is the creature index used by the UI for sprite,
 * header and commissioner lookups, and for setting IsUnlocked after a game.
 * GetCreatureIndexBasedOnTraitCombo maps a combination reported by game statistics back to that
 * index.
 */
using Core.API;
using System.Collections.Generic;
using System.Runtime;

/// <summary>
/// Serializable so that its public fields, including every entry's IsUnlocked flag, can be stored
/// and restored by serializers that honour this attribute, such as Unity's.
/// </summary>
[System.Serializable]
public class CreatureCreatorDatabase
{
    /// <summary>
    /// Matches the number of entries the constructor adds; keep the two in step if entries are
    /// added or removed.
    /// </summary>
    public int CreatureCount = 46;
    /// <summary>
    /// List position is the creature index. Inserting or reordering entries shifts the index of
    /// every later creature, which changes which image, header and unlock flag belong to which
    /// combination.
    /// </summary>
    public List<CreatureCreatorEntry> CreatureCreatorData = new List<CreatureCreatorEntry>();

    /// <summary>
    /// Adds 46 entries, all locked, each with three CardType traits; the comment above each entry
    /// names its traits in readable form. Order is significant, because list position and
    /// ProgressionLevel both come from insertion order.
    /// </summary>
    public CreatureCreatorDatabase()
    {
        // Post-incremented on each add, so the first entry gets 0 and the last gets 45, and every
        // entry's ProgressionLevel equals its list index.
        int progressionIndex = 0;

        //- Burrowing - Co-Operation - Long Neck
        CreatureCreatorData.Add(new CreatureCreatorEntry(new TraitComboContainer(CardType.Burrowing, CardType.CoOperation, CardType.LongNeck), progressionIndex++, false));
        //- Carnivore - Fat Tissue - Intelligence
        CreatureCreatorData.Add(new CreatureCreatorEntry(new TraitComboContainer(CardType.Carnivore, CardType.FatTissue, CardType.Intelligence), progressionIndex++, false));
        //- Co-Operation - Horns - Scavenger
        CreatureCreatorData.Add(new CreatureCreatorEntry(new TraitComboContainer(CardType.CoOperation, CardType.Horns, CardType.Scavenger), progressionIndex++, false));
        //- Defensive Herding - Fertile - Foraging
        CreatureCreatorData.Add(new CreatureCreatorEntry(new TraitComboContainer(CardType.DefensiveHerding, CardType.Fertile, CardType.Foraging), progressionIndex++, false));
        //- Ambush - Carnivore - Fat Tissue
        CreatureCreatorData.Add(new CreatureCreatorEntry(new TraitComboContainer(CardType.Ambush, CardType.Carnivore, CardType.FatTissue), progressionIndex++, false));
        //- Co-Operation - Scavenger - Symbiosis
        CreatureCreatorData.Add(new CreatureCreatorEntry(new TraitComboContainer(CardType.CoOperation, CardType.Scavenger, CardType.Symbiosis), progressionIndex++, false));
        //- Defensive Herding - Fertile - Intelligence
        CreatureCreatorData.Add(new CreatureCreatorEntry(new TraitComboContainer(CardType.DefensiveHerding, CardType.Fertile, CardType.Intelligence), progressionIndex++, false));
        //- Burrowing - Fat Tissue - Long Neck
        CreatureCreatorData.Add(new CreatureCreatorEntry(new TraitComboContainer(CardType.Burrowing, CardType.FatTissue, CardType.LongNeck), progressionIndex++, false));
        //- Ambush - Carnivore - Intelligence
        CreatureCreatorData.Add(new CreatureCreatorEntry(new TraitComboContainer(CardType.Ambush, CardType.Carnivore, CardType.Intelligence), progressionIndex++, false));
        //- Burrowing - Foraging - Long Neck
        CreatureCreatorData.Add(new CreatureCreatorEntry(new TraitComboContainer(CardType.Burrowing, CardType.Foraging, CardType.LongNeck), progressionIndex++, false));
        //- Carnivore - Climbing - Fat Tissue
        CreatureCreatorData.Add(new CreatureCreatorEntry(new TraitComboContainer(CardType.Carnivore, CardType.Climbing, CardType.FatTissue), progressionIndex++, false));
        //- Fertile - Foraging - Symbiosis
        CreatureCreatorData.Add(new CreatureCreatorEntry(new TraitComboContainer(CardType.Fertile, CardType.Foraging, CardType.Symbiosis), progressionIndex++, false));
        //- Co-Operation - Hard Shell - Warning Call
        CreatureCreatorData.Add(new CreatureCreatorEntry(new TraitComboContainer(CardType.CoOperation, CardType.HardShell, CardType.WarningCall), progressionIndex++, false));
        //- Co-Operation - Fertile - Symbiosis
        CreatureCreatorData.Add(new CreatureCreatorEntry(new TraitComboContainer(CardType.CoOperation, CardType.Fertile, CardType.Symbiosis), progressionIndex++, false));
        //- Burrowing - Climbing - Foraging
        CreatureCreatorData.Add(new CreatureCreatorEntry(new TraitComboContainer(CardType.Burrowing, CardType.Climbing, CardType.Foraging), progressionIndex++, false));
        //- Carnivore - Fertile - Pack Hunting
        CreatureCreatorData.Add(new CreatureCreatorEntry(new TraitComboContainer(CardType.Carnivore, CardType.Fertile, CardType.PackHunting), progressionIndex++, false));
        //- Co-Operation - Symbiosis - Warning Call
        CreatureCreatorData.Add(new CreatureCreatorEntry(new TraitComboContainer(CardType.CoOperation, CardType.Symbiosis, CardType.WarningCall), progressionIndex++, false));
        //- Co-Operation - Fat Tissue - Foraging
        CreatureCreatorData.Add(new CreatureCreatorEntry(new TraitComboContainer(CardType.CoOperation, CardType.FatTissue, CardType.Foraging), progressionIndex++, false));
        //- Carnivore - Climbing - Pack Hunting
        CreatureCreatorData.Add(new CreatureCreatorEntry(new TraitComboContainer(CardType.Carnivore, CardType.Climbing, CardType.PackHunting), progressionIndex++, false));
        //- Co-Operation - Foraging - Symbiosis
        CreatureCreatorData.Add(new CreatureCreatorEntry(new TraitComboContainer(CardType.CoOperation, CardType.Foraging, CardType.Symbiosis), progressionIndex++, false));
        //- Ambush - Carnivore - Pack Hunting
        CreatureCreatorData.Add(new CreatureCreatorEntry(new TraitComboContainer(CardType.Ambush, CardType.Carnivore, CardType.PackHunting), progressionIndex++, false));
        //- Co-Operation - Foraging - Long Neck
        CreatureCreatorData.Add(new CreatureCreatorEntry(new TraitComboContainer(CardType.CoOperation, CardType.Foraging, CardType.LongNeck), progressionIndex++, false));
        //- Climbing - Co-Operation - Long Neck
        CreatureCreatorData.Add(new CreatureCreatorEntry(new TraitComboContainer(CardType.Climbing, CardType.CoOperation, CardType.LongNeck), progressionIndex++, false));
        //- Fat Tissue - Hard Shell - Horns
        CreatureCreatorData.Add(new CreatureCreatorEntry(new TraitComboContainer(CardType.FatTissue, CardType.HardShell, CardType.Horns), progressionIndex++, false));
        //- Ambush - Carnivore - Climbing
        CreatureCreatorData.Add(new CreatureCreatorEntry(new TraitComboContainer(CardType.Ambush, CardType.Carnivore, CardType.Climbing), progressionIndex++, false));
        //- Carnivore - Fat Tissue - Pack Hunting
        CreatureCreatorData.Add(new CreatureCreatorEntry(new TraitComboContainer(CardType.Carnivore, CardType.FatTissue, CardType.PackHunting), progressionIndex++, false));
        //- Carnivore - Intelligence - Pack Hunting
        CreatureCreatorData.Add(new CreatureCreatorEntry(new TraitComboContainer(CardType.Carnivore, CardType.Intelligence, CardType.PackHunting), progressionIndex++, false));
        //- Defensive Herding - Foraging - Long Neck
        CreatureCreatorData.Add(new CreatureCreatorEntry(new TraitComboContainer(CardType.DefensiveHerding, CardType.Foraging, CardType.LongNeck), progressionIndex++, false));
        //- Fat Tissue - Fertile - Horns
        CreatureCreatorData.Add(new CreatureCreatorEntry(new TraitComboContainer(CardType.FatTissue, CardType.Fertile, CardType.Horns), progressionIndex++, false));
        //- Co-Operation - Defensive Herding - Intelligence
        CreatureCreatorData.Add(new CreatureCreatorEntry(new TraitComboContainer(CardType.CoOperation, CardType.DefensiveHerding, CardType.Intelligence), progressionIndex++, false));
        //- Co-Operation - Defensive Herding - Scavenger
        CreatureCreatorData.Add(new CreatureCreatorEntry(new TraitComboContainer(CardType.CoOperation, CardType.DefensiveHerding, CardType.Scavenger), progressionIndex++, false));
        //- Climbing - Defensive Herding - Fertile
        CreatureCreatorData.Add(new CreatureCreatorEntry(new TraitComboContainer(CardType.Climbing, CardType.DefensiveHerding, CardType.Fertile), progressionIndex++, false));
        //- Climbing - Fat Tissue - Hard Shell
        CreatureCreatorData.Add(new CreatureCreatorEntry(new TraitComboContainer(CardType.Climbing, CardType.FatTissue, CardType.HardShell), progressionIndex++, false));
        //- Co-Operation - Hard Shell - Scavenger
        CreatureCreatorData.Add(new CreatureCreatorEntry(new TraitComboContainer(CardType.CoOperation, CardType.HardShell, CardType.Scavenger), progressionIndex++, false));
        //- Climbing - Co-Operation - Scavenger
        CreatureCreatorData.Add(new CreatureCreatorEntry(new TraitComboContainer(CardType.Climbing, CardType.CoOperation, CardType.Scavenger), progressionIndex++, false));
        //- Co-Operation - Horns - Warning Call
        CreatureCreatorData.Add(new CreatureCreatorEntry(new TraitComboContainer(CardType.CoOperation, CardType.Horns, CardType.WarningCall), progressionIndex++, false));
        //- Fertile - Foraging - Horns
        CreatureCreatorData.Add(new CreatureCreatorEntry(new TraitComboContainer(CardType.Fertile, CardType.Foraging, CardType.Horns), progressionIndex++, false));
        //- Fat Tissue - Hard Shell - Scavenger
        CreatureCreatorData.Add(new CreatureCreatorEntry(new TraitComboContainer(CardType.FatTissue, CardType.HardShell, CardType.Scavenger), progressionIndex++, false));
        //- Fat Tissue - Hard Shell - Long Neck
        CreatureCreatorData.Add(new CreatureCreatorEntry(new TraitComboContainer(CardType.FatTissue, CardType.HardShell, CardType.LongNeck), progressionIndex++, false));
        //- Co-Operation - Foraging - Horns
        CreatureCreatorData.Add(new CreatureCreatorEntry(new TraitComboContainer(CardType.CoOperation, CardType.Foraging, CardType.Horns), progressionIndex++, false));
        //- Burrowing - Co-Operation - Intelligence
        CreatureCreatorData.Add(new CreatureCreatorEntry(new TraitComboContainer(CardType.Burrowing, CardType.CoOperation, CardType.Intelligence), progressionIndex++, false));
        //- Fertile - Foraging - Hard Shell
        CreatureCreatorData.Add(new CreatureCreatorEntry(new TraitComboContainer(CardType.Fertile, CardType.Foraging, CardType.HardShell), progressionIndex++, false));
        //- Burrowing - Fat Tissue - Scavenger
        CreatureCreatorData.Add(new CreatureCreatorEntry(new TraitComboContainer(CardType.Burrowing, CardType.FatTissue, CardType.Scavenger), progressionIndex++, false));
        //- Foraging - Long Neck - Symbiosis
        CreatureCreatorData.Add(new CreatureCreatorEntry(new TraitComboContainer(CardType.Foraging, CardType.LongNeck, CardType.Symbiosis), progressionIndex++, false));
        //- Burrowing - Fat Tissue - Foraging
        CreatureCreatorData.Add(new CreatureCreatorEntry(new TraitComboContainer(CardType.Burrowing, CardType.FatTissue, CardType.Foraging), progressionIndex++, false));
        //- Foraging - Hard Shell - Warning Call
        CreatureCreatorData.Add(new CreatureCreatorEntry(new TraitComboContainer(CardType.Foraging, CardType.HardShell, CardType.WarningCall), progressionIndex++, false));
    }

    /// <summary>
    /// Linear search that returns the position of the first entry whose combination equals the
    /// given one, or -1 when none matches. Matching relies entirely on TraitComboContainer's
    /// Equals.
    /// </summary>
    public int GetCreatureIndexBasedOnTraitCombo(TraitComboContainer traitCombo)
    {
        for (int i = 0; i < CreatureCreatorData.Count; i++)
        {
            // Because only the first match is returned, a combination listed twice would always
            // resolve to its earlier entry.
            if (CreatureCreatorData[i].TraitCombo.Equals(traitCombo))
            {
                return i;
            }
        }
        // Callers receive -1 for a combination that is not in the catalogue.
        return -1;
    }
}
