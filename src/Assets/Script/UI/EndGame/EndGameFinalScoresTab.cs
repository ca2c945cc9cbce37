/*
 * End-game final-scores tab: a click marks it selected and notifies the pip tally, and deselecting
 * clears the flag and shows the unlit sprite.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Evo.PlaySpace {
    public class EndGameFinalScoresTab : MonoBehaviour {

        public EndGamePipTally EndGamePipTally;
        public Image TabImage;
        public Sprite LitSprite;
        public Sprite UnlitSprite;
        public Sprite HoverSprite;

        [HideInInspector]
        public bool IsSelected;

        public void OnDeselectTab() {
            IsSelected = false;
            TabImage.sprite = UnlitSprite;
        }

        public void OnButtonClick() {
            // Set before notifying the tally, so the tally already sees this tab as selected.
            IsSelected = true;
            EndGamePipTally.OnFinalScoresTabClick();
        }
    }
}
