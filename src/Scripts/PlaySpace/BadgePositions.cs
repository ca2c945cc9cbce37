/*
 * Unity asset that holds fixed layout data and no logic: a container world position, position
 * arrays for counts 1 to 5 and for horseshoes of 3 to 5, left and right new-species arrays, and
 * two scales.
 */
using UnityEngine;

public class BadgePositions : ScriptableObject
{
    [SerializeField] public Vector3 BadgeContainerWorldPos;

    [SerializeField] public Vector3[] Count1Positions;
    [SerializeField] public Vector3[] Count2Positions;
    [SerializeField] public Vector3[] Count3Positions;
    [SerializeField] public Vector3[] Count4Positions;
    [SerializeField] public Vector3[] Count5Positions;

    [SerializeField] public Vector3[] Horseshoe3Positions;
    [SerializeField] public Vector3[] Horseshoe4Positions;
    [SerializeField] public Vector3[] Horseshoe5Positions;

    [SerializeField] public Vector3[] NewSpeciesLeftPositions;
    [SerializeField] public Vector3[] NewSpeciesRightPositions;

    /// <summary>
    /// Only two scale values are kept here, so whoever reads the asset chooses between them.
    /// </summary>
    [SerializeField] public Vector3 SmallerScale;
    [SerializeField] public Vector3 LargerScale;
}
