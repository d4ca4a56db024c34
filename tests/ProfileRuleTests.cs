/*
 * These tests load a JSON loot table, either RuleTable's or one built inline, and drive the
 * program with App.Run command strings. They then check three things: the program's stored state
 * in DataTable.Current, the open profile read back through LootProfile.Current, and the node
 * graph. The checks cover which form and type an opened profile is shown and read back as, how
 * slot order follows node position, and that a name keeps only one form after a form switch. They
 * also check that the empty-definition pruning reaches every advanced family.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Chaos.Data;
using Chaos.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// LootProfile's type detection and read-back, and the table's one-form-per-name and pruning rules.
    /// </summary>
    public class ProfileRuleTests
    {
        /// <summary>
        /// A profile as JSON without the editor's Node bytes (they gain positions when read back).
        /// </summary>
        private static JToken Data(object profile)
        {
            // Serializing first and then deleting gives a tree that can be compared as text.
            var json = JToken.FromObject(profile);
            // "$..Node" matches a Node property at any depth, and n.Parent is its JProperty, so
            // the key goes along with the value. ToList takes the matches before any removal, so
            // the tree is not changed while it is being enumerated.
            json.SelectTokens("$..Node").ToList().ForEach(n => n.Parent.Remove());
            return json;
        }

        /// <summary>
        /// There is one row per profile in RuleTable.Json, and the title prefix follows the family.
        /// For example, rifle.ak sits in loot_advanced with IsItemLoot set, and it still expects
        /// "Loot Profile - ".
        /// </summary>
        [Theory]
        [InlineData("box_simple", "Loot Profile - box_simple")]
        [InlineData("box_adv", "Loot Profile - box_adv")]
        [InlineData("rifle.ak", "Loot Profile - rifle.ak")]
        [InlineData("npc_simple", "NPC Loot Profile - npc_simple")]
        [InlineData("npc_adv", "NPC Loot Profile - npc_adv")]
        [InlineData("cust_simple", "Custom Loot Profile - cust_simple")]
        [InlineData("cust_adv", "Custom Loot Profile - cust_adv")]
        public void OpenedProfile_ReadsBackAsStored(string name, string title)
        {
            // A fresh start per row means no profile edited by an earlier row is carried into this
            // one.
            RuleTable.Start();
            var shown = App.Run($"click {name}", "show");
            // The six family dictionaries are searched in turn. This works because every name in
            // RuleTable.Json occurs in just one of them; First throws if a row names a profile
            // that is not in any.
            var stored = new System.Collections.IDictionary[] { DataTable.Current.loot_advanced, DataTable.Current.loot_simple, DataTable.Current.npcs_advanced, DataTable.Current.npcs_simple, DataTable.Current.custom_advanced, DataTable.Current.custom_simple }
                .First(d => d.Contains(name))[name];

            // The profile is read back as the base type, so the next check sees which subclass the
            // program chose for it.
            var readBack = LootProfile.Current.ToSerializedData<DataTable.BaseLootProfile>();

            Assert.Contains($"\"{title}\"", shown);
            // The runtime types must match exactly, so an advanced profile detected as simple, or
            // the reverse, fails here even if the shared fields agree.
            Assert.IsType(stored.GetType(), readBack);
            // The Node data is stripped from both sides because the read-back copy carries
            // positions that the stored copy lacks.
            Assert.Equal(Data(stored).ToString(), Data(readBack).ToString());
        }

        [Fact]
        public void ContainerSlots_ReadBackTopNodeFirst()
        {
            // In box_adv, slot 1 has Probability 1 and slot 2 has 0.5, so the table order reads
            // [1, 0.5].
            RuleTable.Start();
            App.Run("click box_adv");
            // The first slot's node (probability 1) sits top left; drag it below the second one.
            App.Run("drag 675 810 675 500");

            var slots = LootProfile.Current.ToSerializedData<DataTable.AdvancedLootContainerProfile>().LootSpawnSlots;

            // After the drag the expected order is [0.5, 1]. The read-back therefore follows the
            // nodes' vertical order on screen, not the table order.
            Assert.Equal(new[] { 0.5f, 1f }, slots.Select(s => s.Probability));
        }

        [Fact]
        public void SimpleList_AfterItsButtonsServedAGraph_ShowsTableOrder()
        {
            // The table used here is the sample table, not RuleTable.Json.
            App.StartWithTable();
            // Stones and cloth are added to crate_basic and stored. Opening crate_normal and then
            // crate_basic again rebuilds the list.
            var shown = App.Run("click crate_basic", "click AddItem", "type Search stones", "click Stones", "click AddItem", "type Search cloth", "click Cloth",
                "click StoreChanges", "click crate_normal", "click crate_basic", "show");

            // The regex takes the image name from each ItemButton line in the shown output. The
            // expected order is crate_basic's stored items followed by the two additions in the
            // order they were added.
            Assert.Equal(new[] { "wood", "bandage", "stones", "cloth" }, Regex.Matches(shown, @"ItemButton.* image (\S+) button").Select(m => m.Groups[1].Value));
        }

        [Theory]
        [InlineData("box_simple", "loot_simple", "loot_advanced")]
        [InlineData("npc_simple", "npcs_simple", "npcs_advanced")]
        [InlineData("cust_simple", "custom_simple", "custom_advanced")]
        public void StoringOtherForm_LeavesOneFormPerName(string name, string oldForm, string newForm)
        {
            // Each row is a simple profile plus the dictionary keys of its family's simple and
            // advanced forms.
            RuleTable.Start();
            // Switch to advanced (confirmed), add a definition node, store.
            App.Run($"click {name}", "type ProfileType 0", "click Confirm", "press 1500 300 right", "click Add Definition Node", "click StoreChanges");

            // Going through JObject lets a missing name give null from the indexer instead of
            // throwing.
            var table = JObject.FromObject(DataTable.Current);
            // The old simple entry must be gone.
            Assert.Null(table[oldForm][name]);
            // The new advanced entry must hold exactly the one slot made from the added definition
            // node.
            Assert.Single(table[newForm][name]["LootSpawnSlots"]);
            // The profile list must show a single button for the name, not one per form.
            Assert.Single(App.Run("show").Split('\n'), l => l.Contains($"\"{name}\" button"));
        }

        [Fact]
        public void RemoveEmpty_PrunesNestedSubSpawnsAndEmptiedSlots()
        {
            // Empty and wood are the two leaf categories: one has nothing at all, and one holds a
            // single item.
            const string empty = "{ \"Items\": [], \"SubSpawn\": [] }";
            const string wood = "{ \"Items\": [ { \"Shortname\": \"wood\", \"MinAmount\": 1, \"MaxAmount\": 1 } ], \"SubSpawn\": [] }";
            // Sub wraps each given category as a sub-spawn entry of weight 1 in an otherwise empty
            // category.
            string Sub(params string[] categories) => "{ \"Items\": [], \"SubSpawn\": [" + string.Join(",", categories.Select(c => "{ \"Weight\": 1, \"Category\": " + c + " }")) + "] }";
            // NumberToSpawn doubles as a tag, so the assertions can tell which slots survived.
            string Slot(string definition, int number) => "{ \"NumberToSpawn\": " + number + ", \"Probability\": 1, \"LootDefinition\": " + definition + " }";
            string Profile(params string[] slots) => "{ \"LootSpawnSlots\": [" + string.Join(",", slots) + "] }";
            // The box slots are as follows. Slot 1 is empty. Slot 2 is wood. Slot 3 is only nested
            // empties. Slot 4 is Sub(Sub(Sub(empty), wood), empty), where wood sits two levels
            // down. In npc, slot 5 has an empty sub-spawn and slot 6 is wood. In cust, slot 7 is
            // empty and slot 8 is wood.
            RuleTable.Start("{ \"loot_advanced\": { \"box\": " + Profile(Slot(empty, 1), Slot(wood, 2), Slot(Sub(Sub(empty), empty), 3), Slot(Sub(Sub(Sub(empty), wood), empty), 4)) +
                " }, \"npcs_advanced\": { \"npc\": " + Profile(Slot(Sub(empty), 5), Slot(wood, 6)) + " }, \"custom_advanced\": { \"cust\": " + Profile(Slot(empty, 7), Slot(wood, 8)) + " } }");

            var shown = App.Run("click box", "click ToolsButton", "click RemoveEmpty", "click Confirm", "show");

            Assert.Contains("Removed all empty loot definitions and sub definitions", shown);
            var box = DataTable.Current.loot_advanced["box"].LootSpawnSlots;
            // Slots 1 and 3 hold no item at any depth, so they are pruned; slots 2 and 4 remain.
            Assert.Equal(new[] { 2, 4 }, box.Select(s => s.NumberToSpawn));
            // Slot 4 keeps only its sub-spawn whose nested entry holds wood.
            var kept = Assert.Single(box[1].LootDefinition.SubSpawn).Category.SubSpawn;
            Assert.Equal("wood", Assert.Single(Assert.Single(kept).Category.Items).Shortname);
            // The npc and cust profiles were never opened, yet they are pruned as well. The tool
            // therefore walks every advanced family.
            Assert.Equal(new[] { 6 }, DataTable.Current.npcs_advanced["npc"].LootSpawnSlots.Select(s => s.NumberToSpawn));
            Assert.Equal(new[] { 8 }, DataTable.Current.custom_advanced["cust"].LootSpawnSlots.Select(s => s.NumberToSpawn));
            // The open profile is rebuilt from the pruned table.
            Assert.Equal(2, RuleTable.Nodes.AllActiveNodes.OfType<Chaos.UI.Nodes.DefinitionNode>().Count());
        }
    }
}
