/*
 * Ordered store of CheckListItem rows for one CheckListBox, built on CollectionBase. Items compare
 * by reference, since CheckListItem defines no equality of its own, and the typed members forward
 * to the inner list.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace Zenmevio.Client.Mobile.Controls.ListBoxEx
{
    public class CheckListItemCollection : CollectionBase, IList
    {
        CheckListBox listbox;
        public CheckListItemCollection(CheckListBox owner)
        {
            this.listbox = owner;
        }
        public void Add(CheckListItem item)
        {
            // Add ignores an item that is already present; AddRange does no such check and can
            // insert duplicates.
            if (!this.List.Contains(item))
                this.List.Add(item);
        }
        public void Clear()
        {
            // Clears InnerList directly, which bypasses the CollectionBase clear hooks.
            this.InnerList.Clear();
        }
        public void AddRange(CheckListItem[] listitems)
        {
            foreach (CheckListItem listitem in listitems)
                this.List.Add(listitem);
        }
        public void Remove(CheckListItem item)
        {
            // The containment test comes first because CollectionBase's IList.Remove throws when
            // the item is absent; here an absent item is simply a no-op.
            if (((ICollection)this.List).Count > 0 && this.List.Contains(item))
                this.List.Remove(item);
        }
        /// <summary>
        /// Linear reference search that returns the item's position, or -1 when it is not found.
        /// </summary>
        public int IndexOf(CheckListItem item)
        {
            int index = 0;
            foreach (CheckListItem _listitem in this.List)
            {
                if (item == _listitem)
                    return index;
                index++;
            }
            return -1;
        }
        public bool Contains(CheckListItem item)
        {
            return this.List.Contains(item);
        }
        public CheckListItem this[int index]
        {
            get
            {
                // Read-only indexer; an out-of-range index throws from the inner list.
                return (CheckListItem)this.List[index];
            }
        }
        public void Insert(int index, CheckListItem value)
        {
            this.List.Insert(index, value);
        }
        bool IList.IsReadOnly
        {
            get { return this.InnerList.IsReadOnly; }
        }
        bool IList.IsFixedSize
        {
            get { return this.InnerList.IsFixedSize; }
        }
        bool ICollection.IsSynchronized
        {
            get { return this.InnerList.IsSynchronized; }
        }
        object ICollection.SyncRoot
        {
            get { return this.InnerList.SyncRoot; }
        }
        #region Other code

        internal void RemoveX(CheckListItem item)
        {
            this.Remove(item);
        }
        #endregion


    }
}
