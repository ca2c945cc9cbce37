/*
 * Holds the data for one player's score row: references to that row's UI parts plus working
 * values. It has no methods, so the code that fills and animates the row sets and reads every
 * field.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Evo.PlaySpace
{
    /// <summary>
    /// One player's row of the end game final scores, built by EndGamePipTally from EndGameNameTemplatePrefab.
    /// </summary>
    public class EndGamePipTallyNameTemplate
    {
        public int PlayerIndex;
        public RectTransform ParentTransform;
        public Text PlayerNameText;
        public ColorAvatar AvatarLogic;
        public Image RankingSprite;

        public Image Pipstack;
        /// <summary>
        /// Each row owns its own texture fields, so rows never share pixel data through this class.
        /// </summary>
        public Texture2D TextureInstance;
        public Texture2D CurrentSlicedSection;
        public Color[] CurrentSlicedPixels;
        public RectTransform TransferPipTransform;
        public Image TransferPip;

        public Text TraitsCircleTotalText;
        public Text PopulationCircleTotalText;
        public Text MeatFoodCircleTotalText;
        public Text PlantFoodCircleTotalText;
        public RectTransform EqualsSign;
        public Text TotalPointsUIText;

        public RectTransform FoodBagSpawnPoint;
        public int CurrentHorizontalStackPosition;
        public int TotalPoints;
    }
}
