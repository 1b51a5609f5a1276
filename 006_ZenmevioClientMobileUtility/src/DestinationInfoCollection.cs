using System;
using System.Collections;
using System.Collections.Generic;

using Microsoft.VisualBasic;

namespace Zenmevio.Client.Mobile.Utility
{
    /// <summary>
    /// Typed wrapper over CollectionBase. Every member casts to or from DestinationInfo, so only
    /// DestinationInfo values belong in it. CollectionBase validation rejects a null value with
    /// ArgumentNullException.
    /// </summary>
    public class DestinationInfoCollection : CollectionBase
    {
        public DestinationInfoCollection() : base() {}
        /// <summary>
        /// Both copy constructors add items one at a time through List, so CollectionBase's insert
        /// hooks run for each item.
        /// </summary>
        public DestinationInfoCollection(DestinationInfo[] items) { AddRange(items); } 
        public DestinationInfoCollection(DestinationInfoCollection items) { AddRange(items); }

        public virtual void AddRange(DestinationInfo[] items)
        {
            foreach (DestinationInfo item in items)
                List.Add(item);
        }

        public virtual void AddRange(DestinationInfoCollection items)
        {
            foreach (DestinationInfo item in items)
                List.Add(item);
        }

        public virtual void Add(DestinationInfo value)
        {
            List.Add(value);
        }

        public virtual bool Contains(DestinationInfo value)
        {
            return List.Contains(value);
        }

        public virtual int IndexOf(DestinationInfo value)
        {
            return List.IndexOf(value);
        }

        public virtual void Insert(int index, DestinationInfo value)
        {
            List.Insert(index, value);
        }

        public virtual DestinationInfo this[int index]
        {
            get { return (DestinationInfo)List[index]; }
            set { List[index] = value; }
        }

        public virtual void Remove(DestinationInfo value)
        {
            List.Remove(value);
        }

        /// <summary>
        /// Hides CollectionBase.GetEnumerator, so foreach over this type yields DestinationInfo
        /// items without a cast.
        /// </summary>
        public new virtual Enumerator GetEnumerator()
        {
            return new Enumerator(this);
        }

        // Declare an enumerator nested class that will walk the list    
        public class Enumerator : System.Collections.IEnumerator
        {
            #region Private members

            // Private member that will only implement the IEnumerator,
            // thus hiding the strongly typed overrides. All work 
            // will actually be done on the CollectionBase.InnerList
            // enumerator...
            private System.Collections.IEnumerator wrapped;

            #endregion
            // Public constructor. Just wrap the collection with the internal
            // enumerator class.
            public Enumerator(DestinationInfoCollection collection)
            {
                // The cast to CollectionBase is required. Calling GetEnumerator on the typed
                // collection would reach the hiding method above and construct another Enumerator
                // without end.
                this.wrapped = ((CollectionBase)collection).GetEnumerator();
            }

            // Strongly typed version of the IEnumerator.Current
            public DestinationInfo Current
            {
                get { return (DestinationInfo)(this.wrapped.Current); }
            }
            // IEnumerator.Current
            object System.Collections.IEnumerator.Current
            {
                get { return (DestinationInfo)(this.wrapped.Current); }
            }

            // Hide the MoveNext, thus forcing the strongly typed version
            // to execute.
            public bool MoveNext()
            {
                return this.wrapped.MoveNext();
            }

            // Standard IEnumerator.Reset
            public void Reset()
            {
                this.wrapped.Reset();
            }
        }
    }
}
