/*
 * Timed effect that returns itself to the pool when its lifetime ends, without reporting to a
 * parent glow.
 */
using Evo;
using UnityEngine;

namespace Evo.PlaySpace {
    public class TraitPipFX : SpeciesFXBase {

        void Update() {

            _startTimer += Time.deltaTime;
            if (_startTimer >= _currentSelfDestructTimer) {
                EvoManager.Instance.PlaySpaceController.FXPool.AddFXToRelevantPool(this);
            }
        }
    }
}
