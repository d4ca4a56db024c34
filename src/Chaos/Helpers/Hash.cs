using System.Collections.Generic;

namespace Chaos.Helpers
{
    /// <summary>
    /// Keyed table used for every profile group of the stored data. It is a plain dictionary, so
    /// Newtonsoft.Json reads and writes it as a JSON object.
    /// </summary>
    public class Hash<TKey, TValue> : Dictionary<TKey, TValue>
    {
    }
}
