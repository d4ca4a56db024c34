// Stand-in for Facepunch's virtual scroll list (Facepunch.VirtualScroll): the interface a list's
// owner implements to feed rows to a VirtualScroll.

using UnityEngine;

namespace Facepunch.VirtualScroll
{
    /// <summary>
    /// Supplies the rows of a VirtualScroll: how many there are, what each shows and the gap below
    /// each one.
    /// </summary>
    public interface IDataSource
    {
        int GetItemCount();

        /// <summary>
        /// Fills row object obj with the data of item i.
        /// </summary>
        void SetItemData(int i, GameObject obj);

        /// <summary>
        /// Space left below row i before the next one.
        /// </summary>
        float GetItemPadding(int i);
    }
}
