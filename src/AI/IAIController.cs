/*
 * AI contract bound to a settable player; it picks a food card, plays traits and feeds.
 */
using Core.API;
using UnityEngine;

namespace AI
{
    public interface IAIController
    {
        Core.API.IPlayer Player { get; set; }

        Card ChooseFoodCard();
        Core.TraitPlay PlayTrait();
        Core.FeedPlay Feed();
    }
}
