/*
 * Each test opens crate_normal from the sample table, then finds connectors and nodes by screen
 * point from their Unity transforms. It drives drags and presses through App.Run and checks the
 * graph's NodeConnection links or selection list directly. RuleTable.Nodes gives access to the
 * active nodes, the selection and the grid index functions.
 */
using System.Linq;
using Chaos.UI.Nodes;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The node graph's rules on the sample table's crate_normal: connections, selection keys, grid indexes.
    /// Screen points: definition nodes (675, 810) and (675, 730); sub-spawn nodes (925, 745) and (925, 665); item
    /// nodes (1175, 757) and (1175, 677); inputs on each node's left edge, outputs (item above sub) on its right.
    /// </summary>
    public class NodeRuleTests
    {
        /// <summary>
        /// Finds the one connector within 8 units of the point. Single throws when the point
        /// matches none or more than one, so each coordinate must match the layout given above.
        /// </summary>
        private static NodeConnection ConnectorAt(float x, float y) => RuleTable.Nodes.AllActiveNodes
            .SelectMany(n => n.GetComponentsInChildren<NodeConnection>())
            .Single(c => Vector3.Distance(c.transform.position, new Vector3(x, y)) < 8);

        /// <summary>
        /// The screen point is moved into each node's local space and tested against its rect.
        /// Exactly one node must contain it.
        /// </summary>
        private static NodeBase NodeAt(float x, float y) => RuleTable.Nodes.AllActiveNodes
            .Single(n => ((RectTransform)n.transform).rect.Contains((Vector2)n.transform.InverseTransformPoint(new Vector3(x, y))));

        /// <summary>
        /// Each case drags an input onto a target connector. A message means the link is refused
        /// and nothing changes. The null case links a sub-spawn input to a definition node's free
        /// sub output, which then has two connected inputs.
        /// </summary>
        [Theory]
        [InlineData(1075, 750, 1075, 670, "You can only connect nodes to female connectors on the right hand side of the target")]
        [InlineData(825, 830, 775, 765, "The target node already has sub-definition nodes connected to it. You can not connect a item node and sub-definition node")]
        [InlineData(825, 670, 775, 815, "The target node already has a item node connected to it. You can not connect a item node and sub-definition node")]
        [InlineData(1075, 750, 775, 845, "The target node is occupied")]
        [InlineData(825, 670, 775, 735, null)]
        public void DraggedInput_ConnectsOnlyWhereTheRulesAllow(float x1, float y1, float x2, float y2, string message)
        {
            App.StartWithTable();
            App.Run("click crate_normal");
            var input = ConnectorAt(x1, y1);
            var target = ConnectorAt(x2, y2);

            var shown = App.Run($"drag {x1} {y1} {x2} {y2}", "show");

            if (message == null)
            {
                Assert.Same(target, input.connectedTo);
                Assert.Equal(2, target.connectedNodes.Count);
                Assert.DoesNotContain("Popup", shown);
            }
            else
            {
                Assert.Contains($"\"{message}\"", shown);
                Assert.Null(input.connectedTo);
                Assert.DoesNotContain(input, target.connectedNodes);
            }
        }

        /// <summary>
        /// Ctrl adds a node to the selection and Alt removes one. With both keys held, the node is
        /// added. A plain press on a node already selected keeps the whole selection. A plain press
        /// on an unselected node replaces the selection with that node alone.
        /// </summary>
        [Fact]
        public void Press_WithCtrlAddsAndWithAltRemoves()
        {
            App.StartWithTable();
            App.Run("click crate_normal");
            var (def1, def2, sub) = (NodeAt(675, 810), NodeAt(675, 730), NodeAt(925, 745));

            App.Run("press 675 810", "press 675 730 left LeftControl");
            Assert.Equal(new[] { def1, def2 }, RuleTable.Nodes.SelectedNodes);
            App.Run("press 675 730");
            Assert.Equal(new[] { def1, def2 }, RuleTable.Nodes.SelectedNodes);
            App.Run("press 675 810 left LeftAlt");
            Assert.Equal(new[] { def2 }, RuleTable.Nodes.SelectedNodes);
            App.Run("press 925 745 left LeftControl LeftAlt");
            Assert.Equal(new[] { def2, sub }, RuleTable.Nodes.SelectedNodes);
            App.Run("press 675 810");
            Assert.Equal(new[] { def1 }, RuleTable.Nodes.SelectedNodes);
        }

        /// <summary>
        /// Only the origin cell is checked. GetNodeIndex must turn GetNodePosition's result for
        /// (0,0) back into 0 and 0.
        /// </summary>
        [Theory]
        [InlineData(0, 0)]
        public void GridIndex_InvertsGridPosition(int horizontal, int vertical)
        {
            App.StartWithTable();
            App.Run("click crate_normal");

            RuleTable.Nodes.GetNodeIndex(RuleTable.Nodes.GetNodePosition(horizontal, vertical), out var h, out var v);

            Assert.Equal((horizontal, vertical), (h, v));
        }
    }
}
