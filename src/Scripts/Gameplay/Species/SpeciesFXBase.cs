/*
 * Shared base for the timed particle effects: StartSimulation records the parent glow, resets the
 * timer and sets the speed, and each subclass's Update counts up toward the scaled lifetime.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpeciesFXBase : MonoBehaviour {

    public List<ParticleSystem> ParticleSystems;
    public float SelfDestructTime;

    protected float _startTimer;
    protected SpeciesGlow _parentSpeciesGlow;

    protected float _currentSelfDestructTimer;

    public void StartSimulation(SpeciesGlow parent, float speedMultiplier) {
        _parentSpeciesGlow = parent;
        _startTimer = 0.0f;
        // Example: a SelfDestructTime of 2 with a multiplier of 4 gives 0.5 seconds of playback
        // before the subclass reacts.
        _currentSelfDestructTimer = SelfDestructTime / speedMultiplier;

        for (int i = 0; i < ParticleSystems.Count; i++) {
            ParticleSystem.MainModule newMain = ParticleSystems[i].main;
            newMain.simulationSpeed = speedMultiplier;

        }
        // Only the first system is played and stopped directly; Unity's default call also covers
        // its child systems.
        ParticleSystems[0].Play();
    }

    public void StopPlayback() {
        ParticleSystems[0].Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
    }
}
