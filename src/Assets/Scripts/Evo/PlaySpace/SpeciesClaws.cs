/*
 * Builds DOTween sequences that move five claw transforms between a retracted and a full pose, via
 * a shared intermediate pose, and forwards a retraction-complete notice to the species animator.
 * Each tween method first disables the species' ClawsAnimator so the tweens alone drive the
 * transforms, then returns the sequence to the caller. ClawTransforms must hold at least five
 * entries, in the order given by the per-claw constants below.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace Evo.PlaySpace
{
    public class SpeciesClaws : MonoBehaviour
    {
        /// <summary>
        /// Its SpeciesAnimator supplies both the ClawsAnimator these tweens disable and the
        /// retraction-complete handler.
        /// </summary>
        public PSSpecies PSSpecies;
        public List<Transform> ClawTransforms;
        
        // Claw 1 - Right side - #1
        private const float CLAW_1_Y_ROTATION_INTERMEDIATE_VALUE = 3.89f;
        /// <summary>
        /// Claws 1, 2, 4 and 5 only rotate about local Y, while claw 3 only slides along local Z.
        /// </summary>
        private const float CLAW_1_Y_ROTATION_FINAL_VALUE = -14.55f;
        
        // Claw 2 - Right side - #2
        private const float CLAW_2_Y_ROTATION_INTERMEDIATE_VALUE = 1.235f;
        private const float CLAW_2_Y_ROTATION_FINAL_VALUE = -7.923f;
        
        // Claw 3 - Right side - #3
        private const float CLAW_3_Z_POSITION_INTERMEDIATE_VALUE = 3.332f;
        private const float CLAW_3_Z_POSITION_RETRACTED_VALUE = 2.375f;
        private const float CLAW_3_Z_POSITION_FULL_VALUE = 3.244f;
        
        // Claw 4 - Left side - #1
        private const float CLAW_4_Y_ROTATION_INTERMEDIATE_VALUE = -2.248f;
        private const float CLAW_4_Y_ROTATION_FINAL_VALUE = 9.257f;
        
        // Claw 5 - Left side - #2
        private const float CLAW_5_Y_ROTATION_INTERMEDIATE_VALUE = -3.182f;
        private const float CLAW_5_Y_ROTATION_FINAL_VALUE = 14.54f;
        
        /// <summary>
        /// Scales the full-to-retracted duration, so that motion runs faster than the time
        /// requested.
        /// </summary>
        private const float CLAWS_FULL_RETRACTED_SPEED_MULT = 0.75f;
        
        public void OnClawsRetractedToNoneComplete()
        {
            // Forwards the notice unchanged to the species animator.
            PSSpecies.SpeciesAnimator.OnClawsRetractedToNoneComplete();
        }

        public Sequence OnTweenClawsFullToRetracted(float totalTime)
        {
            // Done before building the tweens so the Animator does not write over the transforms
            // they move.
            PSSpecies.SpeciesAnimator.ClawsAnimator.enabled = false;
            
            Sequence mySequence = DOTween.Sequence();
                
            totalTime *= CLAWS_FULL_RETRACTED_SPEED_MULT;

            // Gives a quarter of the scaled time to reaching the intermediate pose and the rest to
            // the final one; with totalTime 2, the scaled 1.5 splits into 0.375 and 1.125.
            float firstHalfTime = totalTime / 4;
            float lastHalfTime = totalTime - firstHalfTime;
                    
            // Append starts a new step after the previous one ends, and each Join runs alongside
            // that step, so all five claws move together.
            mySequence.Append( ClawTransforms[ 0 ].DOLocalRotate(new Vector3(0f, CLAW_1_Y_ROTATION_INTERMEDIATE_VALUE,0f), firstHalfTime) );
            mySequence.Join( ClawTransforms[ 1 ].DOLocalRotate(new Vector3(0f, CLAW_2_Y_ROTATION_INTERMEDIATE_VALUE,0f), firstHalfTime) );
            mySequence.Join( ClawTransforms[ 2 ].DOLocalMoveZ(CLAW_3_Z_POSITION_INTERMEDIATE_VALUE, firstHalfTime ) );
            mySequence.Join( ClawTransforms[ 3 ].DOLocalRotate(new Vector3(0f, CLAW_4_Y_ROTATION_INTERMEDIATE_VALUE,0f), firstHalfTime) );
            mySequence.Join( ClawTransforms[ 4 ].DOLocalRotate(new Vector3(0f, CLAW_5_Y_ROTATION_INTERMEDIATE_VALUE,0f), firstHalfTime) );

            // This second step starts only once the intermediate pose is reached.
            mySequence.Append( ClawTransforms[ 0 ].DOLocalRotate(new Vector3(0f, CLAW_1_Y_ROTATION_FINAL_VALUE,0f), lastHalfTime ) );
            mySequence.Join( ClawTransforms[ 1 ].DOLocalRotate(new Vector3(0f, CLAW_2_Y_ROTATION_FINAL_VALUE,0f), lastHalfTime ) );
            mySequence.Join( ClawTransforms[ 2 ].DOLocalMoveZ(CLAW_3_Z_POSITION_RETRACTED_VALUE, lastHalfTime ) );
            mySequence.Join( ClawTransforms[ 3 ].DOLocalRotate(new Vector3(0f, CLAW_4_Y_ROTATION_FINAL_VALUE,0f), lastHalfTime ) );
            mySequence.Join( ClawTransforms[ 4 ].DOLocalRotate(new Vector3(0f, CLAW_5_Y_ROTATION_FINAL_VALUE,0f), lastHalfTime ) );

            return mySequence;
        }
        
        public Sequence OnTweenClawsRetractedToFull(float totalTime)
        {
            PSSpecies.SpeciesAnimator.ClawsAnimator.enabled = false;
            
            Sequence mySequence = DOTween.Sequence();

            // All of totalTime goes to the first step, so lastHalfTime is zero and the second step
            // sets the full pose as the first one ends.
            float firstHalfTime = totalTime;
            float lastHalfTime = totalTime - firstHalfTime;
                    
            mySequence.Append( ClawTransforms[ 0 ].DOLocalRotate(new Vector3(0f, CLAW_1_Y_ROTATION_INTERMEDIATE_VALUE,0f), firstHalfTime) );
            mySequence.Join( ClawTransforms[ 1 ].DOLocalRotate(new Vector3(0f, CLAW_2_Y_ROTATION_INTERMEDIATE_VALUE,0f), firstHalfTime) );
            mySequence.Join( ClawTransforms[ 2 ].DOLocalMoveZ(CLAW_3_Z_POSITION_INTERMEDIATE_VALUE, firstHalfTime ) );
            mySequence.Join( ClawTransforms[ 3 ].DOLocalRotate(new Vector3(0f, CLAW_4_Y_ROTATION_INTERMEDIATE_VALUE,0f), firstHalfTime) );
            mySequence.Join( ClawTransforms[ 4 ].DOLocalRotate(new Vector3(0f, CLAW_5_Y_ROTATION_INTERMEDIATE_VALUE,0f), firstHalfTime) );

            // Zero rotation on every axis is the full pose for the four rotating claws, while claw
            // 3 moves to its full Z value.
            mySequence.Append( ClawTransforms[ 0 ].DOLocalRotate(new Vector3( 0f, 0f, 0f),lastHalfTime ) );
            mySequence.Join( ClawTransforms[ 1 ].DOLocalRotate(new Vector3( 0f, 0f, 0f), lastHalfTime ) );
            mySequence.Join( ClawTransforms[ 2 ].DOLocalMoveZ(CLAW_3_Z_POSITION_FULL_VALUE, lastHalfTime ) );
            mySequence.Join( ClawTransforms[ 3 ].DOLocalRotate(new Vector3( 0f, 0f, 0f), lastHalfTime ) );
            mySequence.Join( ClawTransforms[ 4 ].DOLocalRotate(new Vector3( 0f, 0f, 0f), lastHalfTime ) );

            return mySequence;
        }
    }
}
