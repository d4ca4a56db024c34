/*
 * Drives a Unity editor panel that shows one loot profile, lets the user edit it, and turns the
 * widget state back into a profile object. LoadProfile fills the widgets and either spawns
 * DefinitionNode instances for advanced profiles or fills simpleItemNode for simple ones.
 * ToSerializedData rebuilds a fresh profile from the widgets, and that result is sent to
 * DataTable.Current, written to a file, or passed to the preview window. The save button's
 * interactable flag doubles as the unsaved-changes marker. The static IsLoadingProfile flag stays
 * raised while widgets are being filled, so change callbacks made during a load do not count as
 * user edits.
 */
using Chaos.Data;
using Chaos.Pool;
using Chaos.UI.Nodes;
using Chaos.Undo;
using Crosstales.FB;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Chaos.Data.DataTable;

namespace Chaos.UI
{
    /// <summary>
    /// Editor window component for one loot profile at a time, with container, NPC and custom
    /// families, each in a simple or advanced form.
    /// </summary>
    public class LootProfile : MonoBehaviour
    {
        /// <summary>
        /// Option widgets. Their text is parsed with int.Parse or float.Parse when a profile is
        /// rebuilt, so non-numeric text throws a FormatException there.
        /// </summary>
        [Header("Profile Options")]
        public TextMeshProUGUI title;
        public Toggle enabledToggle;
        public Toggle destroyWhenEmptyToggle;
        public Toggle allowSkinnedItemsToggle;
        public Toggle refreshContentsToggle;
        public TMP_InputField refreshSecondsMin;
        public TMP_InputField refreshSecondsMax;
        public TMP_InputField scrapToSpawnMin;
        public TMP_InputField scrapToSpawnMax;
        public TMP_InputField lootMultiplier;
        public TMP_Dropdown profileTypeDropdown;
        public TMP_InputField itemsToSpawnMin;
        public TMP_InputField itemsToSpawnMax;
        public TMP_InputField advItemsToSpawnMax;
        public Button saveChanges;

        /// <summary>
        /// Parents and the list node that hold the editable loot content.
        /// </summary>
        [Header("Content RectTransform")]
        public RectTransform spawnSlots;
        public RectTransform simpleLootItemSlots;
        public ItemNode simpleItemNode;

        /// <summary>
        /// Panels that are switched on or off depending on whether the profile is simple or
        /// advanced.
        /// </summary>
        [Header("Definition Containers")]
        public GameObject advancedLootDefinitions;
        public GameObject simpleLootDefinitions;
        public GameObject itemsToSpawn;
        public GameObject advItemsToSpawn;

        public RawImage containerImage;
        public ItemButton itemButtonTemplate;

        /// <summary>
        /// Objects hidden for NPC and custom profiles, and objects hidden for item-loot container
        /// profiles; ToggleProfileComponents sets their state on each load.
        /// </summary>
        [Header("Other Objects")]
        public GameObject[] disableForNpcs = Array.Empty<GameObject>();
        public GameObject[] disableForItems = Array.Empty<GameObject>();

        /// <summary>
        /// Set in Awake, so if several instances exist, the last one to wake is the one returned.
        /// </summary>
        public static LootProfile Current { get; private set; }
        /// <summary>
        /// A profile counts as dirty exactly while the save button is clickable; OnOptionChanged
        /// sets it and loading or storing clears it.
        /// </summary>
        public bool HasUnsavedChanges => saveChanges.interactable;

        /// <summary>
        /// Key under which the profile is stored in DataTable and used for icon lookup and default
        /// file names.
        /// </summary>
        internal string containerName;
        /// <summary>
        /// Only set from container profiles; it is false for NPC and custom profiles.
        /// </summary>
        private bool isItemLoot;
        private ProfileType profileType;

        /// <summary>
        /// Set and created on disk in Awake; used as the starting folder for the import and export
        /// file dialogs.
        /// </summary>
        private string LootProfileFolder;

        /// <summary>
        /// Title formats; {0} is replaced with containerName, for example "Loot Profile - crate".
        /// </summary>
        private const string TITLE_TEXT = "Loot Profile - {0}";
        private const string NPC_TITLE_TEXT = "NPC Loot Profile - {0}";
        private const string CUSTOM_TITLE_TEXT = "Custom Loot Profile - {0}";

        /// <summary>
        /// True only between the start and end of LoadProfile, so widget change events raised while
        /// filling fields are ignored as edits.
        /// </summary>
        public static bool IsLoadingProfile { get; private set; }

        /// <summary>
        /// File dialog filters, one extension per profile family, chosen from profileType in
        /// SaveProfile and LoadProfile.
        /// </summary>
        private static ExtensionFilter[] Filter = new ExtensionFilter[] { new ExtensionFilter() { Extensions = new[] { "lootpro" }, Name = "Loot Profile" } };
        private static ExtensionFilter[] NPCFilter = new ExtensionFilter[] { new ExtensionFilter() { Extensions = new[] { "npcpro" }, Name = "NPC Loot Profile" } };
        private static ExtensionFilter[] CustomFilter = new ExtensionFilter[] { new ExtensionFilter() { Extensions = new[] { "custompro" }, Name = "Custom Loot Profile" } };

        private void Awake()
        {
            LootProfileFolder = Path.Combine(DataTable.InstallPath, "LootProfiles");
            if (!Directory.Exists(LootProfileFolder))
            {
                Directory.CreateDirectory(LootProfileFolder);
            }

            // Sets up the ItemButton pool from the template before any list tries to take buttons
            // from it, passing 256 as its size argument.
            Chaos.Pool.InstantiatePool.CreateCollection<ItemButton>(itemButtonTemplate.gameObject, 256);

            Current = this;
        }

        private void Update()
        {
            // The keyboard undo and redo shortcuts only work in advanced profiles; simple profiles
            // ignore them.
            if (profileType == ProfileType.LootContainer_Advanced || profileType == ProfileType.NPC_Advanced || profileType == ProfileType.Custom_Advanced)
            {
                // GetKey checks that Ctrl is being held, while GetKeyDown fires only on the frame
                // Z or Y is pressed, so holding Ctrl+Z runs one undo per press. If both letters go
                // down in the same frame, only Undo runs.
                if (Input.GetKey(KeyCode.RightControl) || Input.GetKey(KeyCode.LeftControl))
                {
                    if (Input.GetKeyDown(KeyCode.Z))
                    {
                        Undo();
                    }
                    else if (Input.GetKeyDown(KeyCode.Y))
                    {
                        Redo();
                    }
                }
            }
        }

        /// <summary>
        /// This should be called when we want to wipe the current profile from our view
        /// </summary>
        public void Reset()
        {
            // Clears the nodes and list items but keeps profileType and isItemLoot, so the next
            // load or rebuild still uses the last profile kind.
            Cleanup();

            saveChanges.interactable = false;
            containerName = string.Empty;
        }

        /// <summary>
        /// Sets the profile's values into the editor and disables the save option until something changes
        /// </summary>
        public void LoadProfile(string containerName, BaseLootProfile lootProfile, bool resetGridLayout = false)
        {
            // Raised first so that every toggle, input and dropdown assignment below is seen as a
            // load rather than an edit by OnOptionChanged and OnProfileTypeChanged.
            IsLoadingProfile = true;

            // Removes the previous profile's nodes and items before new ones are built, so the two
            // profiles never mix.
            Cleanup();

            saveChanges.interactable = false;
            this.containerName = containerName;

            // The pattern match yields false for any non-container profile, so NPC and custom
            // profiles always clear the flag.
            isItemLoot = lootProfile is BaseLootContainerProfile profile && profile.IsItemLoot;
            // Must be set before the widgets are filled, because later code and the dropdown guard
            // read profileType.
            profileType = TypeFromContainer(lootProfile);

            // Container profiles get the plain title, both NPC classes get the NPC title, and
            // anything else falls through to the custom title.
            title.text = string.Format(lootProfile is BaseLootContainerProfile ? TITLE_TEXT :
                (lootProfile is AdvancedNPCLootProfile || lootProfile is SimpleNPCLootProfile) ? NPC_TITLE_TEXT : CUSTOM_TITLE_TEXT, containerName);

            PopulateProfileValues(lootProfile);
            ToggleProfileComponents(lootProfile);

            // Dropdown index 1 means simple and 0 means advanced, which matches the checks in
            // OnProfileTypeChanged. Setting value here can raise the dropdown's change event,
            // which returns early while IsLoadingProfile is true.
            profileTypeDropdown.value = lootProfile is SimpleLootContainerProfile || lootProfile is SimpleNPCLootProfile || lootProfile is SimpleCustomLootProfile ? 1 : 0;

            if (lootProfile is AdvancedLootContainerProfile || lootProfile is AdvancedNPCLootProfile || lootProfile is AdvancedCustomLootProfile)
            {
                advancedLootDefinitions.SetActive(true);
                simpleLootDefinitions.SetActive(false);
                itemsToSpawn.SetActive(false);

                // Moves the advanced definition scroll view to the normalized position (0, 1)
                // before the new nodes are added.
                advancedLootDefinitions.GetComponentInChildren<MiddleScrollRect>().normalizedPosition = new Vector2(0, 1);

                // Only one of the three casts succeeds, and the ?? chain picks its slot array. If
                // that array is null, the result is null and BuildLootDefinitions builds nothing.
                BuildLootDefinitions((lootProfile as AdvancedLootContainerProfile)?.LootSpawnSlots ?? (lootProfile as AdvancedNPCLootProfile)?.LootSpawnSlots ?? (lootProfile as AdvancedCustomLootProfile)?.LootSpawnSlots, resetGridLayout);
            }
            else
            {
                advancedLootDefinitions.SetActive(false);
                simpleLootDefinitions.SetActive(true);
                itemsToSpawn.SetActive(true);

                // Same cast-and-coalesce pattern as above, applied to the simple item arrays.
                BuildSimpleItemList((lootProfile as SimpleLootContainerProfile)?.Items ?? (lootProfile as SimpleNPCLootProfile)?.Items ?? (lootProfile as SimpleCustomLootProfile)?.Items);
            }

            // Item-loot profiles are shown with the item's icon and other profiles with the
            // container image, both looked up by containerName. The image is hidden when no
            // texture is found.
            Texture2D retVal = null;
            if (isItemLoot)
            {
                retVal = ItemIconLoader.GetItemIcon(containerName);
            }
            else
            {
                retVal = ContainerImageList.Find(containerName);
            }

            if (retVal != null)
            {
                containerImage.texture = retVal;
                containerImage.gameObject.SetActive(true);
            }
            else
            {
                containerImage.gameObject.SetActive(false);
            }

            // Lowered only after every widget and node has been filled; any edit made from here on
            // marks the profile dirty.
            IsLoadingProfile = false;

            // Undo state is reset after the new profile is built, so undo starts from the freshly
            // loaded state.
            UndoHandler.Reset();
        }

        /// <summary>
        /// Maps the runtime class to the editor's ProfileType. Any class not matched above,
        /// including SimpleNPCLootProfile, falls back to NPC_Simple.
        /// </summary>
        private ProfileType TypeFromContainer(BaseLootProfile lootProfile)
        {
            if (lootProfile is AdvancedLootContainerProfile) return ProfileType.LootContainer_Advanced;
            if (lootProfile is SimpleLootContainerProfile) return ProfileType.LootContainer_Simple;
            if (lootProfile is AdvancedNPCLootProfile) return ProfileType.NPC_Advanced;
            if (lootProfile is AdvancedCustomLootProfile) return ProfileType.Custom_Advanced;
            if (lootProfile is SimpleCustomLootProfile) return ProfileType.Custom_Simple;

            return ProfileType.NPC_Simple;
        }

        /// <summary>
        /// Copies the values from the profile into the widgets. Numbers use ToString with the
        /// current culture, which matches the culture used when they are parsed back. For example,
        /// a multiplier of 1.5 shows as "1,5" under a comma-decimal culture and parses back to 1.5.
        /// </summary>
        private void PopulateProfileValues(BaseLootProfile lootProfile)
        {
            enabledToggle.isOn = lootProfile.Enabled;
            allowSkinnedItemsToggle.isOn = lootProfile.AllowSkinnedItems;

            lootMultiplier.text = lootProfile.LootMultiplier.ToString();

            scrapToSpawnMin.text = lootProfile.MinScrapAmount.ToString();
            scrapToSpawnMax.text = lootProfile.MaxScrapAmount.ToString();

            // Refresh and destroy options exist only on container profiles. For NPC and custom
            // profiles these widgets keep whatever they held before.
            if (lootProfile is BaseLootContainerProfile)
            {
                destroyWhenEmptyToggle.isOn = (lootProfile as BaseLootContainerProfile).DestroyOnEmpty;
                refreshContentsToggle.isOn = (lootProfile as BaseLootContainerProfile).ShouldRefreshContents;

                refreshSecondsMin.text = (lootProfile as BaseLootContainerProfile).MinSecondsBetweenRefresh.ToString();
                refreshSecondsMax.text = (lootProfile as BaseLootContainerProfile).MaxSecondsBetweenRefresh.ToString();
            }

            if (lootProfile is SimpleLootContainerProfile || lootProfile is SimpleNPCLootProfile || lootProfile is SimpleCustomLootProfile)
            {
                // Each ?. yields null when the cast fails, so the chain falls through to the one
                // type that matches.
                itemsToSpawnMin.text = (lootProfile as SimpleLootContainerProfile)?.MinimumItems.ToString() ??
                    (lootProfile as SimpleNPCLootProfile)?.MinimumItems.ToString() ??
                    (lootProfile as SimpleCustomLootProfile)?.MinimumItems.ToString();

                itemsToSpawnMax.text = (lootProfile as SimpleLootContainerProfile)?.MaximumItems.ToString() ??
                    (lootProfile as SimpleNPCLootProfile)?.MaximumItems.ToString() ??
                    (lootProfile as SimpleCustomLootProfile)?.MaximumItems.ToString();

                itemsToSpawn.SetActive(true);
            }
            else
            {
                itemsToSpawn.SetActive(false);
            }

            // Advanced profiles only have a maximum item count, so only that field is filled.
            if (lootProfile is AdvancedLootContainerProfile || lootProfile is AdvancedNPCLootProfile || lootProfile is AdvancedCustomLootProfile)
            {
                advItemsToSpawnMax.text = (lootProfile as AdvancedLootContainerProfile)?.MaximumItems.ToString() ??
                    (lootProfile as AdvancedNPCLootProfile)?.MaximumItems.ToString() ??
                    (lootProfile as AdvancedCustomLootProfile)?.MaximumItems.ToString();

                advItemsToSpawn.SetActive(true);
            }
            else
            {
                advItemsToSpawn.SetActive(false);
            }
        }

        /// <summary>
        /// The order matters. Every item-hidden object is switched on first so that a previous
        /// item-loot profile leaves nothing hidden; then the NPC set follows the container check,
        /// and the item set is hidden again for item-loot containers.
        /// </summary>
        private void ToggleProfileComponents(BaseLootProfile lootProfile)
        {
            var isContainerProfile = lootProfile is BaseLootContainerProfile;

            for (int i = 0; i < disableForItems.Length; i++)
            {
                disableForItems[i].SetActive(true);
            }

            for (int i = 0; i < disableForNpcs.Length; i++)
            {
                disableForNpcs[i].SetActive(isContainerProfile);
            }

            if (isContainerProfile && (lootProfile as BaseLootContainerProfile).IsItemLoot)
            {
                for (int i = 0; i < disableForItems.Length; i++)
                {
                    disableForItems[i].SetActive(false);
                }
            }
        }

        /// <summary>
        /// Called when the user changes the simple/advanced dropdown. Picking the type already in
        /// use does nothing; otherwise the switch waits for the user to confirm, because the
        /// current definitions are discarded.
        /// </summary>
        public void OnProfileTypeChanged(TMP_Dropdown dropdown)
        {
            if (IsLoadingProfile) return;

            if (dropdown.value == 0)
            {
                if (profileType == ProfileType.LootContainer_Advanced || profileType == ProfileType.NPC_Advanced || profileType == ProfileType.Custom_Advanced)
                    return;

                ActionConfirmMenu.RegisterAction("Switching profile type to advanced will erase your existing simple loot definition.\n\nAre you sure you want to continue?", () =>
                {
                    // Keeps the family and flips to advanced. NPC_Simple goes to NPC_Advanced,
                    // container simple goes to container advanced, and any other value goes to
                    // Custom_Advanced. profileType is read when the confirmation runs, not when it
                    // is registered.
                    ChangeProfile_Internal(profileType == ProfileType.LootContainer_Simple ? ProfileType.LootContainer_Advanced :
                        profileType == ProfileType.NPC_Simple ? ProfileType.NPC_Advanced : ProfileType.Custom_Advanced);
                });
            }
            else if (dropdown.value == 1)
            {
                if (profileType == ProfileType.LootContainer_Simple || profileType == ProfileType.NPC_Simple || profileType == ProfileType.Custom_Simple)
                    return;

                ActionConfirmMenu.RegisterAction("Switching profile type to simple will erase your existing advanced loot definitions.\n\nAre you sure you want to continue?", () =>
                {
                    // Mirror mapping back to the simple form of the same family.
                    ChangeProfile_Internal(profileType == ProfileType.LootContainer_Advanced ? ProfileType.LootContainer_Simple :
                        profileType == ProfileType.NPC_Advanced ? ProfileType.NPC_Simple : ProfileType.Custom_Simple);
                });
            }
        }

        /// <summary>
        /// Builds an empty profile of the target type that carries over the shared options from the
        /// widgets. Container types also keep the destroy and refresh toggles and isItemLoot.
        /// Refresh seconds and item counts are not copied, so they take the new object's defaults.
        /// </summary>
        private void ChangeProfile_Internal(ProfileType targetType)
        {
            BaseLootProfile lootProfile = null;
            switch (targetType)
            {
                case ProfileType.LootContainer_Simple:
                    lootProfile = new SimpleLootContainerProfile()
                    {
                        DestroyOnEmpty = destroyWhenEmptyToggle.isOn,
                        ShouldRefreshContents = refreshContentsToggle.isOn,
                        IsItemLoot = isItemLoot
                    };
                    break;

                case ProfileType.LootContainer_Advanced:
                    lootProfile = new AdvancedLootContainerProfile()
                    {
                        DestroyOnEmpty = destroyWhenEmptyToggle.isOn,
                        ShouldRefreshContents = refreshContentsToggle.isOn,
                        IsItemLoot = isItemLoot
                    };
                    break;

                case ProfileType.NPC_Simple:
                    lootProfile = new SimpleNPCLootProfile();
                    break;

                case ProfileType.NPC_Advanced:
                    lootProfile = new AdvancedNPCLootProfile();
                    break;

                case ProfileType.Custom_Simple:
                    lootProfile = new SimpleCustomLootProfile();
                    break;

                case ProfileType.Custom_Advanced:
                    lootProfile = new AdvancedCustomLootProfile();
                    break;
            }

            lootProfile.AllowSkinnedItems = allowSkinnedItemsToggle.isOn;
            lootProfile.Enabled = enabledToggle.isOn;

            // Parsing here throws if a field holds non-numeric text, and in that case the switch
            // does not happen.
            lootProfile.LootMultiplier = float.Parse(lootMultiplier.text, CultureInfo.CurrentCulture);
            lootProfile.MaxScrapAmount = int.Parse(scrapToSpawnMax.text);
            lootProfile.MinScrapAmount = int.Parse(scrapToSpawnMin.text);

            // Reloading rebuilds the view for the new empty type. The OnOptionChanged call after
            // it then marks the result as unsaved, because IsLoadingProfile is false again by
            // then.
            LoadProfile(containerName, lootProfile);
            OnOptionChanged();
        }

        /// <summary>
        /// Stores the current widget state into DataTable.Current under containerName and clears
        /// the dirty flag. A profile with no slots or items is refused, and the dirty flag stays
        /// set.
        /// </summary>
        public void OnSaveChanges()
        {
            BaseLootProfile lootProfile = ToSerializedData<BaseLootProfile>();

            if (lootProfile == null)
            {
                PopupHandler.CreatePopupMessage("You can not store an empty loot profile", 5);
                return;
            }

            DataTable.Current.UpdateLootProfile(containerName, lootProfile);
            saveChanges.interactable = false;
        }

        public void OnOptionChanged()
        {
            if (!IsLoadingProfile)
            {
                saveChanges.interactable = true;
            }
        }

        /// <summary>
        /// Exports the current widget state to a file picked by the user. The filter follows the
        /// family: containers use .lootpro, custom profiles use .custompro, and NPC profiles use
        /// .npcpro. The default name is containerName followed by "_lootprofile".
        /// </summary>
        public void SaveProfile()
        {
            string path = FileBrowser.SaveFile("Save individual loot profile", LootProfileFolder, containerName + "_lootprofile", profileType == ProfileType.LootContainer_Advanced || profileType == ProfileType.LootContainer_Simple ? Filter :
                (profileType == ProfileType.Custom_Advanced || profileType == ProfileType.Custom_Simple ? CustomFilter : NPCFilter));

            // An empty path means the dialog was cancelled, and nothing is written.
            if (!string.IsNullOrEmpty(path))
            {
                BaseLootProfile retVal = ToSerializedData<BaseLootProfile>();

                if (retVal == null)
                {
                    PopupHandler.CreatePopupMessage("Unable to export: This profile has no contents", 5);
                    return;
                }

                if (!DataTable.Save(retVal, path, out string errorMessage))
                {
                    PopupHandler.CreatePopupMessage(errorMessage, 5);
                }
                else
                {
                    PopupHandler.CreatePopupMessage($"Saved loot profile to : {path}", 5);
                }
            }
        }

        /// <summary>
        /// Imports a profile file for the current family. It tries the advanced class first and
        /// accepts it only if it has at least one spawn slot; if not, it tries the simple class and
        /// accepts that only if it has at least one item. A null array counts as empty, because
        /// null &gt; 0 is false.
        /// </summary>
        public void LoadProfile()
        {
            string retVal = FileBrowser.OpenSingleFile("Select a loot profile file", LootProfileFolder, profileType == ProfileType.LootContainer_Advanced || profileType == ProfileType.LootContainer_Simple ? Filter :
                (profileType == ProfileType.Custom_Advanced || profileType == ProfileType.Custom_Simple ? CustomFilter : NPCFilter));

            if (!string.IsNullOrEmpty(retVal))
            {
                BaseLootProfile target = null;

                // Only the classes of the current family are tried, so a file from another family
                // cannot be loaded into this profile.
                if (profileType == ProfileType.LootContainer_Advanced || profileType == ProfileType.LootContainer_Simple)
                {
                    if (DataTable.Load(retVal, out AdvancedLootContainerProfile container) && container.LootSpawnSlots?.Length > 0)
                    {
                        target = container;
                    }
                    else if (DataTable.Load(retVal, out SimpleLootContainerProfile simpleContainer) && simpleContainer.Items?.Length > 0)
                    {
                        target = simpleContainer;
                    }
                }
                else if (profileType == ProfileType.NPC_Advanced || profileType == ProfileType.NPC_Simple)
                {
                    if (DataTable.Load(retVal, out AdvancedNPCLootProfile npc) && npc.LootSpawnSlots?.Length > 0)
                    {
                        target = npc;
                    }
                    else if (DataTable.Load(retVal, out SimpleNPCLootProfile simpleNPC) && simpleNPC.Items?.Length > 0)
                    {
                        target = simpleNPC;
                    }
                }
                else
                {
                    if (DataTable.Load(retVal, out AdvancedCustomLootProfile custom) && custom.LootSpawnSlots?.Length > 0)
                    {
                        target = custom;
                    }
                    else if (DataTable.Load(retVal, out SimpleCustomLootProfile simpleCustom) && simpleCustom.Items?.Length > 0)
                    {
                        target = simpleCustom;
                    }
                }

                // An imported profile replaces the view and is marked unsaved, because it has not
                // been stored in DataTable yet.
                if (target != null)
                {
                    LoadProfile(containerName, target);
                    OnOptionChanged();
                }
                else
                {
                    PopupHandler.CreatePopupMessage("Incompatible .json loaded!", 5);
                }
            }
        }

        /// <summary>
        /// Previews loot from the unsaved widget state rather than from the stored profile, so
        /// edits can be checked before they are stored.
        /// </summary>
        public void PreviewGeneratedLoot()
        {
            BaseLootProfile lootProfile = ToSerializedData<BaseLootProfile>();

            if (lootProfile == null)
            {
                PopupHandler.CreatePopupMessage("Unable to view loot: This profile has no contents", 5);
                return;
            }

            Singleton<ItemPreviewWindow>.Instance.LoadProfile(containerName, lootProfile);
        }

        /// <summary>
        /// Clears every node held by NodeManager and recycles the simple list items. LoadProfile
        /// and Reset rely on this to empty the view.
        /// </summary>
        private void Cleanup()
        {
            Singleton<NodeManager>.Instance.Cleanup();
            simpleItemNode.RecycleCurrentItems();
        }

        private void BuildSimpleItemList(ItemAmountWeighted[] items)
        {
            simpleItemNode.Load(items);
        }

        /// <summary>
        /// Spawns one DefinitionNode per slot. The loop condition compares against a nullable
        /// length, which is false when lootSpawnSlots is null, so a null array builds nothing.
        /// </summary>
        private void BuildLootDefinitions(LootSpawnSlot[] lootSpawnSlots, bool resetGridLayout)
        {
            // y is passed by reference to every Load call, so any change one node makes to it is
            // seen by the next node.
            var y = 0;
            for (int i = 0; i < lootSpawnSlots?.Length; i++)
            {
                LootSpawnSlot lootSpawnSlot = lootSpawnSlots[i];

                var node = Singleton<NodeManager>.Instance.CreateNode<DefinitionNode>(0);
                node.Load(lootSpawnSlot, 1, ref y, resetGridLayout);
            }
        }

        /// <summary>
        /// Rebuilds a new profile object from the widgets and nodes. It returns null when the
        /// profile would have no spawn slots or no items, or when T is not a type the built profile
        /// can be cast to with as. Every caller treats null as an empty profile. Any numeric field
        /// that fails to parse throws instead.
        /// </summary>
        public T ToSerializedData<T>() where T : class
        {
            if (profileType == ProfileType.LootContainer_Simple || profileType == ProfileType.LootContainer_Advanced)
            {
                // Container profiles also carry the refresh timing, the destroy flag and the
                // item-loot flag.
                BaseLootContainerProfile retVal = profileType == ProfileType.LootContainer_Advanced ? new AdvancedLootContainerProfile() : new SimpleLootContainerProfile();

                retVal.Enabled = enabledToggle.isOn;
                retVal.DestroyOnEmpty = destroyWhenEmptyToggle.isOn;
                retVal.AllowSkinnedItems = allowSkinnedItemsToggle.isOn;
                retVal.LootMultiplier = float.Parse(lootMultiplier.text, CultureInfo.CurrentCulture);
                retVal.MaxScrapAmount = int.Parse(scrapToSpawnMax.text);
                retVal.MaxSecondsBetweenRefresh = int.Parse(refreshSecondsMax.text);
                retVal.MinScrapAmount = int.Parse(scrapToSpawnMin.text);
                retVal.MinSecondsBetweenRefresh = int.Parse(refreshSecondsMin.text);
                retVal.ShouldRefreshContents = refreshContentsToggle.isOn;
                retVal.IsItemLoot = isItemLoot;

                if (profileType == ProfileType.LootContainer_Advanced)
                {
                    (retVal as AdvancedLootContainerProfile).MaximumItems = int.Parse(advItemsToSpawnMax.text);

                    // Custom list sorting to send upper slots at the top
                    List<LootSpawnSlot> lootSpawnSlots = ListPool.Get<LootSpawnSlot>();
                    // The lists are borrowed from ListPool. ToArray copies the slots out before
                    // both lists are handed back, so the returned array does not depend on pooled
                    // storage.
                    List<DefinitionNode> sortedItems = ListPool.Get<DefinitionNode>();
                    Singleton<NodeManager>.Instance.GetNodesOfType<DefinitionNode>(ref sortedItems);
                    // Sorts by local y in descending order, so the node placed highest on the grid
                    // comes first. For example, nodes at y 50, 0 and -120 are saved in that order.
                    sortedItems.Sort((a, b) => { return a.tr.localPosition.y.CompareTo(b.tr.localPosition.y) * -1; });

                    for (int i = 0; i < sortedItems.Count; i++)
                    {
                        lootSpawnSlots.Add(sortedItems[i].ToSerializedData<LootSpawnSlot>());
                    }

                    (retVal as AdvancedLootContainerProfile).LootSpawnSlots = lootSpawnSlots.ToArray();

                    ListPool.Free(ref lootSpawnSlots);
                    ListPool.Free(ref sortedItems);

                    // An advanced container with no nodes counts as empty.
                    if ((retVal as AdvancedLootContainerProfile).LootSpawnSlots.Length == 0)
                    {
                        return null;
                    }
                }
                else
                {
                    (retVal as SimpleLootContainerProfile).MinimumItems = int.Parse(itemsToSpawnMin.text);
                    (retVal as SimpleLootContainerProfile).MaximumItems = int.Parse(itemsToSpawnMax.text);

                    (retVal as SimpleLootContainerProfile).Items = simpleItemNode.ToSerializedData<ItemAmountWeighted[]>();

                    // A simple container with no list entries counts as empty.
                    if ((retVal as SimpleLootContainerProfile).Items.Length == 0)
                    {
                        return null;
                    }
                }

                return retVal as T;
            }
            else if (profileType == ProfileType.NPC_Simple || profileType == ProfileType.NPC_Advanced)
            {
                // NPC profiles only carry the shared options plus their loot content.
                BaseLootProfile retVal = profileType == ProfileType.NPC_Advanced ? new AdvancedNPCLootProfile() : new SimpleNPCLootProfile();

                retVal.Enabled = enabledToggle.isOn;
                retVal.AllowSkinnedItems = allowSkinnedItemsToggle.isOn;
                retVal.LootMultiplier = float.Parse(lootMultiplier.text, CultureInfo.CurrentCulture);
                retVal.MaxScrapAmount = int.Parse(scrapToSpawnMax.text);
                retVal.MinScrapAmount = int.Parse(scrapToSpawnMin.text);

                if (profileType == ProfileType.NPC_Advanced)
                {
                    (retVal as AdvancedNPCLootProfile).MaximumItems = int.Parse(advItemsToSpawnMax.text);

                    List<LootSpawnSlot> lootSpawnSlots = ListPool.Get<LootSpawnSlot>();
                    List<DefinitionNode> sortedItems = ListPool.Get<DefinitionNode>();
                    // Slots are saved in the order GetNodesOfType returns them, because this
                    // branch does not sort by position.
                    Singleton<NodeManager>.Instance.GetNodesOfType<DefinitionNode>(ref sortedItems);

                    for (int i = 0; i < sortedItems.Count; i++)
                    {
                        lootSpawnSlots.Add(sortedItems[i].ToSerializedData<LootSpawnSlot>());
                    }

                    (retVal as AdvancedNPCLootProfile).LootSpawnSlots = lootSpawnSlots.ToArray();

                    ListPool.Free(ref lootSpawnSlots);
                    ListPool.Free(ref sortedItems);

                    // Same empty check as for containers.
                    if ((retVal as AdvancedNPCLootProfile).LootSpawnSlots.Length == 0)
                    {
                        return null;
                    }
                }
                else
                {
                    (retVal as SimpleNPCLootProfile).MinimumItems = int.Parse(itemsToSpawnMin.text);
                    (retVal as SimpleNPCLootProfile).MaximumItems = int.Parse(itemsToSpawnMax.text);

                    (retVal as SimpleNPCLootProfile).Items = simpleItemNode.ToSerializedData<ItemAmountWeighted[]>();

                    // Same empty check for simple NPC items.
                    if ((retVal as SimpleNPCLootProfile).Items.Length == 0)
                    {
                        return null;
                    }
                }

                return retVal as T;
            }
            else if (profileType == ProfileType.Custom_Simple || profileType == ProfileType.Custom_Advanced)
            {
                // Custom profiles are built the same way as NPC profiles, just with the custom
                // classes.
                BaseLootProfile retVal = profileType == ProfileType.Custom_Advanced ? new AdvancedCustomLootProfile() : new SimpleCustomLootProfile();

                retVal.Enabled = enabledToggle.isOn;
                retVal.AllowSkinnedItems = allowSkinnedItemsToggle.isOn;
                retVal.LootMultiplier = float.Parse(lootMultiplier.text, CultureInfo.CurrentCulture);
                retVal.MaxScrapAmount = int.Parse(scrapToSpawnMax.text);
                retVal.MinScrapAmount = int.Parse(scrapToSpawnMin.text);

                if (profileType == ProfileType.Custom_Advanced)
                {
                    (retVal as AdvancedCustomLootProfile).MaximumItems = int.Parse(advItemsToSpawnMax.text);

                    List<LootSpawnSlot> lootSpawnSlots = ListPool.Get<LootSpawnSlot>();
                    List<DefinitionNode> sortedItems = ListPool.Get<DefinitionNode>();
                    // As in the NPC branch, the nodes are not sorted by position here.
                    Singleton<NodeManager>.Instance.GetNodesOfType<DefinitionNode>(ref sortedItems);

                    for (int i = 0; i < sortedItems.Count; i++)
                    {
                        lootSpawnSlots.Add(sortedItems[i].ToSerializedData<LootSpawnSlot>());
                    }

                    (retVal as AdvancedCustomLootProfile).LootSpawnSlots = lootSpawnSlots.ToArray();

                    ListPool.Free(ref lootSpawnSlots);
                    ListPool.Free(ref sortedItems);

                    // Empty advanced custom profiles return null.
                    if ((retVal as AdvancedCustomLootProfile).LootSpawnSlots.Length == 0)
                    {
                        return null;
                    }
                }
                else
                {
                    (retVal as SimpleCustomLootProfile).MinimumItems = int.Parse(itemsToSpawnMin.text);
                    (retVal as SimpleCustomLootProfile).MaximumItems = int.Parse(itemsToSpawnMax.text);

                    (retVal as SimpleCustomLootProfile).Items = simpleItemNode.ToSerializedData<ItemAmountWeighted[]>();

                    // Empty simple custom profiles return null.
                    if ((retVal as SimpleCustomLootProfile).Items.Length == 0)
                    {
                        return null;
                    }
                }

                return retVal as T;
            }

            // Only reached if profileType has none of the six values.
            return null;
        }

        /// <summary>
        /// Rebuilds the profile for containerName from ProfilePopulator, passing true as its second
        /// argument. Because this discards unsaved edits, it asks for confirmation first whenever
        /// the static Current instance reports unsaved changes.
        /// </summary>
        public void ResetGridLayout()
        {
            if (Current?.HasUnsavedChanges ?? false)
            {
                ActionConfirmMenu.RegisterAction("The current profile has unsaved changes!\n\nYou can save your profile changes with the 'Store Changes' button on the top right of the Loot Profile window.\n\nDo you want to continue without saving?", () =>
                {
                    ProfilePopulator.Instance.PopulateProfileInternal(containerName, true);
                });
            }
            else
            {
                ProfilePopulator.Instance.PopulateProfileInternal(containerName, true);
            }
        }

        /// <summary>
        /// Thin wrappers so that UI buttons and the keyboard shortcuts in Update share the same
        /// undo and redo path.
        /// </summary>
        public void Undo()
        {
            UndoHandler.Undo();
        }
        public void Redo()
        {
            UndoHandler.Redo();
        }

        /// <summary>
        /// Family and form of the loaded profile. Its values are not the same as the dropdown
        /// indices, which are 0 for advanced and 1 for simple.
        /// </summary>
        private enum ProfileType
        {
            LootContainer_Simple,
            LootContainer_Advanced,

            NPC_Simple,
            NPC_Advanced,

            Custom_Simple,
            Custom_Advanced
        }
    }
}
