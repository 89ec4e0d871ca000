/*
 * Serves as the base for dictionaries of node wrappers keyed by string, backed by a private
 * Dictionary that subclasses reach as Nodes. Reads, lookups and enumeration go straight to that
 * dictionary. Add and Remove by key are left abstract, and the other mutating members, including
 * the indexer setter, Clear and the pair overloads, funnel into them. Pair operations expect the
 * key to equal the node's Name. Two nested enumerators present a dictionary of weak references as
 * pairs of live nodes.
 */
namespace Ixvevio.GevServer
{
    using System.Collections;
    using System.Collections.Generic;
    using System;
    //I did not find a clean way to have a member constructor in a derived generic class yet.
    //Therefor no overloaded constructors in this class could be implemented, and the constructor
    //constructing from a NodeHandle simply cannot be implemented.
    public abstract class NodeDictionaryBase<_NODE> : IDictionary<string, _NODE>, IDisposable where _NODE : INode
    {
        private bool _disposed;
        protected Dictionary<string, _NODE> Nodes
        {
            get
            {
                return _nodes;
            }
        }
        private Dictionary<string, _NODE> _nodes = new Dictionary<string, _NODE>();

        #region IDisposable Members
        protected NodeDictionaryBase()
        {
        }

        ~NodeDictionaryBase()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        public bool Disposed
        {
            get
            {
                return _disposed;
            }
            private set
            {
                _disposed = value;
            }
        }

        /// <summary>
        /// Disposing only empties the managed dictionary; the nodes themselves are not disposed
        /// here, and finalization merely sets the flag.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!Disposed)
            {
                if (disposing)
                {
                    Nodes.Clear();
                }

                Disposed = true;
            }
        }
        #endregion

        public bool ContainsKey(string key)
        {
            return Nodes.ContainsKey(key);
        }

        public abstract void Add(string key, _NODE value);

        public abstract bool Remove(string key);

        public virtual _NODE Get(string key)
        {
            // A missing key throws KeyNotFoundException from the Dictionary indexer; TryGetValue
            // is the route that does not throw.
            return Nodes[key];
        }

        public _TNODE Get<_TNODE>(string key) where _TNODE : INode
        {
            // The cast goes through object so any _TNODE can be requested; asking for a type the
            // stored node does not have throws InvalidCastException.
            return (_TNODE)(object)Get(key);
        }

        public ICollection<string> Keys
        {
            get
            {
                return Nodes.Keys;
            }
        }

        public bool TryGetValue(string key, out _NODE value)
        {
            return Nodes.TryGetValue(key, out value);
        }

        public ICollection<_NODE> Values
        {
            get
            {
                return Nodes.Values;
            }
        }

        public _NODE this[string key]
        {
            get
            {
                return Get(key);
            }
            set
            {
                // Assigning through the indexer calls the abstract Add, so whether an existing key
                // is replaced or rejected is up to the subclass.
                Add(key, value);
            }
        }

        #region ICollection<KeyValuePair<string,_NODE>> Members
        public void Add(KeyValuePair<string, _NODE> item)
        {
            Add(item.Key, item.Value);
        }

        /// <summary>
        /// Each key goes to the subclass Remove while the key collection is being walked; the
        /// subclasses' Remove only takes entries out of Nodes, which leaves the Dictionary
        /// enumerator valid.
        /// </summary>
        public void Clear()
        {
            foreach (var key in Keys)
            {
                Remove(key);
            }
        }

        public bool Contains(KeyValuePair<string, _NODE> item)
        {
            // Only the key and the node's Name are compared, not the stored node itself. A pair
            // whose Name differs from its key is never contained. For example, key "Gain" with a
            // node named "Gain" counts as contained whenever key "Gain" is present, even if a
            // different node is stored there.
            if (item.Key != item.Value.Name)
            {
                return false;
            }
            return ContainsKey(item.Key);
        }

        public void CopyTo(KeyValuePair<string, _NODE>[] array, int arrayIndex)
        {
            throw new NotSupportedException("The operation is not supported.");
        }

        public int Count
        {
            get
            {
                return Nodes.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                // Always writable as far as the interface goes; subclasses decide in Add and
                // Remove whether a change is accepted.
                return false;
            }
        }

        public bool Remove(KeyValuePair<string, _NODE> item)
        {
            if (item.Key != item.Value.Name)
            {
                // Unlike Contains, a mismatched pair is treated as a caller error and throws
                // instead of returning false.
                throw new ArgumentException("Key and Value.Name must be equal.", "item");
            }
            return Remove(item.Key);
        }
        #endregion

        #region IEnumerable<KeyValuePair<string,_NODE>> Members
        public IEnumerator<KeyValuePair<string, _NODE>> GetEnumerator()
        {
            return Nodes.GetEnumerator();
        }
        #endregion

        #region IEnumerable Members
        IEnumerator IEnumerable.GetEnumerator()
        {
            return Nodes.GetEnumerator();
        }
        #endregion

        // in case GevServer global _Nodes dictionary is implemented with WeakReferences for Values, we don't need an extra iteratior to be able to manage these.
        // But it would make the dictionaroies easier to handle if it's already in this version. 
        private class Enumerator : IEnumerator
        {
            private IEnumerator _enumerator;
            public Enumerator(Dictionary<string, WeakReference> dict)
            {
                _enumerator = dict.GetEnumerator();
            }

            #region IEnumerator Members
            public object Current
            {
                get
                {
                    var val = (KeyValuePair<string, WeakReference>)_enumerator.Current;
                    // A collected target means the node is gone, which is reported as
                    // ObjectDisposedException rather than as a pair with a null value.
                    Node node = val.Value.Target as Node;
                    if (node == null)
                    {
                        throw new System.ObjectDisposedException("Node");
                    }
                    // The pair is boxed as KeyValuePair<string, Node>, not as the generic node
                    // type.
                    return new KeyValuePair<string, Node>(val.Key, node);
                }
            }

            public bool MoveNext()
            {
                return _enumerator.MoveNext();
            }

            public void Reset()
            {
                // Reset is forwarded to the dictionary enumerator, which starts over before the
                // first entry.
                _enumerator.Reset();
            }
            #endregion
        }

        private class TypedEnumerator : IEnumerator<KeyValuePair<string, _NODE>>
        {
            IEnumerator<KeyValuePair<string, WeakReference>> _enumerator;
            public TypedEnumerator(Dictionary<string, WeakReference> dict)
            {
                _enumerator = dict.GetEnumerator();
            }
            #region IEnumerator<KeyValuePair<string,_NODE>> Members

            KeyValuePair<string, _NODE> IEnumerator<KeyValuePair<string, _NODE>>.Current
            {
                get
                {
                    var val = _enumerator.Current;
                    object node = val.Value.Target;
                    if (node == null)
                    {
                        throw new ObjectDisposedException("Node");
                    }
                    // The target is cast to _NODE, so a weak reference to an object of another
                    // type throws InvalidCastException here.
                    return new KeyValuePair<string, _NODE>(val.Key, (_NODE)node);
                }
            }

            #endregion

            #region IEnumerator Members

            object System.Collections.IEnumerator.Current
            {
                get
                {
                    var val = _enumerator.Current;
                    object node = val.Value.Target;
                    if (node == null)
                    {
                        throw new ObjectDisposedException("Node");
                    }
                    // The non-generic Current repeats the generic one and boxes the same pair.
                    return new KeyValuePair<string, _NODE>(val.Key, (_NODE)node);
                }
            }

            public bool MoveNext()
            {
                return _enumerator.MoveNext();
            }

            public void Reset()
            {
                _enumerator.Reset();
            }

            #endregion

            #region IDisposable Members

            public void Dispose()
            {
                // Disposing this enumerator disposes the underlying Dictionary enumerator.
                _enumerator.Dispose();
            }
            #endregion
        }
    }
}
