// Stand-in for UnityEngine.UI's selectables (Selectable, Button, Toggle, Slider, Dropdown, InputField): they hold their
// value, and a click or a changed value calls their listeners as Unity's do.
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public struct SpriteState
    {
        public Sprite highlightedSprite;
        public Sprite disabledSprite;
    }

    public struct Navigation
    {
        public Selectable selectOnUp;
        public Selectable selectOnDown;
    }

    public class Selectable : UIBehaviour
    {
        private Graphic _targetGraphic;

        public bool interactable = true;
        public SpriteState spriteState;
        public Navigation navigation;

        // Unity's Selectable takes the Graphic on its own object when none was assigned.
        public Graphic targetGraphic
        {
            get => _targetGraphic != null ? _targetGraphic : (_targetGraphic = GetComponent<Graphic>());
            set => _targetGraphic = value;
        }

        public Image image { get => targetGraphic as Image; set => targetGraphic = value; }

        // Interactable unless switched off here or by an enclosing CanvasGroup.
        public virtual bool IsInteractable()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group == null || !group.enabled)
                    continue;
                if (!group.interactable)
                    return false;
                if (group.ignoreParentGroups)
                    break;
            }
            return interactable;
        }

        /// <summary>
        /// This gives the assigned selectOnUp or selectOnDown in every case. Unity does so only in
        /// Explicit navigation mode; in other modes it searches for the nearest selectable in that
        /// direction.
        /// </summary>
        public Selectable FindSelectableOnUp() => navigation.selectOnUp;
        public Selectable FindSelectableOnDown() => navigation.selectOnDown;

        protected bool CanPress(PointerEventData eventData) =>
            eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable();
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (CanPress(eventData))
                onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool> { }

        private bool _isOn;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get => _isOn;
            set
            {
                if (_isOn == value)
                    return;
                _isOn = value;
                onValueChanged.Invoke(value);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (CanPress(eventData))
                isOn = !isOn;
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }

        private float _minValue;
        private float _maxValue = 1f;
        private float _value;
        public SliderEvent onValueChanged = new SliderEvent();

        public float minValue { get => _minValue; set { _minValue = value; Set(_value); } }
        public float maxValue { get => _maxValue; set { _maxValue = value; Set(_value); } }
        public float value { get => _value; set => Set(value); }

        private void Set(float input)
        {
            float newValue = Mathf.Clamp(input, _minValue, _maxValue);
            if (_value == newValue)
                return;
            _value = newValue;
            onValueChanged.Invoke(newValue);
        }
    }

    public class Dropdown : Selectable
    {
        [System.Serializable]
        public class OptionData
        {
            public string text;
        }

        public class DropdownEvent : UnityEvent<int> { }

        private int _value;
        public Text captionText;
        public List<OptionData> options = new List<OptionData>();
        public DropdownEvent onValueChanged = new DropdownEvent();

        // As in Unity: ignored while there are no options, clamped to them, shown in the caption, then announced.
        public int value
        {
            get => _value;
            set
            {
                if (value == _value || options.Count == 0)
                    return;
                _value = Mathf.Clamp(value, 0, options.Count - 1);
                RefreshShownValue();
                onValueChanged.Invoke(_value);
            }
        }

        public void RefreshShownValue()
        {
            if (captionText != null)
                captionText.text = _value < options.Count ? options[_value].text : string.Empty;
        }
    }

    public class InputField : Selectable, IPointerClickHandler
    {
        public class OnChangeEvent : UnityEvent<string> { }
        public class SubmitEvent : UnityEvent<string> { }

        private string _text = string.Empty;
        public Text textComponent;
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();

        public bool isFocused { get; private set; }

        public string text
        {
            get => _text;
            set
            {
                value = value ?? string.Empty;
                if (_text == value)
                    return;
                _text = value;
                if (textComponent != null)
                    textComponent.text = _text;
                onValueChanged.Invoke(_text);
            }
        }

        /// <summary>
        /// Focus is set at once in this stub. Unity only flags the field here and focuses it on a
        /// later update, so isFocused stays false until then.
        /// </summary>
        public void ActivateInputField() => isFocused = true;

        public void DeactivateInputField()
        {
            if (!isFocused)
                return;
            isFocused = false;
            onEndEdit.Invoke(_text);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (CanPress(eventData))
                ActivateInputField();
        }
    }
}
