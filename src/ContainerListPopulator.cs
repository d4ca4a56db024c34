/*
 * Builds the profile picker list from the current DataTable. Loot entries are split into container
 * and item groups by IsItemLoot, while NPC and custom keys form their own groups, and each group
 * is sorted and shown under a heading. Buttons and headings are cached by name and only hidden
 * between rebuilds, so LoadContainers shows and reorders existing objects instead of creating new
 * ones. AddProfile and AddCustomProfile change the table and then rebuild the list.
 */
using System;
using System.Collections.Generic;
using Chaos.Data;
using Chaos.Pool;
using Chaos.UI.Components;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

namespace Chaos.UI
{
	public class ContainerListPopulator : MonoBehaviour
	{
		/// <summary>
		/// Set by Awake, so it stays null until this object has woken.
		/// </summary>
		public static ContainerListPopulator Instance { get; private set; }

		public TextMeshProUGUI title;
		[FormerlySerializedAs("addButton")] public GameObject addButtonProfile;
		public GameObject customProfileLabel;
		public ContainerSelectionButton template;
		public ContainerSelectionButton labelTemplate;
		/// <summary>
		/// Profile buttons keyed by profile name. Entries are never removed, only hidden by Cleanup
		/// and reused by CreateButton.
		/// </summary>
		private Dictionary<string, ContainerSelectionButton> collection = new Dictionary<string, ContainerSelectionButton>();
		/// <summary>
		/// Group headings keyed by heading text, kept apart from collection so a profile named like
		/// a heading still gets its own button.
		/// </summary>
		private Dictionary<string, ContainerSelectionButton> labels = new Dictionary<string, ContainerSelectionButton>();
		
		void Awake()
		{
			Instance = this;
			// The list starts hidden until Toggle shows it.
			gameObject.SetActive(false);
		}

		public void LoadContainers()
		{
			title.text = DataTable.Current.IsBaseLootTable ? "Loot Sources" : "Profiles";
			// Adding a plain profile is offered only for tables that are not the base loot table.
			addButtonProfile.SetActive(!DataTable.Current.IsBaseLootTable);
			// Hides every cached button and heading first, so names no longer in the table stay
			// hidden after the rebuild.
			Cleanup();
			var containers = ListPool.Get<string>();
			var items = ListPool.Get<string>();
			var npc = ListPool.Get<string>();
			var custom = ListPool.Get<string>();

			// A key present in both loot_advanced and loot_simple is added twice, but CreateButton
			// reuses the same button, so it shows once.
			foreach (var kvp in DataTable.Current.loot_advanced)
			{
				if (kvp.Value.IsItemLoot)
				{
					items.Add(kvp.Key);
					continue;
				}

				containers.Add(kvp.Key);
			}

			foreach (var kvp in DataTable.Current.loot_simple)
			{
				if (kvp.Value.IsItemLoot)
				{
					items.Add(kvp.Key);
					continue;
				}

				containers.Add(kvp.Key);
			}
			
			npc.AddRange(DataTable.Current.npcs_advanced.Keys);
			npc.AddRange(DataTable.Current.npcs_simple.Keys);
			
			custom.AddRange(DataTable.Current.custom_advanced.Keys);
			custom.AddRange(DataTable.Current.custom_simple.Keys);
			
			containers.Sort();
			items.Sort();
			npc.Sort();
			custom.Sort();

			// Each heading and button is moved to the last sibling as it is shown, so the order of
			// these calls is the on-screen order.
			CreateButtons("Loot Container Profiles", containers);
			CreateButtons("Item Loot Profiles", items);
			CreateButtons("NPC Loot Profiles", npc);
			// The custom heading is a fixed object rather than a cached label. It is placed after
			// the NPC group and shown only for base tables, while the custom buttons below are
			// created either way.
			customProfileLabel.transform.SetAsLastSibling();
			customProfileLabel.SetActive(DataTable.Current.IsBaseLootTable);
			CreateButtons("Custom Loot Profiles", custom, true);

			// Returns the pooled lists, so they must not be used after this.
			ListPool.Free(ref containers);
			ListPool.Free(ref items);
			ListPool.Free(ref npc);
			ListPool.Free(ref custom);
		}

		private void CreateButtons(string title, List<string> buttons, bool ignoreLabel = false)
		{
			// An empty group gets no heading and no buttons.
			if (buttons.Count == 0)
			{
				return;
			}

			if (!ignoreLabel)
			{
				CreateLabel(title);
			}
			
			for (int i = 0; i < buttons.Count; i++)
			{
				CreateButton(buttons[i]);
			}
		}

		private ContainerSelectionButton CreateLabel(string label)
		{
			ContainerSelectionButton button = null;
			// A cached heading is shown again instead of creating a second copy.
			if (labels.TryGetValue(label, out button))
			{
				if (!button.gameObject.activeSelf)
				{
					button.gameObject.SetActive(true);
				}
			}
			else
			{
				// New copies are parented beside the template and given unit scale.
				button = Instantiate(labelTemplate, labelTemplate.transform.parent);
				button.Setup(label);
				button.transform.localScale = Vector3.one;
				button.gameObject.SetActive(true);
				labels.Add(label, button);
			}

			button.transform.SetAsLastSibling();
			return button;
		}
		
		private ContainerSelectionButton CreateButton(string label)
		{
			ContainerSelectionButton button = null;
			if (collection.TryGetValue(label, out button))
			{
				if (!button.gameObject.activeSelf)
				{
					button.gameObject.SetActive(true);
				}
			}
			else
			{
				button = Instantiate(template, template.transform.parent);
				button.Setup(label);
				button.transform.localScale = Vector3.one;
				button.gameObject.SetActive(true);
				collection.Add(label, button);
			}

			button.transform.SetAsLastSibling();
			return button;
		}

		public void Cleanup()
		{
			foreach (var kvp in collection)
			{
				kvp.Value.gameObject.SetActive(false);
			}

			foreach (var kvp in labels)
			{
				kvp.Value.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Shows the list when isOn is true and hides it otherwise, without rebuilding it.
		/// </summary>
		public void Toggle(bool isOn)
		{
			if (isOn)
			{
				gameObject.SetActive(true);
				return;
			}
			
			gameObject.SetActive(false);
		}

		public void AddProfile()
		{
			string name = GetProfileName();
			
			// Writing by key would overwrite an existing entry, which GetProfileName avoids by
			// picking an unused name. The new profile starts enabled with no spawn slots.
			DataTable.Current.loot_advanced[name] = new DataTable.AdvancedLootContainerProfile
			{
				AllowSkinnedItems = true,
				DestroyOnEmpty = true,
				Enabled = true,
				LootMultiplier = 1f,
				LootSpawnSlots = new DataTable.LootSpawnSlot[0],
				MaximumItems = 12,
				MaxScrapAmount = 0,
				MaxSecondsBetweenRefresh = 7200,
				MinScrapAmount = 0,
				MinSecondsBetweenRefresh = 3600,
				ShouldRefreshContents = true
			};

			// Rebuild so the new name appears in its sorted place.
			LoadContainers();
		}

		public void AddCustomProfile()
		{
			// The callback receives s from the panel. The list is rebuilt before the profile view
			// is filled from s.
			Singleton<CreateCustomProfile>.Instance.OpenPanel(s =>
			{
				LoadContainers();
				ProfilePopulator.Instance.PopulateProfile(s);
			});
		}

		public string GetProfileName(int additions = 0)
		{
			// N is the count of advanced plus simple loot entries plus additions. With ProfileName
			// "Base", 3 advanced and 2 simple entries, the first try is "Base_5", then "Base_6" if
			// that already exists, and so on.
			string name = $"{DataTable.Current.ProfileName}_{DataTable.Current.loot_advanced.Count + DataTable.Current.loot_simple.Count + additions}";
			if (DataTable.Current.Exists(name))
			{
				return GetProfileName(additions + 1);
			}

			return name;
		}
	}
}
