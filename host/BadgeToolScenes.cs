// The badge tool scenes: MasterBadgeControllerTest with its NewBadgeTest badges, and the badge previewer
// (BLT_BadgePreviewer, BadgePreview, the plus and minus BLT_BadgeQuantityAdjustButtons of each container).
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace Evolution.Host
{
    public static partial class ToolScenes
    {
        /// <summary>
        /// Builds two badges driven by one MasterBadgeControllerTest. Each badge gets five canvas
        /// buttons that call the master's population, body size and feed methods with that badge's
        /// index.
        /// </summary>
        internal static void BuildBadges()
        {
            Camera();
            Transform prefabs = Prefabs();
            GameObject wedge = Mesh("PopulationWedge", prefabs, Vector3.zero);
            // The wedge prefab carries its pip lock spot at (0, 0.1, 0.8), and the first wedge of
            // each badge below gets one at the same offset.
            Empty("PipLockSpot", wedge.transform, new Vector3(0, 0.1f, 0.8f));
            GameObject foodPip = Mesh("FoodPip", prefabs, Vector3.zero);

            var masterObject = new GameObject("MasterBadgeController");
            MasterBadgeControllerTest master = masterObject.AddComponent<MasterBadgeControllerTest>();
            master.BadgeAudioSource = masterObject.AddComponent<AudioSource>();
            master.PopulationAdjust = new AudioClip { name = "PopulationAdjust" };
            master.BodySizeAdjust = new AudioClip { name = "BodySizeAdjust" };
            master.FeedingLocation = Empty("FeedingLocation", null, Vector3.zero).transform;
            master.FeedTweenHeight = 2;
            master.Badges = new NewBadgeTest[2];

            Transform controls = Canvas("BadgeControls");
            for (int i = 0; i < master.Badges.Length; i++)
            {
                // Badge 0 is placed at x = -3 and badge 1 at x = 3 (i * 6 - 3), both at z = -4.
                GameObject badgeObject = Mesh("Badge" + i, null, new Vector3(i * 6 - 3, 0, -4));
                NewBadgeTest badge = badgeObject.AddComponent<NewBadgeTest>();
                badge.MasterBadgeController = master;
                // These are six meshes named BodySize1 to BodySize6. The filter starts on index 0,
                // BodySize1, which matches BodySize = 1.
                badge.BodySizeMeshes = Enumerable.Range(1, 6).Select(size => new UnityEngine.Mesh { name = "BodySize" + size }).ToArray();
                badge.PopulationAngles = new[] { 0, 60, 120, 180, 240, 300 };
                // Population 1 matches the single starting wedge and the single pip lock spot in
                // the lists set below.
                badge.PopulationCount = 1;
                badge.BodySize = 1;
                // Each badge gets its own spot, created with no parent passed, and both sit at (0,
                // 0, 2).
                badge.FoodPopSpawn = Empty("FoodPopSpawn", null, new Vector3(0, 0, 2)).transform;
                badge.WHFoodPipTweenHeight = 1;
                badge.BodySizeMeshFilter = Mesh("BodySize", badgeObject.transform, Vector3.zero).GetComponent<MeshFilter>();
                badge.BodySizeMeshFilter.mesh = badge.BodySizeMeshes[0];
                GameObject firstWedge = Mesh("PopulationWedge", badgeObject.transform, Vector3.zero);
                badge.PopulationWedgeTransforms = new List<Transform> { firstWedge.transform };
                badge.PipLockSpots = new List<Transform> { Empty("PipLockSpot", firstWedge.transform, new Vector3(0, 0.1f, 0.8f)).transform };
                badge.PopulationWedgePrefab = wedge;
                badge.PopulationFoodPip = foodPip;
                badge.AvatarCoin = Mesh("AvatarCoin", badgeObject.transform, new Vector3(0, 0.2f, 0)).transform;
                badge.CoinTopRenderer = badge.AvatarCoin.GetComponent<MeshRenderer>();
                // The top and bottom renderers both take the AvatarCoin's one MeshRenderer.
                badge.CoinBottomRenderer = badge.AvatarCoin.GetComponent<MeshRenderer>();
                badge.BodySizeText = Text3D("BodySizeText", badgeObject.transform, "1");
                // The curve rises from 0 to 1 at the halfway point and falls back to 0 at the end.
                badge.BankingCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 1), new Keyframe(1, 0));
                badge.BankAngle = 15;
                badge.TweenTime = 0.5f;
                master.Badges[i] = badge;

                // A for loop has one i shared by all iterations, so lambdas capturing i would all
                // see 2 once the loop ends. Copying it into id gives each button its own index.
                int id = i;
                Button("AddPopulation" + i, controls, "+ Population", () => master.AddPopulation(id));
                Button("RemovePopulation" + i, controls, "- Population", () => master.RemovePopulation(id));
                Button("AddBodySize" + i, controls, "+ Body Size", () => master.AddBodySize(id));
                Button("RemoveBodySize" + i, controls, "- Body Size", () => master.RemoveBodySize(id));
                Button("Feed" + i, controls, "Feed", () => master.Feed(id));
            }
        }

        /// <summary>
        /// Creates a named object with a 3D TextMeshPro, not a UI text. SetParent with
        /// worldPositionStays false keeps its local pose at zero under the parent.
        /// </summary>
        private static TextMeshPro Text3D(string name, Transform parent, string text)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            TextMeshPro label = go.AddComponent<TextMeshPro>();
            label.text = text;
            return label;
        }

        // Badge layout data as the project's BadgePositions assets hold it: a container's place and 1-5 badge spots.
        private static BadgePositions ContainerLayout(int side)
        {
            var layout = ScriptableObject.CreateInstance<BadgePositions>();
            layout.name = "BadgePositions_" + Sides[side];
            // The container lies 3 units out, turned 90° per side about y: side 0 at (0, 0, -3)
            // and side 1 at (-3, 0, 0).
            layout.BadgeContainerWorldPos = Quaternion.Euler(0, side * 90, 0) * new Vector3(0, 0, -3);
            layout.Count1Positions = Row(1, 2.5f);
            layout.Count2Positions = Row(2, 2.5f);
            layout.Count3Positions = Row(3, 2.5f);
            layout.Count4Positions = Row(4, 2.5f);
            layout.Count5Positions = Row(5, 2.5f);
            return layout;
        }

        /// <summary>
        /// Sets up a BLT_BadgePreviewer for four containers, each with a layout and a plus and a
        /// minus button. The badges use a BadgePreview prefab with three trait meshes.
        /// </summary>
        internal static void BuildBadgePreviewer()
        {
            Camera();
            Transform prefabs = Prefabs();
            BadgePreview badge = Mesh("BadgePreview", prefabs, Vector3.zero).AddComponent<BadgePreview>();
            // The trait mesh filters sit at x = -1, 0 and 1 (i - 1), with z = 1.
            badge.TraitMeshFilters = Enumerable.Range(0, 3)
                .Select(i => Mesh("Trait" + i, badge.transform, new Vector3(i - 1, 0, 1)).GetComponent<MeshFilter>()).ToArray();

            var previewerObject = new GameObject("BadgePreviewer");
            // The previewer stays inactive until both four-element arrays are filled and every
            // button points at it.
            previewerObject.SetActive(false);
            BLT_BadgePreviewer previewer = previewerObject.AddComponent<BLT_BadgePreviewer>();
            previewer.BadgePrefab = badge;
            previewer.BadgeGroups = new BLT_BadgeGroupPreview[4];
            previewer.ContainerData = new BadgePositions[4];
            Transform widgets = Canvas("Widgets");
            for (int i = 0; i < 4; i++)
            {
                previewer.BadgeGroups[i] = new GameObject("BadgeContainer_" + Sides[i]).AddComponent<BLT_BadgeGroupPreview>();
                // Every group starts with one badge.
                previewer.BadgeGroups[i].NumberOfBadges = 1;
                previewer.ContainerData[i] = ContainerLayout(i);
                foreach (bool increase in new[] { true, false })
                {
                    // The Button helper gets no callback here. Instead, the
                    // BLT_BadgeQuantityAdjustButton on the same object carries the direction, the
                    // container index and the previewer.
                    BLT_BadgeQuantityAdjustButton adjust = Button((increase ? "Plus_" : "Minus_") + Sides[i], widgets, increase ? "+" : "-", null)
                        .gameObject.AddComponent<BLT_BadgeQuantityAdjustButton>();
                    adjust.IncreaseQuantity = increase;
                    adjust.ContainerIndex = i;
                    adjust.BadgePreviewer = previewer;
                    // The plus widget is offset +1 on x and the minus widget -1 on x, both -1.5 on
                    // z.
                    adjust.WidgetOffset = new Vector3(increase ? 1 : -1, 0, -1.5f);
                    // This is the same BadgePositions instance the previewer holds for this
                    // container, not a copy.
                    adjust.ContainerData = previewer.ContainerData[i];
                }
            }
            previewerObject.SetActive(true);
        }
    }
}
