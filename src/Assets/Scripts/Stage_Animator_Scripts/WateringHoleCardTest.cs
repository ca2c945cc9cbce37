using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

/// <summary>
/// Test driver where each W press starts the next discard stage. After the third stage, further
/// presses do nothing.
/// </summary>
public class WateringHoleCardTest : MonoBehaviour {

	public Transform[] WHCards;	// Cards in watering hole

	public int[] WHCardValues;	// Card values. Can only be -1, 0, or 1

	public Vector3[] WHCardPlayPositions;	// Destination for card in watering hole

	/// <summary>
	/// Advanced only when a stage coroutine finishes, so pressing W during a stage starts that same
	/// stage again.
	/// </summary>
	private int discardPhase = 0;	// Identifies when discard should ocurr

	public List<Transform> WHPips;	// All pips currently contained in watering hole

	public GameObject PipPrefab;	// Prefab for food pips

	public Vector3 PipSpawnLocation;	// Where pips will spawn when watering hole size is increased

	public float TiltSpeed;          // speed which may be influenced by strength of corriolis effect

    public float BobSpeed;                  // determines how fast vertical shift is

    public float MinBobY;                   // determines the lowest y value in vertical shift

    public float MaxBobY;                   // determines the highest y value in vertical shift

    public float MaxTilt;                   // determines the maximum tilt that may be experienced due to corriolis effect

    public float MinEvalTime;               // minimum time to wait before starting 

    public float MaxEvalTime;               // maximum time to wait before starting

	// Use this for initialization
	void Start () {
		// Tuning values are copied only to pips listed at Start, and each one must carry a
		// FloatingPip component.
		foreach(Transform pip in WHPips) {
            FloatingPip pipBehav = pip.GetComponent<FloatingPip>();
            pipBehav.TiltSpeed = TiltSpeed;
            pipBehav.BobSpeed = BobSpeed;
            pipBehav.MinBobHeight = MinBobY;
            pipBehav.MaxBobHeight = MaxBobY;
            pipBehav.MaxTilt = MaxTilt;
            pipBehav.MinTime = MinEvalTime;
            pipBehav.MaxTime = MaxEvalTime;
        }
	}
	
	// Update is called once per frame. Currently uses 'w' to initiate discard stage
	void Update () {
		if(Input.GetKeyDown(KeyCode.W)) {
			switch(discardPhase) {
			case 0:
				StartCoroutine(PlayCardsInWH());
				break;
			case 1:
				StartCoroutine(TuckCardsUnderLog());
				break;
			case 2: 
				StartCoroutine(RevealAndHideCards());
				break;
			}
		}
	}

	IEnumerator PlayCardsInWH() {
		// WHCards and WHCardPlayPositions need at least four entries. Cards start 0.25s apart and
		// each move lasts 0.5s, so consecutive moves overlap.
		for (int i = 0; i < 4; i++) {
			WHCards [i].DOMove (WHCardPlayPositions [i], 0.5f).SetEase (Ease.Linear);
			WHCards [i].DORotate (Vector3.forward * 180, 0.5f).SetEase (Ease.Linear);
			yield return new WaitForSeconds (0.25f);
		}
		discardPhase++;
		yield return null;
	}

	IEnumerator TuckCardsUnderLog() {
		for (int i = 0; i < 4; i++) {
			Animator anim = WHCards [i].GetComponent<Animator> ();
			anim.enabled = true;
			// The index fixes the side: 0 bottom, 1 left, 2 top, 3 right. Reordering WHCards
			// changes which card goes where.
			switch(i) {
			case 0:
				anim.Play ("Card_WH_Tuck_Bottom");
				break;
			case 1:
				anim.Play ("Card_WH_Tuck_Left");
				break;
			case 2:
				anim.Play ("Card_WH_Tuck_Top");
				break;
			case 3:
				anim.Play ("Card_WH_Tuck_Right");
				break;
			}
			yield return new WaitForSeconds (0.25f);
		}
		discardPhase++;
		yield return null;
	}

	IEnumerator RevealAndHideCards() {
		for (int i = 0; i < 4; i++) {
			Animator anim = WHCards [i].GetComponent<Animator> ();
			switch(i) {
			case 0:
				anim.Play ("Card_WH_RevealAndHide_Bottom");
				break;
			case 1:
				anim.Play ("Card_WH_RevealAndHide_Left");
				break;
			case 2:
				anim.Play ("Card_WH_RevealAndHide_Top");
				break;
			case 3:
				anim.Play ("Card_WH_RevealAndHide_Right");
				break;
			}
			yield return new WaitForSeconds (0.25f);
		}
		discardPhase++;
		// Food is evaluated 4 seconds after the last reveal animation starts.
		yield return new WaitForSeconds(4);
		StartCoroutine (EvaluateWHFood ());
	}

	IEnumerator EvaluateWHFood() {
		int foodToAdd = 0;
		for(int i = 0; i < 4; i++) {
			// Example: values 1, -1, -1, -1 sum to -2, so two pips are removed.
			foodToAdd += WHCardValues [i];
		}

		if (foodToAdd > 0) {		// Watering hole gains pips

		} else if (foodToAdd < 0) {	// Watering hole loses pips
			// Needs at least |foodToAdd| pips in WHPips, since each pass removes one from the
			// list.
			for (int i = 0; i < Mathf.Abs (foodToAdd); i++) {		// Remove a pip up to the amount of food to add
				int pipTracker = Random.Range (0, WHPips.Count);	// Get a random pip and store it
				Transform PipToRemove = WHPips [pipTracker];// Store a pip that will be removed
				WHPips.RemoveAt (pipTracker);				// Remove pip from pip watering hole list
				// The removed pip is moved out to PipSpawnLocation but is not destroyed.
				PipToRemove.DOMove (PipSpawnLocation, 0.5f).SetEase (Ease.Linear);
			}
		}
		yield return null;
	}
}
