using System;
using System.Collections.Generic;
using Core.API;

/// <summary>
/// Food scored during a game by each trait combination of one player's species.
/// </summary>
public class SpeciesScoreData
{
    private List<TraitComboContainer> _traitCombos = new List<TraitComboContainer>();
    private List<int> _scores = new List<int>();

    /// <summary>
    /// Adds the food a species gained to the score of its current trait combination.
    /// </summary>
    public void AddScore(ISpecies species, int score)
    {
        TraitComboContainer traitCombo = GetTraitCombo(species);
        int index = _traitCombos.IndexOf(traitCombo);
        if (index < 0)
        {
            _traitCombos.Add(traitCombo);
            _scores.Add(score);
        }
        else
        {
            _scores[index] += score;
        }
    }

    /// <summary>
    /// Orders the trait combinations from the highest score to the lowest.
    /// </summary>
    public void SortTopScoringSpeciesCombo()
    {
        List<int> order = new List<int>();
        for (int i = 0; i < _scores.Count; i++)
        {
            order.Add(i);
        }
        order.Sort((a, b) => _scores[b] != _scores[a] ? _scores[b].CompareTo(_scores[a]) : a.CompareTo(b));

        List<TraitComboContainer> traitCombos = new List<TraitComboContainer>();
        List<int> scores = new List<int>();
        for (int i = 0; i < order.Count; i++)
        {
            traitCombos.Add(_traitCombos[order[i]]);
            scores.Add(_scores[order[i]]);
        }
        _traitCombos = traitCombos;
        _scores = scores;
    }

    /// <summary>
    /// Trait combination with the highest score (after SortTopScoringSpeciesCombo); empty traits if none scored.
    /// </summary>
    public TraitComboContainer GetTopScoringSpeciesForPlayer()
    {
        return _traitCombos.Count > 0 ? _traitCombos[0] : new TraitComboContainer(CardType.Empty, CardType.Empty, CardType.Empty);
    }

    /// <summary>
    /// Adds the scored trait combinations that are creatures of the creature creator not yet unlocked.
    /// </summary>
    public void GetUnlockableTraitCombinations(List<TraitComboContainer> unlockableCombos)
    {
        CreatureCreatorDatabase database = PlatformManager.Instance.GetCreatureCreatorDatabase();
        if (database == null)
        {
            return;
        }

        for (int i = 0; i < _traitCombos.Count; i++)
        {
            int index = database.GetCreatureIndexBasedOnTraitCombo(_traitCombos[i]);
            if (index >= 0 && !database.CreatureCreatorData[index].IsUnlocked && !unlockableCombos.Contains(_traitCombos[i]))
            {
                unlockableCombos.Add(_traitCombos[i]);
            }
        }
    }

    private static TraitComboContainer GetTraitCombo(ISpecies species)
    {
        CardType[] traits = { CardType.Empty, CardType.Empty, CardType.Empty };
        for (int i = 0; i < species.Traits.Count && i < traits.Length; i++)
        {
            CardType cardType;
            if (species.Traits[i] != null && Enum.TryParse(species.Traits[i].CardType, out cardType))
            {
                traits[i] = cardType;
            }
        }
        return new TraitComboContainer(traits[0], traits[1], traits[2]);
    }
}
