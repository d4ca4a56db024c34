namespace Chaos.Pool
{
    /// <summary>
    /// Implemented by pooled components that need to reset themselves when they go into or come
    /// out of an InstantiatePool.
    /// </summary>
    public interface IPoolable
    {
        /// <summary>
        /// True while the object sits in its pool.
        /// </summary>
        bool IsPooled { get; set; }

        /// <summary>
        /// Called as the object is returned to its pool, before it is deactivated.
        /// </summary>
        void OnEnterPool();

        /// <summary>
        /// Called as the object is taken out of its pool, before it is handed to the caller.
        /// </summary>
        void OnLeavePool();
    }
}
