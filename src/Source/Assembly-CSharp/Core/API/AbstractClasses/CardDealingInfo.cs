/*
 * Pairs a dealt card with the player who receives it.
 */
namespace Core.API
{
    public class CardDealingInfo
    {
        public IPlayer Player;
        public Card Card;
    }
}
