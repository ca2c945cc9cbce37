/*
 * Controls the visual feedback around one species badge: glow halos, a radar ring, the carnivore
 * effect and pooled particle effects. UpdateGlowState sends each state to one handler. Selectable
 * species use the two glow objects with a set brightness and colour. The rest use the radar, whose
 * colour, material, scroll speed and brightness depend on whether the species is free to attack.
 * Awake records the starting glow colours, carnivore effect scales and glow depths, and later
 * calls restore or multiply from these instead of current values. Pooled effects come from the
 * play space's FXPool and are kept in a list while playing; Reset hands that list back to the
 * pool.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using Evo;
using Evo.PlaySpace;
using UnityEngine.UI;

public class SpeciesGlow : MonoBehaviour
{
    public PSSpecies PSSpecies;
    public Transform SpeciesTransform;
    [Header("Glows")]
    public GameObject GlowFX;
    public GameObject GlowTightFX;
    public Renderer GlowFXRenderer;
    public Renderer GlowTightFXRenderer;
    [Header("Radar")]
    public GameObject RadarFX;
    public Renderer RadarFXRenderer;
    public ParticleSystem RadarFXChildAddPS;
    public ParticleSystem RadarFXChildGlowPS;
    [Header("New Found Species")]
    public GameObject NewSpeciesFX;
    [Header("Carnivore")]
    public GameObject CarnivoreFX;
    public ParticleSystem CarnivoreFXPS;
    public ParticleSystem CarnivoreFXChild1PS;
    public ParticleSystem CarnivoreFXChild2PS;
    public ParticleSystem CarnivoreClaws;
    public ParticleSystem CarnivoreLanding;
    public TrailRenderer CarnivoreTrail;
    public Material RadarMainMaterial;
    public Material RadarAlphaMaterial;
    public Material BadgeGlowAlphaMaterial;
    public Material BadgeGlowMaterial;
    public float Y_Offset_GemFX;
    public Texture[] GemFXTextures;

    /// <summary>
    /// Shader property names shared by the glow and radar materials.
    /// </summary>
    private const string PROPERTY_BRIGHTNESS = "_Brightness";
    private const string PROPERTY_COLOR = "_TintColor";
    private const string PROPERTY_UV_SPEED = "_UVSpeed";

    // Private
    private Transform _carnivoreFXTransform;
    private Transform _carnivoreFXChild1Transform;
    private Transform _carnivoreFXChild2Transform;

    private Color32 _originalGlowFXColor;
    private Color32 _originalGlowTightFXColor;
    private Color32 _originalRadarColor;

    private Vector3 _carnivoreFXScale;
    private Vector3 _carnivoreFXChild1Scale;
    private Vector3 _carnivoreFXChild2Scale;

    /// <summary>
    /// Radar UV scroll speeds for the available and selected states.
    /// </summary>
    private const float RADAR_AVAILABLE_SPEED = .1f;
    private const float RADAR_SELECTION_SPEED = .1f;
    /// <summary>
    /// Radar brightness in the available and selected states: the plain values apply when the
    /// species is free to attack, the GRAY ones when the radar is silvered.
    /// </summary>
    private const float RADAR_BRIGHTNESS_AVAILABLE = .9f;
    private const float GRAY_RADAR_BRIGHTNESS_AVAILABLE = 1.5f;
    private const float RADAR_BRIGHTNESS_SELECTION = 1.4f;
    private const float GRAY_RADAR_BRIGHTNESS_SELECTION = 2.5f;
    /// <summary>
    /// Warm tint for the radar of a species that is free to attack; Awake copies it into
    /// _originalRadarColor.
    /// </summary>
    private static Color32 ORIGINAL_RADAR = new Color32(255, 245, 175, 255);
    /// <summary>
    /// Brightness of GlowFX for selectable species: 0.25 while available, 0.7 once selected.
    /// </summary>
    private const float FEEDING_BRIGHTNESS_SELECTION = .7f;
    private const float FEEDING_BRIGHTNESS_AVAILABLE = .25f;

    /// <summary>
    /// Lifetime in seconds given to each stat-change gem number.
    /// </summary>
    private const float POP_LOSS_GEM_NUMBER_LIFETIME = 4f;
    /// <summary>
    /// Pooled effects started by this glow and still tracked; OnFinishSpeciesFX removes entries,
    /// and Reset returns them to the pool.
    /// </summary>
    private List<SpeciesFXBase> _activeParticleSystems = new List<SpeciesFXBase>();
    /// <summary>
    /// Local z used for the two glows on carnivores; other species go back to the z captured in
    /// Awake.
    /// </summary>
    private const float CARNIVORE_GLOW_FX_Z = -.15f;
    private const float CARNIVORE_TIGHT_GLOW_FX_Z = -.02f;
    private float _originalGlowFXZ;
    private float _originalTightGlowFXZ;
    private Transform _glowTransform;
    private Transform _tightGlowTransform;
    /// <summary>
    /// One body size tell effect, reused across plays. It is null until first requested and again
    /// after it is returned to the pool.
    /// </summary>
    private BodySizeModifiedTellFX _modifiedTellFX;

    // Set
    private void Awake()
    {
        // Colours are read from the per-renderer material instances before any state change, so
        // SetColorBasedOnCarnivore can restore them later.
        this._originalGlowFXColor = GlowFXRenderer.material.GetColor( PROPERTY_COLOR );
        this._originalGlowTightFXColor = GlowTightFXRenderer.material.GetColor( PROPERTY_COLOR );
        this._originalRadarColor = ORIGINAL_RADAR;

        this._carnivoreFXTransform = this.CarnivoreFX.transform;
        this._carnivoreFXChild1Transform = this.CarnivoreFXChild1PS.transform;
        this._carnivoreFXChild2Transform = this.CarnivoreFXChild2PS.transform;

        // Base scales of the carnivore effect, which UpdateCarnivoreFX multiplies by the species
        // scale; keeping them stops repeated calls from compounding.
        this._carnivoreFXScale = this._carnivoreFXTransform.localScale;
        this._carnivoreFXChild1Scale = this._carnivoreFXChild1Transform.localScale;
        this._carnivoreFXChild2Scale = this._carnivoreFXChild2Transform.localScale;

        this._glowTransform = this.GlowFX.transform;
        this._tightGlowTransform = this.GlowTightFX.transform;
        // Starting depths, which AvailableGlow restores for non-carnivores.
        this._originalGlowFXZ = _glowTransform.localPosition.z;
        this._originalTightGlowFXZ = _tightGlowTransform.localPosition.z;

        // Make scaling done locally only
        var main = CarnivoreFXChild1PS.main;
        // Shape mode applies the transform scale to each system's emission shape, so the scaling
        // done in UpdateCarnivoreFX resizes where the carnivore particles spawn.
        main.scalingMode = ParticleSystemScalingMode.Shape;
        main = CarnivoreFXChild2PS.main;
        main.scalingMode = ParticleSystemScalingMode.Shape;
        main = CarnivoreFXPS.main;
        main.scalingMode = ParticleSystemScalingMode.Shape;
    }

    /// <summary>
    /// Any value outside None, Available, Selected and Action throws. For example, Available with
    /// isSelectable and isLocalPlayer both true brightens the glows, while the same state for a
    /// non-selectable species drives the radar.
    /// </summary>
    public void UpdateGlowState( Evo.PlaySpace.GlowState state, bool isCarnivore, bool isSelectable, bool isLocalPlayer, bool isFreeToAttack )
    {
        switch ( state )
        {
            case GlowState.None:
                this.NoGlow( isCarnivore, isSelectable, isLocalPlayer );
                break;

            case GlowState.Available:
                this.AvailableGlow( isCarnivore, isSelectable, isLocalPlayer, isFreeToAttack );
                break;

            case GlowState.Selected:
                this.SelectedGlow( isCarnivore, isSelectable, isLocalPlayer, isFreeToAttack );
                break;
            
            case GlowState.Action:
                this.ActionGlow();
                break;

            default:
                throw new System.Exception( "No other states for badge glow" );
        }
    }

    public Transform AvailableGlow( bool isCarnivore, bool isSelectable, bool isLocalPlayer, bool isFreeToAttack )
    {
        // Carnivores push the glows to z -0.15 and -0.02; others return to the z captured in
        // Awake.
        _glowTransform.localPosition = new Vector3( _glowTransform.localPosition.x, _glowTransform.localPosition.y, isCarnivore ? CARNIVORE_GLOW_FX_Z : _originalGlowFXZ );
        _tightGlowTransform.localPosition = new Vector3( _tightGlowTransform.localPosition.x, _tightGlowTransform.localPosition.y, isCarnivore ? CARNIVORE_TIGHT_GLOW_FX_Z : _originalTightGlowFXZ );

        // The feeding brightness and colour need both selectable and local. A selectable species
        // of another player takes the radar path for colour, speed and brightness, yet
        // SetGlowsEnabled below looks only at isSelectable and turns its glows on.
        if ( isSelectable && isLocalPlayer )
        {
            // Brightness
            this.SetBrightness( FEEDING_BRIGHTNESS_AVAILABLE );

            // Color based on carnivore check
            this.SetColorBasedOnCarnivore( isCarnivore );
        }
        else
        {
            // Color for radar
            this.SetColorOnRadarFX( isFreeToAttack );

            // Speed for radar
            this.SetSpeedOnRadarFX( RADAR_AVAILABLE_SPEED );

            // Brightness
            this.SetBrightnessOnRadarFX( isFreeToAttack, isSelection: false );
        }

        // On Off
        this.SetGlowsEnabled( true, isCarnivore, isSelectable, isLocalPlayer );


        return null;
    }

    /// <summary>
    /// Selected adjusts what an earlier Available call set up. Selectable species get a brighter
    /// glow (0.7) and switch it on; non-selectable ones only get radar speed and brightness (1.4 or
    /// 2.5), keeping the radar colour and active state from before.
    /// </summary>
    public void SelectedGlow( bool isCarnivore, bool isSelectable, bool isLocalPlayer, bool isFreeToAttack )
    {
        // No guards for local player need to be done since both outgoing and incom
        if ( isSelectable )
        {
            // Brightness
            this.SetBrightness( FEEDING_BRIGHTNESS_SELECTION );

            // Only happens for carnivores
            if ( isCarnivore )
                this.SetColorBasedOnCarnivore( isCarnivore );

            //On Off
            this.SetGlowsEnabled( true, isCarnivore, isSelectable, isLocalPlayer );
        }
        else
        {
            // Speed for radar
            this.SetSpeedOnRadarFX( RADAR_SELECTION_SPEED );

            // Brightness
            this.SetBrightnessOnRadarFX( isFreeToAttack, isSelection: true );
        }


    }

    public void NoGlow( bool isCarnivore, bool isSelectable, bool isLocalPlayer )
    {
        // For a non-selectable carnivore of another player, SetGlowsEnabled switches CarnivoreFX
        // on, and the next call switches it off again, so it ends hidden in every case.
        this.SetGlowsEnabled( false, isCarnivore, isSelectable, isLocalPlayer );
        this.UpdateCarnivoreFX( GlowState.None );   
    }

    public void ActionGlow()
    {
        // Turning the object off first makes SetActive(true) a real activation, so the effect
        // restarts even if it was already showing.
        if ( NewSpeciesFX.activeInHierarchy )
            NewSpeciesFX.SetActive( false );

        NewSpeciesFX.SetActive( true );
    }

    private void SetGlowsEnabled( bool isEnabled, bool isCarnivore, bool isSelectable, bool isLocalPlayer )
    {
        // Selectable species toggle only the two glows. The others toggle the radar, force both
        // glows off and, for a carnivore of another player, set CarnivoreFX to the opposite of the
        // radar.
        if ( isSelectable )
        {
            GlowFX.SetActive( isEnabled );
            GlowTightFX.SetActive( isEnabled );
        }
        else
        {
            RadarFX.SetActive( isEnabled );

            if( isCarnivore && !isLocalPlayer )
                CarnivoreFX.SetActive( !isEnabled );

            GlowFX.SetActive( false );
            GlowTightFX.SetActive( false );
        }
    }

    #region Properties

    private void SetBrightness( float value )
    {
        // Only the wide glow is brightened; the tight glow keeps its material value.
        GlowFXRenderer.material.SetFloat( PROPERTY_BRIGHTNESS, value );
    }

    private void SetBrightnessOnRadarFX( bool isFreeToAttack, bool isSelection )
    {
        float brightness;

        // Picks one of four values; for example, a selection that is not free to attack gives
        // GRAY_RADAR_BRIGHTNESS_SELECTION, 2.5.
        if ( ! isSelection )
            brightness = isFreeToAttack ? 
            RADAR_BRIGHTNESS_AVAILABLE : GRAY_RADAR_BRIGHTNESS_AVAILABLE;
        else
            brightness = isFreeToAttack ? 
            RADAR_BRIGHTNESS_SELECTION : GRAY_RADAR_BRIGHTNESS_SELECTION;

        RadarFXRenderer.material.SetFloat( PROPERTY_BRIGHTNESS, brightness );
    }

    private void SetColorBasedOnCarnivore( bool isCarnivore )
    {
        // Puts BadgeGlowMaterial on the tight glow, then restores the colours recorded in Awake on
        // both glows.
        Color32 newGlowColor = this._originalGlowFXColor;
        Color32 newGlowTightColor = this._originalGlowTightFXColor;

        // Assigned before the colours are set, so the tight colour lands on the newly assigned
        // material.
        GlowTightFXRenderer.material = BadgeGlowMaterial;

        // Set
        GlowFXRenderer.material.SetColor( PROPERTY_COLOR, newGlowColor );
        GlowTightFXRenderer.material.SetColor( PROPERTY_COLOR, newGlowTightColor  );
    }

    private void SetSpeedOnRadarFX( float value )
    {
        RadarFXRenderer.material.SetFloat( PROPERTY_UV_SPEED, value );
    }

    private void SetColorOnRadarFX( bool isFreeToAttack )
    {
        // Free to attack keeps the warm radar tint; otherwise the radar turns silver from
        // PSConstants.
        Color32 newColor = isFreeToAttack ? this._originalRadarColor : PSConstants.COLOR_SILVER;

        // The material is swapped first, because a colour set before the swap would go onto the
        // material being replaced.
        ChangeMaterialOnRadar( isFreeToAttack );

        // Change radar color
        RadarFXRenderer.material.SetColor( PROPERTY_COLOR, newColor );

        // PS GLOW COLORING
        UpdateColorOverLifeTime( RadarFXChildGlowPS, newColor );

        // PS ADD COLORING
        UpdateColorOverLifeTime( RadarFXChildAddPS, newColor );
    }

    /// <summary>
    /// Enables colour over lifetime and fades each particle from white and opaque at birth to the
    /// given colour and fully transparent at death; a new gradient is built on every call.
    /// </summary>
    private void UpdateColorOverLifeTime( ParticleSystem particleSystem, Color32 color )
    {
        var ps = particleSystem.colorOverLifetime;
        ps.enabled = true;

        Gradient gradient = new Gradient();
        gradient.SetKeys( new GradientColorKey[] { 
            new GradientColorKey( Color.white, 0f), 
            new GradientColorKey( color, 1f) 
        }, new GradientAlphaKey[] { 
            new GradientAlphaKey( 1f, 0f ), 
            new GradientAlphaKey( 0f, 1f ) 
        } );

        ps.color = gradient;
    }

    private void ChangeMaterialOnRadar( bool isFreeToAttack )
    {
        // Uses RadarAlphaMaterial when the species is not free to attack, otherwise
        // RadarMainMaterial.
        if ( ! isFreeToAttack )
            RadarFXRenderer.material = RadarAlphaMaterial;
        else
            RadarFXRenderer.material = RadarMainMaterial;
    }
    
    #endregion

    #region Carnivore

    public void UpdateCarnivoreFX( GlowState state )
    {
        // Only None and Available have an effect; Selected and Action leave the carnivore effect
        // unchanged.
        switch(state)
        {
            case GlowState.None:
                CarnivoreFX.SetActive( false );
                break;
            case GlowState.Available:
                // Scales from the cached base values by the species' x scale. For example, a
                // species at 1.5 with a base scale of (1,1,1) gives (1.5,1.5,1.5) on each of the
                // three transforms.
                float scale = SpeciesTransform.localScale.x;
                _carnivoreFXTransform.localScale = _carnivoreFXScale * scale;
                _carnivoreFXChild1Transform.localScale = _carnivoreFXChild1Scale * scale;
                _carnivoreFXChild2Transform.localScale = _carnivoreFXChild2Scale * scale;

                CarnivoreFX.SetActive( true );  // Checks in way in BadgeGlowController
                break;
        }
    }

    #endregion

    #region FX

    /// <summary>
    /// Takes a NewPopFX from the pool and parents it at local (0, 0.25, 0.1) under the given
    /// transform. It starts with this glow as owner and stays tracked until OnFinishSpeciesFX or
    /// Reset.
    /// </summary>
    public void ShowNewPopFX( Transform parent, float speedMultiplier )
    {
        NewPopFX fx = EvoManager.Instance.PlaySpaceController.FXPool.GetNewPopFXFromPool();
        Transform fxTransform = fx.transform;

        fxTransform.SetParent( parent );
        fx.transform.localPosition = new Vector3( 0f, 0.25f, 0.1f );
        fx.gameObject.SetActive( true );
        fx.StartSimulation( this, speedMultiplier );
        this._activeParticleSystems.Add( fx );
    }

    /// <summary>
    /// Same pattern as ShowNewPopFX, with a starvation effect.
    /// </summary>
    public void ShowStarvationFX( Transform parent, float speedMultiplier )
    {
        StarvationFX fx = EvoManager.Instance.PlaySpaceController.FXPool.GetStarvationFXFromPool();
        Transform fxTransform = fx.transform;

        fxTransform.SetParent( parent );
        fxTransform.localPosition = new Vector3( 0f, 0.25f, 0.1f );

        fx.gameObject.SetActive( true );
        fx.StartSimulation( this, speedMultiplier );
        this._activeParticleSystems.Add( fx );
    }

    /// <summary>
    /// Shows FX either for Body Size or Population for gaining or losing them
    /// </summary>
    /// <param name="isBodySize"></param>
    /// <param name="amount"></param>
    public void ShowSpeciesStatChangeGemFX( bool isBodySize, int amount, bool isAddition, float speedMultiplier )
    {
        // In sequence mode, the SequenceManager flags decide whether body size or population
        // numbers are shown at all; outside sequence mode the effect always plays.
        PlaySpaceController pController = EvoManager.Instance.PlaySpaceController;
        
        // Return if this is a high five to avoid unwanted population numbers
        if (pController.IsSequenceMode)
        {
            if (isBodySize == true && pController.SequenceManager.ShowBodySize == false)
                return;
            else if (isBodySize == false && pController.SequenceManager.ShowPopulation == false)
                return;
        }
        
        // Gains always use the last texture. Losses index by amount: a loss of 1 uses the first
        // texture and a loss of 3 the third, so amount must lie between 1 and the texture count.
        Texture newTexture = isAddition ? GemFXTextures[ GemFXTextures.Length - 1 ] : GemFXTextures[ amount - 1 ];

        // Get Position
        Vector3 statGemPosition = isBodySize ? PSSpecies.BodySizeGem.position : PSSpecies.PopulationGem.position;
        // The world position is set before parenting. SetParent keeps world position by default,
        // so the effect stays at the gem plus Y_Offset_GemFX.
        statGemPosition += new Vector3( 0f, Y_Offset_GemFX, 0f );
        GemNumberFX fx = EvoManager.Instance.PlaySpaceController.FXPool.GetGemNumberFXFromPool();
        fx.transform.position = statGemPosition;
        fx.transform.SetParent( PSSpecies.GetTransform() );

        // Lifetime
        ParticleSystem particleSystem = fx.GetComponent<ParticleSystem>();
        var main = particleSystem.main;
        main.startLifetime = POP_LOSS_GEM_NUMBER_LIFETIME;

        // Texture
        ParticleSystemRenderer psRenderer = particleSystem.GetComponent<ParticleSystemRenderer>();
        // ParticleSystemRenderer.material gives this pooled renderer its own material instance, so
        // the texture change stays on this renderer.
        psRenderer.material.mainTexture = newTexture;

        // Add and show
        fx.gameObject.SetActive( true );
        fx.StartSimulation( this, speedMultiplier );
        this._activeParticleSystems.Add( fx );
    }

    #endregion

    /// <summary>
    /// The wait is delay divided by speedMultiplier; for example, delay 1 at speed 2 waits 0.5 s.
    /// The smash effect is fetched and started only in the callback, when the sequence reaches it.
    /// </summary>
    public Sequence PlayHornsAttackFXSequence( Vector3 position, Vector3 eulers, float speedMultiplier, float delay )
    {
        Sequence hornsSeauence = DOTween.Sequence();
        hornsSeauence.AppendInterval( delay / speedMultiplier );

        // If FX is performed before its calls causes issue,
        // since the enable doesn't exit in far as the animator is concerned
        hornsSeauence.AppendCallback(()=> this.EnableHornsFXAndPlay( position, eulers, speedMultiplier ));

        return hornsSeauence;
    }

    private void EnableHornsFXAndPlay( Vector3 position, Vector3 attackerEulers, float speedMultiplier )
    {
        // Fetches a horns smash effect from the pool and plays it at the given position and
        // attacker rotation; it is not added to the tracked list.
        HornsSmashFX hornsFX = EvoManager.Instance.PlaySpaceController.FXPool.GetHornsSmashFX();
        hornsFX.PlaySmashFX( position, attackerEulers, speedMultiplier );
    }

    public void PlayClawFX()
    {
        // Stopping first makes the claw burst restart from its beginning when it is already
        // playing.
        if ( this.CarnivoreClaws.isPlaying )
            this.CarnivoreClaws.Stop();

        this.CarnivoreClaws.Play();
    }

    public void PlayLandFX( GlowState state )
    {
        // None stops the landing effect if it is running and Available plays it; other states do
        // nothing.
        if ( state == GlowState.None && CarnivoreLanding.isPlaying )
            CarnivoreLanding.Stop();

        if ( state == GlowState.Available )
            CarnivoreLanding.Play();
    }

    public void UpdateTrail( GlowState state )
    {
        
    }

    public void OnFinishSpeciesFX( SpeciesFXBase ps )
    {
        // Entries not in the list are ignored, so a second finish call for the same effect does
        // nothing.
        if ( this._activeParticleSystems.Contains( ps ) )
            this._activeParticleSystems.Remove( ps );
    }

    /// <summary>
    /// Starts the modifier effect at the given world point, aimed at the body size gem. It gets no
    /// owner and is not tracked, so Reset does not return it.
    /// </summary>
    public void PlayBodySizeModifierFX( Vector3 position, float speedMultiplier )
    {
        BodySizeModifierFX ps = EvoManager.Instance.PlaySpaceController.FXPool.GetBodySizeModifierFXFromPool();
        ps.ParticleSystems[ 0 ].gameObject.SetActive( true );
        ps.ParticleSystems[ 0 ].transform.position = position;
        ps.SetTarget( this.PSSpecies.BodySizeGem );
        ps.StartSimulation( null, speedMultiplier );
    }

    public void PlayBodySizeModifiedFX( float speedMultiplier )
    {
        // Fetched from the pool only once and reused while the reference is held.
        if( this._modifiedTellFX == null )
            this._modifiedTellFX = EvoManager.Instance.PlaySpaceController.FXPool.GetBodySizeModifiedTellFXFromPool();

        this._modifiedTellFX.ParticleSystems[ 0 ].gameObject.SetActive( true );
        // Parented under the body size gem and placed at the gem position plus
        // BODYSIZE_MODIFIED_POSITION_OFFSET.
        this._modifiedTellFX.transform.SetParent( this.PSSpecies.BodySizeGem.transform );
        this._modifiedTellFX.ParticleSystems[ 0 ].transform.position = this.PSSpecies.BodySizeGem.transform.position + PSConstants.BODYSIZE_MODIFIED_POSITION_OFFSET;
        this._modifiedTellFX.StartSimulation( null, speedMultiplier );
    }

    /// <summary>
    /// Stops and hides the tell effect. With returnToPool true it also calls DisableFX and drops
    /// the reference, so the next play fetches a fresh one; with false the effect is kept for
    /// reuse.
    /// </summary>
    public void DisableBodySizeModifiedFX( bool returnToPool )
    {
        if( this._modifiedTellFX != null )
        {
            this._modifiedTellFX.StopPlayback();
            this._modifiedTellFX.gameObject.SetActive( false );

            if( returnToPool )
            {
                this._modifiedTellFX.DisableFX();
                this._modifiedTellFX = null;
            }
        }
    }

    public void Reset()
    {
        // Returns the tell effect to the pool and hides the new species and carnivore effects. It
        // then turns the glows off through the selectable path of NoGlow, which leaves the radar
        // object as it was.
        this.DisableBodySizeModifiedFX( true );

        // Off
        NewSpeciesFX.SetActive( false );

        // Carnivore FX
        this.UpdateCarnivoreFX( GlowState.None );

        // Glows
        this.UpdateGlowState( GlowState.None, false, true, false, false );

        // Return FX
        for (int i = 0; i < this._activeParticleSystems.Count; ++i)
        {
            // Each tracked effect goes back to the pool that matches its type.
            EvoManager.Instance.PlaySpaceController.FXPool.AddFXToRelevantPool(this._activeParticleSystems[i]);
        }
    }
}
