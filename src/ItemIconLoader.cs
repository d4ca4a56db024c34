using System.Collections.Generic;
using Rust.Items;
using UnityEngine;

namespace Chaos.UI
{
    /// <summary>
    /// Item icons from the loaded game data, cached per shortname.
    /// </summary>
    public static class ItemIconLoader
    {
        private static readonly Dictionary<string, Texture2D> icons = new Dictionary<string, Texture2D>();

        /// <summary>
        /// Returns the icon of the item with this shortname, or null (not cached) when the item
        /// manager doesn't know it. A cached icon that has since been destroyed is looked up again.
        /// </summary>
        public static Texture2D GetItemIcon(string shortname)
        {
            if (string.IsNullOrEmpty(shortname))
            {
                return null;
            }

            if (icons.TryGetValue(shortname, out Texture2D icon) && icon)
            {
                return icon;
            }

            var definition = ItemManager.FindItemDefinition(shortname);
            if (definition == null)
            {
                return null;
            }

            icon = definition.iconSprite;
            icons[shortname] = icon;
            return icon;
        }
    }
}
