/*
 * Runs the quick-play page, where the player builds a list of AI opponents by dragging portraits
 * from four paged difficulty rows onto a fixed row of player slots. Awake links every draggable
 * and slot back to this page and fills slots from PlatformManager's stored AI list. AddAI,
 * ReplaceAI and RemoveAI keep that list and the slot row in step, with _aiCount counting the
 * filled leading slots. Drag input arrives as hover, begin, drag and end calls that share
 * _currentDraggable and _currentDroppable. Update pulses a glow on a shared material while the
 * page is idle, and StartSPGame launches the match.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using DarkTonic.MasterAudio;
using Core.API;

namespace Evo
{
  namespace FieldGuide
  {
    public sealed class FieldGuideQuickPlay : FieldGuideScrollPage
    {
      public Button PlayNowButton;
      public TextMeshProUGUI PlayerOneName;
      public Material SelectGlowMaterial;
      public RectTransform AIContainer;
      

      /// <summary>
      /// Portrait rows, one per difficulty; Awake sets each entry's personality from its position
      /// in its list.
      /// </summary>
      public List<FieldGuideAIDraggable> EasyPersonalities = new List<FieldGuideAIDraggable>();
      public List<FieldGuideAIDraggable> MediumPersonalities = new List<FieldGuideAIDraggable>();
      public List<FieldGuideAIDraggable> HardPersonalities = new List<FieldGuideAIDraggable>();
      public List<FieldGuideAIDraggable> ExpertPersonalities = new List<FieldGuideAIDraggable>();

      /// <summary>
      /// Player slots in order; the first _aiCount hold AIs and the rest are empty. Awake reads
      /// slot 0, so the list must not be empty.
      /// </summary>
      public List<FieldGuidePlayerDroppable> SelectedPersonalities = new List<FieldGuidePlayerDroppable>();

      public RectTransform DragBox;
      public Animator DragAnimator;
      public ColorAvatar DragAvatar;
      public Sprite EasyLargePaint;
      public Sprite MediumLargePaint;
      public Sprite HardLargePaint;
      public Sprite ExpertLargePaint;
      public Sprite EasySmallPaint;
      public Sprite MediumSmallPaint;
      public Sprite HardSmallPaint;
      public Sprite ExpertSmallPaint;
      public Sprite HostSmallPaint;
      public Sprite HumanSmallPaint;

      FieldGuideLocalScroll _parent;
      Canvas _canvas;

      /// <summary>
      /// _currentDraggable is set on hover and is read when a drag begins; _currentDroppable is the
      /// slot that will receive the drop.
      /// </summary>
      GameObject _dragObject;
      FieldGuideAIDraggable _currentDraggable;
      FieldGuidePlayerDroppable _currentDroppable;

      bool _hovering;
      bool _dragging;
      bool _dragScale = true;
      int _dragID;
      /// <summary>
      /// Number of filled slots, kept equal to PlatformManager's AI count by the add and remove
      /// methods.
      /// </summary>
      int _aiCount;

      /// <summary>
      /// World-space x of the first slot, captured once in Awake and used as the reference point
      /// for drag scaling.
      /// </summary>
      float _dragXDistance;
      /// <summary>
      /// Index of the difficulty page shown, 0 to 3, wrapping in both directions.
      /// </summary>
      int _aiPage;

      bool _initialGlow = true;
      /// <summary>
      /// Starts at -10 so the first idle check in Update already passes when the page is first
      /// visible.
      /// </summary>
      float _lastInteractionTime = -10f;
      Sequence _glowSequence;

      const int MINIMUM_AI = 1;

      const float TWEEN_TIME = 0.5f;
      const int PAGE_WIDTH = 600;

      const int EXPERT_PAGE = 3;

      const int CLOSED_LOCATION_Y = 1100;
      const int OPEN_LOCATION_Y = -40;
      const int HOVER_LOCATION_X = 150;

      const float OPEN_MOVEMENT_TIME = 0.5f;
      const float CLOSED_MOVEMENT_TIME = 0.25f;

      const float DRAG_SCALE_DISTANCE_X = 9f;

      const float GLOW_TIME = 2f;
      const float SUSTAIN_TIME = 0f;

      const float INITIAL_GLOW_TIME = 1f;
      const float REPEAT_GLOW_TIME = 3f;

      const string AI_EASY_TYPE = "AI_Easy";
      const string AI_MEDIUM_TYPE = "AI_Medium";
      const string AI_HARD_TYPE = "AI_Hard";
      const string AI_EXPER_TYPE = "AI_Expert";

      const string AI_CARNIVORE_DESCRIPTION = "AI_Carnivore_Description";
      const string AI_DEFENSE_DESCRIPTION = "AI_Defender_Description";
      const string AI_EASY_DESCRIPTION = "AI_Beginner_Description";
      const string AI_GLUTTON_DESCRIPTION = "AI_Glutton_Description";
      const string AI_HARD_DESCRIPTION = "AI_Advanced_Description";
      const string AI_MEDIUM_DESCRIPTION = "AI_Intermediate_Description";
      const string AI_PROLIFERATOR_DESCRIPTION = "AI_Proliferator_Description";
      const string AI_SCAVENGER_DESCRIPTION = "AI_Scavenger_Description";

      const string DRAG_DOWN = "ScaleDown";
      const string DRAG_UP = "ScaleUp";

      const string ON_REMOVE = "OnRemove";

      const string PLAYER_SELECT_SFX = "Player Slot";
      const string PLAYER_REMOVE_SFX = "Player Subtract";

      void Awake()
      {
        _canvas = GetComponentInParent<Canvas>();

        elementGroup = GetComponent<CanvasGroup>();
        GetComponentsInChildren<ColorAvatar>(true, subAvatars);

        // Direct cast, so it throws if Parent is not a FieldGuideLocalScroll.
        _parent = (FieldGuideLocalScroll)Parent;

        _dragObject = DragBox.gameObject;

        _dragXDistance = SelectedPersonalities[0].transform.position.x;

        DragAvatar.Initialize();

        // Position in each row picks the personality, for example index 2 gives Defender, and the
        // loop fixes the difficulty. Entries past index 5 all become Balanced.
        for (int i = 0; i < EasyPersonalities.Count; i++)
        {
          EasyPersonalities[i].SPParent = this;
          EasyPersonalities[i].Personality = GetPersonalityIndex(i);
          EasyPersonalities[i].Difficulty = AIDifficulty.Beginner;
          EasyPersonalities[i].InitializeDraggable();
        }

        for (int i = 0; i < MediumPersonalities.Count; i++)
        {
          MediumPersonalities[i].SPParent = this;
          MediumPersonalities[i].Personality = GetPersonalityIndex(i);
          MediumPersonalities[i].Difficulty = AIDifficulty.Intermediate;
          MediumPersonalities[i].InitializeDraggable();
        }

        for (int i = 0; i < HardPersonalities.Count; i++)
        {
          HardPersonalities[i].SPParent = this;
          HardPersonalities[i].Personality = GetPersonalityIndex(i);
          HardPersonalities[i].Difficulty = AIDifficulty.Advanced;
          HardPersonalities[i].InitializeDraggable();
        }

        for (int i = 0; i < ExpertPersonalities.Count; i++)
        {
          ExpertPersonalities[i].SPParent = this;
          ExpertPersonalities[i].Personality = GetPersonalityIndex(i);
          ExpertPersonalities[i].Difficulty = AIDifficulty.Expert;
          ExpertPersonalities[i].InitializeDraggable();
        }

        for (int i = 0; i < SelectedPersonalities.Count; i++)
        {
          SelectedPersonalities[i].PlayerIndex = i;
          SelectedPersonalities[i].Interactable = true;
          SelectedPersonalities[i].SPParent = this;
        }

        // Restores the AIs already stored in PlatformManager. AICount must not exceed the slot
        // count, or indexing the slots throws.
        _aiCount = PlatformManager.Instance.AICount;

        for (int i = 0; i < _aiCount; i++)
        {
          SelectedPersonalities[i].Difficulty = PlatformManager.Instance.GetAIDifficulty(i);
          SelectedPersonalities[i].Personality = PlatformManager.Instance.GetAIPersonality(i);
          SelectedPersonalities[i].ActivateDroppable();
        }

        if (_aiCount >= MINIMUM_AI)
        {
          EnablePlayNowButton();
        }
        else
        {
          DisablePlayNowButton();
        }

        // Infinite loop that ramps the material opacity from its current value to 1 over 2 s, then
        // back to 0 over 2 s. The sustain intervals are zero, so there is no hold at the peak.
        // Update decides when the loop restarts.
        _glowSequence = DOTween.Sequence();
        _glowSequence.SetLoops(-1);
        _glowSequence.Append(DOTween.To(() => HighlightValue, x => HighlightValue = x, 1f, GLOW_TIME).SetEase(Ease.Linear));
        _glowSequence.AppendInterval(SUSTAIN_TIME);
        _glowSequence.Append(DOTween.To(() => HighlightValue, x => HighlightValue = x, 0, GLOW_TIME).SetEase(Ease.Linear));
        _glowSequence.AppendInterval(SUSTAIN_TIME);
      }

      #region MonoBehaviour

      /// <summary>
      /// Restarts the glow once the player has been idle long enough: 1 s for the first glow, 3 s
      /// for every later one, counted from the last interaction or the last restart. Hovering or
      /// dragging holds the glow back, and a hidden page rewinds it.
      /// </summary>
      void Update()
      {
        UpdateOpacity();

        if (Visible && !_hovering && !_dragging)
        {
          // For example, with the last restart at t=10 and _initialGlow false, the next restart
          // happens on the first frame after t=13, unless an interaction moves the mark.
          if (Time.time > _lastInteractionTime + (_initialGlow ? INITIAL_GLOW_TIME : REPEAT_GLOW_TIME))
          {
            _lastInteractionTime = Time.time;
            _initialGlow = false;
            _glowSequence.Restart(true);
          }
        }
        if (!Visible)
        {
          _glowSequence.Rewind(true);
        }
      }

      #endregion

      #region AI Management

      /// <summary>
      /// Opacity of the shared glow material. Every object that uses SelectGlowMaterial pulses
      /// together.
      /// </summary>
      float HighlightValue
      {
        get
        {
          return SelectGlowMaterial.GetFloat("_Opacity");
        }

        set
        {
          SelectGlowMaterial.SetFloat("_Opacity", value);
        }
      }

      /// <summary>
      /// Steps back one page and wraps from 0 to 3. The container slides to x = -600 * page, so
      /// page 2 sits at -1200.
      /// </summary>
      public void OnLeftClick()
      {
        if (_aiPage - 1 >= 0)
        {
          _aiPage--;
        }else
        {
          _aiPage = 3;
        }
        AIContainer.DOAnchorPosX(-PAGE_WIDTH * _aiPage, TWEEN_TIME);
      }

      /// <summary>
      /// Steps forward one page and wraps from 3 to 0, with the same x = -600 * page offset.
      /// </summary>
      public void OnRightClick()
      {
        if (_aiPage + 1 < 4)
        {
          _aiPage++;
        }
        else
        {
          _aiPage = 0;
        }
        AIContainer.DOAnchorPosX(-PAGE_WIDTH * _aiPage, TWEEN_TIME);
      }

      /// <summary>
      /// Appends an AI to the first empty slot and to PlatformManager. When every slot is full the
      /// call does nothing.
      /// </summary>
      public void AddAI(AIDifficulty difficulty, AIPersonality personality)
      {
        if (_aiCount < SelectedPersonalities.Count)
        {
          _lastInteractionTime = Time.time;
          MasterAudio.PlaySoundAndForget(PLAYER_SELECT_SFX);
          PlatformManager.Instance.AddAI(difficulty, personality);
          SelectedPersonalities[_aiCount].Difficulty = difficulty;
          SelectedPersonalities[_aiCount].Personality = personality;
          SelectedPersonalities[_aiCount].ActivateDroppable();
          SelectedPersonalities[_aiCount].Action.Play();
          _aiCount++;
          // Reaching one AI shows the play button.
          if (_aiCount >= MINIMUM_AI)
          {
            EnablePlayNowButton();
          }
        }
      }

      /// <summary>
      /// Overwrites an occupied slot in place; the count does not change. Indexes at or beyond
      /// _aiCount are ignored.
      /// </summary>
      public void ReplaceAI(int index, AIDifficulty difficulty, AIPersonality personality)
      {
        if (_aiCount > 0 && index < _aiCount)
        {
          _lastInteractionTime = Time.time;
          MasterAudio.PlaySoundAndForget(PLAYER_SELECT_SFX);
          PlatformManager.Instance.ReplaceAI(index, difficulty, personality);
          SelectedPersonalities[index].Difficulty = difficulty;
          SelectedPersonalities[index].Personality = personality;
          SelectedPersonalities[index].ActivateDroppable();
          SelectedPersonalities[index].Action.Play();
        }
      }

      /// <summary>
      /// Removes an AI and shifts every later slot left so filled slots stay contiguous. For
      /// example, with 3 AIs and index 0, slot 0 takes slot 1's data, slot 1 takes slot 2's, then
      /// slot 2 is emptied and the count drops to 2.
      /// </summary>
      public void RemoveAI(int index)
      {
        if (_aiCount > 0 && index < _aiCount)
        {
          _lastInteractionTime = Time.time;
          MasterAudio.PlaySoundAndForget(PLAYER_REMOVE_SFX);
          PlatformManager.Instance.RemoveAI(index);

          for (int i = index + 1; i < _aiCount; i++)
          {
            SelectedPersonalities[i - 1].Difficulty = SelectedPersonalities[i].Difficulty;
            SelectedPersonalities[i - 1].Personality = SelectedPersonalities[i].Personality;
            SelectedPersonalities[i - 1].ActivateDroppable();
            // Only the slots that received shifted data play the remove animation, and only if
            // they have an animator.
            if (SelectedPersonalities[i - 1].RemoveAnimator != null)
            {
              SelectedPersonalities[i - 1].RemoveAnimator.SetTrigger(ON_REMOVE);
            }
          }
          // Pre-decrement: empties the old last slot and updates the count in one step.
          SelectedPersonalities[--_aiCount].DeactivateDroppable();

          if (_aiCount < 1)
          {
            DisablePlayNowButton();
          }
        }
      }

      #endregion

      #region Drag and Drop

      public bool IsHovering
      {
        get
        {
          return _hovering;
        }
      }

      /// <summary>
      /// Hovers that arrive during a drag are ignored, so the dragged portrait cannot be swapped
      /// mid-drag.
      /// </summary>
      public void OnHoverOver(FieldGuideAIDraggable current)
      {
        if (!_dragging)
        {
          _lastInteractionTime = Time.time;
          _hovering = true;
          _currentDraggable = current;
        }
      }

      /// <summary>
      /// During a drag this also tells the hovered portrait to end its hover state, then clears the
      /// hover reference.
      /// </summary>
      public void OnHoverOut()
      {
        _lastInteractionTime = Time.time;
        if (_dragging && _currentDraggable != null)
        {
          _currentDraggable.HoverOut();
        }
        _hovering = false;
        _currentDraggable = null;
      }

      public bool IsDragging
      {
        get
        {
          return _dragging;
        }
      }

      public int DragID
      {
        get
        {
          return _dragID;
        }
      }

      /// <summary>
      /// Needs a prior OnHoverOver, because the avatar is built from _currentDraggable. The pointer
      /// id is stored so the other drag calls can match the same touch or mouse.
      /// </summary>
      public void OnBeginDrag(PointerEventData dragData)
      {
        _lastInteractionTime = Time.time;
        _dragging = true;
        _dragID = dragData.pointerId;
        _dragObject.SetActive(true);
        DragAvatar.SetAvatar(Parent.Manager.PlayerAvatars.GetAIAvatarSprite(_currentDraggable.Difficulty, _currentDraggable.Personality, 0),
                             Parent.Manager.PlayerAvatars.GetAIPrimaryColor(_currentDraggable.Difficulty, _currentDraggable.Personality),
                             Parent.Manager.PlayerAvatars.GetAISecondaryColor(_currentDraggable.Difficulty, _currentDraggable.Personality));

        // Has to run after SetAvatar. With _dragging already true it calls HoverOut on the
        // draggable and then nulls _currentDraggable.
        OnHoverOut();
        OnDrag(dragData);
        // The target is the next empty slot. When all slots are full there is no target, and a
        // leftover _currentDroppable from an earlier drag stays unset because OnEndDrag clears it.
        if (_aiCount < SelectedPersonalities.Count)
        {
          _currentDroppable = SelectedPersonalities[_aiCount];
          _currentDroppable.OnBeginDrag();
        }
        // Reset to true, so the first move of the next drag compares against the scaled-up state.
        _dragScale = true;
      }

      public void OnDrag(PointerEventData dragData)
      {
        _lastInteractionTime = Time.time;
        Vector3 worldPosition;
        // Converts the pointer's screen position to a world point on the drag box plane with the
        // canvas camera. The box only moves when that conversion succeeds.
        if (RectTransformUtility.ScreenPointToWorldPointInRectangle(DragBox, dragData.position, _canvas.worldCamera, out worldPosition))
        {
          DragBox.position = worldPosition;

          bool scale = _dragScale;
          // True when the box is more than 9 units left of the first slot. For example, with the
          // slot at x=20, a box at x=5 gives 15 and scales up, while a box at x=15 gives 5 and
          // scales down.
          _dragScale = (_dragXDistance - DragBox.position.x) > DRAG_SCALE_DISTANCE_X;
          // Triggers fire only when the flag flips, and the opposite trigger is reset first so a
          // queued one cannot play afterward.
          if (scale != _dragScale)
          {
            DragAnimator.ResetTrigger(_dragScale ? DRAG_DOWN : DRAG_UP);
            DragAnimator.SetTrigger(_dragScale ? DRAG_UP : DRAG_DOWN);
          }
        }
      }

      /// <summary>
      /// Ends the drag, hides the drag box and notifies the target slot, if there is one.
      /// </summary>
      public void OnEndDrag()
      {
        _lastInteractionTime = Time.time;
        _dragging = false;
        _dragObject.SetActive(false);
        if (_currentDroppable != null)
        {
          _currentDroppable.OnEndDrag();
        }
        _currentDroppable = null;
      }
      #endregion

      #region Sinlge Player

      void EnablePlayNowButton()
      {
        PlayNowButton.gameObject.SetActive(true);
      }

      void DisablePlayNowButton()
      {
        PlayNowButton.gameObject.SetActive(false);
      }

      /// <summary>
      /// Starts a match with no sequence type and a random biome, then asks the manager to load the
      /// game scene from the button's position.
      /// </summary>
      public void StartSPGame()
      {
        PlatformManager.Instance.SelectedSequenceType = EvoSequence.SequenceType.None;
        // With ints, Random.Range excludes the upper bound, so the value is from 0 up to the
        // enum's value count minus one, cast to Biome.
        PlatformManager.Instance.SelectedBiome = (Biome)Random.Range(0, System.Enum.GetValues(typeof(Biome)).Length);
        Parent.Manager.LoadGameScene(PlayNowButton.transform.position);
      }
        #endregion

        #region Personality Definitions
      /// <summary>
      /// Maps a row position to a personality in a fixed order. Any index outside 0 to 5 falls back
      /// to Balanced.
      /// </summary>
      public AIPersonality GetPersonalityIndex(int index)
      {
        switch (index)
        {
          case 0: return AIPersonality.Balanced;
          case 1: return AIPersonality.Carnivore;
          case 2: return AIPersonality.Defender;
          case 3: return AIPersonality.Glutton;
          case 4: return AIPersonality.Proliferator;
          case 5: return AIPersonality.Scavenger;
          default: return AIPersonality.Balanced;
        }
      }

      /// <summary>
      /// Builds a localization key from enum names; for example, Expert with Carnivore gives
      /// "AI_Expert_Carnivore_Name".
      /// </summary>
      public string GetNameKey(AIDifficulty difficulty, AIPersonality personality)
      {
        return "AI_" + difficulty.ToString() + "_" + personality.ToString() + "_Name";
      }

      /// <summary>
      /// Only Balanced depends on difficulty: Beginner and Intermediate get their own keys, while
      /// Advanced and Expert share one. Every other personality has one key for all difficulties.
      /// Any case that is not matched falls through to the beginner key.
      /// </summary>
      public string GetDescriptionKey(AIDifficulty difficulty, AIPersonality personality)
      {
        switch (personality)
        {
          case AIPersonality.Balanced:
            switch (difficulty)
            {
              case AIDifficulty.Beginner:
                return AI_EASY_DESCRIPTION;
              case AIDifficulty.Intermediate:
                return AI_MEDIUM_DESCRIPTION;
              case AIDifficulty.Advanced:
              case AIDifficulty.Expert:
                return AI_HARD_DESCRIPTION;
            }
            break;
          case AIPersonality.Carnivore:
            return AI_CARNIVORE_DESCRIPTION;
          case AIPersonality.Defender:
            return AI_DEFENSE_DESCRIPTION;
          case AIPersonality.Glutton:
            return AI_GLUTTON_DESCRIPTION;
          case AIPersonality.Proliferator:
            return AI_PROLIFERATOR_DESCRIPTION;
          case AIPersonality.Scavenger:
            return AI_SCAVENGER_DESCRIPTION;
        }

        return AI_EASY_DESCRIPTION;
      }

      /// <summary>
      /// Difficulty to type-label key. A value that is not listed returns the easy key.
      /// </summary>
      public string GetTypeKey(AIDifficulty difficulty)
      {
        switch (difficulty)
        {
          case AIDifficulty.Beginner:
            return AI_EASY_TYPE;
          case AIDifficulty.Intermediate:
            return AI_MEDIUM_TYPE;
          case AIDifficulty.Advanced:
            return AI_HARD_TYPE;
          case AIDifficulty.Expert:
            return AI_EXPER_TYPE;
        }
        return AI_EASY_TYPE;
      }

      /// <summary>
      /// Difficulty to large background sprite, with the easy sprite as fallback.
      /// </summary>
      public Sprite GetLargePaint(AIDifficulty difficulty)
      {
        switch (difficulty)
        {
          case AIDifficulty.Beginner:
            return EasyLargePaint;
          case AIDifficulty.Intermediate:
            return MediumLargePaint;
          case AIDifficulty.Advanced:
            return HardLargePaint;
          case AIDifficulty.Expert:
            return ExpertLargePaint;
        }
        return EasyLargePaint;
      }

      /// <summary>
      /// Difficulty to small background sprite, with the easy sprite as fallback.
      /// </summary>
      public Sprite GetSmallPaint(AIDifficulty difficulty)
      {
        switch (difficulty)
        {
          case AIDifficulty.Beginner:
            return EasySmallPaint;
          case AIDifficulty.Intermediate:
            return MediumSmallPaint;
          case AIDifficulty.Advanced:
            return HardSmallPaint;
          case AIDifficulty.Expert:
            return ExpertSmallPaint;
        }
        return EasySmallPaint;
      }
        #endregion

      public void BackClick()
      {
        _parent.OpenMain();
      }

      /// <summary>
      /// Opening or closing the page counts as an interaction, which delays the next glow restart.
      /// </summary>
      public override void OnOpenPage()
      {
        _lastInteractionTime = Time.time;
      }

      public override void OnClosePage()
      {
        _lastInteractionTime = Time.time;
      }
    }
  }
}
