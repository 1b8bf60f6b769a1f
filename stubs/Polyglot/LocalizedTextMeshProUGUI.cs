// Stand-in for Polyglot (Polyglot.LocalizedTextMeshProUGUI): writes the localized text of its key (with parameters) into the TextMeshProUGUI beside it.
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Polyglot
{
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class LocalizedTextMeshProUGUI : MonoBehaviour, ILocalize
    {
        [SerializeField]
        private string key;

        private TextMeshProUGUI text;
        private readonly List<object> parameters = new List<object>();

        public string Key
        {
            get => key;
            set
            {
                key = value;
                OnLocalize();
            }
        }

        public TextMeshProUGUI Text
        {
            get
            {
                if (text == null)
                {
                    text = GetComponent<TextMeshProUGUI>();
                    if (text == null)
                    {
                        text = gameObject.AddComponent<TextMeshProUGUI>();
                    }
                }
                return text;
            }
        }

        public void SetParameters(params object[] values)
        {
            parameters.Clear();
            if (values != null)
            {
                parameters.AddRange(values);
            }
            OnLocalize();
        }

        public void AddParameter(object value)
        {
            parameters.Add(value);
            OnLocalize();
        }

        protected virtual void OnEnable()
        {
            Localization.Instance.AddOnLocalizeEvent(this);
        }

        protected virtual void OnDisable()
        {
            Localization.Instance.RemoveOnLocalizeEvent(this);
        }

        /// <summary>Leaves the text untouched while no key is set.</summary>
        public string OnLocalize()
        {
            if (string.IsNullOrEmpty(key))
            {
                return Text.text;
            }
            string value = parameters.Count > 0
                ? Localization.GetFormat(key, parameters.ToArray())
                : Localization.Get(key);
            // Only the text is set here, whereas Polyglot's component can also change the
            // alignment for right-to-left languages such as Arabic.
            Text.text = value;
            return value;
        }
    }
}
