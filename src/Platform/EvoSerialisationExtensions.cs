/*
 * Converts game objects to and from the plain state records used for saving: deck cards to
 * CardState and back, and loose player values into a PlayerState.
 */
using System.Collections.Generic;
using Core.API;

public static class EvoSerializationExtensions
{
    /// <summary>
    /// Copies each card's type name, food value and index in list order. FoodOnCard is written as 0
    /// for every card, so food sitting on cards is not kept.
    /// </summary>
    public static List<CardState> SerializeDeck(this List<Card> deckToSerialize)
    {
        var newDeck = new List<CardState>();
        for (int i = 0; i < deckToSerialize.Count; i++)
        {
            Card card = deckToSerialize[i];
            CardState state = new CardState();

            state.Name = card.CardType;
            state.FoodValue = card.FoodValue;
            state.Index = card.Index;
            state.FoodOnCard = 0;

            newDeck.Add(state);
        }

        return newDeck;
    }

    /// <summary>
    /// Rebuilds the cards in the same order from index, name and food value. An empty list gives an
    /// empty deck.
    /// </summary>
    public static List<Card> DeserializeDeck(List<CardState> deckToDeserialize)
    {
        var newDeck = new List<Card>();
        for (int i = 0; i < deckToDeserialize.Count; i++)
        {
            CardState state = deckToDeserialize[i];
            Card card = new Card(state.Index, state.Name, state.FoodValue);

            newDeck.Add(card);
        }

        return newDeck;
    }

    /// <summary>
    /// Only builds the record. The species and hand lists are stored by reference, not copied.
    /// </summary>
    public static PlayerState SerializePlayer(string name, string difficulty, string type, string uniqueID, int food, List<SpeciesState> species, List<CardState> hand)
    {
        return new PlayerState()
        {
            Name = name,
            Difficulty = difficulty,
            Type = type,
            PID = uniqueID,
            Food = food,
            Species = species,
            Hand = hand
        };
    }

    public static SpeciesState SerializeSpecies(
        int population,
        int bodySize,
        int foodOnPopulation,
        List<Card> traits)
    {
        var speciesState = new SpeciesState();

        return speciesState;
    }
}
