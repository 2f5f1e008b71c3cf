using System;
using System.Collections.ObjectModel;

namespace Nokia.NokiaPhotos
{
    /// <summary>
    /// The timeline ordered collection.
    /// </summary>
    /// <threadsafety>Not thread safe</threadsafety>
    public class NPObjectObservableCollection : ObservableCollection<NPObject>
    {
        /// <summary>
        /// Override Add method to perform insert ordered by creation date
        /// </summary>
        /// <param name="item">the NPObject to insert</param>
        /// <returns>the index</returns>
        new public int Add(NPObject item)
        {
            // Keeps the collection sorted by CreationDate. The new item goes before the first item
            // with an equal or later date, so ties land ahead of existing entries.
            if (this.Count == 0)
            {
                base.Add(item);
                return 0;
            }
            int originalCount = this.Count;
            for (int ind = 0; ind < originalCount; ind++)
            {
                if (item.CreationDate <= this[ind].CreationDate)
                {
                    // Insert (not base.Add) is what changes Count, which the check below relies
                    // on.
                    this.Insert(ind, item);
                    return ind;
                }
            }
            // The loop returns as soon as it inserts, so Count is unchanged here and the item is
            // appended at the end.
            if (originalCount == this.Count)
            {
                base.Add(item);
                return originalCount;
            }
            else //Will never happen
            {
                return -1;
            }
        }
    }
}
