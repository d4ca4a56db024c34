/*
 * Sets one integer weight on chosen items in the simple loot-container and simple NPC tables of
 * DataTable.Current. The item list, lazy initialization, search and toggles work as in the amount
 * panel: rows come from searchDefinitions and the selection from list. PerformSetWeight closes the
 * panel and hands PerformSetWeight_Internal to a confirmation. That method parses the weight,
 * writes it to each simple entry whose shortname is selected, reports the result and rebuilds the
 * current profile.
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
    public class ItemSetWeight : MonoBehaviour, IDataSource, IPointerDownHandler
    {
        public TMP_InputField searchText;
        public VirtualScroll virtualScroll;
        public GameObject panel;
        public TMP_InputField weightInput;

        private bool isInitialized;
        private RectTransform tr;

        /// <summary>
        /// The full item set, and the source of selected shortnames whatever the search filter
        /// shows.
        /// </summary>
        private readonly List<ItemToggleData> list = new List<ItemToggleData>();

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
            // The flag is set first so that OpenPanel calls this only once per instance.
            isInitialized = true;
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

                    // A match on either the display name or the shortname keeps the row, and rows
                    // stay in sorted order.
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
            // Changes every item, hidden or not; the rebuild refreshes the visible rows.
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

        public void PerformSetWeight()
        {
            ClosePanel();
            // Nothing is written until PerformSetWeight_Internal runs as the registered action.
            ActionConfirmMenu.RegisterAction("This action is applied directly to your loot table\n\nDo you want to continue?", PerformSetWeight_Internal);
        }

        private void PerformSetWeight_Internal()
        {
            var selectedShortnames = list.Where(x => x.isToggled).Select(x => x.shortname).ToArray();

            if (selectedShortnames.Length > 0)
            {
                // Parsed with the current culture before any edit, so text that isn't an integer
                // throws and no entry changes.
                var weight = int.Parse(weightInput.text, CultureInfo.CurrentCulture);

                // Simple loot containers
                foreach (var data in DataTable.Current.loot_simple)
                {
                    // e.g. with stones selected and weight 5, each stones entry in every simple
                    // container gets Weight 5; the advanced tables are not visited.
                    for (var i = 0; i < data.Value.Items.Length; i++)
                    {
                        var item = data.Value.Items[i];
                        if (selectedShortnames.Contains(item.Shortname))
                        {
                            item.Weight = weight;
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
                            item.Weight = weight;
                        }
                    }
                }

                PopupHandler.CreatePopupMessage($"Set weight for {selectedShortnames.ToSentence()} for all simple definitions to {weight}");

                // Refreshes the current loot profile so the new weights show; this is skipped when
                // no container name is set.
                if (!string.IsNullOrEmpty(LootProfile.Current.containerName))
                {
                    ProfilePopulator.Instance.PopulateProfileInternal(
                                                                      LootProfile.Current.containerName);
                }
            }
            else
            {
                PopupHandler.CreatePopupMessage("No items selected for mass set weight");
            }
        }
    }
}
