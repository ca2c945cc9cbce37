/*
 * Asset listing avatar sprites by diet type, each with a base list and three variant lists, plus
 * one outline list. GetAvatarSprite picks a list by type and variant, then indexes it. OnEnable
 * replaces any null list with an empty one, so lookups on an unfilled asset fail on the index, not
 * on a null list.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class SpeciesAvatarManager : ScriptableObject
{
    public List<Sprite> CarnivoreSprites, CarnivoreVariantOneSprites, CarnivoreVariantTwoSprites, CarnivoreVariantThreeSprites;
    public List<Sprite> OmnivoreSprites, OmnivoreVariantOneSprites, OmnivoreVariantTwoSprites, OmnivoreVariantThreeSprites;
    public List<Sprite> OutlineSprites;

    /// <summary>
    /// Fixed at 4, matching the base list plus the three variant lists the lookup selects.
    /// </summary>
    public int NumVariants { get { return 4; } }

    /// <summary>
    /// Variants 1 to 3 pick a variant list; any other value, including 0 or 7, falls back to the
    /// base list. Outline ignores variant, and an unmatched type reads OmnivoreSprites. An index
    /// past the chosen list's end throws.
    /// </summary>
    public Sprite GetAvatarSprite(int avatarIndex, AvatarType avatarType, int variant = 0)
    {
        switch (avatarType)
        {
            case AvatarType.Carnivore:
                switch (variant)
                {
                    case 1:
                        return CarnivoreVariantOneSprites[avatarIndex];
                    case 2:
                        return CarnivoreVariantTwoSprites[avatarIndex];
                    case 3:
                        return CarnivoreVariantThreeSprites[avatarIndex];
                    default:
                        return CarnivoreSprites[avatarIndex];
                }
            case AvatarType.Omnivore:
                switch (variant)
                {
                    case 1:
                        return OmnivoreVariantOneSprites[avatarIndex];
                    case 2:
                        return OmnivoreVariantTwoSprites[avatarIndex];
                    case 3:
                        return OmnivoreVariantThreeSprites[avatarIndex];
                    default:
                        return OmnivoreSprites[avatarIndex];
                }
            case AvatarType.Outline:
                return OutlineSprites[avatarIndex];
            default:
                return OmnivoreSprites[avatarIndex];
        }
    }

    /// <summary>
    /// Counts only CarnivoreSprites; an index below it can still be out of range for a shorter
    /// list.
    /// </summary>
    public int AvatarCount { get { return CarnivoreSprites.Count; } }

    void OnEnable()
    {
        if (CarnivoreSprites == null)
            CarnivoreSprites = new List<Sprite>();
        if (CarnivoreVariantOneSprites == null)
            CarnivoreVariantOneSprites = new List<Sprite>();
        if (CarnivoreVariantTwoSprites == null)
            CarnivoreVariantTwoSprites = new List<Sprite>();
        if (CarnivoreVariantThreeSprites == null)
            CarnivoreVariantThreeSprites = new List<Sprite>();
        if (OmnivoreSprites == null)
            OmnivoreSprites = new List<Sprite>();
        if (OmnivoreVariantOneSprites == null)
            OmnivoreVariantOneSprites = new List<Sprite>();
        if (OmnivoreVariantTwoSprites == null)
            OmnivoreVariantTwoSprites = new List<Sprite>();
        if (OmnivoreVariantThreeSprites == null)
            OmnivoreVariantThreeSprites = new List<Sprite>();
        if (OutlineSprites == null)
            OutlineSprites = new List<Sprite>();
    }
}
