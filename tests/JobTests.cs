/*
 * Each test drives the editor as a user would. It starts a scene with App.StartFresh or
 * App.StartWithTable, then feeds App.Run console lines: clicks, typing, drags, key presses and
 * answers to file dialogs. It then checks the printed "show" dumps and the static
 * DataTable.Current. Because DataTable.Current and the scene are shared static state, every test
 * rebuilds the scene first; the assembly-level CollectionBehavior keeps tests from running at
 * once. Several tests add later Run outputs onto one string with +=, so that Clean checks the
 * whole session at the end.
 */
using System.IO;
using System.Linq;
using Chaos.Data;
using Chaos.UI;
using Example;
using Newtonsoft.Json;
using Xunit;

namespace Tests
{
    /// <summary>
    /// One short test for each job in the job list, driven through the console as a user drives it.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// J1 loads a copy of the sample table made with App.Copy, so the sample itself is never
        /// written. StartWithTable makes its own copy when no table is passed.
        /// </summary>
        private static string Sample => Path.Combine(App.Root, "example", "sample_table.json");

        /// <summary>
        /// Nothing a script threw (printed as "Exception: ...") and no console line was taken as an unknown
        /// command (a file dialog that did not come up leaves its answer as one).
        /// </summary>
        private static void Clean(string output)
        {
            Assert.DoesNotContain("Exception:", output);
            Assert.DoesNotContain("Unknown command", output);
        }

        /// <summary>
        /// Each call writes to a new temporary folder. Two tables in one test can share the name
        /// table.json without overwriting each other.
        /// </summary>
        private static string Table(string json)
        {
            var path = Path.Combine(App.TempFolder(), "table.json");
            File.WriteAllText(path, json);
            return path;
        }

        /// <summary>
        /// Each part is searched for from one character after the previous match's start, so
        /// matches must appear left to right. For "a b c" with parts "b", "c": "b" is found at 2,
        /// then the search for "c" starts at 3 and finds it at 4. IndexOf returns -1 when a part is
        /// absent, which is never greater than the previous position, so the assertion fails.
        /// </summary>
        private static void InOrder(string shown, params string[] parts)
        {
            var at = -1;
            foreach (var part in parts)
            {
                var next = shown.IndexOf(part, at + 1);
                Assert.True(next > at, $"'{part}' is missing or out of order");
                at = next;
            }
        }

        /// <summary>
        /// A temporary folder is refused as an install, while App.Install starts bundle loading.
        /// After one second the table can be loaded and an item row added. The chosen folder is
        /// then found stored as a JSON string in rust_install_dir under DataTable.InstallPath.
        /// </summary>
        [Fact]
        public void J1_FirstStart_ChoosesInstall()
        {
            App.StartFresh();
            var shown = App.Run("show", "click SelectInstall", App.TempFolder(), "show");
            Assert.Contains("\"Select your game install folder\"", shown);
            Assert.Contains("\"Invalid directory selected. Select your root Rust install directory\"", shown);
            shown = App.Run("click SelectInstall", App.Install, "show");
            Assert.Contains("\"Loading Bundles...\"", shown);
            shown = App.Run("wait 1", "show", "click LoadTable", App.Copy(Sample), "click crate_basic", "click AddItem", "show");
            Assert.Contains("\"Load a loot table to edit\"", shown);
            Assert.Contains("RowTemplate(Clone) [670,828 560x22] \"5.56 Rifle Ammo\" button", shown);
            Assert.Equal(App.Install, JsonConvert.DeserializeObject<string>(File.ReadAllText(Path.Combine(DataTable.InstallPath, "rust_install_dir"))));
            Clean(shown);
        }

        /// <summary>
        /// The first Run saves the install. Rebuilding the scene then acts as a second start: no
        /// Select Install control appears, and bundles begin loading at once.
        /// </summary>
        [Fact]
        public void J2_LaterStart_LoadsSavedInstallWithoutAsking()
        {
            App.StartFresh();
            App.Run("click SelectInstall", App.Install, "wait 1");
            SceneBuilder.Build();
            var shown = App.Run("show");
            Assert.DoesNotContain("Select Install", shown);
            Assert.Contains("\"Loading Bundles...\"", shown);
            shown = App.Run("wait 1", "show");
            Assert.Contains("LoadTable [860,480 200x36] \"Load Loot Table\" button", shown);
            Clean(shown);
        }

        /// <summary>
        /// The keys are written unsorted, and simple and advanced entries are mixed. The expected
        /// order shows each kind's simple and advanced profiles merged into one sorted list under
        /// its header. Entries with IsItemLoot go under Item Loot Profiles rather than Loot
        /// Container Profiles.
        /// </summary>
        [Fact]
        public void J3_LoadTable_ListsSortedSections()
        {
            App.StartWithTable(Table("{\"ProfileName\":\"T\",\"IsBaseLootTable\":true,\"loot_advanced\":{\"crate_b\":{}},"
                + "\"loot_simple\":{\"crate_a\":{},\"gun_b\":{\"IsItemLoot\":true},\"gun_a\":{\"IsItemLoot\":true}},"
                + "\"npcs_simple\":{\"npc_a\":{}},\"npcs_advanced\":{\"npc_b\":{}},\"custom_simple\":{\"cust_a\":{}},\"custom_advanced\":{\"cust_b\":{}}}"));
            var shown = App.Run("show");
            InOrder(shown, "\"Loot Sources\"", "\"Loot Container Profiles\"", "\"crate_a\"", "\"crate_b\"", "\"Item Loot Profiles\"", "\"gun_a\"", "\"gun_b\"",
                "\"NPC Loot Profiles\"", "\"npc_a\"", "\"npc_b\"", "\"Custom Loot Profiles\"", "\"cust_a\"", "\"cust_b\"", "Toolbar");
            // A failed load keeps the earlier table, which is checked through its ProfileName "T".
            shown = App.Run("click Load", Table("{ not json"), "show");
            Assert.Contains("\"Failed to load loot table json. Is it invalid?\"", shown);
            Assert.Equal("T", DataTable.Current.ProfileName);
            // An edit not yet stored makes Load ask first. After Confirm, the next console line
            // answers the file dialog, and table "U" replaces "T".
            shown += App.Run("click crate_a", "type ScrapMax 9", "click Load", "show");
            Assert.Contains("\"The current loot profile has unsaved changes.", shown);
            shown += App.Run("click Confirm", Table("{\"ProfileName\":\"U\"}"));
            Assert.Equal("U", DataTable.Current.ProfileName);
            Clean(shown);
        }

        /// <summary>
        /// An NPC profile's form lists its items as images and has no RefreshContents control.
        /// Clicking a different profile while an edit is pending asks before dropping it.
        /// </summary>
        [Fact]
        public void J4_OpenProfile_ShowsFormsAndAsksBeforeDroppingEdits()
        {
            App.StartWithTable();
            var shown = App.Run("click scientist", "show");
            Assert.Contains("\"NPC Loot Profile - scientist\"", shown);
            Assert.Contains("image syringe.medical button", shown);
            Assert.DoesNotContain("RefreshContents", shown);
            shown = App.Run("type ScrapMin 3", "click crate_normal", "show");
            Assert.Contains("\"The current profile has unsaved changes!", shown);
            shown = App.Run("click Confirm", "show");
            // After Confirm, crate_normal opens as an advanced graph. Its definition and sub-spawn
            // nodes sit at fixed screen positions, and the item amount appears as "x40".
            InOrder(shown, "\"Loot Profile - crate_normal\"", "image crate_normal", "DefinitionNode(Clone) [575,715 200x70]", "SubSpawnNode(Clone) [825,635 200x70]", "\"x40\"");
            Clean(shown);
        }

        /// <summary>
        /// Store Changes stays non-interactable until a form value changes, and it glows after an
        /// edit. The table keeps 5 until StoreChanges is clicked. Then it holds 9 and the refresh
        /// flag, and the button goes back to non-interactable.
        /// </summary>
        [Fact]
        public void J5_EditOptions_StoreWritesTable()
        {
            App.StartWithTable();
            var shown = App.Run("click crate_basic", "show", "type ScrapMax 9", "click RefreshContents", "wait 0.5", "show");
            InOrder(shown, "\"Store Changes\" button (not interactable)", "\"Store Changes\" button glow x");
            Assert.Equal(5, DataTable.Current.loot_simple["crate_basic"].MaxScrapAmount);
            shown = App.Run("click StoreChanges", "show");
            Assert.Contains("\"Store Changes\" button (not interactable)", shown);
            Assert.Equal(9, DataTable.Current.loot_simple["crate_basic"].MaxScrapAmount);
            Assert.True(DataTable.Current.loot_simple["crate_basic"].ShouldRefreshContents);
            Clean(shown);
        }

        /// <summary>
        /// Dropdown value 0 is Advanced. Switching asks first, keeps the shared options (ScrapMax
        /// stays 5), drops the simple item list, and leaves Store Changes enabled. Storing the
        /// now-empty advanced profile is refused with a message.
        /// </summary>
        [Fact]
        public void J6_SwitchType_EmptyOtherFormKeepsOptions()
        {
            App.StartWithTable();
            var shown = App.Run("click crate_basic", "type ProfileType 0", "show");
            Assert.Contains("\"Switching profile type to advanced will erase", shown);
            shown = App.Run("click Confirm", "show");
            Assert.Contains("ProfileType [640,930 120x26] dropdown 0 (Advanced)", shown);
            Assert.Contains("ScrapMax [420,930 100x26] input \"5\"", shown);
            Assert.DoesNotContain("image wood", shown);
            Assert.DoesNotContain("\"Store Changes\" button (not interactable)", shown);
            shown = App.Run("click StoreChanges", "show");
            Assert.Contains("\"You can not store an empty loot profile\"", shown);
            Clean(shown);
        }

        /// <summary>
        /// The export is answered with a path that has no extension, and the message names the same
        /// path with ".lootpro" added. That is the file imported onto crate_normal next.
        /// </summary>
        [Fact]
        public void J7_ExportImportProfile()
        {
            App.StartWithTable();
            var dir = App.TempFolder();
            var file = Path.Combine(dir, "basic.lootpro");
            var bad = Path.Combine(dir, "bad.lootpro");
            File.WriteAllText(bad, "{}");
            var shown = App.Run("click crate_basic", "click ExportProfile", Path.Combine(dir, "basic"), "click crate_normal", "click ImportProfile", file, "show");
            Assert.Contains("\"Saved loot profile to : " + file + "\"", shown);
            // Importing crate_basic's export turns crate_normal into a simple profile (dropdown 1)
            // holding crate_basic's items. The change is not stored, which the glowing Store
            // Changes button shows.
            InOrder(shown, "\"Loot Profile - crate_normal\"", "\"Store Changes\" button glow", "dropdown 1 (Simple)", "image wood button", "image bandage button");
            shown = App.Run("click ImportProfile", bad, "show");
            // A JSON object without the profile's data ("{}") is rejected as incompatible.
            Assert.Contains("\"Incompatible .json loaded!\"", shown);
            Clean(shown);
        }

        /// <summary>
        /// Turning on Stack All sets the static ItemPreviewWindow.ApplyUnstackable.
        /// PreviewRuleTests reset that flag in their constructor.
        /// </summary>
        [Fact]
        public void J8_PreviewLoot_TilesStackingAndEmpty()
        {
            App.StartWithTable();
            var shown = App.Run("click crate_basic", "click PreviewLoot", "click StackAll", "show");
            InOrder(shown, "PreviewTitle [570,900 500x30] \"crate_basic\"", "\"Stack All\" toggle on", "TileTemplate(Clone)", "image scrap");
            Assert.True(ItemPreviewWindow.ApplyUnstackable);
            // A custom profile created with no contents cannot be previewed: a message appears and
            // no preview panel opens.
            shown = App.Run("click ClosePreview", "click AddCustom", "type ProfileName nothing", "click Create", "click PreviewLoot", "show");
            Assert.Contains("\"Unable to view loot: This profile has no contents\"", shown);
            Assert.DoesNotContain("ItemPreviewPanel", shown);
            Clean(shown);
        }

        /// <summary>
        /// Several fields are first given a "-" or nothing. The stored item below still has
        /// MinAmount 1, MaxCondition 1, Weight 1 and SkinID 0, so those entries left the values
        /// unchanged. ConditionMin 50 is stored as 0.5, so the form takes condition as a
        /// percentage. "Delete#1" then Confirm removes the wood row, leaving bandage and rope.
        /// </summary>
        [Fact]
        public void J9_SimpleItems_AddEditDelete()
        {
            App.StartWithTable();
            var shown = App.Run("click crate_basic", "click AddItem", "type Search rop", "click Rope", "click ItemButton(Clone)#3",
                "type AmountMin -", "type AmountMax", "type ConditionMax", "type Weight", "type Skin",
                "type AmountMax 7", "type ConditionMin 50", "press 100 100", "click Delete#1", "click Confirm", "show");
            InOrder(shown, "\"Store Changes\" button glow", "image bandage button", "image rope button", "\"x7\"");
            Assert.DoesNotContain("image wood", shown);
            shown += App.Run("click StoreChanges");
            var items = DataTable.Current.loot_simple["crate_basic"].Items;
            Assert.Equal(new[] { "bandage", "rope" }, items.Select(i => i.Shortname));
            // items[1] is rope once wood is gone. It carries the typed AmountMax 7 and
            // ConditionMin 50, stored as 0.5.
            Assert.Equal((7f, 0.5f, 1), (items[1].MaxAmount, items[1].Condition.MinCondition, items[1].Weight));
            Assert.Equal((1f, 1f, 0ul), (items[1].MinAmount, items[1].Condition.MaxCondition, items[1].SkinID));
            Clean(shown);
        }

        [Fact]
        public void J10_NodeGraph_AddConnectStore()
        {
            App.StartWithTable();
            // A new definition node under the menu item (its item output at 1710,604); the rifle's item node is
            // moved onto it, then the ammo item node is dropped on a sub-definition output.
            var shown = App.Run("click crate_normal", "press 1500 600 right", "show", "click Add Definition Node",
                "drag 825 830 1710 604", "drag 1075 670 775 815", "show", "click StoreChanges");
            // The right-press at 1500,600 opens a four-entry menu. The new definition node appears
            // at 1510,554, and the second drag is refused with the connection message.
            InOrder(shown, "\"Add Definition Node\"", "\"Add SubSpawn Node\"", "\"Add Item Node\"", "\"Import Node\"",
                "DefinitionNode(Clone) [1510,554 200x70]", "\"This node can not be connected to the chosen connection point\"");
            // After storing, crate_normal has three slots: the first has no direct items, and the
            // third holds only the rifle.
            var slots = DataTable.Current.loot_advanced["crate_normal"].LootSpawnSlots;
            Assert.Equal(3, slots.Length);
            Assert.Empty(slots[0].LootDefinition.Items);
            Assert.Equal("rifle.ak", slots[2].LootDefinition.Items.Single().Shortname);
            // A click on a linked input leaves its curve to the parent; an exported node is imported under the
            // pointer on a scrolled grid.
            var file = Path.Combine(App.TempFolder(), "rifle");
            shown += App.Run("click crate_normal", "press 825 750", "drag 960 730 960 600", "press 925 830 right", "click Export Node", file,
                "drag 1800 400 1500 300 middle", "press 1300 250 right", "click Import Node", file + ".itemnode", "show");
            // After the input click and the drag, the sub-spawn node's input curve is drawn with
            // 40 vertices.
            InOrder(shown, "SubSpawnNode(Clone) [525,585 200x70]", "Input [517,612 16x16] mesh 40 vertices");
            // The exported item node comes back at 1310,130, near the press at 1300,250 made after
            // the middle-button scroll.
            Assert.Contains("ItemNode(Clone) [1310,130 200x70]", shown);
            Clean(shown);
        }

        /// <summary>
        /// Three undos take the graph back to before the node was added. The rifle's item node
        /// input is again at 817,822 with a 30-vertex curve. Three redos restore it, and the stored
        /// third slot again holds only the rifle, as in J10.
        /// </summary>
        [Fact]
        public void J11_UndoRedo_CreateAndConnect()
        {
            App.StartWithTable();
            var shown = App.Run("click crate_normal", "press 1500 600 right", "click Add Definition Node", "drag 825 830 1710 604",
                "key LeftControl Z", "key LeftControl Z", "key LeftControl Z", "show");
            Assert.DoesNotContain("DefinitionNode(Clone) [1510,554", shown);
            Assert.Contains("Input [817,822 16x16] mesh 30 vertices", shown);
            shown = App.Run("click Redo", "click Redo", "click Redo", "show", "click StoreChanges");
            Assert.Contains("DefinitionNode(Clone) [1510,554", shown);
            Assert.Equal("rifle.ak", DataTable.Current.loot_advanced["crate_normal"].LootSpawnSlots[2].LootDefinition.Items.Single().Shortname);
            Clean(shown);
        }

        /// <summary>
        /// A definition node is dragged away, then ResetLayout with Confirm puts it back at 575,795
        /// and redraws the grid. A middle-button drag of -1700 moves the grid's x from 300 to
        /// -1400.
        /// </summary>
        [Fact]
        public void J12_GridView_ResetScrollOcclusionZoom()
        {
            App.StartWithTable();
            var shown = App.Run("click crate_normal", "drag 640 805 640 400", "click ResetLayout", "click Confirm", "show");
            InOrder(shown, "Grid [300,-2130 4000x3000] mesh 9600 vertices", "Input [817,822 16x16] mesh 30 vertices");
            Assert.Contains("DefinitionNode(Clone) [575,795 200x70]", shown);
            shown = App.Run("drag 1800 400 100 400 middle", "show");
            Assert.Contains("Grid [-1400,-2130 4000x3000]", shown);
            // With the grid scrolled that far, no node is listed in the dump, so off-screen nodes
            // are left out.
            Assert.DoesNotContain("Node(Clone)", shown);
            // Forty scroll-ups at 1000,400 double the grid from 4000x3000 to 8000x6000, while its
            // listed position stays at -1400,-2130.
            shown += App.Run(new[] { "mouse 1000 400" }.Concat(Enumerable.Repeat("scroll 1", 40)).Append("show").ToArray());
            Assert.Contains("Grid [-1400,-2130 8000x6000]", shown);
            Clean(shown);
        }

        /// <summary>
        /// Multiplying ammo.rifle by 2 reaches both kinds of profile: a nested sub-spawn item in
        /// the advanced crate_normal, and the first item of the simple crate_basic. The graph text
        /// then shows "x80".
        /// </summary>
        [Fact]
        public void J13_BulkMultiply_ByShortnameInAdvancedProfile()
        {
            App.StartWithTable();
            var shown = App.Run("click crate_normal", "click ToolsButton", "click MultiplyItems", "type Search ammo.r", "click 5.56 Rifle Ammo",
                "type Multiplier 2", "click Perform", "click Confirm", "show");
            var ammo = DataTable.Current.loot_advanced["crate_normal"].LootSpawnSlots[1].LootDefinition.SubSpawn[1].Category.Items[0];
            Assert.Equal((40f, 80f), (ammo.MinAmount, ammo.MaxAmount));
            Assert.Equal(200f, DataTable.Current.loot_simple["crate_basic"].Items[0].MaxAmount);
            Assert.Contains("\"Multiplied all ammo.rifle from loot table by 2x\"", shown);
            Assert.Contains("\"x80\"", shown);
            Clean(shown);
        }

        [Fact]
        public void J14_RemoveEmptyDefinitions()
        {
            // The table has three slots. The first holds a rope. The second is empty. The third's
            // sub-spawns are an empty category (weight 1) and a rope category (weight 2).
            const string item = "{\"Shortname\":\"rope\",\"MinAmount\":1,\"MaxAmount\":1}";
            App.StartWithTable(Table("{\"ProfileName\":\"E\",\"IsBaseLootTable\":true,\"loot_advanced\":{\"crate\":{\"LootSpawnSlots\":["
                + "{\"LootDefinition\":{\"Items\":[" + item + "],\"SubSpawn\":[]}},{\"LootDefinition\":{\"Items\":[],\"SubSpawn\":[]}},"
                + "{\"LootDefinition\":{\"Items\":[],\"SubSpawn\":[{\"Weight\":1,\"Category\":{\"Items\":[],\"SubSpawn\":[]}},"
                + "{\"Weight\":2,\"Category\":{\"Items\":[" + item + "],\"SubSpawn\":[]}}]}}]}}}"));
            // The first show captures the confirmation text, and the second shows the result after
            // Confirm.
            var shown = App.Run("click crate", "click ToolsButton", "click RemoveEmpty", "show", "click Confirm", "show");
            Assert.Contains("\"All empty advanced loot definitions and sub-definitions will be removed.", shown);
            Assert.Contains("\"Removed all empty loot definitions and sub definitions\"", shown);
            var slots = DataTable.Current.loot_advanced["crate"].LootSpawnSlots;
            // The empty slot and the empty sub-spawn are removed. Two slots remain, and the second
            // keeps only its weight-2 sub-spawn.
            Assert.Equal((2, 2), (slots.Length, slots[1].LootDefinition.SubSpawn.Single().Weight));
            // Only the dump after the last "GridView" is counted. Splitting on the node name gives
            // one more piece than it has matches, hence the -1.
            var graph = shown.Substring(shown.LastIndexOf("GridView"));
            Assert.Equal(2, graph.Split("DefinitionNode(Clone)").Length - 1);
            Clean(shown);
        }

        /// <summary>
        /// A name already used in any section is refused. "boss" is then created as an advanced
        /// custom profile with no slots and opened at once.
        /// </summary>
        [Fact]
        public void J15_AddProfiles()
        {
            App.StartWithTable();
            var shown = App.Run("click AddCustom", "type ProfileName crate_basic", "click Create", "type ProfileName boss", "click Create", "show");
            Assert.Contains("\"A profile named \"crate_basic\" already exists\"", shown);
            InOrder(shown, "\"Custom Loot Profiles\"", "\"boss\" button", "\"Custom Loot Profile - boss\"");
            Assert.Empty(DataTable.Current.custom_advanced["boss"].LootSpawnSlots);
            // This table sets no IsBaseLootTable, so the list shows a single "Profiles" header.
            // AddProfile names the new advanced entry after the ProfileName with "_1".
            shown += App.Run("click Load", Table("{\"ProfileName\":\"Mine\",\"loot_simple\":{\"box\":{}}}"), "click AddProfile", "show");
            InOrder(shown, "\"Profiles\"", "\"box\" button", "\"Mine_1\" button");
            Assert.True(DataTable.Current.loot_advanced.ContainsKey("Mine_1"));
            Clean(shown);
        }

        /// <summary>
        /// Save with an edit pending asks first. After Confirm it writes the table to its loaded
        /// path, and the written file contains MinSecondsBetweenRefresh.
        /// </summary>
        [Fact]
        public void J16_SaveTable()
        {
            var table = App.StartWithTable();
            var dir = App.TempFolder();
            var shown = App.Run("click crate_basic", "type ScrapMax 9", "click Save", "show", "click Confirm", "show");
            InOrder(shown, "\"The current loot profile has unsaved changes.", "\"Saved profile to " + table + "\"");
            Assert.Contains("\"MinSecondsBetweenRefresh\"", File.ReadAllText(table));
            // SaveAs adds ".json" to "copy", and the copy holds the stored value 9. A path under a
            // folder that does not exist prints the IO error message instead of saving.
            shown += App.Run("click StoreChanges", "click SaveAs", Path.Combine(dir, "copy"), "click SaveAs", Path.Combine(dir, "missing", "x.json"), "show");
            Assert.Contains("\"MaxScrapAmount\": 9", File.ReadAllText(Path.Combine(dir, "copy.json")));
            Assert.Contains("\"Could not find a part of the path", shown);
            Assert.Contains("| name: alphaloot_loottable |", shown);
            Clean(shown);
        }

        /// <summary>
        /// The help text and the tools panel's hover tooltip show together. After the mouse moves
        /// away, the tooltip and help close while the tools panel stays open.
        /// </summary>
        [Fact]
        public void J17_HelpTooltipHoverPopupQuit()
        {
            App.StartWithTable();
            var shown = App.Run("click Help", "show", "press 100 100", "click ToolsButton", "show");
            InOrder(shown, "HelpText [380,110 1160x860] \"This editor", "ToolsPanel", "Tooltip [330,1060 320x40]", "\"Bulk tools for the whole table\"");
            var left = App.Run("mouse 1000 500", "wait 0.2", "show");
            Assert.Equal((true, false, false), (left.Contains("ToolsPanel"), left.Contains("HelpPanel"), left.Contains("Tooltip [")));
            // Saving closes the tools panel. The save popup is still listed 4.5 seconds later, and
            // is gone after 0.6 more.
            var popup = App.Run("wait 0.2", "click Save", "wait 4.5", "show");
            Assert.Equal((false, true), (popup.Contains("ToolsPanel"), popup.Contains("\"Saved profile to ")));
            var quit = App.Run("wait 0.6", "show", "click Quit", "show");
            Assert.DoesNotContain("Saved profile to", quit);
            // Splitting on "Toolbar [" and skipping the first piece leaves exactly one piece, so
            // only the show before Quit lists the toolbar.
            Assert.Single(quit.Split("Toolbar [").Skip(1));
            Clean(shown + left + popup + quit);
        }
    }
}
