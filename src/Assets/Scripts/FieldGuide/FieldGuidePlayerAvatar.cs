/*
 * Builds a paged grid of avatar buttons, one for each avatar, each drawn in the player's current
 * profile colors, and slides the grid container left and right a page at a time. A page is 5
 * columns by 3 rows, which is 15 avatars. Selecting an avatar writes it to PlatformManager,
 * updates the manager's displayed avatar, closes the picker and moves the highlight.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Evo.FieldGuide
{
    public class FieldGuidePlayerAvatar : MonoBehaviour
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
        private int _selectedAvatar;
        
        /// <summary>
        /// Duration in seconds of the container slide between pages.
        /// </summary>
        private const float TWEEN_TIME = 0.5f;
        /// <summary>
        /// 5 columns times 170 gives the 850-unit page width used for the container offsets.
        /// </summary>
        private const int BUTTON_WIDTH = 170;
        private const int BUTTON_HEIGHT = 170;
        private const int GRID_WIDTH = 5;
        private const int GRID_HEIGHT = 3;

        private void Start()
        {
            _selectedAvatar = PlatformManager.Instance.ProfilePicture;
            // 15 is GRID_WIDTH * GRID_HEIGHT. For example, avatar 17 starts on page 1.
            _currentPage = _selectedAvatar / 15;

            Vector2 startPos = (TemplateButton.transform as RectTransform).anchoredPosition;

            // Populate the page with all available avatars
            for (int i = 0; i < PlayerAvatars.AvatarCount; i++)
            {
                FieldGuideColorSelectButton newAvatar = GameObject.Instantiate(TemplateButton.gameObject).GetComponent<FieldGuideColorSelectButton>();
                _currentAvatars.Add(newAvatar);

                // Setting transform.parent keeps the world transform, so localScale is reset to
                // one just below to undo any scaling the reparenting applied.
                newAvatar.transform.parent = TemplateButton.transform.parent;
                newAvatar.PlayerParent = this;
                newAvatar.AvatarIndex = i;
                newAvatar.Avatar.SetAvatar(this.PlayerAvatars.GetAvatarSprite(i), 
                    this.PlayerAvatars.GetPrimaryColor(PlatformManager.Instance.ProfileColor), 
                    this.PlayerAvatars.GetSecondaryColor(PlatformManager.Instance.ProfileColor));
                newAvatar.Background.sprite = i == _selectedAvatar ? SelectedBackground : DefaultBackground;

                (newAvatar.transform as RectTransform).anchoredPosition3D = new Vector3(startPos.x + (BUTTON_WIDTH * (i / GRID_HEIGHT)), startPos.y - (BUTTON_HEIGHT * (i % GRID_HEIGHT)), 0);
                newAvatar.transform.localScale = Vector3.one;
            }

            // The template only serves as the source for clones and is hidden once they exist.
            TemplateButton.gameObject.SetActive(false);

            // The paging arrows show only when the avatars don't all fit on one 15-slot page.
            LeftButton.gameObject.SetActive(this.PlayerAvatars.AvatarCount > (GRID_HEIGHT * GRID_WIDTH));
            RightButton.gameObject.SetActive(this.PlayerAvatars.AvatarCount > (GRID_HEIGHT * GRID_WIDTH));
            ButtonContainer.anchoredPosition = new Vector2(-850 * (_selectedAvatar / 15), ButtonContainer.anchoredPosition.y);
        }

        public void SelectAvatar(int selectedAvatar)
        {
            _selectedAvatar = selectedAvatar;

            PlatformManager.Instance.ProfilePicture = _selectedAvatar;
            Manager.SetPlayerAvatar(_selectedAvatar, PlatformManager.Instance.ProfileColor);
            Manager.SetPlayerAvatarEnabled(false);

            for(int i = 0; i < _currentAvatars.Count; i++)
            {
                _currentAvatars[i].Background.sprite = _currentAvatars[i].AvatarIndex == _selectedAvatar ? SelectedBackground : DefaultBackground;
            }
        }

        public void OnLeftClick()
        {
            // On page 0 this is -15, so the else branch wraps to the last page.
            if (((_currentPage - 1) * (GRID_WIDTH * GRID_HEIGHT)) >= 0)
            {
                _currentPage--;
            }
            else
            {
                // This is the last page holding any avatar. With 32 avatars, 31 / 15 = 2.
                _currentPage = (PlayerAvatars.AvatarCount - 1) / (GRID_WIDTH * GRID_HEIGHT);
            }

            ButtonContainer.DOAnchorPosX(-850 * _currentPage, TWEEN_TIME);
        }

        public void OnRightClick()
        {
            // On the last page the next page would start past the end, so the page wraps to 0.
            // With 32 avatars on page 2, 45 < 32 fails.
            if (((_currentPage + 1) * (GRID_WIDTH * GRID_HEIGHT)) < PlayerAvatars.AvatarCount)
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
            Manager.SetPlayerAvatarEnabled(false);
        }
    }
}
