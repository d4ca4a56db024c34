/*
 * On each scroll change, deactivates the node GameObjects that lie outside the MiddleScrollRect's
 * viewport, widened by disableMargin, and reactivates those inside it. Nodes come from
 * NodeManager's active list, and a node also stays active while the node its input connection is
 * attached to is active. Update only copies the normalized scroll positions into public fields.
 */
using Chaos.UI.Nodes;
using UnityEngine;
using UnityEngine.UI;

namespace Chaos.UI.Components
{
    [RequireComponent(typeof(MiddleScrollRect))]
    public class ScrollRectOcclusion : MonoBehaviour
    {
        [SerializeField] private Vector2Int disableMargin;
        private MiddleScrollRect scrollRect;
        private RectTransform scrollTransform;
        public float verticalScrollPos;
        public float horizontalScrollPos;

        private void Awake()
        {
            scrollRect = GetComponent<MiddleScrollRect>();
            scrollRect.onValueChanged.AddListener(OnScrollChanged);
            scrollTransform = scrollRect.transform as RectTransform;
        }

        private void Update()
        {
            verticalScrollPos = scrollRect.verticalNormalizedPosition;
            horizontalScrollPos = scrollRect.horizontalNormalizedPosition;
        }
        
        private void OnScrollChanged(Vector2 v)
        {
            var nodes = NodeManager.Instance.AllActiveNodes;
            var rect = scrollTransform.rect;

            // The margin is added on both sides, so x = 100 makes the test area 200 wider and
            // nodes just past the edge stay active.
            rect.xMin -= disableMargin.x;
            rect.xMax += disableMargin.x;
            rect.yMin -= disableMargin.y;
            rect.yMax += disableMargin.y;
            
            for (var i = 0; i < nodes.Count; i++)
            {
                var node = nodes[i];
                // The node's world position is mapped into the scroll view's local space so it can
                // be tested against the rect.
                var localPosition = scrollTransform.InverseTransformPoint(node.tr.position);
                // A node whose parent node is shown stays shown. The parent's activeSelf may already
                // have been changed earlier in this loop, so the result depends on list order.
                if (rect.Contains(localPosition) || node.GetInputConnection()?.connectedTo?.nodeBase?.gameObject.activeSelf == true)
                {
                    node.gameObject.SetActive(true);
                    continue;
                }

                node.gameObject.SetActive(false);
            }
        }
    }
}
