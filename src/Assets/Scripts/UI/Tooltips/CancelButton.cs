/*
 * Shows a delayed tooltip while the pointer rests on the cancel button. OnPointerEnter swaps in
 * the hover sprite and starts a coroutine that waits DelayBeforeToolTip and then, if the pointer
 * is still over the button, enables the shared tooltip through the play space UI controller.
 * OnPointerExit restores the default sprite and hides the tooltip.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CancelButton : MonoBehaviour
{
    private const string TOOLTIP_CANCEL_INTELLIGENCE = "Tooltip_CancelIntelligence";

    public float DelayBeforeToolTip;
    public Sprite CancelHoverImage;
    public Sprite CancelDefaultImage;
    public Image Image;
    private WaitForSeconds _waitForSecondsToolTip;
    [HideInInspector]
    public bool IsHoveredOn;
    private const float _xOffsetForToolTip = 1f;
    private const float _yOffsetForToolTip = -3f;

    private void Awake()
    {
        // Created once, so changes to DelayBeforeToolTip after Awake have no effect.
        _waitForSecondsToolTip = new WaitForSeconds(DelayBeforeToolTip);
    }

    public void OnPointerEnter()
    {
        Image.sprite = CancelHoverImage;
        // The wait starts only on the first enter of a hover.
        if (!IsHoveredOn)
        {
            IsHoveredOn = true;
            StartCoroutine(OnShowToolTip());
        }
    }

    public void OnPointerExit()
    {
        Image.sprite = CancelDefaultImage;
        IsHoveredOn = false;
        DisableToolTip();
    }

    private System.Collections.IEnumerator OnShowToolTip()
    {
        yield return _waitForSecondsToolTip;
        // Checked again after the wait, so leaving early shows nothing.
        if (IsHoveredOn)
        {
            Evo.EvoManager.Instance.PlaySpaceController.UIController.SetToolTipEnabled(true);
            // Subtracting (1, -3, 0) places the tooltip 1 unit left and 3 units up; e.g. a button
            // at (10, 5, 0) puts it at (9, 8, 0).
            Evo.EvoManager.Instance.PlaySpaceController.UIController.SetToolTipDisplayParameters(transform.position - new Vector3(_xOffsetForToolTip, _yOffsetForToolTip, 0f), TOOLTIP_CANCEL_INTELLIGENCE, true, false);
        }

    }
    public void DisableToolTip()
    {
        Evo.EvoManager.Instance.PlaySpaceController.UIController.SetToolTipEnabled(false);
    }
}
