/*
 * Switches a species marker between glow states by toggling three effect objects and the sprite
 * renderer. It remembers the last requested state so other code can read it back.
 */
using UnityEngine;
using Evo.PlaySpace;

public class NewSpeciesGlow : MonoBehaviour
{
    private GlowState _currentGlowState;

    public Sprite AvailableSprite;
    public Sprite SelectedSprite;
    public SpriteRenderer SpriteRenderer;

    public GameObject AvailableFX;
    public GameObject SelectedFX;
    public GameObject ActionFx;

    public GlowState GetCurrentGlowState()
    {
        return _currentGlowState;
    }

    public void UpdateGlow(GlowState glowState)
    {
        // The state is stored before the switch runs, for every value, including values whose case
        // changes no visuals.
        _currentGlowState = glowState;
        switch (glowState)
        {
            case GlowState.None:
                AvailableFX.SetActive(false);
                SelectedFX.SetActive(false);
                ActionFx.SetActive(false);
                break;
            // Available and Selected each re-enable the renderer and show exactly one of the two
            // effect objects, keeping ActionFx off.
            case GlowState.Available:
                SpriteRenderer.enabled = true;
                AvailableFX.SetActive(true);
                SelectedFX.SetActive(false);
                ActionFx.SetActive(false);
                break;

            case GlowState.Selected:
                SpriteRenderer.enabled = true;
                AvailableFX.SetActive(false);
                SelectedFX.SetActive(true);
                ActionFx.SetActive(false);
                break;

            case GlowState.Action:
                break;

            default:
                break;
        }
    }
}
