// Stand-in for Unity Localization (UnityEngine.Localization.Components.LocalizeStringEvent): a component
// that raises OnUpdateString with the text of its StringReference, now and on each change. Like the
// editor's "Localize" command, which wires OnUpdateString to the text component it was added to, it sets
// the text of a TMP_Text or Text on its own object.
using System;
using UnityEngine.Events;

namespace UnityEngine.Localization.Components
{
    public class LocalizeStringEvent : MonoBehaviour
    {
        [Serializable]
        public class UnityEventString : UnityEvent<string>
        {
        }

        [SerializeField]
        private LocalizedString m_StringReference = new LocalizedString();

        [SerializeField]
        private UnityEventString m_UpdateString = new UnityEventString();

        private bool itsIsEnabled;
        private bool itsTextWired;

        public UnityEventString OnUpdateString
        {
            get { return m_UpdateString; }
            set { m_UpdateString = value; }
        }

        public LocalizedString StringReference
        {
            get { return m_StringReference; }
            set
            {
                if (itsIsEnabled && m_StringReference != null)
                {
                    m_StringReference.StringChanged -= UpdateString;
                }
                m_StringReference = value;
                if (itsIsEnabled && m_StringReference != null)
                {
                    m_StringReference.StringChanged += UpdateString;
                }
            }
        }

        public void SetTable(string tableReference)
        {
            StringReference.TableReference = tableReference;
        }

        public void SetEntry(string entryName)
        {
            StringReference.TableEntryReference = entryName;
        }

        public void RefreshString()
        {
            if (m_StringReference != null && !m_StringReference.IsEmpty)
            {
                UpdateString(m_StringReference.GetLocalizedString());
            }
        }

        protected virtual void OnEnable()
        {
            WireText();
            itsIsEnabled = true;
            if (m_StringReference != null)
            {
                m_StringReference.StringChanged += UpdateString;
            }
        }

        protected virtual void OnDisable()
        {
            itsIsEnabled = false;
            if (m_StringReference != null)
            {
                m_StringReference.StringChanged -= UpdateString;
            }
        }

        protected virtual void UpdateString(string value)
        {
            WireText();
            OnUpdateString.Invoke(value);
        }

        /// <summary>
        /// Adds, once per component, a runtime listener that writes the text to a TMP_Text on this
        /// object, or else to a UI Text; Unity's component adds no listener itself and only invokes
        /// those set up on OnUpdateString.
        /// </summary>
        private void WireText()
        {
            if (itsTextWired)
            {
                return;
            }
            itsTextWired = true;
            TMPro.TMP_Text aTmpText = GetComponent<TMPro.TMP_Text>();
            if (aTmpText != null)
            {
                OnUpdateString.AddListener(aValue => aTmpText.text = aValue);
                return;
            }
            UnityEngine.UI.Text aText = GetComponent<UnityEngine.UI.Text>();
            if (aText != null)
            {
                OnUpdateString.AddListener(aValue => aText.text = aValue);
            }
        }
    }
}
