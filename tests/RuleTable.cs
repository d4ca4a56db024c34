/*
 * RuleTable holds one table covering each family in both forms, with nesting deep enough for the
 * tests' cases. Start writes that table, or another given JSON, to a temp file and starts the
 * program with it. The remaining members turn the node graph into plain text, so that tests such
 * as the undo tests can compare whole graph states before and after a step.
 */
using System.IO;
using System.Linq;
using Chaos.UI.Nodes;
using UnityEngine;

namespace Tests
{
    /// <summary>
    /// Test data for the rule tests: a table holding every profile family, and ways to read the node graph.
    /// </summary>
    public static class RuleTable
    {
        /// <summary>
        /// There are seven profiles across the six dictionaries. Every name is unique across the
        /// whole table, which the profile read-back test relies on when it searches by name.
        /// box_adv's second slot nests a sub-spawn two levels deep, and rifle.ak is the one profile
        /// with IsItemLoot set.
        /// </summary>
        public const string Json = """
        {
          "ProfileName": "Rules", "IsBaseLootTable": false,
          "loot_simple": { "box_simple": { "Enabled": false, "AllowSkinnedItems": false, "MinScrapAmount": 2, "MaxScrapAmount": 4, "LootMultiplier": 1.5,
            "ShouldRefreshContents": true, "DestroyOnEmpty": false, "MinSecondsBetweenRefresh": 10, "MaxSecondsBetweenRefresh": 20, "MinimumItems": 2, "MaximumItems": 3,
            "Items": [ { "Shortname": "wood", "MinAmount": 10, "MaxAmount": 20, "Weight": 3 }, { "Shortname": "bandage", "MinAmount": 1, "MaxAmount": 1, "Weight": 1 } ] } },
          "loot_advanced": {
            "box_adv": { "MaximumItems": 5, "LootSpawnSlots": [
              { "NumberToSpawn": 1, "Probability": 1, "LootDefinition": { "Items": [ { "Shortname": "rifle.ak", "MinAmount": 1, "MaxAmount": 1 } ], "SubSpawn": [] } },
              { "NumberToSpawn": 2, "Probability": 0.5, "LootDefinition": { "Items": [], "SubSpawn": [
                { "Weight": 3, "Category": { "Items": [ { "Shortname": "metal.fragments", "MinAmount": 50, "MaxAmount": 100 } ], "SubSpawn": [] } },
                { "Weight": 1, "Category": { "Items": [], "SubSpawn": [ { "Weight": 2, "Category": { "Items": [ { "Shortname": "ammo.rifle", "MinAmount": 20, "MaxAmount": 40 } ], "SubSpawn": [] } } ] } } ] } } ] },
            "rifle.ak": { "IsItemLoot": true, "MaximumItems": 2, "LootSpawnSlots": [
              { "NumberToSpawn": 1, "Probability": 1, "LootDefinition": { "Items": [ { "Shortname": "ammo.rifle", "MinAmount": 5, "MaxAmount": 9 } ], "SubSpawn": [] } } ] } },
          "npcs_simple": { "npc_simple": { "MinScrapAmount": 1, "MaxScrapAmount": 3, "MinimumItems": 1, "MaximumItems": 1,
            "Items": [ { "Shortname": "syringe.medical", "MinAmount": 1, "MaxAmount": 2, "Weight": 2 } ] } },
          "npcs_advanced": { "npc_adv": { "MaximumItems": 3, "LootSpawnSlots": [
            { "NumberToSpawn": 1, "Probability": 0.25, "LootDefinition": { "Items": [ { "Shortname": "pistol.semiauto", "MinAmount": 1, "MaxAmount": 1 } ], "SubSpawn": [] } } ] } },
          "custom_simple": { "cust_simple": { "LootMultiplier": 2, "Items": [ { "Shortname": "stones", "MinAmount": 5, "MaxAmount": 5, "Weight": 1 } ] } },
          "custom_advanced": { "cust_adv": { "MaximumItems": 7, "LootSpawnSlots": [
            { "NumberToSpawn": 3, "Probability": 1, "LootDefinition": { "Items": [ { "Shortname": "cloth", "MinAmount": 2, "MaxAmount": 4 } ], "SubSpawn": [] } } ] } }
        }
        """;

        /// <summary>
        /// Starts the program with the given table (default: the one above) loaded through the load button.
        /// </summary>
        public static string Start(string json = Json)
        {
            // A table passed as a string is first written to table.json in a temp folder, so that
            // it goes through the same file load as a user's table.
            var path = Path.Combine(App.TempFolder(), "table.json");
            File.WriteAllText(path, json);
            return App.StartWithTable(path);
        }

        /// <summary>
        /// This is a shorthand for the node manager instance that the tests inspect.
        /// </summary>
        public static NodeManager Nodes => NodeManager.Instance;

        /// <summary>
        /// The parent node of a node (through its input), or null.
        /// </summary>
        public static NodeBase Parent(NodeBase node) => node.GetComponentsInChildren<NodeConnection>().FirstOrDefault(c => !c.isFemale)?.connectedTo?.GetComponentInParent<NodeBase>();

        /// <summary>
        /// The three node types with a title field give its text. Any other node gives null, which
        /// prints as '' in Graph.
        /// </summary>
        public static string Title(NodeBase node) => node switch
        {
            DefinitionNode d => d.titleInput.text,
            SubSpawnNode s => s.titleInput.text,
            ItemNode i => i.titleInput.text,
            _ => null,
        };

        /// <summary>
        /// The graph as the user sees it, without uids: each node's type, position, title, selection and parent.
        /// </summary>
        public static string Graph() => string.Join("\n", Nodes.AllActiveNodes
            .Select(n => $"{n.GetType().Name} {Pos(n)} '{Title(n)}' {(Nodes.SelectedNodes.Contains(n) ? "selected" : "")} <- {(Parent(n) is { } p ? Pos(p) : "-")}")
            .OrderBy(s => s, System.StringComparer.Ordinal));

        /// <summary>
        /// The cast to Vector2 drops z, so only the on-screen placement counts. Graph uses this
        /// string both for a node and to name its parent, so a parent is identified by where it
        /// sits rather than by a uid. After sorting ordinally, the output does not depend on the
        /// order of AllActiveNodes.
        /// </summary>
        private static string Pos(NodeBase n) => ((Vector2)n.transform.localPosition).ToString();
    }
}
