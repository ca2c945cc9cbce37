/*
 * Restarts the leaf particle effect from the beginning, stopping it first if it is already
 * playing.
 */
using UnityEngine;

public class NameplatePlants : MonoBehaviour
{

    public ParticleSystem LeafFX;

    public void PlayLeafFX()
    {
        if (LeafFX.isPlaying)
        {
            LeafFX.Stop();
        }
        LeafFX.Play();
    }
}
