/*
 * Asset that stores player avatar sprites and colors by index, AI sprites by personality in three
 * numbered slots, and AI colors by difficulty. Unity does not serialize Dictionary, so
 * OnBeforeSerialize flattens the dictionaries into parallel serialized lists and
 * OnAfterDeserialize rebuilds them. OnEnable fills any null player lists and seeds the
 * dictionaries when they are absent. Every AI getter and setter first adds a missing key, so
 * lookups never throw on a key never seen.
 */
using UnityEngine;
using System.Collections.Generic;
using Core.API;
using System;

[System.Serializable]
public class PlayerAvatarManager : ScriptableObject, ISerializationCallbackReceiver
{
    /// <summary>
    /// Indexed directly; an index outside a list throws. ColorCount reports only PrimaryColors.
    /// </summary>
    public List<Sprite> PlayerSprites;
    public List<Color> PrimaryColors;
    public List<Color> SecondaryColors;

    /// <summary>
    /// Serialized mirror of the dictionaries: entry i of each list belongs to entry i of its key
    /// list.
    /// </summary>
    [SerializeField]
    private List<AIDifficulty> _aiDifficulties;
    [SerializeField]
    private List<AIPersonality> _aiPersonalities;
    [SerializeField]
    private List<Sprite> _aiSprites1;
    [SerializeField]
    private List<Sprite> _aiSprites2;
    [SerializeField]
    private List<Sprite> _aiSprites3;
    [SerializeField]
    private List<Color> _aiPrimaryColors;
    [SerializeField]
    private List<Color> _aiSecondaryColors;
    /// <summary>
    /// The three sprite dictionaries are always given keys together, so they share one key set,
    /// which OnBeforeSerialize relies on.
    /// </summary>
    private Dictionary<AIPersonality, Sprite> _aiSpriteDict1;
    private Dictionary<AIPersonality, Sprite> _aiSpriteDict2;
    private Dictionary<AIPersonality, Sprite> _aiSpriteDict3;
    private Dictionary<AIDifficulty, Color> _aiPimaryDict;
    private Dictionary<AIDifficulty, Color> _aiSecondDict;

    public Sprite GetAvatarSprite(int avatarIndex)
    {
        return PlayerSprites[avatarIndex];
    }

    public Color GetPrimaryColor(int colorIndex)
    {
        return PrimaryColors[colorIndex];
    }

    public Color GetSecondaryColor(int colorIndex)
    {
        return SecondaryColors[colorIndex];
    }

    public int AvatarCount { get { return PlayerSprites.Count; } }
    public int ColorCount { get { return PrimaryColors.Count; } }

    /// <summary>
    /// Slot 0 reads dictionary 1, slot 1 dictionary 2, and any other number dictionary 3, so 5
    /// reads slot 3. A sprite never set returns null.
    /// </summary>
    public Sprite GetAIAvatarSprite(AIDifficulty difficulty, AIPersonality personality, int avatarNumber = 0)
    {
        if (!_aiSpriteDict1.ContainsKey(personality))
        {
            _aiSpriteDict1.Add(personality, null);
            _aiSpriteDict2.Add(personality, null);
            _aiSpriteDict3.Add(personality, null);
        }

        if(avatarNumber == 0)
        {
            return _aiSpriteDict1[personality];
        }
        else if(avatarNumber == 1)
        {
            return _aiSpriteDict2[personality];
        }
        else
        {
            return _aiSpriteDict3[personality];
        }
    }

    public Color GetAIPrimaryColor(AIDifficulty difficulty, AIPersonality personality)
    {
        // A key added here defaults to white, while keys seeded in OnEnable start as new Color(),
        // all zeros.
        if (!_aiPimaryDict.ContainsKey(difficulty))
        {
            _aiPimaryDict.Add(difficulty, Color.white);
        }

        return _aiPimaryDict[difficulty];
    }

    public Color GetAISecondaryColor(AIDifficulty difficulty, AIPersonality personality)
    {
        if (!_aiSecondDict.ContainsKey(difficulty))
        {
            _aiSecondDict.Add(difficulty, Color.white);
        }

        return _aiSecondDict[difficulty];
    }

    /// <summary>
    /// Numbers other than 0, 1 and 2 store nothing, though the personality key is still added.
    /// </summary>
    public void SetAIAvatarSprite(AIDifficulty difficulty, AIPersonality personality, Sprite sprite, int number = 0)
    {
        if (!_aiSpriteDict1.ContainsKey(personality))
        {
            _aiSpriteDict1.Add(personality, null);
            _aiSpriteDict2.Add(personality, null);
            _aiSpriteDict3.Add(personality, null);
        }
        if (number == 0)
        {
            _aiSpriteDict1[personality] = sprite;
        }
        else if (number == 1)
        {
            _aiSpriteDict2[personality] = sprite;
        }
        else if (number == 2)
        {
            _aiSpriteDict3[personality] = sprite;
        }
    }

    public void SetAIPrimaryColor(AIDifficulty difficulty, AIPersonality personality, Color color)
    {
        if (!_aiPimaryDict.ContainsKey(difficulty))
        {
            _aiPimaryDict.Add(difficulty, Color.white);
        }

        _aiPimaryDict[difficulty] = color;
    }

    public void SetAISecondaryColor(AIDifficulty difficulty, AIPersonality personality, Color color)
    {
        if (!_aiSecondDict.ContainsKey(difficulty))
        {
            _aiSecondDict.Add(difficulty, Color.white);
        }

        _aiSecondDict[difficulty] = color;
    }

    void OnEnable()
    {
        if (PlayerSprites == null)
        {
            PlayerSprites = new List<Sprite>();
        }
        if (PrimaryColors == null)
        {
            PrimaryColors = new List<Color>();
        }
        if (SecondaryColors == null)
        {
            SecondaryColors = new List<Color>();
        }
        // Seeding runs only while the dictionaries are null; after deserialization they already
        // exist, so saved values are kept.
        if (_aiSpriteDict1 == null)
        {
            _aiSpriteDict1 = new Dictionary<AIPersonality, Sprite>();
            _aiSpriteDict2 = new Dictionary<AIPersonality, Sprite>();
            _aiSpriteDict3 = new Dictionary<AIPersonality, Sprite>();
            _aiPimaryDict = new Dictionary<AIDifficulty, Color>();
            _aiSecondDict = new Dictionary<AIDifficulty, Color>();
            foreach (AIPersonality personality in Enum.GetValues(typeof(AIPersonality)))
            {
                _aiSpriteDict1.Add(personality, null);
                _aiSpriteDict2.Add(personality, null);
                _aiSpriteDict3.Add(personality, null);
            }
            foreach (AIDifficulty difficulty in Enum.GetValues(typeof(AIDifficulty)))
            {
                // new Color() has all four channels at zero, so seeded colors are transparent
                // black until set.
                _aiPimaryDict.Add(difficulty, new Color());
                _aiSecondDict.Add(difficulty, new Color());
            }
        }


    }

    public void OnBeforeSerialize()
    {
        // Reuses the lists when present, else creates them; either way they are refilled below
        // from scratch.
        if(_aiDifficulties != null)
        {
            _aiDifficulties.Clear();
            _aiPersonalities.Clear();
            _aiSprites1.Clear();
            _aiSprites2.Clear();
            _aiSprites3.Clear();
            _aiPrimaryColors.Clear();
            _aiSecondaryColors.Clear();
        }
        else
        {
            _aiDifficulties = new List<AIDifficulty>();
            _aiPersonalities = new List<AIPersonality>();
            _aiSprites1 = new List<Sprite>();
            _aiSprites2 = new List<Sprite>();
            _aiSprites3 = new List<Sprite>();
            _aiPrimaryColors = new List<Color>();
            _aiSecondaryColors = new List<Color>();
        }

        // Walks dictionary 1's keys and reads the other two by the same key, keeping the four
        // lists index-aligned.
        foreach(KeyValuePair<AIPersonality, Sprite> kvp in _aiSpriteDict1)
        {
            _aiPersonalities.Add(kvp.Key);
            _aiSprites1.Add(_aiSpriteDict1[kvp.Key]);
            _aiSprites2.Add(_aiSpriteDict2[kvp.Key]);
            _aiSprites3.Add(_aiSpriteDict3[kvp.Key]);
        }

        // Colors are flattened the same way, keyed by difficulty.
        foreach (KeyValuePair<AIDifficulty, Color> kvp in _aiPimaryDict)
        {
            _aiDifficulties.Add(kvp.Key);
            _aiPrimaryColors.Add(_aiPimaryDict[kvp.Key]);
            _aiSecondaryColors.Add(_aiSecondDict[kvp.Key]);
        }
    }

    public void OnAfterDeserialize()
    {
        // New dictionaries each time, so entries left from before deserialization are dropped.
        _aiSpriteDict1 = new Dictionary<AIPersonality, Sprite>();
        _aiSpriteDict2 = new Dictionary<AIPersonality, Sprite>();
        _aiSpriteDict3 = new Dictionary<AIPersonality, Sprite>();
        _aiPimaryDict = new Dictionary<AIDifficulty, Color>();
        _aiSecondDict = new Dictionary<AIDifficulty, Color>();

        // The sprite lists are read up to the key list's count, so they must be at least as long.
        // A repeated key lets the later entry overwrite the earlier one.
        for (int i = 0; i < _aiPersonalities.Count; i++)
        {
            if(!_aiSpriteDict1.ContainsKey(_aiPersonalities[i]))
            {
                _aiSpriteDict1.Add(_aiPersonalities[i], null);
                _aiSpriteDict2.Add(_aiPersonalities[i], null);
                _aiSpriteDict3.Add(_aiPersonalities[i], null);
            }
            _aiSpriteDict1[_aiPersonalities[i]] = _aiSprites1[i];
            _aiSpriteDict2[_aiPersonalities[i]] = _aiSprites2[i];
            _aiSpriteDict3[_aiPersonalities[i]] = _aiSprites3[i];
        }

        for (int i = 0; i < _aiDifficulties.Count; i++)
        {
            if (!_aiPimaryDict.ContainsKey(_aiDifficulties[i]))
            {
                _aiPimaryDict.Add(_aiDifficulties[i], new Color());
                _aiSecondDict.Add(_aiDifficulties[i], new Color());
            }
            _aiPimaryDict[_aiDifficulties[i]] = _aiPrimaryColors[i];
            _aiSecondDict[_aiDifficulties[i]] = _aiSecondaryColors[i];
        }
    }
}
