/*
 * Holds an inspector-assigned array of MeshFilters in TraitMeshFilters and has no behaviour of its
 * own.
 */
using UnityEngine;

public class BadgePreview : MonoBehaviour
{
	public MeshFilter[] TraitMeshFilters;
}
