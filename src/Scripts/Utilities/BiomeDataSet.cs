/*
 * Holds references into one biome prefab, read by the biome selector after spawning it.
 */
using System.Collections.Generic;
using UnityEngine;

public class BiomeDataSet : MonoBehaviour
{
    public Transform DynamicPlants;
    public MeshRenderer TerrainRenderer;
    public List<MeshRenderer> WaterMeshRenderers;
}
