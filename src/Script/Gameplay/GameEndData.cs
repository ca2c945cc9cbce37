/*
 * Holds one player's end-game scores; the caller supplies the total rather than it being computed
 * from the three parts.
 */
namespace Evo.PlaySpace {

    public class GameEndData {
        public string PlayerName;
        public int AvatarIndex;
        public int FoodScore;
        public int PopulationScore;
        public int TraitScore;
        public int Total;

        /// <summary>
        /// The total comes before the component scores in this parameter list.
        /// </summary>
        public GameEndData(string playerName, int avatarIndex, int total, int foodScore, int populationScore, int traitScore) {

            PlayerName = playerName;
            AvatarIndex = avatarIndex;
            FoodScore = foodScore;
            PopulationScore = populationScore;
            TraitScore = traitScore;
            Total = total;
        }
    }
}
