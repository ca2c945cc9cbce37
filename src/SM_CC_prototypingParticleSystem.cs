using UnityEngine;

// Assign this class to a game object with particle or animation components

[ExecuteInEditMode] 
public class prototypingParticleSystem : MonoBehaviour {

    public ParticleSystem[] part;

    protected Animation Animation;

    /// <summary>
    /// partSystem indexes into part, from 0 to part.Length - 1. Any other value throws
    /// IndexOutOfRangeException.
    /// </summary>
    public void particleBurst(int partSystem)
    {
        part[partSystem].Play();

        Debug.Log("<color=red>We played:</color> PARTICLE");
    }

    protected void Awake()
    {
        Animation = GetComponent<Animation>();
    }

    protected void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            Animation.Play();
        }
    }
}
