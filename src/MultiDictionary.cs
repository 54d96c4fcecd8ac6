/*
 * Maps each key to a list of values, creating the list on its first Add.
 */
using System.Collections.Generic;

public class MultiDictionary<TKey, TValue>
{
    private Dictionary<TKey, List<TValue>> dict = new Dictionary<TKey, List<TValue>>();
    
    public List<TValue> this[TKey key]
    {
        get
        {
            // An unknown key yields a new empty list that is not stored, so adding to it does not
            // change the dictionary.
            if (dict.ContainsKey(key))
                return dict[key];
            else
                return new List<TValue>();
        }
        
    }
    
    public void Add(TKey key, TValue value)
    {
        if (!dict.ContainsKey(key))
            dict.Add(key, new List<TValue>());
        dict[key].Add(value);
    }

    /// <summary>
    /// Removes one occurrence of the value. A list left empty stays under its key.
    /// </summary>
    public bool Remove(TKey key, TValue value)
    {
        if (!dict.ContainsKey(key))
            return false;
        return dict[key].Remove(value);
    }

    public bool RemoveAllWithKey(TKey key)
    {
        return dict.Remove(key);
    }
}
