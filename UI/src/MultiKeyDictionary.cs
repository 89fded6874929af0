/*
 * A two-level dictionary, where an outer key picks an inner dictionary that maps a second key to a
 * value.
 */
using System.Collections.Generic;


public class MultiKeyDictionary<T1, T2, T3> : Dictionary<T1, Dictionary<T2, T3>>
{
    public MultiKeyDictionary()
    {
    }

    /// <summary>
    /// Reading through this indexer creates and stores an empty inner dictionary for an unseen key,
    /// so it never returns null.
    /// </summary>
    public new Dictionary<T2, T3> this[T1 key]
    {
        get
        {
            if (!this.ContainsKey(key))
            {
                this.Add(key, new Dictionary<T2, T3>());
            }
            Dictionary<T2, T3> val;
            this.TryGetValue(key, out val);
            return val;
        }
    }

    /// <summary>
    /// Unlike the indexer, this check adds nothing for a missing outer key.
    /// </summary>
    public bool ContainsKey(T1 key1, T2 key2)
    {
        Dictionary<T2, T3> val;
        this.TryGetValue(key1, out val);

        if (val == null)
            return false;

        return val.ContainsKey(key2);
    }
}
