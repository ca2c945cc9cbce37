/*
 * On Awake, loads a scenery prefab from Resources and instantiates it as this object's child.
 */
using UnityEngine;

public class PlatformScenery : MonoBehaviour
{
    void Awake()
    {
        string prefab = "PlatformScenery/PCSceneGeometry";
        GameObject pf = Resources.Load(prefab) as GameObject;
        GameObject myPlatform = Instantiate(pf);
        myPlatform.transform.SetParent(transform);
    }
}
