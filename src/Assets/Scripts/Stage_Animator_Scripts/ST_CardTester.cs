using DG.Tweening;
using UnityEngine;

// Test script for showcasing card animations. Upon activation, the card will automatically destroy themselves after a few seconds
// NOTE: This script is NOT intended for reuse in a release build. This script is purely for testing or internal reference
public class ST_CardTester : MonoBehaviour {

    // Start is called before the first frame update
    void Start() {

    }

    // Destroy prefab after test is successfully run
    public void Destroy() {
        // Invoke finds TimedDestroy by its name string, so renaming that method silently stops the
        // delayed destroy.
        Invoke("TimedDestroy", 3f);
    }

    // Remove this object
    private void TimedDestroy() {
        // This resolves to UnityEngine.Object.Destroy, because this class's own Destroy takes no
        // arguments.
        Destroy(gameObject);
    }

    // Update is called once per frame
    void Update() {

    }
}
