/*
 * Drives the phase banner animation. PlayPhaseAnimation picks either a normal clip or a last-round
 * clip, depending on a queued flag from the scene animator. Animation events play the banner
 * sounds and the last-round particle effect. OnCompletePhaseAnimation shuts the animator down and
 * reports completion through the inherited OnComplete. Start records the starting scale and
 * position for other code to use.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;

namespace Evo.PlaySpace
{
    public class PhaseIndicator : AnimationEventHandler
    {
        [HideInInspector]
        public Vector3 OriginalScale;
        [HideInInspector]
        public Vector3 OriginalPosition;

        public ParticleSystem FX_LastRound;

        private const string PHASE_ANIMATION = "PhaseAnimation";
        private const string PHASE_ANIMATION_LAST_ROUND = "PhaseAnimationLastRound";

        private Queue<bool> _shouldPlayFX = new Queue<bool>();

        void Start()
        {
            OriginalScale = transform.localScale;
            OriginalPosition = transform.position;
        }

        /// <summary>
        /// Called from animation event.
        /// </summary>
        private void OnPullDown()
        {
            MasterAudio.PlaySoundAndForget("Banner Down");
        }

        /// <summary>
        /// Called from animation event.
        /// </summary>
        private void OnPullUp()
        {
            MasterAudio.PlaySoundAndForget("Banner Up");
        }

        /// <summary>
        /// Plays the phase animation.
        /// </summary>
        public void PlayPhaseAnimation(float speedMultiplier)
        {
            ObjectAnimator.enabled = true;
            // The animator is enabled first because OnCompletePhaseAnimation leaves it disabled.
            // Speed scales playback, so a multiplier of 2 plays the clip in half the time.
            ObjectAnimator.StopPlayback();
            ObjectAnimator.speed = speedMultiplier;

            // The count check guards the dequeue, so an empty queue falls back to the normal clip.
            // A dequeued false also picks the normal clip, but it still uses up that queue entry.
            if (EvoManager.Instance.PlaySpaceController.SceneAnimator.AnimationDataQueue.MiscellaneousData.PlayLastRoundFXCount() > 0
                && EvoManager.Instance.PlaySpaceController.SceneAnimator.AnimationDataQueue.MiscellaneousData.DequeuePlayLastRoundFX())
            {
                ObjectAnimator.Play(PHASE_ANIMATION_LAST_ROUND);
            }

            else
            {
                ObjectAnimator.Play(PHASE_ANIMATION);
            }
        }

        /// <summary>
        /// Plays the last round FX.
        /// </summary>
        public void PlayLastRoundFX()
        {
            if (FX_LastRound.isPlaying)
            {
                FX_LastRound.Stop();
            }

            FX_LastRound.Play();
        }

        /// <summary>
        /// Called when the animation is complete.
        /// </summary>
        public void OnCompletePhaseAnimation()
        {
            ObjectAnimator.StopPlayback();
            ObjectAnimator.enabled = false;
            OnComplete();
        }
    }
}
