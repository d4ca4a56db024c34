/*
 * Deletes chosen items from every loot table. The panel works like ItemMultiplier: a searchable,
 * virtually scrolled list of all item definitions, built on first open, where the user toggles the
 * items to remove. After confirmation, the matching entries are filtered out of each advanced loot
 * and NPC spawn tree and each simple table. Their item arrays are replaced with new arrays, and
 * the open profile is repopulated so the view drops the removed items.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Chaos.Extensions;
using Chaos.Pool;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Chaos.UI
{
    public class ItemRemover : MonoBehaviour, Facepunch.VirtualScroll.IDataSource, IPointerDownHandler
    {
        public TMP_InputField searchText;
        public Facepunch.VirtualScroll.VirtualScroll virtualScroll;
        public GameObject panel;
        /// <summary>
        /// Master list whose toggles decide what is removed, whatever the current search shows.
        /// </summary>
        private List<Components.ItemToggleData> list = new List<Components.ItemToggleData>();
        /// <summary>
        /// Search results in sorted order. The virtual scroll counts and binds rows from this list.
        /// </summary>
        private List<Components.ItemToggleData> searchDefinitions = new List<Components.ItemToggleData>();
        /// <summary>
        /// Sorted copy of list that every search filters from.
        /// </summary>
        private List<Components.ItemToggleData> sortedDefinitions = new List<Components.ItemToggleData>();

        private bool isInitialized;
        private RectTransform tr;

        protected void Awake()
        {
            tr = panel.transform as RectTransform;
        }

        /// <summary>
        /// Closes the panel when a press lands outside its rectangle. Presses while the panel is
        /// hidden do nothing.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
            if (!panel.activeSelf) return;

            Vector2 localPoint;
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(tr, eventData.position, eventData.pressEventCamera, out localPoint))
            {
                if (!tr.rect.Contains(localPoint))
                {
                    ClosePanel();
                }
            }
        }

        /// <summary>
        /// Fills the lists, ordered by English display name. OpenPanel calls this only before the
        /// first initialization. The data source is set before the first rebuild.
        /// </summary>
        public void Initialize()
        {
            isInitialized = true;

            foreach (var def in from p in Rust.Items.ItemManager.itemList orderby p.displayName.english select p)
            {
                list.Add(new Components.ItemToggleData {
                    shortname = def.shortname,
                    displayName = def.displayName.english,
                    isToggled = false
                });
            }

            virtualScroll.SetDataSource(this);

            sortedDefinitions = new List<Components.ItemToggleData>(list);
            sortedDefinitions.Sort(delegate (Components.ItemToggleData x, Components.ItemToggleData y)
            {
                return x.displayName.CompareTo(y.displayName);
            });

            searchDefinitions.AddRange(sortedDefinitions);
            virtualScroll.FullRebuild();
        }

        public void OpenPanel()
        {
            if (!isInitialized) Initialize();

            BlurToggle.Toggle(true);
            panel.SetActive(true);
        }

        public void ClosePanel()
        {
            BlurToggle.Toggle(false);
            panel.SetActive(false);
        }

        /// <summary>
        /// Matches the display name or shortname as a case-insensitive substring and keeps the
        /// sorted order. An empty search shows every item.
        /// </summary>
        public void OnSearchTextChanged()
        {
            searchDefinitions.Clear();

            if (string.IsNullOrEmpty(searchText.text))
            {
                searchDefinitions.AddRange(sortedDefinitions);
            }
            else
            {
                for (int i = 0; i < sortedDefinitions.Count; i++)
                {
                    var itemDef = sortedDefinitions[i];
                    if (itemDef.displayName.Contains(searchText.text, CompareOptions.OrdinalIgnoreCase) || itemDef.shortname.Contains(searchText.text, CompareOptions.OrdinalIgnoreCase))
                    {
                        searchDefinitions.Add(itemDef);
                    }
                }
            }

            virtualScroll.FullRebuild();
        }

        /// <summary>
        /// Changes every toggle in list, not only the visible search results, so items hidden by a
        /// search are still included in the removal.
        /// </summary>
        public void ToggleAll(bool on)
        {
            list.ForEach((x) => { x.isToggled = on; });
            virtualScroll.FullRebuild();
        }

        public int GetItemCount()
        {
            return searchDefinitions.Count;
        }

        public void SetItemData(int i, GameObject obj)
        {
            obj.GetComponent<Components.ItemToggle>().Setup(searchDefinitions[i]);
        }

        public float GetItemPadding(int i)
        {
            return 2;
        }

        /// <summary>
        /// Closes the panel, then defers the removal to the confirmation menu's action.
        /// </summary>
        public void PerformRemoves()
        {
            ClosePanel();
            ActionConfirmMenu.RegisterAction("This action is applied directly to your loot table\n\nDo you want to continue?", PerformRemoves_Internal);
        }

        private void PerformRemoves_Internal()
        {
            // The set of shortnames to drop. With nothing toggled, no table is touched and a
            // message is shown instead.
            var allShortnames = list.Where((x) => x.isToggled).Select((x) => x.shortname).ToArray();
            if (allShortnames.Length > 0)
            {
                foreach (var pair in Chaos.Data.DataTable.Current.loot_advanced)
                {
                    foreach (var slot in pair.Value.LootSpawnSlots)
                    {
                        RemoveFromLootSpawnSlotRecursive(slot.LootDefinition, allShortnames);
                    }
                }

                foreach (var pair in Chaos.Data.DataTable.Current.npcs_advanced)
                {
                    foreach (var slot in pair.Value.LootSpawnSlots)
                    {
                        RemoveFromLootSpawnSlotRecursive(slot.LootDefinition, allShortnames);
                    }
                }

                foreach (var pair in Chaos.Data.DataTable.Current.loot_simple)
                {
                    // Entries are copied into a pooled list so matches can be removed without
                    // resizing the array in place. The array is then replaced and the pooled list
                    // is returned.
                    var items_updated = ListPool.Get<Chaos.Data.DataTable.ItemAmountWeighted>();
                    items_updated.AddRange(pair.Value.Items);

                    // remove items
                    for (int j = items_updated.Count - 1; j >= 0; j--)
                    {
                        // Walking backwards keeps RemoveAt from shifting entries not yet checked.
                        // For [a, b, a] with a selected, index 2 is removed, index 1 stays and
                        // index 0 is removed, leaving [b].
                        if (allShortnames.Contains(items_updated[j].Shortname))
                        {
                            items_updated.RemoveAt(j);
                        }
                    }

                    // The table gets a new array even when nothing matched.
                    pair.Value.Items = items_updated.ToArray();
                    ListPool.Free(ref items_updated);
                }

                foreach (var pair in Chaos.Data.DataTable.Current.npcs_simple)
                {
                    // Same filtering as for the simple loot tables, applied to each simple NPC
                    // table.
                    var items_updated = ListPool.Get<Chaos.Data.DataTable.ItemAmountWeighted>();
                    items_updated.AddRange(pair.Value.Items);

                    // remove items
                    for (int j = items_updated.Count - 1; j >= 0; j--)
                    {
                        if (allShortnames.Contains(items_updated[j].Shortname))
                        {
                            items_updated.RemoveAt(j);
                        }
                    }

                    pair.Value.Items = items_updated.ToArray();
                    ListPool.Free(ref items_updated);
                }

                PopupHandler.CreatePopupMessage(string.Format("Removed all {0} from loot table", allShortnames.ToSentence()), 5);
                // Like the other bulk tools, the open profile is rebuilt only if one is selected,
                // so the view drops the removed items.
                if (!string.IsNullOrEmpty(LootProfile.Current.containerName))
                {
                    ProfilePopulator.Instance.PopulateProfileInternal(LootProfile.Current.containerName, false);
                }
            }
            else
            {
                PopupHandler.CreatePopupMessage("No items selected for removal", 5);
            }
        }

        /// <summary>
        /// Filters a leaf spawn's items the same way as the simple tables. A spawn descends into
        /// its SubSpawn categories only when its Items array is empty.
        /// </summary>
        private void RemoveFromLootSpawnSlotRecursive(Chaos.Data.DataTable.LootSpawn lootSpawn, string[] allShortnames)
        {
            if (lootSpawn.Items.Length > 0)
            {
                var items_updated = ListPool.Get<Chaos.Data.DataTable.ItemAmountRanged>();
                items_updated.AddRange(lootSpawn.Items);

                // remove items
                for (int j = items_updated.Count - 1; j >= 0; j--)
                {
                    if (allShortnames.Contains(items_updated[j].Shortname))
                    {
                        items_updated.RemoveAt(j);
                    }
                }

                // A leaf that loses all its items is left with an empty array, so a later pass
                // over this spawn would descend into its SubSpawn entries instead.
                lootSpawn.Items = items_updated.ToArray();
                ListPool.Free(ref items_updated);


            }
            else
            {
                // A null SubSpawn makes the bound null, so the loop does not run; an entry with no
                // category is skipped.
                for (int i = 0; i < lootSpawn.SubSpawn?.Length; i++)
                {
                    if (lootSpawn.SubSpawn[i]?.Category != null)
                    {
                        RemoveFromLootSpawnSlotRecursive(lootSpawn.SubSpawn[i].Category, allShortnames);
                    }
                }
            }
        }
    }
}
