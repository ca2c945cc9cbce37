/*
 * Animates one species badge on the play space: it moves cards, gems, traits, claws and hot spots,
 * and plays sounds. Other code first queues what should happen through the Store methods. Each
 * matching play call (Feed, PlayAddTrait, PlayRemoveTrait, AnimateChange*, PlayCarnivoreReveal,
 * SetHotSpotSetActive) then dequeues one entry and builds DOTween sequences or sets Animator
 * states. Trait add, remove and stat-change entries share one queue, so they must be played in the
 * order they were stored. Feeding playback goes to the herbivore, carnivore or trait animator
 * found on the same GameObject. Completion is reported through the inherited OnComplete.
 */
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using DG.Tweening;
using Evo.UI;
using UnityEngine;
using Core.API;

namespace Evo.PlaySpace
{
    /// <summary>
    /// ObjectAnimator and OnComplete come from AnimationEventHandler, since this class uses them
    /// without declaring them. ObjectAnimator is switched off during feeding and back on for body
    /// size modifier triggers.
    /// </summary>
    public class SpeciesAnimator : AnimationEventHandler
    {
        /// <summary>
        /// Awake reads PSSpecies.Traits[0..2], so this must be assigned before the component wakes.
        /// </summary>
        public PSSpecies PSSpecies;
        /// <summary>
        /// Exactly three slots, matching the fixed loops in Awake and SetTraitHotSpots; indexes
        /// outside 0 to 2 throw.
        /// </summary>
        private Transform[] _traitTransforms = new Transform[3];
        public Animator[] TraitAnimators;
        /// <summary>
        /// The claw methods below switch this Animator's enabled flag and its GameObject's active
        /// state separately, and they do it in different combinations.
        /// </summary>
        public Animator ClawsAnimator;

        /// <summary>
        /// Indexed directly by PlayExtinctionParticle's argument.
        /// </summary>
        public ParticleSystem[] ExtinctionParticles;

        /// <summary>
        /// Filled by GetComponent in Awake, so all three animators must sit on this same
        /// GameObject.
        /// </summary>
        [HideInInspector]
        public HerbivoreAnimator HerbivoreAnimator;
        [HideInInspector]
        public CarnivoreAnimator CarnivoreAnimator;
        [HideInInspector]
        public TraitAnimator TraitAnimator;

        private Transform _transform;

        /// <summary>
        /// Resting local positions of the trait slots, captured once in Awake; deactivating a trait
        /// hot spot tweens the trait back to these.
        /// </summary>
        private Vector3[] _originalTraitLocalPositions = new Vector3[3];
        private Vector3 _originalPos;

        /// <summary>
        /// Per-element flags let activation or deactivation skip a hot spot already in that state,
        /// so no extra tween starts and _animationsEnqueued stays balanced.
        /// </summary>
        private bool[] _traitHotSpotActive = new bool[3];
        private bool _populationHotSpotActive;
        private bool _bodysizeHotSpotActive;

        /// <summary>
        /// Filled by the two StoreAddFoodData methods and drained one entry per Feed call.
        /// </summary>
        private Queue<FeedingAnimationInfo> _feedingAnimationsQueue = new Queue<FeedingAnimationInfo>();
        /// <summary>
        /// One amount per FatTissueTransfer call, consumed in the order stored.
        /// </summary>
        private Queue<int> _fatTissueTransferAmount = new Queue<int>();
        /// <summary>
        /// One entry per SetHotSpotSetActive call.
        /// </summary>
        private Queue<HotSpotSetActiveInfo> _hotSpotsInfo = new Queue<HotSpotSetActiveInfo>();
        /// <summary>
        /// Shared by add-trait, remove-trait and stat-change entries. A play method dequeues the
        /// front entry whatever kind it is, so stores and plays must happen in the same order.
        /// </summary>
        private Queue<TraitPlayAnimationData> _nextTraitChangeAnimationQueue = new Queue<TraitPlayAnimationData>();
        /// <summary>
        /// Pushed only by StoreStatChangeAnimationInfo and popped only by
        /// AnimateTraitPlayStatChange. It lines up with the shared queue above only while
        /// stat-change entries reach the front of that queue in turn.
        /// </summary>
        private Queue<bool> _nextTraitChangeSign = new Queue<bool>(); //true - addition, false - removal
        private Queue<int> _carnivoreRevealTraitSlot = new Queue<int>();

        /// <summary>
        /// MasterAudio sound names played when the local player acts. The set below is played for
        /// other players.
        /// </summary>
        private const string SFX_ADD_BODY_SIZE_LOCAL = "Add Body Size";
        private const string SFX_ADD_POPULATION_LOCAL = "Add Population";
        private const string SFX_ADD_SPECIES_LOCAL = "Add New Species";
        private const string SFX_ADD_TRAIT_LOCAL = "Add Trait";

        private const string SFX_ADD_BODY_SIZE_PROXY = "AI Body Size";
        private const string SFX_ADD_POPULATION_PROXY = "AI Population";
        private const string SFX_ADD_SPECIES_PROXY = "AI New Species";
        private const string SFX_ADD_TRAIT_PROXY = "AI Trait";

        /// <summary>
        /// The claws sound is chosen by whether the badge container belongs to the local player.
        /// </summary>
        private const string SFX_CARNIVORE_REVEAL = "Carnivore Reveal Raise";
        private const string SFX_CARNIVORE_CLAWS_AI = "Carnivore Reveal Claws AI";
        private const string SFX_CARNIVORE_CLAWS_LOCAL = "Carnivore Reveal Claws Local";

        private const string SFX_EXTINCT = "Extinction";
        private const string SFX_FERTILE = "Fertile";
        private const string SFX_REMOVE_POPULATION = "Population Down";

        /// <summary>
        /// State names on ClawsAnimator's controller; these strings must match the controller's
        /// states exactly.
        /// </summary>
        private const string ANIM_CLAWS_RETRACTED_NONE = "ClawsRetractedNone";
        private const string ANIM_CLAWS_FULL_RETRACTED = "ClawsFullRetracted";
        private const string ANIM_CLAWS_NONE_FULL = "ClawsNoneFull";
        private const string ANIM_CLAWS_NONE_RETRACTED = "ClawsNoneRetracted";
        /// <summary>
        /// Trigger name set on ObjectAnimator by PlayExtinctionAnimation.
        /// </summary>
        private const string EXTINCTION = "Extinction";

        /// <summary>
        /// Number of hot spot scale tweens still running. ScaleHotSpot raises it and each tween's
        /// completion lowers it; OnComplete fires when it reaches zero.
        /// </summary>
        private int _animationsEnqueued;

        /// <summary>
        /// A 180 degree turn about Z, used to show a card or trait face down.
        /// </summary>
        private Vector3 FACE_DOWN_CARD = new Vector3(0f, 0f, 180f);

        /// <summary>
        /// A value of -1 means no modifier is pending; both modifier sequences return early on it,
        /// and OnCompleteBodySizeModiferAnimation resets it.
        /// </summary>
        private int _bodySizeModifierSequenceTraitIndex = -1;
        private bool _isModifierHardShell;

        public AnimationCurve BankingCurve;
        public AnimationCurve FlankingCurve;
        public AnimationCurve JumpCurve;

        [HideInInspector]
        public const float PIP_DESTINATION_Z_OFFSET = 0.05f;

        /// <summary>
        /// Base durations in seconds, divided by speedMultiplier when used; at a multiplier of 2
        /// the 1.5 s rise takes 0.75 s.
        /// </summary>
        private const float REVEAL_CARNIVORE_FLIP_DURATION = 0.50f;
        private const float REVEAL_CARNIVORE_RISE_UP_TIME = 1.50f;
        private const float REVEAL_CARNIVORE_BADGE_HEIGHT = 3f;
        private const float REVEAL_CARNIVORE_TO_GROUND_TIME = 0.50f;

        /// <summary>
        /// Local Y that a trait lifts to while it flips over during the carnivore reveal.
        /// </summary>
        private const float REVEAL_CARNIVORE_TRAIT_FLIP_HEIGHT = 0.5f;

        /// <summary>
        /// Caches the trait transforms and resting positions, then wires the three feeding
        /// animators to the same PSSpecies. A missing component or trait causes an exception here.
        /// </summary>
        private void Awake()
        {
            _transform = transform;

            for (int i = 0; i < 3; i++)
            {
                _traitTransforms[i] = PSSpecies.Traits[i].transform;
                _originalTraitLocalPositions[i] = _traitTransforms[i].localPosition;
            }

            HerbivoreAnimator = GetComponent<HerbivoreAnimator>();
            CarnivoreAnimator = GetComponent<CarnivoreAnimator>();
            TraitAnimator = GetComponent<TraitAnimator>();
            HerbivoreAnimator.Initialize(PSSpecies);
            CarnivoreAnimator.Initialize(PSSpecies);
            TraitAnimator.Initialize(PSSpecies);
        }

        /// <summary>
        /// The queued entry is consumed by a later Feed call. The pip total is the sum of all
        /// container values; for example, amounts of 2 and 1 give 3.
        /// </summary>
        public void StoreAddFoodDataForOmnivoreAnimation(Dictionary<string, int> containerAmounts, Vector3 destination, FeedingType feedingType, FoodType type, FoodSourceType source, bool isPreyExtinct, PSSpecies preyBadge)
        {
            int totalPipAmount = 0;
            foreach (KeyValuePair<string, int> entry in containerAmounts)
            {
                totalPipAmount += entry.Value;
            }

            // The trait slot is resolved now, while the neighbour badges are still in place. It is
            // -1 for feeding types that use no trait. The horns and intelligent-attack flags are
            // always false for this path.
            FeedingAnimationInfo info = new FeedingAnimationInfo(containerAmounts, feedingType, type, source,
                                                                GetTraitSlotFromFeedingType(feedingType, preyBadge, isPreyExtinct), destination, totalPipAmount, false, isPreyExtinct, false, preyBadge);
            _feedingAnimationsQueue.Enqueue(info);
        }

        /// <summary>
        /// Same as the omnivore path, but the trait slot is always -1 and the horns,
        /// intelligent-attack and extinct-prey flags are carried through to the carnivore animator.
        /// </summary>
        public void StoreAddFoodDataForCarnivoreAnimation(Dictionary<string, int> containerAmounts, Vector3 destination, FeedingType feedingType, FoodType type, FoodSourceType source,
            bool attackerLostPopulationToHorns, bool isPreyExtinct, bool intelligentAttack, PSSpecies preyBadge)
        {
            int totalPipAmount = 0;
            foreach (KeyValuePair<string, int> entry in containerAmounts)
            {
                totalPipAmount += entry.Value;
            }

            FeedingAnimationInfo info = new FeedingAnimationInfo(containerAmounts, feedingType, type, source,
                                            -1, destination, totalPipAmount, attackerLostPopulationToHorns, isPreyExtinct, intelligentAttack, preyBadge);
            _feedingAnimationsQueue.Enqueue(info);
        }

        public void StoreFatTissueTransferData(int amount)
        {
            _fatTissueTransferAmount.Enqueue(amount);
        }

        /// <summary>
        /// Each of these handlers fires a MasterAudio sound without keeping a handle. Each
        /// Local/Proxy pair differs only in the sound name.
        /// </summary>
        public void OnAddBodySizeLocal()
        {
            MasterAudio.PlaySoundAndForget(SFX_ADD_BODY_SIZE_LOCAL);
        }

        public void OnAddBodySizeProxy()
        {
            MasterAudio.PlaySoundAndForget(SFX_ADD_BODY_SIZE_PROXY);
        }

        public void OnAddSpeciesLocal()
        {
            MasterAudio.PlaySoundAndForget(SFX_ADD_SPECIES_LOCAL);
        }

        public void OnAddSpeciesProxy()
        {
            MasterAudio.PlaySoundAndForget(SFX_ADD_SPECIES_PROXY);
        }

        public void OnAddPopulationLocal()
        {
            MasterAudio.PlaySoundAndForget(SFX_ADD_POPULATION_LOCAL);
        }

        public void OnAddPopulationProxy()
        {
            MasterAudio.PlaySoundAndForget(SFX_ADD_POPULATION_PROXY);
        }

        public void OnRemovePopulation()
        {
            MasterAudio.PlaySoundAndForget(SFX_REMOVE_POPULATION);
        }

        public void OnAddTraitLocal()
        {
            MasterAudio.PlaySoundAndForget(SFX_ADD_TRAIT_LOCAL);
        }

        public void OnAddTraitProxy()
        {
            MasterAudio.PlaySoundAndForget(SFX_ADD_TRAIT_PROXY);
        }

        public void OnCarnivoreReveal()
        {
            // The music sync is told first, then the reveal sound plays.
            EvoManager.Instance.PlaySpaceController.MusicSync.OnCarnivoreReveal();
            MasterAudio.PlaySoundAndForget(SFX_CARNIVORE_REVEAL);
        }

        public void OnCarnivoreClaws()
        {
            MasterAudio.PlaySoundAndForget(PSSpecies.BadgeContainer.IsLocalPlayerContainer() ? SFX_CARNIVORE_CLAWS_LOCAL : SFX_CARNIVORE_CLAWS_AI);
        }

        public void OnExtinction()
        {
            MasterAudio.PlaySoundAndForget(SFX_EXTINCT);
        }

        ///Called Via Animation Event
        public void Feed(float speedMultiplier)
        {
            // Dequeue throws on an empty queue, so every Feed must follow a matching
            // StoreAddFoodData call.
            FeedingAnimationInfo animationInfo = _feedingAnimationsQueue.Dequeue();
            ObjectAnimator.enabled = false; //Disable the object animator so that the feeding animator can handle the animation
            // The animator is chosen from the entry's feeding type, and SetupAnimation must run
            // before PlayFeedingAnimation on the same entry.
            SpeciesFeedingBaseAnimator animator = GetAnimator(animationInfo);
            animator.SetupAnimation(animationInfo);

            // The badge's current world position is the animation's starting point.
            animator.PlayFeedingAnimation(animationInfo, transform.position, speedMultiplier); //Simple feed animation
        }

        /// <summary>
        /// Trait-based feeding types are checked first, then Carnivore; anything else, such as
        /// plain plant feeding, goes to the herbivore animator. For example, FatTissue feeding goes
        /// to TraitAnimator.
        /// </summary>
        private SpeciesFeedingBaseAnimator GetAnimator(FeedingAnimationInfo info)
        {
            if (IsATraitFeeding(info))
            {
                return TraitAnimator;
            }
            else if (info.FeedingType == FeedingType.Carnivore)
            {
                return CarnivoreAnimator;
            }
            return HerbivoreAnimator;
        }

        /// <summary>
        /// Turns a stored fat tissue amount into a one-entry feeding record under the key
        /// "Population", with food type Meat for carnivores and Plant otherwise, and plays it at
        /// once. Feed takes the front of the queue, so any earlier stored feeding entry plays first
        /// and this one waits.
        /// </summary>
        public void FatTissueTransfer(float speedMultiplier)
        {
            Dictionary<string, int> containerAmounts = new Dictionary<string, int>();
            containerAmounts["Population"] = _fatTissueTransferAmount.Dequeue();
            FoodType foodType = PSSpecies.Species.IsCarnivore() ? FoodType.Meat : FoodType.Plant;
            // A zero destination and a null prey are passed; FatTissue resolves its trait slot on
            // this badge, so the prey is not consulted.
            StoreAddFoodDataForOmnivoreAnimation(containerAmounts, Vector3.zero, FeedingType.FatTissue, foodType, FoodSourceType.FatTissue, false, null);
            Feed(speedMultiplier);
        }

        /// <summary>
        /// Both pulse methods only forward to TraitAnimator, which keeps its own pulse state.
        /// </summary>
        public void StoreTraitPulseInformation(int traitSlotToPulse, Transform traitTransform, bool isAFeedingPulse, TraitPulseType pulseType, Animator traitAnimator = null, PSSpecies coOperatingBadge = null)
        {
            TraitAnimator.StoreTraitPulseInfo(traitSlotToPulse, traitTransform, isAFeedingPulse, pulseType, traitAnimator, coOperatingBadge);
        }

        public void TraitPulse(float speedMultiplier, FeedingAnimationInfo animationInfo)
        {
            TraitAnimator.TraitPulse(speedMultiplier, animationInfo);
        }

        public void StoreAddTraitInfo(TraitPlayAnimationData traitData)
        {
            _nextTraitChangeAnimationQueue.Enqueue(traitData);
        }

        /// <summary>
        /// Plays the next queued trait addition. Undo entries and entries without a discarded card
        /// apply the trait at once. Otherwise the card flies into the trait slot and the trait is
        /// applied when the tween ends.
        /// </summary>
        public void PlayAddTrait(float speedMultiplier)
        {
            TraitPlayAnimationData traitData = _nextTraitChangeAnimationQueue.Dequeue();

            // Local means the entry's player index matches the local player, whether a human or an
            // AI controls it.
            bool isLocal = traitData.PlayerIndex == EvoManager.Instance.LocalPlayerIndex;

            Sequence sequence = DOTween.Sequence();

            bool isLocalAIPlaying = isLocal && EvoManager.Instance.EvoAPI.GetLocalPlayer().PlayerType == PlayerType.AI;

            // Note: maintain different speed for proxy players with hidden traits, but if these proxy
            // players are resetting into their same traits, then go back on the default AI player speed.
            float animationSpeedMultiplier = !isLocal && !traitData.IsUndo && traitData.DiscardedCard != null && !isLocalAIPlaying
                                                                                 ? speedMultiplier * 1.0f
                                                                                 : speedMultiplier;

            // The add-trait sound plays before the branch, so instant and animated additions both
            // get it.
            if (isLocal)
            {
                OnAddTraitLocal();
            }
            else
            {
                OnAddTraitProxy();
            }

            // No tween is needed without a card or on undo. A Carnivore trait snaps the claws
            // straight to their retracted pose.
            if (traitData.DiscardedCard == null || traitData.IsUndo)
            {
                if (traitData.TraitToChange == "Carnivore")
                {
                    SetClawsToRetracted();
                }

                OnCompleteAddTrait(traitData, isLocal, null);
                return;
            }

            // The CardUI is looked up in the hand container of the player who played it.
            CardUI playerCardUI = EvoManager.Instance.PlaySpaceController.CardContainers[traitData.PlayerIndex].GetItem(traitData.DiscardedCard);

            Transform parentTransform = PSSpecies.Traits[traitData.TraitSlot].transform;
            Transform cardUITransform = playerCardUI.transform;

            // Reparenting makes the local moves below relative to the trait slot.
            cardUITransform.SetParent(parentTransform);

            // Note: only show face-down cards for non-local players (unless this local player is an AI).
            if (!isLocal || isLocalAIPlaying)
            {
                // Cards from other players, or from a local AI, first rise to one unit above the
                // slot while turning face down, then pause. At multiplier 1 this takes 0.4 s plus
                // 0.1 s.
                Vector3 localMoveDestination = new Vector3(0f, 1f, 0f);

                Tweener moveToTraitTween = cardUITransform.DOLocalMove(localMoveDestination, 0.4f / animationSpeedMultiplier);

                Vector3 rotateCardDestination = GetEulersForAddTraitAnimation();

                Tweener rotateCardTween = cardUITransform.DORotate(rotateCardDestination, 0.4f / animationSpeedMultiplier);

                sequence.Append(moveToTraitTween);
                sequence.Join(rotateCardTween);
                sequence.AppendInterval(0.1f / animationSpeedMultiplier);
            }

            // A local human's card drops in 0.25 s; otherwise it takes 0.7 s, so a proxy card
            // takes 1.2 s at multiplier 1 including the rise and pause.
            float duration = isLocal && !isLocalAIPlaying ? 0.25f : 0.7f;

            // The card shrinks to 0.3 scale while settling 0.1 above the slot origin, both easing
            // in.
            Tweener moveCardTween = cardUITransform.DOLocalMove(Vector3.zero + new Vector3(0f, 0.1f, 0f), duration / animationSpeedMultiplier).SetEase(Ease.InCubic);

            Tweener scaleCardTween = cardUITransform.DOScale(0.3f, duration / animationSpeedMultiplier).SetEase(Ease.InCubic);

            sequence.Append(moveCardTween);
            sequence.Join(scaleCardTween);

            sequence.OnComplete(() =>
            {
                OnCompleteAddTrait(traitData, isLocal, playerCardUI);
            });

            // RemoveCard runs as soon as the sequence is built, before any tween has played. The
            // sequence keeps its reference to playerCardUI, which OnCompleteAddTrait hands to the
            // card pool.
            if (traitData.DiscardedCard != null)
            {
                EvoManager.Instance.PlaySpaceController.CardContainers[traitData.PlayerIndex].RemoveCard(traitData.DiscardedCard);
            }
        }

        /// <summary>
        /// Always the face-down rotation.
        /// </summary>
        private Vector3 GetEulersForAddTraitAnimation()
        {
            return FACE_DOWN_CARD;
        }

        /// <summary>
        /// Finishes an addition: pools the card UI, reveals or hides the trait, restores undo state
        /// and reports completion.
        /// </summary>
        private void OnCompleteAddTrait(TraitPlayAnimationData traitData, bool isLocal, CardUI cardUI)
        {
            // The CardUI is returned to the local player's pool even when it came from another
            // player's container.
            if (cardUI != null)
            {
                EvoManager.Instance.PlaySpaceController.GetLocalPlayerCardContainer().CardPool.AddNewCardToPool(cardUI);    
            }

            // The trait is shown if the player is local, the trait is not hidden, or the change is
            // neither a reset nor a card play. For example, a proxy playing a hidden card that is
            // not a reset ends in HideTrait.
            if (isLocal || !traitData.HideTrait || (!traitData.IsReset && traitData.DiscardedCard == null))
            {
                PSSpecies.SetTraitType(traitData.TraitToChange, traitData.TraitSlot, traitData.IsUndo || traitData.DiscardedCard == null, false, true);
            }
            else
            {
                PSSpecies.HideTrait(traitData.TraitSlot);
            }

            // A FatTissue trait added without a card gets its empty food pips shown.
            if (traitData.DiscardedCard == null && traitData.TraitToChange == "FatTissue")
            {
                PSSpecies.EnableEmptyFoodPipsOnFatTissue();
            }

            // An undo puts back the effects tied to the trait: stored fat tissue food, or the
            // modified body size display for HardShell and PackHunting.
            if (traitData.IsUndo)
            {
                if (traitData.TraitToChange == "FatTissue")
                {
                    PSSpecies.SetFoodOnFatTissueOnUndo();
                }
                else if (traitData.TraitToChange == "HardShell" || traitData.TraitToChange == "PackHunting")
                {
                    PSSpecies.ShowModifiedBodysize(false, false);
                }
            }

            OnComplete();
        }

        /// <summary>
        /// Uses the same queue as additions and stat changes.
        /// </summary>
        public void StoreRemoveTraitInfo(TraitPlayAnimationData traitData)
        {
            _nextTraitChangeAnimationQueue.Enqueue(traitData);
        }

        /// <summary>
        /// Reads data.DiscardedCard.CardType, so every entry stored for removal must carry a card.
        /// </summary>
        public void PlayRemoveTrait(float speedMultiplier)
        {
            TraitPlayAnimationData data = _nextTraitChangeAnimationQueue.Dequeue();
            if (data.DiscardedCard.CardType == "FatTissue" && !data.IsUndo) //Don't transfer food pip on reset
            {
                int amountOfFood = 0;

                // If no FatTissue slot is found, the food-to-bag animation still runs with an
                // amount of 0.
                int fatTissueSlot = PSSpecies.GetTraitSlot("FatTissue");
                if (fatTissueSlot != -1)
                {
                    PSTrait fatTissue = PSSpecies.Traits[PSSpecies.GetTraitSlot("FatTissue")];
                    amountOfFood = fatTissue.FoodPipsOnTrait.Count;
                    // Decrementing by the full pip count empties the trait before its food is sent
                    // to the bag.
                    fatTissue.DecrementFoodCounter(amountOfFood);
                }

                int indexOfSpecies = PSSpecies.BadgeContainer.GetIndexOf(PSSpecies);
                PSSpecies.BadgeContainer.AnimationHandler.StoreInfoForFoodToBagAnimation(indexOfSpecies, amountOfFood, "FatTissue");
                // callOnComplete is false so that this removal reports completion only once,
                // through the OnComplete call below.
                PSSpecies.BadgeContainer.AnimationHandler.FoodToBag(speedMultiplier, callOnComplete: false);
            }
            PSSpecies.ClearTrait(data.TraitSlot, false, speedMultiplier);
            OnComplete();
        }

        /// <summary>
        /// Each call pushes one entry onto each queue, keeping the pair aligned.
        /// </summary>
        public void StoreStatChangeAnimationInfo(TraitPlayAnimationData data, bool isAddition)
        {
            _nextTraitChangeAnimationQueue.Enqueue(data);
            _nextTraitChangeSign.Enqueue(isAddition);
        }

        /// <summary>
        /// Both wrappers consume one stat-change entry and its sign.
        /// </summary>
        public void AnimateChangeBodySize(float speedMultiplier)
        {
            AnimateTraitPlayStatChange(true, speedMultiplier);
        }

        public void AnimateChangePopulation(float speedMultiplier)
        {
            AnimateTraitPlayStatChange(false, speedMultiplier);
        }

        /// <summary>
        /// Applies one queued body size or population change. With a card, the card swirl applies
        /// the change and reports completion. Without one, the change applies at once and
        /// completion depends on the change type.
        /// </summary>
        private void AnimateTraitPlayStatChange(bool isBodySize, float speedMultiplier)
        {
            TraitPlayAnimationData data = _nextTraitChangeAnimationQueue.Dequeue();
            bool isAddition = _nextTraitChangeSign.Dequeue();
            int amount = data.ChangeAmount;
            bool isUndo = data.IsUndo;
            Card discardedCard = data.DiscardedCard;
            Transform transformForThisTrait = isBodySize ? PSSpecies.BodySizeGem.transform : PSSpecies.PopulationGem.transform;

            // Undo and initial-stat changes skip the gem effect.
            if (!isUndo && (data.ChangeType != SpeciesStatChangeType.InitialStat))
            {
                PSSpecies.SpeciesGlow.ShowSpeciesStatChangeGemFX(isBodySize, amount, isAddition, speedMultiplier);
            }

            if (discardedCard != null)
            {
                PlayDiscardedCardSwirlIntoHotSpotAnimation(transformForThisTrait, discardedCard, speedMultiplier, data.PlayerIndex, isBodySize, amount, isAddition, isUndo);
            }
            else //No Card Discarded
            {
                // With no card, the gem and population change apply immediately.
                ChangeSpriteOnGemAndPlayPopulationFX(isBodySize, amount, isAddition, isUndo, speedMultiplier);
                // Starvation losses wait 2.5 s, start a 0.5 s highlight fade and then report
                // completion (at multiplier 1). Completion is reported just after the fade starts,
                // not when it ends. Hovering is blocked from the start until that point.
                if (!isAddition && !isUndo && data.ChangeType == SpeciesStatChangeType.Starvation)
                {
                    Sequence sequence = DOTween.Sequence();
                    sequence.AppendInterval(2.5f / speedMultiplier);
                    sequence.AppendCallback(()=>
                    {
                        PSSpecies.SpeciesView.TweenPropertyValueOnMaterial("_Highlighting", 0.0f, 0.5f / speedMultiplier);
                    });

                    sequence.AppendCallback(()=>
                    {
                        OnComplete();       
                    });
                    sequence.InsertCallback(0, () => OnSpeciesBeginAnimating());
                    sequence.AppendCallback(() => OnSpeciesFinishedAnimating());
                }
                else if (data.ChangeType != SpeciesStatChangeType.Extinction && data.ChangeType != SpeciesStatChangeType.Fertile)
                {
                    OnComplete();
                }
            }
        }

        /// <summary>
        /// Flies the played card into a stat gem, spinning and shrinking. The stat changes partway
        /// through the flight, and completion is reported when the sequence ends.
        /// </summary>
        private void PlayDiscardedCardSwirlIntoHotSpotAnimation(Transform destinationTransform, Card discardedCard, float speedMultiplier, int playerIndex, bool isBodySize, int amount, bool isAddition, bool isUndo)
        {
            
            bool isLocal = playerIndex == EvoManager.Instance.LocalPlayerIndex;
            
            bool isLocalAIPlaying = isLocal && EvoManager.Instance.EvoAPI.GetLocalPlayer().PlayerType == PlayerType.AI;

            // Note: maintain different speed for proxy players with hidden traits, but if these proxy
            // players are resetting into their same traits, then go back on the default AI player speed.
            float animationSpeedMultiplier = !isLocal && !isLocalAIPlaying && !isUndo && discardedCard != null
                                                                                 ? speedMultiplier * 1.0f
                                                                                 : speedMultiplier;


            Sequence sequence = DOTween.Sequence();
            
            // At multiplier 1 the final move, shrink and spin each take 0.7 s.
            float duration = 0.70f / animationSpeedMultiplier;

            CardUI playerCardUI = EvoManager.Instance.PlaySpaceController.CardContainers[playerIndex].GetItem(discardedCard);
            Transform cardUITransform = playerCardUI.transform;

            // The card shrinks to zero scale.
            Tweener scaleCardDownTween = cardUITransform.DOScale(Vector3.zero, duration).SetEase(Ease.InCubic);

            if (!isLocal || isLocalAIPlaying)
            {
                // The lift target is the gem's X and Z at one unit above the card's current
                // height, for non-local players and a local AI only.
                Vector3 localMoveDestination = new Vector3(destinationTransform.position.x, cardUITransform.position.y + 1f, destinationTransform.position.z);

                Tweener moveToDestinationTween = cardUITransform.DOMove(localMoveDestination, 0.4f / animationSpeedMultiplier);

                sequence.Append(moveToDestinationTween);
            }

            Tweener moveCardTween = cardUITransform.DOMove(destinationTransform.position, duration).SetEase(Ease.InCubic);

            // Two full turns about Y, keeping the card's current Z angle. FastBeyond360 keeps 720
            // from being treated as no rotation.
            Vector3 rotateCardDestination = new Vector3(0, 720, cardUITransform.eulerAngles.z);

            Tweener rotateCardTween = cardUITransform.DOLocalRotate(rotateCardDestination, duration, RotateMode.FastBeyond360).SetEase(Ease.InCubic);

            // Order: the optional 0.4 s lift, a 0.1 s pause, then the move, shrink and spin
            // together. A proxy takes 1.2 s at multiplier 1.
            sequence.AppendInterval(0.1f / animationSpeedMultiplier);
            sequence.Append(moveCardTween);
            sequence.Join(scaleCardDownTween);
            sequence.Join(rotateCardTween);

            // The time is measured from the sequence start, not the start of the move. At
            // multiplier 1 it is 0.35 s, which falls inside a proxy's lift or early in a local
            // player's move.
            sequence.InsertCallback(duration / 2, () =>
            {
                ChangeSpriteOnGemAndPlayPopulationFX(isBodySize, amount, isAddition, isUndo, speedMultiplier);
            });

            sequence.OnComplete(() =>
            {
                OnCompleteCardSwirling(playerCardUI, playerIndex);
            });

            // The card leaves its container at once, while the sequence still animates its CardUI.
            if (discardedCard != null)
            {
                EvoManager.Instance.PlaySpaceController.CardContainers[playerIndex].RemoveCard(discardedCard);    
            }

            // The body size or population sound is placed at the very start of the sequence.
            if (isBodySize)
            {
                if (isLocal)
                {
                    sequence.InsertCallback(0.0f, () => OnAddBodySizeLocal());
                }
                else
                {
                    sequence.InsertCallback(0.0f, () => OnAddBodySizeProxy());
                }
            }
            else
            {
                if (isLocal)
                {
                    sequence.InsertCallback(0.0f, () => OnAddPopulationLocal());
                }
                else
                {
                    sequence.InsertCallback(0.0f, () => OnAddPopulationProxy());
                }
            }
        }

        /// <summary>
        /// Pools the card UI with the local player's card pool, then reports completion.
        /// </summary>
        private void OnCompleteCardSwirling(CardUI cardUI, int playerIndex)
        {
            if (cardUI != null)
            {
                EvoManager.Instance.PlaySpaceController.GetLocalPlayerCardContainer().CardPool.AddNewCardToPool(cardUI);    
            }
            OnComplete();
        }

        /// <summary>
        /// Body size changes in one call. Population changes one unit at a time so each pip gets
        /// its own effect.
        /// </summary>
        private void ChangeSpriteOnGemAndPlayPopulationFX(bool isBodySize, int amount, bool isAddition, bool isUndo, float speedMultiplier)
        {
            if (isBodySize)
            {
                if (isAddition)
                {
                    PSSpecies.AddBodySize(amount, true);
                }
                else
                {
                    PSSpecies.RemoveBodySize(amount, true);
                }
            }
            else
            {
                if (isAddition)
                {
                    for (int i = 0; i < amount; i++)
                    {
                        if (!isUndo)
                        {
                            // The new pip position is read before AddPopulation(1), so the effect
                            // appears where that pip will go. Undo skips the effect.
                            Transform newPopPos = PSSpecies.GetNewPopulationTransform();
                            PSSpecies.SpeciesGlow.ShowNewPopFX(newPopPos, speedMultiplier);
                        }
                        PSSpecies.AddPopulation(1);
                    }
                }
                else
                {
                    // The removal happens only if enough population exists; with a population of 2
                    // and an amount of 3, nothing is removed.
                    if (PSSpecies.GetTotalPopulation() >= amount)
                    {
                        for (int i = 0; i < amount; i++)
                        {
                            if (!isUndo)
                            {
                                // The position is read before RemovePopulation(1), so the
                                // starvation effect marks the pip being removed.
                                Transform starvingPipPosition = PSSpecies.GetCurrentPopulationTransform();
                                PSSpecies.SpeciesGlow.ShowStarvationFX(starvingPipPosition, speedMultiplier);
                                OnRemovePopulation();
                            }

                            PSSpecies.RemovePopulation(1);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// One slot per reveal, consumed by PlayCarnivoreReveal.
        /// </summary>
        public void StoreCarnivoreRevealInfo(int traitSlot)
        {
            _carnivoreRevealTraitSlot.Enqueue(traitSlot);
        }

        /// <summary>
        /// At multiplier 1 the reveal waits 1 s, raises the badge to local Y 3 over 1.5 s, flips
        /// the trait and avatar, then drops back to 0 over 0.5 s while the claws retract. The
        /// reveal sound and hover lock start at time 0.
        /// </summary>
        public void PlayCarnivoreReveal(float speedMultiplier)
        {
            Sequence sequence = DOTween.Sequence();
            int slot = _carnivoreRevealTraitSlot.Dequeue();

            PSSpecies.ShowModifiedBodysize(true, true);

            // Badges not in the bottom container get the Carnivore trait set now and turned face
            // down, so the trait flip below can turn it face up.
            if (!PSSpecies.BadgeContainer.IsBottom())
            {
                PSSpecies.SetTraitType("Carnivore", slot, false, false, false);
                _traitTransforms[slot].eulerAngles = new Vector3(0, 0, 180);
            }

            sequence.AppendInterval(1f / speedMultiplier);
            Tween riseUpAnimation = transform.DOLocalMoveY(REVEAL_CARNIVORE_BADGE_HEIGHT, REVEAL_CARNIVORE_RISE_UP_TIME / speedMultiplier);
            Tween shiftDownAnimation = transform.DOLocalMoveY(0, REVEAL_CARNIVORE_TO_GROUND_TIME / speedMultiplier);

            sequence.Append(riseUpAnimation);
            // A bottom-container badge flips only its avatar; other badges flip the trait too.
            Sequence traitFlip = PSSpecies.BadgeContainer.IsBottom() ? GetLPTraitFlip(slot, speedMultiplier) : GetTraitFlip(slot, speedMultiplier);
            sequence.Append(traitFlip);
            // The claws Animator is switched off before the claw tween that runs alongside the
            // descent.
            sequence.AppendCallback(()=>{ DisableClawsAnimator(); });
            sequence.Append(shiftDownAnimation);
            sequence.Join(PSSpecies.SpeciesClaws.OnTweenClawsFullToRetracted(REVEAL_CARNIVORE_TO_GROUND_TIME / speedMultiplier));
            sequence.AppendCallback(() => OnComplete());
            sequence.InsertCallback(0f, () => OnCarnivoreReveal());

            sequence.InsertCallback(0, () => OnSpeciesBeginAnimating());
            sequence.AppendCallback(() => OnSpeciesFinishedAnimating());
        }

        /// <summary>
        /// The trait lifts and turns upright, the glow updates, then the trait lowers back; both
        /// halves take traitFlipTime. The avatar flip, delayed by one flip time, runs beside it.
        /// </summary>
        private Sequence GetTraitFlip(int traitSlot, float speedMultiplier)
        {
            Sequence topSequence = DOTween.Sequence();
            Sequence flipSequence = DOTween.Sequence();
            float traitFlipTime = REVEAL_CARNIVORE_FLIP_DURATION / speedMultiplier;

            Transform traitTransform = _traitTransforms[traitSlot];
            // The resting height is read when the sequence is built and restored by the final move
            // down.
            float originalHeight = traitTransform.localPosition.y;

            Tween traitLiftUpTween = traitTransform.DOLocalMoveY(REVEAL_CARNIVORE_TRAIT_FLIP_HEIGHT, traitFlipTime);
            // Rotating to zero undoes the 180 degree face-down turn set in PlayCarnivoreReveal.
            Tween traitFlipTween = traitTransform.DOLocalRotate(Vector3.zero, traitFlipTime, RotateMode.FastBeyond360);
            flipSequence.Append(traitLiftUpTween);
            flipSequence.Join(traitFlipTween);
            flipSequence.AppendCallback(() => PSSpecies.SpeciesGlow.UpdateCarnivoreFX(GlowState.Available));

            Tween traitMoveDownTween = traitTransform.DOLocalMoveY(originalHeight, traitFlipTime);
            flipSequence.Append(traitMoveDownTween);

            topSequence.Append(flipSequence);
            Sequence avatarSequence = GetAvatarFlipSequence(traitFlipTime, traitSlot, speedMultiplier).SetDelay(traitFlipTime);
            topSequence.Join(avatarSequence);

            return topSequence;
        }

        /// <summary>
        /// The bottom-container variant contains only the avatar flip. That flip begins with an
        /// extra wait of one flip time.
        /// </summary>
        private Sequence GetLPTraitFlip(int traitSlot, float speedMultiplier)
        {
            Sequence topSequence = DOTween.Sequence();
            float traitFlipTime = REVEAL_CARNIVORE_FLIP_DURATION / speedMultiplier;
            Sequence avatarSequence = GetAvatarFlipSequence(traitFlipTime, traitSlot, speedMultiplier);
            topSequence.Join(avatarSequence);

            return topSequence;
        }

        /// <summary>
        /// The avatar coin makes one full turn about Z. The carnivore texture swaps halfway through
        /// that turn, and the claws sub-sequence starts after the turn.
        /// </summary>
        private Sequence GetAvatarFlipSequence(float time, int traitSlot, float speedMultiplier)
        {
            Sequence avatarFlipSequence = DOTween.Sequence();
            Sequence clawAvatarSequences = DOTween.Sequence();
            Sequence textureSwapSequences = DOTween.Sequence();

            if (PSSpecies.BadgeContainer.IsBottom())
            {
                avatarFlipSequence.AppendInterval(time);
            }

            Tween avatarRotateTween = PSSpecies.AvatarCoin.DOLocalRotate(new Vector3(0, 0, -360), time, RotateMode.FastBeyond360);

            clawAvatarSequences.AppendInterval(time / 2);
            clawAvatarSequences.AppendCallback(() => ClawsNoneToFull(speedMultiplier));

            // This time is relative to the claws sub-sequence, so the claws sound plays when the
            // turn ends, half a flip time before the claws extend.
            clawAvatarSequences.InsertCallback(0f, () => OnCarnivoreClaws());

            // Insert an interval to allow for delay until flip is completed.
            textureSwapSequences.AppendInterval(time / 2);
            textureSwapSequences.AppendCallback(() => PSSpecies.SetCarnivoreTexture(traitSlot));

            avatarFlipSequence.Append(avatarRotateTween);
            avatarFlipSequence.Join(textureSwapSequences);
            avatarFlipSequence.Append(clawAvatarSequences);

            return avatarFlipSequence;
        }

        /// <summary>
        /// A single pending slot rather than a queue: a second store before playback overwrites the
        /// first.
        /// </summary>
        public void StoreBodySizeModifierInfo(int traitIndex, bool isModifierHardShell)
        {
            _bodySizeModifierSequenceTraitIndex = traitIndex;
            _isModifierHardShell = isModifierHardShell;
        }

        public void PlayBodySizeModifierAnimation(float speedMultiplier)
        {
            if (_isModifierHardShell)
            {
                PlayHardShellSequence(speedMultiplier);
            }
            else
            {
                PlayPackHuntingSequence(speedMultiplier);
            }
        }

        /// <summary>
        /// At multiplier 1: trigger "HardShell" plus the slot index (for example "HardShell1"),
        /// then after 1 s hide the base body size. Four effects start at 1.0, 1.1, 1.2 and 1.3 s,
        /// and each adds one body size a second later, for +4 in all.
        /// </summary>
        private void PlayHardShellSequence(float speedMultiplier)
        {
            if (_bodySizeModifierSequenceTraitIndex == -1)
            {
                return;
            }

            Sequence animationSequence = DOTween.Sequence();

            animationSequence.AppendCallback(() => PlayBSModifierAnimation("HardShell" + _bodySizeModifierSequenceTraitIndex, speedMultiplier));
            animationSequence.AppendInterval(1.0f / speedMultiplier);
            animationSequence.AppendCallback(() => PSSpecies.ShowBaseBodysize(false));

            for (int i = 0; i < 4; i++)
            {
                Sequence fxSequence = DOTween.Sequence();
                if (i > 0)
                {
                    fxSequence.AppendInterval(0.1f * i / speedMultiplier);
                }
                // The lambda reads the trait index field when it runs, so the index must still be
                // set at that moment.
                fxSequence.AppendCallback(() => PlayBodySizeModifierFX(_traitTransforms[_bodySizeModifierSequenceTraitIndex].position, speedMultiplier));
                fxSequence.AppendInterval(1.0f / speedMultiplier);
                fxSequence.AppendCallback(() => PSSpecies.AddBodySize(1, false));
                animationSequence.Join(fxSequence);
            }

            animationSequence.OnComplete(() => PlayBodySizeModifiedFX(speedMultiplier));
        }

        /// <summary>
        /// ObjectAnimator is re-enabled because Feed switches it off, and its speed follows the
        /// multiplier.
        /// </summary>
        private void PlayBSModifierAnimation(string trigger, float speedMultiplier)
        {
            ObjectAnimator.enabled = true;
            ObjectAnimator.speed = speedMultiplier;
            ObjectAnimator.SetTrigger(trigger);
        }

        /// <summary>
        /// Same timing as the HardShell sequence, but it plays one effect per population unit from
        /// the population gem. The count is read when the sequence is built, so a population of 3
        /// adds 3 body size.
        /// </summary>
        private void PlayPackHuntingSequence(float speedMultiplier)
        {
            if (_bodySizeModifierSequenceTraitIndex == -1)
            {
                return;
            }

            Sequence animationSequence = DOTween.Sequence();

            animationSequence.AppendCallback(() => PlayBSModifierAnimation("PackHunting" + _bodySizeModifierSequenceTraitIndex, speedMultiplier));
            animationSequence.AppendInterval(1.0f / speedMultiplier);
            animationSequence.AppendCallback(() => PSSpecies.ShowBaseBodysize(false));

            for (int i = 0; i < PSSpecies.GetTotalPopulation(); i++)
            {
                Sequence fxSequence = DOTween.Sequence();
                if (i > 0)
                {
                    fxSequence.AppendInterval(0.1f * i / speedMultiplier);
                }
                fxSequence.AppendCallback(() => PlayBodySizeModifierFX(PSSpecies.PopulationGem.position, speedMultiplier));
                fxSequence.AppendInterval(1.0f / speedMultiplier);
                fxSequence.AppendCallback(() => PSSpecies.AddBodySize(1, false));
                animationSequence.Join(fxSequence);
            }

            animationSequence.OnComplete(() => PlayBodySizeModifiedFX(speedMultiplier));
        }

        /// <summary>
        /// Switches ObjectAnimator off, clears the pending slot and reports completion.
        /// </summary>
        public void OnCompleteBodySizeModiferAnimation()
        {
            ObjectAnimator.enabled = false;
            _bodySizeModifierSequenceTraitIndex = -1;
            OnComplete();
        }

        //Called via animation
        public void ClawsNoneToRetracted(float speedMultiplier)
        {
            // The Animator and its GameObject are both enabled before playback.
            SetClawsAndAnimatorEnabled(true);
            ClawsAnimator.StopPlayback();
            ClawsAnimator.speed = speedMultiplier;
            if(ClawsAnimator.gameObject.activeSelf)
            {
                ClawsAnimator.Play(ANIM_CLAWS_NONE_RETRACTED);
            }
        }

        public void ClawsNoneToFull(float speedMultiplier)
        {
            ClawsAnimator.gameObject.SetActive(true);
            ClawsAnimator.StopPlayback();
            ClawsAnimator.speed = speedMultiplier;
            if(ClawsAnimator.gameObject.activeSelf)
            {
                ClawsAnimator.Play(ANIM_CLAWS_NONE_FULL);
            }
        }

        /// <summary>
        /// Enables only the Animator; the state plays only if the GameObject is already active.
        /// </summary>
        public void ClawsRetractedToNone(bool isExtinct, float speedMultiplier)
        {
            ClawsAnimator.enabled = true; //Enable animator for retracted to none
            ClawsAnimator.StopPlayback();
            ClawsAnimator.speed = speedMultiplier;
            if(ClawsAnimator.gameObject.activeSelf)
            {
                ClawsAnimator.Play(ANIM_CLAWS_RETRACTED_NONE);
            }
        }

        /// <summary>
        /// Hides the claws and switches off their Animator.
        /// </summary>
        public void OnClawsRetractedToNoneComplete()
        {
            SetClawsAndAnimatorEnabled(false);
        }

        private void SetClawsAndAnimatorEnabled(bool val)
        {
            ClawsAnimator.enabled = val;
            ClawsAnimator.gameObject.SetActive(val);
        }

        /// <summary>
        /// Jumps to the end of the retracted-to-none state (normalized time 1), then disables the
        /// claws, so no transition is seen.
        /// </summary>
        public void SetClawsToNone()
        {
            if (ClawsAnimator.gameObject.activeSelf)
            {
                ClawsAnimator.Play(ANIM_CLAWS_RETRACTED_NONE, -1, 1f);
            }

            OnClawsRetractedToNoneComplete();
        }

        /// <summary>
        /// Shows the claws already fully retracted by jumping to the end of the none-to-retracted
        /// state.
        /// </summary>
        public void SetClawsToRetracted()
        {
            SetClawsAndAnimatorEnabled(true);
            ClawsAnimator.StopPlayback();
            ClawsAnimator.Play(ANIM_CLAWS_NONE_RETRACTED, -1, 1f);
        }

        public void ClawsFullToRetracted()
        {
            ClawsAnimator.gameObject.SetActive(true);
            ClawsAnimator.StopPlayback();
            ClawsAnimator.Play(ANIM_CLAWS_FULL_RETRACTED);
        }

        private void DisableClawsAnimator()
        {
            ClawsAnimator.enabled = false;
        }

        /// <summary>
        /// Hover is blocked at once. A carnivore retracts its claws alongside the badge's
        /// extinction trigger, both at the same speed.
        /// </summary>
        public void PlayExtinctionAnimation(float speedMultiplier)
        {
            PSSpecies.CanHoverOver = false;

            if (PSSpecies.HasTrait("Carnivore"))
            {
                ClawsRetractedToNone(isExtinct: true, speedMultiplier);
            }
            ObjectAnimator.speed = speedMultiplier;
            ObjectAnimator.SetTrigger(EXTINCTION);
        }

        public void PlayExtinctionParticle(int index)
        {
            // The particle simulation speed matches the badge Animator, so speed changes affect
            // both together.
            var particleMain = ExtinctionParticles[index].main;
            particleMain.simulationSpeed = ObjectAnimator.speed;
            ExtinctionParticles[index].Play();
        }

        public void StoreInfoForHotSpots(bool activate, bool affectsPop, bool affectsBS, bool affectsTraits)
        {
            _hotSpotsInfo.Enqueue(new HotSpotSetActiveInfo(activate, affectsPop, affectsBS, affectsTraits));
        }

        //Called via AnimationEvent
        public void SetHotSpotSetActive()
        {
            HotSpotSetActiveInfo hotSpotInfo = _hotSpotsInfo.Dequeue();

            if (hotSpotInfo.Activate)
            {
                if (hotSpotInfo.AffectsBS)
                {
                    SetBodySizeHotSpot(true);
                }
                if (hotSpotInfo.AffectsPop)
                {
                    SetPopulationHotSpot(true);
                }
                if (hotSpotInfo.AffectsTraits)
                {
                    SetTraitHotSpots(true);
                }
            }
            else
            {
                DeactivateAllHotSpots();
            }

            if (_animationsEnqueued == 0)
            {
                OnComplete();
            }
        }

        /// <summary>
        /// These call no OnComplete themselves, but any tweens they start report completion through
        /// the completion handler when the count reaches zero.
        /// </summary>
        public void ActivateAllHotSpots()
        {
            SetTraitHotSpots(true);
            SetPopulationHotSpot(true);
            SetBodySizeHotSpot(true);
        }

        public void DeactivateAllHotSpots()
        {
            SetTraitHotSpots(false);
            SetPopulationHotSpot(false);
            SetBodySizeHotSpot(false);
        }

        /// <summary>
        /// Active trait hot spots rise 0.3 in Y and Z and grow to 1.25 scale, with the outer slots
        /// pushed outward. For example, slot 0 moves to x − 0.2, slot 1 keeps its x and slot 2
        /// moves to x + 0.2.
        /// </summary>
        private void SetTraitHotSpots(bool activate)
        {
            for (int i = 0; i < 3; i++)
            {
                if (activate)
                {
                    if (!_traitHotSpotActive[i])
                    {
                        _traitHotSpotActive[i] = true;
                        float xOffset = 0.0f;
                        switch (i)
                        {
                            case 0:
                                xOffset = -0.2f;
                                break;
                            case 2:
                                xOffset = 0.2f;
                                break;
                            default:
                                break;
                        }

                        Vector3 traitLocalScalePosition = new Vector3(_originalTraitLocalPositions[i].x + xOffset, _originalTraitLocalPositions[i].y + 0.3f, _originalTraitLocalPositions[i].z + 0.3f);

                        ScaleHotSpot(_traitTransforms[i], true, 1.25f, true, traitLocalScalePosition);
                    }
                }
                else
                {
                    if (_traitHotSpotActive[i])
                    {
                        _traitHotSpotActive[i] = false;
                        ScaleHotSpot(_traitTransforms[i], false, 1.25f, true, _originalTraitLocalPositions[i]);
                    }
                }
            }
        }

        private void SetPopulationHotSpot(bool activate)
        {
            if (activate)
            {
                if (!_populationHotSpotActive)
                {
                    _populationHotSpotActive = true;
                    ScaleHotSpot(PSSpecies.PopulationGem, true, 1.8f, false, Vector3.zero);
                }
            }
            else
            {
                if (_populationHotSpotActive)
                {
                    _populationHotSpotActive = false;
                    ScaleHotSpot(PSSpecies.PopulationGem, false, 1.8f, false, Vector3.zero);
                }
            }
        }

        private void SetBodySizeHotSpot(bool activate)
        {
            if (activate)
            {
                if (!_bodysizeHotSpotActive)
                {
                    _bodysizeHotSpotActive = true;
                    ScaleHotSpot(PSSpecies.BodySizeGem, true, 1.8f, false, Vector3.zero);
                }
            }
            else
            {
                if (_bodysizeHotSpotActive)
                {
                    _bodysizeHotSpotActive = false;
                    ScaleHotSpot(PSSpecies.BodySizeGem, false, 1.8f, false, Vector3.zero);
                }
            }
        }

        /// <summary>
        /// Scales to the given value when scaling up and back to 1 otherwise, over 0.25 s. Only the
        /// scale tween is counted, and the optional move has the same length.
        /// </summary>
        private void ScaleHotSpot(Transform transform, bool scalingUp, float scale, bool shouldTranslate, Vector3 translationDestination)
        {
            float destinationScale = (scalingUp) ? scale : 1.0f;
            _animationsEnqueued++;

            if (shouldTranslate)
            {
                transform.DOLocalMove(translationDestination, 0.25f);
            }


            Tweener scaleTween = transform.DOScale(new Vector3(destinationScale, destinationScale, destinationScale), 0.25f);
            scaleTween.OnComplete(() => HotSpotSetActiveCompletionHandler());
        }

        private void HotSpotSetActiveCompletionHandler()
        {
            _animationsEnqueued--;
            if (_animationsEnqueued == 0)
            {
                OnComplete();
            }
        }

        /// <summary>
        /// Returns -1 for the carnivore and plain feeding types, otherwise the matching trait's
        /// slot. Co-operation looks at the badge to the left; if that badge is the extinct prey, it
        /// moves one further left.
        /// </summary>
        private int GetTraitSlotFromFeedingType(FeedingType feedingType, PSSpecies preyBadge, bool isPreyExtinct)
        {
            if (feedingType != FeedingType.CoOperation && feedingType != FeedingType.Foraging && feedingType != FeedingType.Scavenger
                && feedingType != FeedingType.Intelligence && feedingType != FeedingType.LongNeck && feedingType != FeedingType.FatTissue && feedingType != FeedingType.Insectivore
                && feedingType != FeedingType.Trampling)
            {
                return -1;
            }

            PSSpecies targetBadge = PSSpecies;

            if (feedingType == FeedingType.CoOperation)
            {
                targetBadge = PSSpecies.BadgeContainer.GetBadgeToLeftOf(PSSpecies);

                if (targetBadge == preyBadge && isPreyExtinct)
                {
                    targetBadge = PSSpecies.BadgeContainer.GetBadgeToLeftOf(targetBadge);
                }
            }

            return targetBadge.GetTraitSlot(GetTraitFromFeedingType(feedingType));
        }

        /// <summary>
        /// Feeding types without a trait give null.
        /// </summary>
        private string GetTraitFromFeedingType(FeedingType feedingType)
        {
            string traitType = null;

            switch (feedingType)
            {
                case FeedingType.LongNeck:
                    traitType = "LongNeck";
                    break;
                case FeedingType.CoOperation:
                    traitType = "CoOperation";
                    break;
                case FeedingType.Scavenger:
                    traitType = "Scavenger";
                    break;
                case FeedingType.Intelligence:
                    traitType = "Intelligence";
                    break;
                case FeedingType.Foraging:
                    traitType = "Foraging";
                    break;
                case FeedingType.FatTissue:
                    traitType = "FatTissue";
                    break;
                case FeedingType.Trampling:
                    traitType = "Trampling";
                    break;
                case FeedingType.Insectivore:
                    traitType = "Insectivore";
                    break;
                default:
                    break;
            }
            
            return traitType;
        }

        private string GetTraitFromPulsingType(TraitPulseType pulseType)
        {
            switch (pulseType)
            {
                case TraitPulseType.Fertile:
                    return SFX_FERTILE;
                case TraitPulseType.FatTissue:
                    return "FatTissue";
                case TraitPulseType.Horns:
                    return "Horns";
                case TraitPulseType.CoOperation:
                    return "CoOperation";
                case TraitPulseType.Foraging:
                    return "Foraging";
                case TraitPulseType.Intelligence:
                    return "Intelligence";
                case TraitPulseType.Scavenger:
                    return "Scavenger";
                case TraitPulseType.LongNeck:
                    return "LongNeck";
                case TraitPulseType.Trampling:
                    return "Trampling";
                case TraitPulseType.Insectivore:
                    return "Insectivore";
                default:
                    return string.Empty;
            }
        }

        private TraitPulseType GetPulseTypeFromFeedingType(FeedingType feedingType)
        {
            switch (feedingType)
            {
                case FeedingType.CoOperation:
                    return TraitPulseType.CoOperation;
                case FeedingType.Foraging:
                    return TraitPulseType.Foraging;
                case FeedingType.Scavenger:
                    return TraitPulseType.Scavenger;
                case FeedingType.LongNeck:
                    return TraitPulseType.LongNeck;
                case FeedingType.FatTissue:
                    return TraitPulseType.FatTissue;
                case FeedingType.Intelligence:
                    return TraitPulseType.Intelligence;
                default:
                    return TraitPulseType.Feeding;
            }
        }

        private Tweener GetSplineTween(Transform tweenTransform, Vector3 startPos, Vector3 destination, float height, float timeDuration, bool isLocalPath, float speedMultiplier)
        {
            Vector3 centerPoint = CalculateCenterPoint(startPos, destination, height);
            //Stores 3 points in an array
            Vector3[] path = new Vector3[]{startPos, centerPoint, destination};

            //Use tween with points and return the tween
            Tweener tweener;
            if (isLocalPath)
            {
                tweener = tweenTransform.DOLocalPath(path, timeDuration / speedMultiplier, PathType.Linear, PathMode.Full3D);    
            }
            else
            {
                tweener = tweenTransform.DOPath(path, timeDuration / speedMultiplier, PathType.Linear, PathMode.Full3D);
            }

            tweener.SetEase(Ease.InOutQuad);
            return tweener;
        }

        private Vector3 CalculateCenterPoint(Vector3 from, Vector3 to, float heightValue)
        {
            return new Vector3((to.x + from.x) / 2, from.y + heightValue, (to.z + from.z) / 2);
        }

        /// <summary>
        /// These eight types must match the list in GetTraitSlotFromFeedingType, so feeding that
        /// resolves a trait slot also goes to TraitAnimator.
        /// </summary>
        private bool IsATraitFeeding(FeedingAnimationInfo info)
        {
            return info.FeedingType == FeedingType.CoOperation || info.FeedingType == FeedingType.Scavenger || 
                              info.FeedingType == FeedingType.LongNeck || info.FeedingType == FeedingType.Intelligence || 
                              info.FeedingType == FeedingType.Foraging || info.FeedingType == FeedingType.FatTissue || info.FeedingType == FeedingType.Trampling
                              || info.FeedingType == FeedingType.Insectivore;
        }

        public Transform GetTransform()
        {
            return _transform;
        }

        /// <summary>
        /// Valid indexes are 0 to 2.
        /// </summary>
        public Transform GetTraitTransform(int index)
        {
            return _traitTransforms[index];
        }

        public void PlayBodySizeModifierFX(Vector3 spawnPosition, float speedMultiplier)
        {
            PSSpecies.SpeciesGlow.PlayBodySizeModifierFX(spawnPosition, speedMultiplier);
        }

        public void PlayBodySizeModifiedFX(float speedMultiplier)
        {
            PSSpecies.SpeciesGlow.PlayBodySizeModifiedFX(speedMultiplier);
        }

        /// <summary>
        /// Paired with OnSpeciesFinishedAnimating at the start and end of the starvation and reveal
        /// sequences.
        /// </summary>
        protected void OnSpeciesBeginAnimating()
        {
            PSSpecies.CanHoverOver = false;
        }

        protected void OnSpeciesFinishedAnimating()
        {
            PSSpecies.CanHoverOver = true;
        }
    }
}
