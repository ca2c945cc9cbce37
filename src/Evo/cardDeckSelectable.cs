/*
 * Shows a tooltip when the pointer hovers over the card deck: on the last round a localized term,
 * otherwise the current round and the number of cards left in the CardDeck on the same object,
 * which Awake caches. Hover-out hides the shared tooltip; both handlers skip the tooltip when no
 * play-space UI controller exists.
 */
using UnityEngine;
using Evo;
using Evo.PlaySpace;
using I2.Loc;

public class CardDeckSelectable : Selectable
{
	private const string LAST_ROUND_TERM = "Phase_LAST_ROUND_Name";
	private const string WORD_ROUND = "Word_Round";
	private const string WORD_CARDS = "Word_Cards";
	private CardDeck _cardDeck;

    private void Awake()
    {
		_cardDeck = GetComponent<CardDeck>();
    }

	public override void OnHoverOver(){
		var evoApi = EvoManager.Instance.EvoAPI;
		// Without an API, without loaded save state or at game end, nothing is built and no
		// tooltip is enabled.
		if (evoApi != null
			&& !evoApi.IsSaveStateNull()
			&& evoApi.ActivePhase != Core.API.Phase.GAME_END)
		{
			bool isLastRound = evoApi.IsRoundLast();
			bool isTerm = false;

			string textShow = "";

			// The last round passes the term name with isTerm true so the tooltip localizes it;
			// other rounds pass translated text with isTerm false.
			if (isLastRound){
				isTerm = true;
				textShow = LAST_ROUND_TERM;
			}else {
				{
				
					int currentRound = evoApi.CurrentRound;
					int numberOfCards = _cardDeck.NumberOfCards;

					// Example: round 3 with 42 cards gives the translated round word, ": 3, ", the
					// translated cards word and ": 42".
					textShow = 
						GetTermText(WORD_ROUND) + ": " + currentRound.ToString() + ", " + 
						GetTermText(WORD_CARDS) + ": " + numberOfCards.ToString();
				}
			}

			if (EvoManager.Instance.PlaySpaceController != null && EvoManager.Instance.PlaySpaceController.UIController != null){
				EvoManager.Instance.PlaySpaceController.UIController.SetToolTipEnabled(true);
				EvoManager.Instance.PlaySpaceController.UIController.SetToolTipDisplayParameters(transform.position,
					textShow, isTerm);
			}		
		}
	}

	public override void OnHoverOut()
	{
		if (EvoManager.Instance.PlaySpaceController != null && EvoManager.Instance.PlaySpaceController.UIController != null){
			EvoManager.Instance.PlaySpaceController.UIController.SetToolTipEnabled(false);
		}		
	}

	private string GetTermText(string term){
		return LocalizationManager.GetTermTranslation(term);
	}
}
