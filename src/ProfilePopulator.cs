/*
 * Shows the loot profile of a chosen container in the profile panel. It looks up the profile in
 * the current table, trying loot containers first, then NPC profiles, then custom profiles.
 * Reloading the container that is already open does nothing. Switching away from unsaved changes
 * first asks for confirmation.
 */
using Chaos.Data;
using System;
using UnityEngine;

namespace Chaos.UI
{
    public class ProfilePopulator : MonoBehaviour
    {
        public static ProfilePopulator Instance { get; private set; }

        public LootProfile lootProfile;

        public void Awake()
        {
            Instance = this;
            // The panel registers itself, then hides itself until a container is chosen.
            gameObject.SetActive(false);
        }

        public void PopulateProfile(string container)
        {
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }

            // Choosing the container already open only makes the panel visible and keeps its
            // edits. The name comparison is case-sensitive.
            if (LootProfile.Current?.containerName?.Equals(container) ?? false)
            {
                return;
            }

            if (LootProfile.Current?.HasUnsavedChanges ?? false)
            {
                ActionConfirmMenu.RegisterAction("The current profile has unsaved changes!\n\nYou can save your profile changes with the 'Store Changes' button on the top right of the Loot Profile window.\n\nDo you want to continue without saving?",
                delegate ()
                {
                    PopulateProfileInternal(container, false);
                });
            }
            else
            {
                PopulateProfileInternal(container, false);
            }
        }

        internal void PopulateProfileInternal(string container, bool resetGridLayout = false)
        {
            DataTable.BaseLootProfile profile = null;
            // The lookups stop at the first match, in the order loot container, NPC, then custom.
            // If none of them match, the profile passed to LoadProfile may be null.
            if (DataTable.Current.TryGetLootProfile(container, out DataTable.BaseLootContainerProfile containerProfile))
            {
                profile = containerProfile;
            }
            else if (!DataTable.Current.TryGetNPCProfile(container, out profile))
            {
                DataTable.Current.TryGetCustomProfile(container, out profile);
            }
            lootProfile.LoadProfile(container, profile, resetGridLayout);
        }

        public void Toggle(bool isOn)
        {
            if (isOn)
            {
                gameObject.SetActive(true);
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
    }
}
