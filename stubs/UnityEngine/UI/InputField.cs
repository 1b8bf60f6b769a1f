// Stand-in for the engine's legacy input field (UnityEngine.UI.InputField): text and onValueChanged, typed characters checked by onValidateInput; no keyboard.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        public OnValidateInput onValidateInput;

        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        /// <summary>Setting it raises onValueChanged when the text changes.</summary>
        public string text
        {
            get => m_Text;
            set
            {
                value ??= string.Empty;
                if (m_Text == value) return;
                m_Text = value;
                m_OnValueChanged.Invoke(m_Text);
            }
        }

        /// <summary>Typed characters: each goes through onValidateInput, which rejects it by returning '\0'.</summary>
        protected virtual void Append(string input)
        {
            foreach (var c in input ?? string.Empty)
            {
                var accepted = onValidateInput != null ? onValidateInput(m_Text, m_Text.Length, c) : c;
                if (accepted != '\0') text = m_Text + accepted;
            }
        }
    }
}
