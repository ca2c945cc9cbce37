/*
 * Shows a tooltip for an end-game scoring circle while the mouse is over its collider. Unity calls
 * OnMouseOver every frame the pointer stays over it, so the tooltip is repositioned at this
 * transform, given the term picked from PointType, and enabled each frame; OnMouseExit hides it.
 */
namespace Evo.PlaySpace
{
    using UnityEngine;

    public class EndGamePointCircles : MonoBehaviour
    {
        public PointType PointType;

        private const string TRAIT_POINTS      = "Trait_Points";
        private const string POPULATION_POINTS = "Population_Points";
        private const string PLANT_POINTS      = "Plant_Points";
        private const string MEAT_POINTS       = "Meat_Points";


        public void OnMouseOver()
        {
            PlaySpaceController playSpaceController = EvoManager.Instance.PlaySpaceController;
            playSpaceController.UIController.SetToolTipDisplayParameters(this.transform.position, this.GetToolTipTerm(), true, false);
            playSpaceController.UIController.SetToolTipEnabled(true);
        }


        public void OnMouseExit()
        {
            EvoManager.Instance.PlaySpaceController.UIController.SetToolTipEnabled(false);
        }


        /// <summary>
        /// Maps each of the four handled PointType values to its term string; any other value
        /// returns null, which is then passed to the tooltip.
        /// </summary>
        private string GetToolTipTerm()
        {
            switch (this.PointType)
            {
                case PointType.Population:
                    return POPULATION_POINTS;

                case PointType.Trait:
                    return TRAIT_POINTS;

                case PointType.Plant:
                    return PLANT_POINTS;

                case PointType.Meat:
                    return MEAT_POINTS;
            }
            return null;
        }
    }
}
