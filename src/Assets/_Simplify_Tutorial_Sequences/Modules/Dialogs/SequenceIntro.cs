/*
 * Shows an intro page of text with an optional card picture and passes advance and skip clicks on
 * to Controller. When a card is present, the window widens from 1200 to 1500 and the bubble from
 * 625 to 1038. The card sprite is loaded from a path built from "UI/Traits/Cards/", the translated
 * "Image_Path" term and "Sequence_Card_" plus the card name.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using I2.Loc;

namespace Evo.PlaySpace
{
	public class SequenceIntroUI : MonoBehaviour
	{
		public TextMeshProUGUI SequenceText;
		public Image CardImage;
		public RectTransform BubbleTransform;

		[HideInInspector]
		public EvoSequence.SequenceController Controller;

		private RectTransform _transform;
		private const string IMAGE_PATH = "Image_Path";

		private int WINDOW_CARD_WIDTH = 1500;
		private int WINDOW_TEXT_WIDTH = 1200;
		private int BUBBLE_CARD_WIDTH = 1038;
		private int BUBBLE_TEXT_WIDTH = 625;

		private void Awake()
		{
			// Cached here because UpdateText resizes this object's own RectTransform.
			_transform = (RectTransform)transform;
		}

		public void InitializeUI()
		{
		}

		public void UpdateText(string text, bool hasCard, string card)
		{
			SequenceText.SetText(text);
			_transform.sizeDelta = new Vector2(hasCard ? WINDOW_CARD_WIDTH : WINDOW_TEXT_WIDTH, _transform.sizeDelta.y);
			BubbleTransform.sizeDelta = new Vector2(hasCard ? BUBBLE_CARD_WIDTH : BUBBLE_TEXT_WIDTH, BubbleTransform.sizeDelta.y);
			CardImage.enabled = hasCard;

			// The sprite is loaded and assigned whether or not hasCard is set; hasCard only
			// toggles whether the image is shown.
			CardImage.sprite = Resources.Load<Sprite>("UI/Traits/Cards/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Sequence_Card_" + card);
		}

		public void OnAdvanceClick()
		{
			Controller.AdvanceIntro();
		}

		public void OnSkipClick()
		{
			Controller.SkipIntro();
		}
	}
}
