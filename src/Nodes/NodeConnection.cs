/*
 * Forms one connector on a node and the curve drawn from it. A female connector is an output that
 * lists its linked male connectors in connectedNodes, and a male connector is an input that points
 * at one female through connectedTo; both sides are kept in step. Dragging from a male cuts its
 * link and draws a preview curve to the pointer, and releasing over a female that passes
 * CanAcceptNode links the two. MarkDirty sets IsDirty and passes down to linked children, and
 * RegenerateCurve rebuilds nodePoints as cubic Bezier points between the connector and its target.
 */
using System.Collections.Generic;
using Chaos.Undo;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Chaos.UI.Nodes
{
    public class NodeConnection : MonoBehaviour
    {
        #region Members
        public RectTransform gridTransform;
        internal RectTransform tr;
        public bool isFemale;
        public bool useUnlimitedNodes;
        public NodeManager.NodeType nodeType;
        internal NodeBase nodeBase;
        public NodeConnection connectedTo;
        public List<NodeConnection> connectedNodes = new List<NodeConnection>();
        private UILineRenderer lineRenderer;
        private bool isDragging;
        private Vector2 mousePosition;

        public bool HasChildConnections { get => connectedNodes.Count > 0; }

        /// <summary>
        /// Grid scale times UI scale; multiplying converts this connector's local offsets into the
        /// world-space units used for curve generation, and GenerateNodePoints divides by it to
        /// convert back.
        /// </summary>
        internal Vector3 Scaler { get => gridTransform.localScale * SetScreenSize.Size.UIScale; }

        #region Animation
        public bool IsDirty { get; internal set; } = true;
        public float maxNodeSpacing = 1f;
        public float minNodeOffset = 100;
        internal List<Vector2> nodePoints = new List<Vector2>();
        #endregion
        #endregion

        private void Awake()
        {
            tr = transform as RectTransform;
            lineRenderer = GetComponent<UILineRenderer>();
            nodeBase = GetComponentInParent<NodeBase>();
        }

        #region Drag event
        public void OnPointerDown(PointerEventData eventData)
        {
            if (isFemale)
            {
                return;
            }

            // A press starts no drag: the first left-button drag step does, so a click released
            // without dragging leaves no preview curve behind.
            isDragging = false;
        }

        /// <summary>
        /// Female connectors never start a drag. On the first step the existing link is recorded
        /// for undo and cut; later steps find connectedTo already null and only update the pointer
        /// position for the preview curve.
        /// </summary>
        public void OnDrag(PointerEventData eventData)
        {
            if (isFemale || eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            isDragging = true;

            if (connectedTo != null)
            {
                UndoHandler.AddStep(new NodeDisconnectionUndo(connectedTo, this));
            }

            ClearExistingConnection();
            RectTransformUtility.ScreenPointToLocalPointInRectangle(this.tr, eventData.position, eventData.pressEventCamera, out mousePosition);
            MarkDirty();
            lineRenderer?.SetAllDirty();
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (isFemale || !isDragging)
            {
                return;
            }

            // Reuse this function too get the raycast results for this event since they are the same.
            NodeManager.Raycast(eventData);
            bool connected = false;

            for (int i = 0; i < NodeManager.RaycastHits.Count; i++)
            {
                var hit = NodeManager.RaycastHits[i];
                var otherGO = hit.gameObject;

                var other = otherGO.GetComponent<NodeConnection>();
                if (other != null)
                {
                    RectTransformUtility.ScreenPointToLocalPointInRectangle(other.tr, eventData.position, eventData.pressEventCamera, out Vector2 localPos);

                    if (other.tr.rect.Contains(localPos))
                    {
                        if (other.CanAcceptNode(this))
                        {
                            other.TakeConnectionFromNode(this);
                            connected = true;
                            break;
                        }
                    }
                }
            }

            if (!connected)
            {
                // Without a link the preview points are dropped, so no curve is left hanging from
                // the connector.
                nodePoints.Clear();
            }

            MarkDirty();
            isDragging = false;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Called on the drop target with the dragged connector. It refuses same-gender pairs,
        /// mismatched types, an Item link when the target node already has SubDefinition children
        /// (and the reverse), and a second link to a connector without useUnlimitedNodes. Every
        /// refusal shows a popup message.
        /// </summary>
        public bool CanAcceptNode(NodeConnection other)
        {
            if (isFemale.Equals(other.isFemale))
            {
                PopupHandler.CreatePopupMessage("You can only connect nodes to female connectors on the right hand side of the target", 5);
                return false;
            }

            if (nodeType != other.nodeType)
            {
                PopupHandler.CreatePopupMessage("This node can not be connected to the chosen connection point", 5);
                return false;
            }

            if (nodeType == NodeManager.NodeType.Item)
            {
                if (nodeBase.GetOutputConnection(NodeManager.NodeType.SubDefinition)?.HasChildConnections ?? false)
                {
                    PopupHandler.CreatePopupMessage("The target node already has sub-definition nodes connected to it. You can not connect a item node and sub-definition node", 5);
                    return false;
                }
            }

            if (nodeType == NodeManager.NodeType.SubDefinition)
            {
                if (nodeBase.GetOutputConnection(NodeManager.NodeType.Item)?.HasChildConnections ?? false)
                {
                    PopupHandler.CreatePopupMessage("The target node already has a item node connected to it. You can not connect a item node and sub-definition node", 5);
                    return false;
                }
            }

            if (!useUnlimitedNodes && connectedNodes.Count > 0)
            {
                PopupHandler.CreatePopupMessage("The target node is occupied", 5);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Detaches this connector from its parent side only; Unity's object test treats a
        /// destroyed parent as absent.
        /// </summary>
        public void ClearExistingConnection()
        {
            if (connectedTo)
            {
                connectedTo.connectedNodes.Remove(this);
                connectedTo = null;
            }

            MarkDirty();
        }

        /// <summary>
        /// Also detaches every male linked under this connector, walking the list from the end
        /// because each ClearExistingConnection removes its entry from it.
        /// </summary>
        public void ClearAllConnections()
        {
            if (connectedTo)
            {
                connectedTo.connectedNodes?.Remove(this);
                connectedTo = null;
            }

            if (HasChildConnections)
            {
                for (int i = connectedNodes.Count - 1; i >= 0; i--)
                {
                    var tempNode = connectedNodes[i];
                    if (tempNode.isFemale)
                    {
                        continue;
                    }

                    tempNode.ClearExistingConnection();
                }
            }

            MarkDirty();
        }

        /// <summary>
        /// Both sides of the link are set before the undo step is recorded.
        /// </summary>
        public void TakeConnectionFromNode(NodeConnection other)
        {
            other.connectedTo = this;
            connectedNodes.Add(other);
            UndoHandler.AddStep(new NodeConnectionUndo(this, other));
            MarkDirty();
        }

        internal void Reset()
        {
            connectedNodes.Clear();
            nodePoints.Clear();
            connectedTo = null;
        }
        #endregion

        #region Node Connection Links in Curves
        /// <summary>
        /// Children are marked too because their curves end at this connector and must move with
        /// it.
        /// </summary>
        internal void MarkDirty()
        {
            IsDirty = true;

            if (lineRenderer)
            {
                lineRenderer.SetAllDirty();
            }

            if (HasChildConnections)
            {
                connectedNodes.ForEach((child) => child.MarkDirty());
            }
        }

        /// <summary>
        /// A drag preview ends at the pointer; a linked connector ends at its female target's world
        /// offset. With neither, the points stay empty and no line is drawn.
        /// </summary>
        internal void RegenerateCurve()
        {
            nodePoints.Clear();

            if (isDragging)
            {
                GenerateNodePoints(mousePosition * (Vector2)Scaler, ref nodePoints);
            }
            else if (connectedTo != null)
            {
                GenerateNodePoints(connectedTo.tr.position - tr.position, ref nodePoints);
            }

            IsDirty = false;
        }

        /// <summary>
        /// Generates node positions and stores them in public list NodePoints
        /// </summary>
        /// <param name="localEnd">The last node point</param>
        private void GenerateNodePoints(Vector2 localEnd, ref List<Vector2> nodePoints)
        {
            nodePoints.Clear();

            int segmentCount = CalculateBezierSegmentCount(Vector2.zero, localEnd, Vector3.left * minNodeOffset, localEnd + Vector2.right * minNodeOffset);
            for (int i = 0; i <= segmentCount; i++)
            {
                // Points are divided by Scaler again to get back to local units for the renderer;
                // segmentCount+1 points are added, ends included.
                nodePoints.Add(GetBezierPoint((float)i / segmentCount, Vector2.zero, localEnd, Vector3.left * minNodeOffset, localEnd + Vector2.right * minNodeOffset) / (Vector2)Scaler);
            }
        }

        /// <summary>
        /// The angle product and the tangent lengths raise the count for bent curves, and the
        /// fourth root of the distance raises it slowly for long ones. End (200,0), offset 100:
        /// angles 180 and 180, lengths 400, bend 2+32400^(1/8)≈5.66, distance 201^(1/4)≈3.77, count
        /// 4+21=25. The count is at least 6, so the division by it never sees zero.
        /// </summary>
        private int CalculateBezierSegmentCount(Vector2 startPos, Vector2 endPos, Vector2 startTan, Vector2 endTan)
        {
            float bendFactor = Vector2.Angle(startTan - startPos, endPos - startPos) * Vector2.Angle(endTan - endPos, startPos - endPos) * (endTan.magnitude + startTan.magnitude);

            bendFactor = 2f + Mathf.Pow(bendFactor / 400f, 1 / 8f);

            float distanceFactor = 1 + (startPos - endPos).magnitude;

            // Change the power to increase or decrease node amount
            distanceFactor = Mathf.Pow(distanceFactor, 1 / 4f);
            return 4 + (int)(bendFactor * distanceFactor);
        }

        /// <summary>
        /// Cubic Bezier: omtSq holds (1−t)·t, so the middle terms weight the tangents by 3(1−t)²t
        /// and 3(1−t)t². t=0 gives startPos and t=1 gives endPos.
        /// </summary>
        private Vector2 GetBezierPoint(float t, Vector2 startPos, Vector2 endPos, Vector2 startTan, Vector2 endTan)
        {
            float omt = 1f - t;
            float omtSq = omt * t;
            return (startPos * omt * omt * omt) + (startTan * 3f * omt * omtSq) + (endTan * 3f * omtSq * t) + (endPos * t * t * t);
        }
        #endregion
    }
}
