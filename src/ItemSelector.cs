/*
 * Lets the user pick one item from the full game item list and adds it to an ItemNode. Initialize
 * sorts a copy of ItemManager.itemList by English display name into sortedDefinitions.
 * OnSearchTextChanged rebuilds searchDefinitions as a filtered view of that list, and the
 * VirtualScroll pulls its rows from searchDefinitions through the IDataSource methods. OpenPanel
 * records the target node, a row's button calls OnSelectItem with its shortname, and a click
 * outside the panel closes it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Chaos.Extensions;
using Chaos.UI.Nodes;
using Facepunch.VirtualScroll;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Chaos.UI
{
    public class ItemSelector : Singleton<ItemSelector>, IDataSource, IPointerDownHandler
    {
        public TMP_InputField searchText;
        public VirtualScroll virtualScroll;
        public GameObject panel;

        /// <summary>
        /// Target of the next selection; it is replaced on every OpenPanel call and is null when
        /// the panel was opened without a node.
        /// </summary>
        private ItemNode itemNode;
        private RectTransform tr;
        private readonly List<ItemDefinition> searchDefinitions = new List<ItemDefinition>();
        /// <summary>
        /// Full list in display-name order; searchDefinitions is refilled from it, so filtering
        /// never changes the order.
        /// </summary>
        private List<ItemDefinition> sortedDefinitions = new List<ItemDefinition>();

        protected override void Awake()
        {
            base.Awake();
            tr = panel.transform as RectTransform;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Don't do anything when the window isn't open
            if (!panel.activeSelf) return;

            // The test runs in the panel's local space; if the press can't be mapped onto the
            // panel's plane, the call returns false and the panel stays open.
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
            virtualScroll.SetDataSource(this);
            sortedDefinitions = new List<ItemDefinition>(Rust.Items.ItemManager.itemList);
            // string.CompareTo compares with the current culture, so the order follows culture
            // rules for case and accents, not raw code points.
            sortedDefinitions.Sort((x, y) => x.displayName.english.CompareTo(y.displayName.english));

            searchDefinitions.AddRange(sortedDefinitions);
            virtualScroll.FullRebuild();
        }

        public void OpenPanel(ItemNode itemNode)
        {
            this.itemNode = itemNode;

            BlurToggle.Toggle(true);
            panel.SetActive(true);
        }

        /// <summary>
        /// Opens with no target node, so a selection made in this mode only closes the panel.
        /// </summary>
        public void OpenPanel()
        {
            itemNode = null;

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

                    // Walking sortedDefinitions keeps matches in alphabetical order; e.g. the text
                    // "rock" keeps every entry whose English name contains it, with
                    // OrdinalIgnoreCase passed as the comparison option.
                    if (definition.displayName.english.Contains(searchText.text, CompareOptions.OrdinalIgnoreCase))
                    {
                        searchDefinitions.Add(definition);
                    }
                }
            }

            virtualScroll.FullRebuild();
        }

        public void OnSelectItem(string shortname)
        {
            // The panel closes even when there is no target node, which is how the node-less
            // OpenPanel mode ends.
            ClosePanel();

            if (itemNode == null)
            {
                return;
            }

            // A static node receives a weighted entry and any other node a ranged entry, each
            // built only from the shortname.
            if (itemNode.isStatic)
            {
                itemNode.AddItem(new Data.DataTable.ItemAmountWeighted(shortname));
            }
            else
            {
                itemNode.AddItem(new Data.DataTable.ItemAmountRanged(shortname));
            }
        }

        #region IDataSource

        public int GetItemCount() => searchDefinitions.Count;

        public void SetItemData(int i, GameObject obj)
        {
            var sButton = obj.GetComponent<ItemSelectorButton>();
            var entry = searchDefinitions[i];

            // The button keeps the shortname for OnSelectItem and shows the English name as its
            // label.
            sButton.Setup(entry.shortname, entry.displayName.english);
        }

        public float GetItemPadding(int i) => 2;

        #endregion
    }
}
