/*
 * Runs in edit mode as well as play mode. It makes the attached camera render a depth texture when
 * it has none, leaving other depth modes unchanged.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CameraDepth : MonoBehaviour {
    Camera curCam;
    void Start () {
    }
	
    // Update is called once per frame
    void Update () {
        if (!curCam) {
            curCam = GetComponent<Camera>();
            return;
        }
        if (curCam.depthTextureMode == DepthTextureMode.None)
            curCam.depthTextureMode = DepthTextureMode.Depth;
    }
}
