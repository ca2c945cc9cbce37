// The plants tool scene: DynamicPlantsManager grows the plants that no badge stands on.
using System.Collections.Generic;
using UnityEngine;

namespace Evolution.Host
{
    public static partial class ToolScenes
    {
        /// <summary>
        /// The six plants sit at x = i*2-5, that is -5, -3, -1, 1, 3, 5, and start at zero scale.
        /// </summary>
        internal static void BuildPlants()
        {
            Camera();
            var plantsObject = new GameObject("DynamicPlants");
            plantsObject.SetActive(false);
            DynamicPlantsManager plants = plantsObject.AddComponent<DynamicPlantsManager>();
            plants.ExposedPlants = new List<PlantInfo>();
            plants.HiddenPlants = new List<PlantInfo>();
            plants.BadgeRadius = 0.5f;
            for (int i = 0; i < 6; i++) Mesh("Plant" + i, plantsObject.transform, new Vector3(i * 2 - 5, 0, 0)).transform.localScale = Vector3.zero;
            // Badge0 at (-5,0,0.5) is exactly 0.5, the BadgeRadius, from Plant0; Badge1 at
            // (2,0,-1) is about 1.41 from Plant3 and Plant4.
            plants.BadgeTransforms = new List<Transform>
            {
                Mesh("Badge0", null, new Vector3(-5, 0, 0.5f)).transform,
                Mesh("Badge1", null, new Vector3(2, 0, -1)).transform
            };
            plantsObject.SetActive(true);
        }
    }
}
