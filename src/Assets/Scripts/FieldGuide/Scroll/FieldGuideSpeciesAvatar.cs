/*
 * Builds a paged grid of avatar buttons, with one button for each colour variant of each shown
 * avatar, and lets the player page through them and pick one. The first RANK_AVATARS avatars are
 * always shown, greyed out if locked. Later avatars appear only if unlocked. A pick is saved
 * through PlatformManager, pushed to the manager, and the selected background is moved to the
 * chosen button.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections.Generic;

namespace Evo.FieldGuide {
public class FieldGuideSpeciesAvatar : MonoBehaviour {
    public FieldGuideManager Manager;

    public SpeciesAvatarManager SpeciesAvatars;
    public FieldGuideAvatarSelectButton TemplateButton;
    public RectTransform ButtonContainer;
    public Button LeftButton, RightButton;
    public Sprite DefaultBackground, SelectedBackground;

    private Color BG_COLOR = new Color(0.764f, 0.686f, 0.537f);

    private int _currentPage;
    private int _maxShownAvatar;
    private int _selectedAvatar, _selectedColor;

    private const float TWEEN_TIME = 0.5f;

    private const int BUTTON_WIDTH = 170, BUTTON_HEIGHT = 170;
    private const int GRID_WIDTH = 4, GRID_HEIGHT = 3;

    private const int RANK_AVATARS = 24; // assumes rank avatars are first 24 avatars
    private List<FieldGuideAvatarSelectButton> _currentAvatars = new List<FieldGuideAvatarSelectButton>();
    private List<int> _unlockedAvatars = new List<int>();

    private void Start() {
        _selectedAvatar = PlatformManager.Instance.SelectedAvatar;
        _selectedColor = PlatformManager.Instance.SelectedAvatarColor;

        // _maxShownAvatar ends as the highest index that is a rank avatar or unlocked. Example:
        // with 30 avatars and only 26 unlocked past the rank range, it is 26.
        for (int i = 0; i < SpeciesAvatars.AvatarCount; i++) {
            if (PlatformManager.Instance.IsAvatarUnlocked(i)) _unlockedAvatars.Add(i);

            if ((i < RANK_AVATARS) || _unlockedAvatars.Contains(i))
                _maxShownAvatar = i;
        }

        // Pages hold 12 buttons. Example: avatar 5, colour 1, 3 variants gives (15 + 1) / 12 =
        // page 1.
        _currentPage = (_selectedAvatar * SpeciesAvatars.NumVariants + _selectedColor)/(GRID_WIDTH * GRID_HEIGHT);

        Vector2 startPos = (TemplateButton.transform as RectTransform).anchoredPosition;

        int count = 0;
        for (int i = 0; i <= _maxShownAvatar; i++) {
            // Locked avatars past the rank range get no buttons at all.
            if (i >= RANK_AVATARS && !_unlockedAvatars.Contains(i))
                continue;

            for (int c = 0; c < SpeciesAvatars.NumVariants; c++) {
                FieldGuideAvatarSelectButton button = GameObject.Instantiate(TemplateButton.gameObject).GetComponent<FieldGuideAvatarSelectButton>();
                _currentAvatars.Add(button);
                button.transform.parent = TemplateButton.transform.parent;

                button.SpeciesParent = this;
                button.AvatarIndex = i;
                button.AvatarColorIndex = c;
                // Unlocked avatars use the avatar button and locked ones use the locked button,
                // and each image takes raycasts only when its button is interactable.
                button.AvatarButton.interactable = _unlockedAvatars.Contains(i);
                button.AvatarButton.image.raycastTarget = button.AvatarButton.interactable;
                button.LockedButton.interactable = !button.AvatarButton.interactable;
                button.LockedButton.image.raycastTarget = button.LockedButton.interactable;

                button.AvatarImage.sprite = SpeciesAvatars.GetAvatarSprite(i, button.AvatarButton.interactable ? AvatarType.Portrait : AvatarType.Grey, c);
                button.Background.sprite = (i == _selectedAvatar && c == _selectedColor) ? SelectedBackground : DefaultBackground;

                (button.transform as RectTransform).anchoredPosition3D = new Vector3(
                    startPos.x + BUTTON_WIDTH * (count % GRID_WIDTH) + (BUTTON_WIDTH * GRID_WIDTH) * (count/12),
                    startPos.y - BUTTON_HEIGHT * ((count/GRID_WIDTH) % 3),
                    0
                );
                // The position set above uses column count % 4, row (count / 4) % 3 and page count
                // / 12, with each page offset by 4 × 170 = 680. Example: count 13 goes to column
                // 1, row 0, page 1. The scale is reset because assigning transform.parent keeps
                // the world scale.
                button.transform.localScale = Vector3.one;

                count++;
            }
        }

        TemplateButton.gameObject.SetActive(false);
        // The arrows appear only when the buttons fill more than one page of 12.
        LeftButton.gameObject.SetActive(count > (GRID_WIDTH * GRID_HEIGHT));
        RightButton.gameObject.SetActive(count > (GRID_WIDTH * GRID_HEIGHT));
        // Shifts the container 680 to the left for each page, so the page that holds the saved
        // selection is shown first.
        ButtonContainer.anchoredPosition = new Vector2(-BUTTON_WIDTH * GRID_WIDTH * ((_selectedAvatar * SpeciesAvatars.NumVariants + _selectedColor) / (GRID_WIDTH * GRID_HEIGHT)), ButtonContainer.anchoredPosition.y);
    }

    public void SelectAvatar(int selectedAvatar, int selectedColor) {
        // Locked avatars are ignored, while the colour index is not checked.
        if (!_unlockedAvatars.Contains(selectedAvatar))
            return;

        _selectedAvatar = selectedAvatar;
        _selectedColor = selectedColor;
        PlatformManager.Instance.UpdateSpeciesAvatar(_selectedAvatar, _selectedColor);
        Manager.SetSpeciesAvatar(_selectedAvatar, _selectedColor);
        // Closes the avatar picker once the choice has been applied.
        Manager.SetSpeciesAvatarEnabled(false);

        for (int i = 0; i < _currentAvatars.Count; i++) {
            _currentAvatars[i].Background.sprite = (_currentAvatars[i].AvatarIndex == _selectedAvatar && _currentAvatars[i].AvatarColorIndex == _selectedColor) ? SelectedBackground : DefaultBackground;
        }
    }

    public void OnLeftClick() {
        if ((_currentPage - 1) * (GRID_WIDTH * GRID_HEIGHT) >= 0) {
            _currentPage--;
        }
        else {
            // Wraps to the last page. Example: _maxShownAvatar 23 with 3 variants gives 69 / 12 =
            // page 5.
            _currentPage = Mathf.FloorToInt(_maxShownAvatar * SpeciesAvatars.NumVariants / (GRID_WIDTH * GRID_HEIGHT));
        }
        ButtonContainer.DOAnchorPosX(-BUTTON_WIDTH * GRID_WIDTH * _currentPage, TWEEN_TIME);
    }

    public void OnRightClick() {
        // Advances while the next page start, (page + 1) × 12, is within _maxShownAvatar ×
        // NumVariants. Example: 72 > 69 at page 5, so the view wraps to page 0.
        if ((_currentPage + 1) * (GRID_WIDTH * GRID_HEIGHT) <= _maxShownAvatar * SpeciesAvatars.NumVariants) {
            _currentPage++;
        }
        else {
            _currentPage = 0;
        }
        ButtonContainer.DOAnchorPosX(-BUTTON_WIDTH * GRID_WIDTH * _currentPage, TWEEN_TIME);
    }

    /// <summary>
    /// Closes the picker and keeps the current selection.
    /// </summary>
    public void OnCancel() {
        Manager.SetSpeciesAvatarEnabled(false);
    }
}
}
