/*
 * One row of the item picker: ItemSelector.SetItemData fills it with a shortname and a label, and
 * a press sends that shortname to ItemSelector.OnSelectItem.
 */
using TMPro;
using UnityEngine;

namespace Chaos.UI
{
    public class ItemSelectorButton : MonoBehaviour
    {
        public TextMeshProUGUI buttonText;

        public string shortname;
        public string displayName;

        public void Setup(string shortname, string displayName)
        {
            buttonText.text = displayName;
            this.shortname = shortname;
        }

        public void OnButtonPressed()
        {
            ItemSelector.Instance.OnSelectItem(shortname);
        }
    }
}
