/*
 * Animates one player's row of species badges with DOTween sequences: food pips fly into the
 * nameplate's points bag at round end, traits and population are counted at game end, food is
 * removed again on undo, feeding parties run in turn, new species drop in and extinct ones are
 * removed. Callers first queue data through the Store/Enqueue methods and later call the matching
 * play method, which dequeues in FIFO order, so each store must be paired with exactly one play
 * call. Most flows end by calling the inherited OnComplete. TweenPipsToFoodBag is the shared path
 * for round-end, game-end and per-undo pip collection.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using I2.Loc;
using TMPro;
using Core.API;
using Object = UnityEngine.Object;
using DarkTonic.MasterAudio;

namespace Evo.PlaySpace
{
	/// <summary>
	/// The queues and lists below belong to each instance, so every badge container animates its
	/// own events; only the extra-points text guard is static and shared by all containers.
	/// </summary>
	public class BadgeContainerAnimationHandler : AnimationEventHandler
	{
		/// <summary>
		/// Nearly every method reads badges from this container by index and checks its seat
		/// (bottom, top, left, right) to choose positions and paths.
		/// </summary>
		public BadgeContainer BadgeContainer;

		/// <summary>
		/// Counts feed animations finished in the current feeding batch. OnCompleteFeeding compares
		/// it with the head of _badgesCountForFeeding and resets it to 0 when they match.
		/// </summary>
		private int _feedingAnimationsCompleted;
		

		/// <summary>
		/// These three queues are filled together by StoreInfoForFoodToBagAnimation and drained
		/// together by FoodToBag, so their heads always describe the same request.
		/// </summary>
		private Queue<int> _foodToFoodBagAmountQueue = new Queue<int>();
		private Queue<int> _foodToFoodBagSpeciesIndexQueue = new Queue<int>();
		private Queue<string> _foodToFoodBagAnimationFoodContainerQueue = new Queue<string>();
		
		/// <summary>
		/// A batch's party list is dequeued when Feeding starts it, but its feeder count is only
		/// peeked until the whole batch has completed, and is dequeued then.
		/// </summary>
		private Queue<List<FeedingParty>> _badgeFeedingQueue = new Queue<List<FeedingParty>>();
		private Queue<int> _badgesCountForFeeding = new Queue<int>();

		/// <summary>
		/// Parties of the batch now running. Finished parties are removed, and GetPartyWithFeeder
		/// and CanLeaderStartFeeding search only this list.
		/// </summary>
		private List<FeedingParty> _partiesWaitingToFeed = new List<FeedingParty>();
		
		/// <summary>
		/// Filled by StoreExtinctionInfo and consumed by PlayExtinctionAnimation, or by
		/// PlayExtinctionByStarvation, which hands its item on.
		/// </summary>
		private Queue<SpeciesExtinctionInfo> _speciesExtinctionInfo = new Queue<SpeciesExtinctionInfo>();
		private Queue<TraitPlayAnimationData> _newSpeciesInfo = new Queue<TraitPlayAnimationData>();		

		/// <summary>
		/// Claimed by the first handler that starts a game-end count, so that only one container
		/// shows the shared extra-points text. The text sequence's OnComplete clears it.
		/// </summary>
		private static BadgeContainerAnimationHandler _handlerTriggeringExtraPointsText;
		
		/// <summary>
		/// These durations are in seconds at speed 1 and are divided by speedMultiplier wherever
		/// they are used.
		/// </summary>
		private const float EXTINCTION_DURATION = 3.5f;
		private const float RESET_POSITION_DURATION = 0.1f;
		private const float NEW_SPECIES_DROP_DURATION = 0.35f;
		
		/// <summary>
		/// Reusable scratch lists. Each is cleared by the method that fills it before use.
		/// </summary>
		private List<PSSpecies> _speciesList = new List<PSSpecies>();
		private List<int> _traitsList = new List<int>();
		/// <summary>
		/// _populationPips holds one species' pips and is cleared after each species;
		/// _populationPipsToTween gathers the pips of all species for the final flight to the bag.
		/// </summary>
		private List<FoodPip> _populationPips = new List<FoodPip>();
		private List<FoodPip> _populationPipsToTween = new List<FoodPip>();
		private List<FoodPip> _traitPipsToTween = new List<FoodPip>();

		private const string SFX_ROUND_END_COLLECTION = "Pip Count Round End";
		private const string SFX_CARNIVORE_ATTACK_COLLECTION = "Pip Count Carnivore";
		private const string SFX_FAT_TISSUE_COLLECTION = "Pip Count Fat Tissue";
		
		/// <summary>
		/// I2 Localization terms set on the shared extra-points text.
		/// </summary>
		private const string POPULATION_POINTS_TERM = "Population_Points";
		private const string TRAIT_POINTS_TERM = "Trait_Points";

		private static TweenCallback bim;

		#region Round End
		public void FoodToBagRoundEnd(float speedMultiplier)
		{
			FoodToBagRoundEndTween(speedMultiplier);
		}

		/// <summary>
		/// Gathers every food pip on each badge, plus fat-tissue pips once the game has ended, and
		/// sends them to the points bag as one RoundEndFood batch with badge hovering locked while
		/// it plays.
		/// </summary>
		private void FoodToBagRoundEndTween(float speedMultiplier)
		{
			bool hasGameEnded = EvoManager.Instance.EvoAPI.HasGameEnded();
			
			List<FoodPip> foodPipsToTween = new List<FoodPip>();
			for (int i = 0; i < BadgeContainer.Count; i++)
			{
				// badge food pips
				PSSpecies species = BadgeContainer.GetItem(i);
				// FoodPips is still read after this call. The list itself is emptied in DisablePip
				// once the last pip of the batch lands.
				species.ClearFood();
				for (int j = 0; j < species.FoodPips.Count; j++)
				{
					FoodPip foodPip = species.FoodPips[j];
					foodPipsToTween.Add(foodPip);
				}

				// Fat-tissue pips are collected only at game end; during play they stay on the
				// trait.
				if (hasGameEnded)
				{
					int fatTissueSlot = species.GetTraitSlot("FatTissue");
					// A slot of -1 or lower means the species has no fat tissue.
					if (fatTissueSlot > -1)
					{
						// fat tissue food pips
						PSTrait fatTissueTrait = species.Traits[fatTissueSlot];
						fatTissueTrait.ClearFoodCounter();
						for (int j = 0; j < fatTissueTrait.FoodPipsOnTrait.Count; j++)
						{
							FoodPip foodPip = fatTissueTrait.FoodPipsOnTrait[j];
							foodPipsToTween.Add(foodPip);
						}
					}
				}
			}

			// TweenPipsToFoodBag returns null for an empty batch after it has already called
			// OnComplete, so there is nothing to attach the hover callbacks to.
			Sequence sequence = TweenPipsToFoodBag(foodPipsToTween, PipCollectionType.RoundEndFood, true, speedMultiplier);
			if (sequence == null)
				return;
			// Inserted at time 0, the lock runs when the sequence starts; the appended unlock runs
			// only after every pip has been scheduled.
			sequence.InsertCallback(0, OnContainerBeginAnimating);
			sequence.AppendCallback(OnContainerFinishedAnimating);
		}

		public void OnGameEndMusic()
		{
			EvoManager.Instance.PlaySpaceController.MusicSync.OnEndGame();
		}
		#endregion

		#region GameEnd

		public void OnContainerBeginAnimating()
		{
			for (int i = 0; i < BadgeContainer.Count; i++)
			{
				BadgeContainer.GetItem(i).CanHoverOver = false;
			}
		}
		public void OnContainerFinishedAnimating()
		{
			for (int i = 0; i < BadgeContainer.Count; i++)
			{
				BadgeContainer.GetItem(i).CanHoverOver = true;
			}
		}
		
		/// <summary>
		/// Builds this sequence: optional lights off, then trait highlight on; each non-empty trait
		/// lifts, spawns a silver pip, plays FX, reveals the pip and lowers; then highlight off,
		/// joined with the pips flying to the bag; then optional lights on. At speed 1 each trait's
		/// part lasts 0.5 + 0.5 + 0.5 = 1.5 s. OnComplete is attached only when the call does not
		/// come from a key press.
		/// </summary>
		public Sequence PlayGameEndTraitsCount(float speedMultiplier, bool isFromKeyPress = false)
		{
			_traitPipsToTween.Clear();
			Sequence sequence = DOTween.Sequence();

			// A key-press replay dims the scene lights first and restores them at the end.
			if (isFromKeyPress)
			{
				// set ON/OFF lighting tween
				Tweener tweener = EvoManager.Instance.PlaySpaceController.SceneAnimator.LightAnimator.SetLightOff(1.0f / speedMultiplier);
				if (tweener != null)
				{
					sequence.Append(tweener);
				}
			}
			
			Sequence highlightSequence = HighlightTraits(speedMultiplier, true);
			if (highlightSequence != null)
			{
				sequence.Append(highlightSequence);
			}
			
			bool isFirst = true;
			for (int i = 0; i < BadgeContainer.Count; i++)
			{
				PSSpecies badge = BadgeContainer.GetItem(i);
				for (int j = 0; j < badge.Traits.Length; j++)
				{
					// An empty TraitType marks an empty slot. HighlightTraits and
					// AnimateTraitScore use the same test, so their counts agree with the pips
					// spawned here.
					if (badge.Traits[j].TraitType != string.Empty)
					{
						Sequence traitSeq = DOTween.Sequence();
						// Only the first trait, and only if no other handler holds the static
						// guard, schedules the localized trait-points text.
						if (isFirst && _handlerTriggeringExtraPointsText == null)
						{
							_handlerTriggeringExtraPointsText = this;
							traitSeq.AppendCallback(() =>
							{
								PointsCollectedTextSequence(TRAIT_POINTS_TERM, speedMultiplier);
							});
						}
						
						Transform traitTransform = badge.SpeciesAnimator.GetTraitTransform(j);
						float originalLocalY = traitTransform.localPosition.y;
						traitSeq.Append(traitTransform.DOLocalMoveY(2.5f, 0.50f / speedMultiplier));
						Vector3 traitPipSpawnPos = traitTransform.position + new Vector3(0, 3f, 0);
						
						// The pip is requested now, while the sequence is built, and shown later
						// when EnableTraitPips calls EnableNextQueuedFoodPip. Requests and enables
						// must therefore stay in the same order.
						FoodPip traitPip = EvoManager.Instance.PlaySpaceController.WateringHole.GetNextAvailableFoodPipToSpawn(FoodPipType.Silver, traitPipSpawnPos, null, true);
						_traitPipsToTween.Add(traitPip);
						traitSeq.AppendInterval(0.5f / speedMultiplier);
						
						Vector3 fxSpawnPos = traitPipSpawnPos + new Vector3(0, 0.4f, 0);
						traitSeq.AppendCallback(() =>
						{
							PlayPipFX(fxSpawnPos, 1f, speedMultiplier);
						});
						
						traitSeq.AppendCallback(() =>
						{
							EnableTraitPips(traitPip, traitTransform);
						});
						
						traitSeq.AppendInterval(0.5f / speedMultiplier);
						traitSeq.Append(traitTransform.DOLocalMoveY(originalLocalY, 0.50f / speedMultiplier));

						// The first trait's sequence is appended after the highlight. Later ones
						// are joined at its start, so all traits rise together.
						if (isFirst)
						{
							sequence.Append(traitSeq);
						}
						else
						{
							sequence.Join(traitSeq);
						}

						isFirst = false;
					}
				}
			}
			
			// disable lights
			highlightSequence = HighlightTraits(speedMultiplier, false);
			// The highlight-off step exists only when there are traits. The pips fly to the bag
			// while that step runs, so with no traits nothing is collected.
			if (highlightSequence != null)
			{
				sequence.Append(highlightSequence);
				
				// tween pips to food bag
				if (_traitPipsToTween.Count > 0)
				{
					// With callOnComplete false, TweenPipsToFoodBag never returns null, so Join
					// always gets a sequence here.
					sequence.Join(TweenPipsToFoodBag(_traitPipsToTween, PipCollectionType.GameEndTraits, false, speedMultiplier));
				}
			}
			
			if (isFromKeyPress)
			{
				// set ON/OFF lighting tween
				Tweener tweener = EvoManager.Instance.PlaySpaceController.SceneAnimator.LightAnimator.SetLightOn(1.0f / speedMultiplier);
				if (tweener != null)
				{
					sequence.Append(tweener);
				}
			}
			else
			{
				sequence.OnComplete(() =>
				{
					OnComplete();
				});
			}

			// Both callbacks sit at time 0, so the end-game music and the hover lock start
			// together with the count.
			sequence.InsertCallback(0, OnGameEndMusic);
			sequence.InsertCallback(0, OnContainerBeginAnimating);
			
			return sequence;
		}

		/// <summary>
		/// Highlights the pip and enables the next queued watering-hole pip, which is the one
		/// requested for this trait when the sequence was built.
		/// </summary>
		private void EnableTraitPips(FoodPip pip, Transform traitTransform)
		{
			pip.SetHighlightOn();
			EvoManager.Instance.PlaySpaceController.WateringHole.EnableNextQueuedFoodPip();
		}

		/// <summary>
		/// Takes a trait-pip FX from the pool, scales it uniformly, places it and starts it at the
		/// given speed.
		/// </summary>
		private void PlayPipFX(Vector3 position, float scale, float speedMultiplier)
		{
			TraitPipFX fx = EvoManager.Instance.PlaySpaceController.FXPool.GetNewTraitPipFXFromPool();
			fx.gameObject.SetActive(true);
			fx.transform.localScale = scale * new Vector3(1f, 1f, 1f);
			fx.transform.position = position;
			fx.StartSimulation(null, speedMultiplier);
		}

		/// <summary>
		/// Builds parallel lists in which entry k pairs _speciesList[k] with trait slot
		/// _traitsList[k], so a species with three traits appears three times. Returns null when
		/// there are no traits, and callers then skip that step.
		/// </summary>
		private Sequence HighlightTraits(float speedMultiplier, bool enableHighlight)
		{
			// build lists
			_speciesList.Clear();
			_traitsList.Clear();
			for (int i = 0; i < BadgeContainer.Count; i++)
			{
				PSSpecies badge = BadgeContainer.GetItem(i);
				for (int j = 0; j < badge.Traits.Length; j++)
				{
					if (badge.Traits[j].TraitType != string.Empty)
					{
						_speciesList.Add(badge); 
						_traitsList.Add(j);
					}
				}
			}

			if (_traitsList.Count > 0)
			{
				return EvoManager.Instance.PlaySpaceController.SceneAnimator.LightAnimator
					.HighlightTraits(_speciesList, _traitsList, enableHighlight, speedMultiplier);
			}

			return null;
		}

		/// <summary>
		/// Each species gets its own sequence: highlight the gem, lift it, spawn one bronze pip per
		/// population point, play FX and enable the pips, lower the gem, clear the highlight and
		/// scatter the pips. All species sequences are joined so they run in parallel. Afterwards
		/// every spawned pip flies to the bag in one appended step.
		/// </summary>
		public Sequence PlayGameEndPopulationCount(float speedMultiplier, bool isFromKeyPress = false)
		{
			_populationPips.Clear();
			_populationPipsToTween.Clear();
			Sequence mainSeq = DOTween.Sequence();

			if (isFromKeyPress)
			{
				// set ON/OFF lighting tween
				Tweener tweener = EvoManager.Instance.PlaySpaceController.SceneAnimator.LightAnimator.SetLightOff(1.0f / speedMultiplier);
				if (tweener != null)
				{
					mainSeq.Append(tweener);
				}
			}

			bool isFirst = true;
			for (int i = 0; i < BadgeContainer.Count; i++)
			{
				Sequence seq = DOTween.Sequence();

				PSSpecies species = BadgeContainer.GetItem(i);
				int speciesPopulation = species.GetTotalPopulation();
				
				Transform populationTransform = species.PopulationGem;
				float originalGemLocalY = populationTransform.localPosition.y;
				
				// The same static guard as the trait count, so the population-points text appears
				// once across all containers.
				if (isFirst && _handlerTriggeringExtraPointsText == null)
				{
					_handlerTriggeringExtraPointsText = this;
					seq.AppendCallback(() =>
					{
						PointsCollectedTextSequence(POPULATION_POINTS_TERM, speedMultiplier);
					});
				}
				
				// highlight
				seq.Append(species.SpeciesView.TweenPropertyValueOnPopulationMaterial("_Highlighting", 0.6f, 1.0f / speedMultiplier));

				// move up
				seq.Append(populationTransform.DOLocalMoveY(2.5f, 0.50f / speedMultiplier));
				
				// spawn pips
				Vector3 pipSpawnPos = populationTransform.position + new Vector3(0, 3f, 0);
				// For a population of 3, three bronze pips are requested at the same spawn point,
				// and EnablePopulationPips(3) later enables three queued pips in that order.
				for (int j = 0; j < speciesPopulation; j++)
				{
					FoodPip foodPip = EvoManager.Instance.PlaySpaceController.WateringHole.GetNextAvailableFoodPipToSpawn(FoodPipType.Bronze, pipSpawnPos, null, true);
					_populationPips.Add(foodPip);
					_populationPipsToTween.Add(foodPip);
				}
				seq.AppendInterval(0.5f / speedMultiplier);

				Vector3 fxSpawnPos = pipSpawnPos + new Vector3(0, 0.4f, 0);
				seq.AppendCallback(() =>
				{
					PlayPipFX(fxSpawnPos,1.5f, speedMultiplier);
				});

				// enable pips
				seq.AppendCallback(() =>
				{
					EnablePopulationPips(speciesPopulation);
				});
				seq.AppendInterval(0.5f / speedMultiplier);
				
				// move down
				seq.Append(populationTransform.DOLocalMoveY(originalGemLocalY, 0.50f / speedMultiplier));
				
				// reset highlight
				seq.Join(species.SpeciesView.TweenPropertyValueOnPopulationMaterial("_Highlighting", 0f, 0.5f / speedMultiplier));

				// Scatters this species' pips around the spawn point. onUnitSphere × 0.75 keeps x
				// and z within 0.75, and y is held at spawn height; for example, an offset of
				// (0.6, 0.3, 0.3) places a pip at spawn + (0.6, 0, 0.3).
				Sequence resetPosSeq = DOTween.Sequence();
				for (int j = 0; j < _populationPips.Count; j++)
				{
					Vector3 randOffset = UnityEngine.Random.onUnitSphere * 0.75f;
					Vector3 randomPos = pipSpawnPos + new Vector3(randOffset.x, 0, randOffset.z);
					resetPosSeq.Join(_populationPips[j].transform
						.DOMove(randomPos, RESET_POSITION_DURATION / speedMultiplier));
				}
				// Cleared so the next species' scatter moves only its own pips.
				_populationPips.Clear();
				seq.Join(resetPosSeq);
				
				// Join starts each species at the start of the last appended tween, so all species
				// animate together rather than one after another.
				mainSeq.Join(seq);
				isFirst = false;
			}

			// Appended, so the pips leave only after the longest species sequence has finished.
			if (_populationPipsToTween.Count > 0)
			{
				mainSeq.Append(TweenPipsToFoodBag(_populationPipsToTween, PipCollectionType.GameEndPopulation, false, speedMultiplier));
			}
			
			if (isFromKeyPress)
			{
				// set ON/OFF lighting tween
				Tweener tweener = EvoManager.Instance.PlaySpaceController.SceneAnimator.LightAnimator.SetLightOn(1.0f / speedMultiplier);
				if (tweener != null)
				{
					mainSeq.Append(tweener);
				}
			}
			else
			{
				mainSeq.OnComplete(() =>
				{
					OnComplete();
				});
			}
			
			return mainSeq;
		}

		private void EnablePopulationPips(int population)
		{
			for (int i = 0; i < population; i++)
			{
				EvoManager.Instance.PlaySpaceController.WateringHole.EnableNextQueuedFoodPip();
			}
		}
		
		/// <summary>
		/// Sums population over all badges. For populations 2 and 4 it shows "+6" on this player's
		/// nameplate, fades it in while it rises 50 units over 3 s at speed 1, then fades it out.
		/// </summary>
		private void AnimatePopulationScore(float speedMultiplier)
		{
			Sequence seq = DOTween.Sequence();
			int count = 0;
			for (int i = 0; i < BadgeContainer.Count; i++)
			{
				count += BadgeContainer.GetItem(i).GetTotalPopulation();
			}
			PlaySpaceNameplate nameplate = EvoManager.Instance.PlaySpaceController.WorldSpaceUI.GetNameplateForPlayerPosition(BadgeContainer.PlayerPosInPlaySpace);
			TextMeshProUGUI textObject = nameplate.PointsCollectedText;
			// Moves the text back to its rest height first, because an earlier run leaves it 50
			// units higher.
			textObject.rectTransform.anchoredPosition = new Vector2(textObject.rectTransform.anchoredPosition.x, nameplate.PointsCollectedTextOriginalY);
			seq.AppendCallback(() =>
			{
				textObject.text = "+" + count;
			});
			seq.Append(FadeInTextObject(textObject, 0.5f / speedMultiplier));
			seq.Join(textObject.rectTransform.DOAnchorPosY(nameplate.PointsCollectedTextOriginalY + 50, 3f / speedMultiplier));
			seq.Append(FadeOutTextObject(textObject, 1f / speedMultiplier));
		}
		
		/// <summary>
		/// Counts non-empty trait slots; species with 2 and 1 traits show "+3". The text fades in,
		/// rises and fades out in the same way as the population score.
		/// </summary>
		private void AnimateTraitScore(float speedMultiplier)
		{
			int count = 0;
			for (int i = 0; i < BadgeContainer.Count; i++)
			{
				PSSpecies species = BadgeContainer.GetItem(i);
				for (int j = 0; j < species.Traits.Length; j++)
				{
					if (species.Traits[j].TraitType != string.Empty)
					{
						count++;
					}
				}
			}
			Sequence seq = DOTween.Sequence();
			PlaySpaceNameplate nameplate = EvoManager.Instance.PlaySpaceController.WorldSpaceUI.GetNameplateForPlayerPosition(BadgeContainer.PlayerPosInPlaySpace);
			TextMeshProUGUI textObject = nameplate.PointsCollectedText;
			seq.AppendCallback(() =>
			{
				textObject.text = "+" + count;
			});
			seq.Append(FadeInTextObject(textObject, 0.5f / speedMultiplier));
			seq.Join(textObject.rectTransform.DOAnchorPosY(nameplate.PointsCollectedTextOriginalY + 50, 3f / speedMultiplier));
			seq.Append(FadeOutTextObject(textObject, 1f / speedMultiplier));
		}
		#endregion

		#region PointsCollectedText
		/// <summary>
		/// Sets the localized term, fades in over 0.5 s, holds for 1 s and fades out over 1 s, all
		/// divided by speed. On completion it releases the static guard so a later count can claim
		/// it.
		/// </summary>
		private Sequence PointsCollectedTextSequence(string term, float speedMultiplier)
		{
			TextMeshProUGUI textObject = EvoManager.Instance.PlaySpaceController.WorldSpaceUI.ExtraPointsText;
			Localize localize = EvoManager.Instance.PlaySpaceController.WorldSpaceUI.ExtraPointsLocalize;
			
			Sequence seq = DOTween.Sequence();
			localize.SetTerm(term);
			seq.Append(FadeInTextObject(textObject, 0.5f / speedMultiplier));
			seq.AppendInterval(1f / speedMultiplier);
			seq.Append(FadeOutTextObject(textObject, 1f / speedMultiplier));
			seq.OnComplete(() =>
			{
				_handlerTriggeringExtraPointsText = null;
			});
			return seq;
		}

		/// <summary>
		/// The object is activated before fading so the fade is visible. FadeOutTextObject
		/// deactivates it only after alpha reaches 0.
		/// </summary>
		private Sequence FadeInTextObject(TextMeshProUGUI textObject, float duration)
		{
			Sequence seq = DOTween.Sequence();
			seq.AppendCallback(() =>
			{
				SetTextObjectEnabled(textObject, true);
			});
			seq.Append(textObject.DOFade(1f, duration));
			return seq;
		}
		
		private Sequence FadeOutTextObject(TextMeshProUGUI textObject, float duration)
		{
			Sequence seq = DOTween.Sequence();
			seq.Append(textObject.DOFade(0f, duration).OnComplete(() =>
			{
				SetTextObjectEnabled(textObject, false);
			}));
			return seq;
		}

		private void SetTextObjectEnabled(TextMeshProUGUI textObject, bool enabled)
		{
			textObject.gameObject.SetActive(enabled);
		}
		#endregion
		
		#region Undo Food To Bag Animation
		/// <summary>
		/// One call per food-to-bag request; FoodToBag consumes the oldest one.
		/// </summary>
		public void StoreInfoForFoodToBagAnimation(int speciesIndex, int amount, string foodContainer)
		{
			_foodToFoodBagSpeciesIndexQueue.Enqueue(speciesIndex);
			_foodToFoodBagAmountQueue.Enqueue(amount);
			_foodToFoodBagAnimationFoodContainerQueue.Enqueue(foodContainer);
		}
		
		/// <summary>
		/// The bottom container animates the removed pips flying to the bag. Other containers clear
		/// the food and pips at once and call OnComplete directly when asked to.
		/// </summary>
		public void FoodToBag(float speedMultiplier, bool callOnComplete = true)
		{
			int amount = _foodToFoodBagAmountQueue.Dequeue();
			int speciesIndex = _foodToFoodBagSpeciesIndexQueue.Dequeue();
			string foodContainer = _foodToFoodBagAnimationFoodContainerQueue.Dequeue();
			PSSpecies badge = BadgeContainer.GetItem(speciesIndex);
			
			if (BadgeContainer.IsBottom())
			{
				FoodToBagLocalPlayer(badge, foodContainer, amount, callOnComplete, speedMultiplier);
			}
			else
			{
				badge.ClearFood(foodContainer, amount);
				ClearFoodPips(foodContainer, badge, amount);
				
				if (callOnComplete)
				{
					OnComplete();
				}
			}
		}

		/// <summary>
		/// The list is the badge's or the trait's own list, not a copy, so removing entries changes
		/// the badge. The last amount pips are removed and disabled.
		/// </summary>
		private void ClearFoodPips(string foodContainer, PSSpecies badge, int amount)
		{
			List<FoodPip> pipsToClear = new List<FoodPip>();
			if (foodContainer == "Population")
			{
				pipsToClear = badge.FoodPips;
			}
			else if (foodContainer == "FatTissue")
			{
				pipsToClear = badge.GetTrait("FatTissue").FoodPipsOnTrait;
			}
			
			int count = pipsToClear.Count;
			for (int i = 0; i < amount; i++)
			{
				// Indices come from the original count, which works because each removal takes the
				// current last element. With 5 pips and amount 2, index 4 is removed and then
				// index 3.
				FoodPip foodPip = pipsToClear[count - (i + 1)];
				pipsToClear.RemoveAt(count - (i + 1));
				foodPip.DisablePip();
			}
		}
		
		/// <summary>
		/// Takes the last amount pips off the badge or fat-tissue list, the same way ClearFoodPips
		/// does, and tweens them to the bag as an Individual batch instead of disabling them on the
		/// spot.
		/// </summary>
		private void FoodToBagLocalPlayer(PSSpecies badge, string foodContainer, int amount, bool callOnComplete, float speedMultiplier)
		{
			List<FoodPip> foodPipsToClear = new List<FoodPip>();
			if (foodContainer == "Population")
			{
				foodPipsToClear = badge.FoodPips;
			}
			else if (foodContainer == "FatTissue")
			{
				foodPipsToClear = badge.GetTrait("FatTissue").FoodPipsOnTrait;
			}
			
			// get info for animation
			int count = foodPipsToClear.Count;
			List<FoodPip> foodPipsToTween = new List<FoodPip>();
			for (int i = 0; i < amount; i++)
			{
				FoodPip foodPip = foodPipsToClear[count - (i + 1)];
				foodPipsToClear.RemoveAt(count - (i + 1));
				foodPipsToTween.Add(foodPip);
			}
			
			TweenPipsToFoodBag(foodPipsToTween, PipCollectionType.Individual, callOnComplete, speedMultiplier); 
		}

		/// <summary>
		/// Shows the amount as a negative change on this seat's nameplate, mapping the container's
		/// seat index to a UI index through PlayerToUIIndex.
		/// </summary>
		public void RemoveFoodFromTotalUndoFatTissue(int amount)
		{
			int seatingPosition = EvoManager.Instance.PlaySpaceController.GetIndexOfBadgeContainer(BadgeContainer);
			PlaySpaceNameplate nameplate = EvoManager.Instance.PlaySpaceController.WorldSpaceUI.PlayerNameplates[EvoManager.Instance.PlayerToUIIndex(seatingPosition)];
			nameplate.ShowFoodScoredThisRound(-amount);
		}

		#endregion

		#region Collect Pips at End of Round Sequence

		/// places the pips into the food bag on the nameplate and assigns correct value
		/// the food bag will be sticking out if the local player's view
		private Sequence TweenPipsToFoodBag(List<FoodPip> foodPipsToTween, PipCollectionType collectionType, bool callOnComplete, float speedMultiplier)
		{
			// Each pip gets its own sub-sequence: glow, rise to a slot above the container,
			// optional pause, snap to the bag, count one point, optional sound, then disable. All
			// sub-sequences are joined at time 0, so the pips move in parallel and only round-end
			// food is staggered.
			Sequence seq = DOTween.Sequence();
			int seatingPosition = EvoManager.Instance.PlaySpaceController.GetIndexOfBadgeContainer(BadgeContainer);
			PlaySpaceNameplate playerPlate = EvoManager.Instance.PlaySpaceController.WorldSpaceUI.PlayerNameplates[EvoManager.Instance.PlayerToUIIndex(seatingPosition)];
			// Computed once and shared by every pip in the batch.
			Vector3 nextDestination = GetPositionVector(playerPlate.PointsBag, collectionType, speedMultiplier);

			bool hasGameEnded = EvoManager.Instance.EvoAPI.HasGameEnded();
			// The three batch types pause before snapping. Individual batches skip the pause and
			// use 0.75× timings: at speed 1 they rise in 0.2625 s and snap in 0.225 s, instead of
			// 0.35 s and 0.30 s.
			bool hasGameEndDialog = collectionType == PipCollectionType.RoundEndFood
			                        || collectionType == PipCollectionType.GameEndPopulation
			                        || collectionType == PipCollectionType.GameEndTraits;
			
			// The nameplate swaps the avatar for the points bag only when there is round-end food
			// to collect.
			if (collectionType == PipCollectionType.RoundEndFood && foodPipsToTween.Count > 0)
			{
				playerPlate.SetPlayerAvatarEnabled(false);
				playerPlate.SetPointsBagEnabled(true);
			}
			
			// An empty batch with callOnComplete finishes at once and returns null. An empty batch
			// without it returns an empty sequence.
			if (foodPipsToTween.Count == 0 && callOnComplete)
			{
				OnComplete();
				return null;
			}

			for (int i = 0; i < foodPipsToTween.Count; i++)
			{
				FoodPip pip = foodPipsToTween[i];
				Vector3 xyz = GetPosBasedOnIndex(i, foodPipsToTween.Count);
				
				bool lastPip = false;
				// Only the last pip's completion clears the badge lists and fires OnComplete, in
				// DisablePip.
				if (i == foodPipsToTween.Count - 1)
				{
					lastPip = true;
				}

				Sequence pipSeq = DOTween.Sequence();
				
				pipSeq.AppendCallback(() =>
				{
					BeforePipsCollection(pip);
				});
				
				float durationToNewContainerPosition = hasGameEndDialog ? NEW_SPECIES_DROP_DURATION : 0.35f * 0.75f;
				
				// change Y and Z to create a pop up and to offset pip placement in the species container
				pipSeq.Append(pip.transform.DOMove(
					BadgeContainer.transform.position + xyz, durationToNewContainerPosition / speedMultiplier));

				// The score text is triggered once per batch, by the first pip, and only for the
				// game-end types (see HandlePointsCollectedText).
				if (i == 0)
				{
					HandlePointsCollectedText(pipSeq, collectionType, speedMultiplier);
				}
				
				if (hasGameEndDialog)
				{
					// Round-end pips are staggered by 0.25 s per index. With speed 2, pip 2 waits
					// (0.75 + 0.5) / 2 = 0.625 s before snapping.
					float extraDelay = collectionType == PipCollectionType.RoundEndFood ? GetDelayBasedOnIndex(i, foodPipsToTween.Count) : 0;
					pipSeq.AppendInterval((GetTimeIntervalBeforePipSnapToFoodBag(collectionType, hasGameEnded)+ extraDelay) / speedMultiplier);
				}
				
				durationToNewContainerPosition = hasGameEndDialog ? 0.30f : 0.30f * 0.75f;
				pipSeq.Append(pip.transform.DOMove(nextDestination, durationToNewContainerPosition / speedMultiplier).SetEase(Ease.InQuad));
				
				// The nameplate's hand animation plays for every round-end pip and once for each
				// game-end batch, but not for Individual batches.
				if (collectionType == PipCollectionType.RoundEndFood || (i == 0 
				     && (collectionType == PipCollectionType.GameEndTraits 
				     || collectionType == PipCollectionType.GameEndPopulation)))
				{
					// stickman hand animation
					pipSeq.Join(playerPlate.PlayPointCollectedSequence(pip.PipType, speedMultiplier));
				}

				pipSeq.AppendCallback(() =>
				{
					AfterPipCollection(playerPlate, pip);
				});

				// The collection sound plays only on the local player's container.
				if (BadgeContainer.IsLocalPlayerContainer())
				{
					pipSeq.AppendCallback(() =>
					{
						OnPipCollectedSFX();
					});
				}
				
				pipSeq.OnComplete(() =>
				{
					DisablePip(pip, lastPip, collectionType == PipCollectionType.RoundEndFood, callOnComplete);
				});

				seq.Join(pipSeq);
			}

			// After round-end food the bag is hidden again, unless the game has ended, since the
			// game-end counts still need it.
			if (collectionType == PipCollectionType.RoundEndFood && !hasGameEnded && foodPipsToTween.Count > 0)
			{
				seq.AppendCallback(() =>
				{
					TurnPointsBagDisabled(playerPlate, speedMultiplier);
				});
			}

			return seq;
		}

		/// <summary>
		/// Returns 0.75 s for the three batch types, whether or not the game has ended, and 0 for
		/// any other type.
		/// </summary>
		private float GetTimeIntervalBeforePipSnapToFoodBag(PipCollectionType collectionType, bool hasGameEnded)
		{
			if (collectionType == PipCollectionType.RoundEndFood && hasGameEnded)
			{
				return 0.75f;
			}
			if (collectionType == PipCollectionType.RoundEndFood)
			{
				return 0.75f;
			}
			if (collectionType == PipCollectionType.GameEndTraits || collectionType == PipCollectionType.GameEndPopulation)
			{
				return 0.75f;
			}

			return 0f;
		}

		/// <summary>
		/// Only game-end batches show a score; RoundEndFood and Individual add nothing here.
		/// </summary>
		private void HandlePointsCollectedText(Sequence sequence, PipCollectionType collectionType, float speedMultiplier)
		{
			if (collectionType == PipCollectionType.GameEndTraits)
			{
				sequence.AppendCallback(() =>
				{
					AnimateTraitScore(speedMultiplier);
				});
			}
			else if (collectionType == PipCollectionType.GameEndPopulation)
			{
				sequence.AppendCallback(() =>
				{
				    AnimatePopulationScore(speedMultiplier);
				});
			}
		}


		/// <summary>
		/// The bottom seat aims 0.75 units along world +z from the bag. Other seats aim at the bag
		/// itself for game-end counts, and otherwise at a point shifted along the bag's forward by
		/// the distance between the timer pad's on and off positions.
		/// </summary>
		private Vector3 GetPositionVector(Transform nextDestination, PipCollectionType collectionType, float speedMultiplier)
		{
			float timerPadDistance = Mathf.Abs(PlaySpaceNameplate.TIMER_PAD_ON_POSITION - PlaySpaceNameplate.TIMER_PAD_OFF_POSITION);
			
			Vector3 posOffset;
			if (!BadgeContainer.IsBottom())
			{
				if (collectionType == PipCollectionType.GameEndPopulation || collectionType == PipCollectionType.GameEndTraits)
				{
					posOffset = nextDestination.position;
				}
				else
				{
					Vector3 direction = nextDestination.forward;
					if (BadgeContainer.IsRight())
					{
						direction = nextDestination.forward;
					}
					else if (BadgeContainer.IsTop())
					{
						direction = nextDestination.forward;
					}

					posOffset = nextDestination.position + direction * timerPadDistance;
				}
			}
			else
			{
				posOffset = nextDestination.position + new Vector3(0, 0, 0.75f);
			}

			return posOffset;
		}
		
		/// <summary>
		/// Runs from a callback at the end of the round-end sequence, so the 1 s wait (divided by
		/// speed) starts after the last pip has been scheduled. Non-bottom seats also hide the pad
		/// before the bag is turned off.
		/// </summary>
		private void TurnPointsBagDisabled(PlaySpaceNameplate playerPlate, float speedMultiplier)
		{
			Sequence disableSeq = DOTween.Sequence();
			disableSeq.AppendInterval(1.0f / speedMultiplier);
			if (!BadgeContainer.IsBottom())
			{
				Sequence hidePadSequence = playerPlate.HidePad(false, speedMultiplier);
				if (hidePadSequence != null)
				{
					disableSeq.Append(hidePadSequence);
				}
			}

			disableSeq.AppendCallback(() =>
			{
				playerPlate.SetPointsBagEnabled(false);
			});
		}

		/// <summary>
		/// Gives 0.25 s per index, so index 3 waits 0.75 s.
		/// </summary>
		private float GetDelayBasedOnIndex(int index, int total)
		{
			return (float) index * 0.25f;
		}
		
		private void BeforePipsCollection(FoodPip pip)
		{
			pip.UpdateGlow(GlowState.Available);
		}

		/// <summary>
		/// Each arriving pip adds 1 to the round score shown on the nameplate.
		/// </summary>
		private void AfterPipCollection(PlaySpaceNameplate playerPlate, FoodPip pip)
		{
			playerPlate.ShowFoodScoredThisRound(1);
		}

		/// <summary>
		/// Lays pips in a row centred on the container with 0.5 spacing, starting a new row 0.5
		/// further back every 50 pips, at height 5, with the axes turned for each seat. With 4 pips
		/// the start is -(2-1)×0.5 - 0.25 = -0.75, giving -0.75, -0.25, 0.25 and 0.75. With 3 pips
		/// the start is -0.5, giving -0.5, 0 and 0.5. Index 53 lands in row 1, at x offset 0.5.
		/// </summary>
		private Vector3 GetPosBasedOnIndex(int index, int totalPips)
		{
			int grid = 50;
			float bottomX = -1.75f;
			float topXOffset = -2.5f;
			float sideZOffset = -0.75f;
			float sideXOffset = 1f;
			float yValue = 5f;
			float gridSize = 0.50f; 
			float defaultValue = 0;
			if (totalPips > 1)
			{
				bool isEven = totalPips % 2 == 0;
				int half = totalPips / 2;
				if (isEven)
				{
					defaultValue -= (half - 1) * gridSize;
					defaultValue -= gridSize / 2f;
				}
				else
				{
					defaultValue -= half * gridSize;
				}
			}

			float z = index % grid * gridSize;
			z = defaultValue + z;
			int multi = index / grid;
			float x = gridSize * multi;

			if (BadgeContainer.IsBottom())
			{
				return new Vector3(z, yValue, bottomX - x);
			}

			if (BadgeContainer.IsTop())
			{
				return new Vector3(z, yValue, topXOffset -x);
			}

			if (BadgeContainer.IsLeft())
			{
				return new Vector3(sideZOffset - x, yValue, -z);
			}

			// right
			return new Vector3(sideXOffset + x, yValue, z);
		}

	/// <summary>
	/// Every pip is disabled on arrival. On the last pip of a round-end batch the badges' food pip
	/// lists are emptied, and their fat-tissue lists too once the game has ended, so the badges no
	/// longer hold collected pips.
	/// </summary>
	private void DisablePip(FoodPip foodPip, bool lastPip, bool isRoundEnd, bool callOnComplete)
	{
		bool hasGameEnded = EvoManager.Instance.EvoAPI.HasGameEnded();
		
		foodPip.DisablePip();
		if (lastPip)
		{
			if (isRoundEnd)
			{
				for (int i = 0; i < BadgeContainer.Count; i++)
				{
					PSSpecies badge = BadgeContainer.GetItem(i);
					
					badge.FoodPips.Clear();

					if (hasGameEnded)
					{
						PSTrait fatTissueTrait = badge.GetTrait("FatTissue");
						if (fatTissueTrait != null)
						{
							fatTissueTrait.FoodPipsOnTrait.Clear();
						}
					}
				}
			}
			
			if (callOnComplete)
			{
				OnComplete();
			}
		}
	}
		#endregion

		#region Start Feeding Animation
		/// <summary>
		/// Sums the members of all parties. Parties of 2 and 3 give 5, so OnCompleteFeeding ends
		/// this batch on its fifth completion.
		/// </summary>
		public void EnqueueFeeding(List<FeedingParty> feedingParties)
		{
			// calc how many feeders are in the feeding parties
			int feeders = 0;
			
			_badgeFeedingQueue.Enqueue(feedingParties);
			
			foreach (FeedingParty party in feedingParties)
			{
				feeders += party.Party.Count;
			}
			
			_badgesCountForFeeding.Enqueue(feeders);
		}

		/// <summary>
		/// Replaces the waiting list with the next batch and starts every party whose leader is
		/// free.
		/// </summary>
		public void Feeding(float speedMultiplier)
		{
			_partiesWaitingToFeed = _badgeFeedingQueue.Dequeue();
			StartFeedingNextAvailableParties(speedMultiplier);
		}
		
		/// <summary>
		/// A party starts when its leader, Party[0], is not a member of any party already feeding.
		/// A feeding party contains its own leader, so it is never restarted.
		/// MembersLeftToStartFeeding excludes the leader, who starts here.
		/// </summary>
		private void StartFeedingNextAvailableParties(float speedMultiplier)
		{
			for (int i = 0; i < _partiesWaitingToFeed.Count; i++)
			{
				FeedingParty feedingParty = _partiesWaitingToFeed[i];
				PSSpecies feedLeader = feedingParty.Party[0];
				
				if (CanLeaderStartFeeding(feedLeader))
				{
					feedingParty.IsPartyFeeding = true;
					feedingParty.MembersLeftToStartFeeding = feedingParty.Party.Count - 1;		// account for leader that already started feeding
					feedLeader.SpeciesAnimator.Feed(speedMultiplier);				
				}
			}
		}
		
		/// <summary>
		/// Called each time a feed animation ends. Once the batch's feeder count is reached, the
		/// batch ends. Otherwise the party moves on to its next member; for a pulse, the next
		/// member starts only after the party's last feeder has finished. A party that can no
		/// longer feed is removed, and waiting parties that may have been blocked by its members
		/// get another try.
		/// </summary>
		public void OnCompleteFeeding(float speedMultiplier, PSSpecies badge, bool isAPulse)
		{
			FeedingParty feedingParty = GetPartyWithFeeder(badge);
			bool lastFeederOfParty = feedingParty.IsCurrentFeederLast();

			bool updateFeedingParty = true;
			
			// if is a pulse and last species hasn't finished feeding, don't update feeding party or start the next species feeding
			if (isAPulse && !lastFeederOfParty)
			{
				updateFeedingParty = false;
			}
			
			// With 5 feeders, completions 1 to 4 take the else branch, and the fifth resets the
			// counter, calls OnComplete and dequeues the count.
			_feedingAnimationsCompleted++;
			if (_feedingAnimationsCompleted == _badgesCountForFeeding.Peek())
			{
				_feedingAnimationsCompleted = 0;
				OnComplete();
				_badgesCountForFeeding.Dequeue();
			}
			else
			{
				feedingParty.OnMemberFinishedFeeding();
				
				// Start the next member in party [if not a pulse OR last member finished animation]
				if (feedingParty.CanPartyFeed())
				{
					if (updateFeedingParty)
					{
						feedingParty.GetCurrentFeeder().SpeciesAnimator.Feed(speedMultiplier);
						feedingParty.MembersLeftToStartFeeding--;
					}
				}
				else
				{
					_partiesWaitingToFeed.Remove(feedingParty);
					StartFeedingNextAvailableParties(speedMultiplier);
				}
			}
		}

		/// <summary>
		/// Lets the next member in line start once the current feeder's trait pips have fired,
		/// without waiting for its feed to end, as long as members are still waiting to start.
		/// </summary>
		public void OnTraitFeedingPipsFiringComplete(float speedMultiplier, PSSpecies badge)
		{
			FeedingParty feedingParty = GetPartyWithFeeder(badge);
			
			// if not the last member, start animating next species in party if party has members that haven't started feeding
			if (feedingParty != null && !feedingParty.IsCurrentFeederLast() && feedingParty.MembersLeftToStartFeeding > 0)
			{
				feedingParty.GetNextFeederInLine().SpeciesAnimator.Feed(speedMultiplier);
				feedingParty.MembersLeftToStartFeeding--;
			}
		}

		/// <summary>
		/// Returns the first feeding party that is feeding this badge, or null if none is.
		/// </summary>
		private FeedingParty GetPartyWithFeeder(PSSpecies badge)
		{
			foreach (FeedingParty party in _partiesWaitingToFeed)
			{
				if (party.IsPartyFeeding && party.IsFeedingThisBadge(badge))
				{
					return party;
				}
			}
			return null;
		}
		
		/// <summary>
		/// A species can belong to several parties. Blocking the leader while any feeding party
		/// contains it keeps a species from feeding in two parties at once.
		/// </summary>
		private bool CanLeaderStartFeeding(PSSpecies badge)
		{
			foreach (FeedingParty party in _partiesWaitingToFeed)
			{
				if (party.IsPartyFeeding)
				{
					if (party.Party.Contains(badge))
					{
						return false;
					}
				}
			}

			return true;
		}
		#endregion

		#region Trait Animation
		
		
		
		public void StoreNewSpeciesInfo(TraitPlayAnimationData traitData)
		{
			_newSpeciesInfo.Enqueue(traitData);
		}

		/// <summary>
		/// Adds the badge at its index and drops it into its slot over 0.35 s divided by speed,
		/// then calls OnComplete. When a discarded card created the species, the local container
		/// flies the card to the new-species button or below the badge, spinning and shrinking it;
		/// other containers remove the card directly.
		/// </summary>
		public void PlayNewSpeciesAnimation(float speedMultiplier)
		{
			bool isInRemoteView = false;
			
			TraitPlayAnimationData traitInfo = _newSpeciesInfo.Dequeue();
			// Both branches give speedMultiplier, so at speed 2 the drop takes 0.175 s.
			float speed = !BadgeContainer.IsLocalPlayerContainer() && traitInfo.DiscardedCard != null && !traitInfo.IsUndo && !isInRemoteView
				? speedMultiplier * 1.0f
				: speedMultiplier;

			PSSpecies newBadge = BadgeContainer.AddItem(traitInfo.SpeciesIndex, traitInfo.Species, speed, true);
			Vector3 newPos = BadgeContainer.GetBadgePosition(traitInfo.SpeciesIndex, BadgeContainer.Count);
			float dropDuration = NEW_SPECIES_DROP_DURATION / speed;
			
			Sequence seq = DOTween.Sequence();
			if (traitInfo.DiscardedCard != null)
			{
				if (BadgeContainer.IsLocalPlayerContainer() || isInRemoteView)
				{
					// At speed 1, the card moves and spins in dropDuration / 4 = 0.0875 s and
					// shrinks in dropDuration / 2 = 0.175 s.
					float discardedDuration = (isInRemoteView && !BadgeContainer.IsLocalPlayerContainerAndNotAI()) ? dropDuration * 2 : dropDuration;
					Sequence discardedSequence = DOTween.Sequence();
					
					CardContainer cardContainer = EvoManager.Instance.PlaySpaceController.CardContainers[traitInfo.PlayerIndex];
					CardUI cardUI = cardContainer.GetItem(traitInfo.DiscardedCard);
					Transform cardTransform = cardUI.transform;
					
					Vector3 endPosition;
					if (BadgeContainer.IsLocalPlayerContainerAndNotAI())
					{
						// Species index 0 aims at the first new-species button; any other index
						// aims at the second.
						endPosition = traitInfo.SpeciesIndex==0
							? BadgeContainer.NewSpeciesButtons[0].position
							: BadgeContainer.NewSpeciesButtons[1].position;
					}
					else
					{
						// TransformPoint(Vector3.zero) is the badge's world position, and the card
						// aims 39 units below it.
						endPosition = newBadge.GetTransform().TransformPoint(Vector3.zero) - new Vector3(0, 39f, 0);
					}
					
					if (isInRemoteView && !BadgeContainer.IsLocalPlayerContainerAndNotAI())
					{
						Tweener setCardAboveSpecies = cardTransform.DOMove(endPosition + new Vector3(0, 2f, 0), discardedDuration / 4f).SetEase(Ease.InCubic);
						discardedSequence.Append(setCardAboveSpecies);
					}
						
					discardedSequence.Append(cardTransform
						.DOMove(endPosition, discardedDuration / 4f)
						.SetEase(Ease.InCubic));
					
					if (!isInRemoteView)
					{
						Vector3 rotation = new Vector3(0, 720, cardTransform.eulerAngles.z);
						Tweener rotateAndShrink = cardTransform.DOLocalRotate(rotation, discardedDuration / 4f, RotateMode.FastBeyond360).SetEase(Ease.InCubic);
						Tweener shrinkCard = cardTransform.DOScale(cardTransform.localScale / 4f, discardedDuration / 2f).SetEase(Ease.InCubic);

						discardedSequence.Join(shrinkCard);
						discardedSequence.Join(rotateAndShrink);
					}
					
					// The card leaves the container at once while its tween plays, and it goes
					// back to the card pool when the tween completes.
					cardContainer.RemoveCard(traitInfo.DiscardedCard, false);
					
					if (isInRemoteView && !BadgeContainer.IsLocalPlayerContainerAndNotAI())
					{
						discardedSequence.AppendInterval(0.5f / speed);
					}
					
					discardedSequence.OnComplete(() =>
					{
						cardContainer.CardPool.AddNewCardToPool(cardUI);
					});

					// The discard tween is nested in seq only in this branch. Otherwise it is left
					// standalone, so seq's OnComplete does not wait for it.
					if (isInRemoteView && !BadgeContainer.IsLocalPlayerContainerAndNotAI())
					{
						seq.Append(discardedSequence);
					}
				}
			}
			
			seq.Append(newBadge.GetTransform().DOLocalMove(newPos, dropDuration));

			seq.OnComplete(() =>
			{
				OnComplete();
			});
			
			// Non-local containers do not animate the card and remove it with the true flag
			// instead.
			if (traitInfo.DiscardedCard != null && !newBadge.BadgeContainer.IsLocalPlayerContainer() && !isInRemoteView)
			{
				CardContainer cardCon = EvoManager.Instance.PlaySpaceController.CardContainers[traitInfo.PlayerIndex];
				cardCon.RemoveCard(traitInfo.DiscardedCard, true);                    
			}
		}
		#endregion

		#region Extinction Animation
		public void StoreExtinctionInfo(SpeciesExtinctionInfo info)
		{
			_speciesExtinctionInfo.Enqueue(info);
		}
		
		/// <summary>
		/// Dequeues the info itself, shows the population gem dropping, and after 1 s (divided by
		/// speed) passes the same info to PlayExtinctionAnimation, so the queue is not dequeued
		/// twice.
		/// </summary>
		public void PlayExtinctionByStarvation(float speedMultiplier)
		{
			Sequence seq = DOTween.Sequence();
			
			SpeciesExtinctionInfo info = _speciesExtinctionInfo.Dequeue();
			PSSpecies species = BadgeContainer.GetItem(info.Species);

			species.SpeciesAnimator.StoreStatChangeAnimationInfo(
				TraitPlayAnimationData.GetTraitPlayAnimationData(
					info.Player, info.Species, null, species.GetTotalPopulation(), SpeciesStatChangeType.Extinction ), false);
			
			species.SpeciesGlow.ShowSpeciesStatChangeGemFX(false, species.GetTotalPopulation(), false, speedMultiplier);
			species.SpeciesAnimator.AnimateChangePopulation(speedMultiplier);
			seq.AppendInterval(1.0f / speedMultiplier);
			seq.AppendCallback(() =>
			{
				PlayExtinctionAnimation(speedMultiplier, info);
			});
		}
		
		public void PlayExtinctionAnimation(float speedMultiplier, SpeciesExtinctionInfo extinctionInfo = null)
		{
			Sequence seq = DOTween.Sequence();
			
			// A direct call takes the next queued item; the starvation path supplies its own.
			SpeciesExtinctionInfo info = extinctionInfo == null ? _speciesExtinctionInfo.Dequeue() : extinctionInfo;
			
			if (info.ExtinctionType == ExtinctionType.Carnivore)
			{
				// Carnivore extinctions run 1.25× faster, so at speed 1 the 3.5 s extinction takes
				// 2.8 s.
				speedMultiplier *= 1.25f;
			}
			

			PSSpecies species = BadgeContainer.GetItem(info.Species);
			// Undo removes the badge at once without animation. Both paths still wait
			// RESET_POSITION_DURATION before OnComplete, so undo ends after 0.1 s and the others
			// after 3.6 s at speed 1.
			if (info.ExtinctionType != ExtinctionType.Undo)
			{
				species.SpeciesAnimator.ObjectAnimator.enabled = true;
				species.SpeciesAnimator.ClawsAnimator.enabled = true;
				
				DisableHoverStatesOnTraits(species);
				species.SpeciesGlow.UpdateCarnivoreFX(GlowState.None);
				species.SpeciesAnimator.OnExtinction();
				species.SpeciesAnimator.PlayExtinctionAnimation(speedMultiplier);
				
				seq.AppendInterval(EXTINCTION_DURATION / speedMultiplier);
				seq.AppendCallback(() =>
				{
					OnExtinctionComplete(species, speedMultiplier);
				});
			}
			else
			{
				OnExtinctionComplete(species, speedMultiplier);
			}

			seq.AppendInterval(RESET_POSITION_DURATION / speedMultiplier);
			seq.AppendCallback(() =>
			{
				OnComplete();
			});
		}

		private void DisableHoverStatesOnTraits(PSSpecies species)
		{
			for (int i = 0; i < species.Traits.Length; i++)
			{
				species.Traits[i].DisableHoverState();
			}
		}
		
		/// <summary>
		/// The badge is removed before ResetPositions, so Count already reflects the smaller row
		/// when the remaining badges are repositioned.
		/// </summary>
		private void OnExtinctionComplete(PSSpecies species, float speedMultiplier)
		{
			species.SpeciesAnimator.ObjectAnimator.enabled = false;
			BadgeContainer.RemoveItem(species);
			BadgeContainer.BadgePool.AddSpeciesToPool(species);
			BadgeContainer.ResetPositions(BadgeContainer.Count, BadgeContainer.Count, -1, speedMultiplier);
		}

		#endregion
		
		#region SFX
		
		/// <summary>
		/// Plays once per collected pip, and only on the local player's container.
		/// </summary>
		private void OnPipCollectedSFX()
		{
			MasterAudio.PlaySoundAndForget(SFX_ROUND_END_COLLECTION);
		}

		#endregion
	}
}
