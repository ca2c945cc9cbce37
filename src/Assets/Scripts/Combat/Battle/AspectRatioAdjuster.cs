/*
 * Places two objects at a distance from centre interpolated from the main camera's aspect ratio,
 * between a 4:3 value and a 16:9 value. Ratios wider than 16:9 count as 16:9. The check runs in
 * Awake and every Update, and also in the editor through ExecuteInEditMode; positions are
 * rewritten only when the ratio changes. The slide methods tween the x position between a zoom
 * distance and the normal distance, using the same interpolation.
 */
using UnityEngine;
using DG.Tweening;

[ExecuteInEditMode]
public class AspectRatioAdjuster : MonoBehaviour
{
    Camera _mainCamera;
    public Transform LeftObject;
    public Transform RightObject;

    public MovementAxis MovementAxis;

    //Set this to the max distance that the left and right 
    //objects can be from the middle of the screen. Low resolutions 
    //are assumed to have camera distance 6.5
    public float FULL_DISTANCE = 6.5f;
    /// <summary>
    /// Distance used at 16:9.
    /// </summary>
    public float WIDE_DISTANCE;

    /// <summary>
    /// Zoom distances at 4:3 and 16:9, read by GetZoomInDistance.
    /// </summary>
    public float FULL_ZOOM_DISTANCE;
    public float WIDE_ZOOM_DISTANCE;

    public const float COMPUTER_FULL = 1.33333334f;
    public const float COMPUTER_WIDE = 1.77777779f;




    /// <summary>
    /// Starts at 0, which no real aspect ratio equals, so the first Awake always applies positions.
    /// </summary>
    protected float _currentAspectRatio;

    

    public virtual void Awake()
    {
        // Cached here; Update and the distance getters use it without checking for null.
        _mainCamera = Camera.main;
        var aspectRat = _mainCamera.aspect;
        if (aspectRat > COMPUTER_WIDE)
        {
            aspectRat = COMPUTER_WIDE;
        }
        if (_currentAspectRatio != aspectRat)
        {
            AdjustPositionsBasedOnAspectRatio(aspectRat);
        }
    }

    public virtual void Update()
    {
        var aspectRat = _mainCamera.aspect;

        if (aspectRat > COMPUTER_WIDE)
        {
            aspectRat = COMPUTER_WIDE;
        }

        if (_currentAspectRatio != aspectRat)
        {
            AdjustPositionsBasedOnAspectRatio(aspectRat);
        }
    }

    public virtual void AdjustPositionsBasedOnAspectRatio(float aspectRatio)
    {
        if (aspectRatio > COMPUTER_WIDE)
        {
            aspectRatio = COMPUTER_WIDE;
        }
        //Interpolates the distance based on the aspect ratio.
        //wRatDiff is a float between 0 and 1 that represents the fraction between COMPUTER_FULL and COMPUTER_WIDE the
        //mainCamera is. (0 means the camera is at COMPUTER_WIDE). After that, plugging it into a standard
        //interpolation that goes from one end of the slider bar to the other evenly.
        var wRatDiff = (COMPUTER_WIDE - aspectRatio) / (COMPUTER_WIDE - COMPUTER_FULL);
        var yDist = wRatDiff * (WIDE_DISTANCE - FULL_DISTANCE);
        var newDist = WIDE_DISTANCE - yDist;
        

        // On Y both objects share the same height. On X they mirror, left at +newDist and right at
        // -newDist. Any other axis moves nothing.
        if (MovementAxis == MovementAxis.Y)
        {
            if (LeftObject != null)
            {
                LeftObject.localPosition = new Vector3(LeftObject.localPosition.x, newDist, LeftObject.localPosition.z);
            }
            if (RightObject != null)
            {
                RightObject.localPosition = new Vector3(RightObject.localPosition.x, newDist, RightObject.localPosition.z);
            }
        }
        else if (MovementAxis == MovementAxis.X)
        {
            if (LeftObject != null)
            {
                LeftObject.localPosition = new Vector3(newDist, LeftObject.localPosition.y, LeftObject.localPosition.z);
            }
            if (RightObject != null)
            {
                RightObject.localPosition = new Vector3(-newDist, RightObject.localPosition.y, RightObject.localPosition.z);
            }
        }
        // Recorded even when nothing moved, so the same ratio is not reprocessed.
        _currentAspectRatio = aspectRatio;
    }

    /// <summary>
    /// slideOut selects the zoom distance, otherwise the normal one. Returns null when no object is
    /// assigned, so callers must check before chaining.
    /// </summary>
    public Tweener ToggleLeftNameplateSlide(bool slideOut, float time)
    {
        if(LeftObject == null)
        {
            return null;
        }
        return LeftObject.DOLocalMoveX(slideOut ? GetZoomInDistance() : GetZoomOutDistance(), time)
            .SetEase(Ease.Linear);
    }

    public Tweener ToggleRightNameplateSlide(bool slideOut, float time)
    {
        if (RightObject == null)
        {
            return null;
        }
        // Same targets as the left slide, negated to mirror.
        return RightObject.DOLocalMoveX(slideOut ?  -GetZoomInDistance() : -GetZoomOutDistance(), time)
            .SetEase(Ease.Linear);
    }

    public float GetZoomInDistance()
    {
        var aspectRat = _mainCamera.aspect;

        if (aspectRat > COMPUTER_WIDE)
        {
            aspectRat = COMPUTER_WIDE;
        }
        // Same fraction as AdjustPositionsBasedOnAspectRatio, applied to the zoom distances.
        var wRatDiff = (COMPUTER_WIDE - aspectRat) / (COMPUTER_WIDE - COMPUTER_FULL);
        var zoomDist = WIDE_ZOOM_DISTANCE - wRatDiff * (WIDE_ZOOM_DISTANCE - FULL_ZOOM_DISTANCE);
        return zoomDist;
    }

    /// <summary>
    /// Recomputes the normal distance for the current aspect without moving anything.
    /// </summary>
    public float GetZoomOutDistance()
    {
        var aspectRat = _mainCamera.aspect;

        if (aspectRat > COMPUTER_WIDE)
        {
            aspectRat = COMPUTER_WIDE;
        }

        var wRatDiff = (COMPUTER_WIDE - aspectRat) / (COMPUTER_WIDE - COMPUTER_FULL);
        var yDist = wRatDiff * (WIDE_DISTANCE - FULL_DISTANCE);
        var newDist = WIDE_DISTANCE - yDist;
        return newDist;
    }
}
