/*
 * Runs a repeating feeding loop. Each cycle picks a random badge of the current player and sends
 * it along a three-point linear DOTween path, over a raised midpoint, to the watering hole's next
 * free pip. It then lowers the food value by one and sends the badge back the same way. Start sets
 * the food value to 25 and starts the Feeding coroutine, which starts itself again while food
 * remains and moves the turn through four players.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

[System.Serializable]
public class TestPlayerBadges
{
    public Transform[] BadgeArray;
}

namespace Evo.PlaySpace
{
    /// <summary>
    /// This class will deal with moving the badges around the pond playspace
    /// </summary>
    public class NewBadgeMovementTest : MonoBehaviour
    {
        public TestPlayerBadges[] PlayerBadgeArrays;

        public Transform WHDestination;
        public Transform TreeDestination;

        public Transform MidPointCube;
        public float Height = 3f;
        public float Duration = 1f;

        public PSWateringHole WateringHole;

        private Vector3 _originalPos;

        public bool ActiveFeeding;

        /// <summary>
        /// Selects which PlayerBadgeArrays entry feeds next; it cycles 0 to 3.
        /// </summary>
        int _turnIndex = 0;

        private void Start()
        {
            WateringHole.SetFoodValue(25, true, false, false);
            StartCoroutine(Feeding());
        }

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Alpha1))
            {
                ActiveFeeding = !ActiveFeeding;
            }
        }

        IEnumerator Feeding()
        {
            // Random.Range with int bounds excludes the upper bound, so any badge in the array can
            // be chosen.
            Transform activeBadge = PlayerBadgeArrays[_turnIndex].BadgeArray[Random.Range(0, PlayerBadgeArrays[_turnIndex].BadgeArray.Length)];
            _originalPos = activeBadge.position;

            Vector3 destination = GetAvailablePipPosition();
            MidPointCube.position = CalculateCenterPoint(_originalPos, destination);

            Debug.Log("Tweening: " + activeBadge.gameObject.name);
            Vector3[] points = new[] { _originalPos, MidPointCube.position, destination };
            Tweener splineTween = activeBadge.DOPath(points,
                Duration, PathType.Linear, PathMode.Full3D).SetDelay(0f).SetEase(Ease.Linear);

            // The wait is the tween's duration plus a margin rather than its completion, so the
            // badge reaches the pip before food is taken.
            yield return new WaitForSeconds(Duration + 0.2f);

            WateringHole.SetFoodValue(WateringHole.FoodValue - 1, true, false, false);

            MidPointCube.position = CalculateCenterPoint(destination, _originalPos);
            Vector3[] returnPoints = new[] { destination, MidPointCube.position, _originalPos };

            Tweener returnSplineTween = activeBadge.DOPath(returnPoints,
                Duration, PathType.Linear, PathMode.Full3D).SetDelay(0f).SetEase(Ease.Linear);
            yield return new WaitForSeconds(Duration + 0.5f);

            _turnIndex++;
            // Turns wrap after index 3, so PlayerBadgeArrays needs at least four entries.
            if (_turnIndex > 3)
            {
                _turnIndex = 0;
            }

            // A new coroutine runs each cycle, and the loop ends once FoodValue is no longer above
            // zero.
            if (WateringHole.FoodValue > 0)
            {
                StartCoroutine(Feeding());
            }

            yield return null;
        }

        private Vector3 CalculateCenterPoint(Vector3 from, Vector3 to)
        {
            // Apex height comes from _originalPos on both legs, not from each leg's start: from
            // (0,1,0) to (4,0,2) with Height 3 gives (2,4,1).
            return new Vector3((to.x + from.x) / 2, _originalPos.y + Height, (to.z + from.z) / 2);
        }

        private Vector3 GetAvailablePipPosition()
        {
            return WateringHole.GetNextAvailablePipPosition();
        }
    }
}
