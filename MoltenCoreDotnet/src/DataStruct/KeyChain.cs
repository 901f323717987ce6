/*
 * Stores values in a tree addressed by paths of object keys and counts how many paths hold each
 * value. KeyChain owns the root Node and a count map. Each public method walks the Nodes through
 * Get, GetExactly, Set, Delete or DeleteChildren, then adjusts the counts to match what the tree
 * now holds. Lookups stop at the deepest node the path reaches and report how many keys matched.
 * KeyChain<T> wraps the untyped chain and casts values to T.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;


namespace MoltenCoreDotnet.DataStruct
{
    public class KeyChain
    {
        private Node root;
        /// <summary>
        /// Maps each distinct stored value to the number of paths holding it; an entry goes away at
        /// zero, so Length and Values see only values still held.
        /// </summary>
        private Dictionary<object, int> valueRefSet;

        public KeyChain()
        {
            this.root = new Node();
            this.valueRefSet = new Dictionary<object, int>();
        }

        /// <summary>
        /// For a partly present path this returns the deepest matched node's value rather than
        /// null: with a stored at ["x"], Get(out d, "x", "y") gives a and d = 1.
        /// </summary>
        public object Get(out int effectiveKeyDepth, params object[] keys)
        {
            return root.Get(out effectiveKeyDepth, 0, keys).Value;
        }

        /// <summary>
        /// Gathers the non-null values of the deepest reached node and of every node below it; a
        /// value held at several paths appears once.
        /// </summary>
        public ISet<object> GetPrefixValues(params object[] keys)
        {
            var innerNode = root.Get(out int _, 0, keys);
            var nodeCollector = new HashSet<object>();
            innerNode.Visit(delegate (Node visitingNode) {
                if (null == visitingNode.Value) {
                    return;
                }
                nodeCollector.Add(visitingNode.Value);
            });
            return nodeCollector;
        }

        /// <summary>
        /// Null unless every key matches; the keys are copied into a new set.
        /// </summary>
        public ISet<object> GetDirectChildrenKeys(params object[] keys)
        {
            var node = root.GetExactly(out int _, keys);
            if (null == node) {
                return null;
            }
            return new HashSet<object>(node.GetDirectChildrenKeys());
        }

        /// <summary>
        /// Child nodes that only lead to deeper values have a null Value, so the list can hold
        /// nulls.
        /// </summary>
        public IList<object> GetDirectChildrenValues(params object[] keys)
        {
            var node = root.GetExactly(out int _, keys);
            if (null == node) {
                return null;
            }
            var collection = new List<object>();
            foreach (var child in node.GetDirectChildrenValues()) {
                collection.Add(child.Value);
            }
            return collection;
        }

        public IDictionary<object, object> GetDirectChildrenMap(params object[] keys)
        {
            var node = root.GetExactly(out int _, keys);
            if (null == node) {
                return null;
            }
            var map = new Dictionary<object, object>();
            foreach (var kv in node.GetDirectChildrenMap()) {
                map[kv.Key] = kv.Value.Value;
            }
            return map;
        }

        /// <summary>
        /// Returns the new reference count of value. Re-setting the same instance at the same path
        /// leaves its count as it is.
        /// </summary>
        public int Set(object value, params object[] keys)
        {
            // Refused because a null Value marks an empty node throughout the tree.
            if (null == value) {
                throw new ArgumentNullException("value");
            }
            bool dirty = this.root.Set(out object oldValue, value: value, keys: keys);
            // Set(a, "x") then Set(a, "y") returns 2; a following Set(b, "x") raises b to 1 and,
            // being dirty, lowers a to 1.
            if (oldValue != value) {
                this.IncrRef(value);
            }
            if (dirty) {
                this.DecrRef(oldValue);
            }
            return this.valueRefSet[value];
        }

        public object Delete(out int effectiveKeyDepth, params object[] keys)
        {
            // delete will change length of the path, so we need to take the copy of value first.
            var originalValue = this.root.Get(out int _, 0, keys).Value;
            // effectiveKeyDepth tells how many keys matched; if it is below keys.Length, the value
            // removed and counted down is the matched prefix's.
            this.root.Delete(out effectiveKeyDepth, 0, keys);
            if (null == originalValue) {
                return null;
            }
            // Set counted every non-null value in the tree, so the entry exists; a count of 1
            // drops the value from Length and Values.
            int count = this.valueRefSet[originalValue];
            if (1 == count) {
                this.valueRefSet.Remove(originalValue);
            } else {
                this.valueRefSet[originalValue] = count - 1;
            }
            return originalValue;
        }

        /// <summary>
        /// Empties the subtree of the deepest node the keys reach, including that node's own value,
        /// and lowers the count once per node that held a value; with no keys the whole tree is
        /// emptied.
        /// </summary>
        public void DeletePrefix(params object[] keys)
        {
            this.root.DeleteChildren(delegate (Node deletingNode) {
                var originalValue = deletingNode.Value;
                if (null == originalValue) {
                    return;
                }
                int count = this.valueRefSet[originalValue];
                if (1 == count) {
                    this.valueRefSet.Remove(originalValue);
                    return;
                }
                this.valueRefSet[originalValue] = count - 1;
            }, keys);
        }

        public int Count(object value)
        {
            int count;
            valueRefSet.TryGetValue(value, out count);
            return count;
        }

        /// <summary>
        /// False when the walk stops short, or when it ends on a node that only leads to deeper
        /// values.
        /// </summary>
        public bool Contains(params object[] keys)
        {
            var innerNode = root.Get(out int innerNodeKeyDepth, 0, keys);
            return keys.Length == innerNodeKeyDepth && innerNode.Value != null;
        }

        /// <summary>
        /// Counts distinct values, not paths: one value at two paths gives Length 1 and Count 2.
        /// </summary>
        public int Length()
        {
            return this.valueRefSet.Count;
        }

        public ReadOnlyCollection<object> Values()
        {
            return this.valueRefSet.Keys.ToList().AsReadOnly();
        }

        /// <summary>
        /// The tree and the counts are replaced wholesale, so no per-value decrement runs.
        /// </summary>
        public void Clear()
        {
            root.Delete(out int _, 0);
            root = new Node();
            valueRefSet = new Dictionary<object, int>();
        }

        /// <summary>
        /// Values with no count entry are ignored.
        /// </summary>
        private void DecrRef(object value)
        {
            int count;
            if (! this.valueRefSet.TryGetValue(value, out count)) {
                return;
            }
            count -= 1;
            if (count == 0) {
                this.valueRefSet.Remove(value);
                return;
            }
            this.valueRefSet[value] = count;
        }

        private void IncrRef(object value)
        {
            int count;
            if (this.valueRefSet.TryGetValue(value, out count)) {
                count += 1;
            } else {
                count = 1;
            }
            this.valueRefSet[value] = count;
        }
    }

    /// <summary>
    /// A tree node holds an optional Value and a map from the next path key to the child node; a
    /// null Value means nothing is stored here.
    /// </summary>
    internal class Node
    {
        internal delegate void NodeVisitor(Node node);

        public object Value
        {
            get;
            private set;
        }
        private Dictionary<object, Node> innerMap;

        internal Node()
        {
            innerMap = new Dictionary<object, Node>();
        }

        /// <summary>
        /// Consumes one key per call, passing the rest on via Range(1). It returns the deepest node
        /// reached and the number of keys used: with nodes x→y and keys x, y, z, it returns y with
        /// depth 2.
        /// </summary>
        internal Node Get(out int finalKeyDepth, int currentKeyDepth, params object[] keys)
        {
            if (keys.Length == 0) {
                finalKeyDepth = currentKeyDepth;
                return this;
            }
            Node n;
            if (! innerMap.TryGetValue(keys[0], out n) || null == n) {
                finalKeyDepth = currentKeyDepth;
                return this;
            }
            return n.Get(out finalKeyDepth, currentKeyDepth + 1, keys.Range(1));
        }

        internal Node GetExactly(out int finalKeyDepth, params object[] keys)
        {
            var n = this.Get(out finalKeyDepth, 0, keys);
            if (keys.Length != finalKeyDepth) {
                return null;
            }
            return n;
        }

        /// <summary>
        /// Missing nodes along the path are created, so the path always exists afterwards.
        /// </summary>
        internal bool Set(out object oldValue, object value, params object[] keys)
        {
            if (keys.Length == 0) {
                return this.DoSet(out oldValue, value);
            }
            Node n;
            if (! this.innerMap.TryGetValue(keys[0], out n) || null == n) {
                n = new Node();
                this.innerMap[keys[0]] = n;
            }
            return n.Set(out oldValue, value, keys.Range(1));
        }

        /// <summary>
        /// Recurses like Get; on the way back up, deleting the only value on a long path prunes
        /// each emptied node below the root.
        /// </summary>
        internal void Delete(out int finalKeyDepth, int currentKeyDepth, params object[] keys)
        {
            if (keys.Length == 0) {
                finalKeyDepth = currentKeyDepth;
                this.DoDeleteValue();
                return;
            }
            Node n;
            if (! this.innerMap.TryGetValue(keys[0], out n) || null == n) {
                finalKeyDepth = currentKeyDepth;
                // The deepest matched node's value is deleted, as KeyChain.Delete counts it.
                this.DoDeleteValue();
                return;
            }
            n.Delete(out finalKeyDepth, currentKeyDepth+1, keys.Range(1));
            // A child is pruned only when it has neither children nor a value.
            this.DeleteChildIfEmpty(n, keys[0]);
        }

        /// <summary>
        /// These hand out the live child map and its views; KeyChain copies them before returning
        /// them.
        /// </summary>
        internal IEnumerable<object> GetDirectChildrenKeys()
        {
            return this.innerMap.Keys;
        }

        internal IEnumerable<Node> GetDirectChildrenValues()
        {
            return this.innerMap.Values;
        }

        internal IDictionary<object, Node> GetDirectChildrenMap()
        {
            return this.innerMap;
        }

        /// <summary>
        /// Walks like Get to the deepest reached node, clears its subtree, then prunes emptied
        /// nodes on the way back up.
        /// </summary>
        internal void DeleteChildren(NodeVisitor visitor, params object[] keys)
        {
            if (keys.Length == 0) {
                this.DoClearChildren(visitor);
                return;
            }
            Node child;
            if (! this.innerMap.TryGetValue(keys[0], out child) || null == child) {
                this.DoClearChildren(visitor);
                return;
            }
            child.DeleteChildren(visitor, keys.Range(1));
            this.DeleteChildIfEmpty(child, keys[0]);
        }

        internal void Visit(NodeVisitor visitor)
        {
            visitor(this);
            foreach (var kv in this.innerMap) {
                kv.Value.Visit(visitor);
            }
        }

        /// <summary>
        /// dirty is true only when a non-null value is replaced by a different instance.
        /// </summary>
        private bool DoSet(out object oldValue, object value)
        {
            oldValue = this.Value;
            bool dirty = null != this.Value && !(value == this.Value);
            this.Value = value;
            return dirty;
        }

        private void DoDeleteValue()
        {
            this.Value = null;
        }

        private void DeleteChildIfEmpty(Node childNode, object keyOfChildNode)
        {
            if (childNode.innerMap.Count == 0 && null == childNode.Value) {
                this.innerMap.Remove(keyOfChildNode);
            }
        }

        /// <summary>
        /// visitor runs before Value is nulled so that it can still read it. The child map is
        /// replaced only after the loop, since a Dictionary cannot change while it is being
        /// enumerated.
        /// </summary>
        private void DoClearChildren(NodeVisitor visitor)
        {
            visitor(this);
            this.Value = null;
            foreach (var kv in this.innerMap) {
                kv.Value.DoClearChildren(visitor);
            }
            this.innerMap = new Dictionary<object, Node>();
        }
    }


    // Generic wrapper for KeyChain
    // Ease the usage of the KeyChain, because it contains with cast operation.
    public class KeyChain<T>
    {
        private readonly KeyChain inner;

        public KeyChain()
        {
            this.inner = new KeyChain();
        }

        /// <summary>
        /// Gives default(T) when the path holds no value.
        /// </summary>
        public T Get(out int effectiveKeyDepth, params object[] keys)
        {
            return this.inner.Get(out effectiveKeyDepth, keys) is T value ? value : default(T);
        }

        /// <summary>
        /// The values are cast to T by SetExtension.ChangeType.
        /// </summary>
        public ISet<T> GetPrefixValues(params object[] keys)
        {
            return this.inner.GetPrefixValues(keys).ChangeType<object, T>();
        }

        public ISet<object> GetDirectChildrenKeys(params object[] keys)
        {
            return this.inner.GetDirectChildrenKeys(keys);
        }

        /// <summary>
        /// A path that is not fully present gives null; null entries and anything not a T become
        /// default(T).
        /// </summary>
        public IList<T> GetDirectChildrenValues(params object[] keys)
        {
            var values = this.inner.GetDirectChildrenValues(keys);
            if (null == values) {
                return null;
            }
            var l = new List<T>();
            foreach (var val in values) {
                l.Add(val is T value ? value : default(T));
            }
            return l;
        }

        public IDictionary<object, T> GetDirectChildrenMap(params object[] keys)
        {
            // A path that is not fully present yields null, which ChangeType returns as null. The
            // source value type is object, so each value is cast to T and a null becomes
            // default(T).
            return this.inner.GetDirectChildrenMap(keys).ChangeType<object, object, object, T>();
        }

        /// <summary>
        /// KeyChain.Set refuses a null T; the result is the new path count of value.
        /// </summary>
        public int Set(T value, params object[] keys)
        {
            return this.inner.Set(value, keys);
        }

        public T Delete(out int effectiveKeyDepth, params object[] keys)
        {
            return this.inner.Delete(out effectiveKeyDepth, keys) is T value ? value : default(T);
        }

        public void DeletePrefix(params object[] keys)
        {
            this.inner.DeletePrefix(keys);
        }

        public int Count(T value)
        {
            return this.inner.Count(value);
        }

        public bool Contains(params object[] keys)
        {
            return this.inner.Contains(keys);
        }

        public int Length()
        {
            return this.inner.Length();
        }

        /// <summary>
        /// The cast holds because inner is private and filled only by Set(T), so every stored value
        /// is a T.
        /// </summary>
        public ReadOnlyCollection<T> Values()
        {
            var l = new List<T>();
            foreach (var val in this.inner.Values()) {
                l.Add((T)val);
            }
            return l.AsReadOnly();
        }

        public void Clear()
        {
            this.inner.Clear();
        }
    }
}
