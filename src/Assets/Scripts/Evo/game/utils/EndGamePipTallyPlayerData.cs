using UnityEngine;

namespace Evo.PlaySpace
{
    /// <summary>
    /// One player's end game score parts, read from the game statistics by EndGamePipTally.
    /// </summary>
    public class EndGamePipTallyPlayerData
    {
        public int PlayerIndex;
        public string PlayerName;
        public Sprite AvatarPicture;
        public Color AvatarColorPrimary;
        public Color AvatarColorSecondary;

        public int TotalPopulation;
        public int TotalTraits;
        public int TotalMeatFood;
        public int TotalPlantFood;
        public int PlayerTotalScore;
    }
}
