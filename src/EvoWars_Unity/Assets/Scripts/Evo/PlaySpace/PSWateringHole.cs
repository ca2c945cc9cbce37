/*
 * Shows the watering hole's food count as floating pip objects, together with its text, effects
 * and sounds, and lends a separate pool of food pips to other callers. Start preloads the pips,
 * then a coroutine spreads the floating pips over two placement pools across several frames, with
 * no overlaps. SetFoodValue moves pips between each pool's inactive and active queues as the value
 * rises or falls, either at once or deferred for a later call. Food card amounts are queued by
 * EnqueueFoodCardRevealAmount and consumed in order by the two methods that apply them and then
 * complete the card animation.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Evo.PlaySpace
{
    public class PSWateringHole : AnimationEventHandler
    {
        // Public components
        public DynamicTerrain DynamicTerrain;
        public TextMeshPro FoodText;
        public TextMeshPro FoodThisRound;
        public GameObject FloatingPipPrefab;
        public Transform PipsParent;
        public GameObject WateringHoleFeedingFX;
        public ParticleSystem CardSplashFX;
        public ParticleSystem CardBubbleFX;

        public GameObject FoodPipPrefab;

        // Floating pip setup
        public Vector3 PipSpawnLocation;
        public float PipTiltSpeed;
        public float PipBobSpeed;
        public float PipMinBobY;
        public float PipMaxBobY;
        public float PipMaxTilt;
        public float PipMinTime;
        public float PipMaxTime;

        // Private
        private int _foodValue;
        /// <summary>
        /// Smallest allowed distance between pip centres: the collider's diameter plus a buffer. A
        /// radius of 0.5 gives 1.025.
        /// </summary>
        private float _pipMinimumDistance;
        private GameObject _foodThisRoundObject;
        private Transform _foodThisRoundTransform;
        private Vector3 _originalFoodThisRoundPosition;
        /// <summary>
        /// Pools are scanned in index order for spawning and discarding, so pool 0 (the centre)
        /// fills first and empties first.
        /// </summary>
        private List<FloatingPipPool> _pipPools = new List<FloatingPipPool>();

        /// <summary>
        /// Preloaded pips that are waiting for PositionPips to place them.
        /// </summary>
        private Queue<FloatingPip> _floatingPipsToPosition = new Queue<FloatingPip>();
        /// <summary>
        /// Every placed floating pip; PositionPips checks new positions against all of these.
        /// </summary>
        private List<FloatingPip> _allFloatingPips = new List<FloatingPip>();
        /// <summary>
        /// This queue is filled only by ReturnFoodPipToQueue.
        /// </summary>
        private Queue<FoodPip> _inactiveFoodPips = new Queue<FoodPip>();
        /// <summary>
        /// Pips removed with deferred removal. They stay visible until DisableNextQueuedFloatingPip
        /// releases them one at a time.
        /// </summary>
        private Queue<FloatingPip> _pipDisableQueue = new Queue<FloatingPip>();
        /// <summary>
        /// Food pips created hidden, shown in first-in first-out order by EnableNextQueuedFoodPip.
        /// </summary>
        private Queue<FoodPip> _pipEnableQueue = new Queue<FoodPip>();
        /// <summary>
        /// Each queued amount is consumed once; dequeuing from an empty queue throws
        /// InvalidOperationException.
        /// </summary>
        private Queue<int> _amountQueue = new Queue<int>();

        // Const
        private const float MAX_FOOD_VALUE = 30f;
        /// <summary>
        /// 45 equals the 35 + 10 targets of the two placement pools built in Start.
        /// </summary>
        private const int PIPS_FLOAT_POOL_PRELOAD = 45;
        private const int PIPS_FOOD_POOL_PRELOAD = 240;

        private const float PIPS_MINIMUM_BUFFER = 0.025f;
        private const int PIPS_MAXIMUM_ATTEMPTS = 50;

        private const float FORCE_ON_PIPS = 10f;
        private const float NEARBY_DISTANCE_THRESHOLD = 3f;

        private const float ADDED_THIS_ROUND_TEXT_ANIMATION_TIME = 2f;
        private const float ADDED_THIS_ROUND_Y_ANIMATION_CHANGE = 3f;

        private const float DISCARD_ARROW_FX_TIME_DURATION_UV = 2f;
        private const float FOOD_THIS_ROUND_CENTER_POS = 9f;

        private const string SFX_ACTIVE_DISCARD = "Food Card Active Deal";
        private const string SFX_PIPS = "Bubble";
        private const string SFX_PROXY_DISCARD = "Deal";
        private const string SFX_SHUFFLE = "Food Card Shuffle";

        private void Start()
        {
            // Uses the prefab's collider, so the spacing follows the pip's real size.
            this._pipMinimumDistance = (FloatingPipPrefab.GetComponent<SphereCollider>().radius * 2f) + PIPS_MINIMUM_BUFFER;
            this._foodThisRoundObject = FoodThisRound.gameObject;
            this._foodThisRoundTransform = FoodThisRound.transform;
            // Saved so TotalAddedThisRoundComplete can restore the text after it has been moved.
            this._originalFoodThisRoundPosition = _foodThisRoundTransform.position;

            // Pool 0 is the central rectangle, x from -4.5 to 4.5 and z from -2 to 3.5, with a
            // target of 35 pips.
            var pool = new FloatingPipPool(35);
            pool.RandomXMin = -4.5f;
            pool.RandomXMax = 4.5f;
            pool.RandomZMin = -2f;
            pool.RandomZMax = 3.5f;

            this._pipPools.Add(pool);
            // Pool 1 is a wider band at the back, x from -7 to 7 and z from 2 to 3.5, with a
            // target of 10 pips.
            pool = new FloatingPipPool(10);
            pool.RandomXMin = -7f;
            pool.RandomXMax = 7f;
            pool.RandomZMin = 2f;
            pool.RandomZMax = 3.5f;
            this._pipPools.Add(pool);

            for (int i = 0; i < PIPS_FLOAT_POOL_PRELOAD; i++)
            {
                FloatingPip floatingPip = SpawnNewFloatingPip();
                // Preloaded pips start hidden and wait in the queue until the coroutine places
                // them.
                floatingPip.DisablePip();

                this._floatingPipsToPosition.Enqueue(floatingPip);
            }

            for (int i = 0; i < PIPS_FOOD_POOL_PRELOAD; i++)
            {
                FoodPip pip = SpawnNewFoodPip();
                pip.DisablePip();
            }

            // Started last, because it needs the pools and the filled queue.
            StartCoroutine(this.PositionPips());
        }

        public int FoodValue { get { return this._foodValue; } }

        /// <summary>
        /// The sign of new minus old value picks the path. Going from 3 to 5 takes two inactive
        /// pips and animates them to slots 3 and 4 in one DOTween sequence. Going from 5 to 2 takes
        /// three active pips. If shouldRemoveImmediately is false, each removed pip must later be
        /// released by DisableNextQueuedFloatingPip.
        /// </summary>
        public void SetFoodValue(int value, bool shouldRemoveImmediately, bool shouldAnimateRemoval = false, bool isFeedingStart = false)
        {
            int previousValue = this._foodValue;
            this._foodValue = value;

            int difference = this._foodValue - previousValue;
            if (difference > 0)
            {
                Sequence sequence = DOTween.Sequence();
                for (int i = 0; i < difference; i++)
                {
                    FloatingPip pip = GetNextAvailableFloatingPipToSpawn();
                    // previousValue + i gives each new pip its slot, continuing from the old
                    // count.
                    pip.AnimateToActiveLocation(previousValue + i, sequence);

                    // The pip goes into the active queue of its own pool, so a later discard
                    // returns it there.
                    _pipPools[pip.ParentPool].ActiveQueue.Enqueue(pip);
                }
            }
            else if (difference < 0)
            {
                difference = -difference;

                for (int i = 0; i < difference; i++)
                {
                    // Takes the oldest active pip of the lowest-index pool that has any in use.
                    FloatingPip pip = this.GetNextAvailableFloatingPipToDiscard();

                    if (shouldRemoveImmediately)
                    {
                        if (shouldAnimateRemoval)
                        {
                            pip.AnimateToSpawnLocation();
                        }
                        else
                        {
                            pip.DisablePip();
                        }

                        // With immediate removal, the pip goes straight back to its pool's
                        // inactive queue, whether or not it animates.
                        _pipPools[pip.ParentPool].InactiveQueue.Enqueue(pip);
                    }
                    else
                    {
                        // With deferred removal, the pip is in neither pool queue until it is
                        // released.
                        this._pipDisableQueue.Enqueue(pip);
                    }
                }
            }

            this.FoodText.text = string.Format("{0}", this._foodValue);

            this.DynamicTerrain.NewFoodValue(previousValue, this._foodValue);
        }

        public void DisableNextQueuedFloatingPip()
        {
            // Call once for each pip deferred by SetFoodValue; an empty queue makes Dequeue throw.
            FloatingPip pip = this._pipDisableQueue.Dequeue();
            pip.DisablePip();

            _pipPools[pip.ParentPool].InactiveQueue.Enqueue(pip);
        }

        /// <summary>
        /// A nonzero amount rises 3 units from the text's original position. A zero amount rises
        /// from centre x = 9. For an original position of (2,1,0), that gives (2,4,0) or (9,4,0).
        /// </summary>
        public Vector3 GetDestinationForFoodTotalText(int amount)
        {
            if (amount != 0)
            {
                return _originalFoodThisRoundPosition + new Vector3(0f, ADDED_THIS_ROUND_Y_ANIMATION_CHANGE, 0f);
            }
            else
            {
                return new Vector3(FOOD_THIS_ROUND_CENTER_POS, _originalFoodThisRoundPosition.y, _originalFoodThisRoundPosition.z) + new Vector3(0f, ADDED_THIS_ROUND_Y_ANIMATION_CHANGE, 0f);
            }
        }

        private FloatingPip GetNextAvailableFloatingPipToDiscard()
        {
            for (int x = 0; x < this._pipPools.Count; x++)
            {
                if (this._pipPools[x].PipsInUse > 0)
                {
                    return this._pipPools[x].ActiveQueue.Dequeue();
                }
            }

            // Returns null only when no pool has an active pip.
            return null;
        }

        /// <summary>
        /// Works in three stages. First it looks for a pool whose randomised ShouldTakePipFromPool
        /// check passes and that has an inactive pip. Then it looks for any pool with an inactive
        /// pip. Otherwise it creates a new pip for pool 0.
        /// </summary>
        private FloatingPip GetNextAvailableFloatingPipToSpawn()
        {
            for (int x = 0; x < this._pipPools.Count; x++)
            {
                if (this._pipPools[x].ShouldTakePipFromPool && this._pipPools[x].InactiveQueue.Count > 0)
                {
                    return this._pipPools[x].InactiveQueue.Dequeue();
                }
            }
            for (int x = 0; x < this._pipPools.Count; x++)
            {
                if (this._pipPools[x].PipsAvailable > 0 && this._pipPools[x].InactiveQueue.Count > 0)
                {
                    return this._pipPools[x].InactiveQueue.Dequeue();
                }
            }
            // The new pip skips the overlap check: it goes to a random point in pool 0's
            // rectangle. It is added to _allFloatingPips so that later placements avoid it.
            FloatingPip spawnNewPip = SpawnNewFloatingPip();
            _allFloatingPips.Add(spawnNewPip);
            Vector3 position = new Vector3(Random.Range(_pipPools[0].RandomXMin, _pipPools[0].RandomXMax), -0.25f,
                Random.Range(_pipPools[0].RandomZMin, _pipPools[0].RandomZMax));
            spawnNewPip.InitializePip(PipSpawnLocation, position);
            spawnNewPip.ParentPool = 0;
            return spawnNewPip;
        }

        /// <summary>
        /// Only reuses pips handed back through ReturnFoodPipToQueue and returns null when none are
        /// waiting. With startDisabled, the pip is hidden and queued for EnableNextQueuedFoodPip.
        /// </summary>
        public FoodPip GetNextAvailableFoodPipToSpawn(FoodPipType pipType, Vector3 position, Transform parent, bool startDisabled)
        {
            if (_inactiveFoodPips.Count > 0)
            {
                FoodPip pip = _inactiveFoodPips.Dequeue();
                pip.InitializePip(position, parent, pipType);

                if (startDisabled)
                {
                    pip.gameObject.SetActive(false);
                    _pipEnableQueue.Enqueue(pip);
                }

                return pip;
            }

            return null;
        }

        public void EnableNextQueuedFoodPip()
        {
            // Does nothing when no hidden pip is waiting.
            if (this._pipEnableQueue.Count > 0)
            {
                this._pipEnableQueue.Dequeue().gameObject.SetActive(true);
            }
        }

        public void ReturnFoodPipToQueue(FoodPip pip)
        {
            this._inactiveFoodPips.Enqueue(pip);
        }

        /// <summary>
        /// Copies the inspector's bob and tilt settings onto each new pip and parents it under
        /// PipsParent.
        /// </summary>
        private FloatingPip SpawnNewFloatingPip()
        {
            var go = Instantiate(FloatingPipPrefab);
            var floatingPip = go.GetComponent<FloatingPip>();
            floatingPip.transform.SetParent(this.PipsParent);
            floatingPip.TiltSpeed = PipTiltSpeed;
            floatingPip.BobSpeed = PipBobSpeed;
            floatingPip.MinBobHeight = PipMinBobY;
            floatingPip.MaxBobHeight = PipMaxBobY;
            floatingPip.MaxTilt = PipMaxTilt;
            floatingPip.MinTime = PipMinTime;
            floatingPip.MaxTime = PipMaxTime;

            return floatingPip;
        }

        private FoodPip SpawnNewFoodPip()
        {
            GameObject go = Instantiate(this.FoodPipPrefab);
            FoodPip pip = go.GetComponent<FoodPip>();
            // Each food pip gets PipsParent as its inactive parent and a reference back to this
            // watering hole.
            pip.InactiveParent = this.PipsParent;
            pip.WateringHole = this;

            return pip;
        }

        /// <summary>
        /// Places the preloaded pips a batch at a time. Each frame allows up to 50 random attempts
        /// inside the current pool's rectangle. A point is accepted only if it is farther than
        /// _pipMinimumDistance from every placed pip.
        /// </summary>
        private IEnumerator PositionPips()
        {
            int pipPoolFilling = 0;
            FloatingPipPool currentPipPool = _pipPools[pipPoolFilling];
            // The first pip goes to the pool origin (0, -0.25, 0) unchecked, because there is
            // nothing yet to collide with.
            FloatingPip pip = this._floatingPipsToPosition.Dequeue();
            pip.ParentPool = pipPoolFilling;
            pip.InitializePip(PipSpawnLocation, new Vector3(0f, -0.25f, 0f));
            _allFloatingPips.Add(pip);
            currentPipPool.InactiveQueue.Enqueue(pip);
            pip = null;

            while (this._floatingPipsToPosition.Count > 0)
            {
                int currentAttempts = 0;
                while (this._floatingPipsToPosition.Count > 0 && currentAttempts < PIPS_MAXIMUM_ATTEMPTS)
                {
                    // A rejected pip stays in hand and is retried on the next attempt, so no pip
                    // is skipped.
                    if (pip == null)
                    {
                        pip = this._floatingPipsToPosition.Dequeue();
                    }

                    float randomX = UnityEngine.Random.Range(currentPipPool.RandomXMin, currentPipPool.RandomXMax);

                    float randomZ = UnityEngine.Random.Range(currentPipPool.RandomZMin, currentPipPool.RandomZMax);

                    var globalPosition = new Vector3(randomX, -0.25f, randomZ);

                    bool isValidPlacement = true;

                    for (int x = 0; x < this._allFloatingPips.Count; x++)
                    {
                        // The loop stops at the first pip that is too close.
                        isValidPlacement = isValidPlacement && this._allFloatingPips[x].DistanceFromCenter(globalPosition) > this._pipMinimumDistance;

                        if (!isValidPlacement)
                        {
                            break;
                        }
                    }

                    if (isValidPlacement)
                    {
                        pip.ParentPool = pipPoolFilling;
                        pip.InitializePip(PipSpawnLocation, globalPosition);
                        _allFloatingPips.Add(pip);
                        currentPipPool.InactiveQueue.Enqueue(pip);
                        pip = null;

                        // Filling moves on once the current pool holds its target; the last pool
                        // takes any remainder. With no pips taken meanwhile, the first pip plus 34
                        // more fill pool 0, and the other 10 go to pool 1.
                        if (currentPipPool.PipsAvailable >= currentPipPool.PipsToSpawn && pipPoolFilling + 1 < _pipPools.Count)
                        {
                            pipPoolFilling++;
                            currentPipPool = _pipPools[pipPoolFilling];
                        }
                    }

                    currentAttempts++;
                }

                // Waits for the end of the frame after each batch, so failed attempts are spread
                // over frames.
                yield return new WaitForEndOfFrame();
            }

            yield break;
        }

        /// <summary>
        /// One placement area: its target pip count, its rectangle, and queues of pips in use and
        /// pips available.
        /// </summary>
        private class FloatingPipPool
        {
            public int PipsToSpawn;
            public Queue<FloatingPip> ActiveQueue = new Queue<FloatingPip>();
            public Queue<FloatingPip> InactiveQueue = new Queue<FloatingPip>();
            public float RandomXMin;
            public float RandomXMax;
            public float RandomZMin;
            public float RandomZMax;

            private int _totalProbability;

            /// <summary>
            /// _totalProbability is 1 + 2 + … + pipsToSpawn; that is 630 for 35 and 55 for 10.
            /// </summary>
            public FloatingPipPool(int pipsToSpawn)
            {
                this.PipsToSpawn = pipsToSpawn;

                for (int i = 1; i <= pipsToSpawn; i++)
                {
                    _totalProbability += i;
                }
            }

            public int PipsInUse { get { return ActiveQueue.Count; } }
            public int PipsAvailable { get { return InactiveQueue.Count; } }

            /// <summary>
            /// This is true when no pip is in use and false when none is available. Otherwise it
            /// sums the integers from PipsToSpawn down to PipsInUse + 1 and divides by the total.
            /// For 10 pips with 4 in use, that is 45/55, about 0.82, so the chance falls as more
            /// pips are used. Each read rolls a new random value.
            /// </summary>
            public bool ShouldTakePipFromPool
            {
                get
                {
                    if (PipsInUse <= 0)
                    {
                        return true;
                    }

                    if (PipsAvailable <= 0)
                    {
                        return false;
                    }

                    int hiddenPips = 0;
                    for (int i = PipsToSpawn; i > PipsInUse; i--)
                    {
                        hiddenPips += i;
                    }

                    float possibility = ((float)hiddenPips) / _totalProbability;

                    return UnityEngine.Random.value < possibility;
                }
            }
        }

        /// <summary>
        /// Returns a point 1.5 units above the next pip that would be discarded, or Vector3.zero
        /// when no pip is active.
        /// </summary>
        public Vector3 GetNextAvailablePipPosition()
        {
            for (int x = 0; x < this._pipPools.Count; x++)
            {
                if (this._pipPools[x].PipsInUse > 0)
                {
                    return this._pipPools[x].ActiveQueue.Peek().transform.position + new Vector3(0f, NEARBY_DISTANCE_THRESHOLD / 2f, 0f);
                }
            }

            return Vector3.zero;
        }

        /// <summary>
        /// The four sound handlers each play a fire-and-forget MasterAudio sound named by the
        /// constants above.
        /// </summary>
        public void OnFoodCardActiveDiscard()
        {
            DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(SFX_ACTIVE_DISCARD);
        }

        public void OnFoodCardProxyDiscard()
        {
            DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(SFX_PROXY_DISCARD);
        }

        public void OnFoodCardTuck()
        {
            DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(SFX_SHUFFLE);
        }

        public void OnPipReveal()
        {
            DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(SFX_PIPS);
        }

        public void EnqueueFoodCardRevealAmount(int amount)
        {
            this._amountQueue.Enqueue(amount);
        }

        /// <summary>
        /// Applies the next queued amount with no text animation, then completes through this
        /// component's own OnComplete rather than a CardAnimator.
        /// </summary>
        public void AddFoodPipsForFoodCardByPass(float speedMultiplier)
        {
            int amount = _amountQueue.Dequeue();

            SetFoodValue(FoodValue + amount, true, false, true);
            OnComplete();
        }

        /// <summary>
        /// Takes the next queued amount and applies it to the food value at once. The floating
        /// total is shown only outside sequence mode (or when the sequence allows totals) and only
        /// in the FEEDING phase. In that case cardAnimator completes after the tween; otherwise it
        /// completes immediately. A speedMultiplier of 2 turns the 2-second move into 1 second.
        /// </summary>
        public void AnimateTotalAddedThisRound(float speedMultiplier, CardAnimator cardAnimator)
        {
            var evo = EvoManager.Instance.PlaySpaceController;
            int amount = _amountQueue.Dequeue();

            Vector3 targetPos = GetDestinationForFoodTotalText(amount);
            float time = ADDED_THIS_ROUND_TEXT_ANIMATION_TIME;

            string symbol = string.Empty;

            // Only positive amounts get a "+"; zero shows "0", and negative numbers carry their
            // own minus sign.
            if (amount > 0)
            {
                symbol = "+";
            }

            SetFoodValue(FoodValue + amount, true, false, true);

            if (!evo.IsSequenceMode || evo.SequenceManager.ShowFoodTotal)
            {
                if (EvoManager.Instance.EvoAPI.ActivePhase == Core.API.Phase.FEEDING)
                {
                    this.FoodThisRound.text = symbol + amount.ToString();

                    this._foodThisRoundObject.SetActive(true);

                    // The zero-amount text starts at centre x = 9, matching its destination in
                    // GetDestinationForFoodTotalText.
                    if (amount == 0)
                    {
                        this._foodThisRoundTransform.position = new Vector3(FOOD_THIS_ROUND_CENTER_POS,
                            _originalFoodThisRoundPosition.y, _originalFoodThisRoundPosition.z);
                    }

                    var tweener = this._foodThisRoundTransform.DOMove(targetPos, time / speedMultiplier);
                    tweener.OnComplete(() =>
                    {
                        TotalAddedThisRoundComplete(cardAnimator);
                    });

                    // Returns early so that cardAnimator completes only once, from the tween
                    // callback.
                    return;
                }
            }

            cardAnimator.OnComplete();
        }

        public void TotalAddedThisRoundComplete(CardAnimator cardAnimator)
        {
            // Hides the text and restores its position so the next animation starts from the
            // original spot.
            this._foodThisRoundObject.SetActive(false);
            this._foodThisRoundTransform.position = this._originalFoodThisRoundPosition;
            cardAnimator.OnComplete();
        }

        /// <summary>
        /// The pip glow is the opposite of the hole's: None turns off the feeding effect and sets
        /// active pips to Available. Available turns the effect on, sets the pips to None and can
        /// play the discard arrow. Any other state changes nothing.
        /// </summary>
        public void UpdateGlow(GlowState state, bool shouldPlayArrow = true)
        {
            switch (state)
            {
                case GlowState.None:
                    this.WateringHoleFeedingFX.SetActive(false);
                    this.UpdateGlowsOnAllCurrentFloatingPips(GlowState.Available);
                    break;
                case GlowState.Available:
                    this.WateringHoleFeedingFX.SetActive(true);
                    this.UpdateGlowsOnAllCurrentFloatingPips(GlowState.None);

                    if (shouldPlayArrow)
                    {
                        EvoManager.Instance.PlaySpaceController.PlayDiscardToWHArrowFX(GlowState.Available);
                    }
                    break;
            }
        }

        public void UpdateGlowsOnAllCurrentFloatingPips(GlowState state)
        {
            // Only pips in the active queues are updated; inactive and deferred-removal pips keep
            // their glow.
            for (int poolIndex = 0; poolIndex < _pipPools.Count; poolIndex++)
            {
                FloatingPipPool pool = _pipPools[poolIndex];
                foreach (var floatingPip in pool.ActiveQueue)
                {
                    floatingPip.UpdateGlow(state);
                }
            }
        }

        public void TweenGlowsOnAllCurrentFloatingPips(GlowState state, float duration)
        {
            for (int poolIndex = 0; poolIndex < _pipPools.Count; poolIndex++)
            {
                FloatingPipPool pool = _pipPools[poolIndex];
                foreach (var floatingPip in pool.ActiveQueue)
                {
                    floatingPip.TweenGlow(state, duration);
                }
            }
        }

        public void PlayCardSplashFX()
        {
            // Stopping first makes a second call restart the effect from the beginning.
            if (this.CardSplashFX.isPlaying)
            {
                this.CardSplashFX.Stop();
            }
            this.CardSplashFX.Play();
        }

        public void PlayCardBubblesFX()
        {
            if (this.CardBubbleFX.isPlaying)
            {
                this.CardBubbleFX.Stop();
            }

            this.CardBubbleFX.Play();
        }

    }
}
