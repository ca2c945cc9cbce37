/*
 * Moves a terrain shader's "_DeadToLush" value toward a target set by a food value, and grows or
 * shrinks child plants to match. NewFoodValue sets the target and a per-second speed. When plants
 * are enabled, it also works out how many plants to change and the delay between them, then starts
 * a coroutine that tweens them one at a time. Update moves the lushness each frame and sends it to
 * the material through UpdateTerrain. AssignDynamicPlants fills the plant lists that the
 * coroutines index into. InitializeTerrain(true) freezes both paths.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using System.Linq;

public class DynamicTerrain : MonoBehaviour 
{
    private float _TerrainCurrentLushness;
    private float _TerrainTargetLushness;

    private int _GrowthDirection = 0; // -1 shrink, 1 grow, 0 nothing
    public MeshRenderer TerrainRenderer;

    // Dynamic plants
    private float _terrainChangeSpeed;
    public Transform DynamicPlantsParent;
    public List<Transform> DynamicPlantsList;
    public List<float> DynamicPlantsScalesList;
    public List<float> LushZones;
    public List<float> LushDiffs;
    public int currentPlantIndex;
    public int goalPlantIndex;
    public int totalDynamicPlants;
	private bool _lockLushness = false;
    public float TotalTimeToChange; // Amount of seconds that would all the dynamic plants changed (if required to change all dynamic plants)
    private float _timeToChangeEachPlant;
    private int _totalPlantChanges;
    private int _currentPlantChange;

    public bool DynamicPlantsEnabled;

    void Start()
    {
        // Tutorial sequences with index 0 or 1 start half lush; all others start fully dead.
        if (PlatformManager.Instance.SelectedSequenceType == EvoSequence.SequenceType.Tutorial && PlatformManager.Instance.SelectedSequenceIndex < 2)
        {
            _TerrainCurrentLushness = 0.5f;
        }
        else
        {
            _TerrainCurrentLushness = 0f;
        }

        UpdateTerrain();
    }
    
	public void InitializeTerrain(bool isStatic)
	{
		_lockLushness = isStatic;
	}

    public void AssignDynamicPlants()
    {
        DynamicPlantsList.Clear();
        DynamicPlantsScalesList.Clear();
        for (int i = 0; i < DynamicPlantsParent.childCount; i++)
        {
            var plant = DynamicPlantsParent.GetChild(i);

            DynamicPlantsList.Add(plant);
            DynamicPlantsScalesList.Add(plant.localScale.x);
            // The original x scale is stored before the plant is hidden, so GrowPlants can tween
            // it back to that size on all axes.
            plant.localScale = Vector3.zero;
        }
        var sortSeed = Random.value;
        // Both lists are ordered by the same key, so index i still pairs a plant with its own
        // recorded scale.
        DynamicPlantsList = DynamicPlantsList.OrderBy(x=>sortSeed).ToList();
        DynamicPlantsScalesList = DynamicPlantsScalesList.OrderBy(x => sortSeed).ToList();

        totalDynamicPlants = DynamicPlantsList.Count;

        if (!DynamicPlantsEnabled)
        {
            DynamicPlantsParent.gameObject.SetActive(false);
        }

    }

    public void UpdateTerrain()
    {
        TerrainRenderer.material.SetFloat("_DeadToLush", _TerrainCurrentLushness);
    }

    void Update()
    {
		if (_lockLushness) {
			return;
		}
        if (_GrowthDirection != 0)
        {
            // The speed was chosen so the whole distance takes TotalTimeToChange seconds; the
            // checks below clamp any overshoot on the last frame and stop movement.
            _TerrainCurrentLushness += Time.deltaTime * _GrowthDirection * _terrainChangeSpeed;

            if (_GrowthDirection == 1)
            {
                if (_TerrainCurrentLushness > _TerrainTargetLushness)
                {
                    _TerrainCurrentLushness = _TerrainTargetLushness;
                    _GrowthDirection = 0;
                }
            }
            else if (_GrowthDirection == -1)
            {
                if (_TerrainCurrentLushness < _TerrainTargetLushness)
                {
                    _TerrainCurrentLushness = _TerrainTargetLushness;
                    _GrowthDirection = 0;
                }
            }
            UpdateTerrain();
        }

    }

    IEnumerator GrowPlants(int plantsToGrow)
    {
        for (var i = 0; i < plantsToGrow; i++)
        {
            // currentPlantIndex points at the next ungrown plant. Each plant pops to full size
            // over one second with a slight overshoot.
            DynamicPlantsList[currentPlantIndex].DOScale(DynamicPlantsScalesList[currentPlantIndex], 1).SetEase(Ease.OutBack);


            // The index is clamped at the last plant, so once the end is reached, further
            // iterations tween that same plant again.
            currentPlantIndex = Mathf.Min(currentPlantIndex + 1, DynamicPlantsList.Count-1);
            yield return new WaitForSeconds(_timeToChangeEachPlant);
        }
        yield return 0;
    }

    IEnumerator ShrinkPlants(int plantsToShrink)
    {
        for (var i = 0; i < plantsToShrink; i++)
        {
            // The index is decremented before the tween. With index 3, plants 0–2 are grown, so
            // the first shrink hits plant 2.
            currentPlantIndex = Mathf.Max(currentPlantIndex - 1, 0);
            DynamicPlantsList[currentPlantIndex].DOScale(Vector3.zero, 1).SetEase(Ease.OutQuad);


            yield return new WaitForSeconds(_timeToChangeEachPlant);
        }
        yield return 0;
    }

    public void NewFoodValue(int oldValue, int newValue)
    {
		if (_lockLushness) {
			return;
		}
		// Each food unit adds 1/16 lushness: food 8 gives 0.5, food 16 or more gives 1, and
		// negative food gives 0.
		_TerrainTargetLushness = Mathf.Clamp(newValue * 0.0625f, 0, 1);

        // Dependent on new food value
        _terrainChangeSpeed = Mathf.Abs(_TerrainTargetLushness - _TerrainCurrentLushness) / TotalTimeToChange;

        // For dynamic plants
        if (DynamicPlantsEnabled)
        {
            // For example, 20 plants at target 0.5 give goal 10. From index 4 that is 6 changes,
            // and with TotalTimeToChange of 3 this is a 0.5 s delay per plant.
            goalPlantIndex = Mathf.RoundToInt(totalDynamicPlants * _TerrainTargetLushness);
            _totalPlantChanges = Mathf.Abs(currentPlantIndex - goalPlantIndex);

            _timeToChangeEachPlant = TotalTimeToChange / _totalPlantChanges;
        }


        if (_TerrainTargetLushness > _TerrainCurrentLushness)
        {
            _GrowthDirection = 1;
            if (DynamicPlantsEnabled)
            {
                StartCoroutine(GrowPlants(_totalPlantChanges));
            }
        }
        else if (_TerrainTargetLushness < _TerrainCurrentLushness)
        {
            _GrowthDirection = -1;
            if (DynamicPlantsEnabled)
            {
                StartCoroutine(ShrinkPlants(_totalPlantChanges));
            }
        }
        else
        {
            // The target equals the current lushness, so Update stops changing the terrain.
            _GrowthDirection = 0;
        }
    }
}
