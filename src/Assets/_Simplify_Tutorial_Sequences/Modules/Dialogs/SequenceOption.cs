/*
 * Shows a prompt with up to three image buttons, using either a two-slot or a three-slot vertical
 * layout. Each button's sprites are named by the translation of its option term with "_Default" or
 * "_Hover" appended. A click passes the option index to Controller and then hides every active
 * button and text input. New prompt text also hides them if the first button is still showing. The
 * login label is shown only when the selected sequence type is Tutorial.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;
using I2.Loc;

namespace Evo.PlaySpace
{
	public class SequenceOptionUI : MonoBehaviour
	{
		public TextMeshProUGUI SequenceText;
		public TextMeshProUGUI LoginButton;

		[HideInInspector]
		public EvoSequence.SequenceController Controller;

		public List<Button> Buttons = new List<Button>();
		public List<TMP_InputField> TextInputs = new List<TMP_InputField>();

		/// <summary>
		/// Vertical offsets by option index: three options sit at 100, 0 and -100, and two sit at
		/// 50 and -50.
		/// </summary>
		private int[] THREE_OPTION_ARRAY = new int[] {100, 0, -100};
		private int[] TWO_OPTION_ARRAY = new int[] {50, -50};

		public void InitializeUI() 
		{
			gameObject.SetActive(true);
			LoginButton.gameObject.SetActive(PlatformManager.Instance.SelectedSequenceType == EvoSequence.SequenceType.Tutorial);
		}

		public void UpdateText(string text)
		{
			SequenceText.SetText(text);

			// Disable all items after being clicked on
			if (Buttons[0].gameObject.activeSelf)
			{
				DisableItems();
			}
		}

		public void UpdateButtons(List<string> optionTexts)
		{
			// optionTexts.Count must not be more than Buttons.Count or three, the longest offset
			// array. Any count above two uses the three-slot offsets.
			for (int i = 0; i < optionTexts.Count; i++)
			{
				Buttons[i].gameObject.SetActive(true);	
				Buttons[i].image.sprite = Resources.Load<Sprite>("ScriptedSequence/UI/Buttons/" + LocalizationManager.GetTermTranslation(optionTexts[i] + "_Default"));
				Buttons[i].spriteState = new SpriteState() { highlightedSprite = Resources.Load<Sprite>("ScriptedSequence/UI/Buttons/" + LocalizationManager.GetTermTranslation(optionTexts[i] + "_Hover")) };
				(Buttons[i].transform as RectTransform).anchoredPosition = new Vector2(0, optionTexts.Count > 2 ? THREE_OPTION_ARRAY[i] : TWO_OPTION_ARRAY[i]);
				// Done after the sprite swap so the button takes the new sprite's pixel size.
				Buttons[i].image.SetNativeSize();
			}
		}

		public void UpdateInputs()
		{
		}

		public void OnOptionClick(int option)
		{
			// The selection reaches the controller before the buttons are hidden.
			Controller.SelectOption(option);

			// Disable all items after being clicked on
			if (Buttons[0].gameObject.activeSelf)
			{
				DisableItems();
			}
		}

		private void DisableItems()
		{
			for (int i = 0; i < Buttons.Count; i++)
			{
				if (Buttons[i].gameObject.activeSelf)
				{
					Buttons[i].gameObject.SetActive(false);
				}
			}

			for (int i = 0; i < TextInputs.Count; i++)
			{
				if (TextInputs[i].gameObject.activeSelf)
				{
					TextInputs[i].gameObject.SetActive(false);
				}
			}
		}
	}
}
