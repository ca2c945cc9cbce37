/*
 * Acts as a value key for a trait combination. Because the constructor sorts the traits, Equals
 * and GetHashCode treat the same three card types in any order as one combination, which lets
 * List.IndexOf and Contains find it.
 */
using System;
using Core.API;

/// <summary>
/// The three traits of a species, in card type order, so that equal combinations compare equal.
/// </summary>
[Serializable]
public class TraitComboContainer
{
    public CardType[] TraitCombo;

    public TraitComboContainer(CardType first, CardType second, CardType third)
    {
        TraitCombo = new CardType[] { first, second, third };
        // Sorts by the enum's underlying value, so (C, A, B) and (B, C, A) both become (A, B, C).
        Array.Sort(TraitCombo);
    }

    public override bool Equals(object obj)
    {
        TraitComboContainer other = obj as TraitComboContainer;
        if (other == null || other.TraitCombo == null || TraitCombo == null || other.TraitCombo.Length != TraitCombo.Length)
        {
            return false;
        }

        for (int i = 0; i < TraitCombo.Length; i++)
        {
            if (TraitCombo[i] != other.TraitCombo[i])
            {
                return false;
            }
        }
        return true;
    }

    public override int GetHashCode()
    {
        int hash = 17;
        for (int i = 0; TraitCombo != null && i < TraitCombo.Length; i++)
        {
            hash = hash * 31 + (int)TraitCombo[i];
        }
        return hash;
    }
}
