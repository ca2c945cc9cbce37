using System.Collections.Generic;
using UnityEngine;

namespace Evo.PlaySpace
{
    /// <summary>
    /// Glow over one hot spot of a species badge (a trait slot, the population gem or the body size gem)
    /// showing where the selected card can be dropped.
    /// </summary>
    public class HotSpotGlow : MonoBehaviour
    {
        public GameObject GlowFX;
        public Renderer GlowFXRenderer;

        // FX objects that grow with the hot spot while it is available
        public List<Transform> ScalableTransforms = new List<Transform>();

        public float BRIGHTNESS_AVAILABLE;
        public float BRIGHTNESS_SELECTION;

        private const string PROPERTY_BRIGHTNESS = "_Brightness";
        private const string PROPERTY_COLOR = "_TintColor";

        /// <summary>
        /// traitType is read only for Action. Available and Selected always take the diet colour.
        /// </summary>
        public void UpdateGlowState(GlowState state, bool isCarnivore, string traitType)
        {
            switch (state)
            {
                case GlowState.None:
                    NoGlow();
                    break;

                case GlowState.Available:
                    ShowGlow(BRIGHTNESS_AVAILABLE, GetGlowColor(isCarnivore, string.Empty));
                    break;

                case GlowState.Selected:
                    ShowGlow(BRIGHTNESS_SELECTION, GetGlowColor(isCarnivore, string.Empty));
                    break;

                // a scripted sequence points at the slot that the card of traitType should go to
                case GlowState.Action:
                    ShowGlow(BRIGHTNESS_SELECTION, GetGlowColor(isCarnivore, traitType));
                    break;
            }
        }

        /// <summary>
        /// Returns the live list, not a copy, so callers that change it change this glow's list.
        /// </summary>
        public List<Transform> GetScalableTransforms()
        {
            return ScalableTransforms;
        }

        public void NoGlow()
        {
            GlowFX.SetActive(false);
        }

        /// <summary>
        /// Renderer.material gives this renderer its own material instance, so other glows sharing
        /// the asset keep their values. The values are set before activation so the first shown
        /// frame already has them.
        /// </summary>
        private void ShowGlow(float brightness, Color32 color)
        {
            GlowFXRenderer.material.SetFloat(PROPERTY_BRIGHTNESS, brightness);
            GlowFXRenderer.material.SetColor(PROPERTY_COLOR, color);
            GlowFX.SetActive(true);
        }

        /// <summary>
        /// A trait type missing from the atlas map falls back to the diet colour: red for
        /// carnivores, green otherwise.
        /// </summary>
        private Color32 GetGlowColor(bool isCarnivore, string traitType)
        {
            if (!string.IsNullOrEmpty(traitType))
            {
                var cardTypeToAtlas = EvoManager.Instance.PlaySpaceController.GetLocalPlayerCardContainer().CardTypeToAtlas;
                if (cardTypeToAtlas.ContainsKey(traitType))
                {
                    return CardGlow.GetColorBasedOnBackgroundColor(cardTypeToAtlas[traitType].LeftColor);
                }
            }

            return isCarnivore ? PSConstants.CARD_GLOW_COLOR_RED : PSConstants.CARD_GLOW_COLOR_GREEN;
        }
    }
}
