/*
 * Timed effect that reports completion to its parent SpeciesGlow, then returns itself to the pool.
 */
using Evo;
using UnityEngine;

public class NewPopFX : SpeciesFXBase {

    void Update() {

        _startTimer += Time.deltaTime;
        if (_startTimer >= _currentSelfDestructTimer) {
            _parentSpeciesGlow.OnFinishSpeciesFX(this);
            EvoManager.Instance.PlaySpaceController.FXPool.AddFXToRelevantPool(this);
        }
    }
}
