/*
 * Drives a card's highlight. Its two visuals are an outline glow renderer whose left and right
 * colors come from the card's type, and a food leaf that grows and shows LeafFX. In the FOOD_CARD
 * phase, availability is shown only by scaling the leaf up with a DOTween tween and turning LeafFX
 * on. In other phases the outline is colored from the local player's card-type table, set to the
 * available brightness and shown. Selection only raises brightness, unless the card is a scaled-up
 * copy, and NoGlow hides the outline and shrinks the leaf back.
 */
using DG.Tweening;
using Evo;
using Evo.PlaySpace;
using UnityEngine;

public class CardGlow : MonoBehaviour
{
    public CardUI CardUI;
    public GameObject LeafFX;
    public Renderer CardGlowRenderer;
    public Renderer LeafGlowRenderer;

    /// <summary>
    /// Inspector-set brightness values written to the glow shader's _GlowBrightness float.
    /// </summary>
    public float BRIGHTNESS_SELECTION;
    public float BRIGHTNESS_AVAILABLE;
    
    private const string PROPERTY_LEFTGLOW = "_LeftColor";
    private const string PROPERTY_RIGHTGLOW = "_RightColor";
    private const string PROPERTY_BRIGHTNESS = "_GlowBrightness";
    private const string PROPERTY_COLOR = "_Color";
    
    private const float FOOD_LEAF_SCALING_DURATION = 0.25f;
    private const float FOOD_LEAF_SCALE = 2f;

    private void Awake()
    {
    }

    /// <summary>
    /// During FOOD_CARD only the leaf changes and the outline renderer is left as it is. In every
    /// other phase the outline is recolored from CardUI.card, so a card must be bound first.
    /// </summary>
    public void AvailableGlow()
    {
        if (EvoManager.Instance.EvoAPI.ActivePhase == Core.API.Phase.FOOD_CARD)
        {
            UpdateLeafGlow(GlowState.Available);
        }
        else
        {
            SetColorToMatchCardType(CardUI.card.CardType);

            SetBrightness(BRIGHTNESS_AVAILABLE);
            SetGlowsEnabled(true);
        }
    }

    /// <summary>
    /// Sets the two glow colors directly, with no lookup by card type.
    /// </summary>
    public void ChangeGlowColor(Color32 left, Color32 right)
    {
        CardGlowRenderer.material.SetColor(PROPERTY_LEFTGLOW, left);
        CardGlowRenderer.material.SetColor(PROPERTY_RIGHTGLOW, right);
    }

    /// <summary>
    /// Without isScaledUpCard the colors and on/off state stay as they were, and only brightness
    /// changes.
    /// </summary>
    public void SelectedGlow(bool isScaledUpCard = false, string cardType = "")
    {
        if (isScaledUpCard)
        {
            SetColorToMatchCardType(cardType);
            SetGlowsEnabled(true);
        }

        SetBrightness(BRIGHTNESS_SELECTION);
    }

    public void NoGlow()
    {
        SetGlowsEnabled(false);
        UpdateLeafGlow(GlowState.None);
    }

    private void SetGlowsEnabled(bool isEnabled)
    {
        CardGlowRenderer.gameObject.SetActive(isEnabled);
    }

    private void SetBrightness(float value)
    {
        CardGlowRenderer.material.SetFloat(PROPERTY_BRIGHTNESS, value);
    }

    private void SetColorToMatchCardType(string cardType)
    {
        Evo.CardDB.BackgroundColors leftColor = GetBackgroundColorBasedOnCardType(true, cardType);
        Evo.CardDB.BackgroundColors rightColor = GetBackgroundColorBasedOnCardType(false, cardType);
        Color32 leftColor32 = GetColorBasedOnBackgroundColor(leftColor);
        Color32 rightColor32 = GetColorBasedOnBackgroundColor(rightColor);
        CardGlowRenderer.material.SetColor(PROPERTY_LEFTGLOW, leftColor32); //returns a copy of the object
        CardGlowRenderer.material.SetColor(PROPERTY_RIGHTGLOW, rightColor32); //returns a copy of the object
    }

    /// <summary>
    /// Maps a background color to its glow color; Tan glows with the white constant, and any other
    /// value throws.
    /// </summary>
    public static Color32 GetColorBasedOnBackgroundColor(Evo.CardDB.BackgroundColors color)
    {
        switch (color)
        {
            case Evo.CardDB.BackgroundColors.Red:
                return PSConstants.CARD_GLOW_COLOR_RED;
            case Evo.CardDB.BackgroundColors.Tan:
                return PSConstants.CARD_GLOW_COLOR_WHITE;
            case Evo.CardDB.BackgroundColors.Green:
                return PSConstants.CARD_GLOW_COLOR_GREEN;
            case Evo.CardDB.BackgroundColors.Yellow:
                return PSConstants.CARD_GLOW_COLOR_YELLOW;
            default:
                throw new System.Exception("No other colors possible");
        }
    }

    /// <summary>
    /// Reads the type's entry from the local player's container table; an unknown cardType throws a
    /// missing-key exception.
    /// </summary>
    private Evo.CardDB.BackgroundColors GetBackgroundColorBasedOnCardType(bool getLeftColor, string cardType)
    { //Assuming left color is always the primary color and right is secondary
        var dic = EvoManager.Instance.PlaySpaceController.GetLocalPlayerCardContainer().CardTypeToAtlas;
        var color = getLeftColor ? dic[cardType].LeftColor : dic[cardType].RightColor;
        return color;
    }

    public void UpdateLeafGlow(GlowState state)
    {
        // Returns early when no CardUI is linked, so the leaf tweens below always have a FoodLeaf
        // owner.
        if (CardUI == null || LeafGlowRenderer.gameObject == null)
        {
            return;
        }

        // States other than None and Available, such as Selected, leave the leaf and LeafFX
        // unchanged.
        switch (state)
        {
            case GlowState.None:
                // Tweens the leaf to uniform scale 1 over 0.25 s. Available grows it to 2, so the
                // leaf doubles and shrinks back.
                CardUI.FoodLeaf.DOScale(1, FOOD_LEAF_SCALING_DURATION);

                // - Remove glow on leaf (hide glow when Card GlowState.none only).
                LeafFX.SetActive(false);
                break;

            case GlowState.Available:
                CardUI.FoodLeaf.DOScale(FOOD_LEAF_SCALE, FOOD_LEAF_SCALING_DURATION);

                // - Show glow on leaf when Card GlowState.Available only.
                LeafFX.SetActive(true);
                break;
        }
    }
}
