/*
 * Keeps a loot configuration in memory, reads and writes it as indented JSON, and builds random
 * preview lists of what a profile would yield. Every Load and Save overload uses one shared
 * serializer settings object. Load replaces the static Current and CurrentPath only when it
 * succeeds, and Save(path, out error) writes Current back out. StoredData holds six name-keyed
 * maps: a simple and an advanced variant each for containers, NPCs and custom loot.
 * UpdateLootProfile keeps a name in only one map of each pair. A preview starts at a profile's
 * GenerateLootPreview, which either draws weighted items directly (simple) or rolls slots and
 * descends through LootSpawn categories (advanced), and then appends scrap through the base
 * method.
 */
using Chaos.Helpers;
using Chaos.Json;
using Chaos.UI;
using UnityEngine;
using Newtonsoft.Json;
using Rust.Items;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Chaos.Pool;

namespace Chaos.Data
{
    /// <summary>
    /// Static holder for the loaded configuration, plus the nested profile and item types that it
    /// serializes; its static state is shared by every caller.
    /// </summary>
    public class DataTable
    {
        #region Settings
        /// <summary>
        /// Runs once before any static member is used, so every Load and Save overload serializes
        /// with the same converter set.
        /// </summary>
        static DataTable()
        {
            Settings = new JsonSerializerSettings();
            Settings.Converters.Add(new KeyValuesConverter());
        }

        /// <summary>
        /// The configuration that Save(path, out error) writes. Only a successful Load(path) or a
        /// direct assignment replaces it.
        /// </summary>
        public static DataTable.StoredData Current { get; set; }
        /// <summary>
        /// Path of the last successful Load(path) or Save(path, out error); Save&lt;T&gt; leaves it
        /// unchanged.
        /// </summary>
        public static string CurrentPath { get; set; }
        private static string _installPath;
        /// <summary>
        /// Computed on first read and cached in _installPath: the parent directory of Unity's
        /// Application.dataPath. An empty cached value is computed again on the next read.
        /// </summary>
        public static string InstallPath
        {
            get
            {
                if (String.IsNullOrEmpty(_installPath))
                {
                    _installPath = Directory.GetParent(Application.dataPath).FullName;
                }
                return _installPath;
            }
        }
        private static JsonSerializerSettings Settings { get; set; }
        #endregion

        #region DataLoader
        /// <summary>
        /// Reads the file and deserializes it as StoredData. Any exception, such as a missing file
        /// or malformed JSON, is swallowed and reported as false, and so is a null result. In both
        /// cases Current and CurrentPath keep their previous values.
        /// </summary>
        public static bool Load(string path)
        {
            try
            {
                var json = File.ReadAllText(path);
                var obj = JsonConvert.DeserializeObject<StoredData>(json, Settings);
                if (obj != null)
                {
                    Current = obj;
                    CurrentPath = path;
                    return true;
                }
            }
            catch { }
            return false;
        }
        /// <summary>
        /// Generic form of Load for other JSON files. On any failure or null result, t is set to
        /// default(T) and false is returned, so check the return value before using t. Current and
        /// CurrentPath are not touched.
        /// </summary>
        public static bool Load<T>(string path, out T t)
        {
            try
            {
                var json = File.ReadAllText(path);
                t = JsonConvert.DeserializeObject<T>(json, Settings);
                if (t != null)
                {
                    return true;
                }
            }
            catch { }
            t = default(T);
            return false;
        }
        /// <summary>
        /// Serializes Current with indentation, writes it to path, then records path in
        /// CurrentPath. On an exception, error receives the message and the stack trace separated
        /// by a newline, and false is returned; on success error stays empty.
        /// </summary>
        public static bool Save(string path, out string error)
        {
            error = string.Empty;
            try
            {
                var json = JsonConvert.SerializeObject(Current, Formatting.Indented, Settings);
                if (!String.IsNullOrEmpty(json))
                {
                    File.WriteAllText(path, json);
                    CurrentPath = path;
                    return true;
                }
            }
            catch (Exception x)
            {
                error = $"{x.Message}\n{x.StackTrace}";
            }
            return false;
        }
       /// <summary>
       /// Same as Save but for any object, and CurrentPath is left unchanged. CurrentPath therefore
       /// keeps naming the last file loaded or saved through the StoredData overloads.
       /// </summary>
       public static bool Save<T>(T obj, string path, out string error)
        {
            error = string.Empty;
            try
            {
                var json = JsonConvert.SerializeObject(obj, Formatting.Indented, Settings);
                if (!String.IsNullOrEmpty(json))
                {
                    File.WriteAllText(path, json);
                    return true;
                }
            }
            catch (Exception x)
            {
                error = $"{x.Message}\n{x.StackTrace}";
            }
            return false;
        }
        #endregion

        #region LootConfig
        /// <summary>
        /// Root object of a configuration file; the field names are the JSON keys. Each kind of
        /// loot has a simple map and an advanced map keyed by name, and the lookup, update and
        /// existence checks below treat each pair as one namespace.
        /// </summary>
        public class StoredData
        {

            public Hash<string, SimpleLootContainerProfile> loot_simple = new Hash<string, SimpleLootContainerProfile>();
            public Hash<string, AdvancedLootContainerProfile> loot_advanced = new Hash<string, AdvancedLootContainerProfile>();

            public Hash<string, AdvancedNPCLootProfile> npcs_advanced = new Hash<string, AdvancedNPCLootProfile>();
            public Hash<string, SimpleNPCLootProfile> npcs_simple = new Hash<string, SimpleNPCLootProfile>();

            public Hash<string, AdvancedCustomLootProfile> custom_advanced = new Hash<string, AdvancedCustomLootProfile>();
            public Hash<string, SimpleCustomLootProfile> custom_simple = new Hash<string, SimpleCustomLootProfile>();

            public string ProfileName = string.Empty;
            public bool IsBaseLootTable = false;

            #region getters
            /// <summary>
            /// Checks the advanced map first, so a name present in both maps (possible if a loaded
            /// file lists it twice) resolves to the advanced profile. The result is returned as the
            /// shared base type; callers either cast it or call the virtual GenerateLootPreview.
            /// </summary>
            public bool TryGetLootProfile(string shortname, out BaseLootContainerProfile profile)
            {
                if (loot_advanced.TryGetValue(shortname, out AdvancedLootContainerProfile advancedProfile))
                {
                    profile = advancedProfile;
                    return true;
                }
                else if (loot_simple.TryGetValue(shortname, out SimpleLootContainerProfile simpleProfile))
                {
                    profile = simpleProfile;
                    return true;
                }
                profile = null;
                return false;
            }
            /// <summary>
            /// Same advanced-first lookup over the NPC maps. The out type is BaseLootProfile
            /// because NPC profiles do not derive from BaseLootContainerProfile.
            /// </summary>
            public bool TryGetNPCProfile(string shortname, out BaseLootProfile profile)
            {
                if (npcs_advanced.TryGetValue(shortname, out AdvancedNPCLootProfile advancedProfile))
                {
                    profile = advancedProfile;
                    return true;
                }
                else if (npcs_simple.TryGetValue(shortname, out SimpleNPCLootProfile simpleProfile))
                {
                    profile = simpleProfile;
                    return true;
                }
                profile = null;
                return false;
            }
            /// <summary>
            /// Same advanced-first lookup over the custom maps.
            /// </summary>
            public bool TryGetCustomProfile(string shortname, out BaseLootProfile profile)
            {
                if (custom_advanced.TryGetValue(shortname, out AdvancedCustomLootProfile advancedProfile))
                {
                    profile = advancedProfile;
                    return true;
                }
                else if (custom_simple.TryGetValue(shortname, out SimpleCustomLootProfile simpleProfile))
                {
                    profile = simpleProfile;
                    return true;
                }
                profile = null;
                return false;
            }
            #endregion
            #region updating
            /// <summary>
            /// Stores the profile in the map that matches its runtime type and removes the same
            /// name from the sibling map of that pair. Switching between simple and advanced
            /// therefore never leaves a stale entry that the advanced-first getters would prefer. A
            /// null profile or one of any other type, including a plain BaseLootProfile or
            /// BaseLootContainerProfile, changes nothing. Maps of the other pairs are not touched.
            /// </summary>
            public void UpdateLootProfile(string containerName, BaseLootProfile lootProfile)
            {
                if (lootProfile is AdvancedLootContainerProfile)
                {
                    loot_simple.Remove(containerName);
                    loot_advanced[containerName] = lootProfile as AdvancedLootContainerProfile;
                }
                else if (lootProfile is SimpleLootContainerProfile)
                {
                    loot_advanced.Remove(containerName);
                    loot_simple[containerName] = lootProfile as SimpleLootContainerProfile;
                }
                else if (lootProfile is AdvancedNPCLootProfile)
                {
                    npcs_simple.Remove(containerName);
                    npcs_advanced[containerName] = lootProfile as AdvancedNPCLootProfile;
                }
                else if (lootProfile is SimpleNPCLootProfile)
                {
                    npcs_advanced.Remove(containerName);
                    npcs_simple[containerName] = lootProfile as SimpleNPCLootProfile;
                }
                else if (lootProfile is AdvancedCustomLootProfile)
                {
                    custom_simple.Remove(containerName);
                    custom_advanced[containerName] = lootProfile as AdvancedCustomLootProfile;
                }
                else if (lootProfile is SimpleCustomLootProfile)
                {
                    custom_advanced.Remove(containerName);
                    custom_simple[containerName] = lootProfile as SimpleCustomLootProfile;
                }
            }
            #endregion
            #region remove empty
            /// <summary>
            /// Prunes empty slots from every advanced profile of all three kinds; simple profiles
            /// have no slot arrays and stay as they are. It then shows a popup and, when
            /// LootProfile.Current has a non-empty containerName, calls ProfilePopulator to
            /// populate that name again, passing false.
            /// </summary>
            public void RemoveEmptyProfiles()
            {
                foreach (var profile in loot_advanced)
                {
                    // Passing the field by ref lets the helper replace the array on the profile
                    // object. Only that field changes, never the map being enumerated.
                    RemoveEmptyProfiles(ref profile.Value.LootSpawnSlots);
                }
                foreach (var profile in npcs_advanced)
                {
                    RemoveEmptyProfiles(ref profile.Value.LootSpawnSlots);
                }
                foreach (var profile in custom_advanced)
                {
                    RemoveEmptyProfiles(ref profile.Value.LootSpawnSlots);
                }

                PopupHandler.CreatePopupMessage($"Removed all empty loot definitions and sub definitions", 5);
                if (!String.IsNullOrEmpty(LootProfile.Current.containerName))
                {
                    ProfilePopulator.Instance.PopulateProfileInternal(LootProfile.Current.containerName, false);
                }
            }
            /// <summary>
            /// Copies the slots into a pooled list and walks it from the end, so RemoveAt never
            /// shifts an entry that has not been visited yet. A slot is dropped when its definition
            /// has neither items nor sub-spawns, or when it has sub-spawns and all of them prune
            /// away. Example: slots [A with items, B empty, C whose only sub-entry is empty] leave
            /// [A]. The survivors are copied into a new array before the list goes back to the
            /// pool, so the stored array never aliases pooled storage.
            /// </summary>
            private void RemoveEmptyProfiles(ref LootSpawnSlot[] lootSpawnSlots)
            {
                var list = ListPool.Get<LootSpawnSlot>();
                list.AddRange(lootSpawnSlots);
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    var spawnSlot = list[i];
                    if (spawnSlot.LootDefinition.Items.Length == 0 && spawnSlot.LootDefinition.SubSpawn.Length == 0)
                    {
                        list.RemoveAt(i);
                        continue;
                    }
                    else if (spawnSlot.LootDefinition.SubSpawn.Length != 0)
                    {
                        // Prunes the nested entries first, so the emptiness test below sees the
                        // result after the deeper levels have been cleaned.
                        RemoveEmptySubSpawnRecusive(ref spawnSlot.LootDefinition.SubSpawn);
                        if (spawnSlot.LootDefinition.SubSpawn.Length == 0)
                        {
                            list.RemoveAt(i);
                            continue;
                        }
                    }
                }
                lootSpawnSlots = list.ToArray();
                ListPool.Free(ref list);
            }
            /// <summary>
            /// Same pruning one level down, applied to weighted sub-spawn entries through their
            /// Category. The recursion goes as deep as categories nest, and each level rebuilds its
            /// own array through ref.
            /// </summary>
            private void RemoveEmptySubSpawnRecusive(ref LootSpawn.Entry[] lootSpawnEntry)
            {
                var list = ListPool.Get<LootSpawn.Entry>();
                list.AddRange(lootSpawnEntry);
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    var spawnSlot = list[i];
                    if (spawnSlot.Category.Items.Length == 0 && spawnSlot.Category.SubSpawn.Length == 0)
                    {
                        list.RemoveAt(i);
                        continue;
                    }
                    else if (spawnSlot.Category.SubSpawn.Length != 0)
                    {
                        RemoveEmptySubSpawnRecusive(ref spawnSlot.Category.SubSpawn);
                        if (spawnSlot.Category.SubSpawn.Length == 0)
                        {
                            list.RemoveAt(i);
                            continue;
                        }
                    }
                }
                lootSpawnEntry = list.ToArray();
                ListPool.Free(ref list);
            }
            #endregion

            /// <summary>
            /// True when the name is a key in any of the six maps. A name used by a container
            /// profile therefore also counts as taken for NPC and custom profiles.
            /// </summary>
            public bool Exists(string profileName)
            {
                return loot_simple.ContainsKey(profileName) || loot_advanced.ContainsKey(profileName) || npcs_simple.ContainsKey(profileName) || npcs_advanced.ContainsKey(profileName) || custom_simple.ContainsKey(profileName) || custom_advanced.ContainsKey(profileName);
            }
        }

        #endregion

        #region LootProfileAPI

        /// <summary>
        /// Settings shared by every profile kind: an enabled flag, skin permission, a scrap range
        /// and a loot multiplier. GenerateLootPreview is the virtual entry point, and each override
        /// here calls this base version last, so the scrap row comes after the item rows.
        /// </summary>
        public class BaseLootProfile
        {
            public bool Enabled = true;
            public bool AllowSkinnedItems = true;
            public int MinScrapAmount = 0;
            public int MaxScrapAmount = 0;
            public float LootMultiplier = 1f;
            /// <summary>
            /// Static cache shared by all profiles. It is filled on the first read of
            /// ScrapDefinition and looked up again only while it is still null.
            /// </summary>
            [JsonIgnore]
            private static ItemDefinition _scrapDefinition;
            [JsonIgnore]
            public ItemDefinition ScrapDefinition
            {
                get
                {

                    if (_scrapDefinition == null)
                    {
                        _scrapDefinition = ItemManager.FindItemDefinition("scrap");
                    }
                    return _scrapDefinition;
                }
            }

            #region LootPreview
            /// <summary>
            /// One row of a preview: shortname, English display name, rolled amount, blueprint flag
            /// and condition. Amount is mutable so that later draws of the same stackable item can
            /// be added into an existing row.
            /// </summary>
            public class LootPreview
            {
                public string Shortname;
                public string DisplayName;
                public int Amount;
                public bool IsBlueprint;
                public float Condition;
                public LootPreview(string shortname, string displayname, int amount, bool isBlueprint, float condition)
                {
                    Shortname = shortname;
                    DisplayName = displayname;
                    Amount = amount;
                    IsBlueprint = isBlueprint;
                    Condition = condition;
                }
            }
            #endregion

            #region Methods
            /// <summary>
            /// Unity's integer Random.Range excludes its upper bound: MinScrapAmount 5 and
            /// MaxScrapAmount 10 give 5 to 9, and both at 0, the default, give 0. LootMultiplier is
            /// not applied here.
            /// </summary>
            public int GetScrapAmount()
            {
                return UnityEngine.Random.Range(MinScrapAmount, MaxScrapAmount);
            }
            /// <summary>
            /// Adds a scrap row only when the rolled amount is above zero, always at condition 1
            /// and never as a blueprint; the multiplier parameter has no effect on scrap.
            /// </summary>
            public virtual void GenerateLootPreview(ref List<LootPreview> list, float multiplier)
            {
                var amount = GetScrapAmount();
                if (amount > 0)
                {
                    list.Add(new LootPreview(ScrapDefinition.shortname, ScrapDefinition.displayName.english, amount, false, 1));
                }
            }
            #endregion
        }

        /// <summary>
        /// Container settings added on top of the base profile: refresh and destroy-on-empty flags,
        /// an item-loot flag and a refresh interval range in seconds, 3600 to 7200 by default.
        /// </summary>
        public class BaseLootContainerProfile : BaseLootProfile
        {
            public bool ShouldRefreshContents = false;
            public bool IsItemLoot = false;
            public bool DestroyOnEmpty = true;
            public int MinSecondsBetweenRefresh = 3600;
            public int MaxSecondsBetweenRefresh = 7200;

        }

        #region NPC

        /// <summary>
        /// NPC profile made of a flat weighted item list, from which MinimumItems to MaximumItems
        /// draws are made without repeats until the list runs out.
        /// </summary>
        public class SimpleNPCLootProfile : BaseLootProfile
        {
            public int MinimumItems = 1;
            public int MaximumItems = 3;
            public ItemAmountWeighted[] Items;

            #region Methods
            public override void GenerateLootPreview(ref List<LootPreview> list, float lootMultiplier)
            {
                // Adding 1 makes MaximumItems reachable, because the integer Range excludes its
                // upper bound: Minimum 1 and Maximum 3 give 1, 2 or 3 draws.
                var items = UnityEngine.Random.Range(MinimumItems, MaximumItems + 1);

                // A pooled working copy lets drawn items be removed without changing the Items
                // array; it is freed before the base call.
                var listCopy = ListPool.Get<ItemAmountWeighted>();
                listCopy.AddRange(Items);

                int i = 0;
                while (i < items && listCopy.Count > 0)
                {
                    // Weighted pick: roll in [0, total), subtract each weight in order, and take
                    // the first item whose remaining total is at or below the roll. With weights
                    // 5, 3, 2 (total 10), rolls 5-9 pick the first item, 2-4 the second and 0-1
                    // the third, matching the weights. If every weight is 0 the roll is 0 and the
                    // first item is taken.
                    int weightTotal = listCopy.Sum(x => x.Weight);
                    int weight = UnityEngine.Random.Range(0, weightTotal);
                    for (int y = 0; y < listCopy.Count; y++)
                    {
                        var item = listCopy[y];
                        var itemDefinition = ItemManager.FindItemDefinition(item.Shortname);
                        weightTotal -= item.Weight;

                        if (weight >= weightTotal)
                        {
                            // Removing the picked item prevents repeats until the working copy is
                            // used up.
                            listCopy.Remove(item);
                            if (item.WantsBlueprint())
                            {
                                list.Add(new LootPreview(itemDefinition.shortname, itemDefinition.displayName.english, 1, true, 1f));
                            }
                            else
                            {
                                // Merging applies to items that stack above 1 and have no
                                // condition, or to every item while
                                // ItemPreviewWindow.ApplyUnstackable is set. DontMultiply turns
                                // merging off, so such an item always gets its own row.
                                var applyUnstackable = (itemDefinition.stackable > 1 && !itemDefinition.condition.enabled) || ItemPreviewWindow.ApplyUnstackable;
                                if (item.DontMultiply)
                                { applyUnstackable = false; }
                                // Searches the whole output list, which may already hold rows from
                                // earlier slots or profiles, and matches by shortname only.
                                var itemTemp = list.Find(x => x.Shortname == itemDefinition.shortname);
                                if (itemTemp != null && applyUnstackable)
                                {
                                    itemTemp.Amount += (int)item.GetAmount(lootMultiplier);
                                }
                                else
                                {
                                    list.Add(new LootPreview(itemDefinition.shortname, itemDefinition.displayName.english, (int)item.GetAmount(lootMultiplier), false, item.GetConditionFraction()));
                                }
                            }
                            i++;
                            break;
                        }
                    }
                    // Once every item has been drawn, the copy is refilled from Items, so a draw
                    // count larger than the item count repeats items instead of stopping early.
                    // With 2 items and 3 draws, the third draw comes from a fresh full copy.
                    if (listCopy.Count == 0)
                    {
                        listCopy.AddRange(Items);
                    }
                }

                ListPool.Free(ref listCopy);
                base.GenerateLootPreview(ref list, lootMultiplier);
            }
            #endregion
        }
        /// <summary>
        /// Slot-based NPC profile: each slot is rolled on its own and hands off to its LootSpawn
        /// tree.
        /// </summary>
        public class AdvancedNPCLootProfile : BaseLootProfile
        {
            public int MaximumItems = -1;
            public LootSpawnSlot[] LootSpawnSlots;

            #region Methods
            public override void GenerateLootPreview(ref List<LootPreview> list, float lootMultiplier)
            {
                // An empty slot array goes straight to the scrap roll.
                if (LootSpawnSlots.Length != 0)
                {
                    for (int x = 0; x < LootSpawnSlots.Length; x++)
                    {
                        var lootSpawnSlot = LootSpawnSlots[x];
                        // Each slot gets NumberToSpawn separate probability checks. The float
                        // Range includes both ends, so Probability 1 always passes. With
                        // NumberToSpawn 2 and Probability 0.5, zero, one or two checks pass, and
                        // each pass adds that definition's output again.
                        for (int i = 0; i < lootSpawnSlot.NumberToSpawn; i++)
                        {
                            if (UnityEngine.Random.Range(0f, 1f) <= lootSpawnSlot.Probability)
                            {
                                lootSpawnSlot.LootDefinition.GenerateLootPreview(ref list, lootMultiplier);
                            }
                        }
                    }
                }
                base.GenerateLootPreview(ref list, lootMultiplier);
            }
            #endregion
        }

        #endregion


        #region Custom

        /// <summary>
        /// Custom profile with the same draw, merge and refill rules as SimpleNPCLootProfile.
        /// </summary>
        public class SimpleCustomLootProfile : BaseLootProfile
        {
            public int MinimumItems = 1;
            public int MaximumItems = 3;
            public ItemAmountWeighted[] Items;

            #region Methods
            public override void GenerateLootPreview(ref List<LootPreview> list, float lootMultiplier)
            {
                // MinimumItems 0 allows a draw count of 0, in which case the loop is skipped and
                // only the scrap roll remains.
                var items = UnityEngine.Random.Range(MinimumItems, MaximumItems + 1);

                var listCopy = ListPool.Get<ItemAmountWeighted>();
                listCopy.AddRange(Items);

                int i = 0;
                while (i < items && listCopy.Count > 0)
                {
                    int weightTotal = listCopy.Sum(x => x.Weight);
                    int weight = UnityEngine.Random.Range(0, weightTotal);
                    for (int y = 0; y < listCopy.Count; y++)
                    {
                        var item = listCopy[y];
                        var itemDefinition = ItemManager.FindItemDefinition(item.Shortname);
                        weightTotal -= item.Weight;

                        if (weight >= weightTotal)
                        {
                            listCopy.Remove(item);
                            if (item.WantsBlueprint())
                            {
                                list.Add(new LootPreview(itemDefinition.shortname, itemDefinition.displayName.english, 1, true, 1f));
                            }
                            else
                            {
                                var applyUnstackable = (itemDefinition.stackable > 1 && !itemDefinition.condition.enabled) || ItemPreviewWindow.ApplyUnstackable;
                                if (item.DontMultiply)
                                { applyUnstackable = false; }
                                var itemTemp = list.Find(x => x.Shortname == itemDefinition.shortname);
                                if (itemTemp != null && applyUnstackable)
                                {
                                    itemTemp.Amount += (int)item.GetAmount(lootMultiplier);
                                }
                                else
                                {
                                    list.Add(new LootPreview(itemDefinition.shortname, itemDefinition.displayName.english, (int)item.GetAmount(lootMultiplier), false, item.GetConditionFraction()));
                                }
                            }
                            i++;
                            break;
                        }
                    }

                    // The refill lets the draw count be met even when it exceeds the number of
                    // items.
                    if (listCopy.Count == 0)
                    {
                        listCopy.AddRange(Items);
                    }
                }

                ListPool.Free(ref listCopy);
                base.GenerateLootPreview(ref list, lootMultiplier);
            }

            #endregion
        }

        /// <summary>
        /// Slot-based custom profile whose generation matches AdvancedNPCLootProfile: per-slot
        /// repeated probability checks, then scrap.
        /// </summary>
        public class AdvancedCustomLootProfile : BaseLootProfile
        {
            public int MaximumItems = 24;

            public LootSpawnSlot[] LootSpawnSlots;

            #region Methods

            public override void GenerateLootPreview(ref List<LootPreview> list, float lootMultiplier)
            {
                if (LootSpawnSlots.Length != 0)
                {
                    for (int x = 0; x < LootSpawnSlots.Length; x++)
                    {
                        var lootSpawnSlot = LootSpawnSlots[x];
                        for (int i = 0; i < lootSpawnSlot.NumberToSpawn; i++)
                        {
                            if (UnityEngine.Random.Range(0f, 1f) <= lootSpawnSlot.Probability)
                            {
                                lootSpawnSlot.LootDefinition.GenerateLootPreview(ref list, lootMultiplier);
                            }
                        }
                    }
                }
                base.GenerateLootPreview(ref list, lootMultiplier);
            }

            #endregion
        }


        #endregion

        #region SimpleLootTable
        /// <summary>
        /// Container version of the simple weighted profile, carrying the refresh settings it
        /// inherits; the draw logic matches SimpleNPCLootProfile.
        /// </summary>
        public class SimpleLootContainerProfile : BaseLootContainerProfile
        {
            public int MinimumItems = 1;
            public int MaximumItems = 3;
            public ItemAmountWeighted[] Items;

            #region Methods

            public override void GenerateLootPreview(ref List<LootPreview> list, float lootMultiplier)
            {
                var items = UnityEngine.Random.Range(MinimumItems, MaximumItems + 1);

                var listCopy = ListPool.Get<ItemAmountWeighted>();
                listCopy.AddRange(Items);

                int i = 0;
                while (i < items && listCopy.Count > 0)
                {
                    int weightTotal = listCopy.Sum(x => x.Weight);
                    int weight = UnityEngine.Random.Range(0, weightTotal);
                    for (int y = 0; y < listCopy.Count; y++)
                    {
                        var item = listCopy[y];
                        var itemDefinition = ItemManager.FindItemDefinition(item.Shortname);
                        weightTotal -= item.Weight;

                        if (weight >= weightTotal)
                        {
                            listCopy.Remove(item);

                            if (item.WantsBlueprint())
                            {
                                list.Add(new LootPreview(itemDefinition.shortname, itemDefinition.displayName.english, 1, true, 1f));
                            }
                            else
                            {
                                var applyUnstackable = (itemDefinition.stackable > 1 && !itemDefinition.condition.enabled) || ItemPreviewWindow.ApplyUnstackable;
                                if (item.DontMultiply)
                                { applyUnstackable = false; }
                                var itemTemp = list.Find(x => x.Shortname == itemDefinition.shortname);
                                if (itemTemp != null && applyUnstackable)
                                {
                                    itemTemp.Amount += (int)item.GetAmount(lootMultiplier);
                                }
                                else
                                {
                                    list.Add(new LootPreview(itemDefinition.shortname, itemDefinition.displayName.english, (int)item.GetAmount(lootMultiplier), false, item.GetConditionFraction()));
                                }
                            }
                            i++;
                            break;
                        }
                    }
                    if (listCopy.Count == 0)
                    {
                        listCopy.AddRange(Items);
                    }
                }

                ListPool.Free(ref listCopy);
                base.GenerateLootPreview(ref list, lootMultiplier);
            }
            #endregion
        }
        /// <summary>
        /// Container version of the slot-based profile; it walks the slots with foreach but rolls
        /// them the same way as the NPC and custom versions.
        /// </summary>
        public class AdvancedLootContainerProfile : BaseLootContainerProfile
        {
            public int MaximumItems = -1;
            public LootSpawnSlot[] LootSpawnSlots;

            #region Methods
            public override void GenerateLootPreview(ref List<LootPreview> list, float lootMultiplier)
            {
                if (LootSpawnSlots.Length != 0)
                {
                    foreach (var lootSpawnSlot in LootSpawnSlots)
                    {
                        for (int x = 0; x < lootSpawnSlot.NumberToSpawn; x++)
                        {
                            if (UnityEngine.Random.Range(0f, 1f) <= lootSpawnSlot.Probability)
                            {
                                lootSpawnSlot.LootDefinition.GenerateLootPreview(ref list, lootMultiplier);
                            }
                        }
                    }
                }
                base.GenerateLootPreview(ref list, lootMultiplier);
            }
            #endregion
        }
        #endregion


        #region BaseLootClasses

        /// <summary>
        /// One slot of an advanced profile: the spawn tree to expand, how many attempts to make,
        /// and the chance that each attempt succeeds.
        /// </summary>
        public class LootSpawnSlot
        {
            public LootSpawn LootDefinition;
            public int NumberToSpawn;
            public float Probability;
        }

        /// <summary>
        /// Node of a spawn tree. A node with any sub-spawn entries expands into exactly one
        /// weighted child; otherwise it emits its own Items list.
        /// </summary>
        public class LootSpawn
        {
            public byte[] Node = new byte[0];

            /// <summary>
            /// Weighted link from a node to a child category, chosen by SubCategoryIntoContainer.
            /// </summary>
            public class Entry
            {
                public byte[] Node = new byte[0];
                public LootSpawn Category;
                public int Weight;
            }
            public ItemAmountRanged[] Items;
            public Entry[] SubSpawn;


            public LootSpawn()
            {
            }

            /// <summary>
            /// Copies the arrays shallowly with Array.Clone. The new node gets its own arrays, but
            /// their elements are the same ItemAmountRanged and Entry objects as the source's, so
            /// editing an item through either node shows in both. Null arrays become empty ones.
            /// </summary>
            public LootSpawn(LootSpawn copyFrom)
            {
                Items = copyFrom.Items?.Clone() as ItemAmountRanged[] ?? new ItemAmountRanged[0];
                SubSpawn = copyFrom.SubSpawn?.Clone() as Entry[] ?? new Entry[0]; 
            }


            #region Methods
            /// <summary>
            /// Sub-spawns take precedence: when SubSpawn has entries, Items is ignored and one
            /// child is expanded. Otherwise every item is emitted once, skipping null entries and
            /// shortnames that ItemManager cannot resolve. The simple profiles, by contrast, emit
            /// only a random subset.
            /// </summary>
            public void GenerateLootPreview(ref List<BaseLootProfile.LootPreview> list, float lootMultiplier)
            {
                if (SubSpawn != null && SubSpawn.Length != 0)
                {
                    SubCategoryIntoContainer(ref list, lootMultiplier);
                    return;
                }

                if (Items != null)
                {
                    foreach (var item in Items)
                    {
                        if (item == null)
                            continue;
                        var itemDefinition = ItemManager.FindItemDefinition(item.Shortname);

                        if (itemDefinition == null)
                        {
                            continue;
                        }

                        if (item.WantsBlueprint())
                        {
                            list.Add(new BaseLootProfile.LootPreview(itemDefinition.shortname, itemDefinition.displayName.english, 1, true, 1f));
                        }
                        else
                        {
                            // Same merge rule as the simple profiles, so a stackable item reached
                            // through different slots still ends up in one row.
                            var applyUnstackable = (itemDefinition.stackable > 1 && !itemDefinition.condition.enabled) || ItemPreviewWindow.ApplyUnstackable;
                            if (item.DontMultiply)
                            { applyUnstackable = false; }
                            var itemTemp = list.Find(x => x.Shortname == itemDefinition.shortname);
                            if (itemTemp != null && applyUnstackable)
                            {
                                itemTemp.Amount += (int)item.GetAmount(lootMultiplier);
                            }
                            else
                            {
                                list.Add(new BaseLootProfile.LootPreview(itemDefinition.shortname, itemDefinition.displayName.english, (int)item.GetAmount(lootMultiplier), false, item.GetConditionFraction()));
                            }
                        }
                    }
                }
            }
            /// <summary>
            /// Picks one child by weight with the same subtract-and-compare walk as the simple
            /// profiles. An entry with a null Category is skipped without subtracting its weight,
            /// yet that weight still counts in the total. Example: a null entry of weight 4
            /// followed by a valid entry of weight 6 gives rolls 4-9 to the valid entry, and rolls
            /// 0-3 produce nothing. The chosen child may have sub-spawns of its own, so the walk
            /// recurses until a node emits items.
            /// </summary>
            void SubCategoryIntoContainer(ref List<BaseLootProfile.LootPreview> list, float lootMultipliers)
            {

                int weightTotal = SubSpawn.Sum(x => x.Weight);

                int weight = UnityEngine.Random.Range(0, weightTotal);
                for (int i = 0; i < SubSpawn.Length; i++)
                {
                    if (SubSpawn[i].Category != null)
                    {
                        weightTotal -= SubSpawn[i].Weight;

                        if (weight >= weightTotal)
                        {
                            SubSpawn[i].Category.GenerateLootPreview(ref list, lootMultipliers);
                            return;
                        }
                    }
                }
            }
            #endregion

        }

        /// <summary>
        /// Item entry with a draw weight for the simple profiles. Weight defaults to 1, so entries
        /// left at the default are equally likely.
        /// </summary>
        public class ItemAmountWeighted : ItemAmountRanged
        {
            public int Weight = 1;

            public ItemAmountWeighted() { }
            public ItemAmountWeighted(string shortname) : base(shortname) { }
        }
        /// <summary>
        /// Item entry with an amount range. MaxAmount defaults to -1, and the range is rolled only
        /// when MaxAmount differs from MinAmount.
        /// </summary>
        [Serializable]
        public class ItemAmountRanged : ItemAmount
        {
            public float MaxAmount = -1f;

            public ItemAmountRanged() { }
            /// <summary>
            /// Constructor for a single item: amount exactly 1, no blueprint chance, and condition
            /// fixed at 1.
            /// </summary>
            public ItemAmountRanged(string shortname)
            {
                Shortname = shortname;
                MinAmount = 1f;
                MaxAmount = 1f;
                BlueprintChance = 0;
                Condition = new ConditionItem()
                {
                    MinCondition = 1f,
                    MaxCondition = 1f,
                };
            }
            #region Methods
            /// <summary>
            /// When MinAmount equals MaxAmount, that fixed amount is returned, multiplied if
            /// multiplying applies, with no clamping. Otherwise a float is rolled in [MinAmount,
            /// MaxAmount], optionally multiplied, clamped to at least 1 and truncated. Example: Min
            /// 2, Max 5, multiplier 1.5 and a roll of 3.4 give 5.1, then 5. The multiplier applies
            /// only under the stack rule and never to DontMultiply items.
            /// </summary>
            public override float GetAmount(float lootMultiplier)
            {
                var itemDefinition = ItemManager.FindItemDefinition(Shortname);
                var applyUnstackable = (itemDefinition.stackable > 1 && !itemDefinition.condition.enabled) || ItemPreviewWindow.ApplyUnstackable;
                if (MinAmount == MaxAmount)
                {
                    if (applyUnstackable && !DontMultiply) return (MinAmount * lootMultiplier);
                    else return MinAmount;
                }
                if (applyUnstackable && !DontMultiply)
                    return (int)Mathf.Clamp(UnityEngine.Random.Range(MinAmount, MaxAmount) * lootMultiplier, 1f, Int32.MaxValue);
                else return (int)Mathf.Clamp(UnityEngine.Random.Range(MinAmount, MaxAmount), 1f, Int32.MaxValue);
            }
            #endregion
        }

        /// <summary>
        /// Base item entry: shortname, blueprint chance, fixed minimum amount, skin, multiplier
        /// opt-out, condition range and an item name.
        /// </summary>
        public class ItemAmount
        {
            public string Shortname;
            public float BlueprintChance;
            public float MinAmount;
            public ulong SkinID = 0uL;
            public bool DontMultiply;

            public ConditionItem Condition;

            /// <summary>
            /// Bounds for GetConditionFraction; the rolled value goes into the preview row
            /// unchanged.
            /// </summary>
            public class ConditionItem
            {
                public float MinCondition;
                public float MaxCondition;
            }
            public string ItemName = string.Empty;
            #region Methods
            /// <summary>
            /// Amount without a range: MinAmount, multiplied when the item qualifies and
            /// DontMultiply is off, then raised to at least 1 and truncated. MinAmount 0.5 with
            /// multiplier 3 gives 1.5, then 1; without the multiplier, 0.5 is raised to 1.
            /// </summary>
            public virtual float GetAmount(float lootMultiplier)
            {
                var itemDefinition = ItemManager.FindItemDefinition(Shortname);
                var applyUnstackable = (itemDefinition.stackable > 1 && !itemDefinition.condition.enabled) || ItemPreviewWindow.ApplyUnstackable;
                if (applyUnstackable && !DontMultiply)
                {
                    return (int)Mathf.Clamp(MinAmount * lootMultiplier, 1f, Int32.MaxValue);
                }
                else return (int)Mathf.Max(MinAmount, 1f);
            }

            /// <summary>
            /// The float Range includes both bounds, and equal bounds return that bound. Condition
            /// must be set, as the shortname constructor does.
            /// </summary>
            public float GetConditionFraction()
            {
                return UnityEngine.Random.Range(Condition.MinCondition, Condition.MaxCondition);
            }
            /// <summary>
            /// The comparison is strictly less than, so a BlueprintChance of 0 never yields a
            /// blueprint, and 0.25 succeeds only for rolls below 0.25. Callers add a blueprint row
            /// with amount 1 and condition 1.
            /// </summary>
            public bool WantsBlueprint()
            {
                return UnityEngine.Random.Range(0f, 1f) < BlueprintChance;
            }
            #endregion
            
        }
        #endregion
        #endregion
    }
}
