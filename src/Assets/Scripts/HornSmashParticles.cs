/*
 * Plays one of the assigned particle systems, chosen by array index.
 */
using UnityEngine;

public class hornSmashParticles : MonoBehaviour
{
    public ParticleSystem[] part;
    protected Animation Animation;

    public void particleBurst(int partSystem)
    {
        part[partSystem].Play();
    }
}
