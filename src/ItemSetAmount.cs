/*
 * Sets the minimum and maximum amount of chosen items across the loot tables in DataTable.Current.
 * The panel lists all game items as ItemToggleData rows, built lazily on the first OpenPanel. The
 * search box filters searchDefinitions by display name or shortname, while the toggle states are
 * read from list. PerformAmountSet closes the panel and routes the edit through a confirmation.
 * PerformAmountSet_Internal then writes the amounts into advanced loot containers and NPCs through
 * nested spawn categories, writes them into simple ones directly, and rebuilds the current
 * profile.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Chaos.Data;
using static Chaos.Data.DataTable;
using Chaos.Extensions;
using Chaos.UI.Components;
using Facepunch.VirtualScroll;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Chaos.UI
{
    public class ItemSetAmount : MonoBehaviour, IDataSource, IPointerDownHandler
    {
        public TMP_InputField searchText;
        public VirtualScroll virtualScroll;
        public GameObject panel;
        public TMP_InputField minInput;
        public TMP_InputField maxInput;

        /// <summary>
        /// Set at the start of Initialize so that OpenPanel builds the lists only once.
        /// </summary>
        private bool isInitialized;
        private RectTransform tr;

        /// <summary>
        /// Every item in display-name order; the selection is read from here, so a toggled item
        /// still counts while the search hides it.
        /// </summary>
        private readonly List<ItemToggleData> list = new List<ItemToggleData>();

        /// <summary>
        /// Rows currently shown by the virtual scroll; the indices passed to SetItemData refer to
        /// this list.
        /// </summary>
        private readonly List<ItemToggleData> searchDefinitions = new List<ItemToggleData>();
        private List<ItemToggleData> sortedDefinitions = new List<ItemToggleData>();

        protected void Awake()
        {
            tr = panel.transform as RectTransform;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Don't do anything when the window isn't open
            if (!panel.activeSelf) return;

            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(tr, eventData.position, eventData.pressEventCamera, out var localMousePosition))
            {
                if (!tr.rect.Contains(localMousePosition))
                {
                    ClosePanel();
                }
            }
        }

        public void Initialize()
        {
            isInitialized = true;
            // OrderBy uses the default string comparer, which matches the CompareTo sort applied
            // to sortedDefinitions below.
            var sorted = Rust.Items.ItemManager.itemList.OrderBy(x => x.displayName.english);
            foreach (var definition in sorted)
            {
                var data = new ItemToggleData
                {
                    shortname = definition.shortname, displayName = definition.displayName.english, isToggled = false
                };

                list.Add(data);
            }

            virtualScroll.SetDataSource(this);
            sortedDefinitions = new List<ItemToggleData>(list);
            sortedDefinitions.Sort((x, y) => x.displayName.CompareTo(y.displayName));
            searchDefinitions.AddRange(sortedDefinitions);
            virtualScroll.FullRebuild();
        }

        public void OpenPanel()
        {
            if (!isInitialized)
            {
                Initialize();
            }

            BlurToggle.Toggle(true);
            panel.SetActive(true);
        }

        public void ClosePanel()
        {
            BlurToggle.Toggle(false);
            panel.SetActive(false);
        }

        public void OnSearchTextChanged()
        {
            searchDefinitions.Clear();

            if (string.IsNullOrEmpty(searchText.text))
            {
                searchDefinitions.AddRange(sortedDefinitions);
            }
            else
            {
                for (var i = 0; i < sortedDefinitions.Count; i++)
                {
                    var definition = sortedDefinitions[i];

                    // Matches on either field, e.g. typing a shortname finds the item even when
                    // its display name differs.
                    if (definition.displayName.Contains(searchText.text, CompareOptions.OrdinalIgnoreCase) || definition.shortname.Contains(searchText.text, CompareOptions.OrdinalIgnoreCase))
                    {
                        searchDefinitions.Add(definition);
                    }
                }
            }

            virtualScroll.FullRebuild();
        }

        public void ToggleAll(bool on)
        {
            // Applies to every item in list, including ones hidden by the current search; the
            // rebuild then redraws the visible rows.
            list.ForEach(x => x.isToggled = on);
            virtualScroll.FullRebuild();
        }

        #region IDataSource

        public int GetItemCount() => searchDefinitions.Count;

        public void SetItemData(int i, GameObject obj)
        {
            obj.GetComponent<ItemToggle>().Setup(searchDefinitions[i]);
        }

        public float GetItemPadding(int i) => 2;

        #endregion IDataSource

        public void PerformAmountSet()
        {
            ClosePanel();
            // The table is only changed when PerformAmountSet_Internal runs as the registered
            // action.
            ActionConfirmMenu.RegisterAction("This action is applied directly to your loot table\n\nDo you want to continue?", PerformAmountSet_Internal);
        }

        private void PerformAmountSet_Internal()
        {
            // Read from list, not from searchDefinitions, so the current filter doesn't limit what
            // gets changed.
            var selectedShortnames = list.Where(x => x.isToggled).Select(x => x.shortname).ToArray();

            if (selectedShortnames.Length > 0)
            {
                // Both inputs are parsed with the current culture before any table is touched, so
                // text that isn't an integer makes int.Parse throw and leaves every table
                // unchanged.
                var minAmount = int.Parse(minInput.text, CultureInfo.CurrentCulture);
                var maxAmount = int.Parse(maxInput.text, CultureInfo.CurrentCulture);

                // Advanced loot containers
                foreach (var data in DataTable.Current.loot_advanced)
                {
                    foreach (var profile in data.Value.LootSpawnSlots)
                    {
                        // Each slot's LootDefinition may nest sub-categories; the recursive helper
                        // reaches the items inside them.
                        SetAmountSpawnSlotRecursive(profile.LootDefinition, selectedShortnames, minAmount, maxAmount);
                    }
                }

                // Advanced NPCs
                foreach (var data in DataTable.Current.npcs_advanced)
                {
                    foreach (var profile in data.Value.LootSpawnSlots)
                    {
                        SetAmountSpawnSlotRecursive(profile.LootDefinition, selectedShortnames, minAmount, maxAmount);
                    }
                }

                // Simple loot containers
                foreach (var data in DataTable.Current.loot_simple)
                {
                    for (var i = 0; i < data.Value.Items.Length; i++)
                    {
                        var item = data.Value.Items[i];
                        // A linear search over the selected shortnames; e.g. with wood selected,
                        // min 100 and max 500, each simple wood entry gets MinAmount 100 and
                        // MaxAmount 500.
                        if (selectedShortnames.Contains(item.Shortname))
                        {
                            item.MinAmount = minAmount;
                            item.MaxAmount = maxAmount;
                        }
                    }
                }

                // Simple NPCs
                foreach (var data in DataTable.Current.npcs_simple)
                {
                    for (var i = 0; i < data.Value.Items.Length; i++)
                    {
                        var item = data.Value.Items[i];
                        if (selectedShortnames.Contains(item.Shortname))
                        {
                            item.MinAmount = minAmount;
                            item.MaxAmount = maxAmount;
                        }
                    }
                }

                // One min and max pair is reported for all selected items, since the same pair was
                // written to each of them.
                PopupHandler.CreatePopupMessage($"Set all item amounts for {selectedShortnames.ToSentence()} to min {minAmount} max {maxAmount}");

                // Rebuilds the current loot profile so it shows the new amounts; this is skipped
                // when no container name is set.
                if (!string.IsNullOrEmpty(LootProfile.Current.containerName))
                {
                    ProfilePopulator.Instance.PopulateProfileInternal(
                                                                      LootProfile.Current.containerName);
                }
            }
            else
            {
                PopupHandler.CreatePopupMessage("No items selected for mass item amount set");
            }
        }

        /// <summary>
        /// A spawn node that has items is edited directly and its SubSpawn entries are not visited.
        /// Only a node with zero items descends into SubSpawn categories. A null SubSpawn array
        /// makes the lifted comparison false, so the loop body never runs; an entry with no
        /// category is skipped.
        /// </summary>
        private void SetAmountSpawnSlotRecursive(LootSpawn lootSpawn, string[] allShortnames, int min, int max)
        {
            if (lootSpawn.Items.Length != 0)
            {
                for (var index = 0; index < lootSpawn.Items.Length; index++)
                {
                    var lootSpawnItem = lootSpawn.Items[index];

                    if (allShortnames.Contains(lootSpawnItem.Shortname))
                    {
                        lootSpawnItem.MinAmount = min;
                        lootSpawnItem.MaxAmount = max;
                    }
                }
            }
            else
            {
                for (var i = 0; i < lootSpawn.SubSpawn?.Length; i++)
                {
                    if (lootSpawn.SubSpawn[i]?.Category != null)
                    {
                        // Recursion follows the SubSpawn nesting, going one level deeper for each
                        // node that has no items of its own.
                        SetAmountSpawnSlotRecursive(lootSpawn.SubSpawn[i].Category, allShortnames, min, max);
                    }
                }
            }
        }
    }
}
