/*
 * Keeps inactive CardUI objects made from CardPrefab, with 28 created in Awake. A request takes
 * the most recently added card and creates one more when the pool is empty. A returned card is
 * Reset and deactivated before it goes back in, while the caller must activate a card it takes
 * out.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Evo.PlaySpace
{
    public class CardPool : MonoBehaviour
    {
        public GameObject CardPrefab;

        private const int _initialPoolCount = 28;

        private List<CardUI> Cards = new List<CardUI>();

        private void Awake()
        {
            AddNewCardsToPool(_initialPoolCount);
        }

        public CardUI GetCardFromPool()
        {
            if (Cards.Count == 0)
            {
                AddNewCardsToPool(1);
            }

            // Taking from the end makes the pool last-in, first-out and avoids shifting the list.
            CardUI card = Cards[Cards.Count - 1];
            Cards.RemoveAt(Cards.Count - 1);
            return card;
        }

        public void AddNewCardToPool(CardUI card)
        {
            card.Reset();
            card.gameObject.SetActive(false);
            Cards.Add(card);
        }

        private void AddNewCardsToPool(int count)
        {
            for (int i = 0; i < count; i++)
            {
                GameObject go = Instantiate(CardPrefab);
                go.SetActive(false);
                Cards.Add(go.GetComponent<CardUI>());
            }
        }
    }

}
