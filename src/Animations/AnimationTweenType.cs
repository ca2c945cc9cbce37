/*
 * Tween kinds for DOTween animations; explicit values with gaps keep each name's number fixed
 * regardless of order.
 */
using DG.Tweening;

namespace Animations
{
    public enum AnimationTweenType
    {
        ToNextPlayerBeacon = 5,
        Scale = 6,
        ToCurrentInstanceDestination = 8,
        OriginalScale = 9,
        ParabolicSpline = 11,
        CardTweenPosAndRotWorld = 15,
        ToCurrentInstanceDestinationLocalPos = 16
    }
}
