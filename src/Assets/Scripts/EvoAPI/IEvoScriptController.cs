using System.Collections.Generic;

namespace Core.EvoScript
{
    /// <summary>
    /// Access to the loaded rule set (card types, feeding order, trait scripts) for the game rules.
    /// </summary>
    public interface IEvoScriptController
    {
        List<string> cardTypes { get; }

        Dictionary<int, FeedingOrder> GetFeedingOrderDictionary();
        int GetFeedingOrder(string foodContainer);
        int GetTraitFoodCapacity(string traitName, IEvoTagParam parameters);
        bool IsFeedingMandatory(string foodContainerName);
        void InvokeTag(string tagName, IEvoTagParam parameters);
    }
}
