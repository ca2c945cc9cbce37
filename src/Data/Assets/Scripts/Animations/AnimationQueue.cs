/*
 * Plays queued animation steps one at a time, checking each frame whether the current step has
 * finished. Each Enqueue call looks up a definition by trigger and adds one pooled instance per
 * step to a FIFO queue, optionally keeping only the steps meant for a given player type. When a
 * step starts, PlayAnimationIfAvailable applies the speed from GetCurrentSpeedMultiplier and then
 * either builds a DOTween sequence, starts Animator states, or calls a preset routine on
 * components of the affected objects. Update then waits until the tween stops and every gathered
 * AnimationEventHandler reports complete. After that it runs the step's completion callback and
 * either starts the next step or returns the instance to the pool.
 */
using Evo;
using Evo.PlaySpace;
using Core.API;
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

namespace Animations
{
	public class AnimationQueue : MonoBehaviour
	{
		/// <summary>
		/// Maps each AnimationTrigger to its AnimationObject definition; every Enqueue path reads
		/// it directly, so it must be assigned before the first Enqueue.
		/// </summary>
		public AnimationDatabase Animations;
		/// <summary>
		/// Null means the queue is idle; Update uses this to choose between polling for completion
		/// and starting the next queued instance.
		/// </summary>
		private AnimationInstance _currentInstance;
		/// <summary>
		/// Holds the sequence built for the current step when its Step.HasTween is set; otherwise
		/// it is null.
		/// </summary>
		private Sequence _currentTween;
		private const string MECANIM_IDLE_STATE = "Idle";
		/// <summary>
		/// Grace period in seconds after a step starts, during which Update skips the completion
		/// check, so a step is not judged finished in the frames right after it was started.
		/// </summary>
		private const float INSTANCE_TOLERANCE = 0.1f;
		/// <summary>
		/// Starting size of the instance pool, not a limit: CreateNewInstance adds new instances
		/// whenever the pool runs empty.
		/// </summary>
		private const int POOL_CAPACITY = 40;
		/// <summary>
		/// Time.time at which the current instance was started; Update compares it against
		/// INSTANCE_TOLERANCE.
		/// </summary>
		private float _instanceTriggered = -10;

		/// <summary>
		/// Handlers found on the current step's affected objects; their IsComplete flags decide
		/// when Mecanim and preset steps are done. The list is reused for each step rather than
		/// reallocated.
		/// </summary>
		private List<AnimationEventHandler> _currentAnimationEventHandlers = new List<AnimationEventHandler>(10);

		/// <summary>
		/// Pending instances in play order; Awake replaces this with a queue presized to
		/// POOL_CAPACITY.
		/// </summary>
		private Queue<AnimationInstance> _animationQueue = new Queue<AnimationInstance>();
		/// <summary>
		/// Recycled AnimationInstance objects; an instance returns here when the next step replaces
		/// it or when the queue drains in Update.
		/// </summary>
		private Queue<AnimationInstance> _instancePool;

		private void Awake()
		{
			// Both queues are presized and the pool is filled up front, so early Enqueue calls
			// take existing instances instead of allocating.
			_animationQueue = new Queue<AnimationInstance>(POOL_CAPACITY);
			_instancePool = new Queue<AnimationInstance>(POOL_CAPACITY);
			for (int i = 0; i < POOL_CAPACITY; i++)
			{
				_instancePool.Enqueue(new AnimationInstance());
			}
		}

		/// <summary>
		/// Per-frame driver. While a step is active it checks for completion; when idle it tries to
		/// start the next queued step.
		/// </summary>
		private void Update()
		{
			if (_currentInstance != null)
			{
				// Example: a step started at t=5.00 is not checked until Time.time reaches 5.10.
				if (Time.time < _instanceTriggered + INSTANCE_TOLERANCE)
				{
					return;
				}

				bool animationsComplete = true;

				// A tween step counts as finished once its sequence is no longer playing; with a
				// null sequence the warning is logged and this part is treated as finished.
				if (_currentInstance.Step.HasTween)
				{
					if (_currentTween != null)
					{
						animationsComplete = animationsComplete && !_currentTween.IsPlaying();
					}
					else
					{
						Debug.LogWarning($"Current Tween is null when it shouldn't be.");
					}
				}
				// Mecanim and preset steps both finish through the handlers; if no object had a
				// handler, the empty list counts as complete at once.
				if (_currentInstance.Step.HasMecanimAnimation || _currentInstance.Step.IsPresetAnimation)
				{
					animationsComplete = animationsComplete && AreAnimatonsComplete();
				}

				if (animationsComplete)
				{
					// The callback runs before the queue count is read, so any steps it enqueues
					// start in this same frame.
					if (_currentInstance.OnComplete != null)
					{
						_currentInstance.OnComplete();
					}

					if (_animationQueue.Count > 0)
					{
						// PlayAnimationIfAvailable pools the finished instance itself, so it is
						// not returned to the pool here.
						PlayAnimationIfAvailable();
					}
					else
					{
						// Going idle: recycle the instance and drop step state, so IsEmpty reports
						// true and the next Update starts fresh.
						_instancePool.Enqueue(_currentInstance);
						_currentInstance = null;
						_currentTween = null;
						_currentAnimationEventHandlers.Clear();
					}
				}
			}
			else
			{
				PlayAnimationIfAvailable();
			}
		}

		/// <summary>
		/// Returns true only if every gathered handler reports IsComplete; an empty list returns
		/// true.
		/// </summary>
		private bool AreAnimatonsComplete()
		{
			for (int i = 0; i < _currentAnimationEventHandlers.Count; i++)
			{
				if (!_currentAnimationEventHandlers[i].IsComplete)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// The PlayerType overloads all forward to the seven-argument form, with Vector3.zero,
		/// Quaternion.identity and null handlers for anything omitted.
		/// </summary>
		public void Enqueue(AnimationTrigger trigger, GameObject affectedObject, Core.API.PlayerType playerType)
		{
			Enqueue(trigger, affectedObject, Vector3.zero, Quaternion.identity, playerType, null, null);
		}

		public void Enqueue(AnimationTrigger trigger, GameObject affectedObject, Vector3 destination, Core.API.PlayerType playerType)
		{
			Enqueue(trigger, affectedObject, destination, Quaternion.identity, playerType, null, null);
		}

		public void Enqueue(AnimationTrigger trigger, GameObject affectedObject, Vector3 destination, Quaternion targetQuaternion, Core.API.PlayerType playerType, BeforeAnimationInitialization beforeHandler)
		{
			Enqueue(trigger, affectedObject, destination, targetQuaternion, playerType, beforeHandler, null);
		}

		public void Enqueue(AnimationTrigger trigger, GameObject affectedObject, Core.API.PlayerType playerType, BeforeAnimationInitialization beforeHandler)
		{
			Enqueue(trigger, affectedObject, Vector3.zero, Quaternion.identity, playerType, beforeHandler, null);
		}

		public void Enqueue(AnimationTrigger trigger, GameObject affectedObject, Vector3 destination, Core.API.PlayerType playerType, BeforeAnimationInitialization beforeHandler)
		{
			Enqueue(trigger, affectedObject, destination, Quaternion.identity, playerType, beforeHandler, null);
		}

		public void Enqueue(AnimationTrigger trigger, GameObject affectedObject, Core.API.PlayerType playerType, OnAnimationComplete afterHandler)
		{
			Enqueue(trigger, affectedObject, Vector3.zero, Quaternion.identity, playerType, null, afterHandler);
		}

		public void Enqueue(AnimationTrigger trigger, GameObject affectedObject, Vector3 destination, Core.API.PlayerType playerType, OnAnimationComplete afterHandler)
		{
			Enqueue(trigger, affectedObject, destination, Quaternion.identity, playerType, null, afterHandler);
		}

		public void Enqueue(AnimationTrigger trigger, GameObject affectedObject, Core.API.PlayerType playerType, BeforeAnimationInitialization beforeHandler, OnAnimationComplete afterHandler)
		{
			Enqueue(trigger, affectedObject, Vector3.zero, Quaternion.identity, playerType, beforeHandler, afterHandler);
		}


		/// <summary>
		/// Queues one instance per step that applies to playerType, then reattaches the before and
		/// after handlers to the first and last queued instances.
		/// </summary>
		public void Enqueue(AnimationTrigger trigger, GameObject affectedObject, Vector3 destination, Quaternion targetQuaternion, Core.API.PlayerType playerType, BeforeAnimationInitialization beforeHandler, OnAnimationComplete afterHandler)
		{
			// The definition is fetched anew on every call; its step list decides how many
			// instances are queued.
			AnimationObject animationObject = Animations.GetAnimationObject(trigger);
			AnimationInstance firstInstance = null;
			AnimationInstance lastInstance = null;
			for (int i = 0; i < animationObject.AnimationSteps.Count; i++)
			{
				// A Local player selects steps by UseForLocalPlayer; any other PlayerType value
				// selects by UseForProxyPlayer.
				var phaseStepMatchesPlayer = playerType == Core.API.PlayerType.Local ? animationObject.AnimationSteps[i].UseForLocalPlayer : animationObject.AnimationSteps[i].UseForProxyPlayer;
				// Skip this loop if the animation type does not calculate for the speicified player calculations
				if (!phaseStepMatchesPlayer)
					continue;

				lastInstance = CreateNewInstance(animationObject, i, affectedObject, destination, targetQuaternion, beforeHandler, afterHandler);
				if (firstInstance == null)
				{
					firstInstance = lastInstance;
				}
				_animationQueue.Enqueue(lastInstance);
			}

			// CreateNewInstance attaches handlers by step index (before on index 0, after on the
			// last index), and filtering can skip those indices. Example: with steps 0–2 where
			// step 0 is proxy-only, a Local call queues steps 1 and 2, and this block gives step 1
			// the before handler. If every step is skipped, nothing is queued and neither handler
			// ever runs.
			if (firstInstance != null)
			{
				firstInstance.BeforeInitialization = beforeHandler;
				lastInstance.OnComplete = afterHandler;
			}
		}

		/// <summary>
		/// Overloads without a PlayerType queue every step of the definition, with no player
		/// filtering.
		/// </summary>
		public void Enqueue(AnimationTrigger trigger, GameObject affectedObject)
		{
			Enqueue(trigger, affectedObject, Vector3.zero, Quaternion.identity, null, null);
		}

		public void Enqueue(AnimationTrigger trigger, List<GameObject> affectedObjects)
		{
			Enqueue(trigger, affectedObjects, Vector3.zero, Quaternion.identity, null, null);
		}

		public void Enqueue(AnimationTrigger trigger, List<GameObject> affectedObjects, BeforeAnimationInitialization beforeHandler)
		{
			Enqueue(trigger, affectedObjects, Vector3.zero, Quaternion.identity, beforeHandler, null);
		}

		public void Enqueue(AnimationTrigger trigger, List<GameObject> affectedObjects, BeforeAnimationInitialization beforeHandler, OnAnimationComplete afterHandler)
		{
			Enqueue(trigger, affectedObjects, Vector3.zero, Quaternion.identity, beforeHandler, afterHandler);
		}

		public void Enqueue(AnimationTrigger trigger, GameObject affectedObject, Vector3 destination)
		{
			Enqueue(trigger, affectedObject, destination, Quaternion.identity, null, null);
		}

		public void Enqueue(AnimationTrigger trigger, GameObject affectedObject, Vector3 destination, BeforeAnimationInitialization beforeHandler)
		{
			Enqueue(trigger, affectedObject, destination, Quaternion.identity, beforeHandler, null);
		}

		public void Enqueue(AnimationTrigger trigger, GameObject affectedObject, OnAnimationComplete afterHandler)
		{
			Enqueue(trigger, affectedObject, Vector3.zero, Quaternion.identity, null, afterHandler);
		}

		public void Enqueue(AnimationTrigger trigger, GameObject affectedObject, Vector3 destination, OnAnimationComplete afterHandler)
		{
			Enqueue(trigger, affectedObject, destination, Quaternion.identity, null, afterHandler);
		}

		public void Enqueue(AnimationTrigger trigger, GameObject affectedObject, Vector3 destination, BeforeAnimationInitialization beforeHandler, OnAnimationComplete afterHandler)
		{
			Enqueue(trigger, affectedObject, destination, Quaternion.identity, beforeHandler, afterHandler);
		}

		/// <summary>
		/// Unfiltered single-object form: before and after handlers attach by step index inside
		/// CreateNewInstance.
		/// </summary>
		public void Enqueue(AnimationTrigger trigger, GameObject affectedObject, Vector3 destination, Quaternion targetQuaternion, BeforeAnimationInitialization beforeHandler, OnAnimationComplete afterHandler)
		{
			AnimationObject animationObject = Animations.GetAnimationObject(trigger);
			for (int i = 0; i < animationObject.AnimationSteps.Count; i++)
			{
				_animationQueue.Enqueue(CreateNewInstance(animationObject, i, affectedObject, destination, targetQuaternion, beforeHandler, afterHandler));
			}
		}

		/// <summary>
		/// List form: each instance copies the list's elements into its own AffectedElements, so
		/// later changes to the caller's list do not reach instances already queued.
		/// </summary>
		public void Enqueue(AnimationTrigger trigger, List<GameObject> affectedObjects, Vector3 destination, Quaternion targetQuaternion, BeforeAnimationInitialization beforeHandler, OnAnimationComplete afterHandler)
		{
			AnimationObject animationObject = Animations.GetAnimationObject(trigger);
			for (int i = 0; i < animationObject.AnimationSteps.Count; i++)
			{
				_animationQueue.Enqueue(CreateNewInstance(animationObject, i, affectedObjects, destination, targetQuaternion, beforeHandler, afterHandler));
			}
		}

		/// <summary>
		/// Queue.Dequeue throws on an empty queue; the only caller checks Count first.
		/// </summary>
		private AnimationInstance Dequeue()
		{
			return _animationQueue.Dequeue();
		}

		/// <summary>
		/// True only when nothing is pending and no step is playing; a step still within its grace
		/// period or still running keeps this false.
		/// </summary>
		public bool IsEmpty()
		{
			return _animationQueue.Count <= 0 && _currentInstance == null;
		}

		/// <summary>
		/// Takes an instance from the pool, or a new one if the pool is empty, and fills it for
		/// step currentStep of nextAnimation.
		/// </summary>
		private AnimationInstance CreateNewInstance(AnimationObject nextAnimation, int currentStep, GameObject affectedObject, Vector3 destination, Quaternion targetQuaternion, BeforeAnimationInitialization beforeHandler, OnAnimationComplete afterHandler)
		{
			// Growing the pool by one here means POOL_CAPACITY never caps how many instances can
			// be queued.
			if (_instancePool.Count <= 0)
			{
				_instancePool.Enqueue(new AnimationInstance());
			}

			AnimationInstance animationInstance = _instancePool.Dequeue();
			animationInstance.ResetInstance();
			animationInstance.Step = nextAnimation.AnimationSteps[currentStep];

			// A null object leaves AffectedElements empty; such a step may then borrow the
			// previous step's objects when it starts.
			if (affectedObject != null)
			{
				animationInstance.AffectedElements.Add(affectedObject);
			}

			animationInstance.Destination = destination;
			animationInstance.TargetQuaternion = targetQuaternion;
			// This is the definition's own multiplier; the global speed is multiplied in only when
			// the step starts, so speed changes made while a step waits in the queue still apply
			// to it.
			animationInstance.SpeedMultiplier = nextAnimation.SpeedMultiplier;

			// Only the first step gets the before handler; the last step gets the after handler,
			// and a one-step animation gets both.
			if (currentStep == 0)
			{
				animationInstance.BeforeInitialization = beforeHandler;
			}

			// Add OnComplete callback to last instance
			if (currentStep == nextAnimation.AnimationSteps.Count - 1)
			{
				animationInstance.OnComplete = afterHandler;
			}

			return animationInstance;
		}

		/// <summary>
		/// Same as the single-object version, except it adds all given objects and gives every
		/// AddTrait step the before handler.
		/// </summary>
		private AnimationInstance CreateNewInstance(AnimationObject nextAnimation, int currentStep, List<GameObject> affectedObjects, Vector3 destination, Quaternion targetQuaternion, BeforeAnimationInitialization beforeHandler, OnAnimationComplete afterHandler)
		{
			if (_instancePool.Count <= 0)
			{
				_instancePool.Enqueue(new AnimationInstance());
			}

			AnimationInstance animationInstance = _instancePool.Dequeue();
			animationInstance.ResetInstance();
			animationInstance.Step = nextAnimation.AnimationSteps[currentStep];

			if (affectedObjects != null)
			{
				for (int i = 0; i < affectedObjects.Count; i++)
				{
					animationInstance.AffectedElements.Add(affectedObjects[i]);
				}
			}

			animationInstance.Destination = destination;
			animationInstance.TargetQuaternion = targetQuaternion;
			animationInstance.SpeedMultiplier = nextAnimation.SpeedMultiplier;

			// Example: an AddTrait trigger with three steps runs beforeHandler at the start of
			// each of the three steps; for other triggers it runs only before step 0.
			if (currentStep == 0 || nextAnimation.Trigger == AnimationTrigger.AddTrait)
			{
				animationInstance.BeforeInitialization = beforeHandler;
			}

			// Add OnComplete callback to last instance
			if (currentStep == nextAnimation.AnimationSteps.Count - 1)
			{
				animationInstance.OnComplete = afterHandler;
			}

			return animationInstance;
		}

		/// <summary>
		/// Starts the next queued instance if there is one: it recycles the previous instance,
		/// applies speed, runs or inherits setup, then starts the tween, the Animators or the
		/// preset.
		/// </summary>
		private void PlayAnimationIfAvailable()
		{
			if (_animationQueue.Count > 0)
			{
				// The previous instance goes back to the pool but is still read below when its
				// affected objects are inherited; on that branch nothing draws from the pool
				// before the copy is made.
				AnimationInstance oldInstance = _currentInstance;
				if (oldInstance != null)
				{
					_instancePool.Enqueue(oldInstance);
				}

				_currentInstance = Dequeue();
				// Example: a definition multiplier of 2 and a global speed of 1.5 give 3, so a 0.6
				// s tween step lasts 0.2 s.
				_currentInstance.SpeedMultiplier *= GetCurrentSpeedMultiplier();

				if (_currentInstance.BeforeInitialization != null)
				{
					// The before handler receives the instance and may fill its affected objects
					// itself; when a handler exists, nothing is inherited from the previous step.
					_currentInstance.BeforeInitialization(_currentInstance);
				}
				else if (_currentInstance.AffectedElements.Count == 0 && oldInstance != null)
				{
					// Steps without their own affected objects reuse those of the previous step.
					for (int i = 0; i < oldInstance.AffectedElements.Count; i++)
					{
						_currentInstance.AffectedElements.Add(oldInstance.AffectedElements[i]);
					}
				}

				// Initialize tween
				if (_currentInstance.Step.HasTween)
				{
					// CreateTween reads _currentInstance, so it has to run after the swap and the
					// setup above; it returns null for tween types it does not handle.
					_currentTween = CreateTween();
				}
				else
				{
					_currentTween = null;
				}

				// Initialize animation event handlers
				if (_currentInstance.Step.HasMecanimAnimation)
				{
					// Handlers are gathered from the current affected objects and reset before the
					// Animators are started; Update later polls their IsComplete flags.
					GetAnimationEventHandlers();
					ResetHandlers();
					if (_currentInstance.Step.DoesMechanimRequireTrigger)
					{
						TriggerAnimations();
					}
					else
					{
						PlayAnimations();
					}
				}
				else if (_currentInstance.Step.IsPresetAnimation)
				{
					GetAnimationEventHandlers();
					ResetHandlers();
					PlayPresetAnimations();
				}
				else
				{
					// Steps with no Mecanim or preset part keep no handlers; their completion
					// depends only on the tween, if there is one.
					_currentAnimationEventHandlers.Clear();
				}

				// Stamped after all setup so the grace period counts from the moment the step
				// actually started.
				_instanceTriggered = Time.time;
			}
		}

		/// <summary>
		/// Sets each handler's Animator to the step speed and fires the trigger named by
		/// InitialStateName; objects without a handler are not animated.
		/// </summary>
		private void TriggerAnimations()
		{
			for (int i = 0; i < _currentAnimationEventHandlers.Count; i++)
			{
				Animator animator = _currentAnimationEventHandlers[i].ObjectAnimator;
				animator.speed = _currentInstance.SpeedMultiplier;
				animator.SetTrigger(_currentInstance.Step.InitialStateName);
			}
		}

		/// <summary>
		/// Layer -1 plays the first state with that name, and normalized time 0 restarts it from
		/// the beginning even if it is already playing.
		/// </summary>
		private void PlayAnimations()
		{
			for (int i = 0; i < _currentAnimationEventHandlers.Count; i++)
			{
				Animator animator = _currentAnimationEventHandlers[i].ObjectAnimator;
				animator.speed = _currentInstance.SpeedMultiplier;
				animator.Play(_currentInstance.Step.InitialStateName, -1, 0f);
			}
		}

		/// <summary>
		/// Chooses the preset routine for the step; types not listed fall to the default and start
		/// nothing, so the step ends once its handlers report complete.
		/// </summary>
		private void PlayPresetAnimations()
		{
			switch (_currentInstance.Step.PresetAnimationType)
			{
				case PresetAnimationType.FoodCardTuckIn:
					FoodCardTuckIn();
					break;
				case PresetAnimationType.FoodCardReveal:
					FoodCardReveal();
					break;
				case PresetAnimationType.NameplateOn:
					NameplateOn();
					break;
				case PresetAnimationType.NameplateOff:
					NameplateOff();
					break;
				case PresetAnimationType.BadgeFeeding:
					BadgeFeeding();
					break;
				case PresetAnimationType.DealCards:
					DealCards();
					break;
				case PresetAnimationType.FatTissueTransfer:
					FatTissueTransfer();
					break;
				case PresetAnimationType.ClearFoodRoundEnd:
					ClearFoodRoundEnd();
					break;
				case PresetAnimationType.FoodToBag:
					FoodToBag();
					break;
				case PresetAnimationType.Feeding:
					Feeding();
					break;
				case PresetAnimationType.TraitPulse:
					TraitPulse();
					break;
				case PresetAnimationType.MoveDinoMeeple:
					MoveDinoMeeple();
					break;
				case PresetAnimationType.ChangeBodySize:
					ChangeBodySize();
					break;
				case PresetAnimationType.ChangePopulation:
					ChangePopulation();
					break;
				case PresetAnimationType.Extinction:
					Extinction();
					break;
				case PresetAnimationType.FoodPipsRevealed:
					FoodPipsRevealed();
					break;
				case PresetAnimationType.AddTrait:
					AddTrait();
					break;
				case PresetAnimationType.RemoveTrait:
					RemoveTrait();
					break;
				case PresetAnimationType.RevealCarnivore:
					RevealCarnivores();
					break;
				case PresetAnimationType.HighlightObjectsAndAdjustLighting:
					HighlightObjectsAndAdjustLighting();
					break;
				case PresetAnimationType.SetSpotlight:
					SetSpotLight();
					break;
				case PresetAnimationType.NewSpecies:
					NewSpecies();
					break;
				case PresetAnimationType.StarvationEvent:
					StarvationEvent();
					break;
				case PresetAnimationType.PanCamera:
					PanCamera();
					break;
				case PresetAnimationType.CameraZoomOut:
					CameraZoomOut();
					break;
				case PresetAnimationType.GameEndTraitCount:
					GameEndTraitCount();
					break;
				case PresetAnimationType.GameEndPopulationCount:
					GameEndPopulationCount();
					break;
				case PresetAnimationType.PhaseStarting:
					PhaseStarting();
					break;
				case PresetAnimationType.RevealBodySizeModifier:
					RevealBodySizeModifier();
					break;
				case PresetAnimationType.IntroduceNameplate:
					IntroduceNameplates();
					break;
				case PresetAnimationType.IntroduceSlidingNameplate:
					IntroduceSlidingNameplates();
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Obtains the currently-set animation speed of the AnimationQueue
		/// This might involve the global animation speed, FastForward,
		/// or overrides from an SequenceManager/editor tools.
		/// </summary>
		/// <returns>The playback speed multiplier as a float.</returns>
		public float GetCurrentSpeedMultiplier()
		{
			if (Evo.EvoManager.Instance.PlaySpaceController.IsSequenceMode && Evo.EvoManager.Instance.PlaySpaceController.SequenceManager.HasAnimationSpeed)
			{
				return Evo.EvoManager.Instance.PlaySpaceController.SequenceManager.AnimationSpeed;
			}
			else if (Evo.EvoManager.Instance.PlaySpaceController.EditorAnimationSpeed != 1f)
			{
				return Evo.EvoManager.Instance.PlaySpaceController.EditorAnimationSpeed;
			}
			else if (Evo.EvoManager.Instance.PlaySpaceController.IsAutoFeedActive)
			{
				return PlatformManager.Instance.AnimationSpeed * 1.5f;
			}
			else
			{
				return PlatformManager.Instance.AnimationSpeed;
			}
		}

		private Sequence CreateTween()
		{
			// Example: a Duration of 1.2 at multiplier 2 gives 0.6 s; step delays are passed to
			// the tweens without scaling.
			float effectiveDuration = _currentInstance.Step.Duration / _currentInstance.SpeedMultiplier;
			switch (_currentInstance.Step.TweenType)
			{
				case AnimationTweenType.CardTweenPosAndRotWorld:
					return CreateCardTweenWorld(effectiveDuration);
				case AnimationTweenType.ToNextPlayerBeacon:
					return CreateToNextPlayerBeaconTween(effectiveDuration);
				case AnimationTweenType.Scale:
					return CreateScaleTween(effectiveDuration);
				case AnimationTweenType.OriginalScale:
					return CreateOriginalScaleTween(effectiveDuration);
				case AnimationTweenType.ToCurrentInstanceDestination:
					return CreateToCurrentInstanceDestinationTween(effectiveDuration);
				case AnimationTweenType.ToCurrentInstanceDestinationLocalPos:
					return CreateToCurrentInstanceDestinationLocalPosTween(effectiveDuration);
				case AnimationTweenType.ParabolicSpline:
					return CreateParabolicSpline(effectiveDuration);
				default:
					// An unhandled type is logged and returns null; Update then warns on each
					// check and treats the tween part as finished.
					Debug.LogError(_currentInstance.Step.TweenType);
					return null;
			}
		}

		/// <summary>
		/// Each element's move and rotation run together through Join, while Append makes the
		/// elements animate one after another rather than all at once.
		/// </summary>
		private Sequence CreateCardTweenWorld(float effectiveDuration)
		{
			Sequence mySequence = DOTween.Sequence();
			for (int i = 0; i < _currentInstance.AffectedElements.Count; i++)
			{
				GameObject element = _currentInstance.AffectedElements[i];
				Tweener positionTweener = element.transform.DOMove(_currentInstance.Destination, effectiveDuration);
				Tweener rotationTweener = element.transform.DORotateQuaternion(_currentInstance.TargetQuaternion, effectiveDuration);
				positionTweener.SetEase(_currentInstance.Step.Easing);
				positionTweener.SetDelay(_currentInstance.Step.Delay);
				rotationTweener.SetEase(_currentInstance.Step.Easing);
				rotationTweener.SetDelay(_currentInstance.Step.Delay);
				mySequence.Append(positionTweener);
				mySequence.Join(rotationTweener);
			}

			return mySequence;
		}

		/// <summary>
		/// Moves each element along a three-point linear path through a raised midpoint, one
		/// element after another, always with InOutCubic easing instead of the step's own easing.
		/// </summary>
		private Sequence CreateParabolicSpline(float effectiveDuration)
		{
			Sequence mySequence = DOTween.Sequence();
			for (int i = 0; i < _currentInstance.AffectedElements.Count; i++)
			{
				GameObject element = _currentInstance.AffectedElements[i];

				Vector3 elementLocation = element.transform.position;

				Evo.PlaySpace.PSSpecies species = element.GetComponent<Evo.PlaySpace.PSSpecies>();

				float arcHeight = 0.5f;

				if (species != null)
				{
					arcHeight = 0.5f;
				}

				// Example: from (0,1,0) to (4,1,2) the midpoint is (2,1.5,1), so the path rises
				// and then drops to Destination.
				Vector3[] points = {
					elementLocation,
					CalculateCenterPoint(elementLocation, _currentInstance.Destination, arcHeight),
					_currentInstance.Destination
				};

				Tweener positionTweener = element.transform.DOPath(points, effectiveDuration, PathType.Linear).SetDelay(_currentInstance.Step.Delay).SetEase(Ease.InOutCubic);

				mySequence.Append(positionTweener);
			}

			return mySequence;
		}

		/// <summary>
		/// X and Z lie halfway between the two points; Y is the start height plus 0.5.
		/// </summary>
		private Vector3 CalculateCenterPoint(Vector3 from, Vector3 to, float height)
		{
			float centerX = (to.x + from.x) / 2;
			float centerY = from.y + 0.5f;
			float centerZ = (to.z + from.z) / 2;
			return new Vector3(centerX, centerY, centerZ);
		}

		/// <summary>
		/// DOLocalMove reads Destination in each element's parent space rather than in world space.
		/// </summary>
		private Sequence CreateToNextPlayerBeaconTween(float effectiveDuration)
		{
			Sequence mySequence = DOTween.Sequence();

			for (int i = 0; i < _currentInstance.AffectedElements.Count; i++)
			{
				GameObject element = _currentInstance.AffectedElements[i];
				Tweener positionTweener = element.transform.DOLocalMove(_currentInstance.Destination, effectiveDuration);
				positionTweener.SetEase(_currentInstance.Step.Easing);
				positionTweener.SetDelay(_currentInstance.Step.Delay);
				mySequence.Append(positionTweener);
			}

			return mySequence;
		}

		/// <summary>
		/// Destination is used here as the target scale vector, not as a position.
		/// </summary>
		private Sequence CreateScaleTween(float effectiveDuration)
		{
			Sequence mySequence = DOTween.Sequence();
			for (int i = 0; i < _currentInstance.AffectedElements.Count; i++)
			{
				var element = _currentInstance.AffectedElements[i];
				Tweener positionTweener = element.transform.DOScale(_currentInstance.Destination, effectiveDuration);
				positionTweener.SetEase(_currentInstance.Step.Easing);
				positionTweener.SetDelay(_currentInstance.Step.Delay);
				mySequence.Append(positionTweener);
			}

			return mySequence;
		}

		/// <summary>
		/// Scales only elements that carry a PhaseIndicator back to its OriginalScale; other
		/// elements are skipped, and if none qualify the sequence is empty.
		/// </summary>
		private Sequence CreateOriginalScaleTween(float effectiveDuration)
		{
			Sequence mySequence = DOTween.Sequence();
			for (int i = 0; i < _currentInstance.AffectedElements.Count; i++)
			{
				var element = _currentInstance.AffectedElements[i];
				Evo.PlaySpace.PhaseIndicator indicator = element.GetComponent<Evo.PlaySpace.PhaseIndicator>();
				if (indicator != null)
				{
					Tweener positionTweener = element.transform.DOScale(indicator.OriginalScale, effectiveDuration);
					positionTweener.SetEase(_currentInstance.Step.Easing);
					positionTweener.SetDelay(_currentInstance.Step.Delay);
					mySequence.Append(positionTweener);
				}
			}

			return mySequence;
		}

		/// <summary>
		/// World-space move of each element to Destination, one after another.
		/// </summary>
		private Sequence CreateToCurrentInstanceDestinationTween(float effectiveDuration)
		{
			Sequence mySequence = DOTween.Sequence();
			for (int i = 0; i < _currentInstance.AffectedElements.Count; i++)
			{
				var element = _currentInstance.AffectedElements[i];
				Tweener positionTweener = element.transform.DOMove(_currentInstance.Destination, effectiveDuration);
				positionTweener.SetEase(_currentInstance.Step.Easing);
				positionTweener.SetDelay(_currentInstance.Step.Delay);
				mySequence.Append(positionTweener);
			}

			return mySequence;
		}

		/// <summary>
		/// Local-space version of the move above; Destination is relative to each element's parent.
		/// </summary>
		private Sequence CreateToCurrentInstanceDestinationLocalPosTween(float effectiveDuration)
		{
			Sequence mySequence = DOTween.Sequence();
			for (int i = 0; i < _currentInstance.AffectedElements.Count; i++)
			{
				var element = _currentInstance.AffectedElements[i];
				Tweener positionTweener = element.transform.DOLocalMove(_currentInstance.Destination, effectiveDuration);
				positionTweener.SetEase(_currentInstance.Step.Easing);
				positionTweener.SetDelay(_currentInstance.Step.Delay);
				mySequence.Append(positionTweener);
			}

			return mySequence;
		}

		/// <summary>
		/// Takes at most one handler per element, the first found by GetComponentInChildren on the
		/// element or its children; elements without one are neither animated nor waited on.
		/// </summary>
		private void GetAnimationEventHandlers()
		{
			_currentAnimationEventHandlers.Clear();

			for (int i = 0; i < _currentInstance.AffectedElements.Count; i++)
			{
				var element = _currentInstance.AffectedElements[i];
				var retrievedHandler = element.GetComponentInChildren<AnimationEventHandler>();

				if (retrievedHandler != null)
				{
					_currentAnimationEventHandlers.Add(element.GetComponentInChildren<AnimationEventHandler>());
				}
			}
		}

		/// <summary>
		/// Resets each gathered handler before the step starts its Animators or preset.
		/// </summary>
		private void ResetHandlers()
		{
			for (int i = 0; i < _currentAnimationEventHandlers.Count; i++)
			{
				_currentAnimationEventHandlers[i].ResetHandler();
			}
		}

		/// <summary>
		/// Each affected object must carry a CardAnimator on the object itself.
		/// </summary>
		private void FoodCardTuckIn()
		{
			for (int i = 0; i < _currentInstance.AffectedElements.Count; i++)
			{
				var element = _currentInstance.AffectedElements[i];
				element.GetComponent<Evo.PlaySpace.CardAnimator>().PlayFoodCardTuckIn(_currentInstance.SpeedMultiplier);
			}
		}

		private void FoodCardReveal()
		{
			for (int i = 0; i < _currentInstance.AffectedElements.Count; i++)
			{
				var element = _currentInstance.AffectedElements[i];
				element.GetComponent<Evo.PlaySpace.CardAnimator>().PlayFoodCardReveal(_currentInstance.SpeedMultiplier);
			}
		}

		private void NameplateOn()
		{
			for (int i = 0; i < _currentInstance.AffectedElements.Count; i++)
			{
				var element = _currentInstance.AffectedElements[i];
				var nameplate = element.GetComponent<Evo.PlaySpace.PlaySpaceNameplate>();
				nameplate.PlayLeafActiveAnimation(_currentInstance.SpeedMultiplier);
				// OnComplete is called on the nameplate right after its leaf animation is started,
				// in the same frame.
				nameplate.OnComplete();
			}
		}

		private void NameplateOff()
		{
			for (int i = 0; i < _currentInstance.AffectedElements.Count; i++)
			{
				var element = _currentInstance.AffectedElements[i];
				var nameplate = element.GetComponent<Evo.PlaySpace.PlaySpaceNameplate>();
				nameplate.PlayLeafInactiveAnimation(_currentInstance.SpeedMultiplier);
				nameplate.OnComplete();
			}
		}

		/// <summary>
		/// Badge animations look for SpeciesAnimator on the element or any of its children.
		/// </summary>
		private void BadgeFeeding()
		{
			for (int i = 0; i < _currentInstance.AffectedElements.Count; i++)
			{
				var element = _currentInstance.AffectedElements[i];
				var badgeAnimator = element.GetComponentInChildren<Evo.PlaySpace.SpeciesAnimator>();
				badgeAnimator.Feed(_currentInstance.SpeedMultiplier);
			}
		}

		private void FatTissueTransfer()
		{
			for (int i = 0; i < _currentInstance.AffectedElements.Count; i++)
			{
				var element = _currentInstance.AffectedElements[i];
				var badgeAnimator = element.GetComponentInChildren<Evo.PlaySpace.SpeciesAnimator>();
				badgeAnimator.FatTissueTransfer(_currentInstance.SpeedMultiplier);
			}
		}

		private void DealCards()
		{
			for (int i = 0; i < _currentInstance.AffectedElements.Count; i++)
			{
				CardContainerAnimationHandler element = _currentInstance.AffectedElements[i].GetComponent<CardContainerAnimationHandler>();
				// Staggers dealing by 0.15 s per container: indices 0, 1 and 2 start at 0, 0.15
				// and 0.30 s. The coroutines run on this component, so deactivating its GameObject
				// stops them.
				var startTimeDelay = i * 0.15f;
				StartCoroutine(element.PlayNextCardDealingAnimation(_currentInstance.SpeedMultiplier, startTimeDelay));
			}
		}

		/// <summary>
		/// Each affected object needs a BadgeContainerAnimationHandler on itself or one of its
		/// children.
		/// </summary>
		private void ClearFoodRoundEnd()
		{
			for (int i = 0; i < _currentInstance.AffectedElements.Count; i++)
			{
				var element = _currentInstance.AffectedElements[i];
				var container = element.GetComponentInChildren<BadgeContainerAnimationHandler>();
				container.FoodToBagRoundEnd(_currentInstance.SpeedMultiplier);
			}
		}

		private void FoodToBag()
		{
			for (int i = 0; i < _currentInstance.AffectedElements.Count; i++)
			{
				var element = _currentInstance.AffectedElements[i];
				var container = element.GetComponentInChildren<BadgeContainerAnimationHandler>();
				container.FoodToBag(_currentInstance.SpeedMultiplier, true);
			}
		}

		private void Feeding()
		{
			for (int i = 0; i < _currentInstance.AffectedElements.Count; i++)
			{
				var element = _currentInstance.AffectedElements[i];
				var container = element.GetComponentInChildren<BadgeContainerAnimationHandler>();
				container.Feeding(_currentInstance.SpeedMultiplier);
			}
		}

		private void TraitPulse()
		{
			for (int i = 0; i < _currentInstance.AffectedElements.Count; i++)
			{
				var element = _currentInstance.AffectedElements[i];
				var container = element.GetComponentInChildren<Evo.PlaySpace.SpeciesAnimator>();
				container.TraitPulse(_currentInstance.SpeedMultiplier, null);
			}
		}

		/// <summary>
		/// Calls MoveDinoMeeple on the DinoMeeple found on each object or its children, at the step
		/// speed.
		/// </summary>
		private void MoveDinoMeeple()
		{
			for (int i = 0; i < _currentInstance.AffectedElements.Count; i++)
			{
				var element = _currentInstance.AffectedElements[i];
				var dinoMeeple = element.GetComponentInChildren<DinoMeeple>();
				dinoMeeple.MoveDinoMeeple(_currentInstance.SpeedMultiplier);
			}
		}

		private void ChangeBodySize()
		{
			for (int i = 0; i < _currentInstance.AffectedElements.Count; i++)
			{
				var element = _currentInstance.AffectedElements[i];
				var container = element.GetComponentInChildren<Evo.PlaySpace.SpeciesAnimator>();
				container.AnimateChangeBodySize(_currentInstance.SpeedMultiplier);
			}
		}

		private void ChangePopulation()
		{
			for (int i = 0; i < _currentInstance.AffectedElements.Count; i++)
			{
				var element = _currentInstance.AffectedElements[i];
				var container = element.GetComponentInChildren<Evo.PlaySpace.SpeciesAnimator>();
				container.AnimateChangePopulation(_currentInstance.SpeedMultiplier);
			}
		}

		private void Extinction()
		{
			for (int i = 0; i < _currentInstance.AffectedElements.Count; i++)
			{
				var element = _currentInstance.AffectedElements[i];
				var container = element.GetComponentInChildren<BadgeContainerAnimationHandler>();
				container.PlayExtinctionAnimation(_currentInstance.SpeedMultiplier, null);
			}
		}

		/// <summary>
		/// The watering-hole component is searched for in the children as well as on the object
		/// itself.
		/// </summary>
		private void FoodPipsRevealed()
		{
			for (int i = 0; i < _currentInstance.AffectedElements.Count; i++)
			{
				var element = _currentInstance.AffectedElements[i];
				var container = element.GetComponentInChildren<Evo.PlaySpace.PSWateringHole>();
				container.AddFoodPipsForFoodCardByPass(_currentInstance.SpeedMultiplier);
			}
		}

		private void AddTrait()
		{
			for (int i = 0; i < _currentInstance.AffectedElements.Count; i++)
			{
				var element = _currentInstance.AffectedElements[i];
				var container = element.GetComponentInChildren<Evo.PlaySpace.SpeciesAnimator>();
				container.PlayAddTrait(_currentInstance.SpeedMultiplier);
			}
		}

		private void RemoveTrait()
		{
			for (int i = 0; i < _currentInstance.AffectedElements.Count; i++)
			{
				var element = _currentInstance.AffectedElements[i];
				var container = element.GetComponentInChildren<Evo.PlaySpace.SpeciesAnimator>();
				container.PlayRemoveTrait(_currentInstance.SpeedMultiplier);
			}
		}

		private void RevealCarnivores()
		{
			for (int i = 0; i < _currentInstance.AffectedElements.Count; i++)
			{
				var element = _currentInstance.AffectedElements[i];
				var container = element.GetComponentInChildren<Evo.PlaySpace.SpeciesAnimator>();
				container.PlayCarnivoreReveal(_currentInstance.SpeedMultiplier);
			}
		}

		private void HighlightObjectsAndAdjustLighting()
		{
			for (int i = 0; i < _currentInstance.AffectedElements.Count; i++)
			{
				var element = _currentInstance.AffectedElements[i];
				var lightAnimator = element.GetComponent<LightAnimator>();
				lightAnimator.HighlightObjectsAndAdjustLight(_currentInstance.SpeedMultiplier);
			}
		}

		private void SetSpotLight()
		{
			for (int i = 0; i < _currentInstance.AffectedElements.Count; i++)
			{
				var element = _currentInstance.AffectedElements[i];
				var lightAnimator = element.GetComponent<LightAnimator>();
				lightAnimator.SetSpotlight(_currentInstance.SpeedMultiplier);
			}
		}

		private void NewSpecies()
		{
			for (int i = 0; i < _currentInstance.AffectedElements.Count; i++)
			{
				var element = _currentInstance.AffectedElements[i];
				element.GetComponent<BadgeContainerAnimationHandler>().PlayNewSpeciesAnimation(_currentInstance.SpeedMultiplier);
			}
		}
		/// <summary>
		/// Prefers a BadgeContainerAnimationHandler on the object itself and otherwise falls back
		/// to a SpeciesAnimator population change; objects with neither are skipped.
		/// </summary>
		private void StarvationEvent()
		{
			for (int i = 0; i < _currentInstance.AffectedElements.Count; i++)
			{
				if (_currentInstance.AffectedElements[i].GetComponent<BadgeContainerAnimationHandler>() != null)
				{
					_currentInstance.AffectedElements[i].GetComponent<BadgeContainerAnimationHandler>().PlayExtinctionByStarvation(_currentInstance.SpeedMultiplier);
				}
				else if (_currentInstance.AffectedElements[i].GetComponent<Evo.PlaySpace.SpeciesAnimator>() != null)
				{
					_currentInstance.AffectedElements[i].GetComponent<Evo.PlaySpace.SpeciesAnimator>().AnimateChangePopulation(_currentInstance.SpeedMultiplier);
				}
			}
		}

		/// <summary>
		/// Each affected object must carry MobileUI directly; the call passes the current step
		/// speed.
		/// </summary>
		private void PanCamera()
		{
			for (int i = 0; i < _currentInstance.AffectedElements.Count; i++)
			{
				_currentInstance.AffectedElements[i].GetComponent<MobileUI>().ZoomIn(0, false, true, _currentInstance.SpeedMultiplier);
			}
		}

		private void CameraZoomOut()
		{
			for (int i = 0; i < _currentInstance.AffectedElements.Count; i++)
			{
				_currentInstance.AffectedElements[i].GetComponent<MobileUI>().ZoomOut(false, true, _currentInstance.SpeedMultiplier);
			}
		}

		/// <summary>
		/// Game-end counts run per object in list order; each object must have a
		/// BadgeContainerAnimationHandler on itself.
		/// </summary>
		private void GameEndTraitCount()
		{
			for (int i = 0; i < _currentInstance.AffectedElements.Count; i++)
			{
				_currentInstance.AffectedElements[i].GetComponent<BadgeContainerAnimationHandler>().PlayGameEndTraitsCount(_currentInstance.SpeedMultiplier, false);
			}
		}

		private void GameEndPopulationCount()
		{
			for (int i = 0; i < _currentInstance.AffectedElements.Count; i++)
			{
				_currentInstance.AffectedElements[i].GetComponent<BadgeContainerAnimationHandler>().PlayGameEndPopulationCount(_currentInstance.SpeedMultiplier, false);
			}
		}

		/// <summary>
		/// Each affected object must carry a PhaseIndicator, the same component whose OriginalScale
		/// the OriginalScale tween uses.
		/// </summary>
		private void PhaseStarting()
		{
			for (int i = 0; i < _currentInstance.AffectedElements.Count; i++)
			{
				_currentInstance.AffectedElements[i].GetComponent<Evo.PlaySpace.PhaseIndicator>().PlayPhaseAnimation(_currentInstance.SpeedMultiplier);
			}
		}

		private void RevealBodySizeModifier()
		{
			for (int i = 0; i < _currentInstance.AffectedElements.Count; i++)
			{
				_currentInstance.AffectedElements[i].GetComponent<Evo.PlaySpace.SpeciesAnimator>().PlayBodySizeModifierAnimation(_currentInstance.SpeedMultiplier);
			}
		}

		private void IntroduceNameplates()
		{
			for (int i = 0; i < _currentInstance.AffectedElements.Count; i++)
			{
				// The nameplate object is activated before its intro is started, so a hidden
				// nameplate is active when its animation begins.
				_currentInstance.AffectedElements[i].SetActive(true);
				_currentInstance.AffectedElements[i].GetComponent<Evo.PlaySpace.PlaySpaceNameplate>().IntroduceNameplateAnimation(_currentInstance.SpeedMultiplier);
			}
		}

		/// <summary>
		/// Unlike IntroduceNameplates, this does not activate the objects first.
		/// </summary>
		private void IntroduceSlidingNameplates()
		{
			for (int i = 0; i < _currentInstance.AffectedElements.Count; i++)
			{
				_currentInstance.AffectedElements[i].GetComponent<Evo.PlaySpace.PlaySpaceNameplate>().IntroduceSlidingNameplates(_currentInstance.SpeedMultiplier);
			}
		}
	}
}
