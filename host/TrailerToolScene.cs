// The trailer's scene: the play scene's GameController, and the trailer's play area with TrailerData, which sets up
// the two players' cards and species once the game is set up (its species are the game's).
using Evo;
using UnityEngine;

namespace Evolution.Host
{
    public static partial class ToolScenes
    {
        internal static void BuildTrailer()
        {
            Camera();
            new GameObject("GameController").AddComponent<GameController>();
            var trailer = new GameObject("TrailerData");
            trailer.SetActive(false);
            trailer.AddComponent<TrailerData>();
            new GameObject("TrailerPlayArea").AddComponent<ShowWhenGameIsSetUp>().Target = trailer;
        }

        // The play area appears once the game is set up (GameController's direct launch from the play scene).
        private sealed class ShowWhenGameIsSetUp : MonoBehaviour
        {
            public GameObject Target;

            private void Update()
            {
                if (!EvoManager.Instance.IsGameInitialized) return;
                Target.SetActive(true);
                Destroy(gameObject);
            }
        }
    }
}
