using Rust.Items;
using UnityEngine;

namespace Chaos.UI
{
    /// <summary>
    /// Item icons from the loaded game data.
    /// </summary>
    public static class ItemIconLoader
    {
        /// <summary>
        /// Returns the icon of the item with this shortname, or null when the item manager doesn't
        /// know it.
        /// </summary>
        public static Texture2D GetItemIcon(string shortname)
        {
            return ItemManager.FindItemDefinition(shortname)?.iconSprite;
        }
    }
}
