/*
 * Positions a dino meeple's object along X according to screen aspect ratio and slides it in or
 * out with linear DOTween moves. The aspect path writes local position, while the slide tweens
 * move world X. A meeple on the right gets the negated distance of one on the left.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Evo.UI;

namespace Evo.PlaySpace
{
    public class DinoMeepleAspectRatioAdjuster : AspectRatioAdjuster
    {
        public DinoMeeple DinoMeeple;

        /// <summary>
        /// Maps the ratio linearly from the range COMPUTER_FULL..COMPUTER_WIDE onto
        /// FULL_DISTANCE..WIDE_DISTANCE. At COMPUTER_WIDE progress is 0 and distance is
        /// WIDE_DISTANCE; at COMPUTER_FULL progress is 1 and distance is FULL_DISTANCE; halfway
        /// between gives the midpoint.
        /// </summary>
        public override void AdjustPositionsBasedOnAspectRatio(float aspectRatio)
        {
            // Only the top end is capped; a ratio below COMPUTER_FULL gives progress above 1 and
            // extrapolates past FULL_DISTANCE.
            if (aspectRatio > COMPUTER_WIDE)
            {
                aspectRatio = COMPUTER_WIDE;
            }

            // Recorded before the side check, so it updates even when the meeple is on neither
            // side.
            _currentAspectRatio = aspectRatio;

            if (!DinoMeeple.IsOnLeft() && !DinoMeeple.IsOnRight())
                return;
            var progress = ((COMPUTER_WIDE - aspectRatio)/(COMPUTER_WIDE - COMPUTER_FULL));

            var dist = progress * (WIDE_DISTANCE - FULL_DISTANCE);

            var distance = WIDE_DISTANCE - dist;

            if (MovementAxis == MovementAxis.X)
            {
                if (DinoMeeple.IsOnLeft())
                {
                    LeftObject.localPosition = new Vector3(distance, LeftObject.localPosition.y, LeftObject.localPosition.z);
                }
                else if (DinoMeeple.IsOnRight())
                {
                    LeftObject.localPosition = new Vector3(-distance, LeftObject.localPosition.y, LeftObject.localPosition.z);
                }
            }
        }

        public Tweener SlideDinoMeepleOnLeft(bool slideOut, float time)
        {
            // Sliding out targets the zoom-in distance and sliding back the zoom-out distance; the
            // right-side version negates both.
            float posX = slideOut ? GetZoomInDistance() : GetZoomOutDistance();

            return LeftObject.DOMoveX(posX, time).SetEase(Ease.Linear);
        }
        
        public Tweener SlideDinoMeepleOnRight(bool slideOut, float time)
        {
            float posX = slideOut ? -GetZoomInDistance() : -GetZoomOutDistance();

            return LeftObject.DOMoveX(posX, time).SetEase(Ease.Linear);
        }
    }
}
