/*
 * Base component that caches the EvoManager singleton's GameController in Awake for subclasses.
 */
using UnityEngine;

namespace Evo
{
    public class EvoBehavior : MonoBehaviour
    {
        protected GameController gameController;

        protected void Awake()
        {
            gameController = EvoManager.Instance.GameController;
        }
    }
}
