// A stand-in for the Composite UI Application Block's managed object collections, used here
// because the original library cannot be had; written from the calls in modules 006-009.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Practices.CompositeUI.Collections
{
    /// <summary>Objects of a work item by id. Adding builds the object up in the work item;
    /// lookups by id that miss here go on to the parent work item, up to the root.</summary>
    public class ManagedObjectCollection<T> : IEnumerable<T>
    {
        private readonly WorkItem _owner;
        private readonly Func<WorkItem, ManagedObjectCollection<T>> _sameInParent;
        private readonly Dictionary<string, T> _items = new Dictionary<string, T>();

        internal ManagedObjectCollection(WorkItem owner, Func<WorkItem, ManagedObjectCollection<T>> sameInParent)
        {
            _owner = owner;
            _sameInParent = sameInParent;
        }

        public int Count { get { lock (_items) return _items.Count; } }

        public T this[string id] => Get(id);

        /// <summary>The item with this id here or in a parent; default when none.</summary>
        public T Get(string id)
        {
            lock (_items)
                if (_items.TryGetValue(id, out var item)) return item;
            return _owner.Parent == null ? default : _sameInParent(_owner.Parent).Get(id);
        }

        /// <summary>The item with this id if it is a TT; else null/default.</summary>
        public TT Get<TT>(string id) => Get(id) is TT item ? item : default;

        /// <summary>Builds a TT in the work item (constructor and property injection, events)
        /// and adds it under the id, a new Guid when none; a used id throws ArgumentException.</summary>
        public TT AddNew<TT>(string id = null) where TT : T => (TT)AddNew(typeof(TT), id);

        internal object AddNew(Type type, string id)
        {
            id = id ?? Guid.NewGuid().ToString();
            lock (_items)
                if (_items.ContainsKey(id)) throw new ArgumentException("An item with id '" + id + "' already exists.", nameof(id));
            var item = (T)_owner.Create(type);
            Add(item, id);
            return item;
        }

        /// <summary>Adds an existing object and builds it up (see WorkItem.BuildUp).</summary>
        public void Add(T item, string id = null)
        {
            id = id ?? Guid.NewGuid().ToString();
            lock (_items)
            {
                if (_items.ContainsKey(id)) throw new ArgumentException("An item with id '" + id + "' already exists.", nameof(id));
                _items.Add(id, item);
            }
            _owner.BuildUp(item);
        }

        /// <summary>Removes the object and its event publications and subscriptions.</summary>
        public void Remove(T item)
        {
            lock (_items)
            {
                var key = _items.FirstOrDefault(kv => ReferenceEquals(kv.Value, item)).Key;
                if (key == null) return;
                _items.Remove(key);
            }
            _owner.Broker.UnregisterObject(item);
        }

        public IEnumerator<T> GetEnumerator()
        {
            List<T> copy;
            lock (_items) copy = _items.Values.ToList();
            return copy.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
