using System.IO;
using System.Linq;
using Chaos.Data;
using Newtonsoft.Json;
using Xunit;

namespace Tests
{
    /// <summary>
    /// DataTable's load and save: failures leave the loaded table alone; a save reloads to the same table.
    /// </summary>
    public class DataRuleTests
    {
        [Theory]
        [InlineData("{ \"loot_simple\": ")]
        [InlineData("null")]
        public void Load_BadJson_ShowsErrorAndKeepsTable(string contents)
        {
            var path = RuleTable.Start();
            var table = DataTable.Current;
            var bad = Path.Combine(App.TempFolder(), "bad.json");
            File.WriteAllText(bad, contents);

            var shown = App.Run("click Load", bad, "show");

            Assert.Contains("\"Failed to load loot table json. Is it invalid?\"", shown);
            Assert.Same(table, DataTable.Current);
            Assert.Equal(path, DataTable.CurrentPath);
            Assert.Contains("\"box_adv\" button", shown);
        }

        [Fact]
        public void Save_ThenReload_GivesSameTableWithNodeBytes()
        {
            var path = RuleTable.Start();
            App.Run("click box_adv", "type Title stored title", "click StoreChanges");
            var before = JsonConvert.SerializeObject(DataTable.Current);

            var shown = App.Run("click Save", "show");
            Assert.Contains("Saved profile to " + path, shown);
            App.Run("click Load", path);

            Assert.Equal(path, DataTable.CurrentPath);
            Assert.Equal(before, JsonConvert.SerializeObject(DataTable.Current));
            // The JSON holds the Node bytes (base64), so they came back unchanged; the typed title is in them.
            var slots = DataTable.Current.loot_advanced["box_adv"].LootSpawnSlots;
            Assert.Contains("stored title", slots.Select(s => EditorNode.Deserialize(s.LootDefinition.Node)?.NodeName));
        }
    }
}
