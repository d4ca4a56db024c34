/*
 * Binds a UI toggle to an ItemToggleData, showing its display name and state and writing each
 * change of the toggle back into that same object.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Chaos.UI.Components
{
	public class ItemToggle : MonoBehaviour
	{
		public Toggle toggle;
		public TextMeshProUGUI text;

		private ItemToggleData itemToggleData;

		public void Setup(ItemToggleData itemToggleData)
		{
			this.itemToggleData = itemToggleData;

			text.text = itemToggleData.displayName;
			toggle.isOn = itemToggleData.isToggled;
		}

		public void OnToggled()
		{
			itemToggleData.isToggled = toggle.isOn;
		}
	}
}
