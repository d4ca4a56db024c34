/*
 * A pooled popup menu entry that shows one line of text and has no action.
 */
using TMPro;
using UnityEngine;

namespace Chaos.UI
{
    public class PopupMenuLabel : PopupMenuElement
    {
        [SerializeField]
        private TextMeshProUGUI text;

        internal void SetText(string text)
        {
            this.text.text = text;
        }
    }
}
