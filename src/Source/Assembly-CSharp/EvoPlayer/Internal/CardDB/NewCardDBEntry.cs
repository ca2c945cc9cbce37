/*
 * Holds one card's display data: its title, card text, material atlas key, left and right
 * background colors and border style. The class is marked serializable so it can be stored on
 * Unity objects, such as the newCardInfo list in CardView, and every value is set through the
 * single constructor.
 */
namespace Evo.CardDB
{
    [System.Serializable]
    public class NewCardDBEntry
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public int AtlasKeyForMaterial { get; set; } // this one is for the new materials
        public BackgroundColors LeftColor { get; set; }
        public BackgroundColors RightColor { get; set; }
        public BorderType BorderType { get; set; }

        public NewCardDBEntry(string title, string description, int atlasKey, BackgroundColors leftColor, BackgroundColors rightColor, 
            BorderType borderType)
        {
            this.Title = title;
            Description = "[Enter Card Text]";
            AtlasKeyForMaterial = atlasKey;
            LeftColor = leftColor;
            RightColor = rightColor;
            BorderType = borderType;
        }
    }
}
