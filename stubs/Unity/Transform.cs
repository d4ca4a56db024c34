// Stand-in for Unity (UnityEngine.Transform, RectTransform, RectTransformUtility). No rotation: points go
// through each parent's localPosition and localScale. A rect transform's size is its sizeDelta, and its
// rect is (-pivot * size, size).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get => parentTransform;
            set => SetParent(value, true);
        }

        public Vector3 lossyScale => parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale);

        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition);
            set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            // Only position and scale are applied here, whereas Unity also applies each
            // transform's rotation.
            var p = localPosition + Vector3.Scale(localScale, point);
            return parentTransform == null ? p : parentTransform.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            var p = (parentTransform == null ? point : parentTransform.InverseTransformPoint(point)) - localPosition;
            return new Vector3(Divide(p.x, localScale.x), Divide(p.y, localScale.y), Divide(p.z, localScale.z));
        }

        private static float Divide(float a, float b) => b == 0 ? 0 : a / b;

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (ReferenceEquals(newParent, parentTransform))
            {
                return;
            }

            var wasActive = gameObject.activeInHierarchy;
            var worldPosition = position;
            var worldScale = lossyScale;
            Detach();
            Attach(newParent);
            if (worldPositionStays)
            {
                var parentScale = newParent == null ? Vector3.one : newParent.lossyScale;
                localPosition = newParent == null ? worldPosition : newParent.InverseTransformPoint(worldPosition);
                localScale = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y), Divide(worldScale.z, parentScale.z));
            }

            if (!wasActive && gameObject.activeInHierarchy)
            {
                Player.Activate(gameObject);
            }
            else if (wasActive && !gameObject.activeInHierarchy)
            {
                Player.Deactivate(gameObject);
            }
        }

        internal void Detach()
        {
            if (parentTransform != null)
            {
                parentTransform.children.Remove(this);
            }
            else
            {
                Player.roots.Remove(gameObject);
            }

            parentTransform = null;
        }

        internal void Attach(Transform newParent)
        {
            parentTransform = newParent;
            if (newParent != null)
            {
                newParent.children.Add(this);
            }
            else
            {
                Player.roots.Add(gameObject);
            }
        }

        private List<Transform> Siblings => parentTransform != null ? parentTransform.children : null;

        public void SetAsLastSibling()
        {
            if (Siblings != null)
            {
                Siblings.Remove(this);
                Siblings.Add(this);
            }
            else
            {
                Player.roots.Remove(gameObject);
                Player.roots.Add(gameObject);
            }
        }

        public void SetAsFirstSibling()
        {
            if (Siblings != null)
            {
                Siblings.Remove(this);
                Siblings.Insert(0, this);
            }
            else
            {
                Player.roots.Remove(gameObject);
                Player.roots.Insert(0, gameObject);
            }
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        public Vector2 pivot = new Vector2(0.5f, 0.5f);

        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
    }

    public class Camera : Behaviour
    {
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// False when the rect is scaled to nothing, so no point maps into it.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            var scale = rect.lossyScale;
            if (scale.x == 0 || scale.y == 0)
            {
                localPoint = Vector2.zero;
                return false;
            }

            // The camera argument is ignored and the screen point is read as a world point. Unity
            // instead casts a ray through the camera when one is given, and returns false when
            // that ray misses the rect's plane.
            localPoint = rect.InverseTransformPoint(screenPoint);
            return true;
        }
    }
}
