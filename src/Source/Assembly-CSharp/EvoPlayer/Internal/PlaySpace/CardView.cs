/*
 * Renders a card face. SetCardType turns a trait script name into an index into the cards list. It
 * places that entry's FrontCardMaterial in the mesh's second material slot and shows direction
 * arrows for a few traits. The remaining methods toggle the food value text and the shader's leaf
 * flag, set or tween float properties on the front material, and switch the card and leaf between
 * layer 0 and layer 21. CardData describes one trait's assets.
 */
using Evo.CardDB;
using DG.Tweening;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;

namespace Evo.PlaySpace
{
    public class CardView : MonoBehaviour
    {
        /// <summary>
        /// Indexed by SetCardType, which uses indexes up to 17, so the list needs at least 18
        /// entries.
        /// </summary>
        public List<CardData> cards = new List<CardData>();
        

        // New Card Info
        public GameObject Card;
        public GameObject Leaf;
        public List<NewCardDBEntry> newCardInfo = new List<NewCardDBEntry>();
        public const string CARD_BACK = "CardBack.txt";
        public TextMeshPro FoodValue;
        public GameObject RightArrow;
        public GameObject LeftArrow;
        public bool IsScaledUpCard = false;
        public Renderer cardMesh;
        /// <summary>
        /// Remembered so SwitchToIcon can reapply the same card type.
        /// </summary>
        private string scriptName;
        private const string INTELLIGENCE_CARD = "Intelligence";
        private const float INTELLIGENCE_DESCRIPTION_Y = -2.5f;
        private const float INTELLIGENCE_FOOD_Y = -2.45f;
        private const float FOOD_CARD_ON_X = 0.27f;
        private const float FOOD_CARD_OFF_X = 0f;
        private const string EXTENSION_TXT = ".txt";
        public bool isFlipped = true;
        public bool ShowFoodValue = true;

        private Vector3 _descriptionDefaultY;

        private const string BACKGROUND_IMAGE = "_BackgroundImage";
        private const string IMAGE_TILE = "_ImageTileOff23";
        private const string IMAGE_OPACITY = "_ImageOpacity";
        private const string CARD_BACK_TOGGLE = "_BackofCardonoff";
        private const string BORDER = "_BorderPlain3Leafy4Off23";
        private const string LEAF_TOGGLE = "_LeafOnOff";
        private const string COLOR_LEFT = "_ColorLeft";
        private const string COLOR_RIGHT = "_ColorRight";
        private const string COLOR_FILL = "_ColorFill";

        public const float MIN_IMAGE_OPACITY = 0.65f;

        private void Setup()
        {
            FoodValue.renderer.shadowCastingMode = ShadowCastingMode.Off;
            FoodValue.renderer.receiveShadows = false;
        }


        /// <summary>
        /// The showFoodValue argument is not read in this method; food visibility is set through
        /// SetFoodValueEnabled.
        /// </summary>
        public void SetCardType(string scriptName, bool showFoodValue = true)
        {
            this.scriptName = scriptName;
            // Renderer.materials returns a copy of the array, so the change only takes effect when
            // the array is assigned back below.
            Material[] materials = this.cardMesh.GetComponent<Renderer>().materials;

            int index = 0;

            // A name that matches no case, including null, keeps index 0 and shows the Ambush
            // material.
            switch (scriptName)
            {
                case "Ambush":
                    index = 0;
                    break;
                case "Burrowing": 
                    index = 1;
                    break;
                case "Carnivore":
                    index = 3;
                    break;
                case "Climbing":
                    index = 4;
                    break;
                case "CoOperation":
                    index = 5;
                    break;
                case "DefensiveHerding":
                    index = 6;
                    break;
                case "FatTissue":
                    index = 7;
                    break;
                case "Fertile":
                    index = 8;
                    break;
                case "Foraging":
                    index = 9;
                    break;
                case "HardShell":
                    index = 10;
                    break;
                case "Horns":
                    index = 11;
                    break;
                case INTELLIGENCE_CARD:
                    index = 12;
                    break;
                case "LongNeck":
                    index = 13;
                    break;
                case "PackHunting":
                    index = 14;
                    break;
                case "Scavenger":
                    index = 15;
                    break;
                case "Symbiosis":
                    index = 16;
                    break;
                case "WarningCall":
                    index = 17;
                    break;
            }

            // The mesh needs at least two material slots; slot 1 holds the card front.
            materials[1] = this.cards[index].FrontCardMaterial;
            this.cardMesh.materials = materials;

            RightArrow.SetActive(false);
            LeftArrow.SetActive(false);

            // CoOperation and Symbiosis show the right arrow only, WarningCall shows both, and
            // every other trait shows none because both arrows were just hidden.
            if (scriptName == "CoOperation" || scriptName == "Symbiosis")
            {
                RightArrow.SetActive(true);
            }
            else if (scriptName == "WarningCall")
            {
                RightArrow.SetActive(true);
                LeftArrow.SetActive(true);
            }

        }

        private float GetBorderValue(BorderType border)
        {
            switch (border)
            {
                case BorderType.Plain: return 3;
                case BorderType.Leafy: return 4;
                default: throw new System.Exception();
            }

        }

        // expects one of the 4 valid colors
        private Color GetColor(BackgroundColors color)
        {
            switch (color)
            {
                case BackgroundColors.Red: return new Color32(235, 57, 75, 255);
                case BackgroundColors.Tan: return new Color32(176, 148, 133, 255);
                case BackgroundColors.Green: return new Color32(99, 182, 72, 255);
                case BackgroundColors.Yellow: return new Color32(255, 209, 0, 255);
                default: throw new System.Exception("Only four available colors");
            }
        }

        public void SetValue(int value)
        {
            FoodValue.text = value.ToString();
        }

        /// <summary>
        /// Shows or hides the food value text and the card mesh together.
        /// </summary>
        public void EnableRenderers(bool isEnabled)
        {
            FoodValue.gameObject.SetActive(isEnabled);
            cardMesh.gameObject.SetActive(isEnabled);
        }

        /// <summary>
        /// Only the false case does anything: it reapplies the stored card type and the stored
        /// food-value visibility.
        /// </summary>
        public void SwitchToIcon(bool isIcon)
        {
            if (!isIcon)
            {
                SetCardType(scriptName);
                SetFoodValueEnabled(ShowFoodValue);
            }
        }

        public void SetFoodValueEnabled(bool isEnabled)
        {
            FoodValue.gameObject.SetActive(isEnabled);
            // Renderer.material is the first slot. The leaf flag is set there, while the two
            // property methods below use slot 1.
            cardMesh.material.SetInt(LEAF_TOGGLE, isEnabled ? 1 : 0);
            // Stored so SwitchToIcon(false) can restore the same visibility.
            ShowFoodValue = isEnabled;
        }

        public void TweenPropertyValueOnMaterial(string propertyName, float value, float duration)
        {
            // Tweens a named float on the front material over the given duration, for example from
            // its current value to 0 over 0.5 s.
            cardMesh.materials[1].DOFloat(value, propertyName, duration);
        }

        public void SetPropertyValueOnMaterial(string propertyName, float value)
        {
            cardMesh.materials[1].SetFloat(propertyName, value);
        }

        public void SetLayer(bool setToWorldLayer)
        {
            // Layer 0 is Unity's Default layer. Only these two objects change layer, because Unity
            // does not pass a layer down to child objects.
            Card.layer = setToWorldLayer ? 21 : 0;
            Leaf.layer = setToWorldLayer ? 21 : 0;
        }
    }

    /// <summary>
    /// Assets for one trait; of these fields, this file reads only FrontCardMaterial.
    /// </summary>
    [Serializable]
    public class CardData
    {
        public string Script;
        public string Title;
        public string Description;
        public Texture2D BackgroundImage;
        public Texture2D ForegroundImage;
        public Sprite SpriteImage;
        public Texture2D TraitIcon;
        public ArrowDirections ArrowDirection;
        public Material FrontCardMaterial;
    }
}
