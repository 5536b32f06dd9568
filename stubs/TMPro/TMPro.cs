// Stand-in for TextMesh Pro (com.unity.textmeshpro, namespace TMPro): TMP_Text/TextMeshProUGUI keep their text and
// style (no mesh is built), TMP_InputField edits text as a typing user does (validation, character limit, events),
// TMP_Dropdown keeps its options and value and shows the chosen option in its caption.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{

    [Flags]
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64 }

    public class TMP_FontAsset : ScriptableObject { }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = "";
        [SerializeField] protected float m_fontSize = 36f;
        [SerializeField] protected FontStyles m_fontStyle = FontStyles.Normal;
        [SerializeField] protected bool m_isRichText = true;
        [SerializeField] protected Vector4 m_margin;

        public virtual string text
        {
            get => m_text;
            set { if (m_text == value) return; m_text = value ?? ""; SetVerticesDirty(); }
        }
        public void SetText(string sourceText) => text = sourceText;

        public float alpha { get => color.a; set { var c = color; c.a = value; color = c; } }
        /// <summary>
        /// Only stores the size, while TextMesh Pro also marks the mesh and layout dirty so that
        /// the text is rebuilt.
        /// </summary>
        public float fontSize { get => m_fontSize; set => m_fontSize = value; }
        public FontStyles fontStyle { get => m_fontStyle; set => m_fontStyle = value; }
        public bool richText { get => m_isRichText; set => m_isRichText = value; }
        public Vector4 margin { get => m_margin; set => m_margin = value; }
        /// <summary>
        /// Both overloads have empty bodies here, so no mesh or text info is generated, while in
        /// TextMesh Pro this call rebuilds the mesh at once.
        /// </summary>
        public virtual void ForceMeshUpdate() { }
        public virtual void ForceMeshUpdate(bool ignoreActiveState, bool forceTextReparsing = false) { }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable, IPointerClickHandler, ISubmitHandler, ITextInput
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        public enum CharacterValidation { None, Digit, Integer, Decimal, Alphanumeric, Name, Regex, EmailAddress, CustomValidator }
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }

        [SerializeField] protected TMP_Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] ContentType m_ContentType = ContentType.Standard;
        [SerializeField] LineType m_LineType = LineType.SingleLine;
        [SerializeField] CharacterValidation m_CharacterValidation = CharacterValidation.None;
        [SerializeField] int m_CharacterLimit;
        [SerializeField] bool m_ReadOnly;
        [SerializeField] protected string m_Text = "";
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] SubmitEvent m_OnSubmit = new SubmitEvent();
        [SerializeField] SelectionEvent m_OnSelect = new SelectionEvent();
        [SerializeField] SelectionEvent m_OnDeselect = new SelectionEvent();
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        OnValidateInput m_OnValidateInput;
        [NonSerialized] bool m_AllowInput;

        public TMP_Text textComponent { get => m_TextComponent; set { m_TextComponent = value; UpdateLabel(); } }
        public Graphic placeholder { get => m_Placeholder; set { m_Placeholder = value; UpdateLabel(); } }
        public ContentType contentType { get => m_ContentType; set { m_ContentType = value; EnforceContentType(); } }
        public int characterLimit { get => m_CharacterLimit; set => m_CharacterLimit = Math.Max(0, value); }
        public bool isFocused => m_AllowInput;
        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
        public SubmitEvent onSubmit { get => m_OnSubmit; set => m_OnSubmit = value; }
        public SelectionEvent onSelect { get => m_OnSelect; set => m_OnSelect = value; }
        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public OnValidateInput onValidateInput { get => m_OnValidateInput; set => m_OnValidateInput = value; }

        public string text { get => m_Text; set => SetText(value, true); }
        /// <summary>
        /// Keeps the value as given apart from dropping NUL characters; no validation or
        /// character-limit cut is applied, while TextMesh Pro runs each character through its
        /// validator and cuts the text to the character limit when text is assigned.
        /// </summary>
        protected virtual void SetText(string value, bool sendCallback = true)
        {
            if (m_Text == value) return;
            m_Text = (value ?? "").Replace("\0", string.Empty);
            if (sendCallback) m_OnValueChanged.Invoke(m_Text);
            UpdateLabel();
        }

        void EnforceContentType()
        {
            switch (m_ContentType)
            {
                case ContentType.IntegerNumber: m_CharacterValidation = CharacterValidation.Integer; m_LineType = LineType.SingleLine; break;
                case ContentType.DecimalNumber: m_CharacterValidation = CharacterValidation.Decimal; m_LineType = LineType.SingleLine; break;
                case ContentType.Alphanumeric: m_CharacterValidation = CharacterValidation.Alphanumeric; m_LineType = LineType.SingleLine; break;
                case ContentType.Name: m_CharacterValidation = CharacterValidation.Name; m_LineType = LineType.SingleLine; break;
                case ContentType.EmailAddress: m_CharacterValidation = CharacterValidation.EmailAddress; m_LineType = LineType.SingleLine; break;
                case ContentType.Pin: m_CharacterValidation = CharacterValidation.Digit; m_LineType = LineType.SingleLine; break;
                case ContentType.Standard: case ContentType.Autocorrected: case ContentType.Password: m_CharacterValidation = CharacterValidation.None; break;
            }
            UpdateLabel();
        }

        /// <summary>Shows the text (masked for passwords) in the text component; the placeholder shows when empty.</summary>
        void UpdateLabel()
        {
            if (m_TextComponent != null)
                m_TextComponent.text = m_ContentType == ContentType.Password || m_ContentType == ContentType.Pin ? new string('*', m_Text.Length) : m_Text;
            if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
        }

        protected override void OnEnable() { base.OnEnable(); m_Text ??= ""; UpdateLabel(); }
        protected override void OnDisable() { DeactivateInputField(); base.OnDisable(); }

        public void ActivateInputField()
        {
            // Focuses the field at once, while TextMesh Pro only requests activation here and
            // activates the field on its next LateUpdate.
            if (!IsActive() || !IsInteractable() || m_AllowInput) return;
            m_AllowInput = true;
        }
        public void DeactivateInputField(bool clearSelection = false)
        {
            if (!m_AllowInput) return;
            m_AllowInput = false;
            if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
            if (IsInteractable()) m_OnEndEdit.Invoke(m_Text);
            if (clearSelection && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                EventSystem.current.SetSelectedGameObject(null);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            m_OnSelect.Invoke(m_Text);
            ActivateInputField();
        }
        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
            m_OnDeselect.Invoke(m_Text);
        }
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            ActivateInputField();
        }
        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            if (!isFocused) ActivateInputField();
        }

        char Validate(string current, int pos, char ch)
        {
            switch (m_CharacterValidation)
            {
                // char.IsDigit, and char.IsLetterOrDigit in the Alphanumeric case, accept
                // non-ASCII digits and letters, while TextMesh Pro accepts only 0-9 and, for
                // Alphanumeric, A-Z and a-z.
                case CharacterValidation.Digit: return char.IsDigit(ch) ? ch : '\0';
                case CharacterValidation.Integer:
                    if (char.IsDigit(ch)) return ch;
                    return ch == '-' && pos == 0 && !current.Contains('-') ? ch : '\0';
                case CharacterValidation.Decimal:
                    if (char.IsDigit(ch)) return ch;
                    if (ch == '-' && pos == 0 && !current.Contains('-')) return ch;
                    return (ch == '.' || ch == ',') && !current.Contains('.') && !current.Contains(',') ? ch : '\0';
                case CharacterValidation.Alphanumeric: return char.IsLetterOrDigit(ch) ? ch : '\0';
                // Only filters characters, while TextMesh Pro's Name validation also changes
                // letter case to capitalise each word and refuses some spaces, hyphens and
                // apostrophes because of the characters next to them.
                case CharacterValidation.Name: return char.IsLetter(ch) || ch == ' ' || ch == '\'' || ch == '-' ? ch : '\0';
                // Any number of '@' signs and consecutive dots pass here, while TextMesh Pro's
                // EmailAddress validation allows one '@' and no two dots in a row.
                case CharacterValidation.EmailAddress: return char.IsLetterOrDigit(ch) || "@.!#$%&'*+-/=?^_`{|}~".IndexOf(ch) >= 0 ? ch : '\0';
                // Regex and CustomValidator fall through to this case and accept every character,
                // while TextMesh Pro tests them against its regex value or its input validator.
                default: return ch;
            }
        }

        /// <summary>Typing as a user: the field is cleared (select all, delete), each char goes through onValidateInput
        /// (or the content type's validation) and the character limit and raises onValueChanged; with submit, Enter
        /// follows (onSubmit then onEndEdit, or a new line in a multi-line field).</summary>
        bool ITextInput.TypeChars(string input, bool submit)
        {
            if (!IsActive() || !IsInteractable()) return false;
            ActivateInputField();
            if (m_ReadOnly) return false;
            if (m_Text.Length > 0) { m_Text = ""; m_OnValueChanged.Invoke(m_Text); UpdateLabel(); }
            foreach (char typed in input)
            {
                char c = typed == '\r' ? '\n' : typed;
                if (c == '\n' && m_LineType != LineType.MultiLineNewline) continue;
                if (m_OnValidateInput != null) c = m_OnValidateInput(m_Text, m_Text.Length, c);
                else if (m_CharacterValidation != CharacterValidation.None) c = Validate(m_Text, m_Text.Length, c);
                if (c == '\0') continue;
                if (m_CharacterLimit > 0 && m_Text.Length >= m_CharacterLimit) continue;
                m_Text += c;
                m_OnValueChanged.Invoke(m_Text);
                UpdateLabel();
            }
            if (submit && m_LineType != LineType.MultiLineNewline)
            {
                m_OnSubmit.Invoke(m_Text);
                DeactivateInputField();
            }
            return true;
        }
    }

    public class TMP_Dropdown : Selectable, IPointerClickHandler, ISubmitHandler, IOptionChooser
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] string m_Text;
            [SerializeField] Sprite m_Image;
            [SerializeField] Color m_Color = Color.white;
            public OptionData() { }
            public OptionData(string text) { m_Text = text; }
            public OptionData(Sprite image) { m_Image = image; }
            public OptionData(string text, Sprite image) { m_Text = text; m_Image = image; }
            public OptionData(string text, Sprite image, Color color) { m_Text = text; m_Image = image; m_Color = color; }
            public string text { get => m_Text; set => m_Text = value; }
            public Sprite image { get => m_Image; set => m_Image = value; }
            public Color color { get => m_Color; set => m_Color = value; }
        }
        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] TMP_Text m_CaptionText;
        [SerializeField] Image m_CaptionImage;
        [SerializeField] Graphic m_Placeholder;
        [SerializeField] int m_Value;
        [SerializeField] List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();
        [NonSerialized] bool m_Expanded;

        public TMP_Text captionText { get => m_CaptionText; set { m_CaptionText = value; RefreshShownValue(); } }
        public Graphic placeholder { get => m_Placeholder; set { m_Placeholder = value; RefreshShownValue(); } }
        public List<OptionData> options { get => m_Options; set { m_Options = value; RefreshShownValue(); } }
        public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public int value { get => m_Value; set => SetValue(value, true); }
        public void SetValueWithoutNotify(int input) => SetValue(input, false);

        void SetValue(int input, bool sendCallback)
        {
            if (input == m_Value || m_Options.Count == 0) return;
            m_Value = Mathf.Clamp(input, m_Placeholder != null ? -1 : 0, m_Options.Count - 1);
            RefreshShownValue();
            if (sendCallback) m_OnValueChanged.Invoke(m_Value);
        }

        protected override void OnEnable() { base.OnEnable(); RefreshShownValue(); }
        protected override void OnDisable() { m_Expanded = false; base.OnDisable(); }

        /// <summary>Shows the chosen option's text and image in the caption.</summary>
        public void RefreshShownValue()
        {
            var data = m_Value >= 0 && m_Value < m_Options.Count ? m_Options[m_Value] : null;
            if (m_CaptionText != null) m_CaptionText.text = data?.text ?? "";
            if (m_CaptionImage != null)
            {
                m_CaptionImage.sprite = data?.image;
                m_CaptionImage.enabled = m_CaptionImage.sprite != null;
            }
            if (m_Placeholder != null) m_Placeholder.enabled = m_Options.Count == 0 || m_Value == -1;
        }
        public void AddOptions(List<OptionData> options) { m_Options.AddRange(options); RefreshShownValue(); }
        public void AddOptions(List<string> options) { foreach (var o in options) m_Options.Add(new OptionData(o)); RefreshShownValue(); }
        public void AddOptions(List<Sprite> options) { foreach (var o in options) m_Options.Add(new OptionData(o)); RefreshShownValue(); }
        public void ClearOptions() { m_Options.Clear(); m_Value = m_Placeholder != null ? -1 : 0; RefreshShownValue(); }

        /// <summary>
        /// Only sets a flag, so no option list is built, while TextMesh Pro's Show creates the list
        /// from its template together with a blocker.
        /// </summary>
        public void Show() { if (IsActive() && IsInteractable() && !m_Expanded) m_Expanded = true; }
        public void Hide() => m_Expanded = false;
        public virtual void OnPointerClick(PointerEventData eventData) => Show();
        public virtual void OnSubmit(BaseEventData eventData) => Show();

        bool IOptionChooser.ChooseOption(string option)
        {
            if (!IsActive() || !IsInteractable()) return false;
            int index = m_Options.FindIndex(o => o.text == option);
            if (index < 0) index = m_Options.FindIndex(o => string.Equals(o.text, option, StringComparison.OrdinalIgnoreCase));
            if (index < 0 && int.TryParse(option, out var n) && n >= 0 && n < m_Options.Count) index = n;
            if (index < 0) return false;
            value = index;
            Hide();
            return true;
        }
    }
}
