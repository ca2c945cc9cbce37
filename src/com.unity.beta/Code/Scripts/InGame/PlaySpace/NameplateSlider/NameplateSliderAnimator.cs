/*
 * Forwards slide completion callbacks to the NameplateSlider and destroys the AddFriendButton's
 * object once the add-friend animation has finished.
 */
using UnityEngine;

namespace Evo.PlaySpace
{
    public class NameplateSliderAnimator : AnimationEventHandler
    {
        public NameplateSlider NameplateSlider;
        public AddFriendButton AddFriendButton;
        public void OnCompleteAddFriendAnimation()
        {
            // Afterwards the AddFriendButton reference compares equal to null under Unity's object
            // rules.
            Destroy(AddFriendButton.gameObject);
        }
        
        public void OnCompleteSlideIn()
        {
            NameplateSlider.OnCompleteSlideIn();
        }
        
        public void OnCompleteSlideOut()
        {
            NameplateSlider.OnCompleteSlideOut();
        }
    }
}
