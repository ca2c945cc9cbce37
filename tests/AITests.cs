/*
 * Plays whole games between AIs only and checks that they finish and that the AIs' choices are
 * moves the game applies. StartAIGame rebuilds the shared EvoManager singleton's controller, game
 * state and AIProdInterface for each game on a fixed seed, and the tests then advance that game
 * one UpdateAI call at a time, capped at 5000 calls. Recorder wraps each AI player's controller to
 * catch its latest decision. A test can clear that decision, make one call, and compare what was
 * decided with the hands and board taken just before the call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AI;
using Core;
using Core.API;
using Core.EvoScript;
using Evo;
using Xunit;

namespace Evolution.Tests
{
    public class AITests
    {
        private static readonly string[] Levels = { "Beginner", "Intermediate", "Advanced", "Expert" };

        // Sets the game up as GameController does: SetupGame, TotalPlayers, a new AIProdInterface, StartGame.
        private static EvoApi StartAIGame(string level, int seed, params string[] personalities)
        {
            // Both random sources take the same seed, so the seed each test passes reaches Unity's
            // Random and ListExtensions alike.
            UnityEngine.Random.InitState(seed);
            ListExtensions.RandomSeed = seed;
            EvoScriptController controller = new EvoScriptController();
            // EvoManager.Instance outlives a test, so each game replaces the last one's controller
            // and clears any play space it left.
            EvoManager.Instance.EvoScriptController = controller;
            EvoManager.Instance.PlaySpaceController = null;
            EvoManager.Instance.PlaySpaceBypass = null;

            GameState state = new GameState();
            state.GameFormat = (int)GameFormat.Simulation;
            state.Deck = controller.LoadDeck("deck = standard");
            state.Deck.Shuffle();
            state.TotalPlayers = personalities.Length;
            // Names follow the seat: the personalities "Balanced", "Carnivore" give the names
            // "AI0-Balanced" and "AI1-Carnivore".
            state.Players = personalities.Select((p, i) => new PlayerState
            {
                Name = "AI" + i + "-" + p, Type = "AI", Difficulty = level, Personality = p, IsLocal = true,
            }).ToList();

            controller.SetupGame(state);
            EvoManager.Instance.TotalPlayers = state.Players.Count;
            EvoManager.Instance.AIProdInterface = new AIProdInterface();
            controller.StartGame();
            return EvoManager.Instance.EvoAPI;
        }

        /// <summary>
        /// Tests done() before each call and stops after cap calls without saying which of the two
        /// ended it, so callers assert the phase afterwards.
        /// </summary>
        private static void RunUntil(EvoApi api, Func<bool> done, int cap = 5000)
        {
            for (int i = 0; i < cap && !done(); i++)
            {
                EvoManager.Instance.AIProdInterface.UpdateAI();
            }
        }

        // Passes each decision of the game's AIController through and keeps the last one.
        private sealed class Recorder : IAIController
        {
            /// <summary>
            /// Last keeps the latest decision of any kind, a Card, TraitPlay or FeedPlay; callers
            /// null it before a step to see whether this player decided in that step.
            /// </summary>
            private readonly IAIController _inner;
            public object Last;
            public Recorder(IAIController inner) { _inner = inner; }
            public IPlayer Player { get => _inner.Player; set => _inner.Player = value; }
            public Card ChooseFoodCard() { Card c = _inner.ChooseFoodCard(); Last = c; return c; }
            public TraitPlay PlayTrait() { TraitPlay t = _inner.PlayTrait(); Last = t; return t; }
            public FeedPlay Feed() { FeedPlay f = _inner.Feed(); Last = f; return f; }
        }

        /// <summary>
        /// Swaps each player's Controller for a Recorder around it, in player order; Cast throws if
        /// any player is not an AIPlayer.
        /// </summary>
        private static List<Recorder> Record(EvoApi api) =>
            api.Players.Cast<AIPlayer>().Select(p => (Recorder)(p.Controller = new Recorder(p.Controller))).ToList();

        [Fact]
        public void AllAIGamesReachGameEndAtEveryDifficultyAndPersonality()
        {
            // Six personalities over a four-player and a three-player table, with Balanced at
            // both; each table is played once per level on seed 7, eight games in all.
            string[][] tables = { new[] { "Balanced", "Carnivore", "Defender", "Glutton" }, new[] { "Proliferator", "Scavenger", "Balanced" } };
            foreach (string level in Levels)
            {
                foreach (string[] table in tables)
                {
                    EvoApi api = StartAIGame(level, 7, table);
                    RunUntil(api, () => api.ActivePhase == Phase.GAME_END);
                    Assert.True(api.ActivePhase == Phase.GAME_END, level + " game stalled in " + api.ActivePhase);
                    Assert.True(api.Players.Sum(p => p.AllSpecies.Sum(s => s.GetTotalTraits())) > 0, level + " AIs played no trait");
                }
            }
        }

        [Fact]
        public void FoodCardTraitAndFeedingChoicesAreMovesEvoApiCarriesOut()
        {
            int foodCards = 0, traitPlays = 0, feeds = 0;
            foreach (string level in new[] { "Beginner", "Expert" })
            {
                EvoApi api = StartAIGame(level, 11, "Balanced", "Carnivore", "Glutton");
                List<Recorder> recorders = Record(api);
                int foodEvents = 0;
                api.onSpeciesFoodEvent += info => foodEvents++;
                for (int i = 0; i < 5000 && api.ActivePhase != Phase.GAME_END; i++)
                {
                    // With every Last cleared, the first recorder holding one afterwards made this
                    // step's decision; if none did, rec is null and no case matches.
                    recorders.ForEach(r => r.Last = null);
                    // Hands are copied before the step, so a played card can be shown to be in the
                    // hand before and gone after.
                    Dictionary<Recorder, List<Card>> hands = recorders.ToDictionary(r => r, r => r.Player.CardsInHand.ToList());
                    // Reset here so that foodEvents counts only the food events raised during this
                    // UpdateAI call.
                    foodEvents = 0;
                    EvoManager.Instance.AIProdInterface.UpdateAI();
                    Recorder rec = recorders.FirstOrDefault(r => r.Last != null);
                    switch (rec?.Last)
                    {
                        case Card food:
                            Assert.Contains(food, hands[rec]);
                            Assert.DoesNotContain(food, rec.Player.CardsInHand);
                            foodCards++;
                            break;
                        // Action None, a pass, is skipped; a card that adds or replaces a trait
                        // must also sit at TraitSlot in the species' traits.
                        case TraitPlay play when play.Action != TraitPlayOptions.None:
                            Assert.Contains(play.Card, hands[rec]);
                            Assert.DoesNotContain(play.Card, rec.Player.CardsInHand);
                            if (play.Action == TraitPlayOptions.AddTrait || play.Action == TraitPlayOptions.ReplaceTrait)
                            {
                                Assert.Same(play.Card, play.Species.Traits[play.TraitSlot]);
                            }
                            traitPlays++;
                            break;
                        case FeedPlay feed when feed.Species != null:
                            Assert.True(foodEvents > 0, "EvoApi fed nothing for the AI's feeding choice");
                            feeds++;
                            break;
                    }
                }
                Assert.Equal(Phase.GAME_END, api.ActivePhase);
            }
            // Counted over both games, each kind of choice must occur at least once.
            Assert.True(foodCards > 0 && traitPlays > 0 && feeds > 0, $"{foodCards} food cards, {traitPlays} trait plays, {feeds} feeds");
        }

        [Fact]
        public void CarnivoreAIAttacksAPreyItCanTakeAndLeavesOneItCannot()
        {
            // Three seats, so (ActivePlayer + 1) % 3 and (ActivePlayer + 2) % 3 are the two other
            // seats: with seat 2 active, they are seats 0 and 1.
            foreach (string level in Levels)
            {
                EvoApi api = StartAIGame(level, 3, "Carnivore", "Balanced", "Balanced");
                RunUntil(api, () => api.ActivePhase == Phase.FEEDING);
                Assert.Equal(Phase.FEEDING, api.ActivePhase);
                IPlayer attacker = api.Players[api.ActivePlayer];

                // The board: the attacker's first species is a hungry body-size-4 carnivore, the watering hole is
                // empty, one opponent's species has body size 2, every other species body size 6.
                api.WateringHole.Clear();
                // Each species is copied out first, stripped of traits, and set to body size 6 and
                // population 2 by differences: a body size of 1 gets 6 - 1 = 5 added.
                foreach (ISpecies s in api.Players.SelectMany(p => p.AllSpecies).ToList())
                {
                    for (int slot = 0; slot < s.Traits.Count; slot++)
                    {
                        if (s.Traits[slot] != null) s.RemoveTrait(slot);
                    }
                    s.UpdateBodySize(6 - s.BodySize, SpeciesStatChangeType.Setup, false);
                    s.UpdatePopulation(2 - s.Population, SpeciesStatChangeType.Setup, false);
                }
                ISpecies carnivore = attacker.AllSpecies[0];
                // The active player's first species then becomes a body-size-4 carnivore, larger
                // than the next seat's first species at 2 and smaller than every other species at
                // 6.
                carnivore.AddTrait(new Card("Carnivore", 3), 0, false);
                carnivore.UpdateBodySize(4 - carnivore.BodySize, SpeciesStatChangeType.Setup, false);
                IPlayer other = api.Players[(api.ActivePlayer + 1) % 3];
                ISpecies small = other.AllSpecies[0];
                small.UpdateBodySize(2 - small.BodySize, SpeciesStatChangeType.Setup, false);
                ISpecies big = api.Players[(api.ActivePlayer + 2) % 3].AllSpecies[0];

                int smallBefore = small.Population, bigBefore = big.Population;
                EvoManager.Instance.AIProdInterface.UpdateAI();

                // The smaller species must have lost population or be gone from its owner's list;
                // the size-6 one keeps its population.
                Assert.True(small.Population < smallBefore || !other.AllSpecies.Contains(small), level + ": the takeable prey was not attacked");
                Assert.Equal(bigBefore, big.Population);
                Assert.True(carnivore.GetHunger() < 2, level + ": the carnivore did not eat");
            }
        }

        [Fact]
        public void APersonalitysOffsetsChangeAChoiceTheBalancedAIMakesOtherwise()
        {
            // Counts, over seeds 1 to 6 against one Balanced AI, the first seat's trait plays that
            // add population or a species.
            int Lean(string personality)
            {
                int growth = 0;
                for (int seed = 1; seed <= 6; seed++)
                {
                    EvoApi api = StartAIGame("Advanced", seed, personality, "Balanced");
                    List<Recorder> recorders = Record(api);
                    for (int i = 0; i < 5000 && api.ActivePhase != Phase.GAME_END; i++)
                    {
                        recorders[0].Last = null;
                        EvoManager.Instance.AIProdInterface.UpdateAI();
                        if (recorders[0].Last is TraitPlay play && (play.Action == TraitPlayOptions.AddPopulation || play.Action == TraitPlayOptions.AddSpecies))
                        {
                            growth++;
                        }
                    }
                }
                return growth;
            }
            // The Balanced run is the baseline on the same seeds and opponent.
            Assert.True(Lean("Proliferator") > Lean("Balanced"));
        }
    }
}
