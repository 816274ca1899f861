// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): ResourceDictionary — own keys, then merged dictionaries (the last
// merged first), KeyNotFoundException for a missing key, implicit styles keyed by the target type's full name, and a
// notice to DynamicResource users whenever a key is (re)set.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Forms
{
    public class ResourceDictionary : IDictionary<string, object>
    {
        readonly Dictionary<string, object> inner = new Dictionary<string, object>();
        HookedCollection<ResourceDictionary> merged;

        public ICollection<ResourceDictionary> MergedDictionaries =>
            merged ??= new HookedCollection<ResourceDictionary>(d => { foreach (var key in d.AllKeys()) Element.OnResourceChanged(key); }, null);

        IEnumerable<string> AllKeys() =>
            inner.Keys.Concat(merged?.SelectMany(d => d.AllKeys()) ?? Enumerable.Empty<string>()).Distinct();

        public object this[string key]
        {
            get
            {
                if (TryGetValue(key, out var value))
                    return value;
                throw new KeyNotFoundException($"The resource '{key}' is not present in the dictionary.");
            }
            set
            {
                inner[key] = value;
                Element.OnResourceChanged(key);
            }
        }

        public bool TryGetValue(string key, out object value)
        {
            if (key != null && inner.TryGetValue(key, out value))
                return true;
            if (merged != null && key != null)
                for (int i = merged.Count - 1; i >= 0; i--)
                    if (merged[i].TryGetValue(key, out value))
                        return true;
            value = null;
            return false;
        }

        public void Add(string key, object value)
        {
            if (inner.ContainsKey(key))
                throw new ArgumentException($"A resource with the key '{key}' is already present in the ResourceDictionary.");
            inner.Add(key, value);
            Element.OnResourceChanged(key);
        }

        /// <summary>An implicit style: applied to the elements of its target type in this dictionary's scope.</summary>
        public void Add(Style style)
        {
            if (style == null)
                throw new ArgumentNullException(nameof(style));
            Add(style.TargetType.FullName, style);
        }

        public void Add(ResourceDictionary mergedResourceDictionary) => MergedDictionaries.Add(mergedResourceDictionary);

        public bool ContainsKey(string key) => inner.ContainsKey(key);
        public bool Remove(string key) => inner.Remove(key);
        public void Clear() => inner.Clear();
        public int Count => inner.Count;
        public ICollection<string> Keys => inner.Keys;
        public ICollection<object> Values => inner.Values;
        public bool IsReadOnly => false;

        void ICollection<KeyValuePair<string, object>>.Add(KeyValuePair<string, object> item) => Add(item.Key, item.Value);
        bool ICollection<KeyValuePair<string, object>>.Contains(KeyValuePair<string, object> item) => ((ICollection<KeyValuePair<string, object>>)inner).Contains(item);
        void ICollection<KeyValuePair<string, object>>.CopyTo(KeyValuePair<string, object>[] array, int arrayIndex) => ((ICollection<KeyValuePair<string, object>>)inner).CopyTo(array, arrayIndex);
        bool ICollection<KeyValuePair<string, object>>.Remove(KeyValuePair<string, object> item) => ((ICollection<KeyValuePair<string, object>>)inner).Remove(item);
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => inner.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
