/*
 * Runs one player's nameplate in the play space. InitializeNameplate fills the name, the food
 * score and the avatar from a PlayerState. The intro methods tween the plate in from its seat
 * side. The leaf methods fire Animator triggers and a spotlight as the turn moves. ShowPad and
 * HidePad slide the dino pad and the timer pad along local z. Three private fields carry state
 * between calls: _isInitialized gates score text, _isNameplateOn makes each leaf transition fire
 * once, and _foodTotalDisplaying sums scored food. InitializeNameplate must run first, because
 * SetScore does nothing until it sets the flag.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using TMPro;
using UnityEngine.UI;
using UnityEngine;
using Core.API;

namespace Evo.PlaySpace
{
    public class PlaySpaceNameplate : AnimationEventHandler
    {
        /// <summary>
        /// Local z targets for the sliding pads: ON is the resting shown z and OFF the hidden z.
        /// The BOTTOM values are used only for the local player's timer pad, which slides up from
        /// below (-1.8) instead of down from 3.
        /// </summary>
        public static float DINO_PAD_OFF_POSITION = 3;
        public static float DINO_PAD_ON_POSITION = 0.8f;
        public static float TIMER_PAD_ON_POSITION = 0.8f;
        public static float TIMER_PAD_OFF_POSITION = 3f;
        public static float BOTTOM_TIMER_PAD_ON_POSITION = 0.4f;
        public static float BOTTOM_TIMER_PAD_OFF_POSITION = -1.8f;

        private const string FOOD_BAG_VALUE = "Food Bag Value";
        private const string LEAVES_ANIMATION_ACTIVE = "Active";
        private const string LEAVES_ANIMATION_INACTIVE = "Inactive";
        private const string PROPERTY_TIME_SLIDER = "_Slider";
        private const string SFX_TURN = "Turn Notification";
        private const string HUD_TUTORIAL_STATUS_BAR_ANIMATION = "HUD_TutorialStatusTextScale";
        private const int FOOD_BAG_MAX = 999;
        private const float NAMEPLATE_TIME = .33f;
        private const float NAMEPLATE_LOCAL_DELAY = 1;

        private const float PAD_SLIDING_IN_TIME = 1f;
        private const float PAD_BOUNCING_TIME = 0.1f;
        private const float PAD_SLIDING_OUT_TIME = 0.9f;
        /// <summary>
        /// Overshoot z that ShowPad moves a pad to before it settles back on its ON z.
        /// IntroduceNameplateAnimation also reuses this value and
        /// BOTTOM_TIMER_PAD_BOUNCING_POSITION as delays in seconds.
        /// </summary>
        private const float DINO_PAD_BOUNCING_POSITION = 0.3f;
        private const float TIMER_PAD_BOUNCING_POSITION = 0.3f;
        private const float BOTTOM_TIMER_PAD_BOUNCING_POSITION = 0.7f;

        public PlayerPosInPlaySpace Position;
        public bool IsLocalPlayer;

        public TextMeshPro PlayerName; //Player name above food bag
        public TextMeshPro ScoreValue;

        // PlaySpace
        public TextMeshPro SliderPlayerName;
        private RectTransform _playerAvatarTransform;

        public Transform PointsBag;
        public Animator PointsBagAnimator;
        public Transform DinoMeepleBeacon;
        public Transform DinoPad;
        public Transform TimerPad;

        public GameObject AvatarCanvas;
        public ColorAvatar PlayerAvatar;

        public Animator LeftAnimator;
        public Animator RightAnimator;

        public GameObject Timer;
        public SpriteRenderer SpriteRenderer;
        public TextMeshPro TimerText;
        public TextMeshProUGUI PointsCollectedText;
        [HideInInspector] public float PointsCollectedTextOriginalY;

        public AddFriendButton AddFriendButton;
        public NameplateSlider NameplateSlider;


        /// <summary>
        /// Set only by InitializeNameplate, and SetScore ignores calls until it is true.
        /// </summary>
        private bool _isInitialized;
        /// <summary>
        /// Tracks whether the Active leaf trigger was last fired, so repeated Active or Inactive
        /// calls do not fire triggers, sounds or spotlights twice.
        /// </summary>
        private bool _isNameplateOn;

        /// <summary>
        /// Running food total shown on the plate, seeded from PlayerState.Food and raised by
        /// ShowFoodScoredThisRound.
        /// </summary>
        private int _foodTotalDisplaying;

        /// <summary>
        /// Other players get the slider nameplate and an upper-cased name. Every player gets a
        /// score, avatar sprite and colors, chosen by whether the state's Type is the exact string
        /// "AI".
        /// </summary>
        public void InitializeNameplate(PlayerState playerState, int playerIndex)
        {
            if (!IsLocalPlayer)
            {
                NameplateSlider.InitializeSliderNameplate(playerState);
                PlayerName.text = playerState.Name.ToUpper();
            }
            _foodTotalDisplaying = playerState.Food;
            // The flag is set before SetScore so that this first call writes the score instead of
            // returning early.
            _isInitialized = true;

            SetScore(playerState.Food);

            // Captures the points text's anchored y once, at initialization time.
            PointsCollectedTextOriginalY = PointsCollectedText.rectTransform.anchoredPosition.y;

            PlayerAvatar.Initialize();

            PlayerAvatarManager avatarManager = EvoManager.Instance.PlaySpaceController.WorldSpaceUI.PlayerAvatarManager;

            if (playerState.Type == "AI")
            {
                // Enum.Parse throws if Difficulty or Personality is null or does not name a member
                // of the enum, so AI states must carry valid names.
                var difficultyLevel = (AIDifficulty)System.Enum.Parse(typeof(AIDifficulty), playerState.Difficulty);
                var personality = (AIPersonality)System.Enum.Parse(typeof(AIPersonality), playerState.Personality);

                Sprite aiAvatar = avatarManager.GetAIAvatarSprite(difficultyLevel, personality, playerState.PlayerAvatar);

                Color primaryColor = avatarManager.GetAIPrimaryColor(difficultyLevel, personality);
                Color secondaryColor = avatarManager.GetAISecondaryColor(difficultyLevel, personality);

                PlayerAvatar.SetAvatar(aiAvatar, primaryColor, secondaryColor);
            }
            else
            {
                Sprite avatar = avatarManager.GetAvatarSprite(playerState.PlayerAvatar);

                Color primaryColor = avatarManager.GetPrimaryColor(playerState.PlayerColor);
                Color secondaryColor = avatarManager.GetSecondaryColor(playerState.PlayerColor);

                PlayerAvatar.SetAvatar(avatar, primaryColor, secondaryColor);
            }

            _playerAvatarTransform = PlayerAvatar.GetComponent<RectTransform>();
        }

        /// <summary>
        /// Only affects other players who were dropped. Each such call appends " AI" again, so
        /// calling it twice gives " AI AI".
        /// </summary>
        public void SetNameOnPlayerDrop(IPlayer player, bool wasDroppedPlayer)
        {
            if (!IsLocalPlayer && wasDroppedPlayer)
            {
                PlayerName.text += " AI";
                NameplateSlider.OnPlayerDropped();
            }
        }

        /// <summary>
        /// Offsets the plate 7 units along a seat-dependent axis and tweens it back to its captured
        /// position over 0.5/speed seconds, after a seat-dependent delay. At speed 2: Left waits
        /// 0.25s, Top 0.35s, Right 0.45s, Local none, and each move takes 0.25s. This staggers the
        /// seats.
        /// </summary>
        public void IntroduceNameplateAnimation(float speedMultiplier)
        {
            var introductionAnimationSequence = DOTween.Sequence();
            var animationTime = 0.5f / speedMultiplier;

            var animatedTransformShift = -transform.forward;

            // Final positions are read before any offset is applied, so the tweens return each
            // transform exactly to where it started.
            var animatedTransformFinalPos = transform.localPosition;

            var leftAnimatorPos = Vector3.zero;
            var rightAnimatorPos = Vector3.zero;

            var animatedTransform = transform;

            var animationDelay = 0f;
            if (Position == PlayerPosInPlaySpace.Local)
            {
                // For the local seat the inherited ObjectAnimator's transform is moved instead of
                // the root. The left and right leaf animators are pushed back along -forward as
                // well, and get their own tween below.
                animatedTransform = ObjectAnimator.transform;
                animatedTransformFinalPos = animatedTransform.localPosition;

                leftAnimatorPos = LeftAnimator.transform.localPosition;
                rightAnimatorPos = RightAnimator.transform.localPosition;

                LeftAnimator.transform.localPosition += animatedTransformShift * 7;
                RightAnimator.transform.localPosition += animatedTransformShift * 7;
            }
            else if (Position == PlayerPosInPlaySpace.Left)
            {
                animationDelay = 0.5f / speedMultiplier;
                animatedTransformShift = transform.right;
            }
            else if (Position == PlayerPosInPlaySpace.Right)
            {
                animationDelay = PAD_SLIDING_OUT_TIME / speedMultiplier;
                animatedTransformShift = -transform.right;
            }
            else if (Position == PlayerPosInPlaySpace.Top)
            {
                animationDelay = BOTTOM_TIMER_PAD_BOUNCING_POSITION / speedMultiplier;
                animatedTransformShift = transform.forward;
            }

            // Seats other than Local, Left, Right and Top keep the default shift of -forward and
            // move the root transform.
            animatedTransform.localPosition += animatedTransformShift * 7;

            if (animationDelay > 0)
            {
                introductionAnimationSequence.AppendInterval(animationDelay);
            }

            introductionAnimationSequence.Append(
                animatedTransform.DOLocalMove(animatedTransformFinalPos, animationTime));

            if (Position == PlayerPosInPlaySpace.Local)
            {
                // The leaf animators return 0.3/speed seconds after the main move starts. Join
                // places this sub-sequence at the start time of the move just appended, so the two
                // overlap.
                var statusBarTextAnimationDelay = DINO_PAD_BOUNCING_POSITION / speedMultiplier;

                var sequence = DOTween.Sequence();
                sequence.AppendInterval(statusBarTextAnimationDelay);
                sequence.Append(
                    LeftAnimator.transform.DOLocalMove(leftAnimatorPos, animationTime));
                sequence.Join(
                    RightAnimator.transform.DOLocalMove(rightAnimatorPos, animationTime));

                introductionAnimationSequence.Join(sequence);
            }

            // The avatar stays hidden until the plate has arrived. Other players then start their
            // timer pad at a fixed speed of 1, regardless of the multiplier.
            introductionAnimationSequence.AppendCallback(() =>
            {
                SetPlayerAvatarEnabled(true);
            });

            if (!IsLocalPlayer)
            {
                introductionAnimationSequence.AppendCallback(() =>
                {
                    ShowPad(false, 1f);
                });
            }

            // The inherited OnComplete runs only after every appended step and joined tween has
            // finished.
            introductionAnimationSequence.OnComplete(() =>
            {
                OnComplete();
            });
        }

        /// <summary>
        /// For other players, this waits 2.4/speed seconds (Right), 1.2/speed (Top) or zero (any
        /// other seat), then hands itself to NameplateSlider. The local player skips this and
        /// completes at once.
        /// </summary>
        public void IntroduceSlidingNameplates(float speedMultiplier)
        {
            if (!IsLocalPlayer)
            {
                var sequence = DOTween.Sequence();
                var sequenceDelay = 0f;

                if (Position == PlayerPosInPlaySpace.Right)
                {
                    sequenceDelay = 2.4f / speedMultiplier;
                }
                else if (Position == PlayerPosInPlaySpace.Top)
                {
                    sequenceDelay = 1.2f / speedMultiplier;
                }

                sequence.AppendInterval(sequenceDelay);
                sequence.AppendCallback(() => NameplateSlider.PlayIntroductionAnimation(this));
            }
            else
            {
                OnComplete();
            }
        }

        /// <summary>
        /// Runs only when the plate is off, then marks it on. The spotlight index is this plate's
        /// position in the WorldSpaceUI nameplate list.
        /// </summary>
        public void PlayLeafActiveAnimation(float speedMultiplier)
        {
            if (!_isNameplateOn)
            {
                int index = EvoManager.Instance.PlaySpaceController.WorldSpaceUI.PlayerNameplates.IndexOf(this);

                ObjectAnimator.speed = speedMultiplier;
                ObjectAnimator.SetTrigger(LEAVES_ANIMATION_ACTIVE);

                // When auto-zoom is not set to all players, or player input overrides zoom, other
                // players' points bag and timer are hidden while their leaves are active.
                if (PlatformManager.Instance.AutoZoom != AutoZoomProfiles.AllPlayers
                    || EvoManager.Instance.PlaySpaceController.OverrideZoomOnPlayerInput)
                {
                    if (!IsLocalPlayer)
                    {
                        SetPointsBagEnabled(false);
                        Timer.SetActive(false);
                    }
                }

                // A spotlight is shown only in multiplayer, and only in the feeding phase or in a
                // trait play phase without simultaneous play.
                bool shouldShowSpotlight = (EvoManager.Instance.EvoAPI.IsTraitPlayPhase() &&
                                            !EvoManager.Instance.EvoAPI.SimulPlay) ||
                                           EvoManager.Instance.EvoAPI.IsFeedingPhase();

                if (EvoManager.Instance.EvoAPI.IsMultiplayer() && shouldShowSpotlight)
                {
                    EvoManager.Instance.PlaySpaceController.SceneAnimator.LightAnimator.SetSpotlight(
                        new SpotlightAnimationInfo(index, true, true, true), speedMultiplier);
                }

                // Only the local plate plays the turn sound and drives the separate left and right
                // leaf animators.
                if (IsLocalPlayer)
                {
                    MasterAudio.PlaySoundAndForget(SFX_TURN);

                    LeftAnimator.speed = speedMultiplier;
                    RightAnimator.speed = speedMultiplier;

                    LeftAnimator.SetTrigger(LEAVES_ANIMATION_ACTIVE);
                    RightAnimator.SetTrigger(LEAVES_ANIMATION_ACTIVE);
                }

                _isNameplateOn = true;
            }
        }

        /// <summary>
        /// Mirror of PlayLeafActiveAnimation. The flag is cleared first, and the same zoom
        /// condition sends the timer pad out through HidePad.
        /// </summary>
        public void PlayLeafInactiveAnimation(float speedMultiplier)
        {
            if (_isNameplateOn)
            {
                _isNameplateOn = false;

                ObjectAnimator.speed = speedMultiplier;
                ObjectAnimator.SetTrigger(LEAVES_ANIMATION_INACTIVE);

                if (PlatformManager.Instance.AutoZoom != AutoZoomProfiles.AllPlayers
                    || EvoManager.Instance.PlaySpaceController.OverrideZoomOnPlayerInput)
                {
                    var sequence = HidePad(false, speedMultiplier);
                }

                if (IsLocalPlayer)
                {
                    LeftAnimator.speed = speedMultiplier;
                    RightAnimator.speed = speedMultiplier;

                    LeftAnimator.SetTrigger(LEAVES_ANIMATION_INACTIVE);
                    RightAnimator.SetTrigger(LEAVES_ANIMATION_INACTIVE);
                }
            }
        }

        public void SetPlayerAvatarEnabled(bool enable)
        {
            AvatarCanvas.SetActive(enable);
        }

        /// <summary>
        /// Ignored before initialization. Only the local player's ScoreValue text is written, so
        /// other players' calls change nothing visible.
        /// </summary>
        public void SetScore(int score)
        {
            if (!_isInitialized)
                return;

            if (IsLocalPlayer)
                ScoreValue.SetText(score.ToString());
        }

        /// <summary>
        /// Adds the amount to the running total and shows the new total. A negative amount lowers
        /// it.
        /// </summary>
        public void ShowFoodScoredThisRound(int amount)
        {
            _foodTotalDisplaying += amount;
            SetScore(_foodTotalDisplaying);

            string amountAsString = amount.ToString();
            if (amount > 0)
            {
                amountAsString = "+" + amountAsString;
            }
        }

        /// <summary>
        /// Other players' bag object is shown or hidden. The bag animator is toggled for every
        /// player, including the local one.
        /// </summary>
        public void SetPointsBagEnabled(bool isEnabled)
        {
            if (!IsLocalPlayer)
            {
                PointsBag.gameObject.SetActive(isEnabled);
            }

            PointsBagAnimator.enabled = isEnabled;
        }

        /// <summary>
        /// After 0.2/speed seconds, both the particle burst and the bag animation start in the same
        /// moment. The sequence is returned so callers can chain or wait on it.
        /// </summary>
        public Sequence PlayPointCollectedSequence(FoodPipType pipType, float speedMultiplier)
        {
            var pointCollectedSequence = DOTween.Sequence();

            pointCollectedSequence.AppendInterval(0.2f / speedMultiplier);
            pointCollectedSequence.AppendCallback(() => PlayFoodBagScoreFX(pipType, speedMultiplier));
            pointCollectedSequence.AppendCallback(() => PlayPointsCollectedAnimation(speedMultiplier));

            return pointCollectedSequence;
        }

        private void PlayPointsCollectedAnimation(float speedMultiplier)
        {
            PointsBagAnimator.StopPlayback();
            PointsBagAnimator.speed = speedMultiplier;
            // Layer -1 with normalized time 0 restarts the state from its beginning even if it is
            // already playing, so quick successive pips each replay it.
            PointsBagAnimator.Play("FoodBagPipAdded", -1, 0);
        }

        private void PlayFoodBagScoreFX(FoodPipType pipType, float speedMultiplier)
        {
            // Takes a burst from the shared pool. It is scaled to a quarter on other players'
            // smaller plates, turned to match the bag and tinted with the pip's color.
            FoodBagScoreFX particle = EvoManager.Instance.PlaySpaceController.FXPool.GetFoodBagScoreFXFromPool();

            particle.gameObject.SetActive(true);

            if (Position != PlayerPosInPlaySpace.Local)
            {
                particle.transform.localScale = (new Vector3(1, 1, 1) * 0.25f);
            }

            particle.transform.rotation = PointsBag.rotation;

            Color32 color = FoodPip.GetPipColor(pipType);

            for (int i = 0; i < particle.ParticleSystems.Count; i++)
            {
                // main returns a module struct that writes through to its particle system, so
                // setting startColor on the copy recolors the system.
                var psMainModule = particle.ParticleSystems[i].main;
                psMainModule.startColor = new ParticleSystem.MinMaxGradient(color);
            }

            // The offset constant is read in the bag's own axes: x along right, y along up, z
            // along forward. The burst sits at the same spot relative to the bag whatever its
            // rotation.
            Vector3 rightVector = PointsBag.right * PSConstants.PIP_COLLECTED_FOOD_BAG_FX_POSITION_OFFSET.x;
            Vector3 forwardVector = PointsBag.transform.forward * PSConstants.PIP_COLLECTED_FOOD_BAG_FX_POSITION_OFFSET.z;
            Vector3 upVector = PointsBag.transform.up * PSConstants.PIP_COLLECTED_FOOD_BAG_FX_POSITION_OFFSET.y;

            particle.transform.position = PointsBag.transform.position + rightVector + forwardVector + upVector;

            particle.StartSimulation(null, speedMultiplier);
        }

        /// <summary>
        /// Returns null for the local player's dino pad, after immediately telling the dino meeple
        /// to beacon, so callers must handle a null sequence.
        /// </summary>
        public Sequence ShowPad(bool isDinoPad, float speedMultiplier)
        {
            // If it is local player, it's a dino pad, then no need to play any animation, as the dino meeple will appear alone
            if (IsLocalPlayer && isDinoPad)
            {
                OnPadAnimationComplete(true, isDinoPad);
                return null;
            }
            else
            {
                var padAppearSequence = DOTween.Sequence();

                Transform pad = isDinoPad ? DinoPad : TimerPad;
                float bouncingPosition = isDinoPad ? DINO_PAD_BOUNCING_POSITION : TIMER_PAD_BOUNCING_POSITION;
                if (!isDinoPad && IsLocalPlayer)
                {
                    bouncingPosition = BOTTOM_TIMER_PAD_BOUNCING_POSITION;
                }

                Vector3 localBouncingPosition = GetPositionVector(pad, bouncingPosition, false);

                float turnedOnZPosition = isDinoPad ? DINO_PAD_ON_POSITION : TIMER_PAD_ON_POSITION;
                if (!isDinoPad && IsLocalPlayer)
                {
                    turnedOnZPosition = BOTTOM_TIMER_PAD_ON_POSITION;
                }
                Vector3 turnedOnPosition = GetPositionVector(pad, turnedOnZPosition, false);

                // The pad overshoots for 0.9/speed seconds, then settles for 0.1/speed. At speed
                // 1, another player's timer pad goes from z 3 to 0.3 and back to 0.8. The local
                // timer pad goes from -1.8 to 0.7 and back to 0.4.
                var firstTween = pad.DOLocalMove(localBouncingPosition, PAD_SLIDING_OUT_TIME / speedMultiplier);
                padAppearSequence.Append(firstTween);

                var secondTween = pad.DOLocalMove(turnedOnPosition, PAD_BOUNCING_TIME / speedMultiplier);
                padAppearSequence.Append(secondTween);

                padAppearSequence.OnComplete(() =>
                {
                    OnPadAnimationComplete(true, isDinoPad);
                });

                return padAppearSequence;
            }
        }

        /// <summary>
        /// Returns null for the local player's dino pad, after immediately telling the dino meeple
        /// to hide. Other players' timer pads are not moved and only get the avatar re-shown.
        /// </summary>
        public Sequence HidePad(bool isDinoPad, float speedMultiplier)
        {
            // If it is local player, it's a dino pad, then no need to play any animation, as the dino meeple will appear alone
            if (IsLocalPlayer && isDinoPad)
            {
                OnPadAnimationComplete(false, isDinoPad);
                return null;
            }

            var padHidingAnimation = DOTween.Sequence();

            if (!isDinoPad && !IsLocalPlayer)
            {
                padHidingAnimation.AppendCallback(()=>SetPlayerAvatarEnabled(true));
                return padHidingAnimation;
            }

            Transform pad = isDinoPad ? DinoPad : TimerPad;
            // The default off z is 3. It is also used for the dino pad, and DINO_PAD_OFF_POSITION
            // has the same value. Only the local timer pad uses -1.8.
            float turnedOffZPosition = TIMER_PAD_OFF_POSITION;
            if (!isDinoPad && IsLocalPlayer)
            {
                turnedOffZPosition = BOTTOM_TIMER_PAD_OFF_POSITION;
            }
            Vector3 turnedOffPosition = GetPositionVector(pad, turnedOffZPosition, true);

            // The hide slide takes 1/speed seconds, with no overshoot.
            var tween = pad.DOLocalMove(turnedOffPosition, 1 / speedMultiplier);
            padHidingAnimation.Append(tween);

            padHidingAnimation.OnComplete(() =>
            {
                OnPadAnimationComplete(false, isDinoPad);
            });

            return padHidingAnimation;
        }

        /// <summary>
        /// Only dino pads notify the meeple: Beacon when turning on, Hide when turning off. Timer
        /// pad calls have no effect.
        /// </summary>
        public void OnPadAnimationComplete(bool isTurningOn, bool isDinoPad)
        {
            if (isDinoPad)
            {
                EvoManager.Instance.PlaySpaceController.WorldSpaceUI.DinoMeeple.OnCompleteMovement(isTurningOn ? DinoAnimationObject.Beacon : DinoAnimationObject.Hide);
            }
        }

        /// <summary>
        /// Keeps the pad's current local x and y and replaces only z.
        /// </summary>
        private Vector3 GetPositionVector(Transform padTransform, float finalZ, bool isHiding)
        {
            var finalPosition = new Vector3(padTransform.localPosition.x, padTransform.localPosition.y, finalZ);

            return finalPosition;
        }

        /// <summary>
        /// Writes the elapsed fraction into the material's slider property; 15 of 60 gives 0.25. A
        /// totalTime of zero gives a non-finite float rather than an exception. The text shows
        /// timeRemaining, which is passed in separately.
        /// </summary>
        public void UpdatePlayerTimer(float currentTime, float totalTime, int timeRemaining)
        {
            float value = currentTime / totalTime;
            SpriteRenderer.material.SetFloat(PROPERTY_TIME_SLIDER, value);

            TimerText.SetText(timeRemaining.ToString());
        }

        /// <summary>
        /// Has no effect on other players' plates.
        /// </summary>
        public void PlayStatusBarTextScale(bool playAnimation)
        {
            if (IsLocalPlayer)
            {
                if (playAnimation)
                {
                    ObjectAnimator.Play(HUD_TUTORIAL_STATUS_BAR_ANIMATION);
                }
                else
                {
                    ObjectAnimator.StopPlayback();
                }
            }
        }
    }
}
