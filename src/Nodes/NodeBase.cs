/*
 * Gives each node on the editor canvas its drag, select, delete, duplicate and disconnect
 * behaviour, plus clamping that keeps it inside its parent rect. A left press inside the node
 * selects it, and dragging moves the whole selection through NodeManager. A right press fills a
 * PopupMenu whose buttons call the tree operations here, which walk the graph through the
 * NodeConnection children: female connectors are outputs and male ones are inputs. Each edit
 * records undo steps, batched into one StackedUndo where several links change, and then calls
 * LootProfile.Current.OnOptionChanged. Subclasses fill in the delete-undo, duplicate and
 * serialization hooks.
 */
using System.Collections.Generic;
using Chaos.Pool;
using Chaos.Undo;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Chaos.UI.Nodes
{
    public class NodeBase : MonoBehaviour, IPointerDownHandler, IDragHandler, IEndDragHandler
    {
        #region Members & Properties
        /// <summary>
        /// Pointer position in the node's own local space at the moment of the press, measured from
        /// the pivot; OnDrag subtracts it so the grabbed point stays under the pointer.
        /// </summary>
        private Vector2 offsetToNode;
        /// <summary>
        /// Allowed localPosition range packed as (minX, minY, maxX, maxY), filled by UpdateBounds
        /// and read by ClampPosition; it stays zero until UpdateBounds first runs.
        /// </summary>
        private Vector4 positionClamp = Vector4.zero;
        /// <summary>
        /// True only while a left press that began inside this node's rect is being dragged; OnDrag
        /// and OnEndDrag do nothing without it.
        /// </summary>
        private bool isDragging;
        internal RectTransform tr;
        internal RectTransform parentTr;
        internal NodeConnection[] nodeConnections;

        #region Color
        private Outline outline;
        [SerializeField]
        private Color selectedColor;
        private Color deselectedColor;
        #endregion

        #region UID
        /// <summary>
        /// Static nodes skip connector and outline setup in Awake, and every pointer handler and
        /// OnEnable returns early for them.
        /// </summary>
        public bool isStatic;
        public uint uid;
        private static uint currentUID = 0;
        /// <summary>
        /// Shared by every node; the pre-increment means each read hands out a new value, starting
        /// at 1, so this getter never returns 0.
        /// </summary>
        public static uint GetUID { get => ++currentUID; }
        #endregion
        #endregion

        /// <summary>
        /// Static nodes keep only tr; for the rest, the connector array is gathered from all
        /// children and the outline's starting colour is kept as the deselected colour.
        /// </summary>
        protected virtual void Awake()
        {
            tr = transform as RectTransform;
            if (isStatic)
            {
                return;
            }

            nodeConnections = GetComponentsInChildren<NodeConnection>();
            outline = GetComponent<Outline>();
            deselectedColor = outline.effectColor;
        }

        #region Unity Functions
        /// <summary>
        /// parentTr is taken again on each enable, and the clamp into the parent's bounds is
        /// scheduled with a 0.5 delay rather than run at once.
        /// </summary>
        private void OnEnable()
        {
            if (isStatic)
            {
                return;
            }

            parentTr = tr.parent as RectTransform;
            InvokeHandler.Invoke(this, MoveWithinScreenBounds, 0.5f);
        }
        #endregion

        #region Selection
        /// <summary>
        /// On selection the current localPosition is also stored in positionBeforeMove, so a later
        /// move has its starting point.
        /// </summary>
        public void SetSelected(bool isSelected)
        {
            outline.effectColor = isSelected ? selectedColor : deselectedColor;

            if (isSelected)
            {
                positionBeforeMove = tr.localPosition;
            }
        }

        /// <summary>
        /// Follows the input connector's link to the parent node, one level at a time, and ends at
        /// the first node whose input is missing or unconnected.
        /// </summary>
        private NodeBase GetRootNode()
        {
            NodeConnection input = GetInputConnection();
            if (input != null && input.connectedTo != null)
            {
                return input.connectedTo.nodeBase.GetRootNode();
            }

            return this;
        }
        #endregion

        #region Methods
        #region Connection Controls
        /// <summary>
        /// Outputs are the female connectors; the first one of the given type wins, and null comes
        /// back when none matches.
        /// </summary>
        internal NodeConnection GetOutputConnection(NodeManager.NodeType nodeType)
        {
            for (int i = 0; i < nodeConnections.Length; i++)
            {
                var child = nodeConnections[i];
                if (child.isFemale && child.nodeType == nodeType)
                {
                    return child;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first male connector whether or not it is linked, or null when the node has
        /// none.
        /// </summary>
        internal NodeConnection GetInputConnection()
        {
            for (int i = 0; i < nodeConnections.Length; i++)
            {
                var child = nodeConnections[i];
                if (!child.isFemale)
                {
                    return child;
                }
            }

            return null;
        }

        internal void ClearConnections()
        {
            for (int i = 0; i < nodeConnections.Length; i++)
            {
                nodeConnections[i].ClearExistingConnection();
            }
        }

        /// <summary>
        /// Selects this node, then recurses into the node behind every male connector linked to any
        /// female output, so the whole subtree below ends up selected.
        /// </summary>
        internal void SelectNodeAndChildren()
        {
            Singleton<NodeManager>.Instance.SelectNode(this, true);

            for (int i = 0; i < nodeConnections.Length; i++)
            {
                var child = nodeConnections[i];
                if (child.isFemale && child.HasChildConnections)
                {
                    for (int x = 0; x < child.connectedNodes.Count; x++)
                    {
                        child.connectedNodes[x].nodeBase.SelectNodeAndChildren();
                    }
                }
            }
        }

        public void SelectNodeTree()
        {
            GetRootNode().SelectNodeAndChildren();
        }
        #endregion

        #region Node Delete Controls
        /// <summary>
        /// Empty hook: subclasses append the steps that undo their own removal; restoreChildren
        /// tells them whether the subtree is to come back too.
        /// </summary>
        protected virtual void CreateDeleteUndo(ref List<IUndoStep> list, bool restoreChildren)
        {

        }

        /// <summary>
        /// Each link is recorded as a NodeDisconnectionUndo before ClearAllConnections empties
        /// connectedNodes and connectedTo, since afterwards there is nothing left to record. All
        /// steps for all selected nodes go into one StackedUndo, so one undo restores the whole
        /// deletion.
        /// </summary>
        private void DeleteSelectedNodes()
        {
            List<IUndoStep> undoSteps = ListPool.Get<IUndoStep>();
            for (int i = Singleton<NodeManager>.Instance.SelectedNodes.Count - 1; i >= 0; i--)
            {
                NodeBase selectedNode = Singleton<NodeManager>.Instance.SelectedNodes[i];

                for (int x = 0; x < selectedNode.nodeConnections.Length; x++)
                {
                    var child = selectedNode.nodeConnections[x];
                    if (child.isFemale)
                    {
                        for (int y = 0; y < child.connectedNodes.Count; y++)
                        {
                            undoSteps.Add(new NodeDisconnectionUndo(child, child.connectedNodes[y]));
                        }
                    }
                    else if (child.connectedTo != null)
                    {
                        undoSteps.Add(new NodeDisconnectionUndo(child.connectedTo, child));
                    }
                    child.ClearAllConnections();
                }

                selectedNode.CreateDeleteUndo(ref undoSteps, restoreChildren: false);
                Singleton<NodeManager>.Instance.RetireNode(selectedNode);
            }

            Singleton<NodeManager>.Instance.ClearSelection();
            UndoHandler.AddStep(new StackedUndo(undoSteps));
            LootProfile.Current.OnOptionChanged();
        }

        /// <summary>
        /// With includeChildren the work goes to DeleteChildNodes(true), which records a single
        /// subtree undo. Otherwise only this node is removed: its links are recorded and cut in the
        /// same way as DeleteSelectedNodes does, and linked children are left in place.
        /// </summary>
        private void DeleteNode(bool includeChildren)
        {
            if (includeChildren)
            {
                DeleteChildNodes(true);
                return;
            }

            List<IUndoStep> undoSteps = ListPool.Get<IUndoStep>();
            for (int i = 0; i < nodeConnections.Length; i++)
            {
                var child = nodeConnections[i];
                if (child.isFemale)
                {
                    for (int x = 0; x < child.connectedNodes.Count; x++)
                    {
                        undoSteps.Add(new NodeDisconnectionUndo(child, child.connectedNodes[x]));
                    }
                }
                else if (child.connectedTo != null)
                {
                    undoSteps.Add(new NodeDisconnectionUndo(child.connectedTo, child));
                }

                child.ClearAllConnections();
            }

            CreateDeleteUndo(ref undoSteps, false);
            UndoHandler.AddStep(new StackedUndo(undoSteps));
            Singleton<NodeManager>.Instance.RetireNode(this);
            LootProfile.Current.OnOptionChanged();
            Singleton<NodeManager>.Instance.Deselect(this);
        }

        /// <summary>
        /// Only the outermost call records undo (restoreChildren true); the recursive calls use the
        /// default false. Children are visited from the last index because each child's input
        /// ClearAllConnections removes it from this connector's connectedNodes, which shrinks the
        /// list being walked.
        /// </summary>
        internal void DeleteChildNodes(bool createUndoStep = false)
        {
            if (createUndoStep)
            {
                List<IUndoStep> undoSteps = ListPool.Get<IUndoStep>();
                CreateDeleteUndo(ref undoSteps, true);
                UndoHandler.AddStep(new StackedUndo(undoSteps));
            }

            for (int i = 0; i < nodeConnections.Length; i++)
            {
                var child = nodeConnections[i];
                if (child.isFemale && child.HasChildConnections)
                {
                    for (int x = child.connectedNodes.Count - 1; x >= 0; x--)
                    {
                        child.connectedNodes[x].nodeBase.DeleteChildNodes();
                    }
                }

                child.ClearAllConnections();
            }

            Singleton<NodeManager>.Instance.RetireNode(this);
            Singleton<NodeManager>.Instance.UpdateSelection();
            LootProfile.Current.OnOptionChanged();
        }
        #endregion

        #region Node Duplicate Controls
        /// <summary>
        /// The copy of this node lands at the mouse position converted into the parent's local
        /// space; the children are then copied at the same relative offsets.
        /// </summary>
        private void DuplicateNodeAndChildren()
        {
            Singleton<NodeManager>.Instance.ClearSelection();
            var newNode = DuplicateNode(tr.parent.InverseTransformPoint(Input.mousePosition), null);
            DuplicateNodeAndChildrenRecursive(this, newNode);
            UndoHandler.AddStep(new DuplicateUndo(this, newNode, true));
        }

        /// <summary>
        /// Each copied child keeps its offset from the copied parent: source at (100,100), child at
        /// (300,150), copy at (500,400) gives a child copy at (700,450). The child is linked to
        /// newNode.nodeConnections[i], the same index as the source connector, so copies must list
        /// their connectors in the same order.
        /// </summary>
        internal void DuplicateNodeAndChildrenRecursive(NodeBase sourceNode, NodeBase newNode)
        {
            for (int i = 0; i < sourceNode.nodeConnections.Length; i++)
            {
                var child = sourceNode.nodeConnections[i];
                if (child.isFemale && child.HasChildConnections)
                {
                    for (int x = 0; x < child.connectedNodes.Count; x++)
                    {
                        var tempNode = child.connectedNodes[x].nodeBase;
                        Vector2 pos = newNode.tr.localPosition + (tempNode.tr.localPosition - sourceNode.tr.localPosition);
                        var generatedNode = tempNode.DuplicateNode(pos, newNode.nodeConnections[i]);
                        DuplicateNodeAndChildrenRecursive(tempNode, generatedNode);
                    }
                }
            }
        }

        private void DuplicateNode(Vector3 localPosition)
        {
            Singleton<NodeManager>.Instance.ClearSelection();
            var node = DuplicateNode(localPosition, null);
            UndoHandler.AddStep(new DuplicateUndo(this, node, false));
        }

        /// <summary>
        /// Base hook returns null; subclasses create the copy at localPosition and link it under
        /// parent when one is given.
        /// </summary>
        internal virtual NodeBase DuplicateNode(Vector2 localPosition, NodeConnection parent) { return null; }
        #endregion

        #region Miscellaneous
        /// <summary>
        /// Records and cuts every link as deletion does but keeps the node itself; all links are
        /// undone together through one StackedUndo.
        /// </summary>
        private void DisconnectNode()
        {
            List<IUndoStep> undoSteps = ListPool.Get<IUndoStep>();

            for (int i = 0; i < nodeConnections.Length; i++)
            {
                var child = nodeConnections[i];
                if (child.isFemale)
                {
                    for (int x = 0; x < child.connectedNodes.Count; x++)
                    {
                        undoSteps.Add(new NodeDisconnectionUndo(child, child.connectedNodes[x]));
                    }
                }
                else if (child.connectedTo != null)
                {
                    undoSteps.Add(new NodeDisconnectionUndo(child.connectedTo, child));
                }
                child.ClearAllConnections();
                LootProfile.Current.OnOptionChanged();
            }

            UndoHandler.AddStep(new StackedUndo(undoSteps));
        }
        #endregion
        #endregion

        #region Events
        public void OnPointerDown(PointerEventData eventData)
        {
            if (isStatic)
            {
                return;
            }

            // Any press on a node closes an open popup menu first.
            if (Singleton<PopupMenu>.Instance.IsOpen)
            {
                Singleton<PopupMenu>.Instance.CloseMenu();
            }

            if (eventData.button == PointerEventData.InputButton.Left)
            {
                RectTransformUtility.ScreenPointToLocalPointInRectangle(tr, eventData.position, eventData.pressEventCamera, out offsetToNode);

                // Dragging starts only when the press lands inside the node's own rect, which the
                // rect test checks in the same pivot-relative space as offsetToNode.
                if (isDragging = tr.rect.Contains(offsetToNode))
                {
                    Singleton<NodeManager>.Instance.SelectNode(this, false);
                    UndoHandler.AddStep(new SelectionUndo(this, true));
                    // Moving to the last sibling draws the grabbed node on top of its siblings.
                    tr.SetAsLastSibling();
                    UpdateBounds();
                }
            }

            if (eventData.button == PointerEventData.InputButton.Right)
            {
                Singleton<PopupMenu>.Instance.Clear();

                Singleton<PopupMenu>.Instance.AddButton("Select Node and Children", "Selects this node and all attached child nodes", () => SelectNodeAndChildren());
                Singleton<PopupMenu>.Instance.AddButton("Select Node Tree", "Selects this entire node tree", () => SelectNodeTree());
                Singleton<PopupMenu>.Instance.AddDivider();

                // The multi-delete entry appears only when more than one node is selected.
                if (Singleton<NodeManager>.Instance.SelectedCount > 1)
                {
                    Singleton<PopupMenu>.Instance.AddButton("Delete Selected Nodes", "Deletes the selected nodes", () => DeleteSelectedNodes());
                }
                Singleton<PopupMenu>.Instance.AddButton("Delete Node", "Deletes the specified node", () => DeleteNode(false));
                Singleton<PopupMenu>.Instance.AddButton("Delete Node and Children", "Deletes the specified node and all attached child nodes", () => DeleteNode(true));
                Singleton<PopupMenu>.Instance.AddDivider();

                Singleton<PopupMenu>.Instance.AddButton("Duplicate Node", "Duplicates this node", () => DuplicateNode(tr.parent.InverseTransformPoint(Input.mousePosition)));
                Singleton<PopupMenu>.Instance.AddButton("Duplicate Node and Children", "Duplicates this node and all child nodes", () => DuplicateNodeAndChildren());
                Singleton<PopupMenu>.Instance.AddDivider();

                Singleton<PopupMenu>.Instance.AddButton("Disconnect Node", "Disconnects all connections to this node", () => DisconnectNode());
                Singleton<PopupMenu>.Instance.AddDivider();

                Singleton<PopupMenu>.Instance.AddButton("Export Node", "Exports this node and any children nodes for later use", () => ExportNode());
                Singleton<PopupMenu>.Instance.OpenMenu();
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (isStatic)
            {
                return;
            }

            if (isDragging && eventData.button == PointerEventData.InputButton.Left)
            {
                // The new position keeps the grabbed point under the pointer, and the difference
                // from the current position is applied to the whole selection. Node at (300,200)
                // grabbed at offset (10,-5), pointer now at (350,190): target (340,195), delta
                // (40,-5).
                if (RectTransformUtility.ScreenPointToLocalPointInRectangle(parentTr, eventData.position, eventData.pressEventCamera, out Vector2 pos))
                {
                    var d = pos - offsetToNode - (Vector2)tr.localPosition;
                    Singleton<NodeManager>.Instance.MoveSelection(d);
                }
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (isStatic)
            {
                return;
            }

            if (isDragging)
            {
                // Position undo is recorded once per finished drag rather than on every drag step.
                UndoHandler.AddStep(new StackedUndo(Singleton<NodeManager>.Instance.GetPositionUndoSteps));
                LootProfile.Current.OnOptionChanged();
                isDragging = false;
            }
        }
        #endregion

        #region Bounds Clamping
        public void MoveWithinScreenBounds()
        {
            UpdateBounds();
            ClampPosition(tr.localPosition);
        }

        public void MoveBy(Vector3 d)
        {
            ClampPosition(tr.localPosition + d);
        }

        /// <summary>
        /// Each axis is clamped and then rounded to a whole unit: with a range of 100..1820, an x
        /// of 1850.6 becomes 1820 and 512.4 becomes 512. Connectors are marked dirty so their
        /// curves follow the node.
        /// </summary>
        public void ClampPosition(Vector3 position)
        {
            // Reduce jitter from sub-pixel calculation
            position.x = Mathf.RoundToInt(Mathf.Clamp(position.x, positionClamp.x, positionClamp.z));
            position.y = Mathf.RoundToInt(Mathf.Clamp(position.y, positionClamp.y, positionClamp.w));
            tr.localPosition = position;
            for (int i = 0; i < nodeConnections.Length; i++)
            {
                nodeConnections[i].MarkDirty();
            }
        }

        /// <summary>
        /// Keeps the node's scaled rect between 0 and the parent's width and height, with the
        /// pivot's share of the size on each side. Width 200, scale 1, pivot 0.5 and parent width
        /// 1920 give an x range of 100..1820.
        /// </summary>
        private void UpdateBounds()
        {
            var width = tr.rect.width * tr.localScale.x;
            var height = tr.rect.height * tr.localScale.y;
            positionClamp.x = width * tr.pivot.x;
            positionClamp.y = height * tr.pivot.y;
            positionClamp.z = parentTr.rect.width - width * (1 - tr.pivot.x);
            positionClamp.w = parentTr.rect.height - height * (1 - tr.pivot.y);
        }
        #endregion

        #region Position & Alignment
        internal Vector3 positionBeforeMove;
        #endregion

        /// <summary>
        /// Prepares the node for reuse: it drops the connector links, without touching the other
        /// side, and takes off the selected colour.
        /// </summary>
        internal void OnPooled()
        {
            for (int i = 0; i < nodeConnections.Length; i++)
            {
                nodeConnections[i].Reset();
            }
            SetSelected(false);
        }

        #region Serializable Data
        /// <summary>
        /// Base serialization hooks do nothing and return null; subclasses convert to and from
        /// their own data types.
        /// </summary>
        public virtual T ToSerializedData<T>() where T : class { return default; }
        protected virtual void ExportNode() { }
        public virtual void LoadSerializedData<T>(T t, NodeConnection parent, bool restoreChildren) where T : class { }
        #endregion
    }
}
