using UnityEngine;

namespace Chaos.UI
{
    /// <summary>
    /// Base for components that exist once in the scene and are reached through Instance.
    /// Subclasses that override Awake must call base.Awake().
    /// </summary>
    public class Singleton<T> : MonoBehaviour where T : Singleton<T>
    {
        /// <summary>
        /// The last instance to run Awake.
        /// </summary>
        public static T Instance { get; private set; }

        protected virtual void Awake()
        {
            Instance = (T)this;
        }
    }
}
