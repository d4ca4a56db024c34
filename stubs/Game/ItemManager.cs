// Stand-in for the game's code (Rust.Items): the global list of item definitions and the lookup
// by shortname, filled from the loaded game data.

using System.Collections.Generic;
using UnityEngine;

namespace Rust.Items
{
    /// <summary>
    /// All item definitions of the loaded install, in file order, and a lookup by shortname.
    /// Empty until Initialize runs.
    /// </summary>
    public static class ItemManager
    {
        public static List<ItemDefinition> itemList = new List<ItemDefinition>();

        private static readonly Dictionary<string, ItemDefinition> byShortname = new Dictionary<string, ItemDefinition>();

        /// <summary>
        /// Clears and refills the list and lookup from FileSystem.Backend. It may run again for a
        /// new scene; icons that scene loading destroyed are made again. With a duplicated
        /// shortname the lookup keeps the first definition.
        /// </summary>
        public static void Initialize()
        {
            itemList.Clear();
            byShortname.Clear();

            var backend = FileSystem.FileSystem.Backend;
            if (backend == null)
            {
                return;
            }

            foreach (var definition in backend.itemDefinitions)
            {
                if (!definition.iconSprite)
                {
                    definition.iconSprite = new Texture2D(64, 64) { name = definition.shortname };
                }

                itemList.Add(definition);
                if (!byShortname.ContainsKey(definition.shortname))
                {
                    byShortname.Add(definition.shortname, definition);
                }
            }
        }

        /// <summary>
        /// Returns null for a shortname no definition has.
        /// </summary>
        public static ItemDefinition FindItemDefinition(string shortname)
        {
            if (shortname == null)
            {
                return null;
            }

            byShortname.TryGetValue(shortname, out ItemDefinition definition);
            return definition;
        }
    }
}
