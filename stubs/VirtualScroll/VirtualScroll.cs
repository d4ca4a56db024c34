// Stand-in for Facepunch's virtual scroll list (Facepunch.VirtualScroll): lays out one row per
// item of its data source, cloned from a row template and stacked from the top of the rows'
// parent.

using System.Collections.Generic;
using UnityEngine;

namespace Facepunch.VirtualScroll
{
    /// <summary>
    /// A list of rows filled by an IDataSource. Rows are clones of itemTemplate, placed under the
    /// template's parent and kept for reuse by later rebuilds.
    /// </summary>
    public class VirtualScroll : MonoBehaviour
    {
        /// <summary>
        /// The inactive row template, a child of the rows' parent.
        /// </summary>
        public GameObject itemTemplate;

        private IDataSource dataSource;
        private readonly List<GameObject> rows = new List<GameObject>();

        public void SetDataSource(IDataSource dataSource)
        {
            this.dataSource = dataSource;
        }

        /// <summary>
        /// Shows one row per item, stacked top-down from the top edge of the parent's rect with
        /// each item's padding below it. Rows beyond the item count are hidden, not destroyed.
        /// </summary>
        public void FullRebuild()
        {
            int count = dataSource != null ? dataSource.GetItemCount() : 0;
            Transform parent = itemTemplate.transform.parent;
            Rect parentRect = (parent as RectTransform).rect;
            float top = parentRect.yMax;

            for (int i = 0; i < count; i++)
            {
                if (i == rows.Count)
                {
                    rows.Add(Instantiate(itemTemplate, parent));
                }

                GameObject row = rows[i];
                RectTransform r = row.transform as RectTransform;

                float x = parentRect.xMin + r.sizeDelta.x * r.pivot.x;
                float y = top - r.sizeDelta.y * (1f - r.pivot.y);
                r.localPosition = new Vector3(x, y, r.localPosition.z);
                top -= r.sizeDelta.y + dataSource.GetItemPadding(i);

                row.SetActive(true);
                dataSource.SetItemData(i, row);
            }

            for (int i = count; i < rows.Count; i++)
            {
                rows[i].SetActive(false);
            }
        }
    }
}
