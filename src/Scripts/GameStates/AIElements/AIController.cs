/*
 * Builds this AI player's module chain from its difficulty and personality, then answers three
 * decisions: which card to play for food, which trait play to make, and which species to feed.
 * Each decision first has the module score the player as a whole, then scores each hand card or
 * hungry species and keeps the best through ShouldReplace. The same TraitPlay and FeedPlay objects
 * are reset and returned on every call, so a reference kept by a caller changes on the next call.
 */
using System.Collections.Generic;
using UnityEngine;
using Core;
using Core.API;
using Evo;

namespace AI
{
	public class AIController : IAIController
	{
		/// <summary>
		/// Filled by Feed with the hungry species that can eat; ChooseSpeciesToFeed may remove
		/// entries from it while it recurses.
		/// </summary>
		private List<ISpecies> _unfedSpecies = new List<ISpecies>();
		private TraitPlay _traitPlay = new TraitPlay();
		private FeedPlay _feedPlay = new FeedPlay();
		
		/// <summary>
		/// Expects player to be an AIPlayer, since its Difficulty and Personality are read. The
		/// difficulty module is built first with no parent. Balanced uses it directly. Other
		/// personalities load "AI/&lt;Difficulty&gt;/&lt;Personality&gt;AI" and pass the difficulty
		/// module as their base; for example, Expert with Glutton loads "AI/Expert/GluttonAI".
		/// </summary>
		public AIController(IPlayer player)
		{
			Player = player;
			AIPlayer playerRef = player as AIPlayer;
			AIModule baseAIModule = null;
			switch (playerRef.Difficulty) {
				case AIDifficulty.Beginner:
					baseAIModule = AIModule.InstantiateModule("AI/Beginner/BeginnerAI");
					baseAIModule.InitalizeAI(null);
					break;
				case AIDifficulty.Intermediate:
					baseAIModule = AIModule.InstantiateModule("AI/Intermediate/IntermediateAI");
					baseAIModule.InitalizeAI(null);
					break;
				case AIDifficulty.Advanced:
					baseAIModule = AIModule.InstantiateModule("AI/Advanced/AdvancedAI");
					baseAIModule.InitalizeAI(null);
					break;
				case AIDifficulty.Expert:
					baseAIModule = AIModule.InstantiateModule("AI/Expert/ExpertAI");
					baseAIModule.InitalizeAI(null);
					break;
			}
			switch (playerRef.Personality) {
				case AIPersonality.Balanced:
					AIModule = baseAIModule;
					break;
				case AIPersonality.Carnivore:
					AIModule = AIModule.InstantiateModule("AI/" + playerRef.Difficulty.ToString() + "/CarnivoreAI");
					AIModule.InitalizeAI(baseAIModule);
					break;
				case AIPersonality.Defender:
					AIModule = AIModule.InstantiateModule("AI/" + playerRef.Difficulty.ToString() + "/DefenderAI");
					AIModule.InitalizeAI(baseAIModule);
					break;
				case AIPersonality.Glutton:
					AIModule = AIModule.InstantiateModule("AI/" + playerRef.Difficulty.ToString() + "/GluttonAI");
					AIModule.InitalizeAI(baseAIModule);
					break;
				case AIPersonality.Proliferator:
					AIModule = AIModule.InstantiateModule("AI/" + playerRef.Difficulty.ToString() + "/ProliferatorAI");
					AIModule.InitalizeAI(baseAIModule);
					break;
				case AIPersonality.Scavenger:
					AIModule = AIModule.InstantiateModule("AI/" + playerRef.Difficulty.ToString() + "/ScavengerAI");
					AIModule.InitalizeAI(baseAIModule);
					break;
			}
			
			// Set on the module actually used, so its scoring reads this player's species and
			// hand.
			AIModule.AIPlayer = player;
		}
		
		public IPlayer Player { get; set; }
		public AIModule AIModule { get; set; }

		/// <summary>
		/// Unlike the constructor, any difficulty other than the first three falls back to the
		/// Expert module. The module is initialized with no base.
		/// </summary>
		public AIModule GetBaseAIModuleForAPersonality(AIDifficulty difficulty)
		{
			AIModule baseAIModule = null;
			switch (difficulty) {
				case AIDifficulty.Beginner:
					baseAIModule = AIModule.InstantiateModule("AI/Beginner/BeginnerAI");
					break;
				case AIDifficulty.Intermediate:
					baseAIModule = AIModule.InstantiateModule("AI/Intermediate/IntermediateAI");
					break;
				case AIDifficulty.Advanced:
					baseAIModule = AIModule.InstantiateModule("AI/Advanced/AdvancedAI");
					break;
				default:
					baseAIModule = AIModule.InstantiateModule("AI/Expert/ExpertAI");
					break;
			}
			baseAIModule.InitalizeAI(null);
			return baseAIModule;
		}
		
		/// <summary>
		/// The hand must not be empty, because the first card is the starting choice. The start
		/// score of -9999 lets the first card replace it unless a card scores lower. The pick is
		/// stored on the module as RoundFoodCard.
		/// </summary>
		public Card ChooseFoodCard()
		{
			AIModule.ScorePlayerForFoodCard();
			Card selectedCard = Player.CardsInHand[0];
			float topScore = -9999;
			for (int i = 0; i < Player.CardsInHand.Count; ++i) {
				AICardScoresheet scoresheet = AIModule.ScoreCardForFoodCard(Player.CardsInHand[i]);
				if (ShouldReplace(scoresheet.FoodCardScore, topScore)) {
					selectedCard = Player.CardsInHand[i];
					topScore = scoresheet.FoodCardScore;
				}
			}
			AIModule.RoundFoodCard = selectedCard;
			return selectedCard;
		}
		
		public TraitPlay PlayTrait()
		{
			// Cards whose scoresheet selects no action are skipped. If every card does, the result
			// keeps the reset state with the first card.
			_traitPlay.ResetTraitPlay();
			_traitPlay.Card = Player.CardsInHand[0];
			float topScore = -9999;
			AIModule.ScorePlayerForTraitPlay();
			for (int i = 0; i < Player.CardsInHand.Count; ++i) {
				Card card = Player.CardsInHand[i];
				AICardScoresheet scoresheet = AIModule.ScoreCardForTraitPlay(card);
				scoresheet.SelectTraitPlayAction();
				if (scoresheet.SelectedAction != TraitPlayOptions.None && ShouldReplace(scoresheet.SelectedScore, topScore)) {
					topScore = scoresheet.SelectedScore;
					_traitPlay.Card = card;
					_traitPlay.Action = scoresheet.SelectedAction;
					_traitPlay.Species = scoresheet.SelectedSpecies;
					// Left only when adding a species with slot 0; for example, AddSpecies with
					// slot 1, or any other action, gives Right.
					_traitPlay.Position = (_traitPlay.Action == TraitPlayOptions.AddSpecies && scoresheet.SelectedTraitSlot == 0) ? SpeciesPosition.Left : SpeciesPosition.Right;
					_traitPlay.TraitSlot = scoresheet.SelectedTraitSlot;
				}
			}
			return _traitPlay;
		}
		
		public FeedPlay Feed()
		{
			_feedPlay.ResetFeedPlay();
			AIModule.ScorePlayerForFeeding();
			_unfedSpecies.Clear();
			Player.GetAllHungrySpeciesWithAvailableFood(_unfedSpecies);
			ChooseSpeciesToFeed();
			// A carnivore takes its discard count from its scoresheet. Any other species with
			// Intelligence discards one card, and only when the watering hole has no food and the
			// hand is not empty.
			if (_feedPlay.Species != null && _feedPlay.Species.HasTrait("Intelligence")) {
				int intelligence = 0;
				if (_feedPlay.Species.HasTrait("Carnivore")) {
					intelligence = AIModule.GetSpeciesScoresheet(_feedPlay.Species).SelectedIntelligence;
				} else if (EvoManager.Instance.EvoAPI.WateringHole.GetFood() <= 0 && Player.CardsInHand.Count > 0) {
					intelligence = 1;
				}
				if (intelligence > 0) {
					List<Card> discard = new List<Card>();
					List<float> scores = new List<float>();
					// Insertion sort from high to low score. Because the comparison is strict,
					// equal scores keep hand order: scores 2, 5, 5 give the order second, third,
					// first.
					for (int i = 0; i < Player.CardsInHand.Count; ++i) {
						Card card = Player.CardsInHand[i];
						AICardScoresheet scoresheet = AIModule.ScoreCardForFeedingDiscard(card);
						bool addedCard = false;
						for (int index = 0; index < scores.Count; ++index) {
							if (scores[index] < scoresheet.FeedingDiscardScore) {
								discard.Insert(index, card);
								scores.Insert(index, scoresheet.FeedingDiscardScore);
								addedCard = true;
								break;
							}
						}
						if (!addedCard) {
							discard.Add(card);
							scores.Add(scoresheet.FeedingDiscardScore);
						}
					}
					_feedPlay.Discard = new List<Card>();
					// Takes the top cards; this relies on intelligence not being more than the
					// hand size.
					for (int i = 0; i < intelligence; ++i) {
						_feedPlay.Discard.Add(discard[i]);
					}
				}
			}
			return _feedPlay;
		}

		/// <summary>
		/// Picks the species with the highest feeding score. Carnivore prey and carnivoreScore are
		/// refreshed only when a carnivore takes the lead.
		/// </summary>
		private void ChooseSpeciesToFeed()
		{
			float topScore = -9999;
			float carnivoreScore = -9999;
			int speciesIndex = -1;
			_feedPlay.Species = null;
			for (int i = 0; i < _unfedSpecies.Count; ++i) {
				ISpecies species = _unfedSpecies[i];
				AISpeciesScoresheet scoresheet = AIModule.GetSpeciesScoresheet(species);
				if (ShouldReplace(scoresheet.FeedingScore, topScore)) {
					topScore = scoresheet.FeedingScore;
					speciesIndex = i;
					_feedPlay.Species = species;
					if (species.HasTrait("Carnivore")) {
						scoresheet.SelectPreyForFeeding();
						carnivoreScore = scoresheet.SelectedScore;
						_feedPlay.TargetSpecies = scoresheet.SelectedPrey;
						_feedPlay.TargetPlayer = EvoManager.Instance.EvoAPI.GetPlayerWithSpecies(scoresheet.SelectedPrey);
					} else {
						_feedPlay.TargetSpecies = null;
						_feedPlay.TargetPlayer = null;
					}
				}
			}
			// A carnivore with FatTissue that is not hungry and has only negative-scoring prey is
			// dropped. The turn is skipped when the player is allowed to skip. Otherwise it is
			// removed and the choice is rerun; this ends because the list shrinks, and an empty
			// list leaves Species null.
			if (_feedPlay.Species != null && _feedPlay.Species.HasTrait("Carnivore") && _feedPlay.Species.HasTrait("FatTissue") && carnivoreScore < 0 && !_feedPlay.Species.IsHungry()) {
				if (Player.CanSkipFeedingTurn()) {
					_feedPlay.Species = null;
					_feedPlay.TargetSpecies = null;
					_feedPlay.TargetPlayer = null;
				} else {
					_unfedSpecies.RemoveAt(speciesIndex);
					ChooseSpeciesToFeed();
				}
			}
		}
		
		/// <summary>
		/// A higher score always wins. An equal score wins when Random.value is above 0.5. The
		/// tie-break is not uniform: with three equal scores the first is always taken, so the
		/// third ends up chosen half the time and the other two a quarter each.
		/// </summary>
		public static bool ShouldReplace(float newScore, float originalScore)
		{
			return newScore > originalScore || (newScore == originalScore && Random.value > 0.5f);
		}
	}
}
