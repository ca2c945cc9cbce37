// The watering hole tool scenes: WateringHoleCardTest (W plays, tucks and reveals the food cards) and ST_CardTester.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Evolution.Host
{
    public static partial class ToolScenes
    {
        /// <summary>
        /// The test object stays inactive until the end so WateringHoleCardTest wakes with its
        /// fields filled.
        /// </summary>
        internal static void BuildWateringHoleCards()
        {
            Camera();
            var testObject = new GameObject("WateringHole");
            testObject.SetActive(false);
            WateringHoleCardTest test = testObject.AddComponent<WateringHoleCardTest>();
            test.WHCards = new Transform[4];
            for (int i = 0; i < 4; i++)
            {
                // z = i*0.5-1 lines the four cards up at -1, -0.5, 0 and 0.5 along x = -8.
                GameObject card = Mesh("WHCard" + i, null, new Vector3(-8, 0, i * 0.5f - 1));
                card.AddComponent<Animator>().enabled = false;
                test.WHCards[i] = card.transform;
            }
            // Values and play positions both have four entries, index for index with WHCards.
            test.WHCardValues = new[] { -1, 0, -1, 1 };
            test.WHCardPlayPositions = new[] { new Vector3(0, 0, -1), new Vector3(-1, 0, 0), new Vector3(0, 0, 1), new Vector3(1, 0, 0) };
            test.WHPips = new List<Transform>();
            // Five pips are placed at x from -2 to 2 along z = 2.
            for (int i = 0; i < 5; i++) test.WHPips.Add(Pip("Pip" + i, testObject.transform, new Vector3(i - 2, 0, 2)).transform);
            // The prefab pip sits under its own inactive Prefabs root, so only its copies become
            // active.
            test.PipPrefab = Pip("Pip", Prefabs(), Vector3.zero);
            test.PipSpawnLocation = new Vector3(0, 5, 0);
            // All tilt and bob values are zero, so the pips keep still.
            test.TiltSpeed = 0;
            test.BobSpeed = 0;
            test.MinBobY = 0;
            test.MaxBobY = 0;
            test.MaxTilt = 0;
            test.MinEvalTime = 1;
            test.MaxEvalTime = 2;
            testObject.SetActive(true);
        }

        /// <summary>
        /// The Glow child exists before FloatingPip is added, and the pip is inactive meanwhile, so
        /// FloatingPip wakes only after GlowObject is set. Under an inactive parent it stays
        /// inactive in the hierarchy even after SetActive(true).
        /// </summary>
        private static GameObject Pip(string name, Transform parent, Vector3 localPosition)
        {
            GameObject pip = Mesh(name, parent, localPosition);
            Empty("Glow", pip.transform, Vector3.zero);
            pip.SetActive(false);
            pip.AddComponent<FloatingPip>().GlowObject = pip.transform.Find("Glow").gameObject;
            pip.SetActive(true);
            return pip;
        }

        internal static void BuildCardTester()
        {
            Camera();
            ST_CardTester card = Mesh("TestCard", null, Vector3.zero).AddComponent<ST_CardTester>();
            // The button calls Destroy on the ST_CardTester instance.
            Button("RunTest", Canvas("Canvas"), "Run Test", card.Destroy);
        }
    }
}
