/*
 * Handles the single-player explore page, where a tutorial button sets up the sequence selection
 * and loads the game scene, and the back button returns to the main page.
 */
using UnityEngine;

namespace Evo.FieldGuide {
public sealed class FieldGuideSinglePlayerExplore : FieldGuideScrollPage {
    private FieldGuideLocalScroll _parent;

    private void Awake() {
        elementGroup = GetComponent<CanvasGroup>();
        // The result is null unless Parent is a FieldGuideLocalScroll, which BackButtonToMainMenu
        // needs.
        _parent = Parent as FieldGuideLocalScroll;
    }

    public void OnTutorialClick(int index) {
        PlatformManager.Instance.SelectedSequenceType = EvoSequence.SequenceType.Tutorial;
        PlatformManager.Instance.SelectedSequenceIndex = index;
        // Every tutorial starts from its first part, index 0.
        PlatformManager.Instance.SelectedSequencePart = 0;

        Parent.Manager.LoadGameScene(new Vector3(-500, -240, -750));
    }

    public void BackButtonToMainMenu() {
        _parent.OpenMain();
    }
}
}
