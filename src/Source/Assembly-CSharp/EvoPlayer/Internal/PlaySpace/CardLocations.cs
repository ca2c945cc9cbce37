/*
 * Serializable arrays of positions and Euler rotations for the cards of one hand layout.
 */
using System;
using UnityEngine;

[Serializable]
public class CardLocations
{
    public Vector3[] CardPositions;
    public Vector3[] CardRotations;
}
