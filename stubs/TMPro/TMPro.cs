// Stand-in for TextMesh Pro (namespace TMPro): text components keep their text and style; the input field and the
// dropdown hold their value and call their listeners. Nothing is drawn.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    [System.Flags]
    public enum FontStyles { Normal = 0, Bold = 1 }

    public abstract class TMP_Text : MaskableGraphic
    {
        private string _text = string.Empty;
        private Material _fontMaterial;

        public float fontSize = 36f;
        public FontStyles fontStyle;
        public Color32 faceColor = new Color32(255, 255, 255, 255);

        public string text { get => _text; set => _text = value; }

        public void SetText(string sourceText) => text = sourceText;

        // The text's own copy of its material, made on first use as TextMesh Pro does.
        public virtual Material fontMaterial
        {
            get => _fontMaterial != null ? _fontMaterial : (_fontMaterial = new Material(material));
            set => _fontMaterial = value;
        }

        public float preferredWidth => Measure().x;
        public float preferredHeight => Measure().y;
        public Vector2 GetPreferredValues() => Measure();

        // Estimated size: each character advances half the font size, a line is 1.2 font sizes high, and lines wrap at
        // the rect's width when it has one.
        private Vector2 Measure()
        {
            if (string.IsNullOrEmpty(_text))
                return new Vector2(0f, 0f);
            float advance = fontSize * 0.5f;
            float wrapWidth = rectTransform.rect.width;
            float width = 0f;
            int lines = 0;
            foreach (string line in _text.Split('\n'))
            {
                float lineWidth = line.Length * advance;
                int wrapped = wrapWidth > 0f && lineWidth > wrapWidth ? Mathf.CeilToInt(lineWidth / wrapWidth) : 1;
                lines += wrapped;
                width = Mathf.Max(width, wrapped > 1 ? wrapWidth : lineWidth);
            }
            return new Vector2(width, lines * fontSize * 1.2f);
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
        // Drawn by the MeshRenderer that TextMesh Pro requires on its object; added on first use when missing.
        public Renderer renderer => GetComponent<Renderer>() ?? gameObject.AddComponent<MeshRenderer>();
    }

    public class TMP_InputField : Selectable, IPointerClickHandler
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public class OnChangeEvent : UnityEvent<string> { }
        public class SubmitEvent : UnityEvent<string> { }

        private string _text = string.Empty;
        public TMP_Text textComponent;
        public ContentType contentType;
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
                ForceLabelUpdate();
                onValueChanged.Invoke(_text);
            }
        }

        // Shows the text in the label, masked when the field holds a password.
        public void ForceLabelUpdate()
        {
            if (textComponent != null)
                textComponent.text = contentType == ContentType.Password ? new string('*', _text.Length) : _text;
        }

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

    public class TMP_Dropdown : Selectable
    {
        [System.Serializable]
        public class OptionData
        {
            public string text;
        }

        public class DropdownEvent : UnityEvent<int> { }

        private int _value;
        public TMP_Text captionText;
        public List<OptionData> options = new List<OptionData>();
        public DropdownEvent onValueChanged = new DropdownEvent();

        // As in TextMesh Pro: ignored while there are no options, clamped to them, shown in the caption, then announced.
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

        public void AddOptions(List<OptionData> newOptions)
        {
            options.AddRange(newOptions);
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            options.Clear();
            _value = 0;
            RefreshShownValue();
        }
    }
}
