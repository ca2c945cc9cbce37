/*
 * Turns game events such as stat changes, trait plays, card deals and discards, feeding,
 * starvation, extinction, phase changes, nameplates, lights and camera moves into entries on
 * animation queues. Most Enqueue methods put the event's data on a data queue and then enqueue an
 * animation trigger with a cached Before or After callback. When that animation later plays, the
 * callback takes the matching data back off in the same first-in, first-out order, hands it to the
 * badge, card container or animator that will move, and lists those objects in the instance's
 * AffectedElements. Because data and animations are queued in pairs, each data entry must be
 * consumed by exactly one callback; otherwise every later callback reads the wrong entry. During
 * trait play, the local player's events (outside scripted sequences and simulations) go to a
 * separate pair of local-player queues, and the LP callback variants read from that same pair.
 */
using Core.API;
using Evo;
using Evo.PlaySpace;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using TMPro;
using Evo.UI;

using AnimationTrigger = Animations.AnimationTrigger;
using AnimationQueue = Animations.AnimationQueue;
using BeforeAnimationInitialization = Animations.BeforeAnimationInitialization;
using OnAnimationComplete = Animations.OnAnimationComplete;
    
/// <summary>
/// Must sit on the same GameObject as a PlaySpaceController: Awake fetches it with GetComponent and
/// immediately writes back to it. That controller supplies every badge container, card container,
/// watering hole and world-space UI element used here.
/// </summary>
public class PlaySpaceAnimator : MonoBehaviour
{
    /// <summary>
    /// Main queue. Every animation that is not routed to the local-player queue plays here, in
    /// enqueue order.
    /// </summary>
    public Animations.AnimationQueue AnimationQueue;
    /// <summary>
    /// Used only when ShouldUseSeparateQueue returns true, so the local player's trait-play
    /// animations can run apart from the main queue.
    /// </summary>
    public Animations.AnimationQueue LocalPlayerAnimationQueue;
    /// <summary>
    /// Holds the payloads that the callbacks on AnimationQueue dequeue. Each entry type must be
    /// enqueued in the same order as the animations that read it.
    /// </summary>
    public AnimationDataQueue AnimationDataQueue;
    /// <summary>
    /// Counterpart of AnimationDataQueue for LocalPlayerAnimationQueue. An LP callback must only
    /// ever read from this queue.
    /// </summary>
    public AnimationDataQueue LocalPlayerAnimationDataQueue;
    /// <summary>
    /// Receives highlight and spotlight settings right before a HighlightObjectsAndAdjustLighting
    /// or SetSpotlight animation is enqueued on its GameObject.
    /// </summary>
    public LightAnimator LightAnimator;

    /// <summary>
    /// Set in Awake from the same GameObject.
    /// </summary>
    private PlaySpaceController _playSpace;
    /// <summary>
    /// Each delegate below is created once in Awake and passed by reference on every Enqueue call,
    /// so no new delegate is allocated per animation.
    /// </summary>
    private Animations.BeforeAnimationInitialization _beforePhaseStart;
    private Animations.OnAnimationComplete _afterPhaseStart;
    private Animations.OnAnimationComplete _afterPhaseEnd;
    private Animations.BeforeAnimationInitialization _beforeAutoFeedStart;
    private Animations.OnAnimationComplete _afterAutoFeedStart;
    private Animations.BeforeAnimationInitialization _beforeOmnivoreFeeding;
    private Animations.BeforeAnimationInitialization _beforeCarnivoreAttack;
    private Animations.BeforeAnimationInitialization _beforeFoodCardDiscard;
    private Animations.OnAnimationComplete _afterFoodCardDiscard;
    private Animations.BeforeAnimationInitialization _beforeAllCardsTuckIn;
    private Animations.BeforeAnimationInitialization _beforeFoodCardReveal;
    private Animations.OnAnimationComplete _afterFoodCardsReveal;
    private Animations.BeforeAnimationInitialization _beforeCardRemoval;
    private Animations.BeforeAnimationInitialization _beforeCardRemovalLP;
    private Animations.BeforeAnimationInitialization _beforeAddBodySize;
    private Animations.BeforeAnimationInitialization _beforeAddBodySizeLP;
    private Animations.BeforeAnimationInitialization _beforeRemoveBodySize;
    private Animations.BeforeAnimationInitialization _beforeRemoveBodySizeLP;
    private Animations.BeforeAnimationInitialization _beforeAddPopulation;
    private Animations.BeforeAnimationInitialization _beforeAddPopulationLP;
    private Animations.BeforeAnimationInitialization _beforeRemovePopulation;
    private Animations.BeforeAnimationInitialization _beforeRemovePopulationLP;
    private Animations.BeforeAnimationInitialization _beforeAddTrait;
    private Animations.BeforeAnimationInitialization _beforeAddTraitLP;
    private Animations.BeforeAnimationInitialization _beforeRemoveTrait;
    private Animations.BeforeAnimationInitialization _beforeRemoveTraitLP;
    private Animations.BeforeAnimationInitialization _beforeNewSpecies;
    private Animations.BeforeAnimationInitialization _beforeNewSpeciesLP;
    private Animations.OnAnimationComplete _afterNewSpecies;
    private Animations.OnAnimationComplete _afterNewSpeciesLP;
    private Animations.OnAnimationComplete _afterExtinction;
    private Animations.BeforeAnimationInitialization _beforeExtinction;
    private Animations.BeforeAnimationInitialization _beforeExtinctionLP;
    private Animations.BeforeAnimationInitialization _beforeFoodToBagPopulation;
    private Animations.BeforeAnimationInitialization _beforeFoodToBagPopulationLP;
    private Animations.BeforeAnimationInitialization _beforeFoodToBagPopulationOnSpeciesExtinction;
    private Animations.BeforeAnimationInitialization _beforeFoodToBagFatTissueOnSpeciesExtinction;
    private Animations.BeforeAnimationInitialization _beforeFertile;
    private Animations.BeforeAnimationInitialization _beforePlayerStarvationEvent;
    private Animations.OnAnimationComplete _afterPlayerStarvationEvent;
    private Animations.BeforeAnimationInitialization _beforeSetFoodOnPlayerSpecies;
    private Animations.BeforeAnimationInitialization _beforeChangeFoodInWH;
    private Animations.BeforeAnimationInitialization _beforeChangeZoomFocus;
    private Animations.BeforeAnimationInitialization _beforeEndTraitPlayTurn;
    private Animations.BeforeAnimationInitialization _beforePlayerTakeTurnUI;
    private Animations.BeforeAnimationInitialization _beforeEndGamePipTally;
    public Transform CrockHole;

    /// <summary>
    /// Each phase is only peeked in BeforePhaseStart and dequeued in AfterPhaseStart, so it stays
    /// available for the whole banner animation.
    /// </summary>
    private Queue<Core.API.Phase> _phaseStartingQueue = new Queue<Core.API.Phase>();
    /// <summary>
    /// Dequeued by AfterPhaseEnding, one entry per EnqueuePhaseEnding call.
    /// </summary>
    private Queue<Core.API.Phase> _phaseEndingQueue = new Queue<Core.API.Phase>();
    /// <summary>
    /// One entry per queued omnivore Feeding animation. Each entry holds a list of parties, and
    /// each party is a list of per-species feeding records.
    /// </summary>
    private Queue<List<List<OmnivoreFeedingAnimationData>>> _omnivoreFeedingAnimationDataQueue = new Queue<List<List<OmnivoreFeedingAnimationData>>>();
    /// <summary>
    /// One entry per Feeding animation queued by EnqueueCarnivoreAttacks. The entry is dequeued in
    /// BeforeCarnivoreAttacks.
    /// </summary>
    private Queue<CarnivoreAttackAnimationData> _playerFoodQueueCarnivore = new Queue<CarnivoreAttackAnimationData>();
    /// <summary>
    /// Parallel with the card-discard queue below: entries at the same position describe one
    /// discard. Both are peeked in BeforeFoodCardDiscard and dequeued together in
    /// AfterFoodCardDiscard.
    /// </summary>
    private Queue<int> _playerFoodCardDiscardQueue = new Queue<int>();
    private Queue<Core.API.Card> _cardIndexFoodCardDiscardQueue = new Queue<Core.API.Card>();
    /// <summary>
    /// Card UIs collected by EnqueueFoodCardReveal. They are used by BeforeFoodCardReveal and
    /// returned to the pool and cleared in AfterFoodCardsReveal.
    /// </summary>
    private List<CardUI> _foodCards = new List<CardUI>();
    /// <summary>
    /// Player numbers consumed one per animation by BeforeEndTraitPlayTurn.
    /// </summary>
    private Queue<int> _endTraitPlayTurnPlayerIndex = new Queue<int>();
    /// <summary>
    /// Indexed by seat: 0 is bottom (and any unmatched seat), 1 left, 2 top, 3 right, as chosen in
    /// GetCardLocationsInWHFromPlayerNumber. The list therefore needs an entry for every seat in
    /// use.
    /// </summary>
    public List<CardLocations> FoodCardWHLocations = new List<CardLocations>();
    /// <summary>
    /// Same seat indexing as FoodCardWHLocations, read by GetCardLocationsTuckInFromPlayerNumber.
    /// </summary>
    public List<CardLocations> FoodCardTuckInLocations = new List<CardLocations>();
    private const string LAST_ROUND_TERM = "Phase_LAST_ROUND_Name";
    private const string INTERFACE_TIPS = "Interface_Tips";
    private const string SFX_TURN = "Turn Notification";
    /// <summary>
    /// Scratch list shared by many Enqueue methods. Each one clears and refills it before handing
    /// it to the queue, so its contents only describe the most recent call. The initial capacity of
    /// 5 only presizes it.
    /// </summary>
    private List<GameObject> _affectedObject = new List<GameObject>(5);

    /// <summary>
    /// The interface-tips banner uses the smaller size. BeforePhaseStart puts the default size back
    /// before showing any ordinary phase name.
    /// </summary>
    private const int PHASE_INDICATOR_INTERFACE_TIPS_FONT_SIZE = 65;
    private const int PHASE_INDICATOR_DEFAULT_FONT_SIZE = 72;

    /// <summary>
    /// Builds all cached callbacks first, then links this animator into the PlaySpaceController
    /// that owns the scene objects.
    /// </summary>
    private void Awake()
    {
        _beforeOmnivoreFeeding = new Animations.BeforeAnimationInitialization(BeforeOmnivoreFeeding);
        _beforeCarnivoreAttack = new Animations.BeforeAnimationInitialization(BeforeCarnivoreAttacks);
        _beforeAddBodySize = new Animations.BeforeAnimationInitialization(BeforeAddBodySizeAnimation);
        _beforeAddBodySizeLP = new Animations.BeforeAnimationInitialization(BeforeAddBodySizeAnimationLP);
        _beforeRemoveBodySize = new Animations.BeforeAnimationInitialization(BeforeRemoveBodySizeAnimation);
        _beforeRemoveBodySizeLP = new Animations.BeforeAnimationInitialization(BeforeRemoveBodySizeAnimationLP);
        _beforeAddPopulation = new Animations.BeforeAnimationInitialization(BeforeAddPopulationAnimation);
        _beforeAddPopulationLP = new Animations.BeforeAnimationInitialization(BeforeAddPopulationAnimationLP);
        _beforeRemovePopulation = new Animations.BeforeAnimationInitialization(BeforeRemovePopulationAnimation);
        _beforeRemovePopulationLP = new Animations.BeforeAnimationInitialization(BeforeRemovePopulationAnimationLP);
        _beforeAddTrait = new Animations.BeforeAnimationInitialization(BeforeAddTraitAnimation);
        _beforeAddTraitLP = new Animations.BeforeAnimationInitialization(BeforeAddTraitAnimationLP);
        _beforeRemoveTrait = new Animations.BeforeAnimationInitialization(BeforeRemoveTraitAnimation);
        _beforeRemoveTraitLP = new Animations.BeforeAnimationInitialization(BeforeRemoveTraitAnimationLP);
        _beforeNewSpecies = new Animations.BeforeAnimationInitialization(BeforeNewSpeciesAnimation);
        _beforeNewSpeciesLP = new Animations.BeforeAnimationInitialization(BeforeNewSpeciesAnimationLP);
        _afterNewSpecies = new Animations.OnAnimationComplete(AfterNewSpeciesAnimation);
        _afterNewSpeciesLP = new Animations.OnAnimationComplete(AfterNewSpeciesAnimationLP);
        _beforeExtinction = new Animations.BeforeAnimationInitialization(BeforeSpeciesExtinct);
        _beforeExtinctionLP = new Animations.BeforeAnimationInitialization(BeforeSpeciesExtinctLP);
        _afterExtinction = new Animations.OnAnimationComplete(AfterSpeciesExtinction);
        _beforeFoodCardDiscard = new Animations.BeforeAnimationInitialization(BeforeFoodCardDiscard);
        _afterFoodCardDiscard = new Animations.OnAnimationComplete(AfterFoodCardDiscard);
        _beforeAutoFeedStart = new Animations.BeforeAnimationInitialization(BeforeAutoFeedStarting);
        _afterAutoFeedStart = new Animations.OnAnimationComplete(AfterAutoFeedStart);
        _beforePhaseStart = new Animations.BeforeAnimationInitialization(BeforePhaseStart);
        _afterPhaseStart = new Animations.OnAnimationComplete(AfterPhaseStart);
        _afterPhaseEnd = new Animations.OnAnimationComplete(AfterPhaseEnding);
        _beforeAllCardsTuckIn = new Animations.BeforeAnimationInitialization(BeforeAllCardsTuckIn);
        _beforeFoodCardReveal = new Animations.BeforeAnimationInitialization(BeforeFoodCardReveal);
        _afterFoodCardsReveal = new Animations.OnAnimationComplete(AfterFoodCardsReveal);

        _beforeFoodToBagPopulationLP = new Animations.BeforeAnimationInitialization(BeforeFoodToBagPopulationLP);
        _beforeFoodToBagPopulation = new Animations.BeforeAnimationInitialization(BeforeFoodToBagPopulation);
        _beforeFoodToBagFatTissueOnSpeciesExtinction = new Animations.BeforeAnimationInitialization(BeforeFoodToBagFatTissueOnSpeciesExtinction);
     
        _beforeCardRemoval = new Animations.BeforeAnimationInitialization(BeforeCardRemoval);
        _beforeCardRemovalLP = new Animations.BeforeAnimationInitialization(BeforeCardRemovalLP);
        _beforeFertile = new Animations.BeforeAnimationInitialization(BeforeFertile);
        _beforeSetFoodOnPlayerSpecies = new Animations.BeforeAnimationInitialization(BeforeSetFoodOnPlayerSpecies);
        _beforePlayerStarvationEvent = new Animations.BeforeAnimationInitialization(BeforePlayerStarvationEvent);
        _afterPlayerStarvationEvent = new Animations.OnAnimationComplete(AfterPlayerStarvationEvent);

        _beforeChangeFoodInWH = new Animations.BeforeAnimationInitialization(BeforeChangeFoodInWH);
        _beforeEndTraitPlayTurn = new Animations.BeforeAnimationInitialization(BeforeEndTraitPlayTurn);
        _beforePlayerTakeTurnUI = new Animations.BeforeAnimationInitialization(BeforePlayerTakeTurnUI);
        _beforeEndGamePipTally = new Animations.BeforeAnimationInitialization(BeforeEndGamePipTally);

        _playSpace = GetComponent<PlaySpaceController>();
        // Gives the controller a back-reference so it can reach this animator. If no
        // PlaySpaceController sits on this GameObject, this line throws.
        _playSpace.SceneAnimator = this;
    }

    /// <summary>
    /// Only Fertile groups are animated. The first entry's change type decides for the whole list,
    /// so the list must be non-empty. For any other type, the loop builds records it never stores
    /// and nothing is enqueued. Fertile data always goes to the main queues, whoever the player is.
    /// </summary>
    public void EnqueueGroupStatChangeAnimation(List<Core.EvoScript.SpeciesStatChangeInfo> groupStatChangeInfo)
    {
        bool isFertile = groupStatChangeInfo[0].ChangeType == SpeciesStatChangeType.Fertile;
        if (isFertile)
        {
            // The group size goes in first so BeforeFertile knows how many add-population records
            // belong to this one pulse. Example: 3 fertile species push a count of 3 and then
            // three records.
            AnimationDataQueue.TraitPlayData.EnqueueGroupCount(groupStatChangeInfo.Count);
        }

        for (int i = 0; i < groupStatChangeInfo.Count; i++)
        {
            Core.EvoScript.SpeciesStatChangeInfo ssfi = groupStatChangeInfo[i];
            TraitPlayAnimationData traitPlayAnimationData = new TraitPlayAnimationData();
            traitPlayAnimationData.PlayerIndex = ssfi.Player.PlayerNum;
            // The badge is later found by this position in the player's species list, not by the
            // species object.
            traitPlayAnimationData.SpeciesIndex = ssfi.Player.AllSpecies.IndexOf(ssfi.Species);
            traitPlayAnimationData.Species = ssfi.Species;
            traitPlayAnimationData.ChangeAmount = ssfi.Amount;

            if (isFertile)
            {
                traitPlayAnimationData.ChangeType = SpeciesStatChangeType.Fertile;
                // The pulse animation targets the slot holding the Fertile trait on that species.
                traitPlayAnimationData.TraitSlot = ssfi.Species.GetTraitSlot("Fertile");
                AnimationDataQueue.TraitPlayData.EnqueueAddPopulationData(traitPlayAnimationData);
            }
        }

        if (isFertile)
        {
            // A single TraitPulse animation covers the whole group.
            AnimationQueue.Enqueue(AnimationTrigger.TraitPulse, null, _beforeFertile);
        }
    }

    /// <summary>
    /// Dequeues the group count and then exactly that many records, in the order
    /// EnqueueGroupStatChangeAnimation stored them. This keeps the shared add-population queue
    /// aligned with later single EnqueueAddPopulation entries.
    /// </summary>
    private void BeforeFertile(Animations.AnimationInstance instance)
    {
        int groupCount = AnimationDataQueue.TraitPlayData.DequeueGroupCount();

        for (int i = 0; i < groupCount; i++)
        {
            TraitPlayAnimationData data = AnimationDataQueue.TraitPlayData.DequeueAddPopulationData();
            PSSpecies speciesBadge = _playSpace.BadgeContainers[data.PlayerIndex].GetItem(data.SpeciesIndex);
            int traitSlot = data.TraitSlot;
            // True marks the stat change as an increase. Each badge also gets a Fertile pulse on
            // the stored slot, and its SpeciesAnimator object becomes an affected element.
            speciesBadge.SpeciesAnimator.StoreStatChangeAnimationInfo(data, true);
            speciesBadge.SpeciesAnimator.StoreTraitPulseInformation(traitSlot, speciesBadge.Traits[traitSlot].transform, false, TraitPulseType.Fertile, speciesBadge.SpeciesAnimator.TraitAnimators[traitSlot], null);
            instance.AffectedElements.Add(speciesBadge.SpeciesAnimator.gameObject);
        }
    }

    /// <summary>
    /// Queues one AddBodySize animation carrying the full change amount. The data queue, animation
    /// queue and callback are all picked from one ShouldUseSeparateQueue result so the LP callback
    /// reads from the LP data queue.
    /// </summary>
    public void EnqueueAddBodySize(IPlayer player, ISpecies species, int change, SpeciesStatChangeType changeType, Card discardedCard)
    {
        TraitPlayAnimationData traitPlayAnimationData = new TraitPlayAnimationData();
        traitPlayAnimationData.PlayerIndex = player.PlayerNum;
        traitPlayAnimationData.Species = species;
        traitPlayAnimationData.ChangeAmount = change;
        traitPlayAnimationData.DiscardedCard = discardedCard;
        traitPlayAnimationData.ChangeType = changeType;

        // Evaluated once and reused for all three choices; mixing queues would leave a record
        // stranded on one data queue while the other callback dequeues.
        bool shouldUseSeparateQueue = ShouldUseSeparateQueue(player);
        AnimationDataQueue animationDataQueue = shouldUseSeparateQueue ? LocalPlayerAnimationDataQueue : AnimationDataQueue;
        AnimationQueue animationQueue = shouldUseSeparateQueue ? LocalPlayerAnimationQueue : AnimationQueue;
        BeforeAnimationInitialization beforeDelegate = shouldUseSeparateQueue ? _beforeAddBodySizeLP : _beforeAddBodySize;

        animationDataQueue.TraitPlayData.EnqueueAddBodySizeData(traitPlayAnimationData);
        animationQueue.Enqueue(AnimationTrigger.AddBodySize, null, player.PlayerType, beforeDelegate);
    }

    private void BeforeAddBodySizeAnimation(Animations.AnimationInstance instance)
    {
        BeforeAddBodySizeAnimationHelper(instance, false);
    }

    private void BeforeAddBodySizeAnimationLP(Animations.AnimationInstance instance)
    {
        BeforeAddBodySizeAnimationHelper(instance, true);
    }

    /// <summary>
    /// Takes the next add-body-size record from whichever data queue belongs to the animation queue
    /// this callback was registered on. It stores it on the species badge as an increase (true) and
    /// marks that badge as affected.
    /// </summary>
    private void BeforeAddBodySizeAnimationHelper(Animations.AnimationInstance instance, bool shouldUseSeparateQueue)
    {
        AnimationDataQueue animationDataQueue = shouldUseSeparateQueue ? LocalPlayerAnimationDataQueue : AnimationDataQueue;
        TraitPlayAnimationData traitPlayData = animationDataQueue.TraitPlayData.DequeueAddBodySizeData();

        // The badge is located by the species object in the owning player's container.
        PSSpecies speciesBadge = _playSpace.BadgeContainers[traitPlayData.PlayerIndex].GetItem(traitPlayData.Species);
        Evo.PlaySpace.SpeciesAnimator speciesAnimator = speciesBadge.SpeciesAnimator;
        speciesAnimator.StoreStatChangeAnimationInfo(traitPlayData, true);

        instance.AffectedElements.Add(speciesBadge.gameObject);
    }

    /// <summary>
    /// Mirror of EnqueueAddBodySize for a decrease. No discarded card is recorded here.
    /// </summary>
    public void EnqueueRemoveBodySize(IPlayer player, ISpecies species, int change, SpeciesStatChangeType changeType)
    {
        TraitPlayAnimationData traitPlayAnimationData = new TraitPlayAnimationData();
        traitPlayAnimationData.PlayerIndex = player.PlayerNum;
        traitPlayAnimationData.Species = species;
        traitPlayAnimationData.ChangeAmount = change;
        traitPlayAnimationData.ChangeType = changeType;

        bool shouldUseSeparateQueue = ShouldUseSeparateQueue(player);
        AnimationDataQueue animationDataQueue = shouldUseSeparateQueue ? LocalPlayerAnimationDataQueue : AnimationDataQueue;
        AnimationQueue animationQueue = shouldUseSeparateQueue ? LocalPlayerAnimationQueue : AnimationQueue;
        BeforeAnimationInitialization beforeDelegate = shouldUseSeparateQueue ? _beforeRemoveBodySizeLP : _beforeRemoveBodySize;

        animationDataQueue.TraitPlayData.EnqueueRemoveBodySizeData(traitPlayAnimationData);
        animationQueue.Enqueue(AnimationTrigger.RemoveBodySize, null, player.PlayerType, beforeDelegate);
    }

    private void BeforeRemoveBodySizeAnimation(Animations.AnimationInstance instance)
    {
        BeforeRemoveBodySizeAnimationHelper(instance, false);
    }

    private void BeforeRemoveBodySizeAnimationLP(Animations.AnimationInstance instance)
    {
        BeforeRemoveBodySizeAnimationHelper(instance, true);
    }

    /// <summary>
    /// Same flow as the add helper, but it reads from the remove-body-size queue and passes false
    /// so the badge animates a decrease.
    /// </summary>
    private void BeforeRemoveBodySizeAnimationHelper(Animations.AnimationInstance instance, bool shouldUseSeparateQueue)
    {
        AnimationDataQueue animationDataQueue = shouldUseSeparateQueue ? LocalPlayerAnimationDataQueue : AnimationDataQueue;
        TraitPlayAnimationData traitPlayData = animationDataQueue.TraitPlayData.DequeueRemoveBodySizeData();

        PSSpecies speciesBadge = _playSpace.BadgeContainers[traitPlayData.PlayerIndex].GetItem(traitPlayData.Species);
        Evo.PlaySpace.SpeciesAnimator speciesAnimator = speciesBadge.SpeciesAnimator;
        speciesAnimator.StoreStatChangeAnimationInfo(traitPlayData, false);
        instance.AffectedElements.Add(speciesBadge.gameObject);
    }

    /// <summary>
    /// Splits the change into one-point steps, each with its own record and AddPopulation
    /// animation. Example: change 3 queues three animations of ChangeAmount 1. A change of 0 or
    /// less queues nothing.
    /// </summary>
    public void EnqueueAddPopulation(IPlayer player, ISpecies species, int change, SpeciesStatChangeType changeType, Card discardedCard)
    {
        for (int i = 1; i <= change; i++)
        {
            TraitPlayAnimationData traitPlayAnimationData = new TraitPlayAnimationData();
            traitPlayAnimationData.PlayerIndex = player.PlayerNum;
            traitPlayAnimationData.Species = species;
            traitPlayAnimationData.ChangeAmount = 1;
            traitPlayAnimationData.DiscardedCard = discardedCard;
            traitPlayAnimationData.ChangeType = changeType;

            // Re-evaluated on every step. The same inputs give the same result, so all steps land
            // on the same queue.
            bool shouldUseSeparateQueue = ShouldUseSeparateQueue(player);
            AnimationDataQueue animationDataQueue = shouldUseSeparateQueue ? LocalPlayerAnimationDataQueue : AnimationDataQueue;
            AnimationQueue animationQueue = shouldUseSeparateQueue ? LocalPlayerAnimationQueue : AnimationQueue;
            BeforeAnimationInitialization beforeDelegate = shouldUseSeparateQueue ? _beforeAddPopulationLP : _beforeAddPopulation;

            animationDataQueue.TraitPlayData.EnqueueAddPopulationData(traitPlayAnimationData);
            animationQueue.Enqueue(AnimationTrigger.AddPopulation, null, player.PlayerType, beforeDelegate);
        }
    }
    private void BeforeAddPopulationAnimation(Animations.AnimationInstance instance)
    {
        BeforeAddPopulationHelper(instance, false);
    }

    private void BeforeAddPopulationAnimationLP(Animations.AnimationInstance instance)
    {
        BeforeAddPopulationHelper(instance, true);
    }

    /// <summary>
    /// Dequeues one single-step record per AddPopulation animation and stores it on the badge as an
    /// increase.
    /// </summary>
    private void BeforeAddPopulationHelper(Animations.AnimationInstance instance, bool shouldUseSeparateQueue)
    {
        AnimationDataQueue animationDataQueue = shouldUseSeparateQueue ? LocalPlayerAnimationDataQueue : AnimationDataQueue;
        TraitPlayAnimationData traitPlayData = animationDataQueue.TraitPlayData.DequeueAddPopulationData();
        PSSpecies speciesBadge = _playSpace.BadgeContainers[traitPlayData.PlayerIndex].GetItem(traitPlayData.Species);
        speciesBadge.SpeciesAnimator.StoreStatChangeAnimationInfo(traitPlayData, true);
        instance.AffectedElements.Add(speciesBadge.gameObject);
    }

    /// <summary>
    /// Unlike the add path, the loss is queued as one record with the full amount. For carnivore
    /// and horn losses, a FoodToBag animation is queued ahead of RemovePopulation on the same
    /// queue, and both callbacks read this one record.
    /// </summary>
    public void EnqueueRemovePopulation(IPlayer player, ISpecies species, int change, SpeciesStatChangeType changeType)
    {
        TraitPlayAnimationData traitPlayAnimationData = new TraitPlayAnimationData();
        traitPlayAnimationData.PlayerIndex = player.PlayerNum;
        traitPlayAnimationData.Species = species;
        traitPlayAnimationData.ChangeAmount = change;
        traitPlayAnimationData.ChangeType = changeType;

        bool shouldUseSeparateQueue = ShouldUseSeparateQueue(player);
        AnimationDataQueue animationDataQueue = shouldUseSeparateQueue ? LocalPlayerAnimationDataQueue : AnimationDataQueue;
        AnimationQueue animationQueue = shouldUseSeparateQueue ? LocalPlayerAnimationQueue : AnimationQueue;
        BeforeAnimationInitialization foodToBagBeforeDelegate = shouldUseSeparateQueue ? _beforeFoodToBagPopulationLP : _beforeFoodToBagPopulation;
        BeforeAnimationInitialization popDeathBeforeDelegate = shouldUseSeparateQueue ? _beforeRemovePopulationLP : _beforeRemovePopulation;

        // Enqueued before either animation so the FoodToBag callback can peek it and the
        // RemovePopulation callback can dequeue it afterwards.
        animationDataQueue.TraitPlayData.EnqueueRemovePopulationData(traitPlayAnimationData);

        // Only these two change types move food back to the bag before the population drops.
        if (changeType == SpeciesStatChangeType.CarnivoreAttack || changeType == SpeciesStatChangeType.Horns)
        {
            animationQueue.Enqueue(AnimationTrigger.FoodToBag, null, foodToBagBeforeDelegate);
        }
        
        animationQueue.Enqueue(AnimationTrigger.RemovePopulation, null, player.PlayerType, popDeathBeforeDelegate);
    }

    private void BeforeRemovePopulationAnimation(Animations.AnimationInstance instance)
    {
        BeforeRemovePopulationHelper(instance, false);
    }

    private void BeforeRemovePopulationAnimationLP(Animations.AnimationInstance instance)
    {
        BeforeRemovePopulationHelper(instance, true);
    }

    /// <summary>
    /// Dequeues the record that the FoodToBag callback, if one was queued, only peeked. It then
    /// stores it on the badge as a decrease.
    /// </summary>
    private void BeforeRemovePopulationHelper(Animations.AnimationInstance instance, bool shouldUseSeparateQueue)
    {
        AnimationDataQueue animationDataQueue = shouldUseSeparateQueue ? LocalPlayerAnimationDataQueue : AnimationDataQueue;
        TraitPlayAnimationData traitPlayData = animationDataQueue.TraitPlayData.DequeueRemovePopulationData();
        PSSpecies speciesBadge = _playSpace.BadgeContainers[traitPlayData.PlayerIndex].GetItem(traitPlayData.Species);
        speciesBadge.SpeciesAnimator.StoreStatChangeAnimationInfo(traitPlayData, false);
        instance.AffectedElements.Add(speciesBadge.gameObject);
    }

    private void BeforeFoodToBagPopulation(Animations.AnimationInstance instance)
    {
        BeforeFoodToBagPopulationHelper(instance, false);
    }

    private void BeforeFoodToBagPopulationLP(Animations.AnimationInstance instance)
    {
        BeforeFoodToBagPopulationHelper(instance, true);
    }

    /// <summary>
    /// Peeks rather than dequeues: the RemovePopulation callback queued right after this animation
    /// still needs the same record.
    /// </summary>
    private void BeforeFoodToBagPopulationHelper(Animations.AnimationInstance instance, bool shouldUseSeparateQueue)
    {
        AnimationDataQueue animationDataQueue = shouldUseSeparateQueue ? LocalPlayerAnimationDataQueue : AnimationDataQueue;
        TraitPlayAnimationData traitPlayData = animationDataQueue.TraitPlayData.PeekRemovePopulationData();

        BadgeContainerAnimationHandler badgeContainerAnimator = _playSpace.BadgeContainers[traitPlayData.PlayerIndex].AnimationHandler;
        PSSpecies speciesBadge = _playSpace.BadgeContainers[traitPlayData.PlayerIndex].GetItem(traitPlayData.Species);

        // Treats the badge's current totals as the values before the loss. Food that no longer
        // fits on the remaining population goes to the bag. Example: population 5 with 4 food
        // losing 2 leaves room for 3, so 4 - 3 = 1 pip moves. With only 2 food the result is -1,
        // which is clamped to 0.
        int foodAmount = speciesBadge.GetTotalFoodOnPopulation() - (speciesBadge.GetTotalPopulation() - traitPlayData.ChangeAmount);
        foodAmount = Mathf.Max(foodAmount, 0);

        int badgeIndex = _playSpace.BadgeContainers[traitPlayData.PlayerIndex].GetIndexOf(speciesBadge);

        // The badge's position in its container and the "Population" source label tell the
        // container animator where the pips leave from.
        badgeContainerAnimator.StoreInfoForFoodToBagAnimation(badgeIndex, foodAmount, "Population");

        instance.AffectedElements.Add(badgeContainerAnimator.gameObject);
    }

    /// <summary>
    /// discardedCard is read for its CardType even on a reset, so it must not be null. On a reset,
    /// the record keeps the trait type but drops the card itself.
    /// </summary>
    public void EnqueueAddTrait(IPlayer player, ISpecies species, Card discardedCard, int traitSlot, bool isUndo, bool hideTrait, bool isReset)
    {
        TraitPlayAnimationData traitPlayAnimationData = new TraitPlayAnimationData();
        traitPlayAnimationData.PlayerIndex = player.PlayerNum;
        traitPlayAnimationData.Species = species;
        traitPlayAnimationData.TraitToChange = discardedCard.CardType;
        traitPlayAnimationData.DiscardedCard = isReset ? null : discardedCard;
        traitPlayAnimationData.TraitSlot = traitSlot;
        traitPlayAnimationData.HideTrait = hideTrait;
        traitPlayAnimationData.IsUndo = isUndo;
        traitPlayAnimationData.IsReset = isReset;

        bool shouldUseSeparateQueue = ShouldUseSeparateQueue(player);
        AnimationDataQueue animationDataQueue = shouldUseSeparateQueue ? LocalPlayerAnimationDataQueue : AnimationDataQueue;
        AnimationQueue animationQueue = shouldUseSeparateQueue ? LocalPlayerAnimationQueue : AnimationQueue;
        BeforeAnimationInitialization beforeDelegate = shouldUseSeparateQueue ? _beforeAddTraitLP : _beforeAddTrait;

        animationDataQueue.TraitPlayData.EnqueueAddTraitData(traitPlayAnimationData);
        animationQueue.Enqueue(AnimationTrigger.AddTrait, null, player.PlayerType, beforeDelegate);
    }

    private void BeforeAddTraitAnimation(Animations.AnimationInstance instance)
    {
        BeforeAddTraitAnimationHelper(instance, false);
    }

    private void BeforeAddTraitAnimationLP(Animations.AnimationInstance instance)
    {
        BeforeAddTraitAnimationHelper(instance, true);
    }

    /// <summary>
    /// Dequeues the next add-trait record from the matching data queue and gives it to the badge's
    /// SpeciesAnimator, which holds the slot, hide, undo and reset flags for the animation.
    /// </summary>
    private void BeforeAddTraitAnimationHelper(Animations.AnimationInstance instance, bool shouldUseSeparateQueue)
    {
        AnimationDataQueue animationDataQueue = shouldUseSeparateQueue ? LocalPlayerAnimationDataQueue : AnimationDataQueue;

        TraitPlayAnimationData traitPlayData = animationDataQueue.TraitPlayData.DequeueAddTraitData();

        PSSpecies speciesBadge = _playSpace.BadgeContainers[traitPlayData.PlayerIndex].GetItem(traitPlayData.Species);

        speciesBadge.SpeciesAnimator.StoreAddTraitInfo(traitPlayData);

        instance.AffectedElements.Add(speciesBadge.gameObject);
    }

    /// <summary>
    /// The removed trait card is stored as DiscardedCard, alongside its slot and the undo flag.
    /// </summary>
    public void EnqueueRemoveTrait(IPlayer player, ISpecies species, Card removedTrait, int traitSlot, bool isUndo)
    {
        TraitPlayAnimationData traitPlayAnimationData = new TraitPlayAnimationData();
        traitPlayAnimationData.PlayerIndex = player.PlayerNum;
        traitPlayAnimationData.Species = species;
        traitPlayAnimationData.TraitSlot = traitSlot;
        traitPlayAnimationData.DiscardedCard = removedTrait;
        traitPlayAnimationData.IsUndo = isUndo;

        bool shouldUseSeparateQueue = ShouldUseSeparateQueue(player);
        AnimationDataQueue animationDataQueue = shouldUseSeparateQueue ? LocalPlayerAnimationDataQueue : AnimationDataQueue;
        AnimationQueue animationQueue = shouldUseSeparateQueue ? LocalPlayerAnimationQueue : AnimationQueue;
        BeforeAnimationInitialization beforeDelegate = shouldUseSeparateQueue ? _beforeRemoveTraitLP : _beforeRemoveTrait;

        animationDataQueue.TraitPlayData.EnqueueRemoveTraitData(traitPlayAnimationData);
        animationQueue.Enqueue(AnimationTrigger.RemoveTrait, null, player.PlayerType, beforeDelegate);
    }

    private void BeforeRemoveTraitAnimation(Animations.AnimationInstance instance)
    {
        BeforeRemoveTraitAnimationHelper(instance, false);
    }

    private void BeforeRemoveTraitAnimationLP(Animations.AnimationInstance instance)
    {
        BeforeRemoveTraitAnimationHelper(instance, true);
    }

    /// <summary>
    /// Dequeues the next remove-trait record and hands it to the species' animator, in the same
    /// order the RemoveTrait animations were queued.
    /// </summary>
    private void BeforeRemoveTraitAnimationHelper(Animations.AnimationInstance instance, bool shouldUseSeparateQueue)
    {
        AnimationDataQueue animationDataQueue = shouldUseSeparateQueue ? LocalPlayerAnimationDataQueue : AnimationDataQueue;

        TraitPlayAnimationData traitPlayData = animationDataQueue.TraitPlayData.DequeueRemoveTraitData();

        PSSpecies speciesBadge = _playSpace.BadgeContainers[traitPlayData.PlayerIndex].GetItem(traitPlayData.Species);

        speciesBadge.SpeciesAnimator.StoreRemoveTraitInfo(traitPlayData);

        instance.AffectedElements.Add(speciesBadge.gameObject);
    }

    /// <summary>
    /// Takes an already built record, resolving the player from its PlayerIndex. Both a Before and
    /// an After callback are attached: the Before peeks the record and the After dequeues it, so
    /// the record stays available for the whole animation.
    /// </summary>
    public void EnqueueNewSpecies(TraitPlayAnimationData animationData)
    {
        IPlayer player = Evo.EvoManager.Instance.EvoAPI.Players[animationData.PlayerIndex];

        bool shouldUseSeparateQueue = ShouldUseSeparateQueue(player);
        AnimationDataQueue animationDataQueue = shouldUseSeparateQueue ? LocalPlayerAnimationDataQueue : AnimationDataQueue;
        AnimationQueue animationQueue = shouldUseSeparateQueue ? LocalPlayerAnimationQueue : AnimationQueue;
        BeforeAnimationInitialization beforeDelegate = shouldUseSeparateQueue ? _beforeNewSpeciesLP : _beforeNewSpecies;
        OnAnimationComplete afterDelegate = shouldUseSeparateQueue ? _afterNewSpeciesLP : _afterNewSpecies;

        animationDataQueue.TraitPlayData.EnqueueNewSpeciesData(animationData);
        animationQueue.Enqueue(AnimationTrigger.NewSpecies, null, player.PlayerType, beforeDelegate, afterDelegate);
    }

    private void BeforeNewSpeciesAnimation(Animations.AnimationInstance instance)
    {
        BeforeNewSpeciesAnimationHelper(instance, false);
    }

    private void BeforeNewSpeciesAnimationLP(Animations.AnimationInstance instance)
    {
        BeforeNewSpeciesAnimationHelper(instance, true);
    }

    /// <summary>
    /// Peeks the record so AfterNewSpeciesAnimationHelper can still dequeue it once the badge has
    /// appeared.
    /// </summary>
    private void BeforeNewSpeciesAnimationHelper(Animations.AnimationInstance instance, bool shouldUseSeparateQueue)
    {
        AnimationDataQueue animationDataQueue = shouldUseSeparateQueue ? LocalPlayerAnimationDataQueue : AnimationDataQueue;
        TraitPlayAnimationData traitPlayData = animationDataQueue.TraitPlayData.PeekNewSpeciesData();

        BadgeContainer badgeContainer = _playSpace.BadgeContainers[traitPlayData.PlayerIndex];

        // In this mode SpeciesIndex is a side, not an index. 0 means the left end; any other value
        // is logged as an error if it is not 1, and then treated as the right end, which becomes
        // the container's current Count. Example: with 3 badges, 1 becomes 3.
        if (traitPlayData.UseSpeciesIndexAsPosition)
        {
            if (traitPlayData.SpeciesIndex != 0 && traitPlayData.SpeciesIndex != 1)
            {
                Debug.LogError("Should be 0 or 1");
            }

            traitPlayData.SpeciesIndex = traitPlayData.SpeciesIndex == 0 ? 0 : badgeContainer.Count;
        }

        // The badge container's handler, not a single badge, animates the insertion, so the
        // container is the affected element.
        badgeContainer.AnimationHandler.StoreNewSpeciesInfo(traitPlayData);

        instance.AffectedElements.Add(badgeContainer.gameObject);
    }

    private void AfterNewSpeciesAnimation()
    {
        AfterNewSpeciesAnimationHelper(false);
    }

    private void AfterNewSpeciesAnimationLP()
    {
        AfterNewSpeciesAnimationHelper(true);
    }

    /// <summary>
    /// Dequeues the record the Before callback peeked, finds the new badge by its SpeciesIndex, and
    /// turns on its Action glow.
    /// </summary>
    private void AfterNewSpeciesAnimationHelper(bool shouldUseSeparateQueue)
    {
        AnimationDataQueue animationDataQueue = shouldUseSeparateQueue ? LocalPlayerAnimationDataQueue : AnimationDataQueue;
        TraitPlayAnimationData traitPlayData = animationDataQueue.TraitPlayData.DequeueNewSpeciesData();

        BadgeContainer badgeContainer = _playSpace.BadgeContainers[traitPlayData.PlayerIndex];
        PSSpecies species = badgeContainer.GetItem(traitPlayData.SpeciesIndex);

        species.UpdateGlowOnBadge(GlowState.Action, true, false);
    }


    /// <summary>
    /// True only when all four hold: the active phase is trait play, the player is the local one,
    /// no scripted sequence is running and the game is not a simulation. Example: the local player
    /// adding a trait in a live trait-play phase uses the local queues, while the same event during
    /// feeding, or for a remote or AI player, uses the main ones.
    /// </summary>
    private bool ShouldUseSeparateQueue(IPlayer player)
    {
        if (Evo.EvoManager.Instance.EvoAPI.ActivePhase == Phase.TRAIT_PLAY
            && player.IsLocalPlayer()
            && !_playSpace.IsScriptedSequence
            && !Evo.EvoManager.Instance.EvoAPI.IsSimulation())
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Peeks both parallel discard queues so the After callback can dequeue them in step. It
    /// detaches the card from its hand, stops it taking clicks and records the seat position for
    /// the flight. It then takes the card out of the container and notifies the watering hole.
    /// </summary>
    private void BeforeFoodCardDiscard(Animations.AnimationInstance instance)
    {
        int playerIndex = _playerFoodCardDiscardQueue.Peek();
        Core.API.Card card = _cardIndexFoodCardDiscardQueue.Peek();

        CardContainer cardContainer = _playSpace.CardContainers[playerIndex];
        CardUI cardToDiscard = cardContainer.GetItem(card);

        // Unparenting keeps the container's later re-layout from moving the card while it flies to
        // the watering hole.
        cardToDiscard.transform.SetParent(null);
        cardToDiscard.ResetUIBools();
        cardToDiscard.SetColliderEnabled(false);
        cardToDiscard.CardAnimator.FoodCardDiscardPosition = cardContainer.PlayerPosition;

        // Stored per player and replaces any earlier food card for that player.
        // BeforeAllCardsTuckIn later walks this dictionary.
        _playSpace.FoodCards[playerIndex] = cardToDiscard;
        cardContainer.RemoveCard(card, false);
        instance.AffectedElements.Add(cardToDiscard.gameObject);
        _playSpace.WateringHole.OnFoodCardProxyDiscard();
    }

    /// <summary>
    /// Always uses the main queue. The destination is the first slot of the seat's watering-hole
    /// layout; every seat except the bottom gets an extra 180 degrees about Z.
    /// </summary>
    public void EnqueueFoodCardDiscardAnimation(IPlayer player, Core.API.Card card)
    {
        _playerFoodCardDiscardQueue.Enqueue(player.PlayerNum);
        _cardIndexFoodCardDiscardQueue.Enqueue(card);

        PlayerPosInPlaySpace positionInPlaySpace = _playSpace.CardContainers[player.PlayerNum].PlayerPosition;

        CardLocations cardLocationsInWH = GetCardLocationsInWHFromPlayerNumber(player.PlayerNum);
        Vector3 pos = cardLocationsInWH.CardPositions[0];
        Vector3 rotation = cardLocationsInWH.CardRotations[0];

        if (positionInPlaySpace != PlayerPosInPlaySpace.Bottom)
        {
            rotation += new Vector3(0, 0, 180);
        }

        AnimationQueue.Enqueue(AnimationTrigger.FoodCardDiscard, null, pos, Quaternion.Euler(rotation), player.PlayerType, _beforeFoodCardDiscard, _afterFoodCardDiscard);
    }

    /// <summary>
    /// Maps the player's seat to one of four layouts. Bottom, and any position not listed, falls
    /// through to index 0.
    /// </summary>
    public CardLocations GetCardLocationsInWHFromPlayerNumber(int playerNum)
    {
        CardContainer cardContainer = _playSpace.CardContainers[playerNum];
        CardLocations cardLocationsInWH = FoodCardWHLocations[0];

        switch (cardContainer.PlayerPosition)
        {
            case PlayerPosInPlaySpace.Left:
                cardLocationsInWH = FoodCardWHLocations[1];
                break;
            case PlayerPosInPlaySpace.Top:
                cardLocationsInWH = FoodCardWHLocations[2];
                break;
            case PlayerPosInPlaySpace.Right:
                cardLocationsInWH = FoodCardWHLocations[3];
                break;
            default:
                break;
        }

        return cardLocationsInWH;
    }

    /// <summary>
    /// Same seat-to-index mapping as the watering-hole version, applied to the tuck-in layouts.
    /// </summary>
    public CardLocations GetCardLocationsTuckInFromPlayerNumber(int playerNum)
    {
        CardContainer cardContainer = _playSpace.CardContainers[playerNum];
        CardLocations cardLocationsTucked = FoodCardTuckInLocations[0];

        switch (cardContainer.PlayerPosition)
        {
            case PlayerPosInPlaySpace.Left:
                cardLocationsTucked = FoodCardTuckInLocations[1];
                break;
            case PlayerPosInPlaySpace.Top:
                cardLocationsTucked = FoodCardTuckInLocations[2];
                break;
            case PlayerPosInPlaySpace.Right:
                cardLocationsTucked = FoodCardTuckInLocations[3];
                break;
            default:
                break;
        }

        return cardLocationsTucked;
    }

    /// <summary>
    /// Dequeues the pair peeked by BeforeFoodCardDiscard so the next discard callback reads its own
    /// player and card.
    /// </summary>
    private void AfterFoodCardDiscard()
    {
        //show card face after tuck animation
        bool showCardFace = false;
        int playerIndex = _playerFoodCardDiscardQueue.Dequeue();
        _cardIndexFoodCardDiscardQueue.Dequeue();
        if (showCardFace)
        {
            _playSpace.FoodCards[playerIndex].RotateCardFaceUp();
        }
    }

    /// <summary>
    /// Cards for the local player during an undo are placed and laid out immediately, without
    /// animation. Every other card is handed to its container's animation handler, and all those
    /// containers share one DealCards animation. That animation runs on the local-player queue only
    /// when the local player's hand is among them and the local queues are active.
    /// </summary>
    public void EnqueueCardDealing(List<CardDealingInfo> dealingInfo, bool turnOffFoodValue, bool isUndo, Core.API.Card newAddOrReplaceCard)
    {
        // Decided once for the local player, because a single DealCards animation serves all
        // players in the list.
        bool useLocalPlayerQueues = ShouldUseSeparateQueue(Evo.EvoManager.Instance.EvoAPI.GetLocalPlayer());
        bool didLocalPlayer = false;

        // The shared scratch list collects only the containers that will animate in this call.
        _affectedObject.Clear();

        for (int i = 0; i < dealingInfo.Count; i++)
        {
            //displace all the cards in the player's hands if they discarded a card
            CardDealingInfo info = dealingInfo[i];
            CardContainer cardContainer = _playSpace.CardContainers[info.Player.PlayerNum];

            if (isUndo && info.Player.IsLocalPlayer())
            {
                // Position of a new last card in a hand that will hold one more. Example: with 4
                // cards this is slot 4 of 5.
                Vector3 cardLocalPos = cardContainer.GetLocalPositionForCard(cardContainer.Count, cardContainer.Count + 1);
                CardUI cardUI = cardContainer.AddCard(info.Card, cardLocalPos, true, turnOffFoodValue);
                cardUI.CanBeHovered = true;

                // Re-lays out the whole hand around the added card so the existing cards shift
                // into place at once.
                cardContainer.ResetTransformForAllCards(cardContainer.Count, newAddOrReplaceCard);
            }
            else
            {
                // The card waits in the container's own handler until the DealCards animation
                // runs.
                cardContainer.AnimationHandler.EnqueueCardDealing(info.Card, turnOffFoodValue, isUndo, newAddOrReplaceCard);

                if (!didLocalPlayer && info.Player.IsLocalPlayer())
                {
                    didLocalPlayer = true;
                }

                _affectedObject.Add(cardContainer.gameObject);
            }
        }

        if (isUndo && didLocalPlayer)
        {
            //do nothing because we did the undo above already
        }
        else if (_affectedObject.Count > 0)
        {
            AnimationQueue animationQueue = (didLocalPlayer && useLocalPlayerQueues) ? LocalPlayerAnimationQueue : AnimationQueue;
            animationQueue.Enqueue(AnimationTrigger.DealCards, _affectedObject);
        }
    }

    /// <summary>
    /// Records the player number and card as a pair. The callback dequeues them in two calls, so
    /// the pair must stay adjacent in the same order.
    /// </summary>
    public void EnqueueCardRemoval(IPlayer player, Core.API.Card card)
    {
        bool shouldUseSeparateQueue = ShouldUseSeparateQueue(player);
        AnimationQueue animationQueue = shouldUseSeparateQueue ? LocalPlayerAnimationQueue : AnimationQueue;
        AnimationDataQueue animationDataQueue = shouldUseSeparateQueue ? LocalPlayerAnimationDataQueue : AnimationDataQueue;
        BeforeAnimationInitialization beforeDelegate = shouldUseSeparateQueue ? _beforeCardRemovalLP : _beforeCardRemoval;

        animationDataQueue.CardAnimationData.EnqueueRemoveCardData(player.PlayerNum, card);
        animationQueue.Enqueue(AnimationTrigger.RemoveCardFromPlayer, null, beforeDelegate);
    }

    private void BeforeCardRemoval(Animations.AnimationInstance instance)
    {
        BeforeCardRemovalHelper(instance, false);
    }

    private void BeforeCardRemovalLP(Animations.AnimationInstance instance)
    {
        BeforeCardRemovalHelper(instance, true);
    }

    /// <summary>
    /// Dequeues the player number first and then the card, the same order EnqueueRemoveCardData
    /// stored them, and removes the card UI from that player's hand.
    /// </summary>
    private void BeforeCardRemovalHelper(Animations.AnimationInstance instance, bool shouldUseSeparateQueue)
    {
        AnimationDataQueue animationDataQueue = shouldUseSeparateQueue ? LocalPlayerAnimationDataQueue : AnimationDataQueue;

        int playerNum = animationDataQueue.CardAnimationData.DequeueRemoveCardDataPlayerIndex();
        Core.API.Card card = animationDataQueue.CardAnimationData.DequeueRemoveCardDataCardObject();

        // Looked up while the card is still in the container, so the removed object can be listed
        // as the affected element.
        CardUI UIcard = _playSpace.CardContainers[playerNum].GetItem(card);
        _playSpace.CardContainers[playerNum].RemoveCard(card, true);
        instance.AffectedElements.Add(UIcard.gameObject);
    }

    /// <summary>
    /// Queues the tuck-in and stores highlight-off settings for the local hand without queueing a
    /// lighting animation for them.
    /// </summary>
    public void EnqueueFoodCardTuckIn()
    {
        AnimationQueue.Enqueue(AnimationTrigger.FoodCardsTuckIn, null, _beforeAllCardsTuckIn);
        EnqueueCardHighlighting(false, false);
    }

    /// <summary>
    /// Tells the watering hole first, then animates every food card stored per player by
    /// BeforeFoodCardDiscard.
    /// </summary>
    private void BeforeAllCardsTuckIn(Animations.AnimationInstance instance)
    {
        _playSpace.WateringHole.OnFoodCardTuck();

        foreach (KeyValuePair<int, CardUI> kvp in _playSpace.FoodCards)
        {
            CardUI cardUI = kvp.Value;
            // A disabled Animator component does not play, so it is switched back on for the tuck.
            if (!cardUI.CardAnimator.ObjectAnimator.enabled)
            {
                cardUI.CardAnimator.ObjectAnimator.enabled = true;
            }
            instance.AffectedElements.Add(kvp.Value.gameObject);
        }
    }

    /// <summary>
    /// The reveal amount is passed to the watering hole in both branches. Card UIs are appended to
    /// _foodCards here and only cleared after the reveal animation. When there are no cards, or
    /// they are bypassed, only the watering hole's total is revealed.
    /// </summary>
    public void EnqueueFoodCardReveal(Dictionary<int, CardUI> foodCards, int amount, bool byPassFoodCard)
    {
        _playSpace.WateringHole.EnqueueFoodCardRevealAmount(amount);
        _affectedObject.Clear();

        if (!byPassFoodCard && foodCards.Count > 0)
        {
            foreach (KeyValuePair<int, CardUI> kvp in foodCards)
            {
                _affectedObject.Add(kvp.Value.gameObject);
                _foodCards.Add(kvp.Value);
            }

            AnimationQueue.Enqueue(AnimationTrigger.FoodCardsReveal, _affectedObject, _beforeFoodCardReveal, _afterFoodCardsReveal);
        }
        else
        {
            _affectedObject.Add(_playSpace.WateringHole.gameObject);
            AnimationQueue.Enqueue(AnimationTrigger.FoodTotalRevealed, _affectedObject);
        }
    }

    /// <summary>
    /// Runs just before the reveal and changes the render layer of each collected card view.
    /// </summary>
    private void BeforeFoodCardReveal(Animations.AnimationInstance instance)
    {
        for (int i = 0; i < _foodCards.Count; i++)
        {
            _foodCards[i].CardView.SetLayer(false);
        }
    }

    /// <summary>
    /// Every revealed card UI goes back to the local player's container pool, even when it belonged
    /// to another seat, and the list is emptied for the next reveal. A pending ambush crocodile
    /// reveal is triggered afterwards.
    /// </summary>
    private void AfterFoodCardsReveal()
    {
        foreach (CardUI cardUI in _foodCards)
        {
            _playSpace.GetLocalPlayerCardContainer().ReturnCardToPool(cardUI);
        }

        _foodCards.Clear();

        if (Evo.EvoManager.Instance.PlaySpaceController.AmbushCroc.ShouldReveal)
        {
            Evo.EvoManager.Instance.PlaySpaceController.AmbushCroc.Reveal();
        }
    }

    /// <summary>
    /// Targets only the local player's hand. With queueAnimation false the settings are stored but
    /// no lighting animation is queued, so a later lighting animation has to apply them.
    /// </summary>
    public void EnqueueCardHighlighting(bool enableHighlight, bool queueAnimation = true)
    {
        _affectedObject.Clear();
        _affectedObject.Add(_playSpace.GetLocalPlayerCardContainer().gameObject);
        LightAnimator.StoreHighlightingInfo(_affectedObject, enableHighlight, ObjectToHighlight.Cards);

        if (queueAnimation)
        {
            AnimationQueue.Enqueue(AnimationTrigger.HighlightObjectsAndAdjustLighting, LightAnimator.gameObject);
        }
    }

    /// <summary>
    /// Highlights the badge of every species that goes extinct or loses population from starvation,
    /// across all players in the list, then queues the starvation event itself.
    /// </summary>
    public void EnqueueStarvingSpeciesHighlight(List<PlayerStarvationInfo> starvationInfo)
    {
        _affectedObject.Clear();
        for (int i = 0; i < starvationInfo.Count; i++)
        {
            for (int extinctIndex = 0; extinctIndex < starvationInfo[i].ExtinctSpeciesList.Count; extinctIndex++)
            {
                _affectedObject.Add(_playSpace.BadgeContainers[starvationInfo[i].Player.PlayerNum].GetItem(starvationInfo[i].ExtinctSpeciesList[extinctIndex].Species).gameObject);
            }

            for (int popLossIndex = 0; popLossIndex < starvationInfo[i].PopLossSpeciesList.Count; popLossIndex++)
            {
                _affectedObject.Add(_playSpace.BadgeContainers[starvationInfo[i].Player.PlayerNum].GetItem(starvationInfo[i].PopLossSpeciesList[popLossIndex].Species).gameObject);
            }

        }

        LightAnimator.StoreHighlightingInfo(_affectedObject, true, ObjectToHighlight.Badges);
        AnimationQueue.Enqueue(AnimationTrigger.HighlightObjectsAndAdjustLighting, LightAnimator.gameObject);
        EnqueuePlayerStarvationEvent(starvationInfo);
    }

    /// <summary>
    /// The whole list travels as one data entry. The player type comes from the first entry, so the
    /// list must not be empty.
    /// </summary>
    public void EnqueuePlayerStarvationEvent(List<PlayerStarvationInfo> info)
    {
        AnimationDataQueue.FeedingAnimationData.EnqueuePlayerStarvationInfo(info);
        AnimationQueue.Enqueue(AnimationTrigger.StarvationEvent, null,
            info[0].Player.PlayerType,//should be same player for both lists
            _beforePlayerStarvationEvent,
            _afterPlayerStarvationEvent);
    }

    //Depop + A starving animation for poplosees
    private void BeforePlayerStarvationEvent(Animations.AnimationInstance instance)
    {
        List<PlayerStarvationInfo> info = AnimationDataQueue.FeedingAnimationData.PeekPlayerStarvationInfo();

        for (int i = 0; i < info.Count; i++)
        {
            PlayerStarvationInfo singlePlayerInfo = info[i];

            for (int extinctIndex = 0; extinctIndex < singlePlayerInfo.ExtinctSpeciesList.Count; extinctIndex++)
            {
                SpeciesExtinctionInfo extinctInfo = singlePlayerInfo.ExtinctSpeciesList[extinctIndex];
                BadgeContainer badgeContainer = _playSpace.BadgeContainers[extinctInfo.Player.PlayerNum];
                badgeContainer.AnimationHandler.StoreExtinctionInfo(extinctInfo);
                instance.AffectedElements.Add(badgeContainer.gameObject);
            }

            for (int popLossIndex = 0; popLossIndex < singlePlayerInfo.PopLossSpeciesList.Count; popLossIndex++)
            {
                //add starve anim
                Core.EvoScript.SpeciesStatChangeInfo popLossInfo = singlePlayerInfo.PopLossSpeciesList[popLossIndex];
                PSSpecies species = _playSpace.BadgeContainers[popLossInfo.Player.PlayerNum].GetItem(popLossInfo.Species);

                // Starvation amounts arrive positive and are negated here. Example: losing 2
                // population stores -2 with the Starvation change type, and false marks it as a
                // decrease.
                species.SpeciesAnimator.StoreStatChangeAnimationInfo(
                    TraitPlayAnimationData.GetTraitPlayAnimationData(popLossInfo.Player, popLossInfo.Species, null, -1 * popLossInfo.Amount, SpeciesStatChangeType.Starvation),
                    false);

                instance.AffectedElements.Add(species.SpeciesAnimator.gameObject);
            }
        }

        AnimationDataQueue.FeedingAnimationData.DequeuePlayerStarvationInfo();
    }

    private void AfterPlayerStarvationEvent()
    {

    }

    /// <summary>
    /// The first entry sets the extinction type for the whole list, so the list must not be empty.
    /// A Horns list with more than one entry only logs an error and continues. Only an undo for the
    /// local player during trait play uses the local queues; every other extinction uses the main
    /// ones.
    /// </summary>
    public void EnqueueSpeciesExtinct(List<SpeciesExtinctionInfo> speciesExtinctionInfo)
    {
        bool isUndo = false;

        if (speciesExtinctionInfo[0].ExtinctionType == ExtinctionType.Horns)
        {
            if (speciesExtinctionInfo.Count > 1)
            {
                Debug.LogError("For this extinction type, only one extinction allowed at a time");
            }
        }
        else if (speciesExtinctionInfo[0].ExtinctionType == ExtinctionType.Undo)
        {
            isUndo = true;
        }

        bool shouldUseSeparateQueue = ShouldUseSeparateQueue(speciesExtinctionInfo[0].Player) && isUndo;
        AnimationDataQueue animationDataQueue = shouldUseSeparateQueue ? LocalPlayerAnimationDataQueue : AnimationDataQueue;
        animationDataQueue.TraitPlayData.EnqueueSpeciesExtinctData(speciesExtinctionInfo);

        for (int i = 0; i < speciesExtinctionInfo.Count; i++)
        {
            SpeciesExtinctionInfo info = speciesExtinctionInfo[i];

            // For a real extinction, each species carrying FatTissue adds one FoodToBag animation
            // ahead of ExtinctSpecies. These animations read the main data queue, which is where
            // the list went because a non-undo never selects the local queue.
            if (!isUndo && info.Species.HasTrait("FatTissue"))
            {
                AnimationQueue.Enqueue(AnimationTrigger.FoodToBag, null, _beforeFoodToBagFatTissueOnSpeciesExtinction);
            }
        }
        
        // Chosen after the data is queued so the callback pair matches the data queue used above.
        BeforeAnimationInitialization beforeDelegate = shouldUseSeparateQueue ? _beforeExtinctionLP : _beforeExtinction;
        AnimationQueue animationQueue = shouldUseSeparateQueue ? LocalPlayerAnimationQueue : AnimationQueue;
        animationQueue.Enqueue(AnimationTrigger.ExtinctSpecies, null, speciesExtinctionInfo[0].Player.PlayerType, beforeDelegate, _afterExtinction);
    }

    //this is if they get the fat tissue food trait and their speciesduring an extinction
    private void BeforeFoodToBagFatTissueOnSpeciesExtinction(Animations.AnimationInstance instance)
    {
        List<SpeciesExtinctionInfo> speciesExtinctInfo = AnimationDataQueue.TraitPlayData.PeekSpeciesExtinctData();
        List<GameObject> affectedElements = new List<GameObject>();

        for (int i = 0; i < speciesExtinctInfo.Count; i++)
        {
            SpeciesExtinctionInfo singleInfo = speciesExtinctInfo[i];

            BadgeContainer badgeContainer = _playSpace.BadgeContainers[singleInfo.Player.PlayerNum];
            BadgeContainerAnimationHandler badgeContainerAnimator = badgeContainer.AnimationHandler;

            PSSpecies speciesBadge = badgeContainer.GetItem(singleInfo.Species);
            int badgeIndex = badgeContainer.GetIndexOf(speciesBadge);

            PSTrait fatTissue = speciesBadge.GetTrait("FatTissue");
            int foodAmount = fatTissue == null ? 0 :
                fatTissue.FoodPipsOnTrait.Count;
            badgeContainerAnimator.StoreInfoForFoodToBagAnimation(badgeIndex, foodAmount, "FatTissue");

            affectedElements.Add(badgeContainerAnimator.gameObject);
        }

        // Replaces the instance's affected list outright instead of adding to it.
        instance.AffectedElements = affectedElements;
    }

    private void BeforeSpeciesExtinct(Animations.AnimationInstance instance)
    {
        BeforeSpeciesExtinctHelper(instance, false);
    }

    private void BeforeSpeciesExtinctLP(Animations.AnimationInstance instance)
    {
        BeforeSpeciesExtinctHelper(instance, true);
    }

    //Store data before extinction
    private void BeforeSpeciesExtinctHelper(Animations.AnimationInstance instance, bool shouldUseSeparateQueue)
    {
        List<SpeciesExtinctionInfo> speciesExtinctInfo = shouldUseSeparateQueue ? LocalPlayerAnimationDataQueue.TraitPlayData.DequeueSpeciesExtinctData() :
            AnimationDataQueue.TraitPlayData.DequeueSpeciesExtinctData();

        for (int i = 0; i < speciesExtinctInfo.Count; i++)
        {
            SpeciesExtinctionInfo singleInfo = speciesExtinctInfo[i];
            BadgeContainer badgeContainer = _playSpace.BadgeContainers[singleInfo.Player.PlayerNum];
            badgeContainer.AnimationHandler.StoreExtinctionInfo(singleInfo);

            instance.AffectedElements.Add(badgeContainer.gameObject);
        }
    }

    private void AfterSpeciesExtinction()
    {
    }

    /// <summary>
    /// Routes a group feeding to the builder for its trigger. A trigger type not listed here queues
    /// nothing.
    /// </summary>
    public void EnqueueSpeciesFeeding(GroupFeedingInfo groupFeedingInfo)
    {
        switch (groupFeedingInfo.FeedingTrigger)
        {
            case FeedingTriggerType.WateringHole:
                WateringHoleFeeding(groupFeedingInfo);
                break;
            case FeedingTriggerType.Carnivore:
                CarnivoreFeeding(groupFeedingInfo);
                break;
            case FeedingTriggerType.FeedingPhaseScript:
                FeedingPhaseScriptFeeding(groupFeedingInfo);
                break;
            case FeedingTriggerType.Intelligence:
                IntelligenceFeeding(groupFeedingInfo);
                break;
            case FeedingTriggerType.Scavenger:
                ScavengerFeeding(groupFeedingInfo);
                break;
            case FeedingTriggerType.Insectivore:
                InsectivoreFeeding(groupFeedingInfo);
                break;
            default:
                break;
        }
    }

    //Takes all species who fed in a group feeding triggered by a player. Long necks eat separately from other other omnivores.
    private void InsectivoreFeeding(GroupFeedingInfo groupFeedingInfo)
    {
        List<OmnivoreFeedingAnimationData> omnivoreFeedingInfo = new List<OmnivoreFeedingAnimationData>();
        List<List<OmnivoreFeedingAnimationData>> groupFeedingInfoList = new List<List<OmnivoreFeedingAnimationData>>();

        for (int i = 0; i < groupFeedingInfo.SpeciesFeedingInfoList.Count; i++)
        {
            SpeciesFeedingInfo current = groupFeedingInfo.SpeciesFeedingInfoList[i];

            if (current.FeedingType == FeedingType.LongNeck && omnivoreFeedingInfo.Count > 0)
            {
                groupFeedingInfoList.Add(omnivoreFeedingInfo);
                omnivoreFeedingInfo = new List<OmnivoreFeedingAnimationData>();
            }

            OmnivoreFeedingAnimationData omnivoreData = GetOmnivoreFeedingAnimationDataObject(current.FedFoodContainers, current.FoodType, current.FoodSourceType, current.FeedingType, current.Species, -1, null);
            omnivoreFeedingInfo.Add(omnivoreData);
        }

        if (omnivoreFeedingInfo.Count > 0)
        {
            groupFeedingInfoList.Add(omnivoreFeedingInfo);
        }

        EnqueueOmnivoreFeeding(groupFeedingInfoList, FeedingTriggerType.Insectivore);
    }

    /// <summary>
    /// Converts the engine's food containers into a name-keyed dictionary and resolves the species'
    /// owner for player index, type and species position. Prey details are filled only when both a
    /// prey species and a prey player index other than -1 are given.
    /// </summary>
    private OmnivoreFeedingAnimationData GetOmnivoreFeedingAnimationDataObject(Dictionary<FoodContainer, int> foodContainers, FoodType foodType, FoodSourceType foodSourceType, FeedingType feedingType, ISpecies species, int preyPlayerIndex, ISpecies preySpecies)
    {
        OmnivoreFeedingAnimationData data = new OmnivoreFeedingAnimationData();
        data.FoodContainers = GetPlaySpaceFoodContainer(foodContainers);
        data.Food = foodType;
        data.Source = foodSourceType;
        data.FeedingType = feedingType;

        IPlayer species_player = Evo.EvoManager.Instance.EvoAPI.GetPlayerWithSpecies(species);
        data.Species = species;
        data.SpeciesIndex = species_player.AllSpecies.IndexOf(species);
        data.PlayerIndex = species_player.PlayerNum;
        data.TypeOfPlayer = species_player.PlayerType;

        if (preySpecies != null && preyPlayerIndex != -1)
        {
            data.PreyPlayerIndex = preyPlayerIndex;
            data.PreySpecies = preySpecies;
        }

        return data;
    }

    //Takes all species who fed in a group feeding cause of WH
    public void WateringHoleFeeding(GroupFeedingInfo groupFeedingInfo)
    {
        List<OmnivoreFeedingAnimationData> omnivoreFeedingInfo = new List<OmnivoreFeedingAnimationData>();
        List<List<OmnivoreFeedingAnimationData>> groupFeedingInfoList = new List<List<OmnivoreFeedingAnimationData>>();

        for (int i = 0; i < groupFeedingInfo.SpeciesFeedingInfoList.Count; i++)
        {
            SpeciesFeedingInfo current = groupFeedingInfo.SpeciesFeedingInfoList[i];
            OmnivoreFeedingAnimationData omnivoreData = new OmnivoreFeedingAnimationData();

            if (current.FeedingType != FeedingType.Foraging && current.FeedingType != FeedingType.Trampling)
            {
                // These lookaheads must run before the data object is built: they write the trait
                // totals into current.FedFoodContainers, which
                // GetOmnivoreFeedingAnimationDataObject then copies.
                bool didForage = CheckForagingOrTrampling(FeedingType.Foraging, "Foraging", current, groupFeedingInfo, i);
                bool didTrample = CheckForagingOrTrampling(FeedingType.Trampling, "Trampling", current, groupFeedingInfo, i);

                omnivoreData = GetOmnivoreFeedingAnimationDataObject(current.FedFoodContainers, current.FoodType, current.FoodSourceType, current.FeedingType, current.Species, -1, null);
                omnivoreFeedingInfo.Add(omnivoreData);

                if (didForage)
                {
                    AddToParty(FeedingType.Foraging, omnivoreFeedingInfo, groupFeedingInfo, i, current);
                }

                if (didTrample)
                {
                    AddToParty(FeedingType.Trampling, omnivoreFeedingInfo, groupFeedingInfo, i, current);
                }
            }
        }

        if (omnivoreFeedingInfo.Count > 0)
        {
            groupFeedingInfoList.Add(omnivoreFeedingInfo);
        }

        EnqueueOmnivoreFeeding(groupFeedingInfoList, FeedingTriggerType.WateringHole);
    }

    //Takes all species who fed in a group feeding started from the feeding phase script
    //Long neck eat separately from other other omnivores
    private void FeedingPhaseScriptFeeding(GroupFeedingInfo groupFeedingInfo)
    {
        List<OmnivoreFeedingAnimationData> omnivoreFeedingInfo = new List<OmnivoreFeedingAnimationData>();
        List<List<OmnivoreFeedingAnimationData>> groupFeedingInfoList = new List<List<OmnivoreFeedingAnimationData>>();
        OmnivoreFeedingAnimationData omnivoreData = new OmnivoreFeedingAnimationData();

        for (int i = 0; i < groupFeedingInfo.SpeciesFeedingInfoList.Count; i++)
        {
            SpeciesFeedingInfo current = groupFeedingInfo.SpeciesFeedingInfoList[i];

            if (current.FeedingType != FeedingType.FatTissue)
            {
                bool didForage = false;

                omnivoreData = LongNeckFeeding(i, groupFeedingInfo,
                    current, out didForage);

                if (current.FeedingType == FeedingType.LongNeck && omnivoreFeedingInfo.Count > 0)
                {
                    groupFeedingInfoList.Add(omnivoreFeedingInfo);
                    omnivoreFeedingInfo = new List<OmnivoreFeedingAnimationData>();
                }

                // A null result means the entry was a Foraging one; it is added only through
                // AddToParty after its species' main entry.
                if (omnivoreData != null)
                {
                    omnivoreFeedingInfo.Add(omnivoreData);

                    if (didForage)
                    {
                        AddToParty(FeedingType.Foraging, omnivoreFeedingInfo, groupFeedingInfo, i, current);
                    }
                }
            }
            else if (current.FeedingType == FeedingType.FatTissue)
            {
                FatTissueFeeding(i, groupFeedingInfo, current);
            }
        }

        if (omnivoreFeedingInfo.Count > 0)
        {
            groupFeedingInfoList.Add(omnivoreFeedingInfo);
        }

        if (groupFeedingInfoList.Count > 0)
        {
            EnqueueOmnivoreFeeding(groupFeedingInfoList, FeedingTriggerType.FeedingPhaseScript);
        }
    }

    //creates feeding classes accordingly
    private OmnivoreFeedingAnimationData LongNeckFeeding(int index, GroupFeedingInfo groupFeedingInfo, SpeciesFeedingInfo speciesFeedingInfo, out bool didForage)
    {
        OmnivoreFeedingAnimationData omnivoreData = new OmnivoreFeedingAnimationData();
        didForage = false;

        if (speciesFeedingInfo.FeedingType != FeedingType.Foraging)
        {
            didForage = CheckForagingOrTrampling(FeedingType.Foraging, "Foraging", speciesFeedingInfo, groupFeedingInfo, index);
            omnivoreData = GetOmnivoreFeedingAnimationDataObject(speciesFeedingInfo.FedFoodContainers, speciesFeedingInfo.FoodType, speciesFeedingInfo.FoodSourceType, speciesFeedingInfo.FeedingType, speciesFeedingInfo.Species, -1, null);
            return omnivoreData;
        }

        return null;
    }

    //Takes all species who fed in a group using intelligence ability
    private void IntelligenceFeeding(GroupFeedingInfo groupFeedingInfo)
    {
        List<OmnivoreFeedingAnimationData> omnivoreFeedingInfo = new List<OmnivoreFeedingAnimationData>();
        List<List<OmnivoreFeedingAnimationData>> groupFeedingInfoList = new List<List<OmnivoreFeedingAnimationData>>();

        for (int i = 0; i < groupFeedingInfo.SpeciesFeedingInfoList.Count; i++)
        {
            SpeciesFeedingInfo current = groupFeedingInfo.SpeciesFeedingInfoList[i];
            OmnivoreFeedingAnimationData omnivoreData = new OmnivoreFeedingAnimationData();

            if (current.FeedingType != FeedingType.Foraging)
            {
                bool didForage = CheckForagingOrTrampling(FeedingType.Foraging, "Foraging", current, groupFeedingInfo, i);

                omnivoreData = GetOmnivoreFeedingAnimationDataObject(current.FedFoodContainers, current.FoodType, current.FoodSourceType, current.FeedingType, current.Species, -1, null);

                omnivoreFeedingInfo.Add(omnivoreData);

                if (didForage)
                {
                    AddToParty(FeedingType.Foraging, omnivoreFeedingInfo, groupFeedingInfo, i, current);
                }
            }
        }

        if (omnivoreFeedingInfo.Count > 0)
        {
            groupFeedingInfoList.Add(omnivoreFeedingInfo);
        }

        EnqueueOmnivoreFeeding(groupFeedingInfoList, FeedingTriggerType.Intelligence);
    }

    //sometimes foraging is treated as part of a group
    private OmnivoreFeedingAnimationData AddToParty(FeedingType feedingTypeToAdd, List<OmnivoreFeedingAnimationData> partyFeedingInfo, GroupFeedingInfo groupFeedingInfo, int currentIndex, SpeciesFeedingInfo current)
    {
        OmnivoreFeedingAnimationData omnivoreData = new OmnivoreFeedingAnimationData();

        for (int j = currentIndex + 1; j < groupFeedingInfo.SpeciesFeedingInfoList.Count; j++)
        {
            SpeciesFeedingInfo next = groupFeedingInfo.SpeciesFeedingInfoList[j];

            if (next.FeedingType == feedingTypeToAdd && current.Species == next.Species)
            {
                omnivoreData = GetOmnivoreFeedingAnimationDataObject(next.FedFoodContainers, next.FoodType, next.FoodSourceType, next.FeedingType, next.Species, -1, null);
                partyFeedingInfo.Add(omnivoreData);
                return omnivoreData;
            }
        }

        return null;
    }

    //dealing with pip pulses - cannot search for players herds because there can be two herds of one player in the same round
    //E.g. forage x2, WH, animals
    private bool CheckForagingOrTrampling(FeedingType feedingTypeToCheck, string traitType, SpeciesFeedingInfo current, GroupFeedingInfo groupFeedingInfo, int currentIndex)
    {
        for (int j = currentIndex + 1; j < groupFeedingInfo.SpeciesFeedingInfoList.Count; j++)
        {
            SpeciesFeedingInfo next = groupFeedingInfo.SpeciesFeedingInfoList[j];

            if (next.FeedingType == feedingTypeToCheck)
            {
                if (current.Species == next.Species)
                {
                    //sum all the food added of the same type 
                    int sum = 0;
                    foreach (KeyValuePair<Core.API.FoodContainer, int> kvp in next.FedFoodContainers)
                    {
                        sum += kvp.Value;
                    }

                    //make a trait food container for the sum, (e.x. fedfoodcontainer = <Dictionary>(Foraging Container, 2)
                    Core.API.FoodContainer foragingContainer = new TraitFoodContainer(traitType, current.Species);
                    current.FedFoodContainers[foragingContainer] = sum;
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Keys by container name. If two containers share a name, the later one in enumeration order
    /// overwrites the earlier value.
    /// </summary>
    private Dictionary<string, int> GetPlaySpaceFoodContainer(Dictionary<Core.API.FoodContainer, int> fedFoodContainers)
    {
        Dictionary<string, int> playSpaceFoodContainers = new Dictionary<string, int>();

        foreach(KeyValuePair<Core.API.FoodContainer, int> kvp in fedFoodContainers)
        {
            playSpaceFoodContainers[kvp.Key.name] = kvp.Value;
        }

        return playSpaceFoodContainers;
    }

    /// <summary>
    /// Takes the species that attacked, the species that it attacked, and how much food they gained
    /// Calls EnqueueOmnivoreFeeding for those species, that way if they get food from HornHead or another food source in the same time (feeding, they animate too)
    /// </summary>
    /// <param name="groupFeedingInfo"></param>
    private void CarnivoreFeeding(GroupFeedingInfo groupFeedingInfo)
    {
        SpeciesFeedingInfo attackingSpeciesFeedInfo = groupFeedingInfo.SpeciesFeedingInfoList[0];
        IPlayer player = Evo.EvoManager.Instance.EvoAPI.GetPlayerWithSpecies(attackingSpeciesFeedInfo.Species);
        
        if (player == null)
        {
            player = groupFeedingInfo.AttackerPlayer; 
        }

        int preyLostFoodTotal = 0;
        Dictionary<string, int> foodContainers = GetPlaySpaceFoodContainer(attackingSpeciesFeedInfo.FedFoodContainers);

        foreach (KeyValuePair<string, int> kvp in foodContainers)
        {
            preyLostFoodTotal += kvp.Value;
        }

        CarnivoreAttackAnimationData data = new CarnivoreAttackAnimationData();
        data.PlayerIndex = player.PlayerNum;
        data.TypeOfPlayer = player.PlayerType;
        data.Species = attackingSpeciesFeedInfo.Species;
        data.PreyPlayerIndex = groupFeedingInfo.PreyPlayer.PlayerNum;
        data.PreySpecies = groupFeedingInfo.Prey;
        data.FoodContainers = foodContainers;
        data.LostPopulationToHorns = groupFeedingInfo.AttackerLostPopulationToHorns;
        data.IsPreyExtinct = groupFeedingInfo.IsPreyExtinct;
        data.WasAnIntelligentAttack = groupFeedingInfo.DiscardedIntelligenceCards.Count > 0;

        List<OmnivoreFeedingAnimationData> omnivoreFeedingInfo = new List<OmnivoreFeedingAnimationData>();
        List<List<OmnivoreFeedingAnimationData>> groupFeedingInfoList = new List<List<OmnivoreFeedingAnimationData>>();
        int coOperationFoodContainerValue = 0;

        // Entries from index 1 on form one party that shares the attack's prey details. Their food
        // is summed so the attacker's animation can show what its partners gained.
        for (int i = 1; i < groupFeedingInfo.SpeciesFeedingInfoList.Count; i++)
        {
            SpeciesFeedingInfo current = groupFeedingInfo.SpeciesFeedingInfoList[i];

            OmnivoreFeedingAnimationData omnivoreData = GetOmnivoreFeedingAnimationDataObject(current.FedFoodContainers, current.FoodType, current.FoodSourceType, current.FeedingType, current.Species, groupFeedingInfo.PreyPlayer.PlayerNum, groupFeedingInfo.Prey);
            omnivoreData.IsPreyExtinct = groupFeedingInfo.IsPreyExtinct;

            foreach (KeyValuePair<string, int> kvp in omnivoreData.FoodContainers)
            {
                coOperationFoodContainerValue += kvp.Value;
            }

            omnivoreFeedingInfo.Add(omnivoreData);
        }

        if (omnivoreFeedingInfo.Count > 0)
        {
            groupFeedingInfoList.Add(omnivoreFeedingInfo);
        }

        //make sure to add co-op food value to attacker's carni animation
        if (coOperationFoodContainerValue > 0)
        {
            // Example: partners gaining 1 and 2 add CoOperation = 3 to the attacker's containers.
            // Dictionary.Add throws if the attacker already has a container with that name.
            data.FoodContainers.Add("CoOperation", coOperationFoodContainerValue);
        }

        // The attack is queued first, so the partners' feeding animation plays after it.
        EnqueueCarnivoreAttacks(data);
        EnqueueOmnivoreFeeding(groupFeedingInfoList, FeedingTriggerType.Carnivore); //this will queue any food gained by trait based feeding
    }

    /// <summary>
    /// A Scavenger entry closes the current group and starts a new one. Every record carries the
    /// attack's prey player, prey species and extinction flag.
    /// </summary>
    private void ScavengerFeeding(GroupFeedingInfo groupFeedingInfo)
    {   
        List<OmnivoreFeedingAnimationData> feedingInfo = new List<OmnivoreFeedingAnimationData>();
        List<List<OmnivoreFeedingAnimationData>> groupFeedingInfoList = new List<List<OmnivoreFeedingAnimationData>>();

        for (int i = 0; i < groupFeedingInfo.SpeciesFeedingInfoList.Count; i++)
        {
            SpeciesFeedingInfo current = groupFeedingInfo.SpeciesFeedingInfoList[i];

            if (current.FeedingType == FeedingType.Scavenger && feedingInfo.Count > 0)
            {
                groupFeedingInfoList.Add(feedingInfo);
                feedingInfo = new List<OmnivoreFeedingAnimationData>();
            }

            OmnivoreFeedingAnimationData omnivoreData = GetOmnivoreFeedingAnimationDataObject(current.FedFoodContainers, current.FoodType, current.FoodSourceType, current.FeedingType, current.Species, groupFeedingInfo.PreyPlayer.PlayerNum, groupFeedingInfo.Prey);
            omnivoreData.IsPreyExtinct = groupFeedingInfo.IsPreyExtinct;
            feedingInfo.Add(omnivoreData);
        }

        if (feedingInfo.Count > 0)
        {
            groupFeedingInfoList.Add(feedingInfo);
        }

        EnqueueOmnivoreFeeding(groupFeedingInfoList, FeedingTriggerType.Scavenger);   
    }

    /// <summary>
    /// Adds up everything moved from fat tissue and gives the total to the badge found by the
    /// species' position in its owner's list. It then queues a FeedFatTissue animation for that
    /// badge on the main queue right away.
    /// </summary>
    private void FatTissueFeeding(int index, GroupFeedingInfo groupFeedingInfo, SpeciesFeedingInfo speciesFeedingInfo)
    {
        IPlayer player = Evo.EvoManager.Instance.EvoAPI.GetPlayerWithSpecies(speciesFeedingInfo.Species);
        int playerNum = player.PlayerNum;
        int speciesIndex = player.AllSpecies.IndexOf(speciesFeedingInfo.Species);

        int totalMoved = 0;
        foreach (KeyValuePair<FoodContainer, int> kvp in speciesFeedingInfo.FedFoodContainers)
        {
            totalMoved += kvp.Value;
        }

        PSSpecies speciesBadge = _playSpace.BadgeContainers[playerNum].GetItem(speciesIndex);
        speciesBadge.SpeciesAnimator.StoreFatTissueTransferData(totalMoved);

        AnimationQueue.Enqueue(AnimationTrigger.FeedFatTissue, speciesBadge.gameObject);
    }

    /// <summary>
    /// Pairs one queued attack record with one Feeding animation; the delegate consumes the record
    /// when that animation plays.
    /// </summary>
    private void EnqueueCarnivoreAttacks(CarnivoreAttackAnimationData animationInfo)
    {
        _playerFoodQueueCarnivore.Enqueue(animationInfo);
        AnimationQueue.Enqueue(AnimationTrigger.Feeding, null, Vector3.zero, animationInfo.TypeOfPlayer, _beforeCarnivoreAttack);
    }

    //after carnivores animates, then the rest of the food Animates
    //eat horn head prey twice
    private void BeforeCarnivoreAttacks(Animations.AnimationInstance instance)
    {
        CarnivoreAttackAnimationData foodAnimationInfo = _playerFoodQueueCarnivore.Dequeue();

        PSSpecies mainPsSpecies = _playSpace.BadgeContainers[foodAnimationInfo.PlayerIndex].GetItem(foodAnimationInfo.Species);
        BadgeContainerAnimationHandler badgeContainerAnimator = _playSpace.BadgeContainers[foodAnimationInfo.PlayerIndex].AnimationHandler;

        FeedingParty party = new FeedingParty();
        party.Party.Add(mainPsSpecies);
        List<FeedingParty> info = new List<FeedingParty>() { party };
        badgeContainerAnimator.EnqueueFeeding(info);

        Vector3 preyLocation = GetPreyBadgePositionForAnimation(foodAnimationInfo.PreyPlayerIndex, foodAnimationInfo.PreySpecies);
        PSSpecies preyBadge = _playSpace.BadgeContainers[foodAnimationInfo.PreyPlayerIndex].GetItem(foodAnimationInfo.PreySpecies);
        // Food type, source and feeding type are fixed for every carnivore attack; only the
        // amounts, prey and outcome flags vary.
        mainPsSpecies.SpeciesAnimator.StoreAddFoodDataForCarnivoreAnimation(foodAnimationInfo.FoodContainers, preyLocation, FeedingType.Carnivore, FoodType.meatfood, FoodSourceType.FB,
            foodAnimationInfo.LostPopulationToHorns, foodAnimationInfo.IsPreyExtinct, foodAnimationInfo.WasAnIntelligentAttack, preyBadge);

        instance.AffectedElements.Add(badgeContainerAnimator.gameObject);
        instance.Destination = preyLocation;

        // Neighbours are checked on the prey's own container; a missing neighbour at either end
        // counts as no WarningCall.
        PSSpecies leftPsSpecies = preyBadge.BadgeContainer.GetBadgeToLeftOf(preyBadge);
        PSSpecies rightPsSpecies = preyBadge.BadgeContainer.GetBadgeToRightOf(preyBadge);
        bool doesWarningCallExist = false;
        if (leftPsSpecies != null && leftPsSpecies.GetTraitSlot("WarningCall") != -1)
        {
            doesWarningCallExist = true;
        }
        else if (rightPsSpecies != null && rightPsSpecies.GetTraitSlot("WarningCall") != -1)
        {
            doesWarningCallExist = true;
        }

        if (mainPsSpecies.GetTraitSlot("Ambush") != -1 && doesWarningCallExist)
        {
            Evo.EvoManager.Instance.PlaySpaceController.AmbushCroc.Animate();
        }
    }

    /// <summary>
    /// An empty party list queues nothing. Otherwise the whole list becomes one data entry for one
    /// Feeding animation.
    /// </summary>
    private void EnqueueOmnivoreFeeding(List<List<OmnivoreFeedingAnimationData>> groupAnimationData, FeedingTriggerType triggerType)
    {
        if (groupAnimationData.Count == 0)
        {
            return;
        }

        _omnivoreFeedingAnimationDataQueue.Enqueue(groupAnimationData);
        AnimationQueue.Enqueue(AnimationTrigger.Feeding, null, Vector3.zero, _beforeOmnivoreFeeding);
    }

    /// <summary>
    /// Dequeues one group, works out CoOperation amounts for each party, and stores food on every
    /// member's badge. It files each party under the player of its first member, then hands each
    /// player's parties to that player's container handler in one call.
    /// </summary>
    private void BeforeOmnivoreFeeding(Animations.AnimationInstance instance)
    {
        List<List<OmnivoreFeedingAnimationData>> groupInfo = _omnivoreFeedingAnimationDataQueue.Dequeue();
        int playerNum;
        FeedingParty party = new FeedingParty();
        Dictionary<int, List<FeedingParty>> groupedParty = new Dictionary<int, List<FeedingParty>>();

        for (int j = 0; j < groupInfo.Count; j++)
        {
            List<OmnivoreFeedingAnimationData> info = groupInfo[j];
            party = new FeedingParty();
            AddCoOperationFoodContainerForParty(info);
            playerNum = info[0].PlayerIndex;

            for (int i = 0; i < info.Count; i++)
            {
                OmnivoreFeedingAnimationData data = info[i];
                Vector3 location = data.SourcePosition;

                Evo.PlaySpace.PSSpecies speciesBadge = null;

                // Falls back to the stored position in the player's species list when the record
                // has no species object.
                if (data.Species != null)
                {
                    speciesBadge = _playSpace.BadgeContainers[data.PlayerIndex].GetItem(data.Species);
                }
                else
                {
                    speciesBadge = _playSpace.BadgeContainers[data.PlayerIndex].GetItem(data.SpeciesIndex);
                }

                //only host horns
                Evo.PlaySpace.PSSpecies preyBadge = null;
                if (data.PreySpecies != null)
                {
                    preyBadge = _playSpace.BadgeContainers[data.PreyPlayerIndex].GetItem(data.PreySpecies);
                }

                speciesBadge.SpeciesAnimator.StoreAddFoodDataForOmnivoreAnimation(data.FoodContainers, location, data.FeedingType, data.Food, data.Source, data.IsPreyExtinct, preyBadge);
                party.Party.Add(speciesBadge);
            }

            // A player may own several parties in one group, for example two herds in the same
            // round, so parties are collected in a list per player.
            if (!groupedParty.ContainsKey(playerNum))
            {
                groupedParty[playerNum] = new List<FeedingParty>();
            }
            groupedParty[playerNum].Add(party);
        }

        foreach (int key in groupedParty.Keys)
        {
            BadgeContainer badgeContainer = _playSpace.BadgeContainers[key];
            badgeContainer.AnimationHandler.EnqueueFeeding(groupedParty[key]);
            instance.AffectedElements.Add(badgeContainer.gameObject);
        }
    }

    /// <summary>
    /// Only parties of two or more get CoOperation amounts. Each member except the last receives
    /// the total eaten by the members after it. Foraging and Trampling members count as 0 and get
    /// no entry. Example: own amounts [2, 1, 3] total 6; the first gets 6 - 2 = 4, the second 4 - 1
    /// = 3, and the last gets none.
    /// </summary>
    private void AddCoOperationFoodContainerForParty(List<OmnivoreFeedingAnimationData> party)
    {
        if (party.Count < 2)
        {
            return;
        }

        int coOperationFoodContainerValue = 0;
        List<int> coOperative = new List<int>();

        for (int i = 0; i < party.Count; i++)
        {
            OmnivoreFeedingAnimationData omniCoOp = party[i];
            int coOpValueToAdd = 0;

            foreach (KeyValuePair<string, int> kvp in omniCoOp.FoodContainers)
            {
                //this is to avoid counting foraging for each this if they ate MEAT food for Trampling
                //also, we need to count WH food for all species in a herd
                if (omniCoOp.FeedingType != FeedingType.Foraging && omniCoOp.FeedingType != FeedingType.Trampling)
                {
                    coOpValueToAdd += kvp.Value;
                }
            }

            coOperative.Add(coOpValueToAdd);
            coOperationFoodContainerValue += coOpValueToAdd;
        }

        for (int i = 0; i < party.Count; i++)
        {
            if (i < party.Count - 1)
            {
                OmnivoreFeedingAnimationData omniCoOp = party[i];

                if (omniCoOp.FeedingType != FeedingType.Foraging && omniCoOp.FeedingType != FeedingType.Trampling)
                {
                    omniCoOp.FoodContainers["CoOperation"] = coOperationFoodContainerValue - coOperative[i];
                    // Shrinks the running total so the next member only counts those still after
                    // it. Skipping a Foraging or Trampling member is harmless because its own
                    // amount is 0.
                    coOperationFoodContainerValue -= coOperative[i];
                }
            }
        }
    }

    /// <summary>
    /// Acts immediately instead of queueing an animation. It takes each fed amount back off the
    /// species' badge, except Foraging and CoOperation amounts. Amounts that came from the watering
    /// hole through WateringHole or CoOperation feeding are added back to the pool. Example: 2 food
    /// from the watering hole leaves the badge and raises the pool by 2.
    /// </summary>
    public void EnqueueSpeciesRemoveFood(GroupFeedingInfo groupFeedingInfo)
    {
        for (int i = 0; i < groupFeedingInfo.SpeciesFeedingInfoList.Count; i++)
        {
            SpeciesFeedingInfo current = groupFeedingInfo.SpeciesFeedingInfoList[i];
            IPlayer player = Evo.EvoManager.Instance.EvoAPI.GetPlayerWithSpecies(current.Species);

            PSSpecies speciesBadge = _playSpace.BadgeContainers[player.PlayerNum].GetItem(current.Species);

            foreach (KeyValuePair<FoodContainer, int> kvp in current.FedFoodContainers)
            {
                if (!kvp.Key.name.Equals("Foraging") && !kvp.Key.name.Equals("CoOperation"))//don't remove pips from their location because they were in WH
                {
                    //removes food value from Species (Bypass)
                    speciesBadge.RemoveFood(kvp.Key.name, kvp.Value);
                }
                if (current.FoodSourceType == FoodSourceType.WH)
                {
                    if (current.FeedingType == FeedingType.WateringHole || current.FeedingType == FeedingType.CoOperation)
                    {
                        _playSpace.WateringHole.SetFoodValue(_playSpace.WateringHole.FoodValue + kvp.Value, true, false);//take pips off WH Animation
                    }
                }
            }
        }
    }

    /// <summary>
    /// The player's badge container is passed as the animation's object. The callback expects to
    /// find it as the first affected element.
    /// </summary>
    public void EnqueueSetFoodOnPlayer(IPlayer player)
    {
        AnimationQueue.Enqueue(AnimationTrigger.SetFoodOnPlayerSpecies, _playSpace.BadgeContainers[player.PlayerNum].gameObject, player.PlayerType, _beforeSetFoodOnPlayerSpecies);
    }

    //this handles food value on population when species gets new food, or whenever we do an undo
    private void BeforeSetFoodOnPlayerSpecies(Animations.AnimationInstance instance)
    {
        BadgeContainer bc = instance.AffectedElements[0].GetComponent<BadgeContainer>();

        for (int i = 0; i < bc.Count; i++)
        {
            PSSpecies badge = bc.GetItem(i);
            badge.SetFoodOnPopulation();
            badge.SetFoodOnFatTissueOnUndo();
        }
    }

    /// <summary>
    /// The signed amount is applied to the pool only when the animation is reached. Example: -3
    /// with 5 food in the pool leaves 2.
    /// </summary>
    public void EnqueueChangeFoodFromWateringHole(int amount)
    {
        AnimationDataQueue.FeedingAnimationData.EnqueueWHFoodChangeAmount(amount);
        AnimationQueue.Enqueue(AnimationTrigger.SetFoodOnPlayerSpecies, null, _beforeChangeFoodInWH);
    }

    private void BeforeChangeFoodInWH(Animations.AnimationInstance instance)
    {
        _playSpace.WateringHole.SetFoodValue(_playSpace.WateringHole.FoodValue + AnimationDataQueue.FeedingAnimationData.DeuqueWHFoodChangeAmount(), true);
    }

    public void EnqueueAutoFeedStarting()
    {
        AnimationQueue.Enqueue(AnimationTrigger.PhaseStarting, _playSpace.WorldSpaceUI.PhaseIndicatorParent.gameObject, new Vector3(1, 1, 1), _beforeAutoFeedStart, _afterAutoFeedStart);
    }

    /// <summary>
    /// Shows the phase banner with the auto-feed term while the PhaseStarting animation plays.
    /// </summary>
    public void BeforeAutoFeedStarting(Animations.AnimationInstance instance)
    {
        _playSpace.WorldSpaceUI.PhaseBanner.gameObject.SetActive(true);
        _playSpace.WorldSpaceUI.PhaseLocalization.SetTerm("Phase_AutoFeed");
    }

    /// <summary>
    /// Auto-feed is flagged as active only after the banner has played and been hidden.
    /// </summary>
    public void AfterAutoFeedStart()
    {
        _playSpace.WorldSpaceUI.PhaseBanner.gameObject.SetActive(false);
        _playSpace.IsAutoFeedActive = true;
    }

    /// <summary>
    /// In a single-round game the round-start banner never uses the phase queue. In sequence mode
    /// with sequence index 99, a tips banner is queued with no callbacks, so its font size and term
    /// are set now, at enqueue time.
    /// </summary>
    public void EnqueuePhaseStarting(Core.API.Phase phase)
    {
        if (phase == Core.API.Phase.ROUND_START && Evo.EvoManager.Instance.EvoAPI.MaximumRounds == 1)
        {
            //Show the scripted sequence tips immediately, and don't ever show phase start / end screens.
            if (_playSpace.IsSequenceMode && _playSpace.SequenceManager.SequenceIndex == 99)
            {
                _playSpace.WorldSpaceUI.PhaseText.fontSize = PHASE_INDICATOR_INTERFACE_TIPS_FONT_SIZE;
                _playSpace.WorldSpaceUI.PhaseLocalization.SetTerm(INTERFACE_TIPS);
                AnimationQueue.Enqueue(AnimationTrigger.PhaseStarting, _playSpace.WorldSpaceUI.PhaseIndicatorParent.gameObject, new Vector3(1, 1, 1));
            }
            return;
        }

        // Pushed before the animation so BeforePhaseStart can peek it when the banner starts.
        _phaseStartingQueue.Enqueue(phase);
        AnimationQueue.Enqueue(AnimationTrigger.PhaseStarting, _playSpace.WorldSpaceUI.PhaseIndicatorParent.gameObject, new Vector3(1, 1, 1), _beforePhaseStart, _afterPhaseStart);
    }

    /// <summary>
    /// Peeks the phase and sets the banner for it. Round start shows either the last-round term or
    /// the translated round label followed by a space and the current round number. Food-card,
    /// trait-play and feeding phases first notify the play space. Any other phase keeps the
    /// previous text.
    /// </summary>
    private void BeforePhaseStart(Animations.AnimationInstance instance)
    {
        Core.API.Phase phase = _phaseStartingQueue.Peek();

        bool showLastRoundFX = false;

        // Resets any smaller size left by the interface-tips banner.
        _playSpace.WorldSpaceUI.PhaseText.fontSize = PHASE_INDICATOR_DEFAULT_FONT_SIZE;

        switch (phase)
        {
            case Core.API.Phase.ROUND_START:
                bool isRoundLast = Evo.EvoManager.Instance.EvoAPI.IsRoundLast();

                if (isRoundLast)
                {
                    showLastRoundFX = true;
                    _playSpace.WorldSpaceUI.PhaseLocalization.SetTerm(LAST_ROUND_TERM);
                }
                else
                {
                    _playSpace.WorldSpaceUI.PhaseLocalization.SetTerm("Phase_" + Core.API.Phase.ROUND_START.ToString() + "_Name");

                    string roundString = I2.Loc.LocalizationManager.GetTermTranslation("Phase_" + Core.API.Phase.ROUND_START.ToString() + "_Name");
                    roundString = roundString + " "
                        + Evo.EvoManager.Instance.EvoAPI.CurrentRound.ToString();

                    // Written after SetTerm so the text shown includes the round number appended
                    // to the label.
                    _playSpace.WorldSpaceUI.PhaseText.text = roundString;
                }
                break;
            case Core.API.Phase.FOOD_CARD:
            case Core.API.Phase.TRAIT_PLAY:
            case Core.API.Phase.FEEDING:
                _playSpace.BeforePhaseStarting(phase);
                _playSpace.WorldSpaceUI.PhaseLocalization.SetTerm("Phase_" + phase.ToString() + "_Name");
                break;
            default:
                break;
        }

        // One flag is queued for every phase start, true only on the last round's start, so
        // whatever reads these flags stays one-to-one with the banners.
        AnimationDataQueue.MiscellaneousData.EnqueuePlayLastRoundFX(showLastRoundFX);
        _playSpace.WorldSpaceUI.PhaseBanner.gameObject.SetActive(true);
    }

    /// <summary>
    /// Hides the banner and only now dequeues the phase and reports it to the play space. The guard
    /// skips the report when no phase is waiting.
    /// </summary>
    private void AfterPhaseStart()
    {
        _playSpace.WorldSpaceUI.PhaseBanner.gameObject.SetActive(false);

        if (_phaseStartingQueue.Count > 0)
        {
            _playSpace.AfterPhaseStartAnimationComplete(_phaseStartingQueue.Dequeue());
        }
    }

    /// <summary>
    /// Queues, in order: a camera zoom-out, then for trait play only a highlight, carnivore reveal
    /// and unhighlight when face-down carnivores exist, and finally the PhaseEnding animation on
    /// the meeple, whose After callback reports the phase.
    /// </summary>
    public void EnqueuePhaseEnding(Core.API.Phase phase)
    {
        _affectedObject.Clear();
        _phaseEndingQueue.Enqueue(phase);

        EnqueueCameraZoomOut();
        
        if (phase == Core.API.Phase.TRAIT_PLAY)
        {
            CheckCarnivoreReveal(_affectedObject);
        }

        if (_affectedObject.Count > 0)
        {
            // Two settings are stored to go with the two lighting animations queued below:
            // highlight on before the reveal, highlight off after it.
            LightAnimator.StoreHighlightingInfo(_affectedObject, true, ObjectToHighlight.Badges);
            LightAnimator.StoreHighlightingInfo(_affectedObject, false, ObjectToHighlight.Badges);
            AnimationQueue.Enqueue(AnimationTrigger.HighlightObjectsAndAdjustLighting, LightAnimator.gameObject);
            AnimationQueue.Enqueue(AnimationTrigger.RevealCarnivore, _affectedObject);
            AnimationQueue.Enqueue(AnimationTrigger.HighlightObjectsAndAdjustLighting, LightAnimator.gameObject);
        }

        AnimationQueue.Enqueue(AnimationTrigger.PhaseEnding, _playSpace.WorldSpaceUI.DinoMeepleGameObject, _afterPhaseEnd);
    }

    private void AfterPhaseEnding()
    {
        if (_phaseEndingQueue.Count > 0)
        {
            _playSpace.OnPhaseEnding(_phaseEndingQueue.Dequeue());
        }
    }

    /// <summary>
    /// Reveal carnivores at end of Trait Play phase
    /// </summary>
    /// <param name="affectedObjects"></param>
    private void CheckCarnivoreReveal(List<GameObject> affectedObjects)
    {
        for (int i = 0; i < Evo.EvoManager.Instance.EvoAPI.Players.Count; i++)
        {
            IPlayer player = Evo.EvoManager.Instance.EvoAPI.Players[i];
            BadgeContainer bc = _playSpace.BadgeContainers[player.PlayerNum];
            for (int j = 0; j < bc.Count; j++)
            {
                PSSpecies species = _playSpace.BadgeContainers[player.PlayerNum].GetItem(j);
                int traitSlot = species.Species.HasFaceDownTrait("Carnivore");

                if (traitSlot > -1)
                {
                    affectedObjects.Add(species.gameObject);
                    species.SpeciesAnimator.StoreCarnivoreRevealInfo(traitSlot);
                }
            }
        }
    }

    /// <summary>
    /// Marks every species with a face-down HardShell, except species that also carry Carnivore.
    /// Each one's animator is added and given the HardShell slot as a body-size modifier with the
    /// true flag.
    /// </summary>
    private void CheckHardShellReveal(List<GameObject> affectedObjects)
    {
        for (int i = 0; i < Evo.EvoManager.Instance.EvoAPI.Players.Count; i++)
        {
            IPlayer player = Evo.EvoManager.Instance.EvoAPI.Players[i];
            BadgeContainer bc = _playSpace.BadgeContainers[player.PlayerNum];
            for (int j = 0; j < bc.Count; j++)
            {
                PSSpecies species = _playSpace.BadgeContainers[player.PlayerNum].GetItem(j);
                bool showGlow = species.Species.HasFaceDownTrait("HardShell") > -1;

                //optimization for carnivore tree as animation assets are expensive 
                if (species.Species.HasTrait("Carnivore"))
                {
                    showGlow = false;
                }

                if (showGlow)
                {
                    affectedObjects.Add(species.SpeciesAnimator.gameObject);
                    species.SpeciesAnimator.StoreBodySizeModifierInfo(species.Species.HasFaceDownTrait("HardShell"), true);
                }
            }
        }
    }

    /// <summary>
    /// Marks species where PackHunting and Carnivore are both present and at least one of them is
    /// face down. The slot stored is the face-down PackHunting slot, or the visible PackHunting
    /// slot when only Carnivore was face down.
    /// </summary>
    private void CheckPackHuntingReveal(List<GameObject> affectedObjects)
    {
        for (int i = 0; i < Evo.EvoManager.Instance.EvoAPI.Players.Count; i++)
        {
            IPlayer player = Evo.EvoManager.Instance.EvoAPI.Players[i];
            BadgeContainer bc = _playSpace.BadgeContainers[player.PlayerNum];
            for (int j = 0; j < bc.Count; j++)
            {
                PSSpecies species = _playSpace.BadgeContainers[player.PlayerNum].GetItem(j);
                int traitSlot = species.Species.HasFaceDownTrait("PackHunting");
                bool showGlow = traitSlot > -1 && species.Species.HasTrait("Carnivore");
                
                showGlow = showGlow || species.Species.HasFaceDownTrait("Carnivore") > -1 && species.Species.HasTrait("PackHunting");

                if (showGlow)
                {

                    affectedObjects.Add(species.SpeciesAnimator.gameObject);

                    if (traitSlot == -1)
                    {
                        traitSlot = species.Species.GetTraitSlot("PackHunting");
                    }

                    species.SpeciesAnimator.StoreBodySizeModifierInfo(traitSlot, false);
                }
            }
        }
    }

    /// <summary>
    /// The destination is written to the meeple right away; the animation just plays the move
    /// later.
    /// </summary>
    public void EnqueueMoveDinoMeeple(GameObject indicator, Transform destinationAnchor, PlayerPosInPlaySpace posInPlaySpace)
    {
        indicator.GetComponent<DinoMeeple>().StoreDestination(destinationAnchor, posInPlaySpace);
        AnimationQueue.Enqueue(AnimationTrigger.MoveDinoMeeple, indicator);
    }

    /// <summary>
    /// Indexes the nameplate list by playNum as given, without the PlayerToUIIndex mapping the
    /// other nameplate methods use.
    /// </summary>
    public void EnqueueSinglePlayerNamePlatesOff(int playerNum)
    {
        _affectedObject.Clear();
        _affectedObject.Add(_playSpace.WorldSpaceUI.PlayerNameplates[playerNum].gameObject);
        AnimationQueue.Enqueue(AnimationTrigger.NameplateOff, _affectedObject);
    }

    /// <summary>
    /// Turns off every nameplate except the one for the given player, whose number is first
    /// converted to a UI index.
    /// </summary>
    public void EnqueueNamePlatesOff(int playerNotAffected)
    {
        int playerUIIndex = Evo.EvoManager.Instance.PlayerToUIIndex(playerNotAffected);

        _affectedObject.Clear();
        for (int i = 0; i < _playSpace.WorldSpaceUI.PlayerNameplates.Count; i++)
        {
            if (i != playerUIIndex)
            {
                _affectedObject.Add(_playSpace.WorldSpaceUI.PlayerNameplates[i].gameObject);
            }
        }

        AnimationQueue.Enqueue(AnimationTrigger.NameplateOff, _affectedObject);
    }

    public void EnqueueNamePlateOn(int playerBadgeContainerNumber)
    {
        int playerUIIndex = Evo.EvoManager.Instance.PlayerToUIIndex(playerBadgeContainerNumber);
        AnimationQueue.Enqueue(AnimationTrigger.NameplateOn, _playSpace.WorldSpaceUI.PlayerNameplates[playerUIIndex].gameObject);
    }

    public void EnqueueTurnAllNamePlatesOff()
    {
        _affectedObject.Clear();
        for (int i = 0; i < _playSpace.WorldSpaceUI.PlayerNameplates.Count; i++)
        {
            _affectedObject.Add(_playSpace.WorldSpaceUI.PlayerNameplates[i].gameObject);
        }

        AnimationQueue.Enqueue(AnimationTrigger.NameplateOff, _affectedObject);
    }

    /// <summary>
    /// Uses every badge container. It queues a pip highlight, the food clear, and on the last round
    /// the trait and population end-game counts unless a sequence hides them, then an unhighlight.
    /// The two stored lighting settings go with the two lighting animations in that order.
    /// </summary>
    public void EnqueueClearFoodRoundEnd()
    {
        _affectedObject.Clear();
        bool isRoundLast = Evo.EvoManager.Instance.EvoAPI.IsRoundLast();

        for (int i = 0; i < _playSpace.BadgeContainers.Length; i++)
        {
            _affectedObject.Add(_playSpace.BadgeContainers[i].gameObject);
        }

        if (_affectedObject.Count > 0)
        {
            LightAnimator.StoreHighlightingInfo(_affectedObject, true, ObjectToHighlight.Pips);
            LightAnimator.StoreHighlightingInfo(_affectedObject, false, ObjectToHighlight.Pips);
            AnimationQueue.Enqueue(AnimationTrigger.HighlightObjectsAndAdjustLighting, LightAnimator.gameObject);
            AnimationQueue.Enqueue(AnimationTrigger.ClearFoodRoundEnd, _affectedObject);

            if (isRoundLast)
            {
                if (!_playSpace.IsSequenceMode || _playSpace.SequenceManager.ShowEndGameCollectionAnimations)
                {
                    AnimationQueue.Enqueue(AnimationTrigger.GameEndTraitCount, _affectedObject);
                    AnimationQueue.Enqueue(AnimationTrigger.GameEndPopulationCount, _affectedObject);
                }
            }

            AnimationQueue.Enqueue(AnimationTrigger.HighlightObjectsAndAdjustLighting, LightAnimator.gameObject);
        }
    }

    /// <summary>
    /// Always targets the local player's spotlight and switches it off. affectMainLight decides
    /// whether the main light changes too.
    /// </summary>
    public void EnqueueDisableSpotlight(bool affectMainLight)
    {
        LightAnimator.StoreSetPlayerSpotlightInfo(Evo.EvoManager.Instance.LocalPlayerIndex, false, true, affectMainLight);
        AnimationQueue.Enqueue(AnimationTrigger.SetSpotlight, LightAnimator.gameObject);
    }

    public void EnqueueSetPlayerSpotlight(int playerNum, bool enable)
    {
        LightAnimator.StoreSetPlayerSpotlightInfo(playerNum, enable);
        AnimationQueue.Enqueue(AnimationTrigger.SetSpotlight, LightAnimator.gameObject);
    }
    
    /// <summary>
    /// The player number is converted to a UI index before being queued for the camera pan.
    /// </summary>
    public void EnqueuePanCameraToPlayer(int playerNum)
    {
        int indexInUI = Evo.EvoManager.Instance.PlayerToUIIndex(playerNum);
        AnimationDataQueue.MiscellaneousData.EnqueuePanCameraPlayerNumber(indexInUI);
        AnimationQueue.Enqueue(AnimationTrigger.PanCamera, _playSpace.UIController.MobileUI.gameObject);
    }

    public void EnqueueCameraZoomOut()
    {
        AnimationQueue.Enqueue(AnimationTrigger.CameraZoomOut, _playSpace.UIController.MobileUI.gameObject);
    }

    /// <summary>
    /// So Hide Trait text in the toolbar can react to phase ending for Trait Play
    /// </summary>
    /// <param name="playerNum"></param>
    public void EnqueueEndTraitPlayTurn(int playerNum)
    {
        _endTraitPlayTurnPlayerIndex.Enqueue(playerNum);
        AnimationQueue.Enqueue(AnimationTrigger.EmptyAnimationWithBeforeCallback, null, _beforeEndTraitPlayTurn);
    }

    public void BeforeEndTraitPlayTurn(Animations.AnimationInstance instance)
    {
        _playSpace.PlayerEndedTraitPlayTurnInPlaySpace[_endTraitPlayTurnPlayerIndex.Dequeue()] = true;
    }

    public void IntroduceNameplatesOnGameStart(bool isMultiplayer)
    {
        _affectedObject.Clear();

        for (int i = 0; i < _playSpace.WorldSpaceUI.PlayerNameplates.Count; i++)
        {
            _affectedObject.Add(_playSpace.WorldSpaceUI.PlayerNameplates[i].gameObject);
        }

        AnimationQueue.Enqueue(AnimationTrigger.IntroduceNameplate, _affectedObject);

        if(isMultiplayer)
        {
            AnimationQueue.Enqueue(AnimationTrigger.IntroduceSlidingNameplate, _affectedObject);
        }
    }

    public void EnqueueEndGamePipTally()
    {
        AnimationQueue.Enqueue(AnimationTrigger.EmptyAnimationWithBeforeCallback, null, _beforeEndGamePipTally);
    }

    /// <summary>
    /// Passes the animation's speed multiplier on to the end-game handler.
    /// </summary>
    private void BeforeEndGamePipTally(Animations.AnimationInstance instance)
    {
        _playSpace.OnGameEndHandler(instance.SpeedMultiplier);
    }

    /// <summary>
    /// The player is queued now and checked later: CanTakeTurn is tested when the callback runs, so
    /// a player who can no longer act by then gets no turn UI.
    /// </summary>
    public void EnqueuePlayerTakeTurnUI(IPlayer player)
    {
        AnimationDataQueue.MiscellaneousData.EnqueuePlayerTakeTurnUI(player);
        AnimationQueue.Enqueue(AnimationTrigger.EmptyAnimationWithBeforeCallback, null, _beforePlayerTakeTurnUI);
    }

    public void BeforePlayerTakeTurnUI(Animations.AnimationInstance instance)
    {
        IPlayer player = AnimationDataQueue.MiscellaneousData.DequeuePlayerTakeTurnUI();

        if (Evo.EvoManager.Instance.EvoAPI.CanTakeTurn(player))
        {
            _playSpace.OnUIReadyForOtherPlayerTurn(player);
        }
    }

    /// <summary>
    /// Returns a point one world unit above the prey badge, used as the attack destination.
    /// </summary>
    private Vector3 GetPreyBadgePositionForAnimation(int playerIndex, ISpecies species)
    {
        PSSpecies speciesBadge = _playSpace.BadgeContainers[playerIndex].GetItem(species);
        return new Vector3(speciesBadge.transform.position.x, speciesBadge.transform.position.y + 1, speciesBadge.transform.position.z);
    }
}
