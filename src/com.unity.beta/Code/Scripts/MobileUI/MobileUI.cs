/*
 * Controls the mobile camera zoom over the play space. PopulatePlayers picks a camera offset, a
 * quick-pan button and an other-player nameplate for each seat in use, and ZoomIn or ZoomOut then
 * build DOTween sequences that move both cameras, slide the side UI and toggle the badge
 * containers. Requests arrive through OnZoom, through the quick-pan buttons, or from the scene
 * animation queue, and queued requests are closed through the inherited OnComplete. IsZoomedIn
 * flips when a zoom starts but IsZoomInComplete flips only when its sequence ends, and PanCamera
 * depends on that gap.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections;
using Core.API;
using System.Collections.Generic;
using I2.Loc;
using Evo;
using Evo.PlaySpace;

public class MobileUI : AnimationEventHandler
{
    public Transform SceneCameraRoot;
    public Transform SceneCamera;
    public Transform WorldCamera;
    /// <summary>
    /// Index into RuntimeCameraTranslationProfiles for the current view; it is reset to 0 by
    /// ZoomOut.
    /// </summary>
    public int ProfileIndex = 0;
    /// <summary>
    /// Filled by PopulatePlayers with one offset per seat in use. Both authored arrays need at
    /// least four entries, and CameraTranslationProfiles needs a fifth for the zoomed-out view.
    /// </summary>
    public List<Vector3> RuntimeCameraTranslationProfiles = new List<Vector3>();
    public Vector3[] CameraTranslationProfiles;
    public Vector3[] CameraTranslationProfilesFourThree;
    public bool IsFourThree = false;
    public bool IsZoomedIn;
    public bool IsZoomInComplete = false;
    public Transform LeftBadgeContainer;
    public Transform RightBadgeContainer;
    public List<RectTransform> RuntimeZoomedInQuickPanButtions = new List<RectTransform>();
    public RectTransform[] ZoomedInQuickPanButtons;
    public AspectRatioAdjuster NameplateSlider;
    public AspectRatioAdjuster CardContainerSlider;
    /// <summary>
    /// False until PopulatePlayers runs and during the cooldown of a requested zoom; OnZoom ignores
    /// requests while it is false.
    /// </summary>
    private bool _CanZoom = false;
    private int _LeftPlayerIndex = -1;
    private int _RightPlayerIndex = -1;
    public List<GameObject> DinoObjects = new List<GameObject>();
    /// <summary>
    /// Quick-pan button labels in UI order, used to rename players who drop.
    /// </summary>
    private List<Text> _nameplateTexts = new List<Text>();
    private BadgeContainer LeftContainer;
    private BadgeContainer RightContainer;
    public List<Transform> OtherNameplates;
    public Transform OtherNameplatesBase;
    public Transform ZoomLocationDetector;
    public GameObject ZoomLocationDetectorPrefab;

    private void Awake()
    {
        LeftContainer = LeftBadgeContainer.GetComponent<BadgeContainer>();
        RightContainer = RightBadgeContainer.GetComponent<BadgeContainer>();

        if (Camera.main.aspect < 1.34f)//3:4 = 1.333.
        {
            IsFourThree = true;
        }

        // deactivate any nameplates on initialization. Activation of nameplates happen after we populate players.
        for (int i = 0; i < 4; ++i)
        {
            // ZoomedInQuickPanButtons must hold at least four entries here.
            ZoomedInQuickPanButtons[i].gameObject.SetActive(false);
        }

        GameObject go = GameObject.Instantiate(ZoomLocationDetectorPrefab) as GameObject;
        ZoomLocationDetector = go.GetComponent<Transform>();
        // The detector is parked 100 units up between zoom requests and is returned there after
        // each one.
        ZoomLocationDetector.position = Vector3.up * 100.0f;
    }

    /// <summary>
    /// Appends to the runtime lists without clearing them, so repeated calls add more entries. A
    /// player count other than 2, 3 or 4 adds nothing, leaving no profiles for ZoomIn to index.
    /// </summary>
    public void PopulatePlayers(List<PlayerState> players, bool showDino)
    {
        _CanZoom = true;
        switch (EvoManager.Instance.TotalPlayers)
        {
            case 2:
               
                // With two players, seats 0 and 2 are used, so runtime index 1 maps to authored
                // profile and button 2, and the only other nameplate is child 1.
                RuntimeCameraTranslationProfiles.Add(IsFourThree ? CameraTranslationProfilesFourThree[0] : CameraTranslationProfiles[0]);
                RuntimeCameraTranslationProfiles.Add(IsFourThree ? CameraTranslationProfilesFourThree[2] : CameraTranslationProfiles[2]);

                RuntimeZoomedInQuickPanButtions.Add(ZoomedInQuickPanButtons[0]);
                RuntimeZoomedInQuickPanButtions.Add(ZoomedInQuickPanButtons[2]);

                OtherNameplates.Add(OtherNameplatesBase.GetChild(1));
                break;

            case 3:

                // With three players, seat 2 is skipped, so runtime indices 0, 1 and 2 map to
                // authored profiles and buttons 0, 1 and 3.
                RuntimeCameraTranslationProfiles.Add(IsFourThree ? CameraTranslationProfilesFourThree[0] : CameraTranslationProfiles[0]);
                RuntimeCameraTranslationProfiles.Add(IsFourThree ? CameraTranslationProfilesFourThree[1] : CameraTranslationProfiles[1]);
                RuntimeCameraTranslationProfiles.Add(IsFourThree ? CameraTranslationProfilesFourThree[3] : CameraTranslationProfiles[3]);

                RuntimeZoomedInQuickPanButtions.Add(ZoomedInQuickPanButtons[0]);
                RuntimeZoomedInQuickPanButtions.Add(ZoomedInQuickPanButtons[1]);
                RuntimeZoomedInQuickPanButtions.Add(ZoomedInQuickPanButtons[3]);

                OtherNameplates.Add(OtherNameplatesBase.GetChild(0));
                OtherNameplates.Add(OtherNameplatesBase.GetChild(2));
                _LeftPlayerIndex = 1;
                _RightPlayerIndex = 2;
                break;

            case 4:
                
                RuntimeCameraTranslationProfiles.Add(IsFourThree ? CameraTranslationProfilesFourThree[0] : CameraTranslationProfiles[0]);
                RuntimeCameraTranslationProfiles.Add(IsFourThree ? CameraTranslationProfilesFourThree[1] : CameraTranslationProfiles[1]);
                RuntimeCameraTranslationProfiles.Add(IsFourThree ? CameraTranslationProfilesFourThree[2] : CameraTranslationProfiles[2]);
                RuntimeCameraTranslationProfiles.Add(IsFourThree ? CameraTranslationProfilesFourThree[3] : CameraTranslationProfiles[3]);

                RuntimeZoomedInQuickPanButtions.Add(ZoomedInQuickPanButtons[0]);
                RuntimeZoomedInQuickPanButtions.Add(ZoomedInQuickPanButtons[1]);
                RuntimeZoomedInQuickPanButtions.Add(ZoomedInQuickPanButtons[2]);
                RuntimeZoomedInQuickPanButtions.Add(ZoomedInQuickPanButtons[3]);

                OtherNameplates.Add(OtherNameplatesBase.GetChild(0));
                OtherNameplates.Add(OtherNameplatesBase.GetChild(1));
                OtherNameplates.Add(OtherNameplatesBase.GetChild(2));
                _LeftPlayerIndex = 1;
                _RightPlayerIndex = 3;
                break;

            default:
                break;
        }

        for (int i = 0; i < RuntimeZoomedInQuickPanButtions.Count; i++)
        {
            // The per-iteration copy gives each listener its own index; capturing i directly would
            // give every button the value i holds after the loop ends.
            var temp = i;
            // populate names and add listeners
            RuntimeZoomedInQuickPanButtions[i].GetComponent<Button>().onClick.AddListener(delegate { ZoomIn(temp, true); });
            Text nameText = RuntimeZoomedInQuickPanButtions[i].GetChild(0).GetComponent<Text>();
            // Button i is labelled with the name of the player that EvoManager maps to UI slot i.
            int playerIndex = EvoManager.Instance.UItoPlayerIndex(i);
            nameText.text = players[playerIndex].Name.ToUpper();
            _nameplateTexts.Add(nameText);

            // show/hide dino buttons
            if (!showDino)
            {
                RuntimeZoomedInQuickPanButtions[i].GetChild(1).gameObject.SetActive(false);
            }
            // Dino objects are tracked even when hidden, so DinoObjects indices line up with
            // button indices.
            DinoObjects.Add(RuntimeZoomedInQuickPanButtions[i].GetChild(1).gameObject);
        }
    }

    public void SetNameOnPlayerDrop(IPlayer player, bool wasDroppedPlayer, bool isNewHost)
    {
        // The player number is mapped to its UI slot, and only a dropped player gets the AI suffix
        // on that label.
        int uiIndex = EvoManager.Instance.PlayerToUIIndex(player.PlayerNum);
       if (wasDroppedPlayer)
        {
            _nameplateTexts[uiIndex].text = player.PlayerName.ToUpper() + " AI";
        }
    }

    public void OnZoom(Vector2 position, bool zoomIn)
    {

        if (_CanZoom)
        {
            StartCoroutine(PlayerInitiatedZoomToggle(position, zoomIn));
        }
    }

    /// <summary>
    /// Returns one sequence whose tweens all run in parallel. Callers set IsZoomedIn before
    /// calling, while IsZoomInComplete still holds the state from the last finished zoom.
    /// </summary>
    public Sequence PanCamera(Vector3 final, float panTime, int profileIndex, int oldProfileIndex)
    {
        var s = DOTween.Sequence();
        DinoMeeple meeple = EvoManager.Instance.PlaySpaceController.WorldSpaceUI.DinoMeeple;

        if (!IsZoomInComplete && IsZoomedIn) // This covers the case of when we finish animation and quickly zoom out, then zoom back in.
        {
            s.Join(NameplateSlider.ToggleLeftNameplateSlide(true, panTime));
            s.Join(CardContainerSlider.ToggleLeftNameplateSlide(true, panTime));
           
            if (meeple.IsOnLeft())
            {
                
                s.Join(meeple.DinoMeepleAspectRatioAdjuster.SlideDinoMeepleOnLeft(true, panTime));
            }

            s.Join(NameplateSlider.ToggleRightNameplateSlide(true, panTime));
            s.Join(CardContainerSlider.ToggleRightNameplateSlide(true, panTime));

            if (meeple.IsOnRight())
            {
                s.Join(meeple.DinoMeepleAspectRatioAdjuster.SlideDinoMeepleOnRight(true, panTime));
            }
        }

        // This is the reverse transition, leaving a finished zoom-in. Panning between seats while
        // zoomed in (both flags true), or zooming out before a zoom-in has finished (both false),
        // moves only the cameras.
        if (IsZoomInComplete && !IsZoomedIn) 
        {
            s.Join(NameplateSlider.ToggleLeftNameplateSlide(false, panTime));
            s.Join(CardContainerSlider.ToggleLeftNameplateSlide(false, panTime));

            if (meeple.IsOnLeft())
            {
                s.Join(meeple.DinoMeepleAspectRatioAdjuster.SlideDinoMeepleOnLeft(false, panTime));
            }

            s.Join(NameplateSlider.ToggleRightNameplateSlide(false, panTime));
            s.Join(CardContainerSlider.ToggleRightNameplateSlide(false, panTime));

            if (meeple.IsOnRight())
            {
                s.Join(meeple.DinoMeepleAspectRatioAdjuster.SlideDinoMeepleOnRight(false, panTime));
            }
        }

        // Both cameras get the same local target and easing.
        s.Join(SceneCamera.DOLocalMove(final, panTime).SetEase(Ease.OutCubic));
        s.Join(WorldCamera.DOLocalMove(final, panTime).SetEase(Ease.OutCubic));

        // When zoomed in, every quick-pan button except the current seat's is shown; with three
        // players at profile 1, buttons 0 and 2 appear. When zoomed out, all are hidden. Both
        // loops assume one runtime button per player.
        if (IsZoomedIn)
        {
            for (int i = 0; i < EvoManager.Instance.TotalPlayers; ++i)
            {
                RuntimeZoomedInQuickPanButtions[i].gameObject.SetActive((i== profileIndex) ? false : true);
            }
        }
        else
        {
            for (int i = 0; i < EvoManager.Instance.TotalPlayers; ++i)
            {
                RuntimeZoomedInQuickPanButtions[i].gameObject.SetActive(false);
            }
        }

        return s;
    }

    /// <summary>
    /// Enables or disables the end-turn and undo buttons together.
    /// </summary>
    public void ToggleWorldButtonsActive(bool isActive)
    {
        EvoManager.Instance.PlaySpaceController.WorldSpaceUI.EndTurnButton.ToggleActive(isActive);
        EvoManager.Instance.PlaySpaceController.WorldSpaceUI.UndoButton.ToggleActive(isActive);
    }

    /// <summary>
    /// Blocks further requests for half a second after a zoom. A request that matches the current
    /// state, such as zooming in while already zoomed in, re-enables zooming at once.
    /// </summary>
    IEnumerator PlayerInitiatedZoomToggle(Vector2 screenSpace, bool zoomIn)
    {
        _CanZoom = false;

        if (IsZoomedIn && !zoomIn) // Zoom out
        {
            ZoomOut(true);

            yield return new WaitForSeconds(0.5f);
        }
        else if (!IsZoomedIn && zoomIn) // Zoom in
        {
            // Projects the screen point to a distance from the scene camera equal to its negated
            // local z, and moves the detector there.
            Vector3 newLocation = SceneCamera.GetComponent<Camera>().ScreenToWorldPoint(new Vector3(screenSpace.x, screenSpace.y, -SceneCamera.localPosition.z));
            ZoomLocationDetector.position = newLocation;

            int index = 0;
            // Looks for any collider on layer 20, triggers included, within 10 units of each
            // other-player nameplate. The first hit selects runtime profile i + 1, and no hit
            // zooms to profile 0; with two players, a hit near the single other nameplate gives
            // profile 1.
            for (int i = 0; i < OtherNameplates.Count; ++i)
            {
                LayerMask mask = (1 << 20);
                Collider[] hitColliders = Physics.OverlapSphere(OtherNameplates[i].transform.position, 10.0f,
                                           mask, QueryTriggerInteraction.Collide);

                if (hitColliders.Length > 0)
                {
                    index = i + 1;
                    break;
                }
            }

            ZoomIn(index);
            ZoomLocationDetector.position = Vector3.up * 100.0f;
            yield return new WaitForSeconds(0.5f);
        }
        _CanZoom = true;
        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// Shows the dino box of one player only, derived from the current view and the starting
    /// player. With StartingPlayer 2, ProfileIndex 1 gives (2 + 3) % 4 = 1 and ProfileIndex 3 gives
    /// 3, while profiles 0 and 2 both use the starting player. An index beyond DinoObjects leaves
    /// every box hidden.
    /// </summary>
    public void UpdateZoomedInDinoBoxes()
    {
        int startPlayer = EvoManager.Instance.EvoAPI.StartingPlayer;
        int playerToShowDino = 0;
        switch (ProfileIndex)
        {
            case 0:
                playerToShowDino = startPlayer;
                break;
            case 1:
                playerToShowDino = (startPlayer + 3) % 4;
                break;
            case 2:
                playerToShowDino = startPlayer;
                break;
            case 3:
                playerToShowDino = (startPlayer + 1) % 4;
                break;
        }
        for (int i = 0; i < DinoObjects.Count; ++i)
        {
            DinoObjects[i].SetActive(false);
        }
        if (playerToShowDino < DinoObjects.Count)
        {
            DinoObjects[playerToShowDino].SetActive(true);
        }
    }

    public void ZoomIn(int zoomProfileIndex, bool zoomingInOnPlayerInput = false, bool isTriggedFromAnimationQueue = false, float speedMultiplier = 1.0f)
    {
        if (isTriggedFromAnimationQueue)
        {
            // A queued zoom ignores the passed index and takes the next player number from the
            // animation queue; if that zoom should be skipped, the inherited OnComplete is called
            // and nothing moves.
            zoomProfileIndex = EvoManager.Instance.PlaySpaceController.SceneAnimator.AnimationDataQueue.MiscellaneousData.DequeuePanCameraPlayerNumber();

            if (!ShouldPlayZoomInFromAnimationQueue(zoomProfileIndex))
            {
                OnComplete();
                return;
            }
        }

        // A manual zoom during another player's trait play, under the all-players auto-zoom
        // setting, sets the override that ShouldPlayZoomInFromAnimationQueue checks to skip later
        // queued zooms.
        if (zoomingInOnPlayerInput && !EvoManager.Instance.PlaySpaceController.IsLocalPlayerTraitPlayTurnInPlaySpace() && EvoManager.Instance.EvoAPI.ActivePhase == Phase.TRAIT_PLAY && PlatformManager.Instance.AutoZoom == AutoZoomProfiles.AllPlayers)
        {
            EvoManager.Instance.PlaySpaceController.OverrideZoomOnPlayerInput = true;
        }
        Sequence zoomInSequence = DOTween.Sequence();
        // This must be set before PanCamera, which reads it to decide whether to slide the side
        // UI, and ProfileIndex is updated afterwards so PanCamera receives the old view. The pan
        // time shrinks with speedMultiplier: a multiplier of 2 gives 0.165 seconds.
        IsZoomedIn = true;
        zoomInSequence.Append(PanCamera(RuntimeCameraTranslationProfiles[zoomProfileIndex], 0.33f / speedMultiplier, zoomProfileIndex, ProfileIndex));
        ProfileIndex = zoomProfileIndex;

        Sequence leftZoomInSequence = LeftContainer.HorseshoeToggle(speedMultiplier);
        Sequence rightZoomInSequence = RightContainer.HorseshoeToggle(speedMultiplier);
        // Either badge container may return null, in which case only the other sequence is joined.
        if (leftZoomInSequence != null)
        {
            zoomInSequence.Join(leftZoomInSequence);
        }

        if (rightZoomInSequence != null)
        {
            zoomInSequence.Join(rightZoomInSequence);
        }
        // Appended after all tweens, so IsZoomInComplete turns true only once the camera and badge
        // tweens have finished.
        zoomInSequence.AppendCallback(delegate
        {
            IsZoomInComplete = true;
        });

        // Only queued zooms report completion through OnComplete; zooms from player requests and
        // buttons do not.
        if (isTriggedFromAnimationQueue)
        {
            zoomInSequence.OnComplete(delegate
            {
                OnComplete();
            });
        }
    }

    public void ZoomOut(bool zoomingOutOnPlayerInput = false, bool isTriggedFromAnimationQueue = false, float speedMultiplier = 1.0f)
    {
        if (zoomingOutOnPlayerInput && !EvoManager.Instance.PlaySpaceController.IsLocalPlayerTraitPlayTurnInPlaySpace() && EvoManager.Instance.EvoAPI.ActivePhase == Phase.TRAIT_PLAY && PlatformManager.Instance.AutoZoom == AutoZoomProfiles.AllPlayers)
        {
            EvoManager.Instance.PlaySpaceController.OverrideZoomOnPlayerInput = true;
        }

        // The override check above also runs for queued requests; a queued zoom-out while already
        // zoomed out only calls OnComplete.
        if (!IsZoomedIn && isTriggedFromAnimationQueue)
        {
            OnComplete();
            return;
        }

        Sequence zoomOutSequence = DOTween.Sequence();
        IsZoomedIn = false;
        // The overview position is always CameraTranslationProfiles[4], whether or not IsFourThree
        // is set.
        zoomOutSequence.Append(PanCamera(CameraTranslationProfiles[4], 0.33f / speedMultiplier, 0, ProfileIndex));
        ProfileIndex = 0;

        Sequence leftZoomOutSequence = LeftContainer.HorseshoeToggle(speedMultiplier);
        Sequence rightZoomOutSequence = RightContainer.HorseshoeToggle(speedMultiplier);
        if (leftZoomOutSequence != null)
        {
            zoomOutSequence.Join(leftZoomOutSequence);
        }

        if (rightZoomOutSequence != null)
        {
            zoomOutSequence.Join(rightZoomOutSequence);
        }
        
        // IsZoomInComplete stays true until the zoom-out finishes, so the PanCamera call above
        // sees a finished zoom-in and slides the UI back.
        zoomOutSequence.AppendCallback(delegate
        {
            IsZoomInComplete = false;
        });

        if (isTriggedFromAnimationQueue)
        {
            zoomOutSequence.OnComplete(delegate
            {
                OnComplete();
            });
        }
    }

    private bool ShouldPlayZoomInFromAnimationQueue(int index)
    {
        // A queued zoom to the local player is skipped under the YourPlayer setting when that
        // player cannot take a turn. Under the AllPlayers setting, every queued zoom is skipped
        // once a manual zoom has set the override.
        if (index == EvoManager.Instance.LocalPlayerIndex && PlatformManager.Instance.AutoZoom == AutoZoomProfiles.YourPlayer && !EvoManager.Instance.EvoAPI.CanTakeTurn(EvoManager.Instance.EvoAPI.GetLocalPlayer()))
        {
            return false;
        }

        if  (PlatformManager.Instance.AutoZoom == AutoZoomProfiles.AllPlayers && EvoManager.Instance.PlaySpaceController.OverrideZoomOnPlayerInput)
        {
            return false;
        }
        
        return true;
    }
}
