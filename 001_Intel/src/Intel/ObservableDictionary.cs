/*
 * A dictionary that tells bound views when entries are added, replaced, removed or cleared.
 * Entries keep the order in which they were first added.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Intel.Deployment.Bootstrapper
{
    /// <summary>
    /// _Items holds the values and _Order holds the keys in first-add order. Every change updates
    /// both, so enumeration, Keys and Values follow _Order.
    /// </summary>
    public class ObservableDictionary<TKey, TValue> : IDictionary<TKey, TValue>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        private readonly Dictionary<TKey, TValue> _Items = new Dictionary<TKey, TValue>();
        private readonly List<TKey> _Order = new List<TKey>();

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        public TValue this[TKey key]
        {
            get { return _Items[key]; }
            set
            {
                TValue old;
                // Setting an existing key replaces the value in place and keeps its position,
                // raising Replace with that position; a new key goes through Add and lands at the
                // end.
                if (_Items.TryGetValue(key, out old))
                {
                    _Items[key] = value;
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace,
                        new KeyValuePair<TKey, TValue>(key, value), new KeyValuePair<TKey, TValue>(key, old), _Order.IndexOf(key)));
                }
                else
                {
                    Add(key, value);
                }
            }
        }

        /// <summary>
        /// Keys and Values return new lists, so changing those lists leaves the dictionary as it
        /// is.
        /// </summary>
        public ICollection<TKey> Keys { get { return _Order.ToList(); } }

        public ICollection<TValue> Values { get { return _Order.Select(key => _Items[key]).ToList(); } }

        public int Count { get { return _Items.Count; } }

        public bool IsReadOnly { get { return false; } }

        public void Add(TKey key, TValue value)
        {
            // Dictionary.Add throws on a duplicate key before _Order is touched, so the two stay
            // in step and no event is raised.
            _Items.Add(key, value);
            _Order.Add(key);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add,
                new KeyValuePair<TKey, TValue>(key, value), _Order.Count - 1));
        }

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            Add(item.Key, item.Value);
        }

        public bool Remove(TKey key)
        {
            TValue value;
            if (!_Items.TryGetValue(key, out value))
            {
                return false;
            }
            // The index is taken before removal so that the Remove event reports where the entry
            // was.
            int index = _Order.IndexOf(key);
            _Items.Remove(key);
            _Order.RemoveAt(index);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove,
                new KeyValuePair<TKey, TValue>(key, value), index));
            return true;
        }

        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            // Removes only when both key and value match, comparing the value with the default
            // equality comparer.
            return Contains(item) && Remove(item.Key);
        }

        public void Clear()
        {
            _Items.Clear();
            _Order.Clear();
            // Reset carries no items, so listeners must reread the whole collection.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public bool ContainsKey(TKey key)
        {
            return _Items.ContainsKey(key);
        }

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            return ((ICollection<KeyValuePair<TKey, TValue>>)_Items).Contains(item);
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            return _Items.TryGetValue(key, out value);
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            // Copies in insertion order, through the enumerator.
            this.ToList().CopyTo(array, arrayIndex);
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return _Order.Select(key => new KeyValuePair<TKey, TValue>(key, _Items[key])).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// After every change the Count and indexer ("Item[]") properties are also announced, so
        /// bindings on either refresh, even when a Replace leaves Count unchanged.
        /// </summary>
        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            CollectionChanged?.Invoke(this, e);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Count"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
        }
    }
}
