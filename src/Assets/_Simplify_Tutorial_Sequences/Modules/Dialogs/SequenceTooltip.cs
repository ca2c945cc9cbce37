/*
 * Shows a localized tooltip by setting its I2 term, placing the box and arrow at the given
 * anchored positions and turning the arrow. InitializeUI puts both back at the origin, resets the
 * box scale and hides the tooltip.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using I2.Loc;

namespace Evo.PlaySpace
{
	public class SequenceTooltipUI : MonoBehaviour
	{
		public RectTransform MainBackground;
		public RectTransform ArrowBackground;
	    public Localize TooltipText;

		Vector2 INITIAL_POSITION = new Vector2(0, 0);
		Vector3 INITIAL_SCALE = new Vector3(1, 1, 1);

		public void InitializeUI()
		{
			MainBackground.anchoredPosition = INITIAL_POSITION;
			ArrowBackground.anchoredPosition = INITIAL_POSITION;
			MainBackground.localScale = INITIAL_SCALE;
			ResetTooltip();
		}

		public void ResetTooltip()
		{
			gameObject.SetActive(false);
		}

		public void ShowTooltip(string term, Vector2 boxPosition, Vector2 arrowPosition, float arrowRotation)
		{
			gameObject.SetActive(true);
			TooltipText.SetTerm(term);

			MainBackground.anchoredPosition = boxPosition;
			ArrowBackground.anchoredPosition = arrowPosition;
			// Reset before Rotate so arrowRotation is an absolute angle and does not build up
			// across calls.
			ArrowBackground.localRotation = Quaternion.identity;
			ArrowBackground.Rotate(new Vector3 (0, 0, arrowRotation));
		}
	}
}
