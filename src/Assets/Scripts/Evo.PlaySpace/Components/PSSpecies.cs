/*
 * Drives the table badge for one species: it keeps its own display counters for population, base
 * body size and food on population, and maps them onto gem number sprites, ring meshes and pip
 * anchor transforms. Trait slots, carnivore textures, claws, glows and hot spot tweens are set
 * from the same state. Awake caches the resting trait positions, and Initialize must then run
 * before any trait, food or glow call, because those read Species and BadgeContainer. Reset
 * returns the badge to a blank state and clears both references. Trait changes also drive the
 * shared intelligence avatar when this badge belongs to the bottom player.
 */
using Core.API;
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

namespace Evo.PlaySpace
{
    public class PSSpecies : MonoBehaviour
    {
        /// <summary>
        /// Indexed by population minus one, so a population of 3 shows RingMeshes[2].
        /// </summary>
        public Mesh[] RingMeshes;
        public MeshFilter RingMeshFilter;

        public PSTrait[] Traits;
        public List<HotSpotGlow> TraitGlows = new List<HotSpotGlow>();
        public HotSpotGlow BodySizeGlow;
        public HotSpotGlow PopulationGlow;
        public SpeciesGlow SpeciesGlow;
        public SpeciesClaws SpeciesClaws;

        public Transform AvatarCoin;
        public Transform PopulationGem;
        public Transform BodySizeGem;

        public SpriteRenderer PopulationIndicator;
        public SpriteRenderer BodySizeIndicator;

        public Transform BodySizeChild;
        public Transform PopulationChild;

        /// <summary>
        /// Anchor slots for population and for the food on it; both counters index this list
        /// directly.
        /// </summary>
        public List<Transform> PopulationPips = new List<Transform>();
        /// <summary>
        /// Sprite for value n sits at index n - 1, so index 0 shows 1.
        /// </summary>
        public List<Sprite> GemNumbers = new List<Sprite>();

        public Transform FoodSpawnPosition;

        public SpeciesAnimator SpeciesAnimator;
        public GameObject FossilBadge;

        public bool CanHoverOver = true;
        [HideInInspector] public SpeciesView SpeciesView;

        [HideInInspector] public ISpecies Species;
        [HideInInspector] public BadgeContainer BadgeContainer;
        [HideInInspector] public List<FoodPip> FoodPips = new List<FoodPip>();
        [HideInInspector] public List<Transform> PipLockSpots = new List<Transform>();
        /// <summary>
        /// Cleared by Reset.
        /// </summary>
        [HideInInspector] public bool IsReadyForIntelligentAttack;

        Transform _transform;
        /// <summary>
        /// Sized to EvoAPI.MaximumTraits in Initialize and Reset; true marks a slot shown face down
        /// as "Hidden".
        /// </summary>
        bool[] _traitHidden;

        /// <summary>
        /// Displayed population; it also picks the ring mesh, the gem sprite and the next free
        /// population pip.
        /// </summary>
        int _populationDisplaying;
        /// <summary>
        /// Base body size; changed only by calls that pass baseBodySizeModified as true.
        /// </summary>
        int _bodySize;
        int _bodySizeDisplaying;
        /// <summary>
        /// Food on population, kept no higher than the population by RemovePopulation.
        /// </summary>
        int _foodPopulationDisplaying;

        bool _populationHotSpotActive;
        bool _bodysizeHotSpotActive;
        /// <summary>
        /// Hot spot flags stop a repeated Available or None state from starting the same tween
        /// twice; the trait arrays hold exactly three slots.
        /// </summary>
        bool[] _traitHotSpotActive = new bool[3];
        Vector3[] _originalTraitLocalPositions = new Vector3[3];

        /// <summary>
        /// Caches the resting local position of the first three traits so a scaled up trait hot
        /// spot can move back to it; Traits needs at least three entries here.
        /// </summary>
        void Awake()
        {
            _transform = transform;
            SpeciesView = GetComponent<SpeciesView>();
            SpeciesAnimator = GetComponentInChildren<SpeciesAnimator>();

            for (int i = 0; i < 3; i++)
            {
                _originalTraitLocalPositions[i] = Traits[i].transform.localPosition;
            }
        }

        /// <summary>
        /// Species and BadgeContainer are assigned first, because AddPopulation reads Species and
        /// later trait calls read BadgeContainer.
        /// </summary>
        public void Initialize(ISpecies species, int avatarIndex, int avatarColor, BadgeContainer badgeContainer)
        {
            BadgeContainer = badgeContainer;
            Species = species;

            SpeciesView.SetAvatarAndTextures(avatarIndex, avatarColor);

            _traitHidden = new bool[EvoManager.Instance.EvoAPI.MaximumTraits];

            // Outside sequence mode the body size and population children always show; in sequence
            // mode the sequence manager decides.
            BodySizeChild.gameObject.SetActive(!EvoManager.Instance.PlaySpaceController.IsSequenceMode || EvoManager.Instance.PlaySpaceController.SequenceManager.ShowBodySize);
            PopulationChild.gameObject.SetActive(!EvoManager.Instance.PlaySpaceController.IsSequenceMode || EvoManager.Instance.PlaySpaceController.SequenceManager.ShowPopulation);

            if (EvoManager.Instance.PlaySpaceController.IsSequenceMode && !EvoManager.Instance.PlaySpaceController.SequenceManager.ShowTraits)
            {
                foreach (PSTrait trait in Traits)
                {
                    trait.TraitBoxChild.gameObject.SetActive(false);
                }
            }

            // Counters are expected to be zero here, from a new object or from Reset, so adding
            // the starting values sets them; a starting population of 2 shows GemNumbers[1] and
            // RingMeshes[1].
            AddPopulation(EvoManager.Instance.EvoAPI.StartingPopulation);
            AddBodySize(EvoManager.Instance.EvoAPI.StartingBodySize, true);

            CanHoverOver = true;
        }

        /// <summary>
        /// Returns the badge to a blank state so it can be reused for another species.
        /// </summary>
        public void Reset()
        {
            // Detaches the badge from its current parent before its scale is set back to 1.
            _transform.parent = null;
            _transform.localScale = new Vector3(1f, 1f, 1f);

            _bodySize = 0;
            _bodySizeDisplaying = 0;
            _populationDisplaying = 0;
            _foodPopulationDisplaying = 0;

            BodySizeIndicator.sprite = GemNumbers[0];
            PopulationIndicator.sprite = GemNumbers[0];

            _traitHidden = new bool[EvoManager.Instance.EvoAPI.MaximumTraits];
            RingMeshFilter.mesh = RingMeshes[0];

            //reset all traits
            for (int i = 0; i < EvoManager.Instance.EvoAPI.MaximumTraits; i++)
            {
                // Passing -1 as the speed multiplier makes SetTextureAndClaws skip the claw
                // retract animation. ClearTrait still reads BadgeContainer, so this loop has to
                // run before BadgeContainer is set to null below.
                ClearTrait(i, true, -1f);
            }

            //reset all food
            foreach (FoodPip foodPip in FoodPips)
            {
                // Each food pip is disabled before the list is emptied, so none stay on the table
                // without an owner.
                foodPip.DisablePip();
            }

            FoodPips.Clear();

            //restart each trait in array
            foreach (PSTrait trait in Traits)
            {
                trait.Reset();
            }

            //hide fossil and restore texture
            FossilBadge.SetActive(false);
            SpeciesView.SetOmnivoreTexture(true);

            //reset materials to original looks
            SpeciesView.ChangePropertyValueOnMaterial("_Highlighting", 0f);
            SpeciesView.ResetDissolve();
            SpeciesView.ResetTransparency();

            //reset any glow fx
            SpeciesGlow.Reset();

            PopulationGlow.NoGlow();
            BodySizeGlow.NoGlow();

            for (int i = 0; i < TraitGlows.Count; i++)
            {
                TraitGlows[i].NoGlow();
            }

            ResetAnimator();

            //clear species and badge container, 
            Species = null;
            // Set to null last, because the trait clearing above needs the container.
            BadgeContainer = null;
            IsReadyForIntelligentAttack = false;
        }

        /// <summary>
        /// Puts the animator child back at its fixed resting local pose, stops its object animator
        /// and sets the claws to none.
        /// </summary>
        void ResetAnimator()
        {
            SpeciesAnimator.transform.localPosition = new Vector3(0f, 0.1f, -0.3f);
            SpeciesAnimator.transform.localEulerAngles = Vector3.zero;
            SpeciesAnimator.transform.localScale = new Vector3(1f, 1f, 1f);
            SpeciesAnimator.ObjectAnimator.enabled = false;
            SpeciesAnimator.SetClawsToNone();
        }

        /// <summary>
        /// Shows the stored base body size on the gem, e.g. a base size of 3 shows GemNumbers[2].
        /// </summary>
        public void ShowBaseBodysize(bool shouldPermanentlyDisableFX)
        {
            BodySizeIndicator.sprite = GemNumbers[_bodySize - 1];
            SpeciesGlow.DisableBodySizeModifiedFX(shouldPermanentlyDisableFX);
        }

        public void ShowModifiedBodysize(bool isCarnivoreReveal = false,
            bool shouldPermanentlyDisableFX = false)
        {
        }

        public void ShowDefenseBodysize()
        {
        }

        public void ShowAttackingBodysize()
        {
        }

        /// <summary>
        /// Only when baseBodySizeModified is true do _bodySize and the gem sprite change; a call
        /// with false leaves both as they are.
        /// </summary>
        public void AddBodySize(int change, bool baseBodySizeModified = true)
        {
            //display base body size duriduring allocation/undo empty/ tall tusk loss
            //everything else is doesn't modify the actual body size
            if (baseBodySizeModified)
            {
                _bodySize += change;
                BodySizeIndicator.sprite = GemNumbers[_bodySize - 1];
            }
        }

        public void RemoveBodySize(int change, bool baseBodySizeModified = true)
        {
            //display base body size during allocation/undo empty/ tall tusk loss
            //everything else doesn't modify the actual body size
            if (baseBodySizeModified)
            {
                _bodySize -= change;
                BodySizeIndicator.sprite = GemNumbers[_bodySize - 1];
            }
        }

        /// <summary>
        /// Returns the base body size as this badge tracks it, not a value read from ISpecies.
        /// </summary>
        public int GetTotalBodySize()
        {
            return _bodySize;
        }

        /// <summary>
        /// Adds to the displayed population, then updates the gem and the ring to match; a
        /// population of 0 plus 2 gives GemNumbers[1] and RingMeshes[1].
        /// </summary>
        public void AddPopulation(int populationToAdd)
        {
            _populationDisplaying += populationToAdd;
            PopulationIndicator.sprite = GemNumbers[_populationDisplaying - 1];
            AdjustRingBasedOnPopulation();

            if (Species.HasFaceUpTrait("PackHunting") && Species.HasFaceUpTrait("Carnivore"))
            {
                // Passes false, so AddBodySize leaves _bodySize and its gem unchanged.
                AddBodySize(populationToAdd, false);
            }
        }

        /// <summary>
        /// Lowers the displayed population. The food count is clamped so it never exceeds what
        /// remains: with population 4, food 3 and 2 removed, both end at 2.
        /// </summary>
        public void RemovePopulation(int populationToRemove)
        {
            _populationDisplaying -= populationToRemove;

            if (_foodPopulationDisplaying > _populationDisplaying)
            {
                _foodPopulationDisplaying = _populationDisplaying;
            }

            // When the population reaches zero, the gem sprite and ring mesh keep their last
            // values, since there is no index for zero.
            if (_populationDisplaying > 0)
            {
                PopulationIndicator.sprite = GemNumbers[_populationDisplaying - 1];
                AdjustRingBasedOnPopulation();

                if (Species.HasFaceUpTrait("PackHunting") && Species.HasFaceUpTrait("Carnivore"))
                {
                    RemoveBodySize(populationToRemove, false);
                }
            }
        }

        /// <summary>
        /// Returns the pip for the next food token, then counts it; with no food yet it returns
        /// PopulationPips[0] and the count becomes 1. Callers place the food pip themselves.
        /// </summary>
        public Transform AddFoodOnPopulation(FoodType foodType)
        {
            Transform t = PopulationPips[_foodPopulationDisplaying];
            _foodPopulationDisplaying += 1;

            return t;
        }

        public int GetTotalFoodOnPopulation()
        {
            return _foodPopulationDisplaying;
        }

        public int GetTotalPopulation()
        {
            return _populationDisplaying;
        }

        /// <summary>
        /// The pip just past the last population, where a new one would go; a population of 3
        /// returns PopulationPips[3].
        /// </summary>
        public Transform GetNewPopulationTransform()
        {
            return PopulationPips[_populationDisplaying];
        }

        /// <summary>
        /// The pip of the last population; a population of 3 returns PopulationPips[2].
        /// </summary>
        public Transform GetCurrentPopulationTransform()
        {
            return PopulationPips[_populationDisplaying - 1];
        }

        /// <summary>
        /// Resets only the counter; food pip objects in FoodPips are not touched.
        /// </summary>
        public void ClearFood()
        {
            _foodPopulationDisplaying = 0;
        }

        /// <summary>
        /// Only the "Population" container is handled; any other name leaves the counter unchanged.
        /// </summary>
        public void ClearFood(string foodContainer, int amount)
        {
            if (foodContainer == "Population")
            {
                _foodPopulationDisplaying -= amount;
            }
        }

        public void AdjustRingBasedOnPopulation()
        {
            RingMeshFilter.mesh = RingMeshes[_populationDisplaying - 1];
        }

        //undo food for a session of a given category
        public void RemoveFood(string foodContainer, int amount)
        {
            // Removes the newest food pips first, disabling each one, then lowers the counter by
            // the same amount. The amount must not exceed FoodPips.Count.
            if (foodContainer == "Population")
            {
                for (int i = 0; i < amount; i++)
                {
                    FoodPip foodPip = FoodPips[FoodPips.Count - 1];
                    FoodPips.RemoveAt(FoodPips.Count - 1);
                    foodPip.DisablePip();
                }

                _foodPopulationDisplaying -= amount;
            }
        }

        public bool IsTraitHidden(int traitSlot)
        {
            return _traitHidden[traitSlot];
        }

        /// <summary>
        /// Shows a face up trait in the slot and clears its hidden flag. If any slot now holds
        /// Carnivore, setAvatarAndTexture takes precedence over setJustPop for the texture, and the
        /// carnivore glow is set only on badges that are not the local player's.
        /// </summary>
        public void SetTraitType(string traitType, int traitSlot,
            bool setAvatarAndTexture = true, bool setCarnivoreFX = true, bool setJustPop = false)
        {
            _traitHidden[traitSlot] = false;
            Traits[traitSlot].SetTraitType(traitType, BadgeContainer.PlayerPosInPlaySpace);

            if (HasTrait("Carnivore"))
            {
                if (setAvatarAndTexture)
                {
                    SpeciesView.SetCarnivoreTexture(true);
                }
                else if (setJustPop)
                {
                    SpeciesView.SetTextureOnPopulation(true);
                }

                if (!BadgeContainer.IsLocalPlayerContainer() && setCarnivoreFX)
                {
                    SpeciesGlow.UpdateCarnivoreFX(GlowState.Available);
                }
            }

            // Reveals the intelligence avatar when the new trait is Intelligence and the avatar is
            // hidden.
            SetIntelligenceMonkeyState(EnvironmentAvatarState.Revealed, traitType);
        }

        /// <summary>
        /// The slot argument is not read; the check covers every slot.
        /// </summary>
        public void SetCarnivoreTexture(int traitSlot)
        {
            if (HasTrait("Carnivore"))
            {
                SpeciesView.SetCarnivoreTexture(true);

                if (!BadgeContainer.IsLocalPlayerContainer())
                {
                    SpeciesGlow.UpdateCarnivoreFX(GlowState.Available);
                }
            }
        }

        /// <summary>
        /// Empties a slot. The avatar state is updated with the old trait type first, because the
        /// next line overwrites it with an empty string. The carnivore check runs after the clear,
        /// so the removed slot no longer counts.
        /// </summary>
        public void ClearTrait(int traitSlot, bool isReset, float speedMultiplier)
        {
            SetIntelligenceMonkeyState(EnvironmentAvatarState.Hidden,
                Traits[traitSlot].TraitType);

            Traits[traitSlot].SetTraitType(string.Empty, BadgeContainer.PlayerPosInPlaySpace);

            //if after removing the trait there is no carnivore on the badge, remove texture and claws
            if (!HasTrait("Carnivore"))
            {
                SetTextureAndClaws(speedMultiplier);

                if (!BadgeContainer.IsLocalPlayerContainer())
                {
                    SpeciesGlow.UpdateCarnivoreFX(GlowState.None);
                }
            }

            if (!isReset)
            {
                ShowModifiedBodysize(false, true);
            }
        }

        /// <summary>
        /// A speed multiplier of exactly -1 sets the omnivore texture without playing the claw
        /// retract animation; Reset uses that value.
        /// </summary>
        void SetTextureAndClaws(float speedMultiplier)
        {
            SpeciesView.SetOmnivoreTexture(true);
            if (speedMultiplier != -1f)
            {
                SpeciesAnimator.ClawsRetractedToNone(false, speedMultiplier);
            }
        }

        //Only takes action if this badge is the bottom player
        void SetIntelligenceMonkeyState(EnvironmentAvatarState newState, string traitType)
        {
            // Only the bottom player's badge drives the shared intelligence avatar.
            if (BadgeContainer.IsBottom())
            {
                IntelligenceAvatar intelligenceMonkey = EvoManager.Instance.PlaySpaceController.IntelligenceMonkey;

                //If the newState passed in is Revealed
                if (newState == EnvironmentAvatarState.Revealed)
                {
                    //if the traitType is Intelligence and the intelligence avatar is hidden
                    if (traitType == "Intelligence" && intelligenceMonkey.IsHidden())
                    {
                        intelligenceMonkey.Reveal();
                    }
                }
                //the Hidden state
                else if (newState == EnvironmentAvatarState.Hidden)
                {
                    //if the traitType is Intelligence and none of the other species on this player have the Intelligence trait
                    if (
                        traitType == "Intelligence" && 
                        !EvoManager.Instance.EvoAPI.GetLocalPlayer().PlayerHasSpeciesWithTrait(traitType)
                        )
                    {
                        // Sends the avatar off only when the local player, as the API reports, has
                        // no species left with Intelligence.
                        intelligenceMonkey.Animate(intelligenceMonkey.WalkOffState);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the fat tissue mesh to show as many slots as the base body size, e.g. size 3 uses
        /// FatTissueTraitMeshes[2]. It returns at once when the species has no FatTissue trait.
        /// </summary>
        public void EnableEmptyFoodPipsOnFatTissue()
        {
            if (!Species.HasTrait("FatTissue"))
            {
                return;
            }

            int traitSlot = Species.GetTraitSlot("FatTissue");
            Traits[traitSlot].SetFatTissueMesh(_bodySize);
        }

        /// <summary>
        /// Shrinks the fat tissue mesh back to the food already displayed on that trait, so empty
        /// slots disappear.
        /// </summary>
        public void DisableEmptyFoodPipsOnFatTissue()
        {
            if (!Species.HasTrait("FatTissue"))
            {
                return;
            }

            int traitSlot = Species.GetTraitSlot("FatTissue");
            Traits[traitSlot].SetFatTissueMeshEqualToFood();
        }

        /// <summary>
        /// Rebuilds the food pips on the fat tissue trait from the food count ISpecies reports
        /// after an undo. The mesh is set to that count, and the count is passed to the animation
        /// handler.
        /// </summary>
        public void SetFoodOnFatTissueOnUndo()
        {
            if (!Species.HasTrait("FatTissue"))
            {
                return;
            }

            int traitSlot = Species.GetTraitSlot("FatTissue");
            int foodOnTrait = Species.GetFoodOnContainer("FatTissue");
            // A carnivore species asks the watering hole for HERBIVORE pips; any other species
            // asks for SCAVENGER pips.
            FoodType foodType = Species.IsCarnivore() ? FoodType.CARNIVORE : FoodType.HERBIVORE;

            PSTrait psTrait = Traits[traitSlot];
            psTrait.SetFatTissueMesh(foodOnTrait);
            BadgeContainer.AnimationHandler.RemoveFoodFromTotalUndoFatTissue(foodOnTrait);

            for (int i = 0; i < foodOnTrait; i++)
            {
                // AddFoodOnTrait advances the trait's own counter and returns the anchor for this
                // pip; for FatTissue the anchors cycle through TraitPips.
                Transform t = psTrait.AddFoodOnTrait();
                FoodPip fp = EvoManager.Instance.PlaySpaceController.WateringHole.GetNextAvailableFoodPipToSpawn(foodType == FoodType.CARNIVORE ? FoodPipType.HERBIVORE : FoodPipType.SCAVENGER, t.transform.position, t, false);
                fp.transform.SetParent(t);
                // Each pip sits 0.05 above its anchor at 0.75 scale, with glow and trail off, and
                // is recorded on the trait so it can be removed later.
                fp.transform.localPosition = Vector3.zero + new Vector3(0f, .05f, 0f);
                psTrait.FoodPipsOnTrait.Add(fp);
                fp.transform.localScale = new Vector3(.75f, .75f, .75f);
                fp.UpdateGlow(GlowState.None);
                fp.UpdateTrail(GlowState.None);
            }
        }

        /// <summary>
        /// Places one pip for each food on the population as ISpecies reports it; the count is read
        /// again on every pass of the loop.
        /// </summary>
        public void SetFoodOnPopulation()
        {
            for (int i = 0; i < Species.GetFoodOnPopulation(); i++)
            {
                // AddFoodOnPopulation advances _foodPopulationDisplaying, so each pass takes the
                // next population pip.
                Transform pt = AddFoodOnPopulation(Species.IsCarnivore() ? FoodType.CARNIVORE : FoodType.HERBIVORE);
                FoodPip fp = EvoManager.Instance.PlaySpaceController.WateringHole.GetNextAvailableFoodPipToSpawn(Species.IsCarnivore() ? FoodPipType.HERBIVORE : FoodPipType.SCAVENGER, pt.position + new Vector3(0f, .05f, 0f), pt, false);

                // The pip is parented to the anchor's parent rather than to the anchor itself; it
                // spawns 0.05 above the anchor at 0.9 scale.
                fp.transform.SetParent(pt.parent);
                fp.UpdateTrail(GlowState.None);

                fp.transform.localScale = new Vector3(.9f, .9f, .9f);

                // Tracked in FoodPips so RemoveFood and Reset can disable it later.
                FoodPips.Add(fp);
            }
        }

        /// <summary>
        /// True when any slot holds the type; a hidden slot only matches "Hidden".
        /// </summary>
        public bool HasTrait(string traitType)
        {
            int slot = GetTraitSlot(traitType);
            return slot == -1 ? false : true;
        }

        //return first instance of the given trait type, -1 if not found
        public int GetTraitSlot(string traitType)
        {
            for (int i = 0; i < Traits.Length; ++i)
            {
                if (Traits[i].TraitType.Equals(traitType))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Returns null when no slot holds the type.
        /// </summary>
        public PSTrait GetTrait(string traitType)
        {
            int index = GetTraitSlot(traitType);
            if (index > -1)
            {
                return Traits[index];
            }
            return null;
        }

        public PSTrait GetTrait(int traitSlot)
        {
            return Traits[traitSlot];
        }

        /// <summary>
        /// A hidden slot is not empty, since its type is "Hidden".
        /// </summary>
        public bool IsTraitEmpty(int traitSlot)
        {
            return Traits[traitSlot].TraitType == string.Empty;
        }

        /// <summary>
        /// Shows the face down mesh and sets the hidden flag; the carnivore texture and FX are left
        /// as they are.
        /// </summary>
        public void HideTrait(int traitSlot)
        {
            Traits[traitSlot].SetTraitType(
                "Hidden",
                BadgeContainer.PlayerPosInPlaySpace
                );
            _traitHidden[traitSlot] = true;
        }

        /// <summary>
        /// Turns off the badge, population, body size and every trait glow; each trait call also
        /// scales any active trait hot spot back down.
        /// </summary>
        public void DisableAllGlows()
        {
            UpdateGlowOnBadge(GlowState.None);
            UpdateGlowOnPopulation(GlowState.None);
            UpdateGlowOnBodySize(GlowState.None);

            for (int i = 0; i < EvoManager.Instance.EvoAPI.MaximumTraits; i++)
            {
                UpdateGlowOnTrait(GlowState.None, i);
            }
        }

        /// <summary>
        /// In sequence mode the glow changes only when the sequence manager allows a trait glow
        /// animation.
        /// </summary>
        public void UpdateGlowOnTrait(GlowState state, int traitSlot, string discardedCardType = "")
        {
            PlaySpaceController controller = EvoManager.Instance.PlaySpaceController;

            bool shouldUpdateGlow = !controller.IsSequenceMode ||
                                    controller.SequenceManager.HasTraitGlowAnimation;

            if (shouldUpdateGlow)
            {
                //if the state we are updating is in the action state, we need to update the hotspot to the sequenceCardType
                string traitType = state == GlowState.Action ? discardedCardType : Traits[traitSlot].TraitType;
                TraitGlows[traitSlot].UpdateGlowState(state, Species.IsCarnivore(), traitType);
                SetTraitHotSpots(state, traitSlot, TraitGlows[traitSlot].GetScalableTransforms());
            }
        }

        /// <summary>
        /// In sequence mode the body size glow changes only when the sequence manager allows it.
        /// </summary>
        public void UpdateGlowOnBodySize(GlowState state)
        {
            PlaySpaceController controller = EvoManager.Instance.PlaySpaceController;

            bool shouldUpdateGlow = !controller.IsSequenceMode ||
                                    controller.SequenceManager.HasBodySizeGlowAnimation;

            if (shouldUpdateGlow)
            {
                BodySizeGlow.UpdateGlowState(state, Species.IsCarnivore(), string.Empty);
                SetBodySizeHotSpot(state, BodySizeGlow.GetScalableTransforms());
            }
        }

        /// <summary>
        /// In sequence mode the population glow changes only when the sequence manager allows it.
        /// </summary>
        public void UpdateGlowOnPopulation(GlowState state)
        {
            
            PlaySpaceController controller = EvoManager.Instance.PlaySpaceController;

            bool shouldUpdateGlow = !controller.IsSequenceMode ||
                                    controller.SequenceManager.HasPopulationGlowAnimation;

            if (shouldUpdateGlow)
            {
                PopulationGlow.UpdateGlowState(state, Species.IsCarnivore(), string.Empty);
                SetPopulationHotSpot(state, PopulationGlow.GetScalableTransforms());
            }
        }

        /// <summary>
        /// Whether the badge is carnivore and whether it belongs to the local player both come from
        /// this badge's state.
        /// </summary>
        public void UpdateGlowOnBadge(GlowState state, bool isSelectable = true, bool isFreetoAttack = false)
        {
            SpeciesGlow.UpdateGlowState(state, Species.IsCarnivore(), isSelectable, BadgeContainer.IsLocalPlayerContainer(), isFreetoAttack);
        }

        /// <summary>
        /// Available scales a trait to 1.25 and lifts it 0.3 on y and z. Slot 0 also moves 0.2 left
        /// and slot 2 moves 0.2 right, so a resting slot 0 at (0.5, 0, 0) moves to (0.3, 0.3, 0.3).
        /// None moves it back to its cached position at scale 1. Any other state leaves the hot
        /// spot as it is.
        /// </summary>
        void SetTraitHotSpots(GlowState state, int index, List<Transform> fxTransforms)
        {
            SpeciesAnimator.ObjectAnimator.enabled = false;

            //scale up the trait
            if (state == GlowState.Available && !_traitHotSpotActive[index])
            {
                _traitHotSpotActive[index] = true;

                //move each trait differently so they don't overlap
                float extraTranslation = 0f;
                if (index == 0)
                {
                    extraTranslation = -0.2f;
                }
                else if (index == 2)
                {
                    extraTranslation = 0.2f;
                }

                Vector3 destination = new Vector3(_originalTraitLocalPositions[index].x + extraTranslation,
                    _originalTraitLocalPositions[index].y + 0.3f, _originalTraitLocalPositions[index].z + 0.3f);

                ScaleHotSpot(Traits[index].transform, true, 1.25f, true, destination);

                // The glow FX transforms are scaled up with the trait; the None branch below
                // scales only the trait back down.
                for (int i = 0; i < fxTransforms.Count; i++)
                {
                    ScaleHotSpot(fxTransforms[i], true, 1.25f, false, Vector3.zero);
                }
            }
            else if (state == GlowState.None && _traitHotSpotActive[index])
            {
                _traitHotSpotActive[index] = false;

                ScaleHotSpot(Traits[index].transform, false, 1.25f, true, _originalTraitLocalPositions[index]);
            }
        }

        /// <summary>
        /// Available scales the population gem and its FX to 1.8; None scales only the gem back to
        /// 1. The flag keeps repeated calls from restarting the tween.
        /// </summary>
        void SetPopulationHotSpot(GlowState state, List<Transform> fxTransforms)
        {
            if (state == GlowState.Available && !_populationHotSpotActive)
            {
                _populationHotSpotActive = true;

                ScaleHotSpot(PopulationGem, true, 1.8f, false, Vector3.zero);

                for (int i = 0; i < fxTransforms.Count; i++)
                {
                    ScaleHotSpot(fxTransforms[i], true, 1.8f, false, Vector3.zero);
                }
            }
            else if (state == GlowState.None && _populationHotSpotActive)
            {
                _populationHotSpotActive = false;
                ScaleHotSpot(PopulationGem, false, 1.8f, false, Vector3.zero);
            }
        }

        /// <summary>
        /// Body size counterpart of the population hot spot, with the same 1.8 scale and the same
        /// flag rule.
        /// </summary>
        void SetBodySizeHotSpot(GlowState state, List<Transform> fxTransforms)
        {
            if (state == GlowState.Available && !_bodysizeHotSpotActive)
            {
                _bodysizeHotSpotActive = true;
                ScaleHotSpot(BodySizeGem, true, 1.8f, false, Vector3.zero);

                for (int i = 0; i < fxTransforms.Count; i++)
                {
                    ScaleHotSpot(fxTransforms[i], true, 1.8f, false, Vector3.zero);
                }
            }
            else if (state == GlowState.None && _bodysizeHotSpotActive)
            {
                _bodysizeHotSpotActive = false;
                ScaleHotSpot(BodySizeGem, false, 1.8f, false, Vector3.zero);
            }
        }

        /// <summary>
        /// Tweens scale over 0.25 seconds to the given scale when going up, or to 1 when going
        /// down. The parameter named transform hides the component's own transform, so the tween
        /// targets the transform passed in.
        /// </summary>
        void ScaleHotSpot(Transform transform, bool scalingUp, float scale, bool shouldTranslate, Vector3 translationDestination)
        {
            float scaleAmount = scalingUp ? scale : 1f;
            
            if (shouldTranslate)
            {
                transform.DOLocalMove(translationDestination, .25f);
            }

            transform.DOScale(new Vector3(scaleAmount, scaleAmount, scaleAmount), .25f);
        }

        /// <summary>
        /// Returns the transform cached in Awake.
        /// </summary>
        public Transform GetTransform()
        {

            return _transform;
        }
    }
}
