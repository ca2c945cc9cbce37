using UnityEngine;

namespace Evo.PlaySpace
{
    public class ToolTipCard : MonoBehaviour
    {
        public CardGlow CardGlow;
        public CardView CardView;
        public BoxCollider BoxCollider;
        public Animator ToolTipCardAnimator;
        public Transform CardTransform;

        private const float CARD_SCALE = 0.9f;
        private const float ZOOM_IN_SCALE = 2f;
        
        //cached value to store initial tooltip position ( its favored position ) 
        public Vector3 InitialPosition;

        private void Awake()
        {
            // Captured in Awake, before other scripts can move the card, so it holds the scene
            // placement.
            InitialPosition = this.transform.position;
        }

        /// <summary>
        /// Reset the Tooltip card to original state when idle
        /// </summary>
        public void Reset()
        {
            //Disable all the visual elements.
            UpdateGlowOnCard(GlowState.None);

            //Update rotation and scale to original
            transform.localScale = new Vector3(ZOOM_IN_SCALE, ZOOM_IN_SCALE, ZOOM_IN_SCALE);
            transform.eulerAngles = Vector3.zero;
        }

        /// <summary>
        /// cardType is used only by the Selected case outside the food card phase.
        /// </summary>
        public void UpdateGlowOnCard(GlowState type, string cardType = "")
        {
            // Only None and Selected are handled; any other GlowState leaves the glow unchanged.
            switch (type)
            {
                case GlowState.None:
                    CardGlow.NoGlow();
                    CardGlow.UpdateLeafGlow(GlowState.None);
                    break;
                case GlowState.Selected:
                    // In the food card phase, a selected tooltip shows the available leaf glow
                    // rather than the card's selected glow.
                    if (EvoManager.Instance.EvoAPI.ActivePhase == Core.API.Phase.FOOD_CARD)
                    {
                        CardGlow.UpdateLeafGlow(GlowState.Available);
                    }
                    else
                    {
                        CardGlow.SelectedGlow(true, cardType);
                    }

                    break;
            }
        }

        /// <summary>
        /// Plays the tooltip card's in or out animation.
        /// </summary>
        public void PlayToolTipAnimation(bool isEnabling)
        {
            // Leaves any recorder playback mode so the following Play call drives the state
            // machine.
            ToolTipCardAnimator.StopPlayback();
            if (isEnabling)
            {
                // Only the in path resets scale, and it starts with zero Z scale; the out clip
                // plays from whatever scale is current.
                CardTransform.localScale = new Vector3(1f, 1f, 0f);
                ToolTipCardAnimator.Play("ToolTipCardIn");
            }
            else
            {
                ToolTipCardAnimator.Play("ToolTipCardOut");
            }
        }
    }
}
