/*
 * Unity component holding a cinematic MeshRenderer; its Start and Update are empty.
 */
using UnityEngine;

public class IntroMockup : MonoBehaviour {
    
    public MeshRenderer CinematicRenderer;
    void Start () {
    }
	void Update () {
		
	}

}
