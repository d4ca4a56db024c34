/*
 * Holds an item's shortname, display name and toggled state for ItemToggle.
 */
namespace Chaos.UI.Components
{
	public class ItemToggleData
	{
		public string shortname;
		public string displayName;
		public bool isToggled;
	}
}
