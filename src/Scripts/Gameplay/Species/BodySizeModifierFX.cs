/*
 * Particle effect that returns itself to the pool once its speed-scaled lifetime elapses, and can
 * point all its attractors at one target.
 */
using Evo;
using UnityEngine;

public class BodySizeModifierFX : SpeciesFXBase {

    public particleAttractorLinear[] ParticleAttractors;

    void Update() {

        _startTimer += Time.deltaTime;
        if (_startTimer >= _currentSelfDestructTimer) {
            EvoManager.Instance.PlaySpaceController.FXPool.AddFXToRelevantPool(this);
        }
    }

    public void SetTarget(Transform target) {
        for(int i = 0; i < ParticleAttractors.Length; i++) {
            ParticleAttractors[i].target = target;
        }
    }
}
