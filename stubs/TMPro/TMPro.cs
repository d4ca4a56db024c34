// Stand-in for TextMeshPro (TMPro): text, input field and dropdown, as far as the scripts use them.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TextMeshProUGUI : MaskableGraphic
    {
        [SerializeField]
        private string m_text = string.Empty;

        public string text
        {
            get => m_text;
            set => m_text = value ?? string.Empty;
        }
    }

    public class TMP_InputField : Selectable
    {
        [SerializeField]
        private string m_Text = string.Empty;

        public UnityEvent<string> onValueChanged = new UnityEvent<string>();

        /// <summary>
        /// Setting a new text fires onValueChanged, as typing does.
        /// </summary>
        public string text
        {
            get => m_Text;
            set
            {
                value ??= string.Empty;
                if (m_Text != value)
                {
                    m_Text = value;
                    onValueChanged.Invoke(value);
                }
            }
        }
    }

    public class TMP_Dropdown : Selectable
    {
        [SerializeField]
        private int m_Value;

        /// <summary>
        /// TextMeshPro's options are TMP_Dropdown.OptionData entries; here they are plain strings.
        /// </summary>
        public List<string> options = new List<string>();
        public UnityEvent<int> onValueChanged = new UnityEvent<int>();

        /// <summary>
        /// TextMeshPro clamps a new value into the range of the options; this stub stores any
        /// integer.
        /// </summary>
        public int value
        {
            get => m_Value;
            set
            {
                if (m_Value != value)
                {
                    m_Value = value;
                    onValueChanged.Invoke(value);
                }
            }
        }
    }
}
