/*
 * Drives a card game's rules through EvoApi in xUnit tests and checks phases, hands, deck and
 * discard counts, food and scores after each step. Each test calls NewState to build a GameState,
 * optionally edits it or takes named cards with Sp and Take, then calls Start and plays through
 * the API. NewState resets the static controller and deck that Take, Sp and Start read, so it must
 * run first in every test. CardsInPlay sums every card the API can see, so tests can show that no
 * card was lost or duplicated across a turn, a round or a reshuffle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using Core.API;
using Core.EvoScript;
using Evo;
using UnityEngine;
using Xunit;

namespace Evolution.Tests
{
    // The rules driven through EvoApi the way the PlaySpace drives them.
    public class RulesTests
    {
        /// <summary>
        /// Both fields are static and overwritten by each NewState; the helpers always act on
        /// whatever the most recent NewState created.
        /// </summary>
        private static EvoScriptController _controller;
        private static List<CardState> _deck;

        // A game state of LocalPlayers on the standard deck (unshuffled, so hands are known).
        private static GameState NewState(int players, GameFormat format, Phase phase = Phase.GAME_START)
        {
            // Sets the seed on ListExtensions to a fixed value before any deck is built, so runs
            // repeat.
            ListExtensions.RandomSeed = 5;
            _controller = new EvoScriptController();
            EvoManager.Instance.EvoScriptController = _controller;
            // Clears these singleton references so nothing set by an earlier test stays attached
            // to the new controller.
            EvoManager.Instance.PlaySpaceController = null;
            EvoManager.Instance.PlaySpaceBypass = null;
            EvoManager.Instance.AIProdInterface = null;
            // The same list becomes the state's Deck below, so cards Take removes from _deck are
            // also gone from the game's deck.
            _deck = _controller.LoadDeck("deck = standard");
            // Round starts at 1; several tests assert CurrentRound becomes 2 once a round is
            // scored.
            GameState s = new GameState { GameFormat = (int)format, Phase = (int)phase, Round = 1, TotalPlayers = players, Deck = _deck };
            // One null slot per player.
            s.WateringHole = new WateringHoleState { Cards = new List<CardState>(new CardState[players]) };
            // Players start with empty hands and no species; a state edited before Start can fill
            // them.
            s.Players = Enumerable.Range(0, players).Select(i => new PlayerState
            {
                Name = "P" + i, Type = "LocalPlayer", IsLocal = true, Hand = new List<CardState>(), Species = new List<SpeciesState>(),
            }).ToList();
            return s;
        }

        // Starts it as GameController does (SetupGame, statistics, StartGame); the no-op stands for the PlaySpace's handler.
        private static EvoApi Start(GameState s)
        {
            // The starvation test repeats these calls by hand so it can subscribe to an event
            // before StartGame, which may already finish a round.
            _controller.SetupGame(s);
            new EvoStatistics(s).RegisterEvents();
            EvoManager.Instance.EvoAPI.onSetFoodOnPlayerSpecies += p => { };
            _controller.StartGame();
            // Returns the API held by the singleton rather than one built here.
            return EvoManager.Instance.EvoAPI;
        }

        private static CardState Take(string name)
        {
            // First throws if no card of that name is left. Removing it keeps the card from being
            // counted both on a species and in the deck.
            CardState c = _deck.First(x => x.Name == name);
            _deck.Remove(c);
            return c;
        }

        /// <summary>
        /// For example Sp(1, 2, 0, "Horns") gives body size 1, population 2, no food and one Horns
        /// card taken from the deck.
        /// </summary>
        private static SpeciesState Sp(int body, int pop, int food, params string[] traits) =>
            new SpeciesState { BodySize = body, Population = pop, Food = food, Traits = traits.Select(Take).ToList() };

        private static IPlayer Active(EvoApi api) => api.Players[api.ActivePlayer];

        /// <summary>
        /// Each player gives up the first card in hand as its food card; once all have, the phase
        /// moves on to TRAIT_PLAY, as the first test asserts.
        /// </summary>
        private static void PlayFoodCards(EvoApi api) => api.Players.ForEach(p => api.DiscardFoodCard(p, p.CardsInHand[0]));

        /// <summary>
        /// Ends the turn of whoever is active until the phase leaves TRAIT_PLAY.
        /// </summary>
        private static void EndTraitTurns(EvoApi api)
        {
            while (api.ActivePhase == Phase.TRAIT_PLAY) api.EndTraitsPlayTurn(Active(api));
        }

        // Each feeder eats from the watering hole, or skips, until the round ends.
        private static void FinishFeeding(EvoApi api)
        {
            // Stopping when the round number changes keeps the loop from playing into the next
            // round.
            int round = api.CurrentRound;
            while (api.ActivePhase == Phase.FEEDING && api.CurrentRound == round)
            {
                // Only non-carnivores eat here; a player with no such species, or an empty
                // watering hole, skips instead.
                ISpecies hungry = Active(api).AllSpecies.FirstOrDefault(s => !s.IsCarnivore() && s.CanFeed() && api.WateringHole.GetFood() > 0);
                if (hungry != null) api.FeedFromWateringHole(hungry);
                else api.SkipFeedingTurn(Active(api));
            }
        }

        /// <summary>
        /// Counts the deck, the discard pile, every hand, every non-null trait on a species and one
        /// card for each player with a food card down. The standard deck gives 129.
        /// </summary>
        private static int CardsInPlay(EvoApi api) => api.DeckSize + api.DiscardSize
            + api.Players.Sum(p => p.CardsInHand.Count + p.AllSpecies.Sum(s => s.Traits.Count(t => t != null)))
            + api.Players.Count(p => api.GetPlayerFoodCard(p) != null);

        [Fact]
        public void ARoundIsDealtFoodCardsArePlayedAndRevealedIntoTheWateringHole()
        {
            // Three players on the unshuffled standard deck, started from GAME_START.
            EvoApi api = Start(NewState(3, GameFormat.Simulation));
            Assert.Equal(Phase.FOOD_CARD, api.ActivePhase);
            Assert.All(api.Players, p => Assert.Equal(4, p.CardsInHand.Count));
            // Each of the 3 players is dealt 4 cards, so 12 leave the deck.
            Assert.Equal(129 - 12, api.DeckSize);
            // A player may not play a card from another player's hand.
            Assert.Throws<Exception>(() => api.DiscardFoodCard(api.Players[0], api.Players[1].CardsInHand[0]));

            List<Card> food = api.Players.Select(p => p.CardsInHand.Last()).ToList();
            for (int i = 0; i < 3; i++) api.DiscardFoodCard(api.Players[i], food[i]);
            Assert.Equal(Phase.TRAIT_PLAY, api.ActivePhase);
            Assert.All(api.Players, p => Assert.Equal(3, p.CardsInHand.Count));

            EndTraitTurns(api);
            Assert.Equal(Phase.FEEDING, api.ActivePhase);
            // The hole holds the sum of the revealed food values, floored at zero.
            Assert.Equal(Math.Max(0, food.Sum(c => c.FoodValue)), api.WateringHole.GetFood());
            // The three revealed food cards are discarded.
            Assert.Equal(3, api.DiscardSize);
            Assert.Equal(129, CardsInPlay(api));
        }

        [Fact]
        public void TraitPlaysAddReplaceGrowUndoAndEndTheTurn()
        {
            GameState s = NewState(2, GameFormat.Simulation);
            // With 5 starting cards, each hand has 4 left after its food card is played.
            s.StartingCards = 5;
            EvoApi api = Start(s);
            PlayFoodCards(api);
            IPlayer me = Active(api), other = api.Players[1 - api.ActivePlayer];
            ISpecies sp = me.AllSpecies[0];
            List<Card> hand = me.CardsInHand.ToList();

            api.AddTrait(me, sp, hand[0], 0);
            Assert.Same(hand[0], sp.Traits[0]);
            // ReplaceTrait returns the card it took off the species.
            Assert.Equal(api.ReplaceTrait(me, sp, hand[1], 0), hand[0]);
            Assert.Same(hand[1], sp.Traits[0]);
            Assert.Equal(2, me.CardsInHand.Count);             // the replaced trait is discarded
            // Population and body size each rise from 1 to 2.
            api.AddPopulation(me, sp, hand[2]);
            api.AddBodySize(me, sp, hand[3]);
            Assert.Equal(2, sp.Population);
            Assert.Equal(2, sp.BodySize);
            Assert.Empty(me.CardsInHand);

            // Refused: a card not in the player's hand.
            Assert.Throws<Exception>(() => api.AddPopulation(me, sp, new Card(500, "Horns", 1)));
            // Card 501 is in no hand either, so the play by the other player is refused.
            Assert.Throws<Exception>(() => api.AddBodySize(other, other.AllSpecies[0], new Card(501, "Horns", 1)));
            // hand[2] has already been played as population, so it is in no hand.
            Assert.Throws<Exception>(() => api.AddSpecies(other, SpeciesPosition.Right, hand[2]));
            Assert.Single(other.AllSpecies);
            Assert.Equal(1, other.AllSpecies[0].BodySize);

            // Undo works backwards: first the body size, then the population, each card returning
            // to the hand.
            api.UndoTraitPlay(me);
            api.UndoTraitPlay(me);
            Assert.Equal(1, sp.Population);
            Assert.Equal(1, sp.BodySize);
            Assert.Equal(2, me.CardsInHand.Count);
            // The hand goes from 2 to 3 because hand[1], the replacing card, also returns.
            api.UndoTraitPlay(me);                              // the replaced trait comes back from the discard pile
            Assert.Same(hand[0], sp.Traits[0]);
            Assert.Equal(3, me.CardsInHand.Count);
            // A species added on the left moves the existing one to index 1.
            api.AddSpecies(me, SpeciesPosition.Left, me.CardsInHand[0]);
            Assert.Equal(2, me.AllSpecies.Count);
            Assert.Same(sp, me.AllSpecies[1]);
            api.UndoTraitPlay(me);
            Assert.Single(me.AllSpecies);

            api.EndTraitsPlayTurn(me);
            Assert.Same(other, Active(api));
            // After ending its turn a player cannot act again in this phase.
            Assert.False(api.CanTakeTurn(me));
            api.EndTraitsPlayTurn(other);
            Assert.NotEqual(Phase.TRAIT_PLAY, api.ActivePhase);
            // Plays, replaces and undos leave the total at 129.
            Assert.Equal(129, CardsInPlay(api));
        }

        [Fact]
        public void FeedingTraitsForagingCooperationLongNeckFatTissueAndFertile()
        {
            // Scenario_Reload starts from the prepared species in TRAIT_PLAY instead of dealing a
            // fresh game.
            GameState s = NewState(2, GameFormat.Scenario_Reload, Phase.TRAIT_PLAY);
            s.WateringHole.FoodValue = 6;
            s.Players[0].Species = new List<SpeciesState> { Sp(1, 2, 0, "CoOperation"), Sp(1, 2, 0), Sp(1, 2, 0, "LongNeck") };
            s.Players[1].Species = new List<SpeciesState> { Sp(1, 3, 0, "Foraging"), Sp(3, 1, 0, "FatTissue", "Fertile") };
            // Fat Tissue's card starts with 2 stored food.
            s.Players[1].Species[1].Traits[0].FoodOnCard = 2;
            EvoApi api = Start(s);
            List<ISpecies> a = api.Players[0].AllSpecies, b = api.Players[1].AllSpecies;

            EndTraitTurns(api);
            Assert.Equal(Phase.FEEDING, api.ActivePhase);
            Assert.Equal(2, b[1].Population);                  // Fertile: +1 population while the hole has food
            Assert.Equal(2, b[1].GetFoodOnPopulation());       // Fat Tissue: its store fed the population
            Assert.Equal(1, a[2].GetFoodOnPopulation());       // Long Neck: 1 food from the bank, not the hole
            Assert.Equal(6, api.WateringHole.GetFood());

            // The hole drops from 6 to 4: one food for a[0] and one for its right neighbour a[1].
            api.FeedFromWateringHole(a[0]);                    // Cooperation: the right neighbour eats too
            Assert.Equal(1, a[0].GetFoodOnPopulation());
            Assert.Equal(1, a[1].GetFoodOnPopulation());
            Assert.Equal(4, api.WateringHole.GetFood());
            Assert.Same(api.Players[1], Active(api));
            api.FeedFromWateringHole(b[0]);                    // Foraging: takes 2
            Assert.Equal(2, b[0].GetFoodOnPopulation());
            // Foraging takes 2, leaving 2 of the 4.
            Assert.Equal(2, api.WateringHole.GetFood());

            // a[2] takes 1 from the hole, which leaves 1; with its Long Neck food it reaches 2.
            api.FeedFromWateringHole(a[2]);
            Assert.Equal(new[] { 1, 1, 2 }, a.Select(x => x.GetFoodOnPopulation()));
            // b[0] takes the last food and now holds 3, its full population.
            api.FeedFromWateringHole(b[0]);                    // the last food: nobody can feed, the round is scored
            Assert.Equal(0, api.WateringHole.GetFood());
            Assert.Equal(2, api.CurrentRound);
            // Player 0 scores 1 + 1 + 2 = 4 and player 1 scores 3 + 2 = 5.
            Assert.Equal(new[] { 4, 5 }, api.Players.Select(p => p.FoodBagScore));

            // Fat Tissue's store holds its body size, also when another script's capacity tag came first
            var tags = new EvoTagManager();
            // A separate tag manager, so these scripts do not touch the running game's.
            new Script("LongNeck", "[FEEDINGCAPACITY]\n2", tags);
            new Script("FatTissue", "[FEEDINGCAPACITY]\n{bodysize}", tags);
            // {bodysize} is taken from b[1], whose body size is 3.
            Assert.Equal(3, tags.GetFoodCapacity("FatTissue", new EvoTagParamBase("FEEDINGCAPACITY", b[1])));
        }

        [Fact]
        public void CarnivoreAttacksAreLegalOrRefusedByDefenceTraitsAndIntelligencePaysTheDifference()
        {
            // Three players, already in FEEDING, with player 0 holding four carnivores.
            GameState s = NewState(3, GameFormat.Scenario_Reload, Phase.FEEDING);
            s.Players[0].Species = new List<SpeciesState> { Sp(4, 2, 0, "Carnivore"), Sp(4, 2, 0, "Carnivore", "Climbing", "Ambush"),
                Sp(2, 3, 0, "Carnivore", "PackHunting"), Sp(4, 2, 0, "Carnivore", "Intelligence", "Scavenger") };
            s.Players[0].Hand = new List<CardState> { Take("Horns") };
            s.Players[1].Species = new List<SpeciesState> { Sp(2, 1, 1, "Burrowing"), Sp(2, 2, 0, "Climbing"), Sp(1, 1, 0, "HardShell"),
                Sp(2, 1, 0, "Symbiosis"), Sp(6, 3, 0) };
            s.Players[2].Species = new List<SpeciesState> { Sp(2, 2, 0, "Horns"), Sp(2, 3, 0, "DefensiveHerding"), Sp(2, 1, 0), Sp(6, 1, 0, "WarningCall") };
            EvoApi api = Start(s);
            List<ISpecies> c = api.Players[0].AllSpecies, b = api.Players[1].AllSpecies, d = api.Players[2].AllSpecies;
            // -1 means the attack is refused, 0 means it is legal and a positive value is what
            // Intelligence must discard to make it legal.
            int Score(ISpecies prey, ISpecies attacker) => api.GetAttackInfo(prey, attacker).AttackScore;

            // Plain carnivore, body 4: refused by Burrowing (fed), Climbing, Hard Shell, Symbiosis, body size,
            // Defensive Herding and Warning Call; Horns does not refuse.
            Assert.Equal(new[] { -1, -1, -1, -1, -1 }, b.Select(x => Score(x, c[0])));
            Assert.Equal(new[] { 0, -1, -1, -1 }, d.Select(x => Score(x, c[0])));
            Assert.Equal(0, Score(b[1], c[1]));                // Climbing attacker passes Climbing
            Assert.Equal(0, Score(d[2], c[1]));                // Ambush passes Warning Call
            Assert.Equal(0, Score(d[0], c[2]));                // Pack Hunting: body 2 + population 3 beats body 2
            // b[4]'s body 6 beats Pack Hunting's 2 + 3 = 5.
            Assert.Equal(-1, Score(b[4], c[2]));
            Assert.Equal(1, Score(b[1], c[3]));                // Intelligence: 1 discard covers Climbing
            List<AttackInfo> targets = new List<AttackInfo>();
            // Targets may include player 0's own species; the filter keeps only others', leaving
            // d[0].
            api.CarnivoreTargets(c[0], targets);
            Assert.Equal(new[] { d[0] }, targets.Select(t => t.Species).Where(x => !c.Contains(x)));

            // An attack scored -1 throws.
            Assert.Throws<Exception>(() => api.FeedCarnivore(b[4], c[0]));
            // Both populations go from 2 to 1, and the carnivore still eats 1.
            api.FeedCarnivore(d[0], c[0]);                     // Horns: the attacker loses 1 population
            Assert.Equal(1, d[0].Population);
            Assert.Equal(1, c[0].Population);
            Assert.Equal(1, c[0].GetFoodOnPopulation());
            Assert.Equal(1, c[3].GetFoodOnPopulation());       // Scavenger eats from any attack

            while (api.ActivePlayer != 0) api.SkipFeedingTurn(Active(api));
            // Discarding player 0's only card, the Horns, pays the Intelligence cost of 1, so the
            // score drops to 0.
            api.IntelligenceDiscard(c[3], new List<Card> { api.Players[0].CardsInHand[0] });
            Assert.Empty(api.Players[0].CardsInHand);
            Assert.Equal(0, Score(b[1], c[3]));
            api.FeedCarnivore(b[1], c[3]);
            Assert.Equal(1, b[1].Population);
            // c[3] had 1 from scavenging and now eats 1 more.
            Assert.Equal(2, c[3].GetFoodOnPopulation());
        }

        [Fact]
        public void RoundEndScoresFoodStarvesAndExtinguishesThenDealsTheNextRound()
        {
            GameState s = NewState(2, GameFormat.Scenario_Reload, Phase.FEEDING);
            s.Players[0].Species = new List<SpeciesState> { Sp(1, 2, 2, "Horns"), Sp(1, 1, 0, "Climbing", "Foraging") };
            s.Players[1].Species = new List<SpeciesState> { Sp(1, 3, 1) };
            // Counted after Sp has taken the Horns, Climbing and Foraging cards.
            int deck = _deck.Count;
            List<PlayerStarvationInfo> starved = null;
            _controller.SetupGame(s);
            new EvoStatistics(s).RegisterEvents();
            EvoApi api = EvoManager.Instance.EvoAPI;
            api.onSetFoodOnPlayerSpecies += p => { };
            // Subscribed before StartGame because the round is scored inside it.
            api.onPlayerStarvationEvent += info => starved = info;
            _controller.StartGame();                           // nobody can feed: the round ends at once

            // Player 0 loses its unfed species and player 1's species loses population: one entry
            // each.
            Assert.Equal(new[] { 1, 1 }, starved.Select(i => i.ExtinctSpeciesList.Count + i.PopLossSpeciesList.Count));
            // Species 0 already held 2 food for its population of 2, so player 0 banks 2; player 1
            // banks its 1.
            Assert.Equal(2, api.Players[0].FoodBagScore);
            Assert.Equal(1, api.Players[1].FoodBagScore);
            Assert.Single(api.Players[0].AllSpecies);
            // Population 3 with 1 food starves down to 1.
            Assert.Equal(1, api.Players[1].AllSpecies[0].Population);
            Assert.All(api.Players.SelectMany(p => p.AllSpecies), x => Assert.Equal(0, x.GetFoodOnPopulation()));
            Assert.Equal(2, api.CurrentRound);
            Assert.Equal(Phase.FOOD_CARD, api.ActivePhase);
            Assert.Equal(2 + 4, api.Players[0].CardsInHand.Count);  // 2 gift cards for the extinct species' traits, then 3 + 1 per species
            Assert.Equal(4, api.Players[1].CardsInHand.Count);
            // 6 cards to player 0 and 4 to player 1 leave the deck.
            Assert.Equal(deck - 10, api.DeckSize);
            Assert.Equal(2, api.DiscardSize);
        }

        [Theory]
        [InlineData(GameFormat.Simulation)]
        [InlineData(GameFormat.Scenario)]
        [InlineData(GameFormat.MP)]
        public void TheDeckRunsOutIsReshuffledOnceAndTheGameEndsWithALeaderboard(GameFormat format)
        {
            GameState s = NewState(2, format);
            s.ReshuffleOrder = new List<int>();                 // an online game of two reshuffles its whole discard pile
            // 14 cards: 8 dealt in round 1 leave 6, so round 2's deal of 8 needs 2 from the
            // reshuffled discard pile.
            s.Deck = _deck.Skip(40).Take(14).ToList();         // 8 dealt at the start: round 2 draws 6, reshuffles 2
            EvoApi api = Start(s);
            PlayFoodCards(api);
            EndTraitTurns(api);
            FinishFeeding(api);
            Assert.Equal(2, api.CurrentRound);
            // Round 1's 2 food cards were reshuffled into the deck and drawn.
            Assert.Equal(0, api.DiscardSize);                  // the discard pile became the deck
            Assert.Equal(14, CardsInPlay(api));
            PlayFoodCards(api);
            EndTraitTurns(api);
            Assert.Equal(14, CardsInPlay(api));
            FinishFeeding(api);
            // The deck cannot refill again, so the game ends after round 2's feeding.
            Assert.Equal(Phase.GAME_END, api.ActivePhase);

            List<IPlayer> board = new List<IPlayer>();
            api.GetGameEndLeaderboard(board);
            // The leaderboard holds the players ordered by total score, highest first.
            Assert.Equal(api.Players.OrderByDescending(p => p.GetTotalScore()).Select(p => p.GetTotalScore()), board.Select(p => p.GetTotalScore()));
        }

        [Fact]
        public void ASavedGameReloadsFromJsonWithItsCardsAndGoesOn()
        {
            EvoManager.Instance.GameController = new GameController();
            EvoApi api = Start(NewState(2, GameFormat.Simulation));
            PlayFoodCards(api);
            IPlayer me = Active(api);
            Card trait = me.CardsInHand[1];
            api.AddTrait(me, me.AllSpecies[0], trait, 0);
            api.AddBodySize(me, me.AllSpecies[0], me.CardsInHand[0]);
            // Saved mid-turn in TRAIT_PLAY, after one trait and one body size play.
            string json = api.ToJSON();
            // Card indexes of every hand followed by that player's food card, in player order.
            List<int> hands = api.Players.SelectMany(p => p.CardsInHand.Append(api.GetPlayerFoodCard(p))).Select(c => c.Index).ToList();
            int deck = api.DeckSize;

            GameState saved = JsonUtility.FromJson<GameState>(json);
            // As the asserts show, a reload in this format keeps the saved phase and deck size
            // instead of dealing again.
            saved.GameFormat = (int)GameFormat.Scenario_Reload;
            // A fresh controller so nothing from the first game carries into the reloaded one.
            _controller = new EvoScriptController();
            EvoManager.Instance.EvoScriptController = _controller;
            api = Start(saved);
            // Looks the player up again by number, since the reloaded game has new player objects.
            me = api.Players[me.PlayerNum];
            Assert.Equal(Phase.TRAIT_PLAY, api.ActivePhase);
            Assert.Equal(deck, api.DeckSize);
            Assert.Equal(hands, api.Players.SelectMany(p => p.CardsInHand.Append(api.GetPlayerFoodCard(p))).Select(c => c.Index));
            // Compared by index and type because the reloaded cards are new objects.
            Assert.Equal(trait.Index, me.AllSpecies[0].Traits[0].Index);
            Assert.Equal(trait.CardType, me.AllSpecies[0].Traits[0].CardType);
            Assert.Equal(2, me.AllSpecies[0].BodySize);

            // Feeding may already be done once trait turns end, so FinishFeeding may find nothing
            // left to do.
            EndTraitTurns(api);                                // the reloaded (Scenario) game may auto-feed the round
            FinishFeeding(api);
            Assert.Equal(2, api.CurrentRound);
            Assert.Equal(Phase.FOOD_CARD, api.ActivePhase);
        }
    }
}
