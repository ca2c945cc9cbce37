/*
 * Food container that also reports whether feeding it is mandatory.
 */
namespace Core.API
{
    public interface IFeedable : IFoodContainer
    {
        bool IsMandatoryToFeed();
    }
}
