/*
 * One catalogue record: a creature's trait combination, its progression level and whether the
 * player has unlocked it.
 */
using UnityEngine;

[System.Serializable]
public class CreatureCreatorEntry
{
    public int ProgressionLevel;
    public TraitComboContainer TraitCombo;
    public bool IsUnlocked;

    public CreatureCreatorEntry(TraitComboContainer traitCombo, int progressionLevel, bool isUnlocked = false)
    {
        ProgressionLevel = progressionLevel;
        TraitCombo = traitCombo;
        IsUnlocked = isUnlocked;
    }
}
