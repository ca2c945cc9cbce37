/*
 * Shrinks plants that overlap any badge and regrows those that no longer do, using DOTween scale
 * tweens. Start wraps each child transform in a PlantInfo with radius 1.25, puts it in
 * HiddenPlants, and runs CheckHiddenPlants, which in turn runs CheckExposedPlants. A plant and a
 * badge overlap when their distance is below the plant's radius plus BadgeRadius. Moves between
 * the two lists are gathered during each scan and applied afterwards, so no list changes while it
 * is being indexed.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

[System.Serializable]
public class PlantInfo
{
    public Transform PlantTransform;
    public float PlantRadius;

    public PlantInfo(Transform plantTransform, float plantRadius)
    {
        PlantTransform = plantTransform;
        PlantRadius = plantRadius;
    }
}

public class DynamicPlantsManager : MonoBehaviour
{
    public List<PlantInfo> ExposedPlants;
    public List<PlantInfo> HiddenPlants;
    public List<Transform> BadgeTransforms;
    public float BadgeRadius;

    private void Start()
    {
        List<Transform> allPlantos = new List<Transform>();

        // Iterating a Transform yields its direct children only, so nested objects are not treated
        // as plants.
        foreach (Transform item in transform)
        {
            allPlantos.Add(item);
        }

        for (int i = 0; i < allPlantos.Count; i++)
        {
            HiddenPlants.Add(new PlantInfo(allPlantos[i], 1.25f));
        }
        CheckHiddenPlants();
    }

    public void CheckExposedPlants()
    {
        List<PlantInfo> tempList = new List<PlantInfo>();

        for (int i = 0; i < ExposedPlants.Count; i++)
        {
            for (int j = 0; j < BadgeTransforms.Count; j++)
            {
                // With plant radius 1.25 and BadgeRadius 0.5, a plant is hidden when its centre is
                // within 1.75 units of a badge. The break stops at the first overlap, so each
                // plant is queued once.
                if (Vector3.Distance(ExposedPlants[i].PlantTransform.position, BadgeTransforms[j].position) < ExposedPlants[i].PlantRadius + BadgeRadius)
                {
                    HidePlant(ExposedPlants[i].PlantTransform);
                    tempList.Add(ExposedPlants[i]);
                    break;
                }
            }
        }

        for (int i = 0; i < tempList.Count; i++)
        {
            HiddenPlants.Add(tempList[i]);
            ExposedPlants.Remove(tempList[i]);
        }
    }

    public void CheckHiddenPlants()
    {
        List<PlantInfo> tempList = new List<PlantInfo>();

        for (int i = 0; i < HiddenPlants.Count; i++)
        {
            bool isPlantExposed = true;

            for (int j = 0; j < BadgeTransforms.Count; j++)
            {
                // One overlapping badge is enough to keep a plant hidden; further matches set the
                // same flag again.
                if (Vector3.Distance(HiddenPlants[i].PlantTransform.position, BadgeTransforms[j].position) < HiddenPlants[i].PlantRadius + BadgeRadius)
                {
                    isPlantExposed = false;
                }
            }

            if (isPlantExposed)
            {
                GrowPlant(HiddenPlants[i].PlantTransform);
                tempList.Add(HiddenPlants[i]);
            }

        }
        for (int i = 0; i < tempList.Count; i++)
        {
            ExposedPlants.Add(tempList[i]);
            HiddenPlants.Remove(tempList[i]);
        }

        // Chaining the exposed check lets one call to CheckHiddenPlants update both directions
        // after badges move.
        CheckExposedPlants();
    }

    public void HidePlant(Transform plantTransform)
    {
        // Scale tweens to zero over half a second; the plant's object stays active and is still
        // scanned.
        plantTransform.DOScale(Vector3.zero, 0.5f);
    }

    public void GrowPlant(Transform plantTransform)
    {
        plantTransform.DOScale(Vector3.one, 0.5f);
    }
}
