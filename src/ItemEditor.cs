/*
 * Edits a single loot entry through a modal panel. Each ItemButton shows one ranged item entry
 * with its icon and a badge for its larger amount bound, and it belongs to an ItemNode. LoadItem
 * on the ItemEditor singleton copies that entry's values into the input fields, and the change
 * handlers write parsed input straight back into the same entry. Close hands the button back to
 * its node through OnItemEdited, which also refreshes the badge. The isLoading flag stops the
 * handlers from writing while LoadItem fills the fields.
 */
using System;
using System.Globalization;
using Chaos.UI.Nodes;
using Rust.Items;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Chaos.UI
{
    /// <summary>
    /// Pooled row for one item entry. Setup must run after the button leaves the pool, because
    /// OnEnterPool clears both references.
    /// </summary>
    public class ItemButton : MonoBehaviour, Chaos.Pool.IPoolable
    {
        public RawImage icon;
        public TextMeshProUGUI amount;

        public Chaos.Data.DataTable.ItemAmountRanged item;
        public ItemNode itemNode;

        public bool IsPooled { get; set; }

        public void Setup(Chaos.Data.DataTable.ItemAmountRanged item, ItemNode itemNode)
        {
            this.item = item;
            this.itemNode = itemNode;

            // The badge shows the larger of the two bounds: min 2 and max 5 gives "x5", and min 3
            // and max 1 gives "x3". A result of 1 or less shows no badge.
            var amt = Mathf.Max(item.MinAmount, item.MaxAmount);
            amount.text = (amt <= 1) ? string.Empty : string.Format("x{0}", amt);

            // Without a shortname, no icon texture is assigned.
            if (!string.IsNullOrEmpty(item.Shortname))
            {
                icon.texture = ItemIconLoader.GetItemIcon(item.Shortname);
            }
        }

        public void OnDelete()
        {
            // Deletion happens only inside the confirmed action: the node removes this button,
            // then the current profile is told its options changed.
            ActionConfirmMenu.RegisterAction("Are you sure you want to delete this item?", () =>
            {
                itemNode.DeleteItem(this);
                LootProfile.Current.OnOptionChanged();
            });
        }

        /// <summary>
        /// ItemEditor.Close calls this after editing. The node is notified first, then the badge is
        /// recomputed from the possibly edited bounds, using the same rule as Setup.
        /// </summary>
        public void OnItemEdited()
        {
            itemNode.OnItemEdited(this);

            var amt = Mathf.Max(item.MinAmount, item.MaxAmount);
            amount.text = (amt <= 1) ? string.Empty : string.Format("x{0}", amt);
        }

        public void OnEnterPool()
        {
            // Clearing the references keeps a pooled button from holding on to an entry or node it
            // no longer shows.
            item = null;
            itemNode = null;
        }
        public void OnLeavePool()
        {
            
        }
    }

    /// <summary>
    /// Singleton editor panel. Only one entry is edited at a time, and it is held in editingItem.
    /// </summary>
    public class ItemEditor : Singleton<ItemEditor>, IPointerDownHandler
    {
        [Header("Item Values")]
        public RawImage icon;
        public TextMeshProUGUI itemName;
        public TMP_InputField amountMin;
        public TMP_InputField amountMax;
        public TMP_InputField conditionMin;
        public TMP_InputField conditionMax;
        public TMP_InputField weight;
        public TMP_InputField name;
        public TMP_InputField skin;
        public Toggle dontMultiply;

        public TextMeshProUGUI bpChangeText;
        public Slider bpChance;

        [Header("Preview Panel")]
        public GameObject panel;

        /// <summary>
        /// Button whose entry every handler writes to. LoadItem sets it and Close does not clear
        /// it.
        /// </summary>
        private ItemButton editingItem;
        /// <summary>
        /// True only while LoadItem assigns field values, so the change handlers return early
        /// instead of writing those values back into the entry.
        /// </summary>
        private bool isLoading;

        private RectTransform tr;

        private const string FORMAT_NAME = "Item : {0} ( {1} )";
        private const string FORMAT_CHANCE = "{0}%";

        protected override void Awake()
        {
            base.Awake();
            tr = panel.transform as RectTransform;
        }
        
        /// <summary>
        /// Closes the editor when a press lands outside the panel rectangle. Presses while the
        /// panel is hidden, or that cannot be projected onto its plane, are ignored.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
            if (!panel.activeSelf) return;

            Vector2 localPoint;
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(tr, eventData.position, eventData.pressEventCamera, out localPoint))
            {
                if (!tr.rect.Contains(localPoint))
                {
                    Close();
                }
            }
        }

        /// <summary>
        /// Fills the fields from the button's entry, then opens the panel. If no item definition
        /// matches the shortname, no field is assigned, but the panel still opens with editingItem
        /// pointing at the new button.
        /// </summary>
        public void LoadItem(ItemButton itemButton)
        {
            isLoading = true;
            editingItem = itemButton;

            var definition = ItemManager.FindItemDefinition(itemButton.item.Shortname);
            if (definition != null)
            {
                icon.texture = ItemIconLoader.GetItemIcon(definition.shortname);
                itemName.text = string.Format(FORMAT_NAME, definition.displayName.english, definition.shortname);
                amountMin.text = itemButton.item.MinAmount.ToString(CultureInfo.CurrentCulture);
                amountMax.text = itemButton.item.MaxAmount.ToString(CultureInfo.CurrentCulture);
                // Condition is stored as a fraction and shown as a whole percent, so 0.25 appears
                // as 25.
                conditionMin.text = Mathf.RoundToInt(itemButton.item.Condition.MinCondition * 100).ToString(CultureInfo.CurrentCulture);
                conditionMax.text = Mathf.RoundToInt(itemButton.item.Condition.MaxCondition * 100).ToString(CultureInfo.CurrentCulture);
                skin.text = itemButton.item.SkinID.ToString(CultureInfo.CurrentCulture);
                dontMultiply.isOn = itemButton.item.DontMultiply;
                name.text = itemButton.item.ItemName;

                // Only weighted entries carry a weight. For other entries, the weight field's
                // parent object is hidden.
                if (itemButton.item is Chaos.Data.DataTable.ItemAmountWeighted)
                {
                    weight.text = (itemButton.item as Chaos.Data.DataTable.ItemAmountWeighted).Weight.ToString();
                    weight.transform.parent.gameObject.SetActive(true);
                }
                else
                {
                    weight.transform.parent.gameObject.SetActive(false);
                }

                // The slider holds the chance as a fraction and the label shows it as a percent,
                // so 0.35 reads "35%".
                bpChance.value = itemButton.item.BlueprintChance;
                bpChangeText.text = string.Format(FORMAT_CHANCE, Mathf.RoundToInt(bpChance.value * 100));
            }

            BlurToggle.Toggle(true);
            panel.SetActive(true);

            isLoading = false;
        }

        public void Close()
        {
            // Passes the edited button back to its node and refreshes its badge before the panel
            // hides.
            editingItem?.OnItemEdited();

            BlurToggle.Toggle(false);
            panel.SetActive(false);
        }

        public void OnAmountMinChanged()
        {
            if (isLoading) return;

            // Empty or non-numeric text, such as a cleared field or a lone minus sign mid-edit, is
            // not written; the item keeps its value until a number is typed.
            if (int.TryParse(amountMin.text, out var newAmountMin))
            {
                editingItem.item.MinAmount = newAmountMin;
            }
        }

        public void OnAmountMaxChanged()
        {
            if (isLoading) return;

            if (int.TryParse(amountMax.text, out var newAmountMax))
            {
                editingItem.item.MaxAmount = newAmountMax;
            }
        }

        public void OnConditionMinChanged()
        {
            if (isLoading) return;

            if (int.TryParse(conditionMin.text, out var newCondition))
            {
                // Reverses the percent display: typing 40 stores 0.4.
                editingItem.item.Condition.MinCondition = newCondition * 0.01f;
            }
        }

        public void OnConditionMaxChanged()
        {
            if (isLoading) return;

            if (int.TryParse(conditionMax.text, out var newCondition))
            {
                editingItem.item.Condition.MaxCondition = newCondition * 0.01f;
            }
        }

        public void OnBlueprintChanceChanged()
        {
            if (isLoading) return;

            // The slider value is written without parsing, and the label is refreshed with the
            // same percent format that LoadItem uses.
            editingItem.item.BlueprintChance = bpChance.value;
            bpChangeText.text = string.Format(FORMAT_CHANCE, Mathf.RoundToInt(bpChance.value * 100));
        }

        public void OnItemWeightChanged()
        {
            if (isLoading) return;

            // Applies to weighted entries, which are the only ones for which LoadItem shows this
            // field.
            if (int.TryParse(weight.text, out var newWeight))
            {
                (editingItem.item as Chaos.Data.DataTable.ItemAmountWeighted).Weight = newWeight;
            }
        }

        public void OnItemNameChanged()
        {
            if (isLoading) return;

            editingItem.item.ItemName = name.text;
        }

        public void OnItemSkinChanged()
        {
            if (isLoading) return;

            // Skin IDs are unsigned 64-bit, so a negative value fails to parse and is not written.
            if (ulong.TryParse(skin.text, out var newSkin))
            {
                editingItem.item.SkinID = newSkin;
            }
        }

        public void OnDontMultiplyChanged()
        {
            if (isLoading) return;

            editingItem.item.DontMultiply = dontMultiply.isOn;
        }
    }
}
