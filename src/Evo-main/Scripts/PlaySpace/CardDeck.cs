/*
 * Shows the deck's remaining card count as the object's Y scale, starting at 129 in Awake.
 * OnCardDealt lowers the count by one, rescales and plays the deal sound. AdjustDeckHeight
 * restores the full count before scaling when sequence mode hides the deck size.
 */
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;

public class CardDeck : MonoBehaviour
{
    #region Public
    private const int REGULAR_DECK_SIZE = 129;
    private const string SFX_DEAL = "Deal";

    public int NumberOfCards
    {
        get
        {
            return _numberOfCards;
        }
        set
        {
            _numberOfCards = value;
        }
    }
    #endregion

    #region Private

    private int _numberOfCards;
    #endregion

    #region Hide from Inspector
    [HideInInspector]
    public Vector3 StartingPositionForAnimation;
    #endregion

    private void Awake()
    {
        NumberOfCards = REGULAR_DECK_SIZE;
    }

    /// <summary>
    /// Hide actual deck size if UI for difficulty mode is turned off
    /// </summary>
    public void AdjustDeckHeight()
    {
        if (Evo.EvoManager.Instance.PlaySpaceController.IsSequenceMode && !Evo.EvoManager.Instance.PlaySpaceController.SequenceManager.ShowDeckSize)
        {
            _numberOfCards = REGULAR_DECK_SIZE;
        }
        transform.localScale = new Vector3(1, NumberOfCards, 1);
    }

    public void OnCardDealt()
    {
        // An empty deck ignores further deals, so the count never goes negative and no sound
        // plays.
        if(_numberOfCards > 0)
        {
            _numberOfCards--;

            // The scale is clamped to at least 1, so dealing the last card leaves a count of 0 but
            // a height of 1.
            transform.localScale = new Vector3(1, Mathf.Max(_numberOfCards,1), 1);

            MasterAudio.PlaySoundAndForget(SFX_DEAL);
        }
    }

}
