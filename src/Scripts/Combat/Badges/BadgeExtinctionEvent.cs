/*
 * Plays the particle system at the given index of part.
 */
using UnityEngine;

public class BadgeExtinctionEvent : MonoBehaviour
{
    public ParticleSystem[] part;
    public void particleBurst(int partSystem)
    {
        part[partSystem].Play();
    }
}
