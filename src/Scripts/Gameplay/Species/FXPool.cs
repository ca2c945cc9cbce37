/*
 * Keeps reusable pools of short-lived particle effects and shows one tutorial highlight at a time.
 * Awake pre-creates inactive copies of each effect prefab. Callers take a copy with a Get method,
 * and each effect's own timer later hands it back through AddFXToRelevantPool, which stops it,
 * deactivates it and puts it in the list for its type. A pool grows by one when it is empty, so a
 * Get never runs out. Tutorial highlights are created on first use, cached, and tracked by object
 * and enum value so DisableTutorialFX or a timed callback can hide them.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace Evo.PlaySpace {
    public class FXPool : MonoBehaviour {

        /// <summary>
        /// These prefabs are cloned into the pools. HornsSmashFX is the exception: its object is
        /// never cloned, only activated and handed out as one shared effect.
        /// </summary>
        public GameObject GemNumberFX;
        public GameObject StarvationFX;
        public GameObject NewPopFX;
        public GameObject HornsSmashFX;
        public GameObject TraitPipFX;
        public GameObject FoodBagScoreFX;
        public GameObject BodySizeModifierFX;
        public GameObject BodySizeModifiedTellFX;

        public GameObject FX_TutorialBadgeGlowPrefab;                   // Monster continent card
        public GameObject FX_TutorialBodySizePlayerGlowPrefab;          // Player Bar
        public GameObject FX_TutorialBodySizeOpponentGlowPrefab;        // Opponent Bar
        public GameObject FX_TutorialDeckGlowPrefab; 
        public GameObject FX_TutorialDinoGlowPrefab;
        public GameObject FX_TutorialEndTurnPrefab;
        public GameObject FX_TutorialPopulationSizeGlowPrefab;          
        public GameObject FX_TutorialSmallBadgeGlowPrefab;
        public GameObject FX_TutorialStarvationPrefab;
        public GameObject FX_TutorialTraitGlowPrefab;
        public GameObject FX_TutorialUndoPrefab;
        public GameObject FX_TutorialYourTurnBarPrefab;

        /// <summary>
        /// Cached tutorial instances, each created from its prefab the first time its case is
        /// requested and afterwards only deactivated, never destroyed here.
        /// </summary>
        GameObject FX_TutorialBadgeGlow;
        GameObject FX_TutorialBodySizeGlow;
        GameObject FX_TutorialBodySizeOpponentGlow;
        GameObject FX_TutorialDeckGlow;
        GameObject FX_TutorialDinoGlow;
        GameObject FX_TutorialEndTurn;
        GameObject FX_TutorialPopulationSizeGlow;
        GameObject FX_TutorialSmallBadgeGlow;
        GameObject FX_TutorialStarvation;
        GameObject FX_TutorialTraitGlow;
        GameObject FX_TutorialUndo;
        GameObject FX_TutorialYourTurnBar;
        /// <summary>
        /// Trail renderers of the last enabled tutorial object, fetched again on each enable.
        /// </summary>
        private TrailRenderer[] fxTrails = null;

        /// <summary>
        /// Pools of inactive instances. Get and return both work at the end of the list, so removal
        /// needs no shifting and the most recently returned instance is handed out first.
        /// </summary>
        List<StarvationFX> _starvationFXPool = new List<StarvationFX>();
        List<GemNumberFX> _gemNumberFXPool = new List<GemNumberFX>();
        List<NewPopFX> _newPopFXPool = new List<NewPopFX>();
        List<TraitPipFX> _traitPipFXPool = new List<TraitPipFX>();
        List<FoodBagScoreFX> _foodBagScoreFXPool = new List<FoodBagScoreFX>();
        List<BodySizeModifierFX> _bodySizeModiferFXPool = new List<BodySizeModifierFX>();
        List<BodySizeModifiedTellFX> _bodySizeModifiedTellFXPool = new List<BodySizeModifiedTellFX>();

        /// <summary>
        /// Cached component of the HornsSmashFX object, looked up once in Awake.
        /// </summary>
        HornsSmashFX _hornsSmashFX;

        /// <summary>
        /// The tutorial object currently shown, or null; DisableTutorialFX uses it to know what to
        /// hide.
        /// </summary>
        GameObject TutorialFXEnabledGameObject;
        /// <summary>
        /// Enum value of the last request, kept so a delayed callback can check that the same
        /// effect is still the one showing.
        /// </summary>
        EvoSequence.TutorialFX TutorialFXEnabled;

        void Awake() {

            // Prewarming lets the first several requests of each kind reuse copies made here
            // instead of instantiating during play; beyond these counts, the Get methods create
            // one more copy per request.
            AddNewGemNumberFXToPool(5);
            AddNewNewPopFXToPool(2);
            AddNewStarvationFXToPool(8);
            AddNewTraitPipFXToPool(8);
            AddNewFoodBagScoreFXToPool(4);
            AddNewBodySizeModifierFXToPool(2);
            AddNewBodySizeModifiedTellFXToPool(2);

            // The component is read from the existing object, so every GetHornsSmashFX caller
            // receives this same instance.
            _hornsSmashFX = HornsSmashFX.GetComponent<HornsSmashFX>();
        }

        public NewPopFX GetNewPopFXFromPool() {
            // An empty pool gets exactly one new instance, so the removal below always finds an
            // element. For example, with 2 copies prewarmed and none returned, the third call
            // creates a third copy.
            if (_newPopFXPool.Count == 0) {
                AddNewNewPopFXToPool();
            }

            // The instance is handed out still inactive; nothing here activates or starts it.
            NewPopFX returnFX = _newPopFXPool[_newPopFXPool.Count - 1];
            _newPopFXPool.RemoveAt(_newPopFXPool.Count - 1);

            return returnFX;
        }

        /// <summary>
        /// Copies are deactivated right after Instantiate, so their Update timers stay idle until
        /// they are taken from the pool and activated.
        /// </summary>
        void AddNewNewPopFXToPool(int count = 1) {
            for (int i = 0; i < count; i++) {
                GameObject FX = Instantiate(NewPopFX);
                FX.SetActive(false);
                _newPopFXPool.Add(FX.GetComponent<NewPopFX>());
            }
        }

        /// <summary>
        /// Return path for a finished effect: particles are stopped and cleared before deactivation
        /// so a reused copy starts empty. The list does not check whether the instance is already
        /// pooled, so each instance must be returned only once per use.
        /// </summary>
        void AddNewPopFXToPool(NewPopFX newPopFX) {
            newPopFX.StopPlayback();
            newPopFX.gameObject.SetActive(false);
            _newPopFXPool.Add(newPopFX);
        }

        /// <summary>
        /// The starvation and trait-pip pools start with 8 copies, the largest prewarm, so
        /// instantiation only happens when more than 8 are out at once.
        /// </summary>
        public StarvationFX GetStarvationFXFromPool() {
            if (_starvationFXPool.Count == 0) {
                AddNewStarvationFXToPool();
            }

            StarvationFX returnFX = _starvationFXPool[_starvationFXPool.Count - 1];
            _starvationFXPool.RemoveAt(_starvationFXPool.Count - 1);

            return returnFX;
        }

        void AddNewStarvationFXToPool(int count = 1) {
            for (int i = 0; i < count; i++) {
                GameObject FX = Instantiate(StarvationFX);
                FX.SetActive(false);
                _starvationFXPool.Add(FX.GetComponent<StarvationFX>());
            }
        }

        void AddStarvationFXToPool(StarvationFX starvationFX) {
            starvationFX.StopPlayback();
            starvationFX.gameObject.SetActive(false);
            _starvationFXPool.Add(starvationFX);
        }

        public GemNumberFX GetGemNumberFXFromPool() {
            if (_gemNumberFXPool.Count == 0) {
                AddNewGemNumberFXToPool();
            }

            GemNumberFX returnFX = _gemNumberFXPool[_gemNumberFXPool.Count - 1];
            _gemNumberFXPool.RemoveAt(_gemNumberFXPool.Count - 1);

            return returnFX;
        }

        void AddNewGemNumberFXToPool(int count = 1) {
            for (int i = 0; i < count; i++) {
                GameObject FX = Instantiate(GemNumberFX);
                FX.SetActive(false);
                _gemNumberFXPool.Add(FX.GetComponent<GemNumberFX>());
            }
        }

        void AddGemNumberFXToPool(GemNumberFX gemFX) {
            gemFX.StopPlayback();
            gemFX.gameObject.SetActive(false);
            _gemNumberFXPool.Add(gemFX);
        }

        public TraitPipFX GetNewTraitPipFXFromPool() {
            if (_traitPipFXPool.Count == 0) {
                AddNewTraitPipFXToPool();
            }

            TraitPipFX returnFX = _traitPipFXPool[_traitPipFXPool.Count - 1];
            _traitPipFXPool.RemoveAt(_traitPipFXPool.Count - 1);

            return returnFX;
        }

        void AddNewTraitPipFXToPool(int count = 1) {
            for (int i = 0; i < count; i++) {
                GameObject FX = Instantiate(TraitPipFX);
                FX.SetActive(false);
                _traitPipFXPool.Add(FX.GetComponent<TraitPipFX>());
            }
        }

        void AddTraitPipFXToPool(TraitPipFX fx) {
            fx.StopPlayback();
            fx.gameObject.SetActive(false);
            _traitPipFXPool.Add(fx);
        }

        public FoodBagScoreFX GetFoodBagScoreFXFromPool() {
            if (_foodBagScoreFXPool.Count == 0) {
                AddNewFoodBagScoreFXToPool();
            }

            FoodBagScoreFX returnFX = _foodBagScoreFXPool[_foodBagScoreFXPool.Count - 1];
            _foodBagScoreFXPool.RemoveAt(_foodBagScoreFXPool.Count - 1);

            return returnFX;
        }

        void AddNewFoodBagScoreFXToPool(int count = 1) {
            for (int i = 0; i < count; i++) {
                GameObject FX = Instantiate(FoodBagScoreFX);
                FX.SetActive(false);
                _foodBagScoreFXPool.Add(FX.GetComponent<FoodBagScoreFX>());
            }
        }

        void AddFoodBagScoreFXToPool(FoodBagScoreFX fx) {
            fx.StopPlayback();
            fx.gameObject.SetActive(false);
            _foodBagScoreFXPool.Add(fx);
        }

        public BodySizeModifierFX GetBodySizeModifierFXFromPool() {
            if (_bodySizeModiferFXPool.Count == 0) {
                AddNewBodySizeModifierFXToPool();
            }

            BodySizeModifierFX returnFX = _bodySizeModiferFXPool[_bodySizeModiferFXPool.Count - 1];
            _bodySizeModiferFXPool.RemoveAt(_bodySizeModiferFXPool.Count - 1);

            return returnFX;
        }

        void AddNewBodySizeModifierFXToPool(int count = 1) {
            for (int i = 0; i < count; i++) {
                GameObject FX = Instantiate(BodySizeModifierFX);
                FX.SetActive(false);
                _bodySizeModiferFXPool.Add(FX.GetComponent<BodySizeModifierFX>());
            }
        }

        void AddBodySizeModifierFXToPool(BodySizeModifierFX fx) {
            fx.StopPlayback();
            fx.gameObject.SetActive(false);
            _bodySizeModiferFXPool.Add(fx);
        }

        public BodySizeModifiedTellFX GetBodySizeModifiedTellFXFromPool() {
            if (_bodySizeModifiedTellFXPool.Count == 0) {
                AddNewBodySizeModifiedTellFXToPool();
            }

            BodySizeModifiedTellFX returnFX = _bodySizeModifiedTellFXPool[_bodySizeModifiedTellFXPool.Count - 1];
            _bodySizeModifiedTellFXPool.RemoveAt(_bodySizeModifiedTellFXPool.Count - 1);

            return returnFX;
        }

        void AddNewBodySizeModifiedTellFXToPool(int count = 1) {
            for (int i = 0; i < count; i++) {
                GameObject FX = Instantiate(BodySizeModifiedTellFX);
                FX.SetActive(false);
                _bodySizeModifiedTellFXPool.Add(FX.GetComponent<BodySizeModifiedTellFX>());
            }
        }

        void AddBodySizeModifiedTellFXToPool(BodySizeModifiedTellFX fx) {
            fx.StopPlayback();
            fx.gameObject.SetActive(false);
            _bodySizeModifiedTellFXPool.Add(fx);
        }

        /// <summary>
        /// Activates the shared object on every call and returns the same component, so overlapping
        /// users share and move one effect instead of getting separate copies.
        /// </summary>
        public HornsSmashFX GetHornsSmashFX() {
            HornsSmashFX.SetActive(true);
            return _hornsSmashFX;
        }

        /// <summary>
        /// Dispatches on runtime type to the matching return method. Only the seven pooled kinds
        /// are handled; a HornsSmashFX or a plain SpeciesFXBase passed here is left as it is.
        /// </summary>
        public void AddFXToRelevantPool(SpeciesFXBase fx) {
            if (fx is GemNumberFX) {
                AddGemNumberFXToPool(fx as GemNumberFX);
            }
            else if (fx is NewPopFX) {
                AddNewPopFXToPool(fx as NewPopFX);
            }
            else if (fx is StarvationFX) {
                AddStarvationFXToPool(fx as StarvationFX);
            }
            else if (fx is TraitPipFX) {
                AddTraitPipFXToPool(fx as TraitPipFX);
            }
            else if (fx is FoodBagScoreFX) {
                AddFoodBagScoreFXToPool(fx as FoodBagScoreFX);
            }
            else if (fx is BodySizeModifierFX) {
                AddBodySizeModifierFXToPool(fx as BodySizeModifierFX);
            }
            else if (fx is BodySizeModifiedTellFX) {
                AddBodySizeModifiedTellFXToPool(fx as BodySizeModifiedTellFX);
            }
        }

        bool _isPlayingStatusBarAnimation = false;
        /// <summary>
        /// Each case creates its instance only if the cached field is empty (Unity's
        /// destroyed-object check also counts as empty) and records it as the enabled object. The
        /// shared block after the switch then clears its trails and activates it.
        /// </summary>
        public void EnableTutorialFX(EvoSequence.TutorialFX fxToEnable) {
            switch (fxToEnable) {
                case EvoSequence.TutorialFX.None:
                    // None hides the current effect and leaves the enabled object null, so the
                    // block after the switch does nothing.
                    DisableTutorialFX();
                    break;
                case EvoSequence.TutorialFX.FX_TutorialBadgeGlow:
                    if (!FX_TutorialBadgeGlow) {
                        FX_TutorialBadgeGlow = Instantiate(FX_TutorialBadgeGlowPrefab);
                    }
                    TutorialFXEnabledGameObject = FX_TutorialBadgeGlow;
                    break;
                case EvoSequence.TutorialFX.FX_TutorialBodySizePlayerGlow:
                    if (!FX_TutorialBodySizeGlow) {
                        FX_TutorialBodySizeGlow = Instantiate(FX_TutorialBodySizePlayerGlowPrefab);
                    }
                    TutorialFXEnabledGameObject = FX_TutorialBodySizeGlow;
                    break;
                // This value maps to the opponent body-size instance; the player glow comes from
                // FX_TutorialBodySizePlayerGlow.
                case EvoSequence.TutorialFX.FX_TutorialBodySizeGlow:
                    if (!FX_TutorialBodySizeOpponentGlow) {
                        FX_TutorialBodySizeOpponentGlow = Instantiate(FX_TutorialBodySizeOpponentGlowPrefab);
                    }
                    TutorialFXEnabledGameObject = FX_TutorialBodySizeOpponentGlow;
                    break;
                case EvoSequence.TutorialFX.FX_TutorialDeckGlow:
                    if (!FX_TutorialDeckGlow) {
                        FX_TutorialDeckGlow = Instantiate(FX_TutorialDeckGlowPrefab);
                    }
                    TutorialFXEnabledGameObject = FX_TutorialDeckGlow;
                    break;
                case EvoSequence.TutorialFX.FX_TutorialDinoGlow:
                    if (!FX_TutorialDinoGlow) {
                        FX_TutorialDinoGlow = Instantiate(FX_TutorialDinoGlowPrefab);
                    }
                    TutorialFXEnabledGameObject = FX_TutorialDinoGlow;
                    break;
                case EvoSequence.TutorialFX.FX_TutorialEndTurn:
                    if (!FX_TutorialEndTurn) {
                        FX_TutorialEndTurn = Instantiate(FX_TutorialEndTurnPrefab);
                    }
                    TutorialFXEnabledGameObject = FX_TutorialEndTurn;
                    break;
                case EvoSequence.TutorialFX.FX_TutorialPopulationSizeGlow:
                    if (!FX_TutorialPopulationSizeGlow) {
                        FX_TutorialPopulationSizeGlow = Instantiate(FX_TutorialPopulationSizeGlowPrefab);
                    }
                    TutorialFXEnabledGameObject = FX_TutorialPopulationSizeGlow;
                    break;
                case EvoSequence.TutorialFX.FX_TutorialSmallBadgeGlow:
                    if (!FX_TutorialSmallBadgeGlow) {
                        FX_TutorialSmallBadgeGlow = Instantiate(FX_TutorialSmallBadgeGlowPrefab);
                    }
                    // Both small-badge values share one instance, so its position is reset to the
                    // prefab's each time to undo the left variant's move.
                    FX_TutorialSmallBadgeGlow.transform.position = FX_TutorialSmallBadgeGlowPrefab.transform.position;
                    TutorialFXEnabledGameObject = FX_TutorialSmallBadgeGlow;
                    break;
                case EvoSequence.TutorialFX.FX_TutorialSmallBadgeGlowLeft:
                    if (!FX_TutorialSmallBadgeGlow)
                    {
                        FX_TutorialSmallBadgeGlow = Instantiate(FX_TutorialSmallBadgeGlowPrefab);
                    }
                    // The left variant moves that same shared instance to a fixed world position;
                    // switching back goes through the reset above.
                    FX_TutorialSmallBadgeGlow.transform.position = new Vector3(-4.9f, 1.58f, -7.25f);
                    TutorialFXEnabledGameObject = FX_TutorialSmallBadgeGlow;
                    break;
                case EvoSequence.TutorialFX.FX_TutorialStarvation:
                    if (!FX_TutorialStarvation) {
                        FX_TutorialStarvation = Instantiate(FX_TutorialStarvationPrefab);
                    }
                    TutorialFXEnabledGameObject = FX_TutorialStarvation;
                    break;
                case EvoSequence.TutorialFX.FX_TutorialTraitGlow:                 
                    if (!FX_TutorialTraitGlow) {
                        FX_TutorialTraitGlow = Instantiate(FX_TutorialTraitGlowPrefab);
                    }
                    TutorialFXEnabledGameObject = FX_TutorialTraitGlow;
                    break;
                case EvoSequence.TutorialFX.FX_TutorialUndo:
                    if (!FX_TutorialUndo) {
                        FX_TutorialUndo = Instantiate(FX_TutorialUndoPrefab);
                    }
                    TutorialFXEnabledGameObject = FX_TutorialUndo;
                    break;
                case EvoSequence.TutorialFX.FX_TutorialYourTurnBar:                  
                    if (!FX_TutorialYourTurnBar) {
                        FX_TutorialYourTurnBar = Instantiate(FX_TutorialYourTurnBarPrefab);
                    }
                    TutorialFXEnabledGameObject = FX_TutorialYourTurnBar;
                    break;
                // An unlisted value leaves the previous enabled object in place, so the block
                // below shows it again while TutorialFXEnabled records the new value.
                default:
                    break;
            }

            TutorialFXEnabled = fxToEnable;
            if(TutorialFXEnabledGameObject != null) {

                // Trails are cleared before activation so a reused instance does not draw a streak
                // from where it was last shown.
                fxTrails = TutorialFXEnabledGameObject.GetComponentsInChildren<TrailRenderer>();
                if (fxTrails != null) {
                    for (int i = 0; i < fxTrails.Length; i++) {
                        fxTrails[i].Clear();
                    }
                }

                TutorialFXEnabledGameObject.SetActive(true);
                // The starvation highlight hides itself after 5 seconds through a DOTween timer.
                // The callback captures this enum value, so it only hides the highlight if
                // starvation is still the enabled effect at that moment.
                if (fxToEnable == EvoSequence.TutorialFX.FX_TutorialStarvation) {
                    Sequence missedFXToDisableSeq = DOTween.Sequence();
                    missedFXToDisableSeq.AppendInterval(5.0f);
                    missedFXToDisableSeq.AppendCallback(() => { DisableEndTurnFXIfActive(fxToEnable); });
                }
            }
        }

        public void InstantiateIfNull(GameObject prefab, GameObject instance) {
            if(instance == null) {
                instance = Instantiate(prefab);
            }
        }

        /// <summary>
        /// Hides and forgets the current tutorial object but keeps its cached instance for reuse;
        /// with nothing enabled, the first block is skipped. The status-bar step runs independently
        /// of it.
        /// </summary>
        public void DisableTutorialFX() {
            if (TutorialFXEnabledGameObject != null) {
                TutorialFXEnabledGameObject.SetActive(false);
                TutorialFXEnabledGameObject = null;
                TutorialFXEnabled = EvoSequence.TutorialFX.None;
            }

            if (_isPlayingStatusBarAnimation) {
                // Turns off the status-bar text scaling on the bottom player's nameplate, which
                // the flag marks as running.
                EvoManager.Instance.PlaySpaceController.WorldSpaceUI.GetNameplateForPlayerPosition(PlayerPosInPlaySpace.Bottom).PlayStatusBarTextScale(false);
                _isPlayingStatusBarAnimation = false;
            }
        }

        /// <summary>
        /// Guarded hide used by the delayed starvation callback: if another tutorial effect was
        /// enabled in the meantime, the values differ and nothing is hidden.
        /// </summary>
        public void DisableEndTurnFXIfActive(EvoSequence.TutorialFX fx) {
            if (TutorialFXEnabled == fx) {
                DisableTutorialFX();
            }
        }
    }
}
