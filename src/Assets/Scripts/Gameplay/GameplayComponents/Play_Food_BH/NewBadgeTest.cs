/*
 * Drives an animated badge with population wedges, a body size shown as a mesh and a number, and
 * an avatar coin. AdjustPopulation adds or removes wedges and tweens them around the badge.
 * PopulationCount, PopulationWedgeTransforms and PipLockSpots are kept in step by index. Feed runs
 * a timed coroutine chain. The badge flies along a DOTween path to the controller's
 * FeedingLocation, flips the coin, fires food pips into the first wedge's lock spot, then flips
 * back and flies home.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Random = UnityEngine.Random;

public class NewBadgeTest : MonoBehaviour
{
    public MasterBadgeControllerTest MasterBadgeController;
    public Mesh[] BodySizeMeshes;
    /// <summary>
    /// Indexed by population count minus one. It needs an angle for every count the badge can
    /// reach.
    /// </summary>
    public int[] PopulationAngles;

    public int StartAngle;
    public int PopulationCount;
    public int BodySize;
    public int FedPopulationCount;
    public Transform FoodPopSpawn;
    public float WHFoodPipTweenHeight;

    public MeshFilter BodySizeMeshFilter;
    public List<Transform> PopulationWedgeTransforms;
    public List<Transform> PipLockSpots;
    public GameObject PopulationWedgePrefab;
    public GameObject PopulationFoodPip;
    public Transform AvatarCoin;
    public bool CoinFlipped;
    public MeshRenderer CoinTopRenderer;
    public MeshRenderer CoinBottomRenderer;
    public TextMeshPro CoinTopText;
    public TextMeshPro CoinBottomText;
    public TextMeshPro BodySizeText;
    public Color BodySizeColor;
    public Color PopulationColor;
    public Color FoodColor;
    private Vector3 _originalPos;

    public AnimationCurve BankingCurve;
    public float BankAngle;
    
    public float TweenTime;

    private void Start()
    {
    }

    IEnumerator TweenPopWedge(Transform wedge, int startingAngle, int destinationAngle, bool deleteAtEnd)
    {
        // The duration is 1 second per full turn. For example, tweening from 112 to 40 degrees
        // takes 72/360 = 0.2 s.
        float tweenTime = Mathf.Abs(startingAngle - destinationAngle) / 360f;
        // Only removal tweens pass true, so the wedge is destroyed once it has swung back.
        wedge.DOLocalRotate(new Vector3(0, destinationAngle, 0), tweenTime).SetEase(Ease.Linear).OnComplete(() => DestroyWedge(deleteAtEnd, wedge.gameObject));
        // The coroutine ends after one frame, while the DOTween rotation keeps running on its own.
        yield return null;
    }

    /// <summary>
    /// Turns the coin from 0 to 180 degrees about Z over feedTime. Past 70% of that time it fires
    /// two pips into wedge 0.
    /// </summary>
    IEnumerator FeedSpin(float feedTime)
    {
        float elapsedTime = 0;
        float percentComplete = 0;
        var pipsFired = false;

        while (percentComplete < 1)
        {
            elapsedTime += Time.deltaTime;
            percentComplete = elapsedTime / feedTime;
            // The flag makes the pips fire once, even though the condition stays true on later
            // frames.
            if (percentComplete > .7f && pipsFired == false)
            {
                pipsFired = true;
                StartCoroutine(FireWHPips(2, 0));
            }
            // The clamp makes the last frame land exactly at 180 degrees.
            if (percentComplete > 1)
            {
                percentComplete = 1;
            }
            AvatarCoin.localRotation = Quaternion.Euler(0, 0, percentComplete * 180f);
            yield return null;
        }
        yield return null;
    }

    /// <summary>
    /// Each pip spawns at FoodPopSpawn and flies a three-point linear path over a raised apex to
    /// the wedge's lock spot. Later pips arc one unit higher and fly longer: pip 0 takes 0.25 s and
    /// pip 1 takes 0.5 s.
    /// </summary>
    IEnumerator FireWHPips(int pipsToFire, int wedgeIndex)
    {
        for (int i = 0; i < pipsToFire; i++)
        {
            GameObject pip = Instantiate(PopulationFoodPip,FoodPopSpawn.position,Quaternion.identity);
            pip.transform.SetParent(PipLockSpots[wedgeIndex]); //putting the pip in the wedge
            Vector3 endPos = PipLockSpots[wedgeIndex].position; //setting a variable for the position of the locked pip

            Vector3 vertex = CalculateCenterPoint(pip.transform.position, endPos, WHFoodPipTweenHeight +  i);
            
            Vector3[] points =
            {
                pip.transform.position, vertex, endPos
            };
            
            var tweener = pip.transform.DOPath(points, 0.25f + (i * .25f), PathType.Linear, PathMode.Full3D);
            tweener.SetEase(Ease.Linear);
        }

        yield return null;
    }

    /// <summary>
    /// Continues the flip from 180 to 360 degrees. It then sets identity, which is the same facing,
    /// so the stored rotation is back to zero.
    /// </summary>
    IEnumerator ReturnSpin(float spinTime)
    {
        float elapsedTime = 0;
        float percentComplete = 0;
        while (percentComplete < 1)
        {
            elapsedTime += Time.deltaTime;
            percentComplete = elapsedTime / spinTime;
            if (percentComplete > 1)
            {
                percentComplete = 1;
            }
            AvatarCoin.localRotation = Quaternion.Euler(0, 0, percentComplete * 180f + 180f);
            yield return null;
        }
        AvatarCoin.localRotation = Quaternion.identity;
        yield return null;
    }
    
    void DestroyWedge(bool destroy, GameObject wedge)
    {
        if (destroy == true)
        {
            Destroy(wedge);
        }
    }

    /// <summary>
    /// An amount of exactly 1 adds a wedge, and any other value removes one.
    /// </summary>
    public void AdjustPopulation(int amount)
    {
        if (amount == 1)
        {
            // Caps the badge at 6 wedges. Each new wedge starts at 112 degrees and tweens to its
            // slot angle.
            if (PopulationWedgeTransforms.Count < 6)
            {
                var wedge = Instantiate(PopulationWedgePrefab, transform.position, Quaternion.Euler(0, 112, 0));
                wedge.transform.SetParent(transform);
                PopulationWedgeTransforms.Add(wedge.transform);
                // The lock spot is found by child name. Its list index matches the wedge's index,
                // which FireWHPips relies on.
                PipLockSpots.Add(wedge.transform.Find("PipLockSpot"));
                PopulationCount += 1;
                StartCoroutine(TweenPopWedge(wedge.transform, 112, PopulationAngles[PopulationCount - 1], false));
                MasterBadgeController.BadgeAudioSource.clip = MasterBadgeController.PopulationAdjust;
                MasterBadgeController.BadgeAudioSource.Play();
            }
        }
        else
        {
            // Keeps at least one wedge on the badge.
            if (PopulationCount > 1)
            {
                PopulationCount -= 1;
                // After the decrement the count equals the last wedge's index. For example, 3
                // wedges give a count of 2, which selects index 2.
                var wedgeToRemove = PopulationWedgeTransforms[PopulationCount];
                PopulationWedgeTransforms.Remove(wedgeToRemove);
                StartCoroutine(TweenPopWedge(wedgeToRemove.transform, PopulationAngles[PopulationCount], 112, true));
                MasterBadgeController.BadgeAudioSource.clip = MasterBadgeController.PopulationAdjust;
                MasterBadgeController.BadgeAudioSource.Play();
            }
        }
    }

    /// <summary>
    /// Increases are allowed while BodySize is below 6, and decreases while it is above 1. Since
    /// amount is added as given, only ±1 keeps BodySize within 1 to 6 and the mesh index valid.
    /// </summary>
    public void AdjustBodySize(int amount)
    {
        var shouldAdjust = false;

        if (amount > 0)// add 1
        {
            if (BodySize < 6)
            {
                shouldAdjust = true;
            }
        }
        else //minus 1
        {
            if (BodySize > 1)
            {
                shouldAdjust = true;
            }
        }

        if (shouldAdjust)
        {
            BodySize += amount;
            MasterBadgeController.BadgeAudioSource.clip = MasterBadgeController.BodySizeAdjust;
            MasterBadgeController.BadgeAudioSource.Play();
            // Mesh index is BodySize minus one, so size 1 uses element 0.
            BodySizeMeshFilter.mesh = BodySizeMeshes[BodySize - 1];
            BodySizeText.text = BodySize.ToString();
        }
    }
    
    public void Feed()
    {
        if (FedPopulationCount < PopulationCount)
        {
            StartCoroutine(Feeding());
        }
    }

    /// <summary>
    /// Tilts the badge about X by BankAngle scaled by BankingCurve at the elapsed fraction of
    /// bankTime.
    /// </summary>
    IEnumerator Banking(float bankTime)
    {
        var elapsedTime = 0f;

        while (elapsedTime < bankTime)
        {
            elapsedTime += Time.deltaTime;
            var angle = BankAngle * BankingCurve.Evaluate(elapsedTime / bankTime);
            transform.localEulerAngles = new Vector3(angle, 0f, 0f);
            yield return new WaitForEndOfFrame();
        }

        yield return null;
    }
    /// <summary>
    /// Timeline: fly out for TweenTime, spin for 0.25 s, wait 0.75 s from the spin's start, then
    /// spin back while flying home for TweenTime, and finally wait 0.5 s more.
    /// </summary>
    IEnumerator Feeding()
    {
        // The start position is cached so the return path ends where the flight began.
        _originalPos = transform.position;
        var destination = MasterBadgeController.FeedingLocation.position; //location to fly to
        Vector3 midPoint = CalculateCenterPoint(_originalPos, destination, MasterBadgeController.FeedTweenHeight);
        

        Vector3[] points =
        {
            _originalPos, midPoint, destination
        };
        
        
        var approachFeedTime = TweenTime;
        var splineTween = transform.DOPath(points, approachFeedTime, PathType.Linear, PathMode.Full3D);
        splineTween.SetEase(Ease.Linear);
        // The bank runs 0.2 s longer than the flight out.
        StartCoroutine(Banking(approachFeedTime + 0.2f));

        yield return new WaitForSeconds(approachFeedTime);
        StartCoroutine(FeedSpin(.25f));
        

        yield return new WaitForSeconds(.75f);
        StartCoroutine(ReturnSpin(.25f));

        // The midpoint is rebuilt from the destination, so the return arc's height is measured
        // from the destination's y.
        midPoint = CalculateCenterPoint(destination, _originalPos, MasterBadgeController.FeedTweenHeight);
        Vector3[] returnPoints =
        {
            destination, midPoint, _originalPos
        };
        
        var returnSplineTween = transform.DOPath(returnPoints, approachFeedTime, PathType.Linear, PathMode.Full3D);
        returnSplineTween.SetEase(Ease.Linear);
        StartCoroutine(Banking(approachFeedTime));
        yield return new WaitForSeconds(approachFeedTime + .5f);
        
        yield return null;
    }

    /// <summary>
    /// Averages x and z and lifts y above the start point. For example, (0,0,0) to (4,2,0) with
    /// height 3 gives (2,3,0).
    /// </summary>
    private Vector3 CalculateCenterPoint(Vector3 from, Vector3 to, float heightValue)
    {
        var midPoint = new Vector3((to.x + from.x)/2, from.y + heightValue, (to.z + from.z)/2);
        return midPoint;
    }
}
