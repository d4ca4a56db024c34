// Stand-in for Unity's UI (UnityEngine.UI): graphics, selectables, the scroll rect, layout and raycasting.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public struct UIVertex
    {
        public Vector3 position;
        public Color color;

        public static UIVertex simpleVert => new UIVertex { color = Color.white };
    }
}

namespace UnityEngine.UI
{
    public class VertexHelper
    {
        internal readonly List<UIVertex> vertices = new List<UIVertex>();
        internal readonly List<int> indices = new List<int>();

        public int currentVertCount => vertices.Count;

        public void Clear()
        {
            vertices.Clear();
            indices.Clear();
        }

        public void AddVert(UIVertex vertex) => vertices.Add(vertex);

        public void AddTriangle(int a, int b, int c)
        {
            indices.Add(a);
            indices.Add(b);
            indices.Add(c);
        }
    }

    /// <summary>
    /// Something drawn in a rect, and a target for pointer raycasts. SetAllDirty makes the player loop call
    /// OnPopulateMesh at the end of the frame; the mesh is kept, not drawn.
    /// </summary>
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;

        public RectTransform rectTransform => transform as RectTransform;

        public VertexHelper mesh { get; private set; }

        public virtual void SetAllDirty() => Player.MarkDirty(this);

        protected virtual void Awake() { }

        protected virtual void OnEnable() => SetAllDirty();

        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            var r = rectTransform.rect;
            var vert = UIVertex.simpleVert;
            vert.color = color;
            foreach (var corner in new[] { new Vector2(r.xMin, r.yMin), new Vector2(r.xMin, r.yMax), new Vector2(r.xMax, r.yMax), new Vector2(r.xMax, r.yMin) })
            {
                vert.position = corner;
                vh.AddVert(vert);
            }
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        internal void Rebuild()
        {
            var vh = new VertexHelper();
            OnPopulateMesh(vh);
            mesh = vh;
        }
    }

    public class MaskableGraphic : Graphic
    {
    }

    public class RawImage : MaskableGraphic
    {
        public Texture2D texture;
    }

    /// <summary>
    /// Clips pointer hits on itself and its children to its rect.
    /// </summary>
    public class RectMask2D : MonoBehaviour
    {
    }

    public class Outline : MonoBehaviour
    {
        public Color effectColor = new Color(0, 0, 0, 0.5f);
    }

    [Serializable]
    public struct ColorBlock
    {
        public float colorMultiplier;

        public static ColorBlock defaultColorBlock => new ColorBlock { colorMultiplier = 1f };
    }

    /// <summary>
    /// Takes the press so that it does not fall through to a parent, as Unity's selectables do.
    /// Buttons and toggles act on a left click only, when active and interactable.
    /// </summary>
    public class Selectable : MonoBehaviour, IPointerDownHandler
    {
        public bool interactable = true;
        public ColorBlock colors = ColorBlock.defaultColorBlock;

        public bool IsInteractable() => interactable;

        protected bool TakesClick(PointerEventData eventData) => eventData.button == PointerEventData.InputButton.Left && isActiveAndEnabled && IsInteractable();

        public virtual void OnPointerDown(PointerEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public UnityEvent onClick = new UnityEvent();

        public void OnPointerClick(PointerEventData eventData)
        {
            if (TakesClick(eventData))
            {
                onClick.Invoke();
            }
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [SerializeField]
        private bool m_IsOn;

        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();

        /// <summary>
        /// Setting a new value fires onValueChanged.
        /// </summary>
        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn != value)
                {
                    m_IsOn = value;
                    onValueChanged.Invoke(value);
                }
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (TakesClick(eventData))
            {
                isOn = !isOn;
            }
        }
    }

    public class Slider : Selectable
    {
        [SerializeField]
        private float m_Value;

        public UnityEvent<float> onValueChanged = new UnityEvent<float>();

        /// <summary>
        /// Kept within Unity's default range, 0 to 1.
        /// </summary>
        public float value
        {
            get => m_Value;
            set
            {
                var clamped = Mathf.Clamp(value, 0f, 1f);
                if (m_Value != clamped)
                {
                    m_Value = clamped;
                    onValueChanged.Invoke(clamped);
                }
            }
        }
    }

    /// <summary>
    /// Its own rect is the viewport; content is a direct child, kept covering the viewport (clamped movement).
    /// A left drag moves the content and raises onValueChanged with the normalized position.
    /// </summary>
    public class ScrollRect : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public RectTransform content;
        public UnityEvent<Vector2> onValueChanged = new UnityEvent<Vector2>();

        /// <summary>
        /// The stand-in has no inertia; the value is kept for the scripts that reset it.
        /// </summary>
        public Vector2 velocity;

        private Vector2 pointerStart;
        private Vector3 contentStart;
        private bool dragging;

        private RectTransform ViewRect => transform as RectTransform;

        public Vector2 normalizedPosition
        {
            get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
            set
            {
                var view = ViewRect.rect;
                var size = ContentSize;
                var left = view.xMin - value.x * Math.Max(0, size.x - view.width);
                var bottom = view.yMin - value.y * Math.Max(0, size.y - view.height);
                SetContentCorner(new Vector2(left, bottom));
            }
        }

        public float horizontalNormalizedPosition
        {
            get
            {
                var view = ViewRect.rect;
                var overflow = ContentSize.x - view.width;
                return overflow > 0 ? (view.xMin - ContentCorner.x) / overflow : 0;
            }
        }

        public float verticalNormalizedPosition
        {
            get
            {
                var view = ViewRect.rect;
                var overflow = ContentSize.y - view.height;
                return overflow > 0 ? (view.yMin - ContentCorner.y) / overflow : 0;
            }
        }

        private Vector2 ContentSize => Vector3.Scale(content.sizeDelta, content.localScale);

        private Vector2 ContentCorner => content.localPosition + Vector3.Scale(content.localScale, content.rect.min);

        private void SetContentCorner(Vector2 corner)
        {
            var view = ViewRect.rect;
            var size = ContentSize;
            corner.x = size.x > view.width ? Mathf.Clamp(corner.x, view.xMax - size.x, view.xMin) : view.xMin;
            corner.y = size.y > view.height ? Mathf.Clamp(corner.y, view.yMax - size.y, view.yMin) : view.yMax - size.y;
            var position = (Vector3)corner - Vector3.Scale(content.localScale, content.rect.min);
            if (position != content.localPosition)
            {
                content.localPosition = position;
                onValueChanged.Invoke(normalizedPosition);
            }
        }

        /// <summary>
        /// Keeps the content covering the view after anything changed its size or scale.
        /// </summary>
        protected virtual void LateUpdate()
        {
            if (content)
            {
                SetContentCorner(ContentCorner);
            }
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            dragging = RectTransformUtility.ScreenPointToLocalPointInRectangle(ViewRect, eventData.position, eventData.pressEventCamera, out pointerStart);
            contentStart = ContentCorner;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!dragging || eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(ViewRect, eventData.position, eventData.pressEventCamera, out var pointer))
            {
                SetContentCorner((Vector2)contentStart + (pointer - pointerStart));
            }
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                dragging = false;
            }
        }
    }

    /// <summary>
    /// Stacks its active children from the top of its rect, at the end of every frame.
    /// </summary>
    public class VerticalLayoutGroup : MonoBehaviour
    {
        public RectOffset padding = new RectOffset();
        public float spacing;

        internal void Layout()
        {
            var r = ((RectTransform)transform).rect;
            var top = r.yMax - padding.top;
            foreach (var child in transform.children)
            {
                if (!child.gameObject.activeSelf || child is not RectTransform c)
                {
                    continue;
                }

                c.localPosition = new Vector3(r.xMin + padding.left + c.sizeDelta.x * c.pivot.x, top - c.sizeDelta.y * (1 - c.pivot.y), 0);
                top -= c.sizeDelta.y + spacing;
            }
        }
    }

    /// <summary>
    /// Finds the graphics under a screen point among this object's children, topmost first.
    /// </summary>
    public class GraphicRaycaster : MonoBehaviour
    {
        public void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var hits = new List<GameObject>();
            Player.CollectHits(gameObject, eventData.position, hits);
            for (int i = hits.Count - 1; i >= 0; i--)
            {
                resultAppendList.Add(new RaycastResult { gameObject = hits[i] });
            }
        }
    }
}
