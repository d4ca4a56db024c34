// Stand-in for Unity (UnityEngine.Object): names, the "destroyed equals null" rule, Instantiate and Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        private string objectName;
        internal bool destroyed;

        public virtual string name
        {
            get => objectName;
            set => objectName = value;
        }

        public static implicit operator bool(Object o) => o is not null && !o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            var aIsNull = a is null || a.destroyed;
            var bIsNull = b is null || b.destroyed;
            return aIsNull || bIsNull ? aIsNull && bIsNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        /// <summary>
        /// Equals compares references only, so a destroyed object is not Equals(null) here, while
        /// in Unity Equals follows the same destroyed-equals-null rule as ==.
        /// </summary>
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
        /// <summary>
        /// Gives the bare name, while Unity's ToString adds the type in parentheses after the name.
        /// </summary>
        public override string ToString() => name;

        public static T Instantiate<T>(T original) where T : Object => Cloner.Clone(original, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Cloner.Clone(original, parent);

        /// <summary>
        /// Destroys at the end of the current frame.
        /// </summary>
        public static void Destroy(Object obj) => Player.ScheduleDestroy(obj, 0f);
        public static void Destroy(Object obj, float t) => Player.ScheduleDestroy(obj, t);
    }

    /// <summary>
    /// Clones a hierarchy as Unity's Instantiate does: serialized fields (public or [SerializeField]) are copied,
    /// lists and arrays included; references into the cloned hierarchy point at the clones, others stay; other
    /// fields keep their initializers.
    /// </summary>
    internal static class Cloner
    {
        private static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        public static T Clone<T>(T original, Transform parent) where T : Object
        {
            // Anything other than a game object or component throws here, whereas Unity can also
            // instantiate other objects such as ScriptableObjects and materials.
            var source = original as GameObject ?? (original as Component)?.gameObject
                ?? throw new ArgumentException("Only game objects and components can be instantiated");
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component, Component)>();
            var root = CloneTree(source, map, pairs);
            root.name = source.name + "(Clone)";
            foreach (var (from, to) in pairs)
            {
                CopyFields(from, to, map);
            }

            root.transform.Attach(parent);
            if (root.activeInHierarchy)
            {
                Player.Activate(root);
            }

            return original is GameObject ? root as T : map[original] as T;
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var clone = new GameObject(source.name, false);
            clone.activeSelf = source.activeSelf;
            var from = (RectTransform)source.transform;
            var to = (RectTransform)clone.transform;
            // Only local position, scale, size delta and pivot are copied, so the clone does not
            // get the original's rotation or anchors; Unity's Instantiate copies the whole
            // transform.
            to.localPosition = from.localPosition;
            to.localScale = from.localScale;
            to.sizeDelta = from.sizeDelta;
            to.pivot = from.pivot;
            map[source] = clone;
            map[from] = to;

            foreach (var component in source.components)
            {
                if (component is Transform)
                {
                    continue;
                }

                var copy = (Component)Activator.CreateInstance(component.GetType(), true);
                copy.gameObject = clone;
                clone.components.Add(copy);
                map[component] = copy;
                pairs.Add((component, copy));
            }

            foreach (var child in source.transform.children)
            {
                var childClone = CloneTree(child.gameObject, map, pairs);
                childClone.transform.parentTransform = to;
                to.children.Add(childClone.transform);
            }

            return clone;
        }

        private static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (var field in SerializedFields(from.GetType()))
            {
                field.SetValue(to, CopyValue(field.GetValue(from), map));
            }
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object obj:
                    return map.TryGetValue(obj, out var clone) ? clone : obj;
                case string:
                case ValueType:
                    return value;
                case Array array:
                    var arrayCopy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++)
                    {
                        arrayCopy.SetValue(CopyValue(array.GetValue(i), map), i);
                    }
                    return arrayCopy;
                case IList list:
                    var listCopy = (IList)Activator.CreateInstance(list.GetType());
                    foreach (var item in list)
                    {
                        listCopy.Add(CopyValue(item, map));
                    }
                    return listCopy;
                default:
                    var copy = Activator.CreateInstance(value.GetType(), true);
                    CopyFields(value, copy, map);
                    return copy;
            }
        }

        private static FieldInfo[] SerializedFields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var cached))
            {
                return cached;
            }

            var fields = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsInitOnly || !IsSerializable(field.FieldType))
                    {
                        continue;
                    }

                    if (field.IsPublic || field.IsDefined(typeof(SerializeField), true))
                    {
                        fields.Add(field);
                    }
                }
            }

            return fieldCache[type] = fields.ToArray();
        }

        private static bool IsSerializable(Type type)
        {
            if (type.IsArray)
            {
                return IsSerializable(type.GetElementType());
            }

            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsSerializable(type.GetGenericArguments()[0]);
            }

            // A field declared as object passes this check and is copied, while Unity does not
            // serialize such a field and leaves it at its initializer in the clone.
            return type == typeof(object) || type == typeof(string) || type.IsValueType
                || typeof(Object).IsAssignableFrom(type)
                || (type.IsClass && type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(type));
        }
    }
}
