/*
 * Timed effect that, when its lifetime ends, first reports completion to its parent SpeciesGlow
 * and then returns itself to the pool.
 */
using Evo;
using UnityEngine;

namespace Evo.PlaySpace {
    public class GemNumberFX : SpeciesFXBase {

        void Update() {

            _startTimer += Time.deltaTime;
            if (_startTimer >= _currentSelfDestructTimer) {
                _parentSpeciesGlow.OnFinishSpeciesFX(this);
                EvoManager.Instance.PlaySpaceController.FXPool.AddFXToRelevantPool(this);
            }
        }
    }
}
