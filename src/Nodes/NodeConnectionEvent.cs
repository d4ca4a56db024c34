/*
 * Receives pointer press, drag and end-drag events on its GameObject and passes each one unchanged
 * to the NodeConnection set in the inspector, which does not take these events itself.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Chaos.UI.Nodes
{
    public class NodeConnectionEvent : MonoBehaviour, IPointerDownHandler, IDragHandler, IEndDragHandler
    {
        [SerializeField]
        private NodeConnection nodeConnection;

        #region Drag event
        public void OnDrag(PointerEventData eventData)
        {
            nodeConnection.OnDrag(eventData);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            nodeConnection.OnEndDrag(eventData);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            nodeConnection.OnPointerDown(eventData);
        }
        #endregion
    }
}
