/*
 * Loads a deck CSV from Resources and turns each data row into a CardState, numbering cards from
 * zero in file order; parsing happens once in the constructor, and CardsInDeck hands back that
 * same list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Core.API;

namespace Core.EvoScript.Deck
{
    public class DeckParser
    {
        private string _path;
        private string _templatePath;

        private List<CardState> _cards;

        private const char CHARACTER_COMMA = ',';
        private const string EXTENSION_CSV = ".csv";

        public DeckParser(string filename)
        {
            _path = Constants.DeckDataFolder + filename;

            _cards = new List<CardState>();

            Parse();
        }

        private void Parse()
        {
            StreamReader reader = new StreamReader(new MemoryStream((Resources.Load(_path) as TextAsset).bytes));

            List<string> deckList = new List<string>();

            while (reader.Peek() > 0)
            {
                deckList.Add(reader.ReadLine());
            }
            // The first line is a header row and is dropped before parsing.
            deckList.RemoveAt(0);

            int counter = 0;
            foreach (string deck in deckList)
            {
                string[] splitDeck = deck.Split(CHARACTER_COMMA);

                CardState state = new CardState();
                state.Index = counter++;
                // Column 0 is ignored; column 1 is the card name and column 2 its integer food
                // value, so a row "7,Climbing,3" yields Name Climbing and FoodValue 3.
                state.Name = splitDeck[1];
                state.FoodValue = Int32.Parse(splitDeck[2]);

                _cards.Add(state);
            }
        }

        public List<CardState> CardsInDeck()
        {
            return _cards;
        }
    }
}
