/*
 * Returns itself to the effect pool once the timer set by StartSimulation runs out.
 */
using Evo;
using UnityEngine;

public class FoodBagScoreFX : SpeciesFXBase {

    void Update() {

        _startTimer += Time.deltaTime;
        if (_startTimer >= _currentSelfDestructTimer) {
            EvoManager.Instance.PlaySpaceController.FXPool.AddFXToRelevantPool(this);
        }
    }
}
