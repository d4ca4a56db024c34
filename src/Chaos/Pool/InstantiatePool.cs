using System;
using System.Collections.Generic;
using UnityEngine;

namespace Chaos.Pool
{
    /// <summary>
    /// Pools of inactive clones of a template object, one pool per component type. Pools are
    /// keyed by the type argument, so an object must be freed as the same type it was taken as.
    /// </summary>
    public static class InstantiatePool
    {
        private static readonly Dictionary<Type, GameObject> templates = new Dictionary<Type, GameObject>();
        private static readonly Dictionary<Type, Stack<Component>> pools = new Dictionary<Type, Stack<Component>>();

        /// <summary>
        /// Fills the pool for T with count inactive clones of the template, parented beside it.
        /// Calling this again for the same T replaces the old pool and its template.
        /// </summary>
        public static void CreateCollection<T>(GameObject template, int count) where T : Component
        {
            if (template == null)
            {
                throw new ArgumentNullException(nameof(template));
            }

            Stack<Component> pool = new Stack<Component>(Math.Max(count, 0));
            templates[typeof(T)] = template;
            pools[typeof(T)] = pool;

            for (int i = 0; i < count; i++)
            {
                T obj = CreateInstance<T>(template);
                IPoolable poolable = obj as IPoolable;
                if (poolable != null)
                {
                    poolable.IsPooled = true;
                }
                pool.Push(obj);
            }
        }

        /// <summary>
        /// Takes an object out of the pool for T, cloning another from the template when the pool
        /// is empty. The object is left inactive; the caller activates it.
        /// </summary>
        public static T Get<T>() where T : Component
        {
            T obj = null;

            Stack<Component> pool;
            if (pools.TryGetValue(typeof(T), out pool))
            {
                // Objects destroyed while pooled (e.g. by a scene change) are skipped.
                while (obj == null && pool.Count > 0)
                {
                    obj = pool.Pop() as T;
                }
            }

            if (obj == null)
            {
                GameObject template;
                if (!templates.TryGetValue(typeof(T), out template) || template == null)
                {
                    throw new InvalidOperationException($"No pool template for {typeof(T).Name}; call CreateCollection first.");
                }
                obj = CreateInstance<T>(template);
            }

            IPoolable poolable = obj as IPoolable;
            if (poolable != null)
            {
                poolable.IsPooled = false;
                poolable.OnLeavePool();
            }

            return obj;
        }

        /// <summary>
        /// Deactivates the object, returns it to the pool for T and sets the reference to null.
        /// Freeing an object that is already pooled only clears the reference.
        /// </summary>
        public static void Free<T>(ref T obj) where T : Component
        {
            if (obj == null)
            {
                obj = null;
                return;
            }

            IPoolable poolable = obj as IPoolable;
            if (poolable != null)
            {
                if (poolable.IsPooled)
                {
                    obj = null;
                    return;
                }
                poolable.OnEnterPool();
                poolable.IsPooled = true;
            }

            obj.gameObject.SetActive(false);

            Stack<Component> pool;
            if (!pools.TryGetValue(typeof(T), out pool))
            {
                pool = new Stack<Component>();
                pools[typeof(T)] = pool;
            }
            pool.Push(obj);

            obj = null;
        }

        private static T CreateInstance<T>(GameObject template) where T : Component
        {
            GameObject clone = UnityEngine.Object.Instantiate(template, template.transform.parent);
            clone.SetActive(false);

            T obj = clone.GetComponent<T>();
            if (obj == null)
            {
                throw new InvalidOperationException($"The pool template for {typeof(T).Name} has no {typeof(T).Name} component.");
            }
            return obj;
        }
    }
}
