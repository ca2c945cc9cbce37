using Core.API;

namespace Core.EvoScript
{
    public class EvoTagParamFeeding : EvoTagParamBase
    {
        public GroupFeedingInfo GroupFeedingInfo;

        /// <summary>
        /// Parameters for Feeding tags.
        /// </summary>
        /// <param name="tagName">Name of the tag</param>
        /// <param name="speciesFeedingInfo">Feeding information of a single species</param>
        /// <param name="feedingTrigger">Trigger for the feeding instruction</param>
        public EvoTagParamFeeding(string tagName, SpeciesFeedingInfo speciesFeedingInfo, FeedingTriggerType feedingTrigger) : base(tagName)
        {
            GroupFeedingInfo = new GroupFeedingInfo(feedingTrigger);
            // A null info gives an empty group and leaves species null until an ADD/FEED
            // instruction sets it.
            if(speciesFeedingInfo != null)
            {
                species = speciesFeedingInfo.Species;
                GroupFeedingInfo.SpeciesFeedingInfoList.Add(speciesFeedingInfo);
            }
        }
    }
}
