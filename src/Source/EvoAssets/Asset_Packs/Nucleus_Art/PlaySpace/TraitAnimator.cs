/*
 * Animates a species' trait cards when they fire. A trait grows and is pushed out by an offset
 * that depends on its slot, its sprite animation and sound start, and food pips are then launched
 * or trampled. The trait then returns to scale and hands control back to the species' animation
 * handler. Callers first enqueue a TraitPulseInfo with StoreTraitPulseInfo, and each TraitPulse
 * call dequeues one, so the two must be paired in order. Feeding pulses continue through the base
 * class's pip firing, which calls back into the overrides here for pip source, scale, destination
 * and flight path; the last pip leads to TraitScaleDown. For cooperation, the trait of the species
 * to the left is animated and supplies the pips.
 */
using DarkTonic;
using MasterAudio = DarkTonic.MasterAudio;
using DG.Tweening;
using Evo;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Core.API;

namespace Evo.PlaySpace
{

    /// <summary>
    /// Every timing below is divided by speedMultiplier, so a multiplier of 2 plays the whole pulse
    /// twice as fast.
    /// </summary>
    public class TraitAnimator : SpeciesFeedingBaseAnimator
    {

        private const string SFX_COOPERATION = "Cooperation";
        private const string SFX_FAT_TISSUE = "Fat Tissue";
        private const string SFX_FERTILE = "Fertile";
        private const string SFX_FORAGING = "Foraging";
        private const string SFX_LONG_NECK = "Long Neck";
        private const string SFX_SCAVENGER = "Scavenger";

        /// <summary>
        /// Indexed by trait slot 0–2 and filled once in Initialize;
        /// GetTraitTransformBasedOnFeedingType reads it, so any slot outside 0–2 throws.
        /// </summary>
        private Transform[]  _traitTransforms = new Transform[3];

        private Vector3[] _originalTraitLocalPositions = new Vector3[3];

        /// <summary>
        /// Pulses waiting for TraitPulse; each call takes the oldest one, and calling it with the
        /// queue empty throws InvalidOperationException.
        /// </summary>
        private Queue<TraitPulseInfo> _traitPulseInfoQueue = new Queue<TraitPulseInfo>();

        public override void Initialize(PSSpecies badge)
        {

            // The base call comes first because the loop reads Species; the loop needs
            // Species.Traits to hold at least three entries.
            base.Initialize(badge);
            
            for(int i = 0; i < 3; i++)
            {
                _traitTransforms[i] = Species.Traits[i].transform;
                _originalTraitLocalPositions[i] = _traitTransforms[i].localPosition;
            }

            
            
        }

        public override Sequence PlayFeedingAnimation(FeedingAnimationInfo animationInfo, Vector3 startPos, float speedMultiplier)
        {
            Transform animateTraitTransform = null;

            PSSpecies speciesToAnimate = null;

            Animator traitAnimator = null;

            if(animationInfo.FeedingType != FeedingType.CoOperation)
            {
                // Non-cooperative feeding animates this species' own trait, found through the slot
                // of the trait named for the feeding type.
                animateTraitTransform = GetTraitTransformBasedOnFeedingType(animationInfo.FeedingType);
            }
            else
            {
                if(animationInfo.FeedingType == FeedingType.CoOperation)
                {
                    // Cooperation animates the neighbour to the left; if that neighbour is the
                    // prey that just went extinct, the next one further left is used instead.
                    speciesToAnimate = Species.BadgeContainer.GetBadgeToLeftOf(Species);
                    if(speciesToAnimate == animationInfo.PreyBadge && animationInfo.IsPreyExtinct)
                    {
                        speciesToAnimate = Species.BadgeContainer.GetBadgeToLeftOf(speciesToAnimate);
                    }
                    // The partner's own CoOperation trait is pulsed, located by name because its
                    // slot can differ from this species' slot.
                    animateTraitTransform = speciesToAnimate.Traits[speciesToAnimate.GetTraitSlot("CoOperation")].transform;
                }
            }
            TraitPulseType pulseType = GetPulseTypeFromFeedingType(animationInfo.FeedingType);
            SpeciesAnimator animatingSpecies = animationInfo.FeedingType == FeedingType.CoOperation ? speciesToAnimate.SpeciesAnimator : Species.SpeciesAnimator;
            // The animator index is the feeding trait slot from the animation info, read from the
            // left neighbour's animator list during cooperation.
            traitAnimator = animatingSpecies.TraitAnimators[animationInfo.FeedingTraitSlot];

            // Stored and then dequeued at once by TraitPulse; speciesToAnimate stays null outside
            // cooperation, so only cooperative pulses carry a partner species.
            StoreTraitPulseInfo(animationInfo.FeedingTraitSlot, animateTraitTransform, true, pulseType, traitAnimator, speciesToAnimate);
            TraitPulse(speedMultiplier, animationInfo);

            // No sequence is handed back; the animation is driven by the sequence TraitPulse
            // builds.
            return null;
        }

        protected override Sequence CheckHopOrFinish(int i, int pipsToFire, FeedingAnimationInfo animationInfo, TraitPulseInfo pulseInfo, List<FoodPip> firedPips, string foodContainer, float speedMultiplier)
        {
            Sequence seq = DOTween.Sequence();
            // If this is the last pip being fired and there are no other pips to fire after this, call the scale down callback.
            if (i == pipsToFire - 1 && animationInfo.NextAmount == 0)
            {

                seq.AppendCallback(() => AfterPipsSplineCompletionCallback(firedPips, foodContainer));
                // Scale-down is queued only after the pips have been handed to their container.
                seq.Append(FirePipsCompletionHandler(false, speedMultiplier, animationInfo, pulseInfo));

            }
            else
            {
                // Every earlier pip, and the last one when NextAmount is non-zero, yields null, so
                // callers must accept a null sequence. Example: with pipsToFire 3 and NextAmount
                // 0, only i 2 finishes.
                return null;
            }

            return seq;
        }

        protected override Sequence ParentPipAndGetMovementSequence(FeedingAnimationInfo animationInfo, TraitPulseInfo pulseInfo, Transform pipLockSpot, Transform pipTransform, string nextFoodContainer, FoodPip pip, float speedMultiplier)
        {
            Sequence seq = DOTween.Sequence();
            seq.Append(GetPipMovementSequence(animationInfo, pulseInfo, pipLockSpot, pipTransform, nextFoodContainer, pip, speedMultiplier));

            // A pip bound for Population is parented to the lock spot's parent, while any other
            // container parents it to the lock spot itself; this happens only after its movement
            // sequence ends.
            Transform parent = nextFoodContainer == "Population" ? pipLockSpot.parent : pipLockSpot;
            seq.AppendCallback(() => OnParentPipCallback(pipTransform, parent));
            return seq;
        }

        private void OnParentPipCallback(Transform pip, Transform parent)
        {
            pip.SetParent(parent);
        }
        protected override Vector3 GetStartingPositionForPip(Transform baseTransform, TraitPulseInfo pulseInfo)
        {
            // Pips start from the same offset the trait is pushed out by during its pulse, so they
            // appear to leave the enlarged trait.
            Vector3 startPos = baseTransform.position + GetOffsetForTraitPulse(pulseInfo.TraitSlot);
            
            return startPos;
        }

        protected override FoodPip GetPipToFeed(Transform pipLockSpot, FeedingAnimationInfo animationInfo, TraitPulseInfo pulseInfo)
        {
            // if co-op, need to draw from species to the left. If species is the other var, then use the existing method
            if(pulseInfo.CoOperatingSpecies != null && animationInfo.FeedingType == FeedingType.CoOperation 
                || animationInfo.FeedingType == FeedingType.Foraging || animationInfo.FeedingType == FeedingType.FatTissue)
            {
                // The condition groups as (co-op with a partner) or Foraging or FatTissue. These
                // draw a pip already stored on a trait, taken from the partner during co-op and
                // from this species otherwise.
                PSSpecies speciesToPullFrom = animationInfo.FeedingType == FeedingType.CoOperation ? pulseInfo.CoOperatingSpecies : Species;
                string feedingTrait = GetTraitFromFeedingType(animationInfo.FeedingType); 
                FoodPip pip = speciesToPullFrom.Traits[speciesToPullFrom.GetTraitSlot(feedingTrait)].RemoveFoodFromTrait();
                // Stored pips are relit as available and reset to unit scale before flying.
                pip.UpdateTrail(GlowState.Available);
                pip.transform.localScale = new Vector3(1, 1, 1);
                return pip;
            }
            // Every other feeding type spawns a fresh pip at the watering hole, placed at the
            // pulsing trait's offset position and enlarged to the pulse scale of 2.
            Vector3 startPos = pulseInfo.TraitTransform.position + GetOffsetForTraitPulse(pulseInfo.TraitSlot);               
            PSWateringHole wateringHole = EvoManager.Instance.PlaySpaceController.WateringHole;
            // The pip type is chosen only by whether the food type is Plant.
            FoodPip foodPip = wateringHole.GetNextAvailableFoodPipToSpawn((FoodPipType)(animationInfo.FoodType == FoodType.Plant ? 1 : 0), startPos, pipLockSpot, true);
            foodPip.transform.localScale = GetScaleForPulse();

            return foodPip;
        }

        protected override float GetScaleForFatTissue(FeedingAnimationInfo animationInfo)
        {
            // Pips fed from temporary storage are drawn at half size: 0.375 against 0.75.
            if (!IsFeedingFromTemporaryStorage(animationInfo))
            {
                return 0.75f;
            }
            else
            {
                return 0.375f;
            }
        }

        protected override float GetScaleForPop(FeedingAnimationInfo animationInfo, FoodPip pip)
        {
            // Same halving as for fat tissue: 0.45 against 0.9.
            if (!IsFeedingFromTemporaryStorage(animationInfo))
            {
                return 0.9f;
            }
            else
            {
                return 0.45f;
            }
        }

        protected override Vector3 GetDestinationForPip(Transform pipLockSpot, string nextFoodContainer)
        {
            // PIP_DESTINATION_Z_OFFSET is applied on the Y axis of the lock spot's world position,
            // and then any temporary-storage offset for the container is added.
            Vector3 pipDestination = pipLockSpot.position + new Vector3(0, PIP_DESTINATION_Z_OFFSET, 0);        
            return pipDestination + AddOffsetForTemporaryStorage(nextFoodContainer);
        }

        protected override Tweener GetPipSplineTween(Transform tweenTransform, Vector3 startPos, Vector3 destination, float height, float timeDuration, float speedMultiplier)
        {
            // The flight is a three-point path through a centre point computed from both ends and
            // height; duration shrinks with speed, so 0.6 at speedMultiplier 2 lasts 0.3 seconds.
            Vector3 centerPoint = CalculateCenterPoint(startPos, destination, height);
            Vector3[] path = new Vector3[] { startPos, centerPoint, destination };
            Tweener tween = tweenTransform.DOPath(path, timeDuration / speedMultiplier);
            tween.SetEase(Ease.InOutQuad);
            return tween;
        }

        protected override Sequence FirePipsCompletionHandler(bool isHopping, float speedMultiplier, FeedingAnimationInfo animationInfo, TraitPulseInfo pulseInfo)
        {                 
            Sequence seq = DOTween.Sequence();
            // The animation handler is told that firing is done before the trait starts shrinking
            // back.
            seq.AppendCallback(() => Species.BadgeContainer.AnimationHandler.OnTraitFeedingPipsFiringComplete(speedMultiplier, Species));
            seq.Append(TraitScaleDown(animationInfo, pulseInfo, speedMultiplier)); 
            return seq;
        }

        public void StoreTraitPulseInfo(int traitSlotToPulse, Transform traitTransform, bool isAFeedingPulse, TraitPulseType pulseType, Animator traitAnimator = null, PSSpecies coOperatingBadge = null)
        {
            _traitPulseInfoQueue.Enqueue(new TraitPulseInfo(traitSlotToPulse, traitTransform, isAFeedingPulse, pulseType, traitAnimator, coOperatingBadge));
        }
        
        public void TraitPulse(float speedMultiplier, FeedingAnimationInfo animationInfo)
        {
            Sequence seq = DOTween.Sequence();
            // Grow phase length: 0.15 seconds at speed 1, 0.075 at speed 2.
            float timeDuration = 0.15f / speedMultiplier;

            TraitPulseInfo pulseInfo = _traitPulseInfoQueue.Dequeue();

            PSSpecies speciesToPulse = Species;

            // Need to make a species variable to hold CO-OP species and use that for scaling and trait stuff
            if(pulseInfo.TraitPulseType == TraitPulseType.CoOperation)
            {
                // A cooperation pulse with no partner recorded falls back to the left neighbour,
                // the same species ResetTextureOnTrait resolves, so clearing and restoring hit one
                // trait.
                speciesToPulse = pulseInfo.CoOperatingSpecies != null ? pulseInfo.CoOperatingSpecies : Species.BadgeContainer.GetBadgeToLeftOf(Species);
            }
            Transform traitChild = speciesToPulse.Traits[pulseInfo.TraitSlot].TraitBoxChild; 

            if(pulseInfo.TraitPulseType == TraitPulseType.Fertile)
            {
                // Fertile pulses also start the population change animation.
                Species.SpeciesAnimator.AnimateChangePopulation(speedMultiplier);
            }
            // The trait grows to scale 2 while its box child shrinks on X and Z to 1/1.125, about
            // 0.89, so the child ends about 1.78 times larger in those axes rather than 2.
            Tweener scaleTween = pulseInfo.TraitTransform.DOScale(GetScaleForPulse(), timeDuration);
            Tweener scaleTweenChildRect = traitChild.DOScale(GetScaleForPulseChild(), timeDuration);
            if (HasASpriteAnimation(pulseInfo.TraitPulseType))
            {
                PlayTraitAnimation(pulseInfo.TraitAnimator, GetTraitFromPulsingType(pulseInfo.TraitPulseType), speedMultiplier);
            }
            // The trait's type is cleared here and restored by ResetTextureOnTrait once the trait
            // has scaled back.
            speciesToPulse.Traits[pulseInfo.TraitSlot].SetTraitTypeTemporarily(String.Empty, speciesToPulse.BadgeContainer.PlayerPosInPlaySpace);

            Vector3 localPosition = pulseInfo.TraitTransform.localPosition;
            // Example: slot 0 on a top container moves by (-1.25, 1.25, -1.1); slot 1 on a bottom
            // container moves by (0, 1.25, 0).
            localPosition += GetOffsetForTraitPulse(pulseInfo.TraitSlot);
            Tweener movementTween = pulseInfo.TraitTransform.DOLocalMove(localPosition, timeDuration);
            // Join makes the move and both scale tweens run together as one step.
            seq.Join(scaleTween);
            seq.Join(movementTween);
            seq.Join(scaleTweenChildRect);

            // Trampling and non-feeding pulses skip pip firing and go straight to scale-down,
            // which for trampling runs a second pulse. Feeding pulses fire pips instead, and their
            // last pip triggers the scale-down.
            if (pulseInfo.TraitPulseType == TraitPulseType.Trampling || pulseInfo.IsAFeedingPulse == false)
            {
                seq.Append(TraitScaleDown(animationInfo, pulseInfo, speedMultiplier));
            }
            else
            {
                seq.Append(FirePips(speedMultiplier, animationInfo, pulseInfo));
            }
           
            // Inserted at time 0 so the begin notice and the trait's sound start with the grow
            // tweens, while the finish notice waits until everything appended has played.
            seq.InsertCallback(0, OnSpeciesBeginAnimating);
            seq.AppendCallback(OnSpeciesFinishedAnimating);

            // Only these six pulse types have a sound; the others pulse silently.
            switch (pulseInfo.TraitPulseType)
            {
                case TraitPulseType.CoOperation:
                    seq.InsertCallback(0, OnTraitCooperation);
                    break;
                case TraitPulseType.FatTissue:
                    seq.InsertCallback(0, OnTraitFatTissue);
                    break;
                case TraitPulseType.Fertile:
                    seq.InsertCallback(0, OnTraitFertile);
                    break;
                case TraitPulseType.Foraging:
                    seq.InsertCallback(0, OnTraitForaging);
                    break;
                case TraitPulseType.LongNeck:
                    seq.InsertCallback(0, OnTraitLongNeck);
                    break;
                case TraitPulseType.Scavenger:
                    seq.InsertCallback(0, OnTraitScavenger);
                    break;
            }
        }

        /// <summary>
        /// Returns (x, 1.25, third), where x is -1.25 for slot 0, 1.25 for slot 2 and 0 for any
        /// other slot, and the third component is -1.1 only when the container is on top.
        /// </summary>
        private Vector3 GetOffsetForTraitPulse(int traitSlot)
        {
            const float zOffset = 1.25f;
            float xOffset = 0;
            switch (traitSlot)
            {
                case 0:
                    xOffset = -1.25f;
                    break;
                case 2:
                    xOffset = 1.25f;
                    break;
            }

            float yOffset = 0f;
            if (Species.BadgeContainer.IsTop())
            {
                yOffset = -1.1f;
            }

            return new Vector3(xOffset, zOffset, yOffset);
        }

        private Vector3 GetScaleForPulse()
        {
            return new Vector3(2, 2, 2);
        }

        private Vector3 GetScaleForPulseParent()
        {
            return new Vector3(2.25f, 1f, 2.25f);
        }

        private Vector3 GetScaleForPulseChild()
        {
            // 1/1.125 is about 0.889; Y stays at 1.
            float amount = 1f/1.125f;
            return new Vector3(amount, 1f, amount);
        }

        private Sequence TraitScaleDown(FeedingAnimationInfo animationInfo, TraitPulseInfo pulseInfo, float speedMultiplier)
        {
            Sequence seq = DOTween.Sequence();
            // lp is read when this sequence is built, not when it plays; when TraitPulse builds it
            // before its move tween runs, this is the trait's pre-pulse spot, so the trait returns
            // there.
            Vector3 lp = pulseInfo.TraitTransform.localPosition;
            Tweener moveBackTween = pulseInfo.TraitTransform.DOLocalMove(lp, 0.15f/speedMultiplier);
            Tweener scaleBackTween = pulseInfo.TraitTransform.DOScale(new Vector3(1f, 1f, 1f), 0.15f / speedMultiplier);           
            // The trait holds its enlarged pose for 1.1 seconds at speed 1 before moving back over
            // 0.15.
            seq.AppendInterval(1.1f / speedMultiplier);
            seq.Append(moveBackTween);
            seq.Join(scaleBackTween);

            if (pulseInfo.TraitPulseType == TraitPulseType.Trampling)
            {
                // Trampling hands completion to PlayTramplingSequence, which restores the texture
                // and calls OnCompletionHandler itself.
                seq.Append(PlayTramplingSequence(animationInfo, pulseInfo, lp, speedMultiplier));
            }
            else if (pulseInfo.IsAFeedingPulse)
            {
                // Feeding and non-feeding pulses both restore the trait texture and differ only in
                // their completion handler, which runs after the whole sequence.
                seq.AppendCallback(() => ResetTextureOnTrait(pulseInfo));
                 
                seq.OnComplete(() => OnCompletionHandler(speedMultiplier, pulseInfo));
            }
            else
            {
                seq.AppendCallback(() => ResetTextureOnTrait(pulseInfo));
                
                seq.OnComplete(() => OnNonFeedingTraitPulseCompletion(speedMultiplier, pulseInfo));
            }
            return seq;
        }

        private void ResetTextureOnTrait(TraitPulseInfo pulseInfo)
        {
            PSSpecies speciesOfTrait = Species;
            if (pulseInfo.TraitPulseType == TraitPulseType.CoOperation)
            {
                speciesOfTrait = pulseInfo.CoOperatingSpecies != null ? pulseInfo.CoOperatingSpecies : Species.BadgeContainer.GetBadgeToLeftOf(Species);
            }
            speciesOfTrait.Traits[pulseInfo.TraitSlot].SetTraitTypeTemporarily(GetTraitFromPulsingType(pulseInfo.TraitPulseType), speciesOfTrait.BadgeContainer.PlayerPosInPlaySpace);
        }

        private void OnCompletionHandler(float speedMultiplier, TraitPulseInfo pulseInfo)
        {
            // Only sprite-animated types had their animator started in TraitPulse, so only those
            // are stopped and hidden.
            if (HasASpriteAnimation(pulseInfo.TraitPulseType))
            {
                pulseInfo.TraitAnimator.StopPlayback();
                pulseInfo.TraitAnimator.gameObject.SetActive(false);
            }

            // Fat tissue refills its empty pip slots and reports to the species animator; every
            // other feeding pulse, trampling included, reports a finished feeding to the animation
            // handler.
            if (pulseInfo.TraitPulseType == TraitPulseType.FatTissue)
            {
                Species.EnableEmptyFoodPipsOnFatTissue();
                Species.SpeciesAnimator.OnComplete();
            }
            else
            {
                Species.BadgeContainer.AnimationHandler.OnCompleteFeeding(speedMultiplier, Species, true);
            }
        }
        private void OnNonFeedingTraitPulseCompletion(float speedMultiplier, TraitPulseInfo pulseInfo)
        {
            if (pulseInfo.TraitPulseType == TraitPulseType.Feeding || pulseInfo.TraitPulseType == TraitPulseType.Horns)
            {
                // Feeding and Horns animators are taken by slot from this species' own list rather
                // than from the pulse info.
                Animator traitAnimator = Species.SpeciesAnimator.TraitAnimators[pulseInfo.TraitSlot];
                traitAnimator.StopPlayback();
                traitAnimator.gameObject.SetActive(false);
            }

            Species.SpeciesAnimator.OnComplete();
        }

        private void PlayTraitAnimation(Animator traitAnimator, String traitName, float speedMultiplier)
        {
            // Activates the animator object if it is hidden, matches its speed to the tween speed,
            // and restarts the named state from normalized time 0; layer -1 lets Unity find the
            // layer holding that state.
            if (traitAnimator.gameObject.activeInHierarchy == false)
            {
                traitAnimator.gameObject.SetActive(true);
            }
            traitAnimator.speed = speedMultiplier;
            traitAnimator.Play(traitName, -1, 0f);
        }

        public Sequence PlayTramplingSequence(FeedingAnimationInfo animationInfo, TraitPulseInfo pulseInfo, Vector3 currentTraitLP, float speedMultiplier)
        {

            Sequence seq = DOTween.Sequence();
            float time = 0.15f / speedMultiplier;
            // A second push-out from the already restored position, reaching scale 2 before the
            // trampled pips are removed.
            Vector3 lp = currentTraitLP + GetOffsetForTraitPulse(pulseInfo.TraitSlot);
            seq.Append(pulseInfo.TraitTransform.DOLocalMove(lp, time));
            seq.Join(pulseInfo.TraitTransform.DOScale(2, time));
            // The trait stays out while each trampled pip plays its effect and disappears, then
            // moves back and returns to scale 1.
            seq.Append(DisableTrampledFood(animationInfo, speedMultiplier));
            seq.Append(pulseInfo.TraitTransform.DOLocalMove(currentTraitLP, time));
            seq.Join(pulseInfo.TraitTransform.DOScale(1, time));
            //Reset trait material back to original colors
            seq.AppendCallback(() => ResetTextureOnTrait(pulseInfo));
            seq.OnComplete(() => OnCompletionHandler(speedMultiplier, pulseInfo));
            return seq;
        }

        private Sequence DisableTrampledFood(FeedingAnimationInfo animationInfo, float speedMultiplier)
        {
            Sequence seq = DOTween.Sequence();
            // Pips are taken from the Trampling trait when the sequence is built, one per
            // NextAmount, and zero yields an empty sequence. pip is declared inside the loop, so
            // each callback disables its own pip.
            for (int i = 0; i < animationInfo.NextAmount; i++)
            {
                FoodPip pip = Species.GetTrait("Trampling").RemoveFoodFromTrait();
                seq.Append(pip.PlayTramplingFX(speedMultiplier));
                seq.AppendCallback(() => pip.DisablePip());
            }
            return seq;
        }

        public void OnTraitCooperation()
        {
            MasterAudio.MasterAudio.PlaySoundAndForget(SFX_COOPERATION);            
        }

        public void OnTraitFatTissue()
        {
            MasterAudio.MasterAudio.PlaySoundAndForget(SFX_FAT_TISSUE);
        }

        public void OnTraitFertile()
        {
            MasterAudio.MasterAudio.PlaySoundAndForget(SFX_FERTILE);
        }

        public void OnTraitForaging()
        {
            MasterAudio.MasterAudio.PlaySoundAndForget(SFX_FORAGING);
        }

        public void OnTraitLongNeck()
        {
            MasterAudio.MasterAudio.PlaySoundAndForget(SFX_LONG_NECK);
        }

        public void OnTraitScavenger()
        {
            MasterAudio.MasterAudio.PlaySoundAndForget(SFX_SCAVENGER);
        }

        private Transform GetTraitTransformBasedOnFeedingType(FeedingType feedingType)
        {
            // The slot must be 0–2 to index the cached transforms.
            int traitSlot = Species.GetTraitSlot(GetTraitFromFeedingType(feedingType));
            Transform traitTransform = _traitTransforms[traitSlot];
            return traitTransform;
        }

        private TraitPulseType GetPulseTypeFromFeedingType(FeedingType feedingType)
        {
            // Fertile and Horns are never produced here; unlisted feeding types map to the generic
            // Feeding pulse.
            switch(feedingType)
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
                case FeedingType.Insectivore:
                    return TraitPulseType.Insectivore;
                case FeedingType.Trampling:
                    return TraitPulseType.Trampling;
                default:
                    return TraitPulseType.Feeding;
            }
        }

        private bool HasASpriteAnimation(TraitPulseType pulseType)
        {
            // Horns, Insectivore, Trampling and Feeding have no sprite animation; every other type
            // starts one in TraitPulse.
            return pulseType != TraitPulseType.Horns && pulseType != TraitPulseType.Insectivore && pulseType != TraitPulseType.Trampling && pulseType != TraitPulseType.Feeding;
        }

        private string GetTraitFromPulsingType(TraitPulseType pulseType)
        {
            // Each name serves both as the trait type restored after a pulse and as the animator
            // state PlayTraitAnimation plays; Feeding and Insectivore fall through to an empty
            // name.
            switch(pulseType)
            {
                case TraitPulseType.Fertile:
                    return "Fertile";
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
                case TraitPulseType.Trampling:
                    return "Trampling";
                case TraitPulseType.LongNeck:
                    return "LongNeck";
            }

            return string.Empty;
        }
    }

    /// <summary>
    /// Carries one queued pulse from StoreTraitPulseInfo to TraitPulse and then through the
    /// scale-down and completion callbacks, which all read the same instance.
    /// </summary>
    public class TraitPulseInfo
    {
        public int TraitSlot;
        public Transform TraitTransform;
        public Animator TraitAnimator;
        public bool IsAFeedingPulse;
        public TraitPulseType TraitPulseType;
        /// <summary>
        /// Set only by cooperative feeding: the species whose CoOperation trait pulses and supplies
        /// the pips.
        /// </summary>
        public PSSpecies CoOperatingSpecies;

        public TraitPulseInfo(int traitSlot, Transform traitTransform, bool isAFeedingPulse, TraitPulseType pulseType, Animator traitAnimator = null, PSSpecies coOperatingBadge = null)
        {
            TraitSlot = traitSlot;
            TraitTransform = traitTransform;
            TraitAnimator = traitAnimator;
            IsAFeedingPulse = isAFeedingPulse;
            TraitPulseType = pulseType;
            CoOperatingSpecies = coOperatingBadge;
        }
    }
}
