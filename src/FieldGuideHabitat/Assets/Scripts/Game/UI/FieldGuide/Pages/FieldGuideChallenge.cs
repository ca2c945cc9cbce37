/*
 * Challenge selection page. Each button handler creates a new ChallengeState and sets it as
 * PlatformManager.Instance.CurrentChallenge. It then sets a win condition, with at most one
 * override: starting population, starting cards, cards per species or a named deck. Finally it
 * loads the game scene, passing the same Vector3 for every challenge.
 */
using Core.API;
using UnityEngine;

namespace Evo.FieldGuide
{
	public sealed class FieldGuideChallenge : FieldGuidePages
	{
		/// <summary>
		/// Standard win with the starting population overridden to 2; the Override flag is set
		/// together with the value.
		/// </summary>
		public void OnTwoPopClick()
		{
			var newChallenge = new ChallengeState();
			PlatformManager.Instance.CurrentChallenge = newChallenge;
			newChallenge.WinState = WinCondition.Standard;
			newChallenge.OverrideStartingPopulation = true;
			newChallenge.StartingPopulation = 2;
			FieldGuideManager.LoadGameScene(new Vector3(-500, -240.0f, -750));
		}

		/// <summary>
		/// Standard win with 10 starting cards.
		/// </summary>
		public void OnTenCardClick()
		{
			var newChallenge = new ChallengeState();
			PlatformManager.Instance.CurrentChallenge = newChallenge;
			newChallenge.WinState = WinCondition.Standard;
			newChallenge.OverrideStartingCards = true;
			newChallenge.StartingCards = 10;
			FieldGuideManager.LoadGameScene(new Vector3(-500, -240.0f, -750));
		}

		/// <summary>
		/// Standard win with 2 cards per species.
		/// </summary>
		public void OnTwoCardSpeciesClick()
		{
			var newChallenge = new ChallengeState();
			PlatformManager.Instance.CurrentChallenge = newChallenge;
			newChallenge.WinState = WinCondition.Standard;
			newChallenge.OverrideCardsPerSpecies = true;
			newChallenge.CardsPerSpecies = 2;
			FieldGuideManager.LoadGameScene(new Vector3(-500, -240.0f, -750));
		}

		/// <summary>
		/// The four deck challenges differ only in the deck name given with OverrideDeck: "desert"
		/// here, then "rainforest", "prey" and "exposed".
		/// </summary>
		public void OnLowFoodClick()
		{
			var newChallenge = new ChallengeState();
			PlatformManager.Instance.CurrentChallenge = newChallenge;
			newChallenge.WinState = WinCondition.Standard;
			newChallenge.OverrideDeck = true;
			newChallenge.Deck = "desert";
			FieldGuideManager.LoadGameScene(new Vector3(-500, -240.0f, -750));
		}

		public void OnHighFoodClick()
		{
			var newChallenge = new ChallengeState();
			PlatformManager.Instance.CurrentChallenge = newChallenge;
			newChallenge.WinState = WinCondition.Standard;
			newChallenge.OverrideDeck = true;
			newChallenge.Deck = "rainforest";
			FieldGuideManager.LoadGameScene(new Vector3(-500, -240.0f, -750));
		}

		public void OnNoCarniClick()
		{
			var newChallenge = new ChallengeState();
			PlatformManager.Instance.CurrentChallenge = newChallenge;
			newChallenge.WinState = WinCondition.Standard;
			newChallenge.OverrideDeck = true;
			newChallenge.Deck = "prey";
			FieldGuideManager.LoadGameScene(new Vector3(-500, -240.0f, -750));
		}

		public void OnNoDefenseClick()
		{
			var newChallenge = new ChallengeState();
			PlatformManager.Instance.CurrentChallenge = newChallenge;
			newChallenge.WinState = WinCondition.Standard;
			newChallenge.OverrideDeck = true;
			newChallenge.Deck = "exposed";
			FieldGuideManager.LoadGameScene(new Vector3(-500, -240.0f, -750));
		}

		/// <summary>
		/// The four win-condition challenges set only WinState and change no setup values:
		/// MeatLover, Vegetarian, NoAttack and SelfSufficient.
		/// </summary>
		public void OnWinMeatClick()
		{
			var newChallenge = new ChallengeState();
			PlatformManager.Instance.CurrentChallenge = newChallenge;
			newChallenge.WinState = WinCondition.MeatLover;
			FieldGuideManager.LoadGameScene(new Vector3(-500, -240.0f, -750));
		}

		public void OnWinPlantClick()
		{
			var newChallenge = new ChallengeState();
			PlatformManager.Instance.CurrentChallenge = newChallenge;
			newChallenge.WinState = WinCondition.Vegetarian;
			FieldGuideManager.LoadGameScene(new Vector3(-500, -240.0f, -750));
		}

		public void OnWinNoAttackClick()
		{
			var newChallenge = new ChallengeState();
			PlatformManager.Instance.CurrentChallenge = newChallenge;
			newChallenge.WinState = WinCondition.NoAttack;
			FieldGuideManager.LoadGameScene(new Vector3(-500, -240.0f, -750));
		}

		public void OnWinNoWateringHoleClick()
		{
			var newChallenge = new ChallengeState();
			PlatformManager.Instance.CurrentChallenge = newChallenge;
			newChallenge.WinState = WinCondition.SelfSufficient;
			FieldGuideManager.LoadGameScene(new Vector3(-500, -240.0f, -750));
		}

		/// <summary>
		/// Returns to the main menu page through ChangeMenu with false as the third argument,
		/// whereas the account page passes true.
		/// </summary>
		public void BackButtonToMainMenu()
		{
			FieldGuideManager.ChangeMenu(PageData, FieldGuideManager.MainMenu.PageData, false);
		}
	}
}
