using System;
using System.Collections.Generic;
using UnityEngine;

namespace Chaos.Pool
{
    /// <summary>
    /// Pools of inactive clones of a template, one pool per component type. Objects handed out are
    /// not activated; callers activate them.
    /// </summary>
    public static class InstantiatePool
    {
        private static readonly Dictionary<Type, GameObject> templates = new Dictionary<Type, GameObject>();
        private static readonly Dictionary<Type, Stack<Component>> pools = new Dictionary<Type, Stack<Component>>();

        /// <summary>
        /// Fills the pool for T with count inactive clones of the template. A second call for the
        /// same T (a new scene) replaces the old pool and its template.
        /// </summary>
        public static void CreateCollection<T>(GameObject template, int count) where T : Component
        {
            templates[typeof(T)] = template;
            pools[typeof(T)] = new Stack<Component>();
            for (int i = 0; i < count; i++)
            {
                T obj = CreateInstance<T>(template);
                if (obj is IPoolable poolable)
                {
                    poolable.IsPooled = true;
                }
                pools[typeof(T)].Push(obj);
            }
        }

        /// <summary>
        /// Takes one out of the pool, cloning another from the template when the pool is empty.
        /// </summary>
        public static T Get<T>() where T : Component
        {
            T obj = pools[typeof(T)].Count > 0 ? (T)pools[typeof(T)].Pop() : CreateInstance<T>(templates[typeof(T)]);
            if (obj is IPoolable poolable)
            {
                poolable.IsPooled = false;
                poolable.OnLeavePool();
            }
            return obj;
        }

        /// <summary>
        /// Deactivates the object, puts it back in T's pool and nulls the reference.
        /// </summary>
        public static void Free<T>(ref T obj) where T : Component
        {
            if (obj is IPoolable poolable)
            {
                poolable.OnEnterPool();
                poolable.IsPooled = true;
            }

            obj.gameObject.SetActive(false);
            if (!pools.TryGetValue(typeof(T), out var pool))
            {
                pools[typeof(T)] = pool = new Stack<Component>();
            }
            pool.Push(obj);
            obj = null;
        }

        private static T CreateInstance<T>(GameObject template) where T : Component
        {
            GameObject clone = UnityEngine.Object.Instantiate(template, template.transform.parent);
            clone.SetActive(false);
            return clone.GetComponent<T>();
        }
    }
}
