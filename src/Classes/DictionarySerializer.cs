/*
 * Stores a dictionary as a flat XML list of key/value items and rebuilds it from that list,
 * because XmlSerializer cannot serialize Dictionary itself.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace MusicManager.Classes
{
    /// <summary>
    /// Writes a dictionary as XML and reads it back:
    /// &lt;Dictionary&gt;&lt;Item&gt;&lt;Key&gt;..&lt;/Key&gt;&lt;Value&gt;..&lt;/Value&gt;&lt;/Item&gt;...&lt;/Dictionary&gt;
    /// (both types must be public for the XmlSerializer).
    /// </summary>
    public class DictionarySerializer<TKey, TValue>
    {
        [XmlType(TypeName = "Item")]
        public class Item
        {
            /// <summary>
            /// Public fields, because XmlSerializer writes only public members.
            /// </summary>
            public TKey Key;
            public TValue Value;
        }

        /// <summary>
        /// Built per instance, with the root named Dictionary instead of the list's default name.
        /// </summary>
        private readonly XmlSerializer pSerializer = new XmlSerializer(typeof(List<Item>), new XmlRootAttribute("Dictionary"));

        internal void Serialize(Dictionary<TKey, TValue> dictionary, Stream stream)
        {
            List<Item> items = new List<Item>();
            foreach (KeyValuePair<TKey, TValue> pair in dictionary)
                items.Add(new Item { Key = pair.Key, Value = pair.Value });
            pSerializer.Serialize(stream, items);
        }

        internal Dictionary<TKey, TValue> Deserialize(Stream stream)
        {
            Dictionary<TKey, TValue> dictionary = new Dictionary<TKey, TValue>();
            foreach (Item item in (List<Item>)pSerializer.Deserialize(stream))
                dictionary[item.Key] = item.Value;
            return dictionary;
        }
    }
}
