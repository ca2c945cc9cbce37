using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;

namespace Evo.PlaySpace
{
    /// <summary>
    /// The play space tool tip: a box on the screen canvas placed over a point of the play space, showing a localized term or a text.
    /// </summary>
    public class ToolTip : MonoBehaviour
    {
        public RectTransform ToolTipTransform;
        public Localize Localize;
        public TextMeshProUGUI Text;

        private const float OFF_ANIMATION_TIME = 0.15f;

        public void PlayToolTipOffAnimation()
        {
            ToolTipTransform.DOKill();
            ToolTipTransform.DOScale(0f, OFF_ANIMATION_TIME).OnComplete(() =>
            {
                gameObject.SetActive(false);
                ToolTipTransform.localScale = Vector3.one;
            });
        }

        /// <summary>
        /// Places the tool tip over worldPosition; it opens to the right of that point, or to the left when drawOnOppositeX is set.
        /// </summary>
        public void SetAnchoredPosition(Vector3 worldPosition, RectTransform canvas, bool drawOnOppositeX)
        {
            ToolTipTransform.DOKill();
            ToolTipTransform.localScale = Vector3.one;

            Vector3 screenPoint = Camera.main.WorldToScreenPoint(worldPosition);
            Vector2 canvasSize = canvas.sizeDelta;

            ToolTipTransform.anchorMin = Vector2.zero;
            ToolTipTransform.anchorMax = Vector2.zero;
            ToolTipTransform.pivot = new Vector2(drawOnOppositeX ? 1f : 0f, ToolTipTransform.pivot.y);
            ToolTipTransform.anchoredPosition = new Vector2(screenPoint.x / Screen.width * canvasSize.x, screenPoint.y / Screen.height * canvasSize.y);
        }

        public void SetLocalizeTerm(string term)
        {
            Localize.SetTerm(term);
        }

        public void SetLocalizeText(string text)
        {
            Text.text = text;
        }
    }
}
