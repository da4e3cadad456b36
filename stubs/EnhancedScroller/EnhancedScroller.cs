// Stand-in for echo17's EnhancedScroller (EnhancedUI.EnhancedScroller, Asset Store), headless: no
// viewport, so ReloadData asks the delegate for every cell, in order, and keeps the cell views as
// the scroller's active children. Cell views of the previous load are deactivated and handed out
// again by GetCellView for the same prefab before new (parented, active) copies are made.
// NormalizedScrollPosition (extra, read-only) keeps the last scrollPositionFactor.
using System.Collections.Generic;
using UnityEngine;

namespace EnhancedUI.EnhancedScroller
{
    public interface IEnhancedScrollerDelegate
    {
        int GetNumberOfCells(EnhancedScroller scroller);

        float GetCellViewSize(EnhancedScroller scroller, int dataIndex);

        EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex);
    }

    public class EnhancedScrollerCellView : MonoBehaviour
    {
    }

    public class EnhancedScroller : MonoBehaviour
    {
        readonly List<EnhancedScrollerCellView> activeCells = new List<EnhancedScrollerCellView>();
        readonly List<EnhancedScrollerCellView> recycledCells = new List<EnhancedScrollerCellView>();
        readonly Dictionary<EnhancedScrollerCellView, EnhancedScrollerCellView> prefabOf = new Dictionary<EnhancedScrollerCellView, EnhancedScrollerCellView>();

        public IEnhancedScrollerDelegate Delegate { get; set; }

        public float NormalizedScrollPosition { get; private set; }

        public void ReloadData(float scrollPositionFactor = 0)
        {
            foreach (EnhancedScrollerCellView cell in activeCells)
            {
                if (cell)
                {
                    cell.gameObject.SetActive(false);
                    recycledCells.Add(cell);
                }
            }
            activeCells.Clear();

            int count = Delegate.GetNumberOfCells(this);
            for (int i = 0; i < count; i++)
            {
                EnhancedScrollerCellView cell = Delegate.GetCellView(this, i, i);
                cell.transform.SetAsLastSibling();
                activeCells.Add(cell);
            }
            NormalizedScrollPosition = scrollPositionFactor;
        }

        public EnhancedScrollerCellView GetCellView(EnhancedScrollerCellView cellPrefab)
        {
            EnhancedScrollerCellView cell = recycledCells.Find(c => c && prefabOf[c] == cellPrefab);
            if (cell)
            {
                recycledCells.Remove(cell);
            }
            else
            {
                cell = Instantiate(cellPrefab);
                cell.transform.SetParent(transform);
                prefabOf[cell] = cellPrefab;
            }
            cell.gameObject.SetActive(true);
            return cell;
        }
    }
}
