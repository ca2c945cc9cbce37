/*
 * Idles each physics step by tilting and bobbing, moves between a spawn and an active local
 * position with DOTween, and scales or toggles a separate glow object. Awake caches the transforms
 * every method uses, and InitializePip must run before any movement because it records the two
 * positions that the tweens and DisablePip rely on. AnimateToActiveLocation adds its tween to a
 * Sequence the caller owns, while the return and trample tweens run on their own. When a return or
 * trample tween finishes, the pip is deactivated and snapped back to its spawn position.
 */
using UnityEngine;
using DG.Tweening;
using Evo;
using Evo.PlaySpace;

public class FloatingPip : MonoBehaviour {
    public float TiltSpeed;
    public float BobSpeed;
    public float MinBobHeight;
    public float MaxBobHeight;
    public float MinTime;
    public float MaxTime;
    public float MaxTilt;
    public GameObject GlowObject;
    public AnimationCurve TramplingCurveY;
    public AnimationCurve TramplingCurveZ;

    [HideInInspector]
    public int ParentPool;

    private Vector3 _spawnLocation;
    private Vector3 _activeLocation;

    private Vector3 _destination;
    private float _bobHeight;
    /// <summary>
    /// Starts at 0, and the check below is strictly less than 0, so the first FixedUpdate steers
    /// toward zero tilt and zero height; the first random target is drawn on the next step.
    /// </summary>
    private float _timeLeft;

    private Transform _transform;
    private Transform _glowTransform;

    private const float MIN_DELAY_TIME = 0.01f;
    private const float MAX_DELAY_TIME = 1f;
    private const float MIN_TWEEN_TIME = 0.5f;
    private const float MAX_TWEEN_TIME = 1.5f;

    private void Awake () {
        _transform = transform;
        _glowTransform = GlowObject.transform;
    }

    public void InitializePip (Vector3 spawnLocation, Vector3 activeLocation) {
        _transform.localPosition = spawnLocation;
        // Rotate is relative, so this adds a random yaw to the current rotation; FixedUpdate then
        // keeps that yaw as the y of each tilt target.
        _transform.Rotate(new Vector3(0, Random.Range(0, 360), 0));

        _spawnLocation = spawnLocation;
        _activeLocation = activeLocation;
    }

    public void DisablePip () {
        gameObject.SetActive(false);
        _transform.localPosition = _spawnLocation;
    }

    public float DistanceFromCenter (Vector3 otherPosition) {
        return Vector3.Distance(_activeLocation, otherPosition);
    }

    #region Animations
    private void FixedUpdate () {
        if (_timeLeft < 0) {
            _timeLeft = Random.Range(MinTime, MaxTime);
            // Only the lean changes: x and z are random within plus or minus MaxTilt, and y is the
            // current yaw.
            _destination = new Vector3(Random.Range(-MaxTilt, MaxTilt), _transform.localEulerAngles.y,
                Random.Range(-MaxTilt, MaxTilt));
            _bobHeight = Random.Range(MinBobHeight, MaxBobHeight);
        }

        // TiltSpeed and BobSpeed act as per-step fractions of the remaining gap, not rates. For
        // example, BobSpeed 0.1 moving from height 0 toward 1 gives 0.1, then 0.19, then 0.271.
        _transform.localRotation = Quaternion.Slerp(Quaternion.Euler(_transform.localEulerAngles), Quaternion.Euler(_destination), TiltSpeed);
        _transform.localPosition = Vector3.Lerp(_transform.localPosition, new Vector3(_transform.localPosition.x, _bobHeight, _transform.localPosition.z), BobSpeed);
        _timeLeft -= Time.fixedDeltaTime;
    }

    public void AnimateToActiveLocation (int previousFood, Sequence sequence) {
        gameObject.SetActive(true);

        float delayTime = MIN_DELAY_TIME;
        float tweenTime = MIN_TWEEN_TIME;

        if (previousFood > 0) {
            // The delay grows with previousFood. For example, previousFood 30 gives a random delay
            // between 0.3 and 1 second, while previousFood 0 starts after 0.01 s with a 0.5 s
            // tween.
            delayTime = Random.Range(previousFood / 100f, MAX_DELAY_TIME);
            tweenTime = Random.Range(MIN_TWEEN_TIME, MAX_TWEEN_TIME);
        }

        // Insert places the tween and the reveal callback at an absolute time in the shared
        // sequence, so pips added to one sequence overlap rather than chain, and the reveal fires
        // as the move begins.
        sequence.Insert(delayTime, _transform.DOLocalMove(_activeLocation, tweenTime));
        sequence.InsertCallback(delayTime, EvoManager.Instance.PlaySpaceController.WateringHole.OnPipReveal);
    }

    public void AnimateToSpawnLocation() {
        Tweener upTween = _transform.DOLocalMove(_spawnLocation, MAX_TWEEN_TIME);
        upTween.SetEase(Ease.Linear).OnComplete(() => {
            DisablePip();
        });
    }

    public void TramplePipAndDisable () {
        // Uses world space, unlike the local-space tweens elsewhere, because the target is the
        // crock hole's world position.
        var crockPosition = EvoManager.Instance.PlaySpaceController.SceneAnimator.CrockHole.position;

        var sequence = DOTween.Sequence();
        float duration = 0.35f;

        // Waits 0.35 s, then for 0.35 s rises 4 units while moving over the crock in x and z in
        // parallel; the curves set the easing of each axis.
        sequence.AppendInterval(duration);
        sequence.Append(_transform.DOMoveY(_transform.position.y + 4f, duration).SetEase(TramplingCurveY));
        sequence.Join(_transform.DOMoveX(crockPosition.x, duration).SetEase(TramplingCurveZ));
        sequence.Join(_transform.DOMoveZ(crockPosition.z, duration).SetEase(TramplingCurveZ));

        // DisablePip restores the spawn local position, so the pip can be reused after the
        // trample.
        sequence.OnComplete(() => DisablePip());
    }

    /// <summary>
    /// Only None and Available change the scale (0.5 and 1); other states leave it as it is.
    /// </summary>
    public void TweenGlow(GlowState state, float duration) {
        switch (state) {
            case GlowState.None:
                _glowTransform.DOScale(0.5f, duration);
                break;
            case GlowState.Available:
                _glowTransform.DOScale(1f, duration);
                break;
        }
    }

    public void UpdateGlow (GlowState state) {
        switch (state) {
            case GlowState.None:
                GlowObject.SetActive(false);
                break;
            case GlowState.Available:
                GlowObject.SetActive(true);
                break;
        }
    }
    #endregion Animations
}
