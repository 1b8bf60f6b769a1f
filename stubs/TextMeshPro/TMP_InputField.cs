// Stand-in for TextMesh Pro's input field (TMPro.TMP_InputField): text checked against the limit and content type, with the engine's events; no keyboard.
using System;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable, ISubmitHandler
    {
        public enum ContentType
        {
            Standard,
            Autocorrected,
            IntegerNumber,
            DecimalNumber,
            Alphanumeric,
            Name,
            EmailAddress,
            Password,
            Pin,
            Custom
        }

        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }

        [SerializeField] protected TMP_Text m_TextComponent;
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] protected int m_CharacterLimit;
        [SerializeField] protected ContentType m_ContentType = ContentType.Standard;
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();

        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }

        public int characterLimit
        {
            get => m_CharacterLimit;
            set => m_CharacterLimit = Math.Max(0, value);
        }

        public ContentType contentType
        {
            get => m_ContentType;
            set => m_ContentType = value;
        }

        /// <summary>Setting it drops what the content type rejects, cuts it to the limit, shows it, and raises onValueChanged.</summary>
        public string text
        {
            get => m_Text;
            set
            {
                var filtered = Filter(value ?? string.Empty);
                if (m_Text == filtered) return;
                m_Text = filtered;
                if (m_TextComponent != null)
                    m_TextComponent.text = m_ContentType == ContentType.Password || m_ContentType == ContentType.Pin ? new string('*', filtered.Length) : filtered;
                m_OnValueChanged.Invoke(m_Text);
            }
        }

        private string Filter(string value)
        {
            var sb = new StringBuilder(value.Length);
            foreach (var c in value)
            {
                if (m_CharacterLimit > 0 && sb.Length >= m_CharacterLimit) break;
                if (Accepts(c, sb)) sb.Append(c);
            }
            return sb.ToString();
        }

        private bool Accepts(char c, StringBuilder sofar)
        {
            switch (m_ContentType)
            {
                case ContentType.IntegerNumber:
                    return char.IsDigit(c) || (c == '-' && sofar.Length == 0);
                case ContentType.DecimalNumber:
                    return char.IsDigit(c) || (c == '-' && sofar.Length == 0) || (c == '.' && sofar.ToString().IndexOf('.') < 0);
                case ContentType.Pin:
                    return char.IsDigit(c);
                case ContentType.Alphanumeric:
                    return char.IsLetterOrDigit(c);
                // Name, EmailAddress and Autocorrected all land here and accept every character,
                // whereas TextMesh Pro applies its Name and EmailAddress character validation to
                // those types.
                default:
                    return true;
            }
        }

        /// <summary>Enter pressed: editing ends with the current text.</summary>
        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            m_OnEndEdit.Invoke(m_Text);
        }
    }
}
