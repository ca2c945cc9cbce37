/*
 * Crocodile environment avatar: animation hooks play its sound and splash. When an action ends, it
 * stays revealed while a face-up Ambush carnivore is hungry in the feeding phase; otherwise it
 * hides.
 */
using DarkTonic.MasterAudio;
using System.Collections.Generic;
using Core.API;
using Evo;
using UnityEngine;

public sealed class AmbushAvatar : EnvironmentAvatar 
{
    public ParticleSystem CrocSplash;
    public ParticleSystem CrocReveal;

    List<ISpecies> _ambushingCarnivores = new List<ISpecies>();

    // Audio Categories
    const string SFX_AMBUSH_CROC = "Ambush Croc";

    public void OnAmbush()
    {
        MasterAudio.PlaySoundAndForget(SFX_AMBUSH_CROC);
    }

    public void OnSplash()
    {
        PlayFX(CrocSplash);
    }

    public override void OnComplete()
    {
        // Completions that arrive outside the Acting state are ignored.
        if (CurrentState == EnvironmentAvatarState.Acting)
        {
            if (ShouldReveal)
                Reveal();
            else
                Hide();
        }
    }

    public override void Reveal()
    {
        base.Reveal();
        PlayFX(CrocReveal);
    }

    void PlayFX(ParticleSystem particles)
    {
        // Stopping first restarts an effect that is still running from its beginning.
        if (particles.isPlaying)
            particles.Stop();
        particles.Play();
    }

    public override bool ShouldReveal
    {
        get
        {
            // Outside the feeding phase this returns false, so OnComplete hides the croc after it
            // acts.
            if (EvoManager.Instance.EvoAPI.ActivePhase == Phase.FEEDING)
            {
                // The list is reused, so it is cleared before being refilled instead of a new one
                // being allocated for each check.
                _ambushingCarnivores.Clear();
                EvoManager.Instance.EvoAPI.GetAllCarnisWithFaceUpTrait("Ambush", _ambushingCarnivores);
                for (int i = 0; i < _ambushingCarnivores.Count; i++)
                {
                    if (_ambushingCarnivores[i].IsHungry())
                        return true;
                }
            }
            return false;
        }
    }
}
