/*
 * Scales the spawn amounts of chosen items across the whole loot table. A searchable, virtually
 * scrolled list of every item definition lets the user toggle items. After a confirmation step,
 * each matching entry in the advanced and simple loot and NPC tables has its minimum and maximum
 * amounts multiplied by the number typed in multiplierInput. The item lists are built on first
 * open, and the search results feed the virtual scroll as its data source. Afterwards the open
 * profile is repopulated so the view shows the new amounts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Chaos.Extensions;
using Chaos.UI.Components;

namespace Chaos.UI
{
    public class ItemMultiplier : MonoBehaviour, Facepunch.VirtualScroll.IDataSource, IPointerDownHandler
    {
        public TMP_InputField searchText;
        public Facepunch.VirtualScroll.VirtualScroll virtualScroll;
        public GameObject panel;
        public TMP_InputField multiplierInput;
        /// <summary>
        /// One entry per item definition. The multiplication reads its toggles from here, whatever
        /// the current search shows.
        /// </summary>
        private List<ItemToggleData> list = new List<ItemToggleData>();
        /// <summary>
        /// Filtered subset of sortedDefinitions, in the same order. The virtual scroll draws its
        /// rows from this list.
        /// </summary>
        private List<ItemToggleData> searchDefinitions = new List<ItemToggleData>();
        /// <summary>
        /// Copy of list sorted by display name, used as the source for every search.
        /// </summary>
        private List<ItemToggleData> sortedDefinitions = new List<ItemToggleData>();

        private bool isInitialized;
        private RectTransform tr;

        protected void Awake()
        {
            tr = panel.transform as RectTransform;
        }

        /// <summary>
        /// A press outside the panel rectangle closes it. Presses while the panel is hidden are
        /// ignored.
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
        /// Builds the lists. OpenPanel calls this only while isInitialized is false. The data
        /// source is set before the first FullRebuild so the scroll reads its count from this
        /// object.
        /// </summary>
        public void Initialize()
        {
            isInitialized = true;

            foreach (var def in from p in Rust.Items.ItemManager.itemList orderby p.displayName.english select p)
            {
                list.Add(new ItemToggleData {
                    shortname = def.shortname,
                    displayName = def.displayName.english,
                    isToggled = false
                });
            }

            virtualScroll.SetDataSource(this);

            sortedDefinitions = new List<ItemToggleData>(list);
            sortedDefinitions.Sort(delegate (ItemToggleData x, ItemToggleData y)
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
        /// An entry is kept if its display name or shortname contains the search text under
        /// OrdinalIgnoreCase, so "ROCK" matches "rock". Empty text restores the full sorted list.
        /// Every change rebuilds the scroll from the new count.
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
        /// Sets every entry, including ones hidden by the current search, then rebuilds so the
        /// visible toggles redraw.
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

        /// <summary>
        /// Row index i refers to the filtered searchDefinitions, not to list.
        /// </summary>
        public void SetItemData(int i, GameObject obj)
        {
            obj.GetComponent<ItemToggle>().Setup(searchDefinitions[i]);
        }

        public float GetItemPadding(int i)
        {
            return 2;
        }

        /// <summary>
        /// The panel closes first. The multiplication runs only through the action handed to the
        /// confirmation menu.
        /// </summary>
        public void PerformMultiplication()
        {
            ClosePanel();
            ActionConfirmMenu.RegisterAction("This action is applied directly to your loot table\n\nDo you want to continue?", PerformMultiplication_Internal);
        }

        private void PerformMultiplication_Internal()
        {
            // Only the shortnames are used from here on. Each one is matched against every entry
            // in all four tables.
            var allShortnames = list.Where((x) => x.isToggled).Select((x) => x.shortname).ToArray();
            if (allShortnames.Length > 0)
            {
                // Parsed with the current culture, so in a culture that uses a comma as the
                // decimal separator, "1,5" means 1.5.
                var multi = float.Parse(multiplierInput.text, CultureInfo.CurrentCulture);

                // Advanced tables nest their items inside spawn definitions, so they go through
                // the recursive helper. Simple tables hold a flat Items array.
                foreach (var pair in Chaos.Data.DataTable.Current.loot_advanced)
                {
                    foreach (var slot in pair.Value.LootSpawnSlots)
                    {
                        MultiplyLootSpawnSlotRecursive(slot.LootDefinition, allShortnames, multi);
                    }
                }

                foreach (var pair in Chaos.Data.DataTable.Current.npcs_advanced)
                {
                    foreach (var slot in pair.Value.LootSpawnSlots)
                    {
                        MultiplyLootSpawnSlotRecursive(slot.LootDefinition, allShortnames, multi);
                    }
                }

                foreach (var pair in Chaos.Data.DataTable.Current.loot_simple)
                {
                    for (int i = 0; i < pair.Value.Items.Length; i++)
                    {
                        var item = pair.Value.Items[i];
                        if (allShortnames.Contains(item.Shortname))
                        {
                            // Both bounds are scaled by the same factor: with multiplier 1.5, min
                            // 2 and max 4 become 3 and 6.
                            item.MinAmount = item.MinAmount * multi;
                            item.MaxAmount = item.MaxAmount * multi;
                        }
                    }
                }

                foreach (var pair in Chaos.Data.DataTable.Current.npcs_simple)
                {
                    for (int i = 0; i < pair.Value.Items.Length; i++)
                    {
                        var item = pair.Value.Items[i];
                        if (allShortnames.Contains(item.Shortname))
                        {
                            item.MinAmount = item.MinAmount * multi;
                            item.MaxAmount = item.MaxAmount * multi;
                        }
                    }
                }

                PopupHandler.CreatePopupMessage(string.Format("Multiplied all {0} from loot table by {1}x", allShortnames.ToSentence(), multi), 5);
                // The current profile is repopulated only when a container is selected, so the
                // view shows the scaled amounts.
                if (!string.IsNullOrEmpty(LootProfile.Current.containerName))
                {
                    ProfilePopulator.Instance.PopulateProfileInternal(LootProfile.Current.containerName, false);
                }
            }
            else
            {
                PopupHandler.CreatePopupMessage("No items selected for multiplication", 5);
            }
        }

        /// <summary>
        /// A spawn with items is treated as a leaf, and only its own items are scaled. Its SubSpawn
        /// entries are visited only when Items is empty, and each category found there is handled
        /// the same way in turn.
        /// </summary>
        private void MultiplyLootSpawnSlotRecursive(Chaos.Data.DataTable.LootSpawn lootSpawn, string[] allShortnames, float multiplier)
        {
            if (lootSpawn.Items.Length > 0)
            {
                for (int i = 0; i < lootSpawn.Items.Length; i++)
                {
                    var item = lootSpawn.Items[i];

                    if (allShortnames.Contains(item.Shortname))
                    {
                        item.MinAmount = item.MinAmount * multiplier;
                        item.MaxAmount = item.MaxAmount * multiplier;
                    }
                }
            }
            else
            {
                for (int i = 0; i < lootSpawn.SubSpawn?.Length; i++)
                {
                    // A subspawn entry with no category is skipped.
                    if (lootSpawn.SubSpawn[i]?.Category != null)
                    {
                        MultiplyLootSpawnSlotRecursive(lootSpawn.SubSpawn[i].Category, allShortnames, multiplier);
                    }
                }
            }
        }
    }
}
