/*
 * Builds a paged grid of color buttons, one for each profile color, each showing the current
 * profile picture tinted in that color. The container slides 850 units per page. A page is 5
 * columns by 4 rows, which is 20 colors. Selecting a color writes it to PlatformManager, redraws
 * the manager's avatar with the current picture and the new color, closes the picker and moves the
 * highlight.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Evo.FieldGuide
{
    public class FieldGuidePlayerColor : MonoBehaviour
    {
        public FieldGuideManager Manager;

        public PlayerAvatarManager PlayerAvatars;

        public FieldGuideColorSelectButton TemplateButton;
        public RectTransform ButtonContainer;

        public Button LeftButton;
        public Button RightButton;

        public Sprite DefaultBackground;
        public Sprite SelectedBackground;

        private List<FieldGuideColorSelectButton> _currentAvatars = new List<FieldGuideColorSelectButton>();
        private int _currentPage;
        private int _selectedColor;

        private const float TWEEN_TIME = 0.5f;
        private const int BUTTON_WIDTH = 170;
        private const int BUTTON_HEIGHT = 170;
        private const int GRID_WIDTH = 5;
        /// <summary>
        /// Four rows here against three in the avatar picker, so a page holds 20 entries and the
        /// columns are still 850 units wide.
        /// </summary>
        private const int GRID_HEIGHT = 4;

        private void Start()
        {
            _selectedColor = PlatformManager.Instance.ProfileColor;
            // 20 is GRID_WIDTH * GRID_HEIGHT. For example, color 23 starts on page 1.
            _currentPage = _selectedColor / 20;

            Vector2 startPos = (TemplateButton.transform as RectTransform).anchoredPosition;

            // Populate the page with all available colors
            for (int i = 0; i < PlayerAvatars.ColorCount; i++)
            {
                FieldGuideColorSelectButton newAvatar = GameObject.Instantiate(TemplateButton.gameObject).GetComponent<FieldGuideColorSelectButton>();
                _currentAvatars.Add(newAvatar);

                // Setting transform.parent keeps the world transform, so localScale is reset just
                // below.
                newAvatar.transform.parent = TemplateButton.transform.parent;
                newAvatar.ColorParent = this;
                newAvatar.ColorIndex = i;
                newAvatar.Avatar.SetAvatar(this.PlayerAvatars.GetAvatarSprite(PlatformManager.Instance.ProfilePicture), this.PlayerAvatars.GetPrimaryColor(i), this.PlayerAvatars.GetSecondaryColor(i));
                newAvatar.Background.sprite = i == _selectedColor ? SelectedBackground : DefaultBackground;

                (newAvatar.transform as RectTransform).anchoredPosition3D = new Vector3(startPos.x + (BUTTON_WIDTH * (i / GRID_HEIGHT)), startPos.y - (BUTTON_HEIGHT * (i % GRID_HEIGHT)), 0);
                newAvatar.transform.localScale = Vector3.one;
            }

            TemplateButton.gameObject.SetActive(false);

            // Arrows appear only when the colors take more than one 20-slot page.
            LeftButton.gameObject.SetActive(this.PlayerAvatars.ColorCount > (GRID_HEIGHT * GRID_WIDTH));
            RightButton.gameObject.SetActive(this.PlayerAvatars.ColorCount > (GRID_HEIGHT * GRID_WIDTH));
            ButtonContainer.anchoredPosition = new Vector2(-850 * (_selectedColor / 20), ButtonContainer.anchoredPosition.y);
        }

        /// <summary>
        /// The parameter is a color index. The profile picture stays unchanged and only the color
        /// is updated.
        /// </summary>
        public void SelectAvatar(int selectedColor)
        {
            _selectedColor = selectedColor;

            PlatformManager.Instance.ProfileColor = _selectedColor;
            Manager.SetPlayerAvatar(PlatformManager.Instance.ProfilePicture, _selectedColor);
            Manager.SetPlayerColorEnabled(false);

            for (int i = 0; i < _currentAvatars.Count; i++)
            {
                _currentAvatars[i].Background.sprite = _currentAvatars[i].ColorIndex == _selectedColor ? SelectedBackground : DefaultBackground;
            }
        }

        public void OnLeftClick()
        {
            // Going left from page 0 wraps to the last page. With 45 colors, 44 / 20 = 2.
            if (((_currentPage - 1) * (GRID_WIDTH * GRID_HEIGHT)) >= 0)
            {
                _currentPage--;
            }
            else
            {
                _currentPage = (PlayerAvatars.ColorCount - 1) / (GRID_WIDTH * GRID_HEIGHT);
            }

            ButtonContainer.DOAnchorPosX(-850 * _currentPage, TWEEN_TIME);
        }

        public void OnRightClick()
        {
            // Going right from the last page wraps to page 0.
            if (((_currentPage + 1) * (GRID_WIDTH * GRID_HEIGHT)) < PlayerAvatars.ColorCount)
            {
                _currentPage++;
            }
            else
            {
                _currentPage = 0;
            }

            ButtonContainer.DOAnchorPosX(-850 * _currentPage, TWEEN_TIME);
        }

        public void OnCancel()
        {
            Manager.SetPlayerColorEnabled(false);
        }
    }
}
