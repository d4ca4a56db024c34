#region
using System.Collections.Generic;
using Chaos.Pool;
using Chaos.Undo;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
#endregion

namespace Chaos.UI.Nodes
{
    public class NodeManager : Singleton<NodeManager>
    {
        #region Node Types

        public enum NodeType
        {
            Definition,
            SubDefinition,
            Item
        }

        #endregion

        #region Inspector Fields

        [SerializeField]
        private DefinitionNode definitionTemplate;

        [SerializeField]
        private SubSpawnNode subspawnTemplate;

        [SerializeField]
        private ItemNode itemsTemplate;

        [SerializeField]
        private Vector2Int nodeSpacing = new Vector2Int(250, 80);

        #endregion

        #region Variables

        public static List<RaycastResult> RaycastHits = new List<RaycastResult>();

        private static GraphicRaycaster graphicRaycaster;

        private Vector2Int nodeOffset = new Vector2Int(250, 80);

        private RectTransform tr;

        private List<NodeBase> activeNodes = new List<NodeBase>();
        private List<NodeBase> selection = new List<NodeBase>();

        #endregion

        #region Properties

        public List<NodeBase> AllActiveNodes
        {
            get { return activeNodes; }
        }

        public List<NodeBase> SelectedNodes
        {
            get { return selection; }
        }

        public int SelectedCount
        {
            get { return selection.Count; }
        }

        #endregion

        #region Implementation

        protected override void Awake()
        {
            base.Awake();
            tr = transform as RectTransform;

            graphicRaycaster = GetComponent<GraphicRaycaster>();

            // Integer division halves the spacing, so an odd spacing is truncated (251 gives 125).
            // Nodes are centred half a cell in from the left and top edges.
            nodeOffset = new Vector2Int(nodeSpacing.x / 2, nodeSpacing.y / 2);

            // Each node type gets its own pool of 32 instances, built from the inspector
            // templates. All three templates must be assigned.
            InstantiatePool.CreateCollection<DefinitionNode>(definitionTemplate.gameObject, 32);
            InstantiatePool.CreateCollection<SubSpawnNode>(subspawnTemplate.gameObject, 32);
            InstantiatePool.CreateCollection<ItemNode>(itemsTemplate.gameObject, 32);
        }

        /// <summary>
        /// IMPORTANT: RaycastHits are allocated and will be re-computed any time this is called!
        /// </summary>
        /// <param name="eventData"></param>
        public static void Raycast(PointerEventData eventData)
        {
            // RaycastHits is shared and static, so each call overwrites the previous results. The
            // graphicRaycaster is assigned in Awake, so this must not run before Awake.
            RaycastHits.Clear();
            graphicRaycaster.Raycast(eventData, RaycastHits);
        }

        /// <summary>
        /// Selects a NodeBase. Will deselect if it's already selected and alt is held (and forceAddToSelection is not set).
        /// </summary>
        /// <param name="nodeBase">The NodeBase to select/deselect.</param>
        /// <param name="forceAddToSelection">Adds the NodeBase to the selection, even if it's already selected.</param>
        public void SelectNode(NodeBase nodeBase, bool forceAddToSelection = false)
        {
            // Ctrl is checked before Alt, so holding both adds to the selection. Adding is skipped
            // for a node that is already selected, which keeps the list free of duplicates.
            if (forceAddToSelection || Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
            {
                if (!selection.Contains(nodeBase))
                {
                    selection.Add(nodeBase);
                    nodeBase.SetSelected(true);
                }
            }
            else if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
            {
                if (selection.Contains(nodeBase))
                {
                    selection.Remove(nodeBase);
                    nodeBase.SetSelected(false);
                }
            }
            else
            {
                // A plain click on a node that is already selected keeps the whole multi-selection
                // intact rather than narrowing it to this node.
                if (selection.Contains(nodeBase))
                    return;

                // The old selection is cleared first so that only nodeBase ends up selected.
                ClearSelection();
                nodeBase.SetSelected(true);
                selection.Add(nodeBase);
            }
        }

        /// <summary>
        /// Deselects the NodeBase
        /// </summary>
        /// <param name="nodeBase"></param>
        public void Deselect(NodeBase nodeBase)
        {
            if (selection.Contains(nodeBase))
            {
                selection.Remove(nodeBase);
                nodeBase.SetSelected(false);
            }
        }

        /// <summary>
        /// Deselects every NodeBase.
        /// </summary>
        public void ClearSelection()
        {
            // Iterating backwards keeps the indices valid while entries are removed.
            for (int i = selection.Count - 1; i >= 0; i--)
            {
                NodeBase node = selection[i];
                node.SetSelected(false);
                selection.Remove(node);
            }
        }

        /// <summary>
        /// Removes any inactive nodes from the selection
        /// </summary>
        public void UpdateSelection()
        {
            // Entries are only dropped from the list here. SetSelected(false) is not called on
            // them.
            for (int i = selection.Count - 1; i >= 0; i--)
            {
                if (!selection[i].gameObject.activeSelf)
                {
                    selection.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Moves every node in the selection by d
        /// </summary>
        /// <param name="d"></param>
        public void MoveSelection(Vector3 d)
        {
            // Every selected node gets the same delta, so relative placement within the selection
            // is preserved.
            for (int i = 0; i < selection.Count; i++)
            {
                selection[i].MoveBy(d);
            }
        }

        public List<IUndoStep> GetPositionUndoSteps
        {
            get
            {
                // The returned list comes from ListPool. Each step records positionBeforeMove for
                // one selected node.
                List<IUndoStep> undosteps = ListPool.Get<IUndoStep>();
                for (int i = 0; i < selection.Count; i++)
                {
                    NodeBase nb = selection[i];
                undosteps.Add(new PositionUndo(nb.positionBeforeMove, nb));
                }
                return undosteps;
            }
        }

        public List<IUndoStep> GetDeselectUndoSteps
        {
            get
            {
                List<IUndoStep> undosteps = ListPool.Get<IUndoStep>();
                for (int i = 0; i < selection.Count; i++)
                {
                    NodeBase nb = selection[i];
                    undosteps.Add(new SelectionUndo(nb, false));
                }
                return undosteps;
            }
        }

        /// <summary>
        /// Creates a new node of the given type
        /// </summary>
        /// <typeparam name="T">the type of node to create</typeparam>
        /// <param name="uid">optional uid. If 0, a new uid will be created.</param>
        /// <returns></returns>
        public T CreateNode<T>(uint uid = 0) where T : NodeBase
        {
            // The node is placed at the mouse screen position and reparented under this canvas.
            // Its scale is reset because the pooled instance may carry a different scale.
            NodeBase nb = InstantiatePool.Get<T>();
            nb.transform.SetParent(transform);
            nb.transform.position = Input.mousePosition;
            nb.transform.localScale = Vector3.one;
            nb.gameObject.SetActive(true);

            // A uid of 0 means a new uid is generated, so 0 can never be kept as an explicit uid.
            nb.uid = uid == 0 ? NodeBase.GetUID : uid;

            activeNodes.Add(nb);

            return nb as T;
        }

        public void RetireNode(NodeBase nodeBase)
        {
            // Each pool is keyed by its concrete type, so the node is cast before it is freed. A
            // node that is none of the three types is only removed from the lists and is not
            // returned to any pool.
            if (nodeBase is DefinitionNode)
            {
                DefinitionNode definitionNode = nodeBase as DefinitionNode;
                InstantiatePool.Free(ref definitionNode);
            }
            else if (nodeBase is SubSpawnNode)
            {
                SubSpawnNode subSpawnNode = nodeBase as SubSpawnNode;
                InstantiatePool.Free(ref subSpawnNode);
            }
            else if (nodeBase is ItemNode)
            {
                ItemNode itemNode = nodeBase as ItemNode;
                InstantiatePool.Free(ref itemNode);
            }

            activeNodes.Remove(nodeBase);
            selection.Remove(nodeBase);
        }

        /// <summary>
        /// Populates the list with NodeBases of type T
        /// </summary>
        /// <typeparam name="T">any type implementing NodeBase</typeparam>
        /// <param name="list">the list to populate</param>
        public void GetNodesOfType<T>(ref List<T> list) where T : NodeBase
        {
            for (int i = 0; i < activeNodes.Count; i++)
            {
                NodeBase nb = activeNodes[i];
                // Existing contents of list are kept. Matches are appended in activeNodes order.
                if (nb is T)
                {
                    list.Add(nb as T);
                }
            }
        }

        /// <summary>
        /// Returns the Position for a Node at index horizontal and index vertical
        /// </summary>
        /// <param name="horizontalIndex"></param>
        /// <param name="verticalIndex"></param>
        /// <returns></returns>
        public Vector2 GetNodePosition(int horizontalIndex, int verticalIndex)
        {
            // Example with the default spacing (250, 80), so offset (125, 40), and a rect height
            // of 600: indices (2, 3) give x = 125 + 500 = 625 and y = 600 - (40 + 240) = 320.
            // Vertical indices count downward from the top edge.
            return new Vector2(nodeOffset.x + (nodeSpacing.x * horizontalIndex), tr.rect.height - (nodeOffset.y + (nodeSpacing.y * verticalIndex)));
        }

        /// <summary>
        /// Populates horizontalIndex and verticalIndex with what the nodes indexes would be if node was at <param name="position">.
        /// </summary>
        /// <param name="position"></param>
        /// <param name="horizontalIndex"></param>
        /// <param name="verticalIndex"></param>
        public void GetNodeIndex(Vector2 position, out int horizontalIndex, out int verticalIndex)
        {
            // This inverts GetNodePosition. With height 600 and offset y 40, position (625, 320)
            // gives horizontal round(500 / 250) = 2 and vertical round((600 - 40 - 320) / 80) = 3.
            // Positions between grid cells snap to the nearest index and may fall outside the
            // canvas range.
            horizontalIndex = Mathf.RoundToInt((position.x - nodeOffset.x) / nodeSpacing.x);
            verticalIndex = Mathf.RoundToInt((tr.rect.height - nodeOffset.y - position.y) / nodeSpacing.y);
        }


        public void Cleanup()
        {
            ClearSelection();
            // Iterating backwards is needed because RetireNode removes each node from activeNodes.
            for (int i = activeNodes.Count - 1; i >= 0; i--)
            {
                RetireNode(activeNodes[i]);
            }
            activeNodes.Clear();
        }
        #endregion
    }
}
