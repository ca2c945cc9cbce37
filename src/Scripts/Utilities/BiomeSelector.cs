/*
 * Chooses the scene's biome, starts its ambience and hands its terrain and plants to
 * DynamicTerrain. Awake copies the selected biome from PlatformManager and Start applies it, so
 * that selection must exist before this object wakes. SwitchBiome takes one of two routes. It can
 * instantiate a biome prefab from Resources and parent it here. Or it can enable only the matching
 * preset BiomeData entry. Both routes set the terrain renderer and plants parent before calling
 * AssignDynamicPlants.
 */
using System.Collections.Generic;
using UnityEngine;
using DarkTonic.MasterAudio;

[System.Serializable]
public class BiomeData
{
    public GameObject ParentObject;
    public Transform DynamicPlants;
    public MeshRenderer TerrainRenderer;
    public List<float> LushZones;
    public List<MeshRenderer> WaterMeshRenderers;
}

public class BiomeSelector : MonoBehaviour
{
    public bool LoadFromResources;
    public BiomeData[] BiomeDataSets;
    public DynamicTerrain DynamicTerrainControl;
    /// <summary>
    /// Overwritten in Awake, so an inspector value never reaches Start.
    /// </summary>
    public int BiomeToUse;

    const string SFX_DESERT = "Ambience Desert";
    const string SFX_JUNGLE = "Ambience Jungle";
    const string SFX_PASTORAL = "Ambience Pastoral";
    const string SFX_WATER = "Ambience Water";

    void Awake()
    {
        BiomeToUse = (int)PlatformManager.Instance.SelectedBiome;
    }

	// Use this for initialization
	void Start ()
    {
        SwitchBiome(BiomeToUse);
    }

    public void SwitchBiome(int newBiomeIndex)
    {
        // Water ambience starts only when not already playing, so it doesn't stack across
        // switches. The biome ambience has no such check, and an index outside the three cases
        // plays no biome sound.
        if (!MasterAudio.IsSoundGroupPlaying(SFX_WATER))
            MasterAudio.PlaySoundAndForget(SFX_WATER);

        switch (newBiomeIndex)
        {
            case (int)Biome.Desert:
                MasterAudio.PlaySoundAndForget(SFX_DESERT);
                break;
            case (int)Biome.Jungle:
                MasterAudio.PlaySoundAndForget(SFX_JUNGLE);
                break;
            case (int)Biome.Pastoral:
                MasterAudio.PlaySoundAndForget(SFX_PASTORAL);
                break;
        }

        // Falls back to Resources when forced or when no preset entries exist. The path uses the
        // enum name, e.g. Biome.Desert loads "Biomes/Biome_Desert".
        if (LoadFromResources || BiomeDataSets.Length <= 0)
        {
            var skybox = Resources.Load<BiomeDataSet>("Biomes/Biome_" + (Biome)newBiomeIndex);

            // Each call creates a new copy under this transform; earlier copies are not removed
            // here.
            BiomeDataSet finalSkyBox = Instantiate(skybox);
            finalSkyBox.gameObject.transform.SetParent(this.transform);
            finalSkyBox.gameObject.SetActive(true);

            DynamicTerrainControl.TerrainRenderer = finalSkyBox.TerrainRenderer;
            DynamicTerrainControl.DynamicPlantsParent = finalSkyBox.DynamicPlants;
            DynamicTerrainControl.AssignDynamicPlants();

        }
        else
        {

            // Disable all biomes
            for (int i = 0; i < BiomeDataSets.Length; i++)
            {
                // The index goes straight into the array, so BiomeDataSets must be ordered to
                // match the Biome enum values.
                BiomeDataSets[i].ParentObject.SetActive(false);
            }

            // Enable selected biome
            BiomeDataSets[newBiomeIndex].ParentObject.SetActive(true);

            // Set the trrain mesh
            DynamicTerrainControl.TerrainRenderer = BiomeDataSets[newBiomeIndex].TerrainRenderer;
            DynamicTerrainControl.DynamicPlantsParent = BiomeDataSets[newBiomeIndex].DynamicPlants;
            DynamicTerrainControl.AssignDynamicPlants();
        }


    }
}
