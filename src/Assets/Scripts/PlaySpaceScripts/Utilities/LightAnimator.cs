/*
 * Dims the main directional light while tweening highlight values on cards, species badges, traits
 * and food pips, and drives a shared spotlight or per-player spotlights. Callers first queue
 * parameters with StoreHighlightingInfo or StoreSetPlayerSpotlightInfo. Each later
 * HighlightObjectsAndAdjustLight or SetSpotlight(float) call then takes the oldest stored entry,
 * plays a DOTween sequence and calls OnComplete at its end. The highlight and spotlight paths
 * share _isDirectionalLightOn, _currentLightIntensityWhenOn and _numberOfSpotlightsActive, which
 * decide how far the main light dims or returns. Initialize must run before any spotlight is set,
 * since it fills the spotlight positions.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Evo.PlaySpace;
using Evo;
using UnityEngine;

public class LightAnimator : AnimationEventHandler
{
    public Light Light;
    public Light SpotLight;
    public List<Light> PlayerSpotLights;
    
    /// <summary>
    /// Base fade time in seconds; each use divides it by speedMultiplier, so a multiplier of 2
    /// gives 0.5 s.
    /// </summary>
    private const float LIGHT_ON_OFF_TIME = 1f;
    /// <summary>
    /// Full intensity read from Light in Awake, before any tween changes it; restoring the light
    /// returns to this value.
    /// </summary>
    private float _lightIntensity;
    /// <summary>
    /// Level that badge highlight-off fades return to: 0.1 while the common spotlight has dimmed
    /// the scene, otherwise _lightIntensity.
    /// </summary>
    private float _currentLightIntensityWhenOn;
    /// <summary>
    /// Spotlight and highlight paths set this when their tween starts, while SetLightOn and
    /// SetLightOff set it only when their tween completes.
    /// </summary>
    private bool _isDirectionalLightOn = true;
    public bool IsLightOn => _isDirectionalLightOn;
    private Transform _spotLightTransform;
    /// <summary>
    /// Common-spotlight targets indexed by player UI index, after Initialize trimmed the list.
    /// </summary>
    private List<Transform> SpotLightPositions = new List<Transform>();
    private bool _isEndTurnHighlightOn;
    /// <summary>
    /// Count of enabled per-player spotlights; reaching 0 brings the main light back.
    /// </summary>
    private int _numberOfSpotlightsActive;
    private List<BadgeContainer> _badgeContainers = new List<BadgeContainer>();
    /// <summary>
    /// These queues and _objectsToHighlight are filled together by StoreHighlightingInfo and
    /// emptied one entry per HighlightObjectsAndAdjustLight call. Badge lists are queued only for
    /// Badges and PopulationGem entries.
    /// </summary>
    private Queue<List<PSSpecies>> _badgesToHighlight = new Queue<List<PSSpecies>>();
    private Queue<List<int>> _traitToHighlightOnABadge = new Queue<List<int>>();
    private Queue<bool> _enableHighlightOnObjects = new Queue<bool>();
    private Queue<bool> _shouldAffectLight = new Queue<bool>();
    
    // Temporary lists using when queuing
    private List<PSSpecies> _badgeList = new List<PSSpecies>();
    /// <summary>
    /// Reused buffer, rebuilt on each HighlightPips call.
    /// </summary>
    private List<FoodPip> _pipsList = new List<FoodPip>();
    private List<int> _traitList = new List<int>();
    
    private Queue<ObjectToHighlight> _objectsToHighlight = new Queue<ObjectToHighlight>();
    private Queue<SpotlightAnimationInfo> _spotlightAnimationInfoQueue = new Queue<SpotlightAnimationInfo>();
    
    void Awake()
    {
        _lightIntensity = Light.intensity;
        _currentLightIntensityWhenOn = _lightIntensity;
        _spotLightTransform = SpotLight.transform;
    }

    public void Initialize(int playerCount)
    {
        // Removes spotlights from the highest index down, so earlier removals don't shift later
        // indices. With four lights, 2 players keep the original 0 and 2, 3 players keep 0, 1 and
        // 3, and 1 player keeps 0. Any other count keeps all four. These removals need four
        // entries.
        switch (playerCount)
        {
            case 2:  
                PlayerSpotLights.RemoveAt(3);
                PlayerSpotLights.RemoveAt(1);
                break;
            case 3: 
                PlayerSpotLights.RemoveAt(2);
                break;
            case 1:
                PlayerSpotLights.RemoveAt(3);
                PlayerSpotLights.RemoveAt(2);
                PlayerSpotLights.RemoveAt(1);
                break;
        }

        for (int i = 0; i < PlayerSpotLights.Count; ++i)
        {
            SpotLightPositions.Add(PlayerSpotLights[i].transform);
        }
    }

    public void StoreHighlightingInfo(List<GameObject> goList, bool turnHighlightOn, ObjectToHighlight objectToHighlight, bool shouldAffectLight = true)
    {
        _objectsToHighlight.Enqueue(objectToHighlight);

        if (objectToHighlight == ObjectToHighlight.Badges || objectToHighlight == ObjectToHighlight.PopulationGem)
        {
            // A new list is needed each time because the queue holds the reference; refilling the
            // old list would change badge lists already queued.
            _badgeList = new List<PSSpecies>();
            for (int i = 0; i < goList.Count; ++i)
            {
                _badgeList.Add(goList[i].GetComponent<PSSpecies>());
            }
            
            _badgesToHighlight.Enqueue(_badgeList); 
        }
        else if (objectToHighlight == ObjectToHighlight.Pips)
        {
            // Pip containers are not queued: each Pips call replaces the set, so the next pip
            // highlight uses the containers stored last.
            _badgeContainers.Clear();
            for (int i = 0; i < goList.Count; ++i)
            {
                BadgeContainer badgeContainers = goList[i].GetComponent<BadgeContainer>();
                _badgeContainers.Add(badgeContainers);
            }
        }

        _enableHighlightOnObjects.Enqueue(turnHighlightOn);
        _shouldAffectLight.Enqueue(shouldAffectLight);
    }
    
    public void HighlightObjectsAndAdjustLight(float speedMultiplier)
    {
        // All three queues are dequeued before the simulation check so they stay aligned even when
        // nothing is animated.
        bool turnHighlightOn = _enableHighlightOnObjects.Dequeue();
        bool affectLight = _shouldAffectLight.Dequeue();
        ObjectToHighlight objectToHighlight = _objectsToHighlight.Dequeue();

        if (EvoManager.Instance.EvoAPI.IsSimulation())
        {
            OnComplete();
            return;
        }

        Sequence lightSequence = DOTween.Sequence();
        // The light is left alone only when highlights are being turned off while it is already
        // on. Otherwise it fades to 0 for highlight-on, or back to its on level for highlight-off.
        if(affectLight && !(!turnHighlightOn && _isDirectionalLightOn))
        {
            _isDirectionalLightOn = !turnHighlightOn;
            // For badges the light returns to _currentLightIntensityWhenOn, so the 0.1 level set
            // by the common spotlight is kept; other objects restore full intensity.
            float lightStartingIntensity = objectToHighlight == ObjectToHighlight.Badges ? _currentLightIntensityWhenOn : _lightIntensity;
            lightSequence.Append(Light.DOIntensity(turnHighlightOn ? 0 : lightStartingIntensity,  LIGHT_ON_OFF_TIME / speedMultiplier));
        }

        switch (objectToHighlight)
        {
            case ObjectToHighlight.Cards: HighlightCards(turnHighlightOn, speedMultiplier); break;
            case ObjectToHighlight.Badges: HighlightBadges(turnHighlightOn, speedMultiplier); break;
            case ObjectToHighlight.Pips: HighlightPips(turnHighlightOn, speedMultiplier); break;
        }

        // OnComplete waits only for the light tween. The material tweens started above are not
        // part of this sequence and are not awaited.
        lightSequence.AppendCallback(() =>
        {
            OnComplete();
        });
    }

    private void HighlightCards(bool turnHighlightOn, float speedMultiplier)
    {
        CardContainer cardContainer = EvoManager.Instance.PlaySpaceController.GetLocalPlayerCardContainer();
        float timeToOn = LIGHT_ON_OFF_TIME / speedMultiplier;
        for (int i = 0; i < cardContainer.Count; ++i)
        {
            // Cards use a highlight of 0.4, while badges and traits use 0.6; 0 removes it.
            cardContainer.GetItem(i).CardView.TweenPropertyValueOnMaterial("_Highlighting", turnHighlightOn ? 0.4f : 0, timeToOn);
        }
    }

    private void HighlightBadges(bool turnHighlightOn, float speedMultiplier)
    {
        float timeToOn = LIGHT_ON_OFF_TIME / speedMultiplier;

        // Reads the head of the badge queue and dequeues it after, so badge lists are used in the
        // order they were stored.
        for (int i = 0; i < _badgesToHighlight.Peek().Count; ++i)
        {
            _badgesToHighlight.Peek()[i].SpeciesView.TweenPropertyValueOnMaterial("_Highlighting", turnHighlightOn ? 0.6f : 0f, timeToOn);
        }

        _badgesToHighlight.Dequeue();
    }

    /// <summary>
    /// Not queued and no OnComplete call: returns a sequence that joins one tween per species,
    /// pairing speciesList[i] with traitList[i], so traitList needs at least as many entries.
    /// </summary>
    public Sequence HighlightTraits(List<PSSpecies> speciesList, List<int> traitList, bool turnHighlightOn, float speedMultiplier)
    {
        Sequence sequence = DOTween.Sequence();
        
        float timeToOn = LIGHT_ON_OFF_TIME / speedMultiplier;
        for (int i = 0; i < speciesList.Count; ++i)
        {
            sequence.Join(speciesList[i].SpeciesView.TweenPropertyValueOnTraitMaterial(traitList[i], "_Highlighting", turnHighlightOn ? 0.6f : 0f, timeToOn));
        }

        return sequence;
    }
    
    private void HighlightPips(bool turnHighlightOn, float speedMultiplier)
    {
        // Collects the pips on each species in the stored containers, including pips held on a
        // FatTissue trait.
        _pipsList.Clear();
        for (int j = 0; j < _badgeContainers.Count; ++j)
        {
            BadgeContainer badgeContainer = _badgeContainers[j];
            for (int k = 0; k < badgeContainer.Count; ++k)
            {
                PSSpecies psSpecies = badgeContainer.GetItem(k);
                for (int l = 0; l < psSpecies.FoodPips.Count; ++l)
                {
                    _pipsList.Add(psSpecies.FoodPips[l]);
                }

                if (psSpecies.HasTrait("FatTissue"))
                {
                    PSTrait fatTrait = psSpecies.GetTrait("FatTissue");
                    for (int l = 0; l < fatTrait.FoodPipsOnTrait.Count; ++l)
                    {
                        _pipsList.Add(fatTrait.FoodPipsOnTrait[l]);
                    }
                }
            }
        }

        // While pips are highlighted, the watering hole's floating pips lose their glow; turning
        // highlights off sets them back to Available.
        if (turnHighlightOn)
        {
            for (int l = 0; l < _pipsList.Count; ++l)
            {
                _pipsList[l].TweenHighlightOn(LIGHT_ON_OFF_TIME / speedMultiplier);
            }
            
            EvoManager.Instance.PlaySpaceController.WateringHole.TweenGlowsOnAllCurrentFloatingPips(GlowState.None, LIGHT_ON_OFF_TIME / speedMultiplier);
        }
        else
        {
            for (int l = 0; l < _pipsList.Count; ++l)
            {
                _pipsList[l].TweenHighlightOff(LIGHT_ON_OFF_TIME / speedMultiplier);
            }
            
            EvoManager.Instance.PlaySpaceController.WateringHole.TweenGlowsOnAllCurrentFloatingPips(GlowState.Available, LIGHT_ON_OFF_TIME / speedMultiplier);
        }
    }

    public Tweener SetLightOn(float duration)
    {
        // The flag changes only once the fade completes.
        return Light.DOIntensity(_lightIntensity, duration).OnComplete(() => { _isDirectionalLightOn = true; });
    }
    
    public Tweener SetLightOff(float duration)
    {
        return Light.DOIntensity(0, duration).OnComplete(()=> { _isDirectionalLightOn = false; });
    }

    public void StoreSetPlayerSpotlightInfo(int playerNum, bool enable, bool useCommonSpotlight = false, bool affectMainLight = false)
    {
        // The player number becomes a UI index when stored, and that index later picks the
        // spotlight or position.
        int playerId = EvoManager.Instance.PlayerToUIIndex(playerNum);
        _spotlightAnimationInfoQueue.Enqueue(new SpotlightAnimationInfo(playerId, enable, useCommonSpotlight, affectMainLight));
    }

    public void SetSpotlight(float speedMultiplier)
    {
        // Plays the oldest queued request, so each call needs one earlier
        // StoreSetPlayerSpotlightInfo.
        SetSpotlight(_spotlightAnimationInfoQueue.Dequeue(), speedMultiplier);
    }

    public void SetSpotlight(SpotlightAnimationInfo spotlightInfo, float speedMultiplier)
    {
        if (spotlightInfo.UseCommonSpotlight)
        {
            SetAndTweenCommonSpotlight(spotlightInfo.PlayerUIIndex, spotlightInfo.EnableSpotlight, spotlightInfo.AffectMainLight, speedMultiplier);
        }
        else
        {
            SetPlayerSpotlight(spotlightInfo, speedMultiplier);
        }
    }

    private void SetHighlightsOnButton(bool enable, float totalTime)
    {
        // Recorded so later code switches the button highlight off only when it is on.
        _isEndTurnHighlightOn = enable;
        EvoManager.Instance.PlaySpaceController.WorldSpaceUI.EndTurnButton.SetButtonHighlight(enable, totalTime);
    }

    public void SetAndTweenCommonSpotlight(int playerPos, bool enableSpotlight, bool affectMainLight, float speedMultiplier)
    {
        Sequence spotlightSequence = DOTween.Sequence();
        // Each step lasts 0.5 s divided by speedMultiplier, for example 0.25 s at speed 2.
        float halfTime = 0.5f / speedMultiplier;

        if (affectMainLight)
        {
            // The flag changes at once, but _currentLightIntensityWhenOn changes only when the
            // sequence ends.
            _isDirectionalLightOn = !enableSpotlight;
        }

        if (enableSpotlight)
        {
            // A lit spotlight glides to the new player and skips the move if already there. An
            // unlit one snaps into place, then fades up to 14 while, with affectMainLight, the
            // main light dims to 0.1.
            if (SpotLight.gameObject.activeInHierarchy)
            {
                Vector3 newPosition = SpotLightPositions[playerPos].position;
                if(_spotLightTransform.position != newPosition)
                {
                    spotlightSequence.Append(_spotLightTransform.DOMove(newPosition, halfTime));
                }
            }
            else
            {
                _spotLightTransform.position = SpotLightPositions[playerPos].position;
                SpotLight.gameObject.SetActive(true);

                if (affectMainLight)
                {
                    spotlightSequence.Append(Light.DOIntensity(0.1f, halfTime));
                }
                spotlightSequence.Join(SpotLight.DOIntensity(14f, halfTime));
            }

            // Lighting UI index 0 highlights the end turn button; moving to another index removes
            // that highlight.
            if (playerPos == 0) SetHighlightsOnButton(true, halfTime);
            else if (_isEndTurnHighlightOn) SetHighlightsOnButton(false, halfTime);
        }

        if (!enableSpotlight)
        {
            if (affectMainLight)
            {
                spotlightSequence.Append(Light.DOIntensity(_lightIntensity, 0.5f / speedMultiplier));
            }
            if (SpotLight.gameObject.activeInHierarchy)
            {
                spotlightSequence.Join(SpotLight.DOIntensity(0f, 0.5f / speedMultiplier));
            }

            if (_isEndTurnHighlightOn) SetHighlightsOnButton(false, halfTime);

            // The spotlight object is deactivated only after the fades finish.
            spotlightSequence.AppendCallback(() =>
            {
                SpotLight.gameObject.SetActive(false);;
            });
        }
        
        spotlightSequence.AppendCallback(() =>
        {
            OnSetAndTweenSpotlightComplete(enableSpotlight, affectMainLight);
        });
    }

    private void OnSetAndTweenSpotlightComplete(bool enableSpotlight, bool affectMainLight)
    {
        if (affectMainLight)
        {
            // Keeps the dimmed level, so later badge highlight-off fades return to 0.1 rather than
            // full light while the common spotlight is on.
            _currentLightIntensityWhenOn = enableSpotlight ? 0.1f : _lightIntensity;
        }
        OnComplete();
    }

    private void SetPlayerSpotlight(SpotlightAnimationInfo spotlightInfo, float speedMultiplier)
    {
        Sequence spotlightSequence = DOTween.Sequence();
        float halfTime = 0.5f / speedMultiplier;

        // Indexes the list trimmed by Initialize, so PlayerUIIndex must be below its count.
        Light playerSpotlight = PlayerSpotLights[spotlightInfo.PlayerUIIndex];

        // Enabling a spotlight that is already enabled, or disabling a disabled one, tweens
        // nothing and only calls OnComplete.
        if (spotlightInfo.EnableSpotlight && !playerSpotlight.enabled)
        {
            playerSpotlight.enabled = true;
            ++_numberOfSpotlightsActive;

            // The main light fades out with the spotlight only if it is still on.
            if (_isDirectionalLightOn)
            {
                _isDirectionalLightOn = false;
                spotlightSequence.Append(Light.DOIntensity(0, halfTime));
                spotlightSequence.Join(playerSpotlight.DOIntensity(14f, halfTime));
            }
            else
            {
                spotlightSequence.Append(playerSpotlight.DOIntensity(14f, halfTime));
            }
            
            if (spotlightInfo.PlayerUIIndex == 0) SetHighlightsOnButton(true, halfTime);
        }

        if (!spotlightInfo.EnableSpotlight && playerSpotlight.enabled)
        {
            // The main light comes back only when the last per-player spotlight goes off: with two
            // lit, disabling one leaves the count at 1 and the scene dark.
            if (--_numberOfSpotlightsActive == 0)
            {
                _isDirectionalLightOn = true;
                spotlightSequence.Append(Light.DOIntensity(_lightIntensity, 0.5f / speedMultiplier));
                spotlightSequence.Join(playerSpotlight.DOIntensity(0, 0.5f / speedMultiplier));
            }
            else
            {
                spotlightSequence.Append(playerSpotlight.DOIntensity(0, 0.5f / speedMultiplier));
            }

            if (spotlightInfo.PlayerUIIndex == 0)
                SetHighlightsOnButton(false, halfTime);

            // The Light component is disabled only after its fade to 0, so the dimming stays
            // visible.
            spotlightSequence.AppendCallback(() =>
            {
                playerSpotlight.enabled = false;
            });
        }

        spotlightSequence.AppendCallback(() =>
        {
            OnComplete(); 
        });
    }
}

/// <summary>
/// Holds one queued spotlight request until SetSpotlight plays it.
/// </summary>
public class SpotlightAnimationInfo
{
    public int PlayerUIIndex;
    public bool EnableSpotlight;
    public bool UseCommonSpotlight;
    public bool AffectMainLight;

    public SpotlightAnimationInfo(int playerUIIndex, bool enableSpotlight, bool useCommonSpotlight, bool affectMainLight)
    {
        PlayerUIIndex = playerUIIndex;
        EnableSpotlight = enableSpotlight;
        UseCommonSpotlight = useCommonSpotlight;
        AffectMainLight = affectMainLight;
    }
}
