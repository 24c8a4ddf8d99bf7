// Stand-in for Unity (UnityEngine.UI.Selectable, Button, Scrollbar, InputField): selectable controls.
// A pressed selectable becomes the EventSystem's selected object; a selected or clicked InputField
// takes the typed characters (Input.inputString, each through onValidateInput; the first replaces the
// text, selected whole on focus), submits on Enter and ends editing when it loses the selection.
// Nothing renders.
using System;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, IPointerDownHandler, ISelectHandler, IDeselectHandler
    {
        [SerializeField] private bool m_Interactable = true;

        public bool interactable
        {
            get { return m_Interactable; }
            set
            {
                if (m_Interactable == value)
                {
                    return;
                }
                m_Interactable = value;
                if (!m_Interactable && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                {
                    EventSystem.current.SetSelectedGameObject(null);
                }
            }
        }

        public virtual bool IsInteractable()
        {
            // Unlike Unity, this ignores any CanvasGroup above the object whose interactable is
            // false; only the component's own flag counts.
            return m_Interactable;
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            if (IsInteractable() && EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            }
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
        }
    }

    /// <summary>
    /// Empty in this stub, unlike Unity's Button, which has an onClick event raised by a left click
    /// or a submit; clicking this one only selects it, through Selectable.OnPointerDown.
    /// </summary>
    public class Button : Selectable
    {
    }

    /// <summary>
    /// Empty in this stub, unlike Unity's Scrollbar, which has a value, a size and an
    /// onValueChanged event and moves with drags.
    /// </summary>
    public class Scrollbar : Selectable
    {
    }

    public class InputField : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] protected Text m_TextComponent;
        [SerializeField] protected string m_Text = "";

        private bool itsAllowInput;
        private bool itsAllSelected;

        // Unity selects the whole text when the field takes the focus: the first typed character replaces it
        public bool onFocusSelectAll { get; set; } = true;

        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public OnValidateInput onValidateInput { get; set; }

        public Text textComponent
        {
            get { return m_TextComponent; }
            set { m_TextComponent = value; UpdateLabel(); }
        }

        public bool isFocused
        {
            get { return itsAllowInput; }
        }

        // Setting the text puts each character through onValidateInput and raises onValueChanged.
        public string text
        {
            get { return m_Text; }
            set { SetText(value, true); }
        }

        protected virtual void SetText(string value, bool sendCallback)
        {
            if (m_Text == value)
            {
                return;
            }
            // Newlines and tabs are always removed here, unlike Unity, which removes them only for
            // a single-line field and also cuts the text to its character limit.
            value = (value ?? "").Replace("\0", string.Empty).Replace("\n", "").Replace("\t", "");
            if (onValidateInput != null)
            {
                string aText = "";
                foreach (char aChar in value)
                {
                    char aValid = onValidateInput(aText, aText.Length, aChar);
                    if (aValid != 0)
                    {
                        aText += aValid;
                    }
                }
                value = aText;
            }
            m_Text = value;
            if (sendCallback)
            {
                onValueChanged.Invoke(m_Text);
            }
            UpdateLabel();
        }

        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable())
            {
                return;
            }
            itsAllSelected = itsAllSelected || (!itsAllowInput && onFocusSelectAll);
            itsAllowInput = true;
        }

        public void DeactivateInputField()
        {
            if (!itsAllowInput)
            {
                return;
            }
            itsAllowInput = false;
            itsAllSelected = false;
            onEndEdit.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            ActivateInputField();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable())
            {
                return;
            }
            if (!isFocused)
            {
                ActivateInputField();
            }
        }

        protected override void OnDisable()
        {
            DeactivateInputField();
            base.OnDisable();
        }

        // The typed characters of this frame: backspace deletes, Enter submits and ends editing.
        protected virtual void LateUpdate()
        {
            if (!isFocused)
            {
                return;
            }
            foreach (char aChar in Input.inputString)
            {
                if (itsAllSelected && aChar != '\n' && aChar != '\r')
                {
                    itsAllSelected = false;
                    m_Text = "";
                }
                if (aChar == '\b')
                {
                    if (m_Text.Length > 0)
                    {
                        m_Text = m_Text.Substring(0, m_Text.Length - 1);
                        onValueChanged.Invoke(m_Text);
                        UpdateLabel();
                    }
                }
                else if (aChar == '\n' || aChar == '\r')
                {
                    onSubmit.Invoke(m_Text);
                    DeactivateInputField();
                    return;
                }
                else
                {
                    Append(aChar);
                }
            }
        }

        protected virtual void Append(char input)
        {
            if (onValidateInput != null)
            {
                input = onValidateInput(m_Text, m_Text.Length, input);
            }
            if (input == 0)
            {
                return;
            }
            m_Text += input;
            onValueChanged.Invoke(m_Text);
            UpdateLabel();
        }

        protected void UpdateLabel()
        {
            if (m_TextComponent != null)
            {
                m_TextComponent.text = m_Text;
            }
        }
    }
}
