/*
 * A pooled popup menu entry that shows text and a tooltip, and runs the given action when clicked.
 * After the action it closes the whole menu.
 */
using Chaos.UI.Components;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Chaos.UI
{
    public class PopupMenuButton : PopupMenuElement
    {
        [SerializeField]
        private Button button;

        [SerializeField]
        private Tooltip tooltip;

        [SerializeField]
        private TextMeshProUGUI text;

        private Action action;

        private void Awake()
        {
            // The listener is added once per instance, and the pooled button keeps it across
            // reuse, with SetButton changing only the action it calls.
            button.onClick.AddListener(OnButtonClicked);
        }

        internal void SetButton(string text, string tooltip, Action action)
        {
            this.text.text = text;
            this.tooltip.tooltip = tooltip;
            this.action = action;
        }

        private void OnButtonClicked()
        {
            action?.Invoke();
            // Closing the menu also returns this button to its pool.
            Singleton<PopupMenu>.Instance.CloseMenu();
        }
    }
}
