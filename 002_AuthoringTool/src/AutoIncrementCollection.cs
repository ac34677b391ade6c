/*
 * Keeps items in an ordered, id-keyed collection and numbers new items. Insert gives any item
 * whose Id is zero or negative the next unused number, while an item that arrives with a positive
 * Id keeps it. Add, Insert and the Remove methods lead to OnCollectionChanged for subclasses, and
 * IsDuplicated lets a subclass reject an item. The abstract NextId and Collection properties let a
 * subclass decide how the counter and the items are stored and serialized.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace AuthoringTool
{
    #region == AutoIncrementCollection ==

    [Serializable]
    public abstract class AutoIncrementCollection<T> where T : class, IIdentifiable
    {
        // ===============================
        #region == InnerCollection ==

        [Serializable]
        class InnerCollection : KeyedCollection<long, T>
        {
            /// <summary>
            /// Items are keyed by their Id, so an item's Id must not change while it is in the
            /// collection, or key lookups no longer find it.
            /// </summary>
            protected override long GetKeyForItem(T item)
            {
                return item.Id;
            }

            public InnerCollection() : base()
            {
            }
        }

        #endregion
        // ===============================

        //*************************************************/
        // XmlSerialize用プロパティ
        //*************************************************/
        [System.Xml.Serialization.XmlIgnore]
        public abstract long NextId { get; set; }
        /// <summary>
        /// Both abstract properties are hidden from XML at this level; a subclass overrides them
        /// with its own XML mapping.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public abstract KeyedCollection<long, T> Collection { get; set; }

        //*************************************************/
        // コンストラクタ
        //*************************************************/
        public AutoIncrementCollection()
        {
            // These assignments go through the subclass overrides before the subclass constructor
            // body runs; numbering starts at 1, so 0 and below can mean "no id yet".
            NextId = 1L;
            Collection = new InnerCollection();
        }

        //*************************************************/
        // 重複要素判定用メソッド
        //*************************************************/
        protected virtual bool IsDuplicated(T item)
        {
            // The default accepts every item; an override that returns true makes Insert throw.
            return false;
        }

        //*************************************************/
        // IEnumerable用プロパティ
        //*************************************************/
        public T this[int index]
        {
            // The cast selects the positional indexer: on the keyed collection, an int argument
            // would convert to long and pick the key indexer instead.
            get { return ((System.Collections.ObjectModel.Collection<T>)Collection)[index]; }
            set { throw new InvalidOperationException(); }
        }

        public T TryGet(long key)
        {
            // Returns null for an absent key instead of letting the key indexer throw
            // KeyNotFoundException.
            if (!Contains(key))
            {
                return null;
            }

            return this[key];
        }

        //*************************************************/
        // IDictionary用プロパティ
        //*************************************************/
        public T this[long key]
        {
            get => Collection[key];
        }

        //*************************************************/
        // ICollection用プロパティ
        //*************************************************/
        public int Count { get => Collection.Count; }
        public bool IsReadOnly { get => false; }
        public void Add(T item) {
            // Appends at the end, so numbering and the duplicate checks are the same as for
            // Insert.
            Insert(Count, item);
        }
        public void Clear() { lock (Collection) { Collection.Clear(); } }
        public bool Contains(T item) { return Collection.Contains(item); }
        public bool Contains(long key) { return Collection.Contains(key); }
        public void CopyTo(T[] array, int arrayIndex) { lock (Collection) { Collection.CopyTo(array, arrayIndex); } }

        //*************************************************/
        // IEnumerator用プロパティ
        //*************************************************/
        public IEnumerator<T> GetEnumerator() => Collection.GetEnumerator();

        //*************************************************/
        // IList用プロパティ
        //*************************************************/
        public int IndexOf(T item) => Collection.IndexOf(item);
        public void Insert(int index, T item) {
            lock (Collection)
            {
                // All checks run before anything changes. A null item, a positive Id already
                // present, or a subclass-reported duplicate throws InvalidOperationException and
                // leaves the items and NextId untouched.
                if (item == null || item.Id > 0 && Collection.Contains(item.Id) || IsDuplicated(item))
                {
                    throw new InvalidOperationException();
                }

                if (item.Id <= 0)
                {
                    // Skips ids already taken by items inserted with their own positive Id.
                    // Example: NextId 1 with ids 1 and 2 present gives the new item Id 3 and
                    // leaves NextId at 4.
                    while (Collection.Contains(NextId))
                    {
                        NextId++;
                    }
                    item.Id = NextId++;
                }

                Collection.Insert(index, item);
            }

            OnCollectionChanged();
        }
        protected virtual void OnCollectionChanged() { }
        public bool Remove(T item) {
            bool isRemoved = false;

            lock (Collection) { isRemoved = Collection.Remove(item); }

            // Subscribers hear only of real removals; a missing item or key just returns false.
            if (isRemoved)
            {
                OnCollectionChanged();
            }

            return isRemoved;
        }
        public bool Remove(long key) {
            bool isRemoved = false;

            lock (Collection) { isRemoved = Collection.Remove(key); }

            if (isRemoved)
            {
                OnCollectionChanged();
            }

            return isRemoved;
        }
        public void RemoveAt(int index) {
            lock (Collection)
            {
                Collection.RemoveAt(index);
            }

            OnCollectionChanged();
        }
    }

    #endregion
    // ===========================================
}
