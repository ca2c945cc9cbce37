/*
 * Forwards a book-drop event, such as from an animation or audio callback, to the field guide
 * manager's OnBookDrop.
 */
using UnityEngine;

namespace Evo.FieldGuide {
public class FieldGuideAudio : MonoBehaviour {
    public FieldGuideManager Manager;

    public void PlayBookDrop() {
        Manager.OnBookDrop();
    }
}
}
