using System;
using System.Collections.Generic;

namespace Chaos.Pool
{
    /// <summary>
    /// Hands out reusable lists so short-lived work lists do not allocate every time.
    /// </summary>
    public static class ListPool
    {
        /// <summary>
        /// Freed lists, keyed by element type. Each value is a Stack of List of that type.
        /// </summary>
        private static readonly Dictionary<Type, object> pools = new Dictionary<Type, object>();

        /// <summary>
        /// Returns an empty list, reusing a freed one when there is one.
        /// </summary>
        public static List<T> Get<T>()
        {
            Stack<List<T>> pool = GetPool<T>();
            if (pool.Count > 0)
            {
                return pool.Pop();
            }
            return new List<T>();
        }

        /// <summary>
        /// Clears the list, keeps it for reuse and sets the reference to null. The list must not
        /// be used after this.
        /// </summary>
        public static void Free<T>(ref List<T> list)
        {
            list.Clear();
            GetPool<T>().Push(list);
            list = null;
        }

        private static Stack<List<T>> GetPool<T>()
        {
            object pool;
            if (!pools.TryGetValue(typeof(T), out pool))
            {
                pool = new Stack<List<T>>();
                pools[typeof(T)] = pool;
            }
            return (Stack<List<T>>)pool;
        }
    }
}
