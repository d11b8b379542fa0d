using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Triangulator
{
    /// <summary>
	/// Represents a LinkedList that wraps at the end, keeping its indices.
	/// </summary>
    internal class IndexableCyclicalLinkedList<T> : LinkedList<T>
    {
        /// <summary>
        /// Gets an element at a specific index.
        /// </summary>
        public LinkedListNode<T> this[int index]
        {
            // Any index wraps into range, for example -1 on a five-element list gives 4 and 7
            // gives 2. On an empty list a negative index never leaves the loop, and a non-negative
            // one divides by zero.
            get
            {
                while (index < 0) index = (this.Count + index);
                if (index >= this.Count) index = index % this.Count;
                var curNode = this.First;
                // Walks from the head, so each access costs time in proportion to the index.
                for (int i = 0; i < index; i++) curNode = curNode.Next;
                return curNode;
            }
        }

        /// <summary>
        /// Removes the element at a specific index.
        /// </summary>
        public void RemoveAt(int index)
        {
            this.Remove(this[index]);
        }

        /// <summary>
        /// Returns the Index of the first occurence of an item.
        /// </summary>
        public int IndexOf(T item)
        {
            // Each this[i] walks again from the head, so this search costs quadratic time.
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i].Value.Equals(item)) return i;
            }
            return -1;
        }
    }

    /// <summary>
	/// Represents a List that wraps at the end, keeping its indices.
	/// </summary>
    internal class CyclicalList<T> : List<T>
    {
        /// <summary>
        /// Gets or sets an element at a specific index.
        /// </summary>
        public new T this[int index]
        {
            // Same wrapping as the linked list version; an empty list loops forever on negative
            // indices and divides by zero otherwise.
            get
            {
                while (index < 0) index = (this.Count + index);
                if (index >= this.Count) index = index % this.Count;
                return base[index];
            }
            set
            {
                while (index < 0) index = (this.Count + index);
                if (index >= this.Count) index = index % this.Count;
                base[index] = value;
            }
        }
        /// <summary>
        /// Initializes a new instance of the CyclicalList class.
        /// </summary>
        public CyclicalList() { }
        /// <summary>
        /// Initializes a new instance of the CyclicalList class with a specific collection as its contents.
        /// </summary>
        /// <param name="collection">The collection to initialize the CyclicalList with.</param>
        public CyclicalList(IEnumerable<T> collection) : base(collection) { }

        /// <summary>
        /// Removes the element at a specific index.
        /// </summary>
        public new void RemoveAt(int index)
        {
            // Removes the first element equal to the value at the wrapped index, which with
            // duplicate values may not be the element at that index.
            this.Remove(this[index]);
        }
    }
}
