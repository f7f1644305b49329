using System.Collections.Generic;

namespace BxLibCore
{
    /// <summary>
    /// An ordered list of valid values, each a key with its description.
    /// </summary>
    public class BxValidValues : List<KeyValuePair<string, string>>
    {
        public void Add(string key, string description)
        {
            Add(new KeyValuePair<string, string>(key, description));
        }

        public string GetKey(int index)
        {
            return this[index].Key;
        }
    }
}
