/*
 * Drives locally hosted AI players in response to game events. At game start each AI player gets a
 * controller: a SequenceAIController for the Sequence personality, built with an index from the
 * sequence manager, and otherwise an AIController. Each turn event queues the player. UpdateAI
 * then acts for the queue head one step per call. In the Simulation_No_PlaySpace format,
 * UpdateAIForSimulation runs straight from the event and plays a whole trait turn in one loop.
 * Both methods check the controller's feeding choice and throw on one that breaks the rules. The
 * constructor subscribes to events, and DisableEvents removes them.
 */
using System;
using System.Collections.Generic;
using Core;
using Core.API;
using Evo;

namespace AI
{
	public class AIProdInterface 
	{
		/// <summary>
		/// With the check in UpdateAI, a trait turn ends after at most 12 plays. The counter rises
		/// from 0 to 11 over the first 11 plays, and the 12th play fails the ≤ 10 test.
		/// </summary>
		private const int MAX_TRAIT_ITERATIONS = 10;

		/// <summary>
		/// Trait plays in the current UpdateAI trait turn. It is reset to 0 whenever that turn ends
		/// there.
		/// </summary>
		private int _numIterations;
		/// <summary>
		/// Reused buffer, cleared before each fill.
		/// </summary>
		private List<ISpecies> _unfedSpecies = new List<ISpecies>();
		private Queue<AIPlayer> _turnQueue = new Queue<AIPlayer>();

		/// <summary>
		/// Subscribing here requires EvoManager.Instance and its EvoAPI to exist when this object
		/// is built.
		/// </summary>
		public AIProdInterface()
		{
			RegisterEvents ();
		}

		public void RegisterEvents()
		{
			EvoManager.Instance.EvoAPI.onGameStart += OnGameStart;
			EvoManager.Instance.EvoAPI.onPlayerTakeTurn += OnPlayerEvent;
		}

		public void DisableEvents()
		{
			EvoManager.Instance.EvoAPI.onGameStart -= OnGameStart;
			EvoManager.Instance.EvoAPI.onPlayerTakeTurn -= OnPlayerEvent;
		}

		/// <summary>
		/// Controllers are replaced at every game start.
		/// </summary>
		private void OnGameStart()
		{
			for (int i = 0; i < EvoManager.Instance.EvoAPI.Players.Count; i++)
			{
				var player = EvoManager.Instance.EvoAPI.Players [i];

				if (player.PlayerType == PlayerType.AI)
				{
					var aiPlayer = player as AIPlayer;

					if (aiPlayer.Personality == AIPersonality.Sequence)
					{
						// Example: SequenceIndex 3 with SequencePart 2 gives 4. A SequencePart of
						// 1 or less leaves it at 3.
						var sequenceSelected = EvoManager.Instance.PlaySpaceController.SequenceManager.SequenceIndex;
						if (EvoManager.Instance.PlaySpaceController.SequenceManager.SequencePart > 1)
						{
							sequenceSelected += EvoManager.Instance.PlaySpaceController.SequenceManager.SequencePart - 1;
						}

						aiPlayer.Controller = new SequenceAIController(player, sequenceSelected);
					}
					else
					{
						aiPlayer.Controller = new AIController(player);
					}
				}
			}
		}
		
		private void OnPlayerEvent(IPlayer player)
		{
			var aiPlayer = player as AIPlayer;

			if (aiPlayer != null)
			{
				// AI players hosted elsewhere are not queued here.
				if (!aiPlayer.IsHostedLocally)
				{
					return;
				}

				_turnQueue.Enqueue (aiPlayer);

				// In this format the turn is processed inside the event. Otherwise it waits for
				// the next UpdateAI call.
				if (EvoManager.Instance.EvoAPI.GetCurrentGameFormat () == GameFormat.Simulation_No_PlaySpace)
				{
					UpdateAIForSimulation ();
				}
			}
		}

		// Update is called once per frame
		public void UpdateAI ()
		{
			// Only the queue head is handled. During trait play it stays queued across calls, so
			// each call plays at most one trait.
			if (_turnQueue.Count > 0)
			{
				AIPlayer activePlayer = _turnQueue.Peek ();
				// A player who cannot take a turn is dropped from the queue without acting.
				if (!EvoManager.Instance.EvoAPI.CanTakeTurn (activePlayer))
				{
					_turnQueue.Dequeue ();
					return;
				}

				TraitPlay trait = null;
				FeedPlay feed = null;

				switch (EvoManager.Instance.EvoAPI.ActivePhase)
				{
				case Phase.FOOD_CARD:
					{
						// Dequeued before acting, so each queue entry gets exactly one food-card
						// choice.
						_turnQueue.Dequeue ();
						Card foodCard = activePlayer.Controller.ChooseFoodCard ();
						EvoManager.Instance.EvoAPI.DiscardFoodCard (activePlayer, foodCard);

					} break;

				case Phase.TRAIT_PLAY:
					{
						// An empty hand ends the trait turn without asking the controller.
						if (activePlayer.CardsInHand.Count == 0)
						{
							_turnQueue.Dequeue ();
							EvoManager.Instance.EvoAPI.EndTraitsPlayTurn (activePlayer);
							break;
						}

						trait = activePlayer.Controller.PlayTrait ();

						switch (trait.Action)
						{
						case TraitPlayOptions.AddBodysize:
							{
								EvoManager.Instance.EvoAPI.AddBodySize (activePlayer, trait.Species, trait.Card);

							} break;

						case TraitPlayOptions.AddPopulation:
							{
								EvoManager.Instance.EvoAPI.AddPopulation (activePlayer, trait.Species, trait.Card);

							} break;

						case TraitPlayOptions.AddSpecies:
							{
								// At the species cap the card is not played, but the action is not
								// None, so the turn still continues.
								if (activePlayer.AllSpecies.Count < EvoManager.Instance.EvoAPI.MaxSpeciesPerPlayer)
								{
									EvoManager.Instance.EvoAPI.AddSpecies (activePlayer, trait.Position, trait.Card);
								}
							} break;

						case TraitPlayOptions.AddTrait:
							{
								EvoManager.Instance.EvoAPI.AddTrait (activePlayer, trait.Species, trait.Card, trait.TraitSlot, false, false, false, false);

							} break;

						case TraitPlayOptions.ReplaceTrait:
							{
								EvoManager.Instance.EvoAPI.ReplaceTrait (activePlayer, trait.Species, trait.Card, trait.TraitSlot, false);

							} break;
						}

						// The turn goes on while cards remain, the controller chose an action, and
						// the cap allows. A None action or an empty hand ends it and resets the
						// counter.
						if (activePlayer.CardsInHand.Count > 0 && trait.Action != TraitPlayOptions.None && _numIterations <= MAX_TRAIT_ITERATIONS)
						{
							_numIterations++;
						}
						else
						{
							_numIterations = 0;
							_turnQueue.Dequeue ();
							EvoManager.Instance.EvoAPI.EndTraitsPlayTurn (activePlayer);
						}
					} break;

				case Phase.FEEDING:
					{
						_turnQueue.Dequeue ();

						feed = activePlayer.Controller.Feed ();

						_unfedSpecies.Clear ();
						activePlayer.GetAllHungrySpeciesWithAvailableFood (_unfedSpecies);

						// A null species means the controller passes.
						if (feed.Species == null)
						{
							EvoManager.Instance.EvoAPI.SkipFeedingTurn (activePlayer);
						} 
						else
						{
							// The choice must be among the hungry species with available food;
							// otherwise this throws instead of skipping.
							if (!_unfedSpecies.Contains (feed.Species))
							{
								throw new Exception ("Unfeedable species found");
							}

							if (feed.Species.IsCarnivore ())
							{
								// -1 marks an invalid target. A positive score must equal the
								// number of chosen discards, which go through IntelligenceDiscard
								// before the attack.
								int score = EvoManager.Instance.EvoAPI.GetAttackScore (feed.TargetSpecies, feed.Species);

								if (score == -1)
								{
									throw new Exception ("Not valid target");
								}

								if (score > 0)
								{
									if (score != feed.Discard.Count)
									{
										throw new Exception ("Not correct no of cards");
									}
									EvoManager.Instance.EvoAPI.IntelligenceDiscard (feed.Species, feed.Discard);
								}
									
								EvoManager.Instance.EvoAPI.FeedCarnivore (feed.TargetSpecies, feed.Species);
							}
							else if (!feed.Species.IsCarnivore ())
							{
								// For a non-carnivore with Intelligence, discarding takes the
								// place of feeding from the watering hole this turn.
								if (feed.Species.HasTrait ("Intelligence") && feed.Discard.Count > 0)
								{
									EvoManager.Instance.EvoAPI.IntelligenceDiscard (feed.Species, feed.Discard);
								}
								else
								{
									EvoManager.Instance.EvoAPI.FeedFromWateringHole (feed.Species, false);
								}
							}
						}
					} break;
				}
			}
		}

		/// <summary>
		/// Same steps as UpdateAI, but it is called right after enqueueing in simulation. The trait
		/// phase is played out in one call.
		/// </summary>
		public void UpdateAIForSimulation ()
		{
			if (_turnQueue.Count > 0) {

				AIPlayer activePlayer = _turnQueue.Peek ();
				if (!EvoManager.Instance.EvoAPI.CanTakeTurn (activePlayer)) {
					_turnQueue.Dequeue ();
					return;
				}

				TraitPlay trait = null;
				FeedPlay feed = null;

				switch (EvoManager.Instance.EvoAPI.ActivePhase) {
				case Phase.FOOD_CARD:
					{
						_turnQueue.Dequeue ();
						Card foodCard = activePlayer.Controller.ChooseFoodCard ();
						EvoManager.Instance.EvoAPI.DiscardFoodCard (activePlayer, foodCard);

					} break;

				case Phase.TRAIT_PLAY:
					{
						bool played = true;

						// The loop stops only when the hand is empty or the controller returns
						// None. There is no iteration cap, unlike UpdateAI.
						while (activePlayer.CardsInHand.Count > 0 && played) {
							trait = activePlayer.Controller.PlayTrait ();

							switch (trait.Action) {
							case TraitPlayOptions.AddBodysize:
								{
									EvoManager.Instance.EvoAPI.AddBodySize (activePlayer, trait.Species, trait.Card);

								} break;

							case TraitPlayOptions.AddPopulation:
								{
									EvoManager.Instance.EvoAPI.AddPopulation (activePlayer, trait.Species, trait.Card);

								} break;

							case TraitPlayOptions.AddSpecies:
								{
									if (activePlayer.AllSpecies.Count < EvoManager.Instance.EvoAPI.MaxSpeciesPerPlayer) {
										EvoManager.Instance.EvoAPI.AddSpecies (activePlayer, trait.Position, trait.Card);
									}
								} break;

							case TraitPlayOptions.AddTrait:
								{
									EvoManager.Instance.EvoAPI.AddTrait (activePlayer, trait.Species, trait.Card, trait.TraitSlot, false, false, false, false);

								} break;

							case TraitPlayOptions.ReplaceTrait:
								{
									EvoManager.Instance.EvoAPI.ReplaceTrait (activePlayer, trait.Species, trait.Card, trait.TraitSlot, false);

								} break;
							}

									
							if (trait.Action == TraitPlayOptions.None) {
								played = false;
							}
						}

						// Reached after the loop in every case, so the player always leaves the
						// queue and ends the trait turn.
						_turnQueue.Dequeue ();
						EvoManager.Instance.EvoAPI.EndTraitsPlayTurn (activePlayer);

					} break;

				// The feeding checks and exceptions are the same as in UpdateAI.
				case Phase.FEEDING:
					_turnQueue.Dequeue ();

					feed = activePlayer.Controller.Feed ();

					_unfedSpecies.Clear ();
					activePlayer.GetAllHungrySpeciesWithAvailableFood (_unfedSpecies);

					if (feed.Species == null) {             
						EvoManager.Instance.EvoAPI.SkipFeedingTurn (activePlayer);
					} else {
						if (!_unfedSpecies.Contains (feed.Species)) {
							throw new Exception ("Unfeedable species found");
						}

						if (feed.Species.IsCarnivore ()) {
							int score = EvoManager.Instance.EvoAPI.GetAttackScore (feed.TargetSpecies, feed.Species);

							if (score == -1) {
								throw new Exception ("Not valid target");
							}

							if (score > 0)
							{
								if (score != feed.Discard.Count)
								{
									throw new Exception ("Not correct no of cards");
								}
								EvoManager.Instance.EvoAPI.IntelligenceDiscard (feed.Species, feed.Discard);
							}

							EvoManager.Instance.EvoAPI.FeedCarnivore (feed.TargetSpecies, feed.Species);
						} else if (!feed.Species.IsCarnivore ()) {
							if (feed.Species.HasTrait ("Intelligence") && feed.Discard.Count > 0)
							{
								EvoManager.Instance.EvoAPI.IntelligenceDiscard (feed.Species, feed.Discard);
							}
							else
							{
								EvoManager.Instance.EvoAPI.FeedFromWateringHole (feed.Species, false);
							}
						}
					}         
					break;
				}
			}
		}
	}
}
