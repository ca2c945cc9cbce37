using UnityEngine;

namespace Zalrevia.FieldGuide {
public class FieldGuideAudio : MonoBehaviour {
    public FieldGuideManager Manager;

    public void PlayBookDrop() {
        Manager.OnBookDrop();
    }
}
}
