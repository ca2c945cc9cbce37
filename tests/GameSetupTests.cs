using System.Collections.Generic;
using Core.API;
using Core.EvoScript;
using Evo;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Evolution.Tests
{
    public class GameSetupTests
    {
        [Fact]
        public void EvoScriptControllerSetsUpAGameThatEvoApiStartsInTheFoodCardPhase()
        {
            EvoScriptController controller = new EvoScriptController();
            EvoManager.Instance.EvoScriptController = controller;
            EvoManager.Instance.PlaySpaceController = null;
            EvoManager.Instance.PlaySpaceBypass = null;

            GameState state = new GameState();
            state.GameFormat = (int)GameFormat.Simulation;
            state.Deck = controller.LoadDeck("deck = standard");
            state.TotalPlayers = 2;
            state.Players = new List<PlayerState>
            {
                new PlayerState { Name = "One", Type = "LocalPlayer", IsLocal = true },
                new PlayerState { Name = "Two", Type = "LocalPlayer", IsLocal = true },
            };

            controller.SetupGame(state);
            controller.StartGame();

            EvoApi api = EvoManager.Instance.EvoAPI;
            Assert.Equal(Phase.FOOD_CARD, api.ActivePhase);
            Assert.Equal(2, api.Players.Count);
            Assert.All(api.Players, player => Assert.Single(player.AllSpecies));
            Assert.All(api.Players, player => Assert.True(player.CardsInHand.Count >= state.StartingCards));
            Assert.Equal(129 - 2 * api.Players[0].CardsInHand.Count, api.DeckSize);
        }
    }
}
