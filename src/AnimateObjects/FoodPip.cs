/*
 * Handles a pooled food token. InitializePip colours its particle effects by type, starts the glow
 * and trail, swaps in that type's mesh, positions and parents it, and sets the material's
 * _Transparency and _Highlighting floats to 0. DisablePip deactivates the pip, reparents it under
 * InactiveParent and hands it back to WateringHole's queue, so both must be assigned before it is
 * disabled. The remaining methods drive the particle systems and set or tween the two material
 * floats with DOTween. PlayTramplingFX returns its tweener so the caller can chain or wait on it.
 */
using UnityEngine;
using DG.Tweening;
using Evo;
using Evo.PlaySpace;

public class FoodPip : MonoBehaviour {
    public ParticleSystem GlowPS;
    public ParticleSystem TrailPS;
    public ParticleSystem ActionPS;
    public ParticleSystem ActionPSRing;

    public MeshRenderer PipRenderer;
    public MeshFilter Filter;

    public Mesh PlantMesh;
    public Mesh MeatMesh;
    public Mesh PopMesh;
    public Mesh TraitMesh;

    [HideInInspector]
    public PSWateringHole WateringHole;
    [HideInInspector]
    public Transform InactiveParent;
    [HideInInspector]
    public FoodPipType PipType;

    /// <summary>
    /// Shader float names; the pip's material must expose both.
    /// </summary>
    private const string PROPERTY_HIGHLIGHTING = "_Highlighting";
    private const string PROPERTY_TRANSPARENCY = "_Transparency";
    private const float HIGHLIGHT_VALUE = 1f;
    private const float TRAMPLING_FX_DURATION = 0.5f;

    public void InitializePip (Vector3 position, Transform parent, FoodPipType pipType) {
        PipType = pipType;
      
        // Colours are set before the glow and trail start, so the first particles already carry
        // them.
        UpdateColorOnGlow(pipType);
        UpdateGlow(GlowState.Available);
        UpdateTrail(GlowState.Available);

        gameObject.SetActive(true);
        Filter.mesh = GetMesh(pipType);
        transform.position = position;
        transform.SetParent(parent);

        // Renderer.material gives this renderer its own material instance. Resetting transparency
        // to 0 undoes an earlier PlayTramplingFX, which tweens it to 1, when a pooled pip is
        // reused.
        PipRenderer.material.SetFloat(PROPERTY_TRANSPARENCY, 0f);
        SetHighlightOff();
    }

    /// <summary>
    /// Unknown types fall back to the plant mesh, matching GetPipColor's fallback to green.
    /// </summary>
    private Mesh GetMesh(FoodPipType pipType) {
        switch (pipType) {
            case FoodPipType.Green:
                return PlantMesh;
            case FoodPipType.Red:
                return MeatMesh;
            case FoodPipType.Silver:
                return TraitMesh;
            case FoodPipType.Bronze:
                return PopMesh;
            default:
                return PlantMesh;
        }
    }

    public void DisablePip () {
        gameObject.SetActive(false);
        transform.SetParent(InactiveParent);
        // Returned to the queue last, after it is inactive and reparented.
        WateringHole.ReturnFoodPipToQueue(this);
    }
   

    #region Animations
    public void UpdateColorOnGlow(FoodPipType pipType) {
        Color32 glowColor = GetPipColor(pipType);

        // Particle module properties return structs that write through to the system, so setting
        // values on these local copies changes the live effect.
        var glowMain = GlowPS.main;
        glowMain.startColor = new ParticleSystem.MinMaxGradient(glowColor);

        var actionMain = ActionPS.main;
        actionMain.startColor = new ParticleSystem.MinMaxGradient(glowColor);

        var actionRingMain = ActionPSRing.main;
        actionRingMain.startColor = new ParticleSystem.MinMaxGradient(glowColor);

        var trail = TrailPS.colorOverLifetime;
        trail.enabled = true;

        // Each trail particle starts white and opaque and ends in the pip colour, fully
        // transparent.
        Gradient grad = new Gradient();
        grad.SetKeys(new GradientColorKey[] { new GradientColorKey(Color.white, 0.0f), new GradientColorKey(glowColor, 1.0f) },
                     new GradientAlphaKey[] { new GradientAlphaKey(1, 0.0f), new GradientAlphaKey(0, 1.0f) });
        trail.color = grad;
    }

    public static Color32 GetPipColor(FoodPipType pipType) {
        switch (pipType) {
            case FoodPipType.Green:
                return PSConstants.COLOR_GREEN;
            case FoodPipType.Red:
                return PSConstants.COLOR_RED;
            case FoodPipType.Silver:
                return PSConstants.PIP_COLOR_SILVER;
            case FoodPipType.Bronze:
                return PSConstants.PIP_COLOR_BRONZE;
            default:
                return PSConstants.COLOR_GREEN;
        }
    }

    public void UpdateGlow(GlowState state) {
        switch (state) {
            case GlowState.None:
                GlowPS.Stop();
                break;
            case GlowState.Available:
                GlowPS.Play();
                break;
        }
    }

    public void UpdateTrail(GlowState state) {
        switch (state) {
            case GlowState.None:
                TrailPS.Stop();
                break;
            case GlowState.Available:
                TrailPS.Play();
                break;
        }
    }

    /// <summary>
    /// Action stops a playing burst first so a repeated call replays it from the start; Available
    /// does nothing here.
    /// </summary>
    public void PlayActionFX(GlowState state) {
        switch (state) {
            case GlowState.None:
                if (ActionPS.isPlaying) {
                    ActionPS.Stop();
                }
                break;
            case GlowState.Action:
                if (ActionPS.isPlaying) {
                    ActionPS.Stop();
                }
                ActionPS.Play();
                break;
        }
    }

    public Tweener PlayTramplingFX(float speedMultiplier) {
        // Fades _Transparency to 1 over 0.5 s divided by speedMultiplier; for example, a
        // multiplier of 2 gives 0.25 s.
        return PipRenderer.material.DOFloat(HIGHLIGHT_VALUE, PROPERTY_TRANSPARENCY, TRAMPLING_FX_DURATION / speedMultiplier);
    }

    public void SetHighlightOn () {
        PipRenderer.material.SetFloat(PROPERTY_HIGHLIGHTING, HIGHLIGHT_VALUE);
    }

    public void SetHighlightOff() {
        PipRenderer.material.SetFloat(PROPERTY_HIGHLIGHTING, 0);
    }

    /// <summary>
    /// DOFloat tweens from the current value, so a reverse tween started midway continues from
    /// wherever the highlight is.
    /// </summary>
    public void TweenHighlightOn (float totalTime) {
        PipRenderer.material.DOFloat(HIGHLIGHT_VALUE, PROPERTY_HIGHLIGHTING, totalTime);
    }

    public void TweenHighlightOff(float totalTime) {
        PipRenderer.material.DOFloat(0, PROPERTY_HIGHLIGHTING, totalTime);
    }
    #endregion
}
