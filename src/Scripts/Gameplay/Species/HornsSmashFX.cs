/*
 * Single shockwave effect that is moved, rotated and replayed in place rather than pooled; when
 * its scaled lifetime ends, it deactivates itself and clears its first particle system.
 */
using Evo;
using UnityEngine;

namespace Evo.PlaySpace {

    public class HornsSmashFX : SpeciesFXBase {

        public Animation Animation;
        public MeshRenderer Renderer;

        const string SHOCKWAVE_ANIMATION = "ShockwaveTest";

        void Awake() {
        }

        void Update() {

            _startTimer += Time.deltaTime;
            if (_startTimer >= _currentSelfDestructTimer) {
                ResetHornsSmashFX();
            }
        }

        public void PlaySmashFX(Vector3 position, Vector3 rotationEulers, float speedMultiplier) {
            _startTimer = 0.0f;

            transform.position = position;
            transform.rotation = Quaternion.Euler(rotationEulers);
            Animation.Stop();
            // The speed multiplier scales both the shockwave animation and, through
            // StartSimulation, the particles and the lifetime; a multiplier of 2 halves the time
            // before the reset.
            Animation[SHOCKWAVE_ANIMATION].speed = speedMultiplier;
            Animation.Play(SHOCKWAVE_ANIMATION);
            // The parent is null because this effect never reports back to a SpeciesGlow.
            StartSimulation(null, speedMultiplier);
        }

        public void ResetHornsSmashFX() {
            gameObject.SetActive(false);
            ParticleSystems[0].Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        }
    }
}
