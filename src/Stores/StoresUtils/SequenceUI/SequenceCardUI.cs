/*
 * Drives an animated card hint. InitializeUI hides it and sets the touch cursor sprite, and
 * EnableAnimation shows the object and fires an Animator trigger; the animator runs only while the
 * object is shown.
 */
using UnityEngine;
using UnityEngine.UI;

public class SequenceCardUI : MonoBehaviour
{
    public Animator CardAnimator;
    public Image CursorImage;
    public Sprite ClickIcon;
    public Sprite TouchIcon;

    public void InitializeUI()
    {
        DisableAnimation();
        CursorImage.sprite = TouchIcon;
    }

    public void DisableAnimation()
    {
        CardAnimator.enabled = false;
        gameObject.SetActive(false);
    }

    public void EnableAnimation(string trigger)
    {
        CardAnimator.enabled = true;
        gameObject.SetActive(true);
        CardAnimator.SetTrigger(trigger);
    }
}
