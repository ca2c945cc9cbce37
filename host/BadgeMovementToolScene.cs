// The badge movement tool scene: NewBadgeMovementTest flies one badge of each player in turn to the watering hole
// (PSWateringHole with its floating food pips, as the play space has it) and back, one food each time.
using Evo;
using Evo.PlaySpace;
using TMPro;
using UnityEngine;

namespace Evolution.Host
{
    public static partial class ToolScenes
    {
        /// <summary>
        /// Each component here is added to an inactive object, and the object is activated only
        /// after its fields are set. Unity delays Awake and OnEnable of such components until
        /// activation, so activating earlier would run them with empty references.
        /// </summary>
        internal static void BuildBadgeMovement()
        {
            Camera();
            Transform prefabs = Prefabs();
            GameObject floatingPip = Empty("FloatingPip", prefabs, Vector3.zero);
            floatingPip.AddComponent<SphereCollider>().radius = 0.25f;
            Empty("Glow", floatingPip.transform, Vector3.zero);
            // The Glow child is made first so that Find can return it by name and hand it to the
            // FloatingPip.
            floatingPip.AddComponent<FloatingPip>().GlowObject = floatingPip.transform.Find("Glow").gameObject;
            GameObject foodPip = Empty("FoodPip", prefabs, Vector3.zero);
            foodPip.AddComponent<FoodPip>();

            var holeObject = new GameObject("WateringHole");
            // The hole stays inactive until its terrain, texts, prefabs, pip parent and spawn
            // point are all assigned.
            holeObject.SetActive(false);
            PSWateringHole hole = holeObject.AddComponent<PSWateringHole>();
            hole.DynamicTerrain = Mesh("Terrain", holeObject.transform, Vector3.zero).AddComponent<DynamicTerrain>();
            hole.DynamicTerrain.TerrainRenderer = hole.DynamicTerrain.GetComponent<MeshRenderer>();
            hole.DynamicTerrain.TotalTimeToChange = 2;
            hole.FoodText = Text3D("FoodText", holeObject.transform, "0");
            hole.FoodThisRound = Text3D("FoodThisRound", holeObject.transform, string.Empty);
            hole.FloatingPipPrefab = floatingPip;
            hole.FoodPipPrefab = foodPip;
            hole.PipsParent = Empty("Pips", holeObject.transform, Vector3.zero).transform;
            hole.PipSpawnLocation = new Vector3(0, -2, 0);
            holeObject.SetActive(true);

            // The floating pips announce themselves to the play space's watering hole.
            var playSpace = new GameObject("PlaySpaceController");
            // The controller must hold the hole and be set on EvoManager.Instance before
            // activation, so the hole is reachable through the play space when the controller is
            // enabled.
            playSpace.SetActive(false);
            PlaySpaceController controller = playSpace.AddComponent<PlaySpaceController>();
            controller.WateringHole = hole;
            EvoManager.Instance.PlaySpaceController = controller;
            playSpace.SetActive(true);

            var testObject = new GameObject("BadgeMovement");
            testObject.SetActive(false);
            NewBadgeMovementTest test = testObject.AddComponent<NewBadgeMovementTest>();
            test.PlayerBadgeArrays = new TestPlayerBadges[4];
            for (int player = 0; player < 4; player++)
            {
                // Containers sit 6 units from the origin, turned 90° per player about the y axis:
                // player 0 at (0, 0, -6), player 1 at (-6, 0, 0), player 2 at (0, 0, 6) and player
                // 3 at (6, 0, 0).
                Transform container = Empty("BadgeContainer_" + Sides[player], null, Quaternion.Euler(0, player * 90, 0) * new Vector3(0, 0, -6)).transform;
                test.PlayerBadgeArrays[player] = new TestPlayerBadges { BadgeArray = new Transform[2] };
                // Each container gets two badges, at local x = -1.25 and 1.25 (i * 2.5 - 1.25).
                for (int i = 0; i < 2; i++) test.PlayerBadgeArrays[player].BadgeArray[i] = Mesh("Badge" + i, container, new Vector3(i * 2.5f - 1.25f, 0, 0)).transform;
            }
            test.WHDestination = Empty("WHDestination", null, Vector3.zero).transform;
            // The tree destination lies at z = 8, beyond player 2's container at z = 6, while the
            // watering hole destination and the mid point are both at the origin.
            test.TreeDestination = Empty("TreeDestination", null, new Vector3(0, 0, 8)).transform;
            test.MidPointCube = Empty("MidPointCube", null, Vector3.zero).transform;
            test.WateringHole = hole;
            testObject.SetActive(true);
        }
    }
}
