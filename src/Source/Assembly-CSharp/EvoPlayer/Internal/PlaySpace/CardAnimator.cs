/*
 * Plays a card's tuck-in and reveal animations at the watering hole and reacts to the events those
 * animation clips raise. Each play call picks a clip from FoodCardDiscardPosition, sets the
 * animator speed and starts the clip. The animator then calls back into the On... methods to play
 * sounds, trigger splash or bubble effects, move the card to the world layer and signal
 * completion. The speed passed to each reveal is queued. For the Bottom position, the show-total
 * event takes that speed back out of the queue and hands it to the watering hole's total
 * animation.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

using System.Collections.Generic;

namespace Evo.PlaySpace
{
    /// <summary>
    /// ObjectAnimator and OnComplete come from the AnimationEventHandler base class; they are not
    /// declared here.
    /// </summary>
    public class CardAnimator : AnimationEventHandler
    {
        public CardUI card;
        /// <summary>
        /// Must be set before PlayFoodCardTuckIn or PlayFoodCardReveal. It picks the clip and
        /// decides which of the event handlers below have any effect.
        /// </summary>
        [HideInInspector] public PlayerPosInPlaySpace FoodCardDiscardPosition;

        private const string SFX_REVEAL_FLIP = "Food Card Reveal Flip";
        private const string SFX_REVEAL_TUCK = "Food Card Reveal Tuck";
        private const string SFX_REVEAL_UNTUCK = "Food Card Reveal Untuck";

        /// <summary>
        /// FIFO of reveal speeds. Example: reveals at speed 1 then 2 queue [1, 2], and the first
        /// Bottom show-total event dequeues 1.
        /// </summary>
        private Queue<float> _speedMultiplier = new Queue<float>();

        /// <summary>
        /// These three handlers only play a named sound without keeping a handle, so the sound
        /// cannot be stopped from here.
        /// </summary>
        public void OnFoodCardRevealFlip()
        {
            MasterAudio.PlaySoundAndForget(SFX_REVEAL_FLIP);
        }

        public void OnFoodCardRevealUntuck()
        {
            MasterAudio.PlaySoundAndForget(SFX_REVEAL_UNTUCK);
        }

        public void OnFoodCardRevealTuck()
        {
            MasterAudio.PlaySoundAndForget(SFX_REVEAL_TUCK);
        }

        /// <summary>
        /// Maps the seat position to a tuck clip; only the Bottom seat also asks the light animator
        /// to highlight objects, at the same speed.
        /// </summary>
        public void PlayFoodCardTuckIn(float speedMultiplier)
        {
            string animationClipToPlay = string.Empty;
            switch (FoodCardDiscardPosition)
            {
                case PlayerPosInPlaySpace.Left:
                    animationClipToPlay = "Card_WH_Tuck_Left";
                    break;
                case PlayerPosInPlaySpace.Right:
                    animationClipToPlay = "Card_WH_Tuck_Right";
                    break;
                case PlayerPosInPlaySpace.Top:
                    animationClipToPlay = "Card_WH_Tuck_Top";
                    break;
                case PlayerPosInPlaySpace.Bottom:
                    EvoManager.Instance.PlaySpaceController.SceneAnimator.LightAnimator.HighlightObjectsAndAdjustLight(speedMultiplier);
                    animationClipToPlay = "Card_WH_Tuck_Bottom";
                    break;
                // An unknown position only logs an error, so Play below is still called with an
                // empty clip name.
                default:
                    Debug.LogError("Only four positions available");
                    break;
            }
            // The speed is set before Play so the whole clip runs at it, for example 2 halves its
            // length. The speed stays on the animator until it is set again.
            ObjectAnimator.speed = speedMultiplier;
            ObjectAnimator.Play(animationClipToPlay);
        }

        //IMPORTANT: Called by animator
        public void OnCardTuckInBreach()
        {
            // The splash effect fires only for the Left seat.
            if (FoodCardDiscardPosition == PlayerPosInPlaySpace.Left)
            {
                EvoManager.Instance.PlaySpaceController.WateringHole.PlayCardSplashFX();
            }
        }

        //IMPORTANT: Called by animator
        public void OnPlayWaterBubblesFX()
        {
            if (FoodCardDiscardPosition == PlayerPosInPlaySpace.Left)
            {
                EvoManager.Instance.PlaySpaceController.WateringHole.PlayCardBubblesFX();
            }
        }

        //IMPORTANT: Called by animator event
        public void CardTuckInCompleted()
        {
            // Puts the card and leaf objects on layer 21 once the tuck-in clip ends.
            card.CardView.SetLayer(true);

            // For the Bottom seat the card's _Highlighting value is cleared, its collider is
            // turned back on and bubbles play.
            if (FoodCardDiscardPosition == PlayerPosInPlaySpace.Bottom)
            {
                card.CardView.SetPropertyValueOnMaterial("_Highlighting", 0);
                card.SetColliderEnabled(true);
                EvoManager.Instance.PlaySpaceController.WateringHole.PlayCardBubblesFX();
            }

            // Hands control back through the base class's completion step after all layer and
            // effect changes are done.
            OnComplete();
        }

        public void PlayFoodCardReveal(float speedMultiplier)
        {
            string animationClipToPlay = string.Empty;
            switch (FoodCardDiscardPosition)
            {
                case PlayerPosInPlaySpace.Left:
                    animationClipToPlay = "Card_WH_RevealAndHide_Left";
                    break;
                case PlayerPosInPlaySpace.Right:
                    animationClipToPlay = "Card_WH_RevealAndHide_Right";
                    break;
                case PlayerPosInPlaySpace.Top:
                    animationClipToPlay = "Card_WH_RevealAndHide_Top";
                    break;
                case PlayerPosInPlaySpace.Bottom:
                    animationClipToPlay = "Card_WH_RevealAndHide_Bottom";
                    break;
                default:
                    Debug.LogError("Only four positions available");
                    break;
            }
            // Queued for every position, but only a Bottom show-total event dequeues it.
            _speedMultiplier.Enqueue(speedMultiplier);
            // Makes sure the card mesh is visible before the reveal clip starts.
            card.CardView.cardMesh.gameObject.SetActive(true);
            ObjectAnimator.speed = speedMultiplier;
            ObjectAnimator.Play(animationClipToPlay);
        }

        //IMPORTANT: Called by animator event
        public void OnFoodCardRevealComplete()
        {
            card.CardView.SetLayer(true);
        }

        //IMPORTANT: Called by animator event
        public void OnFoodCardRevealShowTotal()
        {
            if (FoodCardDiscardPosition == PlayerPosInPlaySpace.Bottom)
            {
                // Dequeue throws if no reveal speed is queued, so a Bottom reveal must have been
                // started through PlayFoodCardReveal. Passing this lets the watering hole refer
                // back to this animator.
                EvoManager.Instance.PlaySpaceController.WateringHole.AnimateTotalAddedThisRound(_speedMultiplier.Dequeue(), this);
            }
        }
    }
}
