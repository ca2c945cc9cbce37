/*
 * Holds three inspector-filled lists of creature-creator artwork, header sprites and commissioner
 * names, and returns one entry by a creature index. Each getter checks the index against only the
 * list it reads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class CreatureCreatorManager : ScriptableObject
{
    public List<Sprite> CreatureCreaterImages = new List<Sprite>();
    public List<Sprite> CreatureCreaterHeader = new List<Sprite>();
    public List<String> CreatureCreaterCommissioner = new List<string>();

    /// <summary>
    /// The valid range is 0 to Count-1. Index 3 on a three-item list throws, and so does any index
    /// on an empty list.
    /// </summary>
    public Sprite GetCreatureCreatorImage(int creatureIndex)
    {
        if (creatureIndex < 0 || creatureIndex >= CreatureCreaterImages.Count)
        {
            throw new Exception("Invalid index for dominant species");
        }

        return CreatureCreaterImages[creatureIndex];
    }

    public Sprite GetCreatureCreatorHeader(int creatureIndex)
    {
        if (creatureIndex < 0 || creatureIndex >= CreatureCreaterHeader.Count)
        {
            throw new Exception("Invalid index for dominant species");
        }

        return CreatureCreaterHeader[creatureIndex];
    }

    public string GetCreatureCreatorCommissioner(int creatureIndex)
    {
        if (creatureIndex < 0 || creatureIndex >= CreatureCreaterCommissioner.Count)
        {
            throw new Exception("Invalid index for dominant species");
        }

        return CreatureCreaterCommissioner[creatureIndex];
    }
}
