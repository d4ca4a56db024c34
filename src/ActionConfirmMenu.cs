using System;
using TMPro;
using UnityEngine;

namespace Chaos.UI
{
    /// <summary>
    /// Modal yes/no prompt. An action registered with a message runs only if the user confirms.
    /// </summary>
    public class ActionConfirmMenu : Singleton<ActionConfirmMenu>
    {
        public GameObject panel;
        public TextMeshProUGUI text;

        private Action action;

        /// <summary>
        /// Shows the message over the blur and keeps the action until Confirm or Cancel. A new
        /// registration replaces one still pending.
        /// </summary>
        public static void RegisterAction(string message, Action action)
        {
            var menu = Instance;

            menu.action = action;
            menu.text.text = message;

            BlurToggle.Toggle(true);
            menu.panel.SetActive(true);
        }

        /// <summary>
        /// Wired to the confirm button. The prompt closes before the action runs, so an action that
        /// opens another panel or prompt is not hidden by the close.
        /// </summary>
        public void Confirm()
        {
            var pending = action;

            Close();
            pending?.Invoke();
        }

        /// <summary>
        /// Wired to the cancel button: closes the prompt and drops the action.
        /// </summary>
        public void Cancel()
        {
            Close();
        }

        private void Close()
        {
            action = null;

            BlurToggle.Toggle(false);
            panel.SetActive(false);
        }
    }
}
