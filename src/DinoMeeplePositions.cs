/*
 * Asset type holding a serialized array of Vector3 positions.
 */
using UnityEngine;

public class DinoMeeplePositions : ScriptableObject
{
    [SerializeField]
    public Vector3[] Positions;
}
