/*
 * These tests check that the bulk tools, Multiply, Remove and Set Amount, stop descending at a
 * category that has items. They also check that a new profile's default name skips names taken in
 * any family. Each test loads an inline table, runs the tool through the Tools panel, and inspects
 * DataTable.Current and the shown output.
 */
using System.Linq;
using Chaos.Data;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The bulk tools' walk through the graph, and the name a new profile gets.
    /// </summary>
    public class ToolRuleTests
    {
        /// <summary>
        /// The wood item is 10-20, so a 2x multiply gives 20-40.
        /// </summary>
        private const string Wood = "{ \"Shortname\": \"wood\", \"MinAmount\": 10, \"MaxAmount\": 20 }";
        /// <summary>
        /// Category builds a category from raw JSON fragments, and the subSpawn fragment defaults
        /// to none.
        /// </summary>
        private static string Category(string items, string subSpawn = "") => "{ \"Items\": [" + items + "], \"SubSpawn\": [" + subSpawn + "] }";
        /// <summary>
        /// Entry wraps a category in a weight 1 sub-spawn entry.
        /// </summary>
        private static string Entry(string category) => "{ \"Weight\": 1, \"Category\": " + category + " }";

        /// <summary>
        /// Wood in a category that has items and a sub-spawn, in that sub-spawn, two levels under empty categories, and
        /// after a sub-spawn entry with no category.
        /// </summary>
        private static readonly string Table = "{ \"ProfileName\": \"Tools\", \"loot_advanced\": { \"box\": { \"LootSpawnSlots\": [" +
            "{ \"NumberToSpawn\": 1, \"Probability\": 1, \"LootDefinition\": " + Category(Wood, Entry(Category(Wood))) + " }," +
            "{ \"NumberToSpawn\": 1, \"Probability\": 1, \"LootDefinition\": " + Category("", Entry(Category("", Entry(Category(Wood))))) + " }," +
            "{ \"NumberToSpawn\": 1, \"Probability\": 1, \"LootDefinition\": " + Category("", "{ \"Weight\": 1 }, " + Entry(Category(Wood))) + " } ] } } }";

        /// <summary>
        /// This prints the first item's min-max, or "none" once the tool has emptied the category.
        /// </summary>
        private static string Amounts(DataTable.LootSpawn category) => category.Items.Length == 0 ? "none" : $"{category.Items[0].MinAmount}-{category.Items[0].MaxAmount}";

        /// <summary>
        /// Run with no profile open: the tools must not need one.
        /// </summary>
        [Theory]
        [InlineData("click MultiplyItems|type Search wood|click Wood|type Multiplier 2|click Multiply", "Multiplied all wood from loot table by 2x", "20-40 10-20 20-40 20-40")]
        [InlineData("click RemoveItems|type Search wood|click Wood|click Remove", "Removed all wood from loot table", "none 10-20 none none")]
        [InlineData("click SetItemAmounts|type Search wood|click Wood|type Min 3|type Max 4|click Set Amount", "Set all item amounts for wood to min 3 max 4", "3-4 10-20 3-4 3-4")]
        public void Tool_TreatsACategoryWithItemsAsALeaf(string lines, string message, string expected)
        {
            RuleTable.Start(Table);

            // The row's steps are placed between opening the Tools panel and the final confirm and
            // show.
            var shown = App.Run(new[] { "click ToolsButton" }.Concat(lines.Split('|')).Concat(new[] { "click Confirm", "show" }).ToArray());

            // This also covers slot 3's entry without a Category: the walk must pass it without
            // throwing.
            Assert.DoesNotContain("Exception", shown);
            Assert.Contains($"\"{message}\"", shown);
            var slots = DataTable.Current.loot_advanced["box"].LootSpawnSlots;
            var found = new[] { slots[0].LootDefinition, slots[0].LootDefinition.SubSpawn[0].Category, slots[1].LootDefinition.SubSpawn[0].Category.SubSpawn[0].Category,
                slots[2].LootDefinition.SubSpawn[1].Category };
            // Remove leaves "none" exactly where Multiply changed values, which shows that both
            // tools reach the same categories.
            Assert.Equal(expected, string.Join(" ", found.Select(Amounts)));
        }

        [Fact]
        public void AddProfile_SkipsTakenNames()
        {
            // The table's profile name is P. P_2 and P_3 are taken in two other families, and x is
            // a plain advanced name.
            RuleTable.Start("{ \"ProfileName\": \"P\", \"loot_advanced\": { \"x\": { \"LootSpawnSlots\": [] } }, \"loot_simple\": { \"P_2\": { \"Items\": [] } }, \"npcs_simple\": { \"P_3\": { \"Items\": [] } } }");

            var shown = App.Run("click AddProfile", "click AddProfile", "show");

            // Two adds give P_4 and P_5 in loot_advanced. The names P_2 and P_3 are not reused
            // even though they are held in other dictionaries.
            Assert.Equal(new[] { "P_4", "P_5", "x" }, DataTable.Current.loot_advanced.Keys.OrderBy(k => k));
            Assert.Contains("\"P_4\" button", shown);
            Assert.Contains("\"P_5\" button", shown);
        }
    }
}
