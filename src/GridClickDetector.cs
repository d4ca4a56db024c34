/*
 * Turns pointer input on the node grid into grid actions. A left press clears the selection and
 * starts a possible box selection, and a right press opens a context menu for creating or
 * importing nodes. Drags that do not belong to a box selection, such as right or middle drags, are
 * passed to the parent scroll view so it pans. A box selection is drawn in OnGUI while the pointer
 * has moved more than 10 pixels, and on release it selects every node inside it as one undoable
 * step. The flags set in OnPointerDown decide how OnBeginDrag, OnDrag and OnEndDrag behave, so a
 * press must always come before its drag.
 */
using Chaos.Data;
using Chaos.Pool;
using Chaos.Undo;
using Chaos.UI.Nodes;
using Crosstales.FB;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Chaos.UI
{
    public class GridClickDetector : MonoBehaviour, IPointerDownHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        /// <summary>
        /// Limits the import dialog to the three saved node kinds that ImportNode can read back.
        /// </summary>
        private ExtensionFilter[] Filter = new ExtensionFilter[]
        {
                new ExtensionFilter() { Extensions = new string[] { "defnode", "subnode", "itemnode" }, Name = "Node Data" }
        };

        private GUIStyle style;
        /// <summary>
        /// Colour of the one-pixel texture that the GUI style stretches over the selection box.
        /// </summary>
        public Color dragBoxColor;
        private MiddleScrollRect scrollRect;
        private Vector2 dragPositionStart;
        private Vector2 dragPositionEnd;
        private Rect rect;
        /// <summary>
        /// True only while a left drag has moved more than 10 pixels, and OnGUI draws the box only
        /// then.
        /// </summary>
        private bool isDragging;
        /// <summary>
        /// Set by a left press, and makes the drag handlers do box selection instead of passing the
        /// drag to the scroll view.
        /// </summary>
        private bool wantsDrag;
        private RectTransform tr;

        private void Awake()
        {
            // The scroll view is looked up on a parent, and every drag that is not a box selection
            // is handed to it.
            scrollRect = GetComponentInParent<MiddleScrollRect>();
            tr = transform as RectTransform;
        }

        /// <summary>
        /// The drag texture is built here, not in Awake, so a dragBoxColor changed while the object
        /// was disabled is used next time; OnDisable destroys the old one.
        /// </summary>
        private void OnEnable()
        {
            style = new GUIStyle();
            style.normal.background = CreateDragTexture();
            style.border.bottom = 1;
            style.border.top = 1;
            style.border.left = 1;
            style.border.right = 1;
        }

        private void OnDisable()
        {
            // Frees the texture made in OnEnable, so enabling and disabling the object repeatedly
            // does not leak textures.
            Destroy(style.normal.background);
        }

        void OnGUI()
        {
            if (isDragging)
            {
                // Mouse positions count y from the bottom of the screen, and GUI rects count it
                // from the top, so y is flipped with Screen.height.
                float xMax = Mathf.Max(dragPositionStart.x, dragPositionEnd.x);
                float xMin = Mathf.Min(dragPositionStart.x, dragPositionEnd.x);
                float yMax = Mathf.Max(Screen.height - dragPositionStart.y, Screen.height - dragPositionEnd.y);
                float yMin = Mathf.Min(Screen.height - dragPositionStart.y, Screen.height - dragPositionEnd.y);

                // The rect is anchored at the larger corner with negative extents that reach back
                // to the smaller one. For example, a start of (100,200) and an end of (300,50) on
                // a 600-pixel-high screen give x 300, y 550, width -200 and height -150.
                rect.x = xMax;
                rect.y = yMax;
                rect.width = xMin - xMax;
                rect.height = yMin - yMax;

                GUI.Box(rect, "", style);
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Any click on the grid first closes an open context menu, so a right click rebuilds
            // the menu at the new spot.
            if (Singleton<PopupMenu>.Instance.IsOpen)
            {
                Singleton<PopupMenu>.Instance.CloseMenu();
            }

            // If the middle mouse button is pressed, its for scrolling
            if (eventData.button != PointerEventData.InputButton.Middle)
            {
                scrollRect.velocity = Vector2.zero;
                // The deselect steps are captured before ClearSelection runs, so undo can restore
                // the selection that existed before the click.
                UndoHandler.AddStep(new StackedUndo(Singleton<NodeManager>.Instance.GetDeselectUndoSteps));
                Singleton<NodeManager>.Instance.ClearSelection();
            }

            // Both flags are reset on every press, so a right or middle press leaves wantsDrag
            // false and later drags go to the scroll view.
            isDragging = false;
            wantsDrag = false;

            if (eventData.button == PointerEventData.InputButton.Right)
            {
                Singleton<PopupMenu>.Instance.Clear();
                Singleton<PopupMenu>.Instance.AddButton("Add Definition Node", "Adds a new loot definition node", CreateNode<DefinitionNode>);
                Singleton<PopupMenu>.Instance.AddButton("Add SubSpawn Node", "Adds a new sub-spawn definition node", CreateNode<SubSpawnNode>);
                Singleton<PopupMenu>.Instance.AddButton("Add Item Node", "Adds a new item node", CreateNode<ItemNode>);
                Singleton<PopupMenu>.Instance.AddDivider();
                Singleton<PopupMenu>.Instance.AddButton("Import Node", "Imports a previously saved node", ImportNode);
                Singleton<PopupMenu>.Instance.OpenMenu();
            }
            else if (eventData.button == PointerEventData.InputButton.Left)
            {
                wantsDrag = true;
                // Start and end are set to the same point, so a click that does not move gives a
                // distance of zero and never box-selects.
                dragPositionStart = dragPositionEnd = Input.mousePosition;
            }
        }

        public void ResetScrollView()
        {
            scrollRect.velocity = Vector2.zero;
            // In a ScrollRect, a normalized position of (0,1) means the left edge and the top.
            scrollRect.normalizedPosition = new Vector2(0, 1);
        }

        private void CreateNode<T>() where T : NodeBase
        {
            // Each created node is wrapped in an undo step, and 0u is passed as the id argument to
            // NodeManager.CreateNode.
            UndoHandler.AddStep(new CreateUndo<T>(Singleton<NodeManager>.Instance.CreateNode<T>(0u)));
        }

        private void ImportNode()
        {
            // A cancelled dialog returns an empty path and leaves the grid unchanged.
            string path = FileBrowser.OpenSingleFile("Select a saved node", "", Filter);
            if (!string.IsNullOrEmpty(path))
            {
                Singleton<NodeManager>.Instance.ClearSelection();

                // GetExtension keeps the leading dot, and the comparison is case-sensitive, so a
                // name such as "x.ItemNode" falls through to the error popup.
                switch (Path.GetExtension(path))
                {
                    case ".itemnode":
                        var itemNode = CreateRootNode<ItemNode, DataTable.ItemAmountRanged[]>(path, out DataTable.ItemAmountRanged[] itemEntries);
                        if (itemNode != null)
                        {
                            itemNode.Load(itemEntries);
                            Singleton<NodeManager>.Instance.SelectNode(itemNode, false);
                        }
                        break;
                    case ".subnode":
                        var subNode = CreateRootNode<SubSpawnNode, DataTable.LootSpawn.Entry>(path, out DataTable.LootSpawn.Entry subEntry);
                        if (subNode != null)
                        {
                            // The tier and starting position come from where the node was dropped.
                            // position is passed by ref because Load moves it forward as it lays
                            // out the loaded tree.
                            Singleton<NodeManager>.Instance.GetNodeIndex(subNode.tr.localPosition, out int tier, out int position);
                            subNode.Load(subEntry, null, tier, ref position, true);
                            // Selecting the whole loaded tree lets the user move the imported
                            // nodes together right away.
                            subNode.SelectNodeTree();
                        }
                        break;
                    case ".defnode":
                        var definitionNode = CreateRootNode<DefinitionNode, DataTable.LootSpawnSlot>(path, out DataTable.LootSpawnSlot definitionEntry);
                        if (definitionNode != null)
                        {
                            Singleton<NodeManager>.Instance.GetNodeIndex(definitionNode.tr.localPosition, out int tier, out int position);
                            definitionNode.Load(definitionEntry, tier, ref position, true);
                            definitionNode.SelectNodeTree();
                        }
                        break;
                    default:
                        PopupHandler.CreatePopupMessage("Chosen file does not have an appropriate file extension", 5);
                        break;
                }
            }
        }

        /// <summary>
        /// Loads a file into the data type for its node kind, then creates a node of that kind at
        /// the mouse. It returns null and shows a popup when the load fails, so the callers must
        /// check for null before calling Load.
        /// </summary>
        private TNode CreateRootNode<TNode, TData>(string filePath, out TData data) where TNode : NodeBase
        {
            if (DataTable.Load(filePath, out data))
            {
                TNode node = Singleton<NodeManager>.Instance.CreateNode<TNode>(0u);
                // The mouse's screen point is converted into the parent's local space, because
                // nodes are positioned by localPosition.
                node.tr.localPosition = node.tr.parent.InverseTransformPoint(Input.mousePosition);
                return node;
            }
            else
            {
                PopupHandler.CreatePopupMessage("Failed to load node data", 5);
            }
            return null;
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (!wantsDrag)
            {
                scrollRect.OnBeginDrag(eventData);
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (!wantsDrag)
            {
                scrollRect.OnDrag(eventData);
            }
            else if (eventData.button == PointerEventData.InputButton.Left)
            {
                dragPositionEnd = Input.mousePosition;
                // The 10-pixel limit keeps small jitters during a click from showing a selection
                // box. OnEndDrag uses the same limit, so a box is only applied if one was drawn.
                isDragging = Vector3.Distance(dragPositionStart, dragPositionEnd) > 10;
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (!wantsDrag)
            {
                scrollRect.OnEndDrag(eventData);
            }
            else if (eventData.button == PointerEventData.InputButton.Left && Vector3.Distance(dragPositionStart, dragPositionEnd) > 10)
            {
                TrySelectNodes();
            }

            // Both flags are cleared on every drag end, so the next press starts fresh.
            isDragging = false;
            wantsDrag = false;
        }

        private void TrySelectNodes()
        {
            // The corners are sorted into minimum and maximum first, so a drag in any direction
            // gives a valid box.
            float x0 = Mathf.Min(dragPositionStart.x, dragPositionEnd.x);
            float x1 = Mathf.Max(dragPositionStart.x, dragPositionEnd.x);
            float y0 = Mathf.Min(dragPositionStart.y, dragPositionEnd.y);
            float y1 = Mathf.Max(dragPositionStart.y, dragPositionEnd.y);

            // The screen corners are turned into this transform's local space and compared with
            // each node's localPosition. The result is only right when nodes sit in that same
            // local space.
            Vector2 start = tr.InverseTransformPoint(new Vector2(x0, y0));
            Vector2 end = tr.InverseTransformPoint(new Vector2(x1, y1));

            var nodes = Singleton<NodeManager>.Instance.AllActiveNodes;
            var selectedNodes = ListPool.Get<NodeBase>();
            for (int i = 0; i < nodes.Count; i++)
            {
                var node = nodes[i];
                Vector2 pos = node.tr.localPosition;
                // The comparisons are strict, so a node whose position lies exactly on the box
                // edge is not selected.
                if (pos.x > start.x && pos.y > start.y && pos.x < end.x && pos.y < end.y)
                {
                    selectedNodes.Add(node);
                }
            }

            // The deselect steps and one SelectionUndo per node are joined into a single
            // StackedUndo, so one undo reverses the clear and the new selection together.
            var undoSteps = Singleton<NodeManager>.Instance.GetDeselectUndoSteps;
            Singleton<NodeManager>.Instance.ClearSelection();
            selectedNodes.ForEach(node =>
            {
                undoSteps.Add(new SelectionUndo(node, true));
                Singleton<NodeManager>.Instance.SelectNode(node, true);
            });
            UndoHandler.AddStep(new StackedUndo(undoSteps));

            // The list comes from a pool and is given back here. Freeing it earlier would break
            // the ForEach above.
            ListPool.Free(ref selectedNodes);
        }

        private Texture2D CreateDragTexture()
        {
            // A 1x1 texture with no mipmaps is enough, because the GUI style stretches it across
            // the box.
            Texture2D result = new Texture2D(1, 1, TextureFormat.ARGB32, false);
            result.SetPixel(0, 0, dragBoxColor);
            result.Apply();
            return result;
        }
    }
}
