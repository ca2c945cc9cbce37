/*
 * Detaches the effect from its parent and returns it to the shared effect pool.
 */
using Evo;
using UnityEngine;

public class BodySizeModifiedTellFX : SpeciesFXBase {

    public void DisableFX() {
        transform.SetParent(null);
        EvoManager.Instance.PlaySpaceController.FXPool.AddFXToRelevantPool(this);
    }
}
