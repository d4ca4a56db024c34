/*
 * Fills a preview slot from a loot preview with an icon looked up by shortname, an amount label
 * and a detail tooltip.
 */
using static Chaos.Data.DataTable;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Chaos.UI.Components
{
	public class ItemPreview : MonoBehaviour
	{
		public RawImage icon;
		public TextMeshProUGUI text;
		public Tooltip tooltip;
		
		public void LoadItem(BaseLootProfile.LootPreview lootPreview)
		{
			// Condition is multiplied by 100 for the percentage, so 0.75 is shown as 75%.
			tooltip.tooltip = $"Item: {lootPreview.DisplayName}\nAmount: {lootPreview.Amount}\nIs Blueprint: {lootPreview.IsBlueprint}\nCondition: {lootPreview.Condition * 100}%";
			icon.texture = ItemIconLoader.GetItemIcon(lootPreview.Shortname);
			text.text = lootPreview.Amount.ToString();
		}
	}
}
