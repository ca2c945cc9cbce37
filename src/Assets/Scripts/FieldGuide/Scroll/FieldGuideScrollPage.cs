/*
 * Base class for scroll pages that fade their CanvasGroup and any registered ColorAvatar children
 * in or out each frame. Open and close calls only set the target visibility. Update then steps the
 * opacity toward it. A page accepts clicks only once it is fully shown, but stops accepting them
 * as soon as it starts closing. Subclasses must assign elementGroup, as in Awake, before any
 * visibility call.
 */
using UnityEngine;

namespace Evo.FieldGuide {
public class FieldGuideScrollPage : MonoBehaviour {
    public FieldGuideScroll Parent;
    protected CanvasGroup elementGroup;
    private float _opacityInternal;

    public bool Visible { get; private set; }

    /// <summary>
    /// Setting the opacity copies the value to the CanvasGroup alpha and to every entry in
    /// subAvatars, so they fade together.
    /// </summary>
    private float Opacity {
        get { return _opacityInternal; }
        set {
            _opacityInternal = value;
            elementGroup.alpha = _opacityInternal;
            for (var a = 0; a < subAvatars.Count; a++) subAvatars[a].Opacity = _opacityInternal;
        }
    }

    /// <summary>
    /// Opacity units per second, so a full fade takes 1 / 2 = 0.5 seconds.
    /// </summary>
    private const float FADE_RATE = 2f;

    /// <summary>
    /// Snaps straight to the final state with no fade, unlike OpenPage and ClosePage.
    /// </summary>
    public void SetPageVisible(bool visible) {
        Visible = visible;
        Opacity = Visible ? 1 : 0;
        elementGroup.blocksRaycasts = Visible;
        elementGroup.interactable = Visible;
    }

    /// <summary>
    /// Input stays blocked here; UpdateOpacity enables it once the fade reaches 1.
    /// </summary>
    public void OpenPage() {
        Visible = true;
        OnOpenPage();
    }

    private void OnOpenPageComplete() {
        elementGroup.blocksRaycasts = true;
        elementGroup.interactable = true;
    }

    public virtual void OnOpenPage() { }

    public void ClosePage() {
        Visible = false;
        elementGroup.blocksRaycasts = false;
        elementGroup.interactable = false;
        OnClosePage();
    }

    public virtual void OnClosePage() { }

    private void Update() {
        UpdateOpacity();
    }

    protected System.Collections.Generic.List<ColorAvatar> subAvatars = new System.Collections.Generic.List<ColorAvatar>();
    /// <summary>
    /// Example: at 60 fps, each frame adds 2 × 1/60 ≈ 0.033, so about 30 frames reach 1. The value
    /// is clamped so it never passes 0 or 1.
    /// </summary>
    protected void UpdateOpacity() {
        if (Visible && Opacity < 1f) {
            Opacity = Mathf.Min(Opacity + FADE_RATE * Time.deltaTime, 1f);
            if (Opacity >= 1f) {
                elementGroup.blocksRaycasts = true;
                elementGroup.interactable = true;
            }
        }
        else if (!Visible && Opacity > 0f) {
            Opacity = Mathf.Max(Opacity - FADE_RATE * Time.deltaTime, 0f);
        }
    }
}
}
