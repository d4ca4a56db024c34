/*
 * Each test opens the sample table's crate_normal and gives every node a distinct title. It then
 * performs graph steps by pointer commands and compares RuleTable.Graph snapshots after Ctrl+Z and
 * Ctrl+Y. Undo must give back the exact earlier snapshot, and redo the later one. Cases cover
 * single steps, a reused deleted node, box selection, repeated drags and a chain of steps ending
 * in a delete with children.
 */
using System.Linq;
using Chaos.UI.Nodes;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Undo (Ctrl+Z) and redo (Ctrl+Y) of each graph step on the sample table's crate_normal, every node titled
    /// first. Screen points as in NodeRuleTests.
    /// </summary>
    public class UndoRuleTests
    {
        /// <summary>
        /// The titles "title 1" to "title 7" make each node's Graph line distinct, so that swapped
        /// or recreated nodes change the snapshot.
        /// </summary>
        private static void OpenTitled()
        {
            App.StartWithTable();
            App.Run("click crate_normal");
            App.Run(Enumerable.Range(1, 7).Select(i => $"type Title#{i} title {i}").ToArray());
        }

        /// <summary>
        /// Each helper sends one key chord and returns the graph that results, so a test can assert
        /// on the return value or discard it.
        /// </summary>
        private static string Undo() { App.Run("key LeftControl Z"); return RuleTable.Graph(); }

        private static string Redo() { App.Run("key LeftControl Y"); return RuleTable.Graph(); }

        /// <summary>
        /// Each row gives a label used in the failure message, setup steps done before the first
        /// snapshot, and the step under test, with commands separated by '|'.
        /// </summary>
        [Theory]
        [InlineData("create", "", "press 1500 300 right|click Add Definition Node")]
        [InlineData("move", "press 925 745", "drag 925 745 1300 400")]
        [InlineData("select", "", "press 675 810")]
        [InlineData("connect", "press 1500 300 right|click Add SubSpawn Node", "drag 1510 266 775 735")]
        [InlineData("disconnect", "", "press 925 745 right|click Disconnect Node")]
        [InlineData("delete sub-spawn", "", "press 925 745 right|click Delete Node")]
        [InlineData("delete with children", "", "press 675 730 right|click Delete Node and Children")]
        [InlineData("duplicate", "", "press 925 745 right|click Duplicate Node and Children")]
        public void Step_UndoneAndRedone(string kind, string setup, string step)
        {
            OpenTitled();
            App.Run(setup.Split('|'));
            var before = RuleTable.Graph();
            App.Run(step.Split('|'));
            var after = RuleTable.Graph();
            // A step that left the graph unchanged would make the undo and redo checks pass
            // trivially, so this check fails such a step first.
            Assert.True(before != after, kind);

            Assert.Equal(before, Undo());
            Assert.Equal(after, Redo());
        }

        [Fact]
        public void Undo_AfterDeletedNodeIsReused_RestoresBoth()
        {
            OpenTitled();
            var before = RuleTable.Graph();
            // The node chosen is the sub-spawn at world y 750, which is the one the press at
            // 925,745 deletes.
            var deleted = RuleTable.Nodes.AllActiveNodes.OfType<SubSpawnNode>().Single(n => n.transform.position.y == 750);

            App.Run("press 925 745 right", "click Delete Node");
            App.Run("press 1500 300 right", "click Add SubSpawn Node");
            var after = RuleTable.Graph();
            // The newly added sub-spawn is the same object as the deleted node, so it has been
            // reused. Undo must then restore both the add and the original node.
            Assert.Contains(deleted, RuleTable.Nodes.AllActiveNodes);

            // The first undo reverts the add and the second reverts the delete. The redos replay
            // them in the same order.
            Undo();
            Assert.Equal(before, Undo());
            Redo();
            Assert.Equal(after, Redo());
        }

        [Fact]
        public void Undo_AfterBoxSelection_GivesBackEarlierSelection()
        {
            OpenTitled();
            // Selecting a node first gives the box something to deselect.
            App.Run("press 675 810");
            var before = RuleTable.Graph();

            // A box from empty grid around the sub-spawn and item nodes.
            App.Run("drag 1400 800 800 600");
            var after = RuleTable.Graph();
            // The box must catch four nodes, so the selection differs clearly from before.
            Assert.Equal(4, RuleTable.Nodes.SelectedCount);

            // The press that starts the box records the deselection of the earlier selection, the
            // box its new selection.
            Undo();
            Assert.Equal(before, Undo());
            Redo();
            Assert.Equal(after, Redo());
        }

        [Fact]
        public void Undo_SecondDragOfSelectedNode_GoesBackToWhereThatDragBegan()
        {
            OpenTitled();
            // An item node is added and dragged down once. The second drag below is the one
            // undone.
            App.Run("press 890 557 right", "click Add Item Node", "drag 1000 510 1000 610");
            var before = RuleTable.Graph();
            App.Run("drag 1000 610 1100 610");
            var after = RuleTable.Graph();

            // One undo must land at the end of the first drag, not at the place the node was
            // created.
            Assert.Equal(before, Undo());
            Assert.Equal(after, Redo());
        }

        [Fact]
        public void Undo_PastDeleteWithChildren_ReachesEachEarlierStep()
        {
            App.StartWithTable();
            // A new custom profile named boss starts from an empty graph, so the steps' screen
            // points hit known spots.
            App.Run("click AddCustom", "type ProfileName boss", "click Create");
            var steps = new[] { "press 390 511 right|click Add Definition Node", "press 640 534 right|click Add SubSpawn Node",
                "drag 650 500 600 485", "press 450 480 right|click Delete Node and Children" };
            // The snapshot is taken before each step runs, and reversed so that the first undo
            // matches the state before the last step. ToList makes the Select run once, in order.
            var states = steps.Select(step => { var before = RuleTable.Graph(); App.Run(step.Split('|')); return before; }).Reverse().ToList();
            var after = RuleTable.Graph();

            // Four undos in a row must go back one state each, past the delete with children to
            // the empty graph.
            Assert.Equal(states, steps.Select(_ => Undo()).ToList());
            // Four redos must end exactly at the final state.
            Assert.Equal(after, steps.Select(_ => Redo()).ToList().Last());
        }
    }
}
