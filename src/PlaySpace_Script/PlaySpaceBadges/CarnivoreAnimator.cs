/*
 * Builds the DOTween sequences that animate a carnivore badge leaping at a prey badge, slashing it
 * and coming back. There are variants for pack hunting, for an attack that costs the attacker
 * population to horns, and an ambush path that currently reuses the base leap.
 * PlayFeedingAnimation joins the pieces: ToFoodTween picks the approach through
 * GetCarnivoreSplineTween, CarnivoreAttacks adds the slash and any horns response, and FeedSpin,
 * FirePips and GetReturnTween come from the base class. Every duration is divided by a speed
 * multiplier, and a per-round list of attacked prey raises that multiplier for repeat targets
 * until ResetCarnivorePreyList clears it. Pack hunting borrows two extra badges from the
 * container's pool, flies them on flanking paths, and gives them back at the end of their own
 * sequences.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine;
using System.Collections.Generic;

using System;
using Core.API;

namespace Evo.PlaySpace
{
    public class CarnivoreAnimator : SpeciesFeedingBaseAnimator
    {
        /// <summary>
        /// Only the y and z parts are used: z is multiplied by the x and z of the attack direction
        /// and y is added as is. For a direction of (1,0,0) the stop point sits 4 units short of
        /// the target and 1.5 units higher. GetOffsetForSlash and IsPackHuntingAnimation also
        /// derive offsets from this value, so changing it also moves the slash point and the
        /// pack-hunting threshold.
        /// </summary>
        public static Vector3 CARNIVORE_STOP_POINT_OFFSET = new Vector3(0f, 1.5f, -4f);
        /// <summary>
        /// Used instead of the base offset when the attacker loses population to horns; for
        /// direction (1,0,0) it gives (-5, 1, 0), one unit further back and half a unit lower.
        /// </summary>
        public static Vector3 CARNIVORE_STOP_POINT_OFFSET_HORNS = new Vector3(0f, 1f, -5f);
        /// <summary>
        /// MasterAudio sound group names, looked up by name when OnCarnivoreFeeding and
        /// OnCarnivoreHit play them.
        /// </summary>
        private const string SFX_FEEDING_CARNIVORE_SMALL = "Feeding Carnivore Small";
        private const string SFX_FEEDING_CARNIVORE_MEDIUM = "Feeding Carnivore Medium";
        private const string SFX_FEEDING_CARNIVORE_LARGE = "Feeding Carnivore Large";
        private const string SFX_FEEDING_CARNIVORE_HIT = "Feeding Carnivore Hit";
        private const string SFX_FEEDING_PACKHUNTING = "Feeding Carnivore Pack Hunting";

        /// <summary>
        /// Peak heights of the base leap, picked by GetApexHeight from the carnivore size;
        /// APEX_HEIGHT_SMALL also sets the straight rise and the jump height used in pack hunting.
        /// </summary>
        private const float APEX_HEIGHT_SMALL = 5f;
        private const float APEX_HEIGHT_MEDIUM = 9f;
        private const float APEX_HEIGHT_LARGE = 12f;

        /// <summary>
        /// Seconds to climb to the apex at speed multiplier 1; every use divides by the multiplier.
        /// </summary>
        private const float ASCENT_DURATION_SMALL = 0.3f;
        private const float ASCENT_DURATION_MEDIUM = 0.8f;
        private const float ASCENT_DURATION_LARGE = 1.3f;

        /// <summary>
        /// Seconds from the apex down to the stop point; medium and large drop faster than small
        /// even though they climb for longer.
        /// </summary>
        private const float DESCENT_DURATION_SMALL = 0.3f;
        private const float DESCENT_DURATION_MEDIUM = 0.2f;
        private const float DESCENT_DURATION_LARGE = 0.2f;
        /// <summary>
        /// Fixed pack-hunting timings for the main badge, used whatever its size.
        /// </summary>
        private const float ASCENT_DURATION_PACK_HUNTER = 0.5f;
        private const float DESCENT_DURATION_PACK_HUNTER = 0.4f;

        private const float PACK_HUNTER_RISE_UP_DURATION = 0.4f;

        /// <summary>
        /// Decoy badges are scaled to this fraction of the attacking badge's local scale at the
        /// moment they appear.
        /// </summary>
        private const float SCALE_FACTOR_PACK_HUNTING = 0.75f;

        /// <summary>
        /// Pause between the main pack hunter's rise and its arc; decoys wait three times this, and
        /// the claw retraction on the way back is delayed by it.
        /// </summary>
        private const float DECOY_BADGE_START_DELAY = 0.2f;
        /// <summary>
        /// How far below the merge point each decoy's path ends.
        /// </summary>
        private const float DECOY_MERGE_OFFSET = 0.75f;
        private const float SLASH_DURATION = 0.2f;

        /// <summary>
        /// Pitch in degrees the badge banks to during the descent.
        /// </summary>
        private const float SLASH_BANKING = -30f;
        /// <summary>
        /// Together with PACK_HUNTER_MAX_DISTANCE this sets the sideways flank to 20 / 32 = 0.625
        /// of the decoy path length, before the flanking curve scales it.
        /// </summary>
        private const float PACK_HUNTER_MAX_FLANK = 20f;
        private const float PACK_HUNTER_MAX_DISTANCE = 32f;
        /// <summary>
        /// Pack hunting plays only when the estimated decoy path from four units above the start is
        /// longer than this; see IsPackHuntingAnimation.
        /// </summary>
        private const float PACK_HUNTER_ACTIVATION_DISTANCE = 11f;

        /// <summary>
        /// Degrees the carnivore yaws each way while shaking off the horns.
        /// </summary>
        private const float CARNIVORE_HORNS_HEAD_SHAKE_EULERS = 30f;
        private const float HORNS_HEAD_SHAKE_DURATION = 0.5f;

        private const float PACK_HUNTING_DECOY_SPAWN_Y_OFFSET = 1f;
        /// <summary>
        /// Time for the base leap's first lift and turn, and for the claws to extend.
        /// </summary>
        private const float PREPARE_FOR_ATTACK_DURATION = 0.3f;

        /// <summary>
        /// Sideways distance the prey jitters during the horns shake.
        /// </summary>
        private const float OFFSET_FOR_HORNS_PREY_SHAKE = 0.35f;
        /// <summary>
        /// Distances along the attack direction from the prey: the prey backs off 10 units and 2
        /// up, then lunges to 2 units. The horns FX plays 1 unit toward the start point and 0.4 up.
        /// </summary>
        private const float HORNS_PULLBACK_POSITION_XZ_OFFSET = 10f;
        private const float HORNS_PULLBACK_POSITION_Y_OFFSET = 2f;
        private const float HORNS_ATTACK_POSITION_XZ_OFFSET = 2f;
        private const float HORNS_FX_POSITION_XZ_OFFSET = -1f;
        private const float HORNS_FX_POSITION_Y_OFFSET = 0.4f;

        /// <summary>
        /// Set while the approach is built and read by OnCarnivoreFeeding when its callback fires,
        /// so the feeding sound matches the approach that was chosen.
        /// </summary>
        private bool _isPackHunting = false;
        /// <summary>
        /// Prey hit since the last ResetCarnivorePreyList; Contains uses the list's default
        /// equality for ISpecies.
        /// </summary>
        private List<ISpecies> _speciesAttackedThisRound = new List<ISpecies>();

        /// <summary>
        /// The two callbacks inserted at time 0 fire as soon as the sequence starts, alongside the
        /// approach. Everything else runs in order: approach, hit sound, slash and any horns
        /// response, then a spin joined with the pips.
        /// </summary>
        public override Sequence PlayFeedingAnimation(FeedingAnimationInfo animationInfo, Vector3 startPos, float speedMultiplier)
        {
            // Cleared before ToFoodTween runs, because only the pack-hunting branch sets it; a
            // value left from an earlier attack would otherwise pick the wrong sound.
            _isPackHunting = false;
            // A repeat target speeds up every step below, since all of them divide their durations
            // by this multiplier.
            speedMultiplier = UpdatePreyListAndGetAdjustedSpeedMult(animationInfo.PreyBadge.Species, speedMultiplier);
            var sequence = DOTween.Sequence();
            sequence.Append(ToFoodTween(animationInfo, startPos, speedMultiplier));
            // Placed after the approach so the hit sound plays when the badge reaches its stop
            // point.
            sequence.AppendCallback(OnCarnivoreHit);
            sequence.Append(CarnivoreAttacks(animationInfo,startPos, speedMultiplier));
            sequence.Append(FeedSpin(0.3f, speedMultiplier, animationInfo));
            sequence.Join(FirePips(speedMultiplier, animationInfo, null, true));
            sequence.InsertCallback(0, OnCarnivoreFeeding);
            sequence.InsertCallback(0, OnSpeciesBeginAnimating); //We want this to happen ASAP, so
                                                                 //that the player can see that the
                                                                 //species are animating.
            sequence.AppendCallback(OnSpeciesFinishedAnimating);
            return sequence;
        }

        /// <summary>
        /// Records a prey the first time it is seen this round and returns the multiplier
        /// unchanged. Later attacks on the same prey return 1.5 times it, so at multiplier 2 a
        /// repeat runs at 3 and a 0.2 s slash takes about 0.067 s. The list only shrinks through
        /// ResetCarnivorePreyList.
        /// </summary>
        public float UpdatePreyListAndGetAdjustedSpeedMult(ISpecies prey, float speedMult)
        {
            if (!_speciesAttackedThisRound.Contains(prey))
            {
                _speciesAttackedThisRound.Add(prey);
                return speedMult;
            }
            else
            {
                return speedMult * 1.5f;
            }
        }

        protected override Sequence ToFoodTween(FeedingAnimationInfo animationInfo, Vector3 startPos, float speedMultiplier)
        {
            var feedingSequence = DOTween.Sequence();
            // This runs right away while the sequence is being built; the trail is only switched
            // on when playback reaches the callback below.
            Species.SpeciesGlow.PlayLandFX(GlowState.None); // turn off previous land fx before turning trail on
            feedingSequence.AppendCallback(() => SetCarnivoreTrail(true));
            feedingSequence.Append(GetCarnivoreSplineTween(animationInfo, startPos, speedMultiplier));
            return feedingSequence;
        }

        private void SetCarnivoreTrail(bool isEnabled)
        {
            Species.SpeciesGlow.UpdateTrail(isEnabled ? GlowState.Available : GlowState.None);
        }

        /// <summary>
        /// Picks the approach in priority order: pack hunting, then ambush, then the base leap.
        /// Losing population to horns rules out both special paths, and only the pack-hunting
        /// branch sets _isPackHunting.
        /// </summary>
        private Sequence GetCarnivoreSplineTween(FeedingAnimationInfo animationInfo, Vector3 startPos, float speedMultiplier)
        {
            if (IsPackHuntingAnimation(animationInfo, startPos) && !animationInfo.AttackerLostPopulationToHorns) 
            {
                _isPackHunting = true;
                return GetCarnivorePackHuntingSequence(animationInfo, startPos, speedMultiplier);
            } else if (Species.Species.HasTrait("Ambush") && !animationInfo.AttackerLostPopulationToHorns)
            {
                return GetCarnivoreAmbushSplineTween(animationInfo, startPos, speedMultiplier);

            } else 
            {
                return GetCarnivoreBaseSplineTween(animationInfo, startPos, speedMultiplier);
            }
        }

        /// <summary>
        /// Lifts the badge, turns it to face the target while the claws extend, arcs up to a
        /// size-dependent apex, then drops to a stop point short of the target while banking. For a
        /// medium carnivore (body size 4 or 5) at multiplier 2, the lift and the turn take 0.15 s
        /// each, the climb 0.4 s, the drop 0.1 s and the bank 0.05 s.
        /// </summary>
        private Sequence GetCarnivoreBaseSplineTween(FeedingAnimationInfo animationInfo, Vector3 startPos, float speedMultiplier)
        {
            var sequence = DOTween.Sequence();
            CarnivoreSize size = GetCarnivoreSize();

            var badgeTransform = Species.SpeciesAnimator.GetTransform();
            Vector3 unit = GetUnit(startPos, animationInfo.Destination);

            Vector3 stopPointOffset;
            if (animationInfo.AttackerLostPopulationToHorns)
            {
                stopPointOffset = new Vector3(unit.x * CARNIVORE_STOP_POINT_OFFSET_HORNS.z, CARNIVORE_STOP_POINT_OFFSET_HORNS.y, unit.z * CARNIVORE_STOP_POINT_OFFSET_HORNS.z);
            }
            else 
            {
                stopPointOffset = new Vector3(unit.x * CARNIVORE_STOP_POINT_OFFSET.z, CARNIVORE_STOP_POINT_OFFSET.y, unit.z * CARNIVORE_STOP_POINT_OFFSET.z);
            }
            // The stop point is written back into animationInfo.Destination, so the apex and the
            // final move below use the pulled-back point rather than the prey's position.
            animationInfo.Destination += stopPointOffset;

            Vector3 rotateValues = Quaternion.LookRotation(unit).eulerAngles;

            float duration = PREPARE_FOR_ATTACK_DURATION / speedMultiplier;
            // The lift is 2 units, or 1 for an intelligent attack on the local player's container
            // by a badge flagged ready, which AdjustCarnivoreHeightForIntelligence sets when it
            // raises the badge by one unit.
            float addedHeight = 2f;

            if (animationInfo.WasAnIntelligentAttack && Species.BadgeContainer.IsLocalPlayerContainer() && Species.IsReadyForIntelligentAttack)
            {
                addedHeight -= 1;
            }

            // The target height is measured from startPos, not from the badge's current height.
            sequence.Append(badgeTransform.DOMoveY(startPos.y + addedHeight, duration));
            sequence.Append(badgeTransform.DORotate(rotateValues, duration).SetEase(Ease.Linear));
            sequence.Join(Species.SpeciesClaws.OnTweenClawsRetractedToFull(duration));

            Vector3 centerPoint = CalculateCenterPoint(startPos, animationInfo.Destination, GetApexHeight(size));
            sequence.Append(badgeTransform.DOMove(centerPoint, GetAscentDuration(size) / speedMultiplier).SetEase(Ease.Linear));
            // OutQuad starts the drop fast and eases it into the stop point.
            sequence.Append(badgeTransform.DOMove(animationInfo.Destination, (GetDescentDuration(size)) / speedMultiplier).SetEase(Ease.OutQuad));
            // The bank is joined to the drop but lasts only half as long, so the badge holds the
            // banked pitch for the second half.
            sequence.Join(badgeTransform.DORotate(new Vector3(SLASH_BANKING, rotateValues.y, rotateValues.z), GetDescentDuration(size) / 2 / speedMultiplier).SetEase(Ease.Linear));

            return sequence;
        }

        /// <summary>
        /// Builds the prey's counterattack when the attacker lost population to horns and returns
        /// null otherwise, which CarnivoreAttacks checks for. The prey turns back along the attack
        /// line, backs off and lunges, and a callback starts its shake. The carnivore then yaws
        /// both ways while its claws retract. With duration 1 and multiplier 1, the turn takes 0.5
        /// s and each move about 0.286 s.
        /// </summary>
        private Sequence GetHornsSequence(FeedingAnimationInfo animationInfo, float duration, Vector3 unit, Vector3 midPoint, float speedMultiplier)
        {
            var hornsSequence = DOTween.Sequence();
            float adjustedDuration = duration / speedMultiplier;
            var carnivoreBadgeTransform = Species.SpeciesAnimator.GetTransform();

            if (animationInfo.AttackerLostPopulationToHorns)
            {
                var preySpeciesTransform = animationInfo.PreyBadge.SpeciesAnimator.GetTransform();
                //Rotations
                Vector3 unitFlipped = Quaternion.LookRotation(-unit).eulerAngles;
                Vector3 unitOriginal = Quaternion.LookRotation(unit).eulerAngles;
                Vector3 unitHorizontal = new Vector3(0, unitFlipped.y, 0);

                // Animation positions
                Vector3 hornsPullbackPosition = preySpeciesTransform.position + GetOffsetForHornsAtDistance(HORNS_PULLBACK_POSITION_XZ_OFFSET, unit) + new Vector3(0f, HORNS_PULLBACK_POSITION_Y_OFFSET, 0f);

                Vector3 hornsAttackPosition = preySpeciesTransform.position + GetOffsetForHornsAtDistance(HORNS_ATTACK_POSITION_XZ_OFFSET, unit);
                Vector3 hornsFXPosition = preySpeciesTransform.position + GetOffsetForHornsAtDistance(HORNS_FX_POSITION_XZ_OFFSET, unit) + new Vector3(0f, HORNS_FX_POSITION_Y_OFFSET, 0f);
                // The FX sequence opens the horns sequence, and the turn and the back-off are
                // joined to it.
                hornsSequence.Append(animationInfo.PreyBadge.SpeciesGlow.PlayHornsAttackFXSequence(hornsFXPosition, unitHorizontal, speedMultiplier, 0.25f));

                // Pull back
                hornsSequence.Join(preySpeciesTransform.DORotate(unitHorizontal, adjustedDuration / 2, RotateMode.Fast));                     // turn to face carnivore
                hornsSequence.Join(preySpeciesTransform.DOMove(hornsPullbackPosition, adjustedDuration / 3.5f));      // move backwards
                hornsSequence.Append(preySpeciesTransform.DOMove(hornsAttackPosition, adjustedDuration / 3.5f));      // launch forward

                //Shake
                float shakeTime = HORNS_HEAD_SHAKE_DURATION / speedMultiplier;
                // Run as a callback so GetHornsShake reads the prey's position after the lunge, at
                // hornsAttackPosition.
                hornsSequence.AppendCallback(() => { GetHornsShake(preySpeciesTransform, shakeTime, unit, preySpeciesTransform.position); });

                // After the shaking is done, shake the tusks away like a boss
                hornsSequence.Append(carnivoreBadgeTransform.DORotate(new Vector3(0f, unitOriginal.y + CARNIVORE_HORNS_HEAD_SHAKE_EULERS, unitOriginal.z), shakeTime / 8f, RotateMode.Fast).SetLoops(2, LoopType.Yoyo));
                // The claws retract here, which is why ReturnSequence skips its own retraction for
                // horns losses.
                hornsSequence.Join(Species.SpeciesClaws.OnTweenClawsFullToRetracted(shakeTime / 2));
                hornsSequence.Append(carnivoreBadgeTransform.DORotate(new Vector3(0f, unitOriginal.y - CARNIVORE_HORNS_HEAD_SHAKE_EULERS, unitOriginal.z), shakeTime / 8f, RotateMode.Fast).SetLoops(2, LoopType.Yoyo));

                return hornsSequence;
            }

            return null;
        }

        /// <summary>
        /// Creates a shake effect using DoTween to animate our prey being hit.
        /// </summary>
        /// <param name="preySpeciesTransform">The transform of the species being attacked</param>
        /// <param name="adjustedDuration">The duration that animation should last</param>
        /// <param name="unit">Our unit vector between the two points</param>
        private void GetHornsShake(Transform preySpeciesTransform, float adjustedDuration, Vector3 unit, Vector3 preySpeciesOriginalPos)
        {
            // Jitters the prey across the attack line with four yoyo moves of adjustedDuration /
            // 16 per leg, then, after a half-duration delay, resets its rotation and slides it
            // back. This sequence is not returned or appended, so its length does not count toward
            // the horns sequence.
            var preySpeciesShakeSequence = DOTween.Sequence();

            Vector3 normal = GetNormal(unit);
            // hornOffset lies across the attack line: 0.35 times the x and z of the normal.
            Vector3 hornOffset = GetOffsetForHornsAtDistance(OFFSET_FOR_HORNS_PREY_SHAKE, normal);

            //Start shaking
            Vector3 preySpeciesPos1 = preySpeciesTransform.position - hornOffset;
            Vector3 preySpeciesPos2 = preySpeciesTransform.position + hornOffset;

            preySpeciesShakeSequence.Append(preySpeciesTransform.DOMove(preySpeciesPos1, adjustedDuration / 16).SetLoops(2, LoopType.Yoyo));
            preySpeciesShakeSequence.Append(preySpeciesTransform.DOMove(preySpeciesPos2, adjustedDuration / 16).SetLoops(2, LoopType.Yoyo));
            preySpeciesShakeSequence.Append(preySpeciesTransform.DOMove(preySpeciesPos1, adjustedDuration / 16).SetLoops(2, LoopType.Yoyo));
            preySpeciesShakeSequence.Append(preySpeciesTransform.DOMove(preySpeciesPos2, adjustedDuration / 16).SetLoops(2, LoopType.Yoyo));

            preySpeciesShakeSequence.Append(preySpeciesTransform.DORotate(Vector3.zero, adjustedDuration, RotateMode.Fast).SetDelay(adjustedDuration / 2));
            // preySpeciesOriginalPos is the lunge position, 2 × unit in x and z from where the
            // prey stood when the horns sequence was built. Subtracting the same offset returns
            // the prey to that spot, and since the lunge kept its height, y matches too.
            preySpeciesShakeSequence.Join(preySpeciesTransform.DOMove(preySpeciesOriginalPos - GetOffsetForHornsAtDistance(HORNS_ATTACK_POSITION_XZ_OFFSET, unit), adjustedDuration).SetDelay(adjustedDuration / 2));
        }

        /// <summary>
        /// Scales only the horizontal part of a direction and drops its y, so offsets built here
        /// never change height.
        /// </summary>
        private Vector3 GetOffsetForHornsAtDistance(float factor, Vector3 unit) {
            return new Vector3(unit.x * factor, 0f, unit.z * factor);
        }

        /// <summary>
        /// Moves the destination to the same stop point as the base leap, appends the main badge's
        /// flight and sets up two decoys. The decoy sequences are not appended here, so the
        /// returned sequence's length covers only the main badge.
        /// </summary>
        private Sequence GetCarnivorePackHuntingSequence(FeedingAnimationInfo animationInfo, Vector3 startPos, float speedMultiplier)
        {        
            var packHuntingSequence = DOTween.Sequence();

            Vector3 unit = GetUnit(startPos, animationInfo.Destination);
            Vector3 normal = GetNormal(unit);

            // This is just the stop point for the main badge. We want decoys to reach theirs first where possible.
            var packHuntingHeightOffset = new Vector3(unit.x * CARNIVORE_STOP_POINT_OFFSET.z, CARNIVORE_STOP_POINT_OFFSET.y, unit.z * CARNIVORE_STOP_POINT_OFFSET.z);
            animationInfo.Destination += packHuntingHeightOffset;

            //Main badge trail
            packHuntingSequence.Append(GetPackHuntingSequenceForBadge(startPos, animationInfo.Destination, unit, normal, speedMultiplier, 1));

            //Decoys
            const int startingIndexForDecoys = 0;
            const int increment = 2;
            // Runs for i = 0 and i = 2, giving two decoys; index 0 flanks to one side and any
            // other index to the other.
            for (int i = startingIndexForDecoys; i < (startingIndexForDecoys + 2 * increment); i += increment)
            {
                var carnivoreTransform = Species.SpeciesAnimator.GetTransform();
                GetPackHuntingSequenceForDecoyBadge(startPos, animationInfo, carnivoreTransform, unit, normal, speedMultiplier, i);                
            }            
            return packHuntingSequence;
        }

        /// <summary>
        /// Moves the main badge straight up 5 units while it turns and its claws extend, pauses,
        /// then curves to the apex and down to the stop point while banking. At multiplier 1 this
        /// takes 0.4 + 0.2 + 0.5 + 0.4 = 1.5 s, and the 0.3 s claw tween fits inside the first 0.4
        /// s step.
        /// </summary>
        private Sequence GetPackHuntingSequenceForBadge(Vector3 startPos, Vector3 destination, Vector3 unit, Vector3 normal, float speedMultiplier, int i)
        {
            var partySequence = DOTween.Sequence();
            Transform badgeTransform = Species.SpeciesAnimator.GetTransform();

            // Provide a more directly "skyward" path to the center point and then provide slash
            var centerPoint = CalculateCenterPoint(startPos, destination, APEX_HEIGHT_SMALL);
            var intermediatePoint1 = startPos + APEX_HEIGHT_SMALL * Vector3.up;
            Vector3[] pathToIntermediatePoint1 = {
                startPos,
                intermediatePoint1
            };

            Vector3[] pathToCenterPoint = {
                intermediatePoint1,
                centerPoint
            };

            Vector3 rotateValues = Quaternion.LookRotation(unit).eulerAngles;
            float duration = PACK_HUNTER_RISE_UP_DURATION / speedMultiplier;

            partySequence.Append(badgeTransform.DORotate(rotateValues, duration).SetEase(Ease.Linear));
            // Each DOPath uses two waypoints with Catmull-Rom smoothing and a path resolution of
            // 10.
            partySequence.Join(badgeTransform.DOPath(pathToIntermediatePoint1, duration, PathType.CatmullRom, PathMode.Full3D, 10).SetEase(Ease.Linear));
            partySequence.Join(Species.SpeciesClaws.OnTweenClawsRetractedToFull(PREPARE_FOR_ATTACK_DURATION / speedMultiplier));

            partySequence.AppendInterval(DECOY_BADGE_START_DELAY / speedMultiplier);

            partySequence.Append(badgeTransform.DOPath(pathToCenterPoint, ASCENT_DURATION_PACK_HUNTER / speedMultiplier, PathType.CatmullRom, PathMode.Full3D, 10).SetEase(Ease.Linear)); // rise to the apex
            Vector3[] pathToDestination = {
                centerPoint,
                destination
            };
            partySequence.Append(badgeTransform.DOPath(pathToDestination, DESCENT_DURATION_PACK_HUNTER / speedMultiplier, PathType.CatmullRom, PathMode.Full3D, 10).SetEase(Ease.Linear));
            partySequence.Join(badgeTransform.DORotate(new Vector3(SLASH_BANKING, rotateValues.y, rotateValues.z), DESCENT_DURATION_PACK_HUNTER / speedMultiplier).SetEase(Ease.Linear));

            return partySequence;
        }

        /// <summary>
        /// Takes a badge from the container's pool, initializes it as the same species with this
        /// container's avatar settings, and places it one unit above the attacker;
        /// EnableHenchmenSpecies activates it later.
        /// </summary>
        private PSSpecies SetupHenchmenSpecies(float speedMultiplier)
        {
            PSSpecies decoySpecies = Species.BadgeContainer.BadgePool.GetSpeciesFromPool();            
            decoySpecies.Initialize(Species.Species, Species.BadgeContainer.AvatarIndex, Species.BadgeContainer.AvatarColorIndex, Species.BadgeContainer);                       
            
            // disable animator so that we don't have several animators dictating position
            decoySpecies.SpeciesAnimator.ObjectAnimator.enabled = false;            
            decoySpecies.GetTransform().position = Species.GetTransform().position + new Vector3(0, PACK_HUNTING_DECOY_SPAWN_Y_OFFSET, 0);
            
            // copy the traits of the attacking species
            for(int i = 0; i < 3; i++)
            {
                decoySpecies.Traits[i].SetTraitType(Species.Traits[i].TraitType, Species.BadgeContainer.PlayerPosInPlaySpace);
            }        
            // override texture to carnivore as not all badges are carnivores.
            if (decoySpecies.HasTrait("Carnivore"))
            {
                decoySpecies.SpeciesView.SetCarnivoreTexture(true);
            }
            return decoySpecies;
        }

        /// <summary>
        /// Sets up one decoy. At multiplier 1 it waits 0.6 s, appears, and turns to face the target
        /// in 0.2 s while flying an 11-point flanking path for 1.1 s. Over the second half of the
        /// flight it yaws 90 degrees to its side, then goes back to the pool. The sequence is not
        /// handed back to the caller.
        /// </summary>
        private void GetPackHuntingSequenceForDecoyBadge(Vector3 startPos, FeedingAnimationInfo animationInfo, Transform carnivoreTransform, Vector3 unit, Vector3 normal, float speedMultiplier, int i)
        {                                        
            var henchmenSequence = DOTween.Sequence();                        
            
            // The decoy is taken from the pool as soon as the sequence is built, not when it
            // appears.
            PSSpecies decoySpecies = SetupHenchmenSpecies(speedMultiplier);

            // wait to start to make it look like the decoy comes off of the badge            
            henchmenSequence.AppendInterval(DECOY_BADGE_START_DELAY*3 / speedMultiplier);
            henchmenSequence.AppendCallback(() => { EnableHenchmenSpecies(decoySpecies); });

            var decoyTransform = decoySpecies.SpeciesAnimator.GetTransform();

            // We want them to approach simultaneously, so find where the two will meet first.                        
            Vector3 potentialDestination = animationInfo.Destination + GetOffsetForSlash(unit) + unit * 1f;
            // The flanking path starts at this point, four units above the attack's start.
            Vector3 center = startPos + 4f * Vector3.up;
            Vector3 destination = potentialDestination - DECOY_MERGE_OFFSET * Vector3.up;

            // Provide a flanking path            
            Vector3[] pathToDestination = GetPathForDecoy(i, center, destination);
            
            // Index 10 is the last of the 11 points from GetPathForDecoy, so these sizes depend on
            // that count: the first two points, then the remaining nine.
            Vector3[] pathToCenterPoint = new Vector3[2];
            Vector3[] pathToDestinationCut = new Vector3[9];
            // split the path into two separate paths as we need to rotate between the two.
            for (int j = 0; j < pathToCenterPoint.Length; j++)
            {
                pathToCenterPoint[j] = pathToDestination[j];
            }

            for (int j = 0; j < 9; j++)
            {
                pathToDestinationCut[j] = pathToDestination[j + 2];
            }

            // Slash first
            Vector3 rotateValues = Quaternion.LookRotation(unit).eulerAngles;
            // A fixed 1.1 s at multiplier 1, whatever the carnivore's size.
            float duration = 1.1f / speedMultiplier;

            henchmenSequence.Append(decoyTransform.DORotate(rotateValues, 0.2f / speedMultiplier).SetEase(Ease.Linear));
            henchmenSequence.Join(decoyTransform.DOPath(pathToDestination, duration, PathType.CatmullRom, PathMode.Full3D, 10).SetEase(Ease.Linear)); // rise to the apex            
            // Index 0 yaws 90 degrees one way and the other decoy 90 degrees the other way,
            // starting halfway through the flight and ending with it.
            henchmenSequence.Join(decoyTransform.DORotate(new Vector3(rotateValues.x, i==0 ? rotateValues.y-90 : rotateValues.y+90, rotateValues.z), duration/2).SetDelay(duration/2));

            // After completeing thier job delete them
            henchmenSequence.AppendCallback(() => { DeleteHenchmenSpecies(decoySpecies); });
        }

        /// <summary>
        /// Samples the flight at t = 0, 0.1, ... 1.0 into 11 points. At t = 0 the point is startPos
        /// plus whatever the curves give at 0; at t = 1 it is destination plus the curve values at
        /// 1.
        /// </summary>
        private Vector3[] GetPathForDecoy(int index, Vector3 startPos, Vector3 destination)
        {
            Vector3 normal = GetNormal(GetUnit(startPos, destination));            
            Vector3 diff = destination - startPos;
            Vector3[] path = new Vector3[11];
            float incr = 0.1f;
            for (int i = 0; i < 11; i++)
            {
                float t = i * incr;
                path[i] = startPos + GetOffsetForDecoy(diff, normal, Vector3.Distance(destination, startPos), t, index == 0);
            }
            return path;
        }

        /// <summary>
        /// Blends a straight line with a sideways flank and a jump. For a 16-unit path the flank
        /// amplitude is 16 × 20 / 32 = 10, negated for index 0, then scaled by FlankingCurve(t);
        /// the jump is 5 × JumpCurve(t). At t = 0.5 the straight part is half of diff.
        /// </summary>
        private Vector3 GetOffsetForDecoy(Vector3 diff, Vector3 normal, float distance, float t, bool useNegativeMultiplier)
        {
            float offsetDistance = distance * PACK_HUNTER_MAX_FLANK / PACK_HUNTER_MAX_DISTANCE;
            if (useNegativeMultiplier)
            {
                offsetDistance = offsetDistance * -1;
            }
            var flankingOffset = normal * (offsetDistance * Species.SpeciesAnimator.FlankingCurve.Evaluate(t));
            var jumpOffset = Vector3.up * APEX_HEIGHT_SMALL * Species.SpeciesAnimator.JumpCurve.Evaluate(t);
            return diff * t + flankingOffset + jumpOffset;
        }

        /// <summary>
        /// Scales the decoy to 0.75 of the attacker's scale at the moment it appears, shows it, and
        /// snaps its claws to retracted.
        /// </summary>
        private void EnableHenchmenSpecies(PSSpecies henchmen){         
            henchmen.transform.localScale = SCALE_FACTOR_PACK_HUNTING * Species.GetTransform().localScale;
            henchmen.gameObject.SetActive(true);
            henchmen.SpeciesAnimator.SetClawsToRetracted();
        }

        /// <summary>
        /// Returns the decoy to the same container pool SetupHenchmenSpecies took it from.
        /// </summary>
        private void DeleteHenchmenSpecies(PSSpecies species)
        {
            Species.BadgeContainer.BadgePool.AddSpeciesToPool(species); // release it back to the pool
        }

        /// <summary>
        /// Reached only for Ambush carnivores that are not pack hunting and did not lose population
        /// to horns.
        /// </summary>
        private Sequence GetCarnivoreAmbushSplineTween(FeedingAnimationInfo animationInfo, Vector3 startPos, float speedMultiplier)
        {
            // For now simply play the base badge animation
            return GetCarnivoreBaseSplineTween(animationInfo, startPos, speedMultiplier);
        }

        /// <summary>
        /// Runs the base return tween and retracts the claws over 0.3 s, starting 0.2 s in at
        /// multiplier 1, unless the horns sequence already retracted them. It then switches off the
        /// trail and the prey's land FX once both have finished.
        /// </summary>
        protected override Sequence ReturnSequence(FeedingAnimationInfo animationInfo,float speedMultiplier)
        {                                    
            var befeastingSequence = DOTween.Sequence();
            
            befeastingSequence.Append(GetReturnTween(animationInfo.Destination, speedMultiplier));
            
            if(!animationInfo.AttackerLostPopulationToHorns)
            {
                befeastingSequence.Join(Species.SpeciesClaws.OnTweenClawsFullToRetracted(PREPARE_FOR_ATTACK_DURATION/speedMultiplier).SetDelay(DECOY_BADGE_START_DELAY/speedMultiplier));
            }

            befeastingSequence.AppendCallback(() => { DisableCarnivoreAttackFX(animationInfo);});

            return befeastingSequence;
        }

        /// <summary>
        /// Undoes the trail from ToFoodTween and the prey's land FX from CarnivoreAttackFX.
        /// </summary>
        private void DisableCarnivoreAttackFX(FeedingAnimationInfo animationInfo)
        {
            SetCarnivoreTrail(false);
            animationInfo.PreyBadge.SpeciesGlow.PlayLandFX(GlowState.None); // turn off response
        }

        /// <summary>
        /// Appends the slash, then the horns response when the attacker lost population to horns.
        /// clawPosition is animationInfo.Destination as it stands when this method runs.
        /// </summary>
        private Sequence CarnivoreAttacks(FeedingAnimationInfo animationInfo, Vector3 startPos, float speedMultiplier)
        {
            var carnivoreAttackSequence = DOTween.Sequence();

            Vector3 clawPosition = animationInfo.Destination; 
            Vector3 unit = GetUnit(startPos, animationInfo.Destination);
            Vector3 rotateValues = Quaternion.LookRotation(unit).eulerAngles;

            carnivoreAttackSequence.Append(CarnivoreSlash(animationInfo, clawPosition, speedMultiplier));

            if (animationInfo.AttackerLostPopulationToHorns)
            {
                var hornsSequence = GetHornsSequence(animationInfo, 1f, unit, clawPosition, speedMultiplier);
                if (hornsSequence != null)
                {
                    carnivoreAttackSequence.Append(hornsSequence);
                }
            }
            return carnivoreAttackSequence;
        }

        private void CameraShake()
        {
            Camera.main.DOShakePosition(SLASH_DURATION, 3f, 10, 90f, true);   
        }

        /// <summary>
        /// Dives from the stop point to the slash point while levelling its pitch over the second
        /// half of that move, fires the hit FX, then moves to the post-slash point. For direction
        /// (1,0,0) and point P, the badge goes to P + (2, -1.5, 0) and then to P + (0, -1.5, 0),
        /// each in 0.2 s at multiplier 1.
        /// </summary>
        private Sequence CarnivoreSlash(FeedingAnimationInfo animationInfo, Vector3 point, float speedMultiplier)
        {
            var slashSequence = DOTween.Sequence();
            
            // transform.position is read while the sequence is built, before any of the approach
            // tweens have played.
            var rotateValues = Quaternion.LookRotation(GetUnit(transform.position, animationInfo.Destination)).eulerAngles;

            var clawToPoint = SLASH_DURATION/speedMultiplier; // slash

            slashSequence.Append(transform.DOMove(point + GetOffsetForSlash(GetUnit(transform.position, animationInfo.Destination)), clawToPoint));
            slashSequence.Join(transform.DORotate(new Vector3(0, rotateValues.y, rotateValues.z), clawToPoint/2).SetDelay(clawToPoint/2));
            slashSequence.AppendCallback(()=>{CarnivoreAttackFX(animationInfo);});

            Vector3 destinationPoint = point + GetOffsetPostSlash();
            slashSequence.Append(transform.DOMove(destinationPoint, clawToPoint));

            return slashSequence;
        }

        /// <summary>
        /// Reverses half the stop-point pull-back and removes the stop height, giving (2 × unit.x,
        /// -1.5, 2 × unit.z).
        /// </summary>
        private Vector3 GetOffsetForSlash(Vector3 unit)
        {
            return new Vector3(-unit.x * (CARNIVORE_STOP_POINT_OFFSET.z / 2),
                                -CARNIVORE_STOP_POINT_OFFSET.y,
                                -unit.z * (CARNIVORE_STOP_POINT_OFFSET.z / 2));
        }

        private Vector3 GetOffsetPostSlash()
        {
            return new Vector3(0f,
                                -CARNIVORE_STOP_POINT_OFFSET.y,
                                0f);
        }

        /// <summary>
        /// Starts the prey's thrash FX only for ordinary attacks; in a horns loss the prey plays
        /// its own FX in GetHornsSequence. The claw FX plays in both cases.
        /// </summary>
        private void CarnivoreAttackFX(FeedingAnimationInfo animationInfo)
        {
            // For special animations, we don't want the species to start thrashing around until it's time for the prey to drop
            if (animationInfo.PreyBadge != null && !animationInfo.AttackerLostPopulationToHorns)
            {
                animationInfo.PreyBadge.SpeciesGlow.PlayLandFX(GlowState.Available);    
            }
            animationInfo.PreyBadge.SpeciesGlow.PlayClawFX();                      
        }

        /// <summary>
        /// Call between rounds so the first attack on each prey in the next round runs at normal
        /// speed.
        /// </summary>
        public void ResetCarnivorePreyList()
        {
            _speciesAttackedThisRound.Clear();
        }

        /// <summary>
        /// Flags the badge for an intelligent attack and moves it up or down one unit from its
        /// current height, over 0.5 s divided by the platform's animation speed. The move is
        /// relative, so two calls with true raise the badge two units.
        /// </summary>
        public void AdjustCarnivoreHeightForIntelligence(bool raise)
        {
            Species.IsReadyForIntelligentAttack = raise;

            var carnivoreBadgeTransform = Species.SpeciesAnimator.GetTransform();
            float heightOffset = 1;
            var normalizedHeightOffset = raise ? heightOffset : -heightOffset;   
            carnivoreBadgeTransform.DOMoveY(carnivoreBadgeTransform.position.y + normalizedHeightOffset, HORNS_HEAD_SHAKE_DURATION/PlatformManager.Instance.AnimationSpeed);
        }

        #region Audio Event Functions
        /// <summary>
        /// Plays this species feeding audio effect 
        /// </summary>
        public void OnCarnivoreFeeding()
        {            
            // Pick Feeding sound based on unit length
            if (_isPackHunting){
                // Pack hunting uses one shared sound and skips the size-based choice.
                MasterAudio.PlaySoundAndForget(SFX_FEEDING_PACKHUNTING);
                return;
            }           
            // Sizes come from GetCarnivoreSize, so body sizes outside 2 to 6 play the small sound.
            switch (GetCarnivoreSize())
            {
                case CarnivoreSize.Large:                 
                    MasterAudio.PlaySoundAndForget(SFX_FEEDING_CARNIVORE_LARGE);                    
                    break;
                case CarnivoreSize.Medium:                 
                    MasterAudio.PlaySoundAndForget(SFX_FEEDING_CARNIVORE_MEDIUM);                                        
                    break;
                case CarnivoreSize.Small: 
                    MasterAudio.PlaySoundAndForget(SFX_FEEDING_CARNIVORE_SMALL);                    
                break;
            }
        }

        /// <summary>
        /// Plays this species hit audio effect 
        /// </summary>
        public void OnCarnivoreHit()
        {            
            MasterAudio.PlaySoundAndForget(SFX_FEEDING_CARNIVORE_HIT);                                            
        }
        #endregion

        /// <summary>
        /// Repeats the decoy destination math from GetPackHuntingSequenceForDecoyBadge on a local
        /// copy, leaving animationInfo unchanged. Example: start (0,0,0), destination (20,0,0) and
        /// direction (1,0,0) give a decoy end of (19, -0.75, 0) and a start of (0, 4, 0), about
        /// 19.6 apart. That is over 11, so a PackHunting species with population above 1 would pack
        /// hunt.
        /// </summary>
        private bool IsPackHuntingAnimation(FeedingAnimationInfo animationInfo, Vector3 startPos){
            
            Vector3 unit = GetUnit(startPos, animationInfo.Destination);
            var packHuntingHeightOffset = new Vector3(unit.x * CARNIVORE_STOP_POINT_OFFSET.z, CARNIVORE_STOP_POINT_OFFSET.y, unit.z * CARNIVORE_STOP_POINT_OFFSET.z);
            Vector3 destination = animationInfo.Destination + packHuntingHeightOffset + GetOffsetForSlash(unit) + unit * 1f;
            Vector3 center = startPos + 4f * Vector3.up;
            Vector3 packHuntingDestination = destination - DECOY_MERGE_OFFSET * Vector3.up;
            float dist = Vector3.Distance(center, packHuntingDestination);

            if (Species.Species.Population > 1 && Species.HasTrait("PackHunting") && dist > PACK_HUNTER_ACTIVATION_DISTANCE) {
                return true;
            }
            return false;
        }

        private enum CarnivoreSize
        {
            Small,
            Medium,
            Large,
        }

        /// <summary>
        /// Body sizes 2 and 3 are small, 4 and 5 medium, 6 large, and any other value falls back to
        /// small.
        /// </summary>
        private CarnivoreSize GetCarnivoreSize()
        {
            switch (Species.Species.BodySize)
            {
                case 2:
                case 3:
                    return CarnivoreSize.Small;
                case 4:
                case 5:
                    return CarnivoreSize.Medium;
                case 6:
                    return CarnivoreSize.Large;
                default:
                    return CarnivoreSize.Small;
            }
        }

        #region Animation
        /// <summary>
        /// This and the two duration lookups below fall back to the small value for any size they
        /// do not list.
        /// </summary>
        private float GetApexHeight(CarnivoreSize size)
        {
            switch (size)
            {
                case CarnivoreSize.Small:
                    return APEX_HEIGHT_SMALL;
                case CarnivoreSize.Medium:
                    return APEX_HEIGHT_MEDIUM;
                case CarnivoreSize.Large:
                    return APEX_HEIGHT_LARGE;
                default:
                    return APEX_HEIGHT_SMALL;
            }
        }

        private float GetAscentDuration(CarnivoreSize size)
        {
            switch (size)
            {
                case CarnivoreSize.Small:
                    return ASCENT_DURATION_SMALL;
                case CarnivoreSize.Medium:
                    return ASCENT_DURATION_MEDIUM;
                case CarnivoreSize.Large:
                    return ASCENT_DURATION_LARGE;
                default:
                    return ASCENT_DURATION_SMALL;
            }
        }

        private float GetDescentDuration(CarnivoreSize size)
        {
            switch (size)
            {
                case CarnivoreSize.Small:
                    return DESCENT_DURATION_SMALL;
                case CarnivoreSize.Medium:
                    return DESCENT_DURATION_MEDIUM;
                case CarnivoreSize.Large:
                    return DESCENT_DURATION_LARGE;
                default:
                    return DESCENT_DURATION_SMALL;
            }
        }
        #endregion
    }
}
