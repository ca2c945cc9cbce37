using System.Collections.Generic;
using Core;
using Core.API;
using Evo;
using UI;
using UnityEngine;

namespace AI
{
	/**
	 * A script which executes actions in a specific sequence.
	 * In this case, it is used for tutorials.
	 */
	public class SequenceAIController : IAIController
	{
		public IPlayer Player { get; set; }
		public AIModule AIModule { get; set; }
		public int TutorialToPlay { get; set; }

		/// <summary>
		/// These values are matched against TutorialToPlay. Any other value plays the scored AI in
		/// ChooseFoodCard and Feed, and passes in PlayTrait.
		/// </summary>
		private const int SEQUENCE_FEEDING = 1;
		private const int SEQUENCE_GAMEPLAY = 2;
		private const int SEQUENCE_CARNIVORE = 3;
		private const int SEQUENCE_FAT_TISSUE = 8;
		private const int SEQUENCE_INTELLIGENCE = 9;
		private const int SEQUENCE_UI = 0;

		public SequenceAIController(IPlayer player, int tutorialToPlay)
		{
			Player = player;
			TutorialToPlay = tutorialToPlay;
			// Scored plays come from this module. It is given the same player, so its scoring
			// reads this controller's hand and species.
			AIModule = AIModule.InstantiateModule("AI/Beginner/BeginnerAI");
			AIModule.InitalizeAI(null);
			AIModule.AIPlayer = player;
		}

		private List<ISpecies> _unfedSpecies = new List<ISpecies>();
		/// <summary>
		/// These play objects are reused and returned on every call, so a caller's reference is
		/// overwritten by the next call.
		/// </summary>
		private TraitPlay _traitPlay = new TraitPlay();
		private FeedPlay _feedPlay = new FeedPlay();
		/// <summary>
		/// One instance is reused for every pass play that does not hand back a card from the hand.
		/// </summary>
		private Card NO_ACTION_CARD = new Card("Ambush", 0);

		public Card ChooseFoodCard()
		{
			// Every scripted tutorial returns the first card in hand, which must not be empty.
			// Only unlisted tutorial values score the hand.
			switch (TutorialToPlay)
			{
				case SEQUENCE_UI:
				case SEQUENCE_FEEDING:
				case SEQUENCE_GAMEPLAY:
				case SEQUENCE_CARNIVORE:
				case SEQUENCE_FAT_TISSUE:
				case SEQUENCE_INTELLIGENCE:
					return Player.CardsInHand[0];
				default:
					AIModule.ResetScoresheets();
					AIModule.ScorePlayerForFoodCard();
					Card selectedCard = Player.CardsInHand[0];
					float selectedCardScore = -9999f;
					for (int i = 0; i < Player.CardsInHand.Count; i++)
					{
						Card card = Player.CardsInHand[i];
						AICardScoresheet cardScoresheet = AIModule.ScoreCardForFoodCard(card);
						if (AIController.ShouldReplace(cardScoresheet.FoodCardScore, selectedCardScore))
						{
							selectedCard = card;
							selectedCardScore = cardScoresheet.FoodCardScore;
						}
					}

					// The module is told which card was chosen, so later scoring this round can
					// take it into account.
					AIModule.RoundFoodCard = selectedCard;

					return selectedCard;
			}
		}

		public TraitPlay PlayTrait()
		{
			_traitPlay.ResetTraitPlay();

			// Check for end of tutorial plays
			ScriptTraitPlay();

			// RemoveTrait is never a scripted move. ScriptTraitPlay sets it only in the gameplay
			// tutorial, outside round 1 and rounds after 2, to hand the turn to scored AI play.
			if (_traitPlay.Action == TraitPlayOptions.RemoveTrait)
			{
				// Reset trait play for pure AI play
				_traitPlay.Action = TraitPlayOptions.None;
				// If no card yields an action, this default card is returned with Action None.
				_traitPlay.Card = Player.CardsInHand[0];

				float selectedScore = -9999f;
				AIModule.ResetScoresheets();
				AIModule.ScorePlayerForTraitPlay();
				for (int i = 0; i < Player.CardsInHand.Count; i++)
				{
					Card card = Player.CardsInHand[i];
					AICardScoresheet cardScoresheet = AIModule.ScoreCardForTraitPlay(card);
					// SelectTraitPlayAction must run before SelectedAction, SelectedScore,
					// SelectedSpecies and SelectedTraitSlot are read.
					cardScoresheet.SelectTraitPlayAction();
					if (cardScoresheet.SelectedAction != TraitPlayOptions.None && AIController.ShouldReplace(cardScoresheet.SelectedScore, selectedScore))
					{
						selectedScore = cardScoresheet.SelectedScore;
						_traitPlay.Card = card;
						_traitPlay.Action = cardScoresheet.SelectedAction;
						_traitPlay.Species = cardScoresheet.SelectedSpecies;
						// A new species goes on the left only when the chosen slot is 0. Every
						// other play uses Right.
						_traitPlay.Position = _traitPlay.Action == TraitPlayOptions.AddSpecies && cardScoresheet.SelectedTraitSlot == 0
							? SpeciesPosition.Left
							: SpeciesPosition.Right;
						_traitPlay.TraitSlot = cardScoresheet.SelectedTraitSlot;
					}
				}
			}

			return _traitPlay;
		}

		private void ScriptTraitPlay()
		{
			int round = EvoManager.Instance.EvoAPI.CurrentRound;
			// Hand size is read once, so every branch tests the hand as it was at the start of
			// this call.
			int handSize = Player.CardsInHand.Count;

			// Evolve aggression tutorial
			if (TutorialToPlay == SEQUENCE_FEEDING)
			{
				// Feeding tutorial: in round 2 it adds a species, and in round 3 it adds a trait
				// and then population. Any other round, or an empty hand, passes.
				if (round == 2 && handSize > 0)
				{
					// Start game with a single herbivore
					_traitPlay.Action = TraitPlayOptions.AddSpecies;
					_traitPlay.Card = Player.CardsInHand[0];
					_traitPlay.Position = SpeciesPosition.Left;
				}
				else if (round == 3 && handSize > 1)
				{
					// Give the herbivore an aggression trait
					_traitPlay.Action = TraitPlayOptions.AddTrait;
					_traitPlay.Card = Player.CardsInHand[0];    // Should be an aggression card
					_traitPlay.Species = Player.AllSpecies[0];
					_traitPlay.TraitSlot = 0;
				}
				else if (round == 3 && handSize > 0)
				{
					// Give the herbivore population
					_traitPlay.Action = TraitPlayOptions.AddPopulation;
					_traitPlay.Card = Player.CardsInHand[0];
					_traitPlay.Species = Player.AllSpecies[0];
				}
				else
				{
					// Play nothing for rest of game - herbivore will go starved and extinct
					_traitPlay.Action = TraitPlayOptions.None;
					_traitPlay.Card = NO_ACTION_CARD;
				}
			}

			// Core Evo tutorial
			else if (TutorialToPlay == SEQUENCE_GAMEPLAY)
			{
				// Branches depend only on hand size, so as the hand shrinks during round 1 they
				// run top to bottom. The last one indexes AllSpecies[1], so it needs the species
				// added at hand size 2.
				if (round == 1)
				{
					if (handSize > 3)
					{
						// Start game with a single herbivore + 3 extra cards
						_traitPlay.Action = TraitPlayOptions.AddTrait;
						_traitPlay.Card = Player.CardsInHand[0];
						_traitPlay.Species = Player.AllSpecies[0];
						_traitPlay.TraitSlot = 0;
					}
					else if (handSize > 2)
					{
						// Give the herbivore population. With forage, at some point, it should have a chance at having two, which expands its diet.
						_traitPlay.Action = TraitPlayOptions.AddPopulation;
						_traitPlay.Card = Player.CardsInHand[0];
						_traitPlay.Species = Player.AllSpecies[0];
					}
					else if (handSize > 1)
					{
						// Add a second herbivore to generate forage trait AI recognises she has forage
						_traitPlay.Action = TraitPlayOptions.AddSpecies;
						_traitPlay.Card = Player.CardsInHand[0];
						_traitPlay.Position = SpeciesPosition.Right;
					}
					else
					{
						// Give the 2nd herbivore population. With forage, should trigger AI adding Forage to this species
						_traitPlay.Action = TraitPlayOptions.AddPopulation;
						_traitPlay.Card = Player.CardsInHand[0];
						_traitPlay.Species = Player.AllSpecies[1];
					}
				}
				else if (round > 2)
				{
					bool selectedAction = false;
					int maxPopulation = 0;
					// Each species is checked in order for Foraging, then population below 2, then
					// CoOperation. The first species that needs any of these ends the loop.
					// maxPopulation counts only species checked in full before that point.
					for (int i = 0; i < Player.AllSpecies.Count; i++)
					{
						if (!Player.AllSpecies[i].HasTrait("Foraging") && AIModule.AIPlayer.HasCardWithType("Foraging"))
						{
							// Give everyone foraging if we can.
							selectedAction = true;
							_traitPlay.Action = TraitPlayOptions.AddTrait;
							for (int j = 0; j < Player.CardsInHand.Count; j++)
							{
								if (Player.CardsInHand[j].CardType.Equals("Foraging"))
								{
									_traitPlay.Card = Player.CardsInHand[j];
									break;
								}
							}

							_traitPlay.Species = Player.AllSpecies[i];
							// Using the current trait count as the slot appends the new trait
							// after the existing ones.
							_traitPlay.TraitSlot = Player.AllSpecies[i].GetTotalTraits();
							break;
						}

						if (Player.AllSpecies[i].Population < 2)
						{
							// After foraging, ensure every species has pop 2, then free slot go wild!
							selectedAction = true;
							_traitPlay.Action = TraitPlayOptions.AddPopulation;
							_traitPlay.Card = Player.CardsInHand[0];
							_traitPlay.Species = Player.AllSpecies[i];
							break;
						}

						if (!Player.AllSpecies[i].HasTrait("CoOperation") && AIModule.AIPlayer.HasCardWithType("CoOperation"))
						{
							// Give everyone co-op if we can, once everyone has forage, and pop 2
							selectedAction = true;
							_traitPlay.Action = TraitPlayOptions.AddTrait;
							for (int j = 0; j < Player.CardsInHand.Count; j++)
							{
								if (Player.CardsInHand[j].CardType.Equals("CoOperation"))
								{
									_traitPlay.Card = Player.CardsInHand[j];
									break;
								}
							}

							_traitPlay.Species = Player.AllSpecies[i];
							_traitPlay.TraitSlot = Player.AllSpecies[i].GetTotalTraits();
							break;
						}

						if (maxPopulation < Player.AllSpecies[i].Population)
						{
							maxPopulation = Player.AllSpecies[i].Population;
						}
					}

					if (!selectedAction)
					{
						if (Player.AllSpecies.Count < 3)
						{
							selectedAction = true;
							// Other than forage comptence + co-op first addition.
							// Second species right will behave like right for quite a while.
							// This doesn't significantly impact the AI's parity with forage, and gets even values for co-op.
							_traitPlay.Action = TraitPlayOptions.AddSpecies;
							_traitPlay.Card = Player.CardsInHand[0];
							_traitPlay.Position = SpeciesPosition.Right;
						}
						else
						{
							// Odd maxima are rounded up to an even target. A maximum of 3 becomes
							// 4, so every species below 4 gets population.
							if (maxPopulation % 2 == 1)
							{
								maxPopulation += 1;
							}

							for (int i = 0; i < Player.AllSpecies.Count; i++)
							{
								// Second run should fill out resilient, with a wall for a few rounds near the end.
								// Never really holds more pop in most instances than this.
								if (Player.AllSpecies[i].Population < maxPopulation)
								{
									selectedAction = true;
									_traitPlay.Action = TraitPlayOptions.AddPopulation;
									_traitPlay.Card = Player.CardsInHand[0];
									_traitPlay.Species = Player.AllSpecies[i];
									break;
								}
							}

							// Every species is already at the target, including a target of 0, so
							// population goes to the first species.
							if (!selectedAction)
							{
								_traitPlay.Action = TraitPlayOptions.AddPopulation;
								_traitPlay.Card = Player.CardsInHand[0];
								_traitPlay.Species = Player.AllSpecies[0];
							}
						}
					}
				}
				else
				{
					// Pass for all other rounds
					_traitPlay.Action = TraitPlayOptions.RemoveTrait;
					_traitPlay.Card = NO_ACTION_CARD;
				}
			}
			// Carnivore tutorial
			else if (TutorialToPlay == SEQUENCE_CARNIVORE)
			{
				if (round == 1)
				{
					// Carnivore tutorial, round 1: with three or more cards it adds a trait.
					// Otherwise it adds population to the first species.
					if (handSize > 2)
					{
						// Start game with a single herbivore + 3 extra cards
						_traitPlay.Action = TraitPlayOptions.AddTrait;
						_traitPlay.Card = Player.CardsInHand[0];
						_traitPlay.Species = Player.AllSpecies[0];
						_traitPlay.TraitSlot = 0;
					}
					else
					{
						// Give the herbivore population. Aggression can be discounted, and isn't important
						_traitPlay.Action = TraitPlayOptions.AddPopulation;
						_traitPlay.Card = Player.CardsInHand[0];
						_traitPlay.Species = Player.AllSpecies[0];
					}
				}
				else if (round == 2)
				{
					if (handSize > 1)
					{
						// Give the herbivore population, Again, Aggression can be ignored. Forage is Ignored here as well.
						_traitPlay.Action = TraitPlayOptions.AddPopulation;
						_traitPlay.Card = Player.CardsInHand[0];
						_traitPlay.Species = Player.AllSpecies[0];
					}
					else
					{
						// 1 card left in hand, pass it good.
						_traitPlay.Action = TraitPlayOptions.None;
						_traitPlay.Card = Player.CardsInHand[0];
					}
				}
				else if (round == 3)
				{
					// With five or more cards it adds a trait, with three or four body size, and
					// with two population. With one card it passes that card.
					if (handSize > 4)
					{
						// If hand is above 5, cards, make a carnivore 
						_traitPlay.Action = TraitPlayOptions.AddTrait;
						_traitPlay.Card = Player.CardsInHand[0];
						_traitPlay.Species = Player.AllSpecies[0];
						_traitPlay.TraitSlot = 0;
					}
					else if (handSize > 2)
					{
						// Other wise, it needs size before anything else, as well as population
						_traitPlay.Action = TraitPlayOptions.AddBodysize;
						_traitPlay.Card = Player.CardsInHand[0];
						_traitPlay.Species = Player.AllSpecies[0];
					}
					else if (handSize > 1)
					{
						// Start the AI down the climb path. 
						_traitPlay.Action = TraitPlayOptions.AddPopulation;
						_traitPlay.Card = Player.CardsInHand[0];
						_traitPlay.Species = Player.AllSpecies[0];
					}
					else
					{
						// Just pass outside of this scenario
						_traitPlay.Action = TraitPlayOptions.None;
						_traitPlay.Card = Player.CardsInHand[0];
					}
				}
				else if (round == 4)
				{
					// Round 4 - Nurish herbivores and size up the carnivore.
					if (Player.AllSpecies.Count < 3)
					{
						// If we only have a single species at worst, play a second species.
						_traitPlay.Action = TraitPlayOptions.AddSpecies;
						_traitPlay.Card = Player.CardsInHand[0];
						_traitPlay.Position = SpeciesPosition.Right;
					}
					else
					{
						// Find a species with poor bodysize
						for (int i = 0; i < Player.AllSpecies.Count; i++)
						{
							if (Player.AllSpecies[i].BodySize == 1)
							{
								_traitPlay.Action = TraitPlayOptions.AddBodysize;
								_traitPlay.Card = Player.CardsInHand[0];
								_traitPlay.Species = Player.AllSpecies[i];
								break;
							}
						}

						// The loop above sets only AddBodysize, so any other action means no
						// species has body size 1.
						if (_traitPlay.Action != TraitPlayOptions.AddBodysize)
						{
							// If we can't find a poor bodysize species, add population to our starting species.
							_traitPlay.Action = TraitPlayOptions.AddPopulation;
							_traitPlay.Card = Player.CardsInHand[0];
							_traitPlay.Species = Player.AllSpecies[0];
						}
					}
				}
				else if (round > 4)
				{
					// round - Fall 2 rounds into grass eating and fall back to carnivore last run.	
					bool hasCarnivore = false;
					// The loop does not break, so the last carnivore with body size below 3 is the
					// one sized up. hasCarnivore covers all species.
					for (int i = 0; i < Player.AllSpecies.Count; i++)
					{
						hasCarnivore = hasCarnivore || Player.AllSpecies[i].HasTrait("Carnivore");

						if (Player.AllSpecies[i].HasTrait("Carnivore") && Player.AllSpecies[i].BodySize < 3)
						{
							// We find a carnivore, and size it up.
							_traitPlay.Action = TraitPlayOptions.AddBodysize;
							_traitPlay.Card = Player.CardsInHand[0];
							_traitPlay.Species = Player.AllSpecies[i];
						}
					}

					if (!hasCarnivore)
					{
						// We need to restart a carnivore line.
						_traitPlay.Action = TraitPlayOptions.AddTrait;
						// If no Carnivore card is in hand, Card keeps whatever ResetTraitPlay left
						// in it.
						for (int j = 0; j < Player.CardsInHand.Count; j++)
						{
							if (Player.CardsInHand[j].CardType.Equals("Carnivore"))
							{
								_traitPlay.Card = Player.CardsInHand[j];
								break;
							}
						}

						_traitPlay.Species = Player.AllSpecies[0];
						_traitPlay.TraitSlot = Player.AllSpecies[0].GetTotalTraits();
					}
					else if (_traitPlay.Action != TraitPlayOptions.AddBodysize)
					{
						// We don't find one beyond it having poor body size.
						// Find time for a species to learn a climb trait and a second species
						if (Player.AllSpecies.Count < 2)
						{
							// Find time for a species to learn a climb trait and a second species
							_traitPlay.Action = TraitPlayOptions.AddSpecies;
							_traitPlay.Card = Player.CardsInHand[0];
							_traitPlay.Position = SpeciesPosition.Right;
						}
						else
						{
							// Climbing Migration is preferred, but climb/size on carnivore is acceptable
							for (int i = 0; i < Player.AllSpecies.Count; i++)
							{
								// Within each species, body size 1 is checked before Climbing. The
								// first species that matches either ends the loop.
								if (Player.AllSpecies[i].BodySize == 1)
								{
									// Bodysize up the low bodysize carnivore as a priority (Round 5 should trigger a climb trait)
									_traitPlay.Action = TraitPlayOptions.AddBodysize;
									_traitPlay.Card = Player.CardsInHand[0];
									_traitPlay.Species = Player.AllSpecies[i];
									break;
								}

								if (!Player.AllSpecies[i].HasTrait("Carnivore") && !Player.AllSpecies[i].HasTrait("Climbing") &&
								    AIModule.AIPlayer.HasCardWithType("Climbing"))
								{
									_traitPlay.Action = TraitPlayOptions.AddTrait;
									for (int j = 0; j < Player.CardsInHand.Count; j++)
									{
										if (Player.CardsInHand[j].CardType.Equals("Climbing"))
										{
											_traitPlay.Card = Player.CardsInHand[j];
											break;
										}
									}

									_traitPlay.Species = Player.AllSpecies[i];
									_traitPlay.TraitSlot = Player.AllSpecies[i].GetTotalTraits();
									break;
								}
							}

							if (_traitPlay.Action != TraitPlayOptions.AddBodysize && _traitPlay.Action != TraitPlayOptions.AddTrait)
							{
								// If we don't fine any poor bodysize carnivores, or climbing cards (after the 5th round), 
								// let this alpha grow (slightly) larger
								for (int i = 0; i < Player.AllSpecies.Count; i++)
								{
									// Population is added to the first species below 6.
									if (Player.AllSpecies[i].Population < 6)
									{
										_traitPlay.Action = TraitPlayOptions.AddPopulation;
										_traitPlay.Card = Player.CardsInHand[0];
										_traitPlay.Species = Player.AllSpecies[i];
										break;
									}
								}

								// Final blow - Pass because this setup can't support anything
								if (_traitPlay.Action != default(TraitPlayOptions))
								{
									_traitPlay.Action = TraitPlayOptions.None;
									_traitPlay.Card = NO_ACTION_CARD;
								}
							}
						}
					}
				}
			}
			// Fat Tissue Trait Tutorial
			else if (TutorialToPlay == SEQUENCE_FAT_TISSUE)
			{
				if (round == 1)
				{
					// Give the second starting species population. (Ensures larger diet for more forage). Other traits don't rly matter
					_traitPlay.Action = TraitPlayOptions.AddPopulation;
					_traitPlay.Card = Player.CardsInHand[0];
					_traitPlay.Species = Player.AllSpecies[1];
				}
				else if (round == 2)
				{
					// Traits are added to the first species until it has both Carnivore and
					// PackHunting. Then it gets population up to 3, and after that population goes
					// to the second species. Rounds after 2 leave the reset play unchanged.
					if (!Player.AllSpecies[0].HasTrait("Carnivore") || !Player.AllSpecies[0].HasTrait("PackHunting"))
					{
						// Give the species carnilavore/pack hunting, pretty much the only way for AI to eat meat in this scenario.
						_traitPlay.Action = TraitPlayOptions.AddTrait;
						_traitPlay.Card = Player.CardsInHand[0];
						_traitPlay.Species = Player.AllSpecies[0];
						_traitPlay.TraitSlot = Player.AllSpecies[0].GetTotalTraits();
					}
					else if (Player.AllSpecies[0].Population < 3)
					{
						// Get zero food. feed herbivore species, and pass (packhunt)
						_traitPlay.Action = TraitPlayOptions.AddPopulation;
						_traitPlay.Card = Player.CardsInHand[0];
						_traitPlay.Species = Player.AllSpecies[0];
					}
					else
					{
						// Get 1 Food 1 Fat tissue, plus the player draws.
						_traitPlay.Action = TraitPlayOptions.AddPopulation;
						_traitPlay.Card = Player.CardsInHand[0];
						_traitPlay.Species = Player.AllSpecies[1];
					}
				}
			}
			// Intelligence Tutorial
			else if (TutorialToPlay == SEQUENCE_INTELLIGENCE)
			{
				// Intelligence tutorial: each step steps through hand sizes as the hand shrinks,
				// and targets AllSpecies[1] in round 1 and AllSpecies[0] in round 2.
				if (round == 1)
				{
					if (handSize > 3)
					{
						// Give one herbivore species intelligence first
						_traitPlay.Action = TraitPlayOptions.AddTrait;
						_traitPlay.Card = Player.CardsInHand[0];
						_traitPlay.Species = Player.AllSpecies[1];
						_traitPlay.TraitSlot = 0;
					}
					else if (handSize > 2)
					{
						// Back up trait INC TO INT IC!
						_traitPlay.Action = TraitPlayOptions.AddTrait;
						_traitPlay.Card = Player.CardsInHand[0];
						_traitPlay.Species = Player.AllSpecies[1];
						_traitPlay.TraitSlot = 1;
					}
					else if (handSize > 1)
					{
						//	2nd step of two step strategy to begin carnivore tree, spend bodysize card.
						// Likeley to have INC in hand.
						_traitPlay.Action = TraitPlayOptions.AddBodysize;
						_traitPlay.Card = Player.CardsInHand[0];
						_traitPlay.Species = Player.AllSpecies[1];
					}
					else
					{
						// Can't finish all three setup steps. Pass in outlier scenario.
						_traitPlay.Action = TraitPlayOptions.None;
						_traitPlay.Card = NO_ACTION_CARD;
					}
				}
				else if (round == 2)
				{
					// Continue evolution - With two traits, and poor bodysize, we need to bodysize up carnivore, or replace an incredibly generous forage.
					if (handSize > 4)
					{
						// Likely scenario will have CNI IN
						// Replace CN with IC, either is acceptable here, CNIIC also acceptable.
						_traitPlay.Action = TraitPlayOptions.ReplaceTrait;
						_traitPlay.Card = Player.CardsInHand[0];
						_traitPlay.Species = Player.AllSpecies[0];
						_traitPlay.TraitSlot = 0;
					}
					else if (handSize > 3)
					{
						// Likely to have INCI
						// Start to expand diet, and prepare for pack hunting
						_traitPlay.Action = TraitPlayOptions.AddSpecies;
						_traitPlay.Card = Player.CardsInHand[0];
						_traitPlay.Position = SpeciesPosition.Left;
					}
					else if (handSize > 2)
					{
						// Likely to feature ICN
						// Give carnivore trait as first preference. Could have herbivore and point this way.
						_traitPlay.Action = TraitPlayOptions.AddTrait;
						_traitPlay.Card = Player.CardsInHand[0];
						_traitPlay.Species = Player.AllSpecies[0];
						_traitPlay.TraitSlot = 0;
					}
					else if (handSize > 1)
					{
						// IC
						// PH, CNIC, PHC, BIC, PIC, BCI all work here
						_traitPlay.Action = TraitPlayOptions.AddTrait;
						_traitPlay.Card = Player.CardsInHand[0];
						_traitPlay.Species = Player.AllSpecies[0];
						_traitPlay.TraitSlot = 1;
					}
					else if (handSize > 0)
					{
						// I
						// USE forage for pop, any card will satisfy AI at this point.
						_traitPlay.Action = TraitPlayOptions.AddPopulation;
						_traitPlay.Card = Player.CardsInHand[0];
						_traitPlay.Species = Player.AllSpecies[1];
					}
				}
			}
			// UI Tutorial
			else if (TutorialToPlay == SEQUENCE_UI)
			{
				// The UI tutorial ignores the round. Each call picks its move from hand size
				// alone.
				if (handSize > 2)
				{
					_traitPlay.Action = TraitPlayOptions.AddTrait;
					_traitPlay.Card = Player.CardsInHand[0];
					_traitPlay.Species = Player.AllSpecies[0];
					_traitPlay.TraitSlot = 0;
				}
				else if (handSize > 1)
				{
					_traitPlay.Action = TraitPlayOptions.AddTrait;
					_traitPlay.Card = Player.CardsInHand[0];
					_traitPlay.Species = Player.AllSpecies[0];
					_traitPlay.TraitSlot = 1;
				}
				else if (handSize > 0)
				{
					_traitPlay.Action = TraitPlayOptions.AddSpecies;
					_traitPlay.Card = Player.CardsInHand[0];
					_traitPlay.Position = SpeciesPosition.Right;
				}
			}
			else
			{
				// Create solid outcomes for negative cases so we don't have to have Else cases for everything below.
				// Pass
				_traitPlay.Action = TraitPlayOptions.None;
				_traitPlay.Card = NO_ACTION_CARD;
			}
		}

		public FeedPlay Feed()
		{
			_feedPlay.ResetFeedPlay();

			// Only the UI, feeding and gameplay tutorials feed by rule. Carnivore, fat tissue and
			// intelligence use the scored branch below.
			switch (TutorialToPlay)
			{
				case SEQUENCE_UI:
				case SEQUENCE_FEEDING:
				case SEQUENCE_GAMEPLAY:
					for (int i = 0; i < Player.AllSpecies.Count; i++)
					{
						ISpecies species = Player.AllSpecies[i];
						// First preference is a hungry species with no food on its population. The
						// second pass takes any hungry species. If none is hungry, Species keeps
						// whatever ResetFeedPlay left.
						if (species.IsHungry() && species.GetFoodOnPopulation() <= 0)
						{
							_feedPlay.Species = species;
							break;
						}
					}

					if (_feedPlay.Species == null)
					{
						// Feed the first hungry species we have
						for (int i = 0; i < Player.AllSpecies.Count; i++)
						{
							ISpecies species = Player.AllSpecies[i];
							if (species.IsHungry())
							{
								_feedPlay.Species = species;
								break;
							}
						}
					}
					break;
				default:
					AIModule.ResetScoresheets();
					AIModule.ScorePlayerForFeeding();
					// The list is reused between calls, so it must be cleared before it is
					// refilled.
					_unfedSpecies.Clear();
					Player.GetAllHungrySpeciesWithAvailableFood(_unfedSpecies);
					float highestScore = -9999f;
					int selectedIntelligence = 0;
					for (int i = 0; i < _unfedSpecies.Count; i++)
					{
						ISpecies species = _unfedSpecies[i];
						AISpeciesScoresheet speciesSheet = AIModule.GetSpeciesScoresheet(species);
						if (AIController.ShouldReplace(speciesSheet.FeedingScore, highestScore))
						{
							highestScore = speciesSheet.FeedingScore;
							_feedPlay.Species = species;
							// Prey and intelligence are recorded only for a carnivore. Choosing a
							// herbivore clears them, so a carnivore's target from earlier in the
							// loop cannot stay attached.
							if (species.HasTrait("Carnivore"))
							{
								speciesSheet.SelectPreyForFeeding();
								_feedPlay.TargetSpecies = speciesSheet.SelectedPrey;
								_feedPlay.TargetPlayer = EvoManager.Instance.EvoAPI.GetPlayerWithSpecies(speciesSheet.SelectedPrey);
								selectedIntelligence = speciesSheet.SelectedIntelligence;
							}
							else
							{
								_feedPlay.TargetSpecies = null;
								_feedPlay.TargetPlayer = null;
								selectedIntelligence = 0;
							}
						}
					}

					if (_feedPlay.Species != null && _feedPlay.Species.HasTrait("Intelligence"))
					{
						// A special play is made for a carnivore that chose intelligence, or for
						// any intelligent species when the watering hole is empty and the hand is
						// not.
						if ((_feedPlay.Species.HasTrait("Carnivore") && selectedIntelligence > 0) ||
						    (EvoManager.Instance.EvoAPI.WateringHole.GetFood() <= 0 && Player.CardsInHand.Count > 0))
						{
							// Setup special feeding play
							// For carnivores, intelligence tells us how much food we need right now, so that is determined above.
							// For herbivores, one card is discarded.
							selectedIntelligence = _feedPlay.Species.HasTrait("Carnivore") ? selectedIntelligence : 1;
							List<Card> bestCards = new List<Card>();
							List<float> bestScores = new List<float>();
							for (int i = 0; i < Player.CardsInHand.Count; i++)
							{
								Card card = Player.CardsInHand[i];
								AICardScoresheet cardScoresheet = AIModule.ScoreCardForFeedingDiscard(card);

								bool inserted = false;
								// This is an insertion sort by descending discard score. Scores 2,
								// 5, 3 give the order 5, 3, 2. A tie inserts after existing equal
								// scores, so earlier cards keep precedence.
								for (int j = 0; j < bestScores.Count; j++)
								{
									if (bestScores[j] < cardScoresheet.FeedingDiscardScore)
									{
										bestCards.Insert(j, card);
										bestScores.Insert(j, cardScoresheet.FeedingDiscardScore);
										inserted = true;
										break;
									}
								}

								if (!inserted)
								{
									bestCards.Add(card);
									bestScores.Add(cardScoresheet.FeedingDiscardScore);
								}
							}

							_feedPlay.Discard = new List<Card>();
							// The top selectedIntelligence cards are discarded. That count must
							// not exceed the hand size, or bestCards[i] throws.
							for (int i = 0; i < selectedIntelligence; i++)
							{
								_feedPlay.Discard.Add(bestCards[i]);
							}
						}
					}
					break;
			}

			return _feedPlay;
		}
	}
}
