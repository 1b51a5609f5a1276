/*
 * Ordered store of ListItem rows for one VoiceInviter, built on CollectionBase, with typed members
 * forwarding to the inner list and items compared by reference.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace Zenmevio.Client.Mobile.Controls.ListBoxEx
{
    public class ListItemCollection : CollectionBase, IList
    {
        VoiceInviter listbox;
        public ListItemCollection(VoiceInviter owner)
        {
            this.listbox = owner;
        }
        public void Add(ListItem item)
        {
            // Add skips an item that is already present; AddRange adds each element unchecked, so
            // duplicates can enter that way.
            if (!this.List.Contains(item))
                this.List.Add(item);
        }
        public void Clear()
        {
            // Empties InnerList directly, so the CollectionBase clear hooks do not run.
            this.InnerList.Clear();
        }
        public void AddRange(ListItem[] listitems)
        {
            foreach (ListItem listitem in listitems)
                this.List.Add(listitem);
        }
        public void Remove(ListItem item)
        {
            // Guards against CollectionBase's IList.Remove throwing on an absent item; removing
            // something not in the list does nothing.
            if (((ICollection)this.List).Count > 0 && this.List.Contains(item))
                this.List.Remove(item);
        }
        /// <summary>
        /// Walks the list comparing references and returns the first match's position, or -1.
        /// </summary>
        public int IndexOf(ListItem item)
        {
            int index = 0;
            foreach (ListItem _listitem in this.List)
            {
                if (item == _listitem)
                    return index;
                index++;
            }
            return -1;
        }
        public bool Contains(ListItem item)
        {
            return this.List.Contains(item);
        }
        public ListItem this[int index]
        {
            get
            {
                // Get-only indexer; indexes outside 0 to Count-1 throw from the inner list.
                return (ListItem)this.List[index];
            }
        }
        public void Insert(int index, ListItem value)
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

        internal void RemoveX(ListItem item)
        {
            this.Remove(item);
        }
        #endregion


    }
}
