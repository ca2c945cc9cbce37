/*
 * Buffers animation data between the code that enqueues it when a game event happens and the code
 * that dequeues it when the animation plays. The component exposes four groups of queues, each
 * wrapping one System.Collections.Generic.Queue per kind of data. Order therefore holds within a
 * kind but not across kinds. Dequeue and Peek throw InvalidOperationException on an empty queue,
 * so a read must never run ahead of its write.
 */
using System.Collections.Generic;
using Core.API;
using UnityEngine;

/// <summary>
/// Data handed from the moment an animation is enqueued to the moment it plays. Each Enqueue has its
/// Dequeue counterpart; every queue is first in, first out.
/// </summary>
public class AnimationDataQueue : MonoBehaviour
{
    /// <summary>
    /// The groups are created inline, so they exist as soon as the component does; as public fields
    /// they can still be replaced from outside.
    /// </summary>
    public TraitPlayDataQueue TraitPlayData = new TraitPlayDataQueue();
    public CardAnimationDataQueue CardAnimationData = new CardAnimationDataQueue();
    public FeedingAnimationDataQueue FeedingAnimationData = new FeedingAnimationDataQueue();
    public MiscellaneousDataQueue MiscellaneousData = new MiscellaneousDataQueue();
}

/// <summary>
/// Keeps nine separate queues, one per kind of trait play change. An entry in one queue is tied to
/// an entry in another only by matching enqueue and dequeue order. Only the remove population, new
/// species and species extinct queues can be peeked.
/// </summary>
public class TraitPlayDataQueue
{
    private Queue<int> _groupCount = new Queue<int>();
    private Queue<TraitPlayAnimationData> _addPopulation = new Queue<TraitPlayAnimationData>();
    private Queue<TraitPlayAnimationData> _removePopulation = new Queue<TraitPlayAnimationData>();
    private Queue<TraitPlayAnimationData> _addBodySize = new Queue<TraitPlayAnimationData>();
    private Queue<TraitPlayAnimationData> _removeBodySize = new Queue<TraitPlayAnimationData>();
    private Queue<TraitPlayAnimationData> _addTrait = new Queue<TraitPlayAnimationData>();
    private Queue<TraitPlayAnimationData> _removeTrait = new Queue<TraitPlayAnimationData>();
    private Queue<TraitPlayAnimationData> _newSpecies = new Queue<TraitPlayAnimationData>();
    private Queue<List<SpeciesExtinctionInfo>> _speciesExtinct = new Queue<List<SpeciesExtinctionInfo>>();

    public void EnqueueGroupCount(int count)
    {
        _groupCount.Enqueue(count);
    }

    public int DequeueGroupCount()
    {
        return _groupCount.Dequeue();
    }

    public void EnqueueAddPopulationData(TraitPlayAnimationData data)
    {
        _addPopulation.Enqueue(data);
    }

    public TraitPlayAnimationData DequeueAddPopulationData()
    {
        return _addPopulation.Dequeue();
    }

    public void EnqueueRemovePopulationData(TraitPlayAnimationData data)
    {
        _removePopulation.Enqueue(data);
    }

    /// <summary>
    /// Peek returns the next entry without removing it, so the following
    /// DequeueRemovePopulationData returns the same entry.
    /// </summary>
    public TraitPlayAnimationData PeekRemovePopulationData()
    {
        return _removePopulation.Peek();
    }

    public TraitPlayAnimationData DequeueRemovePopulationData()
    {
        return _removePopulation.Dequeue();
    }

    public void EnqueueAddBodySizeData(TraitPlayAnimationData data)
    {
        _addBodySize.Enqueue(data);
    }

    public TraitPlayAnimationData DequeueAddBodySizeData()
    {
        return _addBodySize.Dequeue();
    }

    public void EnqueueRemoveBodySizeData(TraitPlayAnimationData data)
    {
        _removeBodySize.Enqueue(data);
    }

    public TraitPlayAnimationData DequeueRemoveBodySizeData()
    {
        return _removeBodySize.Dequeue();
    }

    public void EnqueueAddTraitData(TraitPlayAnimationData data)
    {
        _addTrait.Enqueue(data);
    }

    public TraitPlayAnimationData DequeueAddTraitData()
    {
        return _addTrait.Dequeue();
    }

    public void EnqueueRemoveTraitData(TraitPlayAnimationData data)
    {
        _removeTrait.Enqueue(data);
    }

    public TraitPlayAnimationData DequeueRemoveTraitData()
    {
        return _removeTrait.Dequeue();
    }

    public void EnqueueNewSpeciesData(TraitPlayAnimationData data)
    {
        _newSpecies.Enqueue(data);
    }

    public TraitPlayAnimationData PeekNewSpeciesData()
    {
        return _newSpecies.Peek();
    }

    public TraitPlayAnimationData DequeueNewSpeciesData()
    {
        return _newSpecies.Dequeue();
    }

    /// <summary>
    /// The whole list is one queue entry. The queue holds the list reference, so changes made to
    /// the list after enqueueing are seen when it is dequeued.
    /// </summary>
    public void EnqueueSpeciesExtinctData(List<SpeciesExtinctionInfo> data)
    {
        _speciesExtinct.Enqueue(data);
    }

    public List<SpeciesExtinctionInfo> PeekSpeciesExtinctData()
    {
        return _speciesExtinct.Peek();
    }

    public List<SpeciesExtinctionInfo> DequeueSpeciesExtinctData()
    {
        return _speciesExtinct.Dequeue();
    }
}

/// <summary>
/// Player index and card sit in two parallel queues that are filled together, so both Dequeue
/// methods must be called once per entry, in step. For example, after enqueueing (0, A) then (1,
/// B), reading the index twice but the card once leaves card B to be paired with the next entry's
/// index.
/// </summary>
public class CardAnimationDataQueue
{
    private Queue<int> _removeCardPlayerIndex = new Queue<int>();
    private Queue<Card> _removeCardObject = new Queue<Card>();

    public void EnqueueRemoveCardData(int playerIndex, Card card)
    {
        _removeCardPlayerIndex.Enqueue(playerIndex);
        _removeCardObject.Enqueue(card);
    }

    public int DequeueRemoveCardDataPlayerIndex()
    {
        return _removeCardPlayerIndex.Dequeue();
    }

    public Card DequeueRemoveCardDataCardObject()
    {
        return _removeCardObject.Dequeue();
    }
}

/// <summary>
/// Starvation lists and watering hole amounts are independent queues, so writing to one never
/// shifts the order of the other.
/// </summary>
public class FeedingAnimationDataQueue
{
    private Queue<List<PlayerStarvationInfo>> _playerStarvationInfo = new Queue<List<PlayerStarvationInfo>>();
    private Queue<int> _whFoodChangeAmount = new Queue<int>();

    public void EnqueuePlayerStarvationInfo(List<PlayerStarvationInfo> info)
    {
        _playerStarvationInfo.Enqueue(info);
    }

    public List<PlayerStarvationInfo> PeekPlayerStarvationInfo()
    {
        return _playerStarvationInfo.Peek();
    }

    public List<PlayerStarvationInfo> DequeuePlayerStarvationInfo()
    {
        return _playerStarvationInfo.Dequeue();
    }

    public void EnqueueWHFoodChangeAmount(int amount)
    {
        _whFoodChangeAmount.Enqueue(amount);
    }

    /// <summary>
    /// Returns the oldest queued watering hole food change amount.
    /// </summary>
    public int DeuqueWHFoodChangeAmount()
    {
        return _whFoodChangeAmount.Dequeue();
    }
}

public class MiscellaneousDataQueue
{
    private Queue<bool> _playLastRoundFX = new Queue<bool>();
    private Queue<int> _panCameraPlayerNumber = new Queue<int>();
    private Queue<IPlayer> _playerTakeTurnUI = new Queue<IPlayer>();

    public void EnqueuePlayLastRoundFX(bool showFX)
    {
        _playLastRoundFX.Enqueue(showFX);
    }

    /// <summary>
    /// This is the only count any of these queues expose. Checking that it is above zero before
    /// DequeuePlayLastRoundFX avoids the exception on an empty queue.
    /// </summary>
    public int PlayLastRoundFXCount()
    {
        return _playLastRoundFX.Count;
    }

    public bool DequeuePlayLastRoundFX()
    {
        return _playLastRoundFX.Dequeue();
    }

    public void EnqueuePanCameraPlayerNumber(int playerNumber)
    {
        _panCameraPlayerNumber.Enqueue(playerNumber);
    }

    public int DequeuePanCameraPlayerNumber()
    {
        return _panCameraPlayerNumber.Dequeue();
    }

    public void EnqueuePlayerTakeTurnUI(IPlayer player)
    {
        _playerTakeTurnUI.Enqueue(player);
    }

    /// <summary>
    /// Returns players in the order they were enqueued for the take turn UI.
    /// </summary>
    public IPlayer DequeuePlayerTakeTurnUI()
    {
        return _playerTakeTurnUI.Dequeue();
    }
}
