using UnityEngine;
using Core.API;

namespace Core.EvoScript
{
    /// <summary>
    /// This stores the mandatory / optional order of invocation a certain trait has
    /// For eg : giraffe feeding is mandatory to be done before bird feeding for COOPERATION trait
    /// </summary>
    public class FeedingOrder
    {
        public string name;
        public bool isMandatory;

        /// <summary>
        /// An order is mandatory unless false is passed explicitly.
        /// </summary>
        public FeedingOrder(string name, bool isMandatory = true)
        {
            this.name = name;
            this.isMandatory = isMandatory;
        }
    }
}
