/*
 * Asset holding layout settings for a card container: its world position and rotation, curves and
 * limits for spreading and tilting cards, stacking distance, and an array of per-slot locations.
 */
using UnityEngine;

public class CardPositions : ScriptableObject
{
    [SerializeField] public Vector3 CardContainerWorldPosition;
    [SerializeField] public Vector3 CardContainerWorldRotation;

    [SerializeField] public AnimationCurve LocalXOffsetCurve;
    [SerializeField] public AnimationCurve LocalZOffsetCurve;
    [SerializeField] public float LocalXMaxDistance;
    [SerializeField] public float LocalZMaxDistance;
    [SerializeField] public float MaxCardTiltAngle;
    [SerializeField] public float CardStackingDistance;

    [SerializeField] public CardLocations[] Card1To4Locations;
}
