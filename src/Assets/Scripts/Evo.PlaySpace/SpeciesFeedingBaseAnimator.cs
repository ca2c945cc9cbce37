/*
 * Builds the DOTween sequences that move a species avatar to a food source, spin it, fire food
 * pips onto its population or traits, and fly it back. SetupAnimation must run first: it records
 * the return position, picks a watering-hole destination and fills the container queue that each
 * fired pip takes an entry from. PlayFeedingAnimation chains the move, the spin and FirePips, and
 * FirePips ends with either the return flight or a hop. A hop calls PlayFeedingAnimation again, so
 * every hop is built at once. The watering hole's food value, pip parents, trait pip lists and
 * NextAmount all change while the sequences are being built, before any of them plays.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using DarkTonic.MasterAudio;
using Core.API;

namespace Evo.PlaySpace
{
    /// <summary>
    /// Subclasses override the virtual steps (move to food, pip start, destination and scale,
    /// return, completion) to change parts of the path while keeping the same pip and hop
    /// bookkeeping.
    /// </summary>
    public abstract class SpeciesFeedingBaseAnimator : AnimationEventHandler
    {
        /// <summary>
        /// Must be set through Initialize before any sequence is built, since almost every method
        /// reads it.
        /// </summary>
        [HideInInspector]
        public PSSpecies Species;

        protected Vector3 _originalPos;

        /// <summary>
        /// Arc height and flight time for the avatar. Every duration here is divided by
        /// speedMultiplier, so a multiplier of 2 makes this 0.15s; the multiplier must be positive.
        /// </summary>
        protected const float TWEEN_HEIGHT = 5f;
        protected const float TWEEN_DURATION = 0.3f;
        const float PIP_TWEEN_HEIGHT = 1f;
        const float PIP_TWEEN_DURATION = 0.2f;

        protected const float SPIN_DURATION = 0.3f;

        protected const float RETURN_DELAY = 0.2f;

        const float BANKING_EXTRA_TIME = 0.2f;
        const float BankAngle = 30f;

        /// <summary>
        /// Added to the y component of a pip's local landing spot, lifting it slightly above the
        /// lock spot.
        /// </summary>
        [HideInInspector]
        public const float PIP_DESTINATION_Z_OFFSET = .05f;

        const string SFX_FEEDING_WH = "Feeding Watering Hole";

        /// <summary>
        /// Gives GetPathFromCurve eleven samples at t = 0, 0.1, ..., 1.0, so both ends of the path
        /// are included.
        /// </summary>
        protected const int NUM_OF_POINTS_PACK_HUNTING_SPLINE = 11;

        /// <summary>
        /// Height added for each pip already on a CoOperation or Foraging trait, so pips stack
        /// instead of overlapping.
        /// </summary>
        float COOPERATION_STACKING_Z_OFFSET = 0.1f;


        /// <summary>
        /// Caches the Animator in the base class's ObjectAnimator field; SetupAnimation disables it
        /// later.
        /// </summary>
        public virtual void Initialize(PSSpecies species)
        {
            Species = species;

            ObjectAnimator = GetComponent<Animator>();
        }

        /// <summary>
        /// Must be called before PlayFeedingAnimation, because FirePips dequeues the entries filled
        /// in here and the return flight targets _originalPos.
        /// </summary>
        public void SetupAnimation(FeedingAnimationInfo info)
        {
            // Turned off before the tweens move the transform; this class does not turn it back
            // on.
            ObjectAnimator.enabled = false;

            _originalPos = transform.position;

            // Runs only when all three conditions hold. It then lowers the return point by one
            // unit and clears the flag so later feedings skip the shift.
            if(Species.IsReadyForIntelligentAttack && info.WasAnIntelligentAttack && Species.BadgeContainer.IsLocalPlayerContainer())
            {
                //Account for flying offset for Flyers
                _originalPos -= new Vector3(0,1,0);

                Species.IsReadyForIntelligentAttack = false;
            }

            // The first landing spot at the watering hole comes from the watering hole itself;
            // other sources keep the Destination supplied by the caller.
            if(info.FoodSourceType == FoodSourceType.WH)
            {
                info.Destination = EvoManager.Instance.PlaySpaceController.WateringHole.GetNextAvailablePipPosition();
            }

            //order is important
            foreach (KeyValuePair<string, int> amountTuple in info.FoodContainersToAdd)
            {
                // Expands counts into one queue entry per pip in dictionary order. For example,
                // {"Population": 2, "FatTissue": 1} gives Population, Population, FatTissue, and
                // the pips are fired in that order.
                for (int i = 0; i < amountTuple.Value; i++)
                {
                    info.NextFoodContainerQueue.Enqueue(amountTuple.Key);
                }
            }
        }

        /// <summary>
        /// The returned sequence covers the flight to the food, the spin with the pips fired during
        /// it, and then the return flight or the next hop, which FirePips appends.
        /// </summary>
        public virtual Sequence PlayFeedingAnimation(FeedingAnimationInfo animationInfo, Vector3 startPos, float speedMultiplier)
        {
            var s = DOTween.Sequence();

            Species.SpeciesGlow.PlayLandFX(GlowState.None);

            // Appended steps run one after another, so the spin begins only after the avatar has
            // arrived.
            s.Append(ToFoodTween(animationInfo, startPos, speedMultiplier));
            s.Append(FeedSpin(SPIN_DURATION, speedMultiplier, animationInfo));
            // Join starts the pip firing at the same moment as the spin rather than after it.
            s.Join(FirePips(speedMultiplier, animationInfo, null));
            
            // Hover is blocked from time 0 and restored only at the very end, after the return or
            // hop inside FirePips has finished.
            s.InsertCallback(0, OnSpeciesBeginAnimating);
            s.AppendCallback(OnSpeciesFinishedAnimating);

            return s;
        }

        protected virtual Sequence ToFoodTween(FeedingAnimationInfo animationInfo, Vector3 startPos, float speedMultiplier)
        {
            return DOTween.Sequence().Append(GetSplineTween(
                                                transform,
                                                startPos,
                                                animationInfo.Destination,
                                                TWEEN_HEIGHT,
                                                TWEEN_DURATION,
                                                speedMultiplier).SetEase(Ease.Linear));
        }

        /// <summary>
        /// The watering hole's food value drops by one right here, while the sequence is being
        /// built, not when the spin plays. Each hop therefore takes one more unit as soon as it is
        /// constructed.
        /// </summary>
        protected Sequence FeedSpin(float spinTime, float speedMultiplier, FeedingAnimationInfo animationInfo)
        {
            var wateringHole = EvoManager.Instance.PlaySpaceController.WateringHole;
            var s = DOTween.Sequence();
            // With a speed of 2, a 0.3s spin takes 0.15s.
            spinTime /= speedMultiplier;

            if (animationInfo.FoodSourceType == FoodSourceType.WH)
            {
                // The watering hole animates the drop only for CoOperation and Foraging feeding.
                bool animate = (animationInfo.FeedingType == FeedingType.CoOperation || animationInfo.FeedingType == FeedingType.Foraging);
                wateringHole.SetFoodValue(wateringHole.FoodValue - 1, animate, false, false);
            }

            s.InsertCallback(0, OnHerbivoreFeeding);
            // FastBeyond360 makes the coin do a full flip about X instead of treating -360 as no
            // rotation.
            Tweener st = Species.AvatarCoin.DOLocalRotate(new Vector3(-360, 0, 0), spinTime, RotateMode.FastBeyond360);
            s.Insert(0, st);

            return s;
        }

        protected virtual Sequence ReturnSequence(FeedingAnimationInfo animationInfo, float speedMultiplier)
        {
            return GetReturnTween(animationInfo.Destination, speedMultiplier);
        }

        /// <summary>
        /// Flies from the food spot back to _originalPos along a curved arc while resetting the
        /// world rotation, after a short wait that also scales with speed.
        /// </summary>
        protected Sequence GetReturnTween(Vector3 destination, float speedMultiplier)
        {
            var s = DOTween.Sequence();

            // Linear on the outer tween leaves the InOutQuad ease set inside GetReturnSplineTween
            // to shape the motion.
            var ret = GetReturnSplineTween(transform, destination, _originalPos, TWEEN_HEIGHT, TWEEN_DURATION, speedMultiplier).SetEase(Ease.Linear);
            var r = transform.DORotate(Vector3.zero, TWEEN_DURATION / speedMultiplier);

            s.Append(ret);
            s.Join(r);
            // With speed 1 the return starts 0.2s after its turn in the parent sequence and lasts
            // 0.3s.
            s.SetDelay(RETURN_DELAY / speedMultiplier);

            // The completion notice is sent only once the avatar is back, so the badge container
            // hears about it after the motion ends.
            s.OnComplete(() => OnCompletionHandler(speedMultiplier));

            return s;
        }

        protected virtual void OnCompletionHandler(float speedMultiplier)
        {
            Species.BadgeContainer.AnimationHandler.OnCompleteFeeding(speedMultiplier, Species, false);
        }

        /// <summary>
        /// pulseInfo and isAFeedingTween let trait effects reuse this path. With no pips left on a
        /// feeding tween, it skips straight to the return.
        /// </summary>
        protected Sequence FirePips(float speedMultiplier, FeedingAnimationInfo animationInfo, TraitPulseInfo pulseInfo, bool isAFeedingTween = true)
        {
            var s = DOTween.Sequence();
            var pipsToFire = animationInfo.NextAmount;
            List<FoodPip> usedFoodPips = new List<FoodPip>();

            // At the watering hole, unless feeding is CoOperation, one pip goes out per visit and
            // the rest come from hops. For example, NextAmount 3 gives three visits with one pip
            // each.
            if (animationInfo.FoodSourceType == FoodSourceType.WH && animationInfo.FeedingType != FeedingType.CoOperation)
            {
                //Only fire off one pip on first cycle for WH feeding
                pipsToFire = 1;
            }
            else if (pipsToFire <= 0 && isAFeedingTween)
            {
                return ReturnSequence(animationInfo, speedMultiplier);
            }

            for (int i = 0; i < pipsToFire; i++)
            {
                FoodPip firedPip;
                string foodContainer;

                // The pips are joined, so a multi-pip volley launches together. Each call takes
                // one queue entry and lowers NextAmount.
                s.Join(GetPipSequence(speedMultiplier, animationInfo, pulseInfo, out firedPip, out foodContainer));
                usedFoodPips.Add(firedPip);

                // Returns the return or hop sequence only after the last pip, or after a
                // watering-hole pip with food still to take; otherwise it returns null and the
                // loop moves on.
                Sequence checkNextFiringPip = CheckHopOrFinish(i, pipsToFire, animationInfo, pulseInfo, usedFoodPips, foodContainer, speedMultiplier);
                if (checkNextFiringPip != null)
                {
                    s.Append(checkNextFiringPip);
                }

                // Checked after GetPipSequence has lowered NextAmount, so a single watering-hole
                // pip that leaves food remaining ends this cycle; the hop has already been
                // appended.
                if(animationInfo.NextAmount > 0 && animationInfo.FoodSourceType == FoodSourceType.WH && animationInfo.FeedingType != FeedingType.CoOperation)
                {
                    //if this was for a watering hole animationInfo
                    //as opposed to a trait effect, we only fire once
                    break;
                }
            }

            return s;
        }

        /// <summary>
        /// Called as each pip is launched. At a plain watering-hole feed it hides the next floating
        /// pip; in every case it shows the next queued food pip.
        /// </summary>
        void BeforeFirePipsCallBack(bool isWHSource)
        {
            if(isWHSource)
            {
                EvoManager.Instance.PlaySpaceController.WateringHole.DisableNextQueuedFloatingPip();
            }
            EvoManager.Instance.PlaySpaceController.WateringHole.EnableNextQueuedFoodPip();
        }

        /// <summary>
        /// i and pipsToFire let it act only on the last pip. firedPips is the shared list, so the
        /// completion callback sees every pip from this cycle.
        /// </summary>
        protected virtual Sequence CheckHopOrFinish(int i, int pipsToFire, FeedingAnimationInfo animationInfo, TraitPulseInfo pulseInfo, List<FoodPip> firedPips, string foodContainer, float speedMultiplier)
        {
            Sequence s = DOTween.Sequence();

            // NextAmount has already been lowered for this pip, so 0 means nothing is left and the
            // avatar returns home.
            if (i==pipsToFire-1 && animationInfo.NextAmount == 0)
            {
                s.AppendCallback(() => AfterPipsSplineCompletionCallback(firedPips, foodContainer));
                s.Append(FirePipsCompletionHandler(false, speedMultiplier, animationInfo, pulseInfo));
            }
            else if (animationInfo.NextAmount > 0 && animationInfo.FoodSourceType == FoodSourceType.WH && animationInfo.FeedingType != FeedingType.CoOperation)
            {
                // The watering hole still has food for this species, so after this pip it hops to
                // the next spot.
                s.AppendCallback(() => AfterPipsSplineCompletionCallback(firedPips, foodContainer));
                s.Append(FirePipsCompletionHandler(true, speedMultiplier, animationInfo, pulseInfo));
            }
            else
            {
                return null;
            }

            return s;
        }

        /// <summary>
        /// A hop takes the next pip position and starts a full new feeding animation from the
        /// current spot. Because that call builds its own spin and pips right away, the whole hop
        /// chain is built in one pass.
        /// </summary>
        protected virtual Sequence FirePipsCompletionHandler(bool isHopping, float speedMultiplier, FeedingAnimationInfo animationInfo, TraitPulseInfo pulseInfo)
        {
            if(!isHopping)
            {
                return ReturnSequence(animationInfo, speedMultiplier);
            }
            else
            {
                Vector3 currentDesitnation = animationInfo.Destination;
                // Destination is overwritten before the recursive call, so that call flies from
                // the old spot to the new one.
                animationInfo.Destination = EvoManager.Instance.PlaySpaceController.WateringHole.GetNextAvailablePipPosition();
                return PlayFeedingAnimation(animationInfo, currentDesitnation, speedMultiplier);
            }
        }

        /// <summary>
        /// Takes one pip's worth of state: it lowers NextAmount and dequeues a container name.
        /// Dequeue throws if SetupAnimation did not enqueue at least as many entries as pips fired.
        /// </summary>
        Sequence GetPipSequence(float speedMultiplier, FeedingAnimationInfo animationInfo, TraitPulseInfo pulseInfo, out FoodPip firedPip, out string foodContainer)
        {
            var s = DOTween.Sequence();

            animationInfo.NextAmount--;
            var nextFoodContainer = animationInfo.NextFoodContainerQueue.Dequeue();

            Transform pipLockSpot = GetPipLockSpot(nextFoodContainer, animationInfo);

            FoodPip pipToFeed = GetPipToFeed(pipLockSpot, animationInfo, pulseInfo);

            Transform pipTransform = pipToFeed.transform;

            firedPip = pipToFeed;
            foodContainer = nextFoodContainer;

            s.Append(ParentPipAndGetMovementSequence(
                                            animationInfo,
                                            pulseInfo,
                                            pipLockSpot,
                                            pipTransform,
                                            nextFoodContainer,
                                            pipToFeed,
                                            speedMultiplier));

            return s;
        }

        /// <summary>
        /// SetParent keeps the pip's world position, so the local path that follows starts from
        /// where the pip currently is, measured in its new parent's space.
        /// </summary>
        protected virtual Sequence ParentPipAndGetMovementSequence(FeedingAnimationInfo animationInfo, TraitPulseInfo pulseInfo, Transform pipLockSpot, Transform pipTransform, string nextFoodContainer, FoodPip pip, float speedMultiplier)
        {
            var s = DOTween.Sequence();
            
            // For these five container names the pip is parented to the lock spot's parent, so it
            // moves in the same local space as the lock spot; any other name parents it to the
            // lock spot itself.
            Transform pipParent = nextFoodContainer == "Population" || nextFoodContainer == "FatTissue" || nextFoodContainer == "CoOperation" || nextFoodContainer == "Foraging" || nextFoodContainer == "Trampling" ? pipLockSpot.parent : pipLockSpot;
            pipTransform.SetParent(pipParent);

            s.Append(GetPipMovementSequence(animationInfo, pulseInfo, pipLockSpot, pipTransform, nextFoodContainer, pip, speedMultiplier));

            return s;
        }

        /// <summary>
        /// Joins a scale tween and a path tween, both 0.2s at speed 1, after the launch callback.
        /// </summary>
        protected Sequence GetPipMovementSequence(FeedingAnimationInfo animationInfo, TraitPulseInfo pulseInfo, Transform pipLockSpot, Transform pipTransform, string nextFoodContainer, FoodPip pip, float speedMultiplier)
        {
            var s = DOTween.Sequence();

            // CoOperation, Foraging and Trampling are treated as trait feeding even at the
            // watering hole, so they do not hide a floating pip.
            bool isWHFeeding = animationInfo.FoodSourceType == FoodSourceType.WH && animationInfo.FeedingType != FeedingType.CoOperation && animationInfo.FeedingType != FeedingType.Foraging && animationInfo.FeedingType != FeedingType.Trampling;

            // This runs before GetDestinationForPip, so the pip is already counted on a stacking
            // trait when its height offset is worked out.
            Tweener addPipToContainerTween = AddPipToContainer(nextFoodContainer, pip, animationInfo, speedMultiplier);

            Vector3 pipDestination = GetDestinationForPip(pipLockSpot, nextFoodContainer);
            Vector3 startingPosForPip = GetStartingPositionForPip(pipTransform, pulseInfo);
            Tweener pipTween = GetPipSplineTween(pipTransform, startingPosForPip, pipDestination, PIP_TWEEN_HEIGHT, PIP_TWEEN_DURATION, speedMultiplier);
            pipTween.SetEase(Ease.Linear);

            s.AppendCallback(() => BeforeFirePipsCallBack(isWHFeeding));
            s.Append(addPipToContainerTween);
            s.Join(pipTween);

            return s;
        }

        /// <summary>
        /// True for the three feeding types whose pips go to a storing trait: CoOperation, Foraging
        /// and FatTissue.
        /// </summary>
        protected bool IsFeedingFromTemporaryStorage(FeedingAnimationInfo animationInfo)
        {
            if(animationInfo.FeedingType == FeedingType.CoOperation || animationInfo.FeedingType == FeedingType.Foraging || animationInfo.FeedingType == FeedingType.FatTissue)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True only for a trait pulse (not a feeding tween) from LongNeck, Scavenger or
        /// Intelligence.
        /// </summary>
        bool IsFeedingFromPulsedTrait(bool isAFeedingTween, FeedingAnimationInfo animationInfo)
        {
            if (!isAFeedingTween)
            {
                if (animationInfo.FeedingType == FeedingType.LongNeck
                    || animationInfo.FeedingType == FeedingType.Scavenger
                    || animationInfo.FeedingType == FeedingType.Intelligence)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The base version starts the pip from its current local position; pulseInfo is not used
        /// here.
        /// </summary>
        protected virtual Vector3 GetStartingPositionForPip(Transform baseTransform, TraitPulseInfo pulseInfo)
        {
            return baseTransform.localPosition;
        }

        /// <summary>
        /// Reserves a spot on the population or on the named trait and returns it. Any other
        /// container name gives null.
        /// </summary>
        Transform GetPipLockSpot(string nextFoodContainer, FeedingAnimationInfo animationInfo)
        {
            if (nextFoodContainer == "Population")
            {
                return Species.AddFoodOnPopulation(animationInfo.FoodType);
            }
            else if (nextFoodContainer == "Foraging" || nextFoodContainer == "CoOperation" || nextFoodContainer == "Trampling" || nextFoodContainer == "FatTissue")
            {
                return Species.Traits[Species.GetTraitSlot(nextFoodContainer)].AddFoodOnTrait();
            }

            
            return null;

        }

        /// <summary>
        /// Takes a pip from the watering hole's pool at the species' food spawn point. Plant food
        /// gives a plant pip and every other food type gives a bug pip.
        /// </summary>
        protected virtual FoodPip GetPipToFeed(Transform pipLockSpot, FeedingAnimationInfo animationInfo, TraitPulseInfo pulseInfo)
        {
            Vector3 spawnPosition = Species.FoodSpawnPosition.position;

            var foodPipType = (FoodType.Plant == animationInfo.FoodType) ? FoodPipType.Plant : FoodPipType.Bug;
            return EvoManager.Instance.PlaySpaceController.WateringHole.GetNextAvailableFoodPipToSpawn(foodPipType, spawnPosition, pipLockSpot, true);
        }

        /// <summary>
        /// Lock spot local position plus 0.05 up, plus the stacking height for storing traits.
        /// </summary>
        protected virtual Vector3 GetDestinationForPip(Transform pipLockSpot, string nextFoodContainer)
        {
            Vector3 defaultDestination = pipLockSpot.localPosition + new Vector3(0, PIP_DESTINATION_Z_OFFSET, 0);
            
            return defaultDestination + AddOffsetForTemporaryStorage(nextFoodContainer);
        }

        /// <summary>
        /// Because the pip is added first, an empty CoOperation trait gives 1 * 0.1. The first pip
        /// lands 0.15 above its lock spot and the second 0.25.
        /// </summary>
        protected Vector3 AddOffsetForTemporaryStorage(string nextFoodContainer)
        {
            if (nextFoodContainer == "CoOperation" || nextFoodContainer == "Foraging")
            {
                PSTrait temporaryStorageTrait = Species.Traits[Species.GetTraitSlot(nextFoodContainer)];

                return new Vector3(0, (temporaryStorageTrait.FoodPipsOnTrait.Count) * COOPERATION_STACKING_Z_OFFSET, 0);
            }

            return Vector3.zero;
        }

        /// <summary>
        /// Registers the pip with its owner (the trait's FoodPipsOnTrait or Species.FoodPips) and
        /// returns a tween to that container's pip size. Names outside the switch keep 0.9 and
        /// register nowhere.
        /// </summary>
        Tweener AddPipToContainer(string nextFoodContainer, FoodPip pip, FeedingAnimationInfo animationInfo, float speedMultiplier)
        {
            float scale = 0.9f;

            // FatTissue and Population go through virtual hooks so subclasses can size them; the
            // base hooks return 0.75 and 0.9.
            switch(nextFoodContainer)
            {
                case "FatTissue":
                    scale = GetScaleForFatTissue(animationInfo);
                    Species.Traits[Species.GetTraitSlot(nextFoodContainer)].FoodPipsOnTrait.Add(pip);
                    break;
                case "Foraging":
                case "CoOperation":
                case "Trampling":
                    scale = 0.75f;
                    Species.Traits[Species.GetTraitSlot(nextFoodContainer)].FoodPipsOnTrait.Add(pip);
                    break;
                case "Population":
                    scale = GetScaleForPop(animationInfo, pip);
                    Species.FoodPips.Add(pip);
                    break;
                default:
                    break;
            }

            Vector3 newScale = new Vector3(scale, scale, scale);
            var pipTween = pip.transform.DOScale(newScale, PIP_TWEEN_DURATION / speedMultiplier);
            return pipTween;
        }

        protected virtual float GetScaleForFatTissue(FeedingAnimationInfo animationInfo)
        {
            return 0.75f;
        }

        protected virtual float GetScaleForPop(FeedingAnimationInfo animationInfo, FoodPip pip)
        {
            return 0.9f;
        }

        /// <summary>
        /// foodContainer belongs to the last pip fired, yet its glow rule is applied to every pip
        /// in the list.
        /// </summary>
        protected void AfterPipsSplineCompletionCallback(List<FoodPip> firedPips, string foodContainer)
        {
            for (int i = 0; i < firedPips.Count; i++)
            {
                FoodPip pip = firedPips[i];
                pip.UpdateTrail(GlowState.None);

                // Only pips on the population or in fat tissue get the glow cleared and the action
                // effect played; every other container only clears the trail.
                if (foodContainer == "Population" || foodContainer == "FatTissue")
                {
                    pip.UpdateGlow(GlowState.None);
                    pip.PlayActionFX(GlowState.Action);
                }
            }
        }
        
        //SFX
        public void OnHerbivoreFeeding()
        {
            MasterAudio.PlaySoundAndForget(SFX_FEEDING_WH);
        }

        /// <summary>
        /// CanHoverOver is toggled at the start and end of PlayFeedingAnimation, so a hop nested
        /// inside turns it back on at its own end.
        /// </summary>
        protected void OnSpeciesBeginAnimating()
        {
            Species.CanHoverOver = false;
        }

        protected void OnSpeciesFinishedAnimating()
        {
            Species.CanHoverOver = true;
        }

        /// <summary>
        /// CatmullRom gives a smooth curve through the three points, whereas the outbound path uses
        /// straight segments.
        /// </summary>
        protected Tweener GetReturnSplineTween(Transform tweenTransform, Vector3 startPos, Vector3 destination, float height, float timeDuration, float speedMultiplier)
        {
            Vector3 centerPointPosition = CalculateCenterPoint(startPos, destination, height);
            Vector3[] points = new Vector3[] { startPos, centerPointPosition, destination };

            Tweener t = tweenTransform.DOPath(points, timeDuration  / speedMultiplier, PathType.CatmullRom, PathMode.Full3D, 10);
            t.SetEase(Ease.InOutQuad);

            return t;
        }

        /// <summary>
        /// The three points form a tent shape: up to the raised midpoint, then down to the
        /// destination, with InOutQuad easing over the whole path.
        /// </summary>
        protected Sequence GetSplineTween(Transform tweenTransform, Vector3 startPos, Vector3 destination, float height, float timeDuration, float speedMultiplier)
        {
            Vector3 centerPointPosition = CalculateCenterPoint(startPos, destination, height);
            Vector3[] points = new Vector3[] { startPos, centerPointPosition, destination };

            Sequence s = DOTween.Sequence();

            Tweener splineTween = tweenTransform.DOPath(points, timeDuration / speedMultiplier, PathType.Linear, PathMode.Full3D, 10);
            splineTween.SetEase(Ease.InOutQuad);
            
            s.Append(splineTween);

            return s;
        }

        //Path defined by animation curve
        protected Vector3[] GetPathFromCurve(Vector3 startPos, Vector3 destination, Vector3 normal, float maxValue)
        {
            // Each sample is start + diff * t + up * maxValue * JumpCurve(t). For example, at t =
            // 0.5 with the curve at 1 and maxValue 3, the point is halfway along, lifted by 3. The
            // normal argument is not used in the sum.
            Vector3 diff = destination - startPos;
            Vector3[] path = new Vector3[NUM_OF_POINTS_PACK_HUNTING_SPLINE];

            float increment = 0.1f;

            for (int i = 0; i < NUM_OF_POINTS_PACK_HUNTING_SPLINE; i++)
            {
                float t = i * increment;
                path[i] = startPos + GetOffsetForPointYAxis(Species.SpeciesAnimator.JumpCurve, diff, normal, maxValue, t);
            }

            return path;
        }

        /// <summary>
        /// The straight-line share of the displacement plus a purely vertical lift taken from the
        /// curve.
        /// </summary>
        Vector3 GetOffsetForPointYAxis(AnimationCurve curve, Vector3 diff, Vector3 normal, float maxValue, float t)
        {
            Vector3 offset = Vector3.up * maxValue * curve.Evaluate(t);

            return (diff * t) + offset;
        }

        /// <summary>
        /// Normalizes by dividing by the magnitude, so start and destination must differ.
        /// </summary>
        protected Vector3 GetUnit(Vector3 startPos, Vector3 destination)
        {
            Vector3 direction = destination - startPos;
            float mag = direction.magnitude;
            Vector3 unit = direction / mag;

            return unit;
        }

        /// <summary>
        /// Gives the horizontal sideways direction; a unit of (1,0,0) gives (0,0,1).
        /// </summary>
        protected Vector3 GetNormal(Vector3 unit)
        {
            //get normal
            return Vector3.Cross(unit, Vector3.up);
        }

        /// <summary>
        /// Uses DOLocalPath because pip start and end points are in the parent's local space.
        /// </summary>
        protected virtual Tweener GetPipSplineTween(Transform tweenTransform, Vector3 startPos, Vector3 destination, float height, float timeDuration, float speedMultiplier)
        {
            Vector3 centerPointPosition = CalculateCenterPoint(startPos, destination, height);
            Vector3[] points = new Vector3[] { startPos, centerPointPosition, destination };

            Tweener t = tweenTransform.DOLocalPath(points, timeDuration / speedMultiplier, PathType.Linear, PathMode.Full3D, 10);
            t.SetEase(Ease.InOutQuad);

            return t;
        }

        /// <summary>
        /// x and z are averaged, but y is from.y + height, not the mean. From (0,0,0) to (4,2,2)
        /// with height 5 gives (2,5,1).
        /// </summary>
        protected Vector3 CalculateCenterPoint(Vector3 from, Vector3 to, float heightValue)
        {
            return new Vector3((to.x + from.x) / 2, from.y + heightValue, (to.z + from.z) / 2);
        }

        /// <summary>
        /// Maps a feeding type to the trait name used elsewhere as a container string. Types not
        /// listed give null.
        /// </summary>
        protected string GetTraitFromFeedingType(FeedingType feedingType)
        {
            string traitName = null;

            switch (feedingType)
            {
                case FeedingType.LongNeck:
                    traitName = "LongNeck";
                    break;
                case FeedingType.CoOperation:
                    traitName = "CoOperation";
                    break;
                case FeedingType.Scavenger:
                    traitName = "Scavenger";
                    break;
                case FeedingType.Intelligence:
                    traitName = "Intelligence";
                    break;
                case FeedingType.Foraging:
                    traitName = "Foraging";
                    break;
                case FeedingType.FatTissue:
                    traitName = "FatTissue";
                    break;
                case FeedingType.Insectivore:
                    traitName = "Insectivore";
                    break;
                case FeedingType.Trampling:
                    traitName = "Trampling";
                    break;
                default:
                    break;
            }

            return traitName;
        }
    }
}
