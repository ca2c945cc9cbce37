/*
 * Opens and closes a scroll panel. OpenScroll and CloseScroll record visibility in _visible, fire
 * the matching animator trigger, then call a virtual tween hook that subclasses can override. Two
 * separate methods play the open and close sounds through MasterAudio.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

namespace Evo
{
  namespace FieldGuide
  {
    public class FieldGuideScroll : MonoBehaviour
    {
      public FieldGuideManager Manager;
      public Animator ScrollAnimator;
      protected bool _visible;

      const int CLOSED_LOCATION_Y = 1100;
      const int OPEN_LOCATION_Y = -40;

      const float OPEN_MOVEMENT_TIME = 0.5f;
      const float CLOSED_MOVEMENT_TIME = 0.25f;

      const float UPDATE_MATCHMAKER_TIME = 0.5f;

      const string SCROLL_OPEN = "ScrollOut";
      const string SCROLL_CLOSE = "ScrollIn";

      const string SCROLL_OPEN_SFX = "Scroll Open";
      const string SCROLL_CLOSE_SFX = "Scroll Close";

      public void OnScrollOpenSFX()
      {
        MasterAudio.PlaySoundAndForget(SCROLL_OPEN_SFX);
      }

      public void OnScrollCloseSFX()
      {
        MasterAudio.PlaySoundAndForget(SCROLL_CLOSE_SFX);
      }

      public void OpenScroll()
      {
        // _visible is set before the hook runs, so an override of OnOpenTween or OnCloseTween
        // already sees the new state.
        _visible = true;
        ScrollAnimator.SetTrigger(SCROLL_OPEN);
        OnOpenTween();
      }

      public virtual void OnOpenTween()
      {
      }

      public void CloseScroll()
      {
        _visible = false;
        ScrollAnimator.SetTrigger(SCROLL_CLOSE);
        OnCloseTween();
      }

      public virtual void OnCloseTween()
      {
      }
    }
  }
}
