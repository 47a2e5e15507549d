/*
 * Thins a sorted list of numeric items down to about one selected item per fixed step, for either
 * double or long values. A SelectorFilter wraps the caller's list, and DoSelect writes the
 * Selected flags in place, so the caller reads the result from its own items. Step marks are
 * multiples of the step. As the walk passes a mark, whichever of the current or previous item lies
 * nearer to it is selected. Items outside the given range are skipped, a step of zero or less
 * selects the whole range, and an empty range clears every item. After stepping, the items at both
 * range ends are forced on. The long overloads repeat the double logic.
 */
using System;
using System.Collections.Generic;

namespace Alvetro.Utils
{
    /// <summary>
    /// One entry of a selector list; SelectorFilter reads Value and writes Selected.
    /// </summary>
    public class SelectorItem<T> where T : new()
    {
        public int Index { set; get; }
        public T Value { set; get; }
        public bool Selected { set; get; }

        public SelectorItem()
        {
        }
    }

    public class SelectorFilter
    {
        /// <summary>
        /// Only the list matching the constructor used is set and the other stays null, so callers
        /// must use the DoSelect overload of the same type.
        /// </summary>
        private List<SelectorItem<double>> m_vListDouble;
        private List<SelectorItem<long>> m_vListLong;

        public SelectorFilter(List<SelectorItem<double>> itemList)
        {
            // The list is kept by reference, so DoSelect changes the flags on the caller's own
            // items.
            m_vListDouble = itemList;
        }

        public SelectorFilter(List<SelectorItem<long>> selectList)
        {
            m_vListLong = selectList;
        }

        public List<SelectorItem<double>> GetSelectorListDouble()
        {
            return m_vListDouble;
        }
        public List<SelectorItem<long>> GetSelectorListLong()
        {
            return m_vListLong;
        }

        /// <summary>
        /// Expects the list ordered by Value, either ascending or descending; the direction is
        /// taken from the first and last items only.
        /// </summary>
        public void DoSelect(double dDelta, double dRangeMin = double.MinValue, double dRangeMax = double.MaxValue)
        {
            // A range narrower than 1e-12 counts as empty and clears every item's flag.
            if (Math.Abs(dRangeMax - dRangeMin) < 1e-12)
            {
                DeselectAll(dRangeMin, dRangeMax);
                return;
            }

            if (dDelta <= 0.0)
            {
                //Special filter (0.0)--> all selected
                SelectAll(dRangeMin, dRangeMax);
                return;
            }

            int iCount = m_vListDouble.Count;

            if (iCount <= 0)
                return;
            double dFirstValue = m_vListDouble[0].Value;
            double dLastValue = m_vListDouble[m_vListDouble.Count - 1].Value;
            double dSignDir = 1.0;
            if (dFirstValue > dLastValue)
                dSignDir = -1.0;

            // This is the multiple of dDelta at or below the first value; for example, first 0.7
            // with step 0.5 gives 0.5, which the ascending branch raises to 1.0 so the first mark
            // is not before the first item.
            double dValueRest = Math.Floor((dFirstValue / dDelta)) * dDelta;

            if (dSignDir > 0.0)
            {
                if (dValueRest < dFirstValue)
                    dValueRest += dDelta;

                double dValueFrom = dValueRest;

                // Example with values 0, 0.3, 0.6, 0.9, 1.2 and step 0.5: mark 0 selects 0; mark
                // 0.5 is reached at 0.6, which (0.1 away) beats 0.3 (0.2 away); mark 1.0 is
                // reached at 1.2, where the previous 0.9 wins. The forced ends then add 1.2.
                for (int i = 0; i < iCount; i++)
                {
                    SelectorItem<double> selectItem = m_vListDouble[i];

                    // Each flag is cleared as the walk reaches its item, but the next iteration
                    // may still set it as the previous item.
                    selectItem.Selected = false;

                    if (selectItem.Value < dRangeMin || selectItem.Value > dRangeMax)
                    {
                        // An out-of-range item that passes the mark still moves it by one step, so
                        // the marks keep advancing over the skipped part.
                        if (selectItem.Value >= dValueFrom)
                            dValueFrom += dDelta;

                        continue;
                    }

                    if (selectItem.Value >= dValueFrom)
                    {
                        SelectorItem<double> selectItemRest = m_vListDouble[i];

                        // At index 0 the item is compared with itself, so it is selected.
                        if (i > 0)
                            selectItemRest = m_vListDouble[i - 1];
                        // On a tie the current item wins.
                        if (Math.Abs(selectItem.Value - dValueFrom) <= Math.Abs(selectItemRest.Value - dValueFrom))
                            selectItem.Selected = true;
                        else
                            selectItemRest.Selected = true;

                        // The mark advances one step per selection, even when the gap between
                        // neighbouring items spans several steps.
                        dValueFrom += dDelta;
                    }
                }
            }
            else
            {
                // Mirror of the ascending branch: marks count down from the largest multiple of
                // dDelta not above the first value, and an item is taken once its value falls to
                // the mark.
                if (dValueRest > dFirstValue)
                    dValueRest -= dDelta;

                double dValueFrom = dValueRest;

                for (int i = 0; i < iCount; i++)
                {
                    SelectorItem<double> selectItem = m_vListDouble[i];

                    selectItem.Selected = false;

                    if (selectItem.Value < dRangeMin || selectItem.Value > dRangeMax)
                    {
                        if (selectItem.Value <= dValueFrom)
                            dValueFrom -= dDelta;
                        continue;
                    }

                    if (selectItem.Value <= dValueFrom)
                    {
                        SelectorItem<double> selectItemRest = m_vListDouble[i];
                        if (i > 0)
                            selectItemRest = m_vListDouble[i - 1];
                        if (Math.Abs(selectItem.Value - dValueFrom) <= Math.Abs(selectItemRest.Value - dValueFrom))
                            selectItem.Selected = true;
                        else
                            selectItemRest.Selected = true;

                        dValueFrom -= dDelta;
                    }
                }
            }

            //Force min and max always being selected
            if (m_vListDouble.Count > 0)
            {
                int iIndex;

                // For an ascending list this is the first in-range item.
                iIndex = m_vListDouble.FindIndex(item => item.Value >= dRangeMin);
                if (iIndex >= 0)
                    m_vListDouble[iIndex].Selected = true;

                // The item before the first one above dRangeMax is the last in-range item. With
                // none above it, the last item is used, and if item 0 is already above it, item 0
                // is selected.
                iIndex = m_vListDouble.FindIndex(item => item.Value > dRangeMax);
                if (iIndex > 0)
                    iIndex--;
                if (iIndex <= -1)
                    iIndex = m_vListDouble.Count - 1;
                m_vListDouble[iIndex].Selected = true;
            }
        }

        /// <summary>
        /// Sets exactly the items inside the range and clears all the others.
        /// </summary>
        private void SelectAll(double dRangeMin = double.MinValue, double dRangeMax = double.MaxValue)
        {
            foreach (var item in m_vListDouble)
            {
                if (item.Value >= dRangeMin && item.Value <= dRangeMax)
                    item.Selected = true;
                else
                    item.Selected = false;
            }
        }

        /// <summary>
        /// Its only caller passes an empty range, so bDeselectAll is true and every item is
        /// cleared.
        /// </summary>
        private void DeselectAll(double dRangeMin = double.MinValue, double dRangeMax = double.MaxValue)
        {
            bool bDeselectAll = Math.Abs(dRangeMax - dRangeMin) < 1e-12;

            foreach (var item in m_vListDouble)
            {
                if ((item.Value >= dRangeMin && item.Value <= dRangeMax) || bDeselectAll)
                    item.Selected = false;
            }
        }

        /// <summary>
        /// Same algorithm as the double overload, run on m_vListLong; with integers, the 1e-12 test
        /// means the two bounds are equal.
        /// </summary>
        public void DoSelect(Int64 dDelta, Int64 dRangeMin = Int64.MinValue, Int64 dRangeMax = Int64.MaxValue)
        {
            if (Math.Abs(dRangeMax - dRangeMin) < 1e-12)
            {
                DeselectAll(dRangeMin, dRangeMax);
                return;
            }

            if (dDelta <= 0.0)
            {
                //Special filter (0.0)--> all selected
                SelectAll(dRangeMin, dRangeMax);
                return;
            }

            int iCount = m_vListLong.Count;

            if (iCount <= 0)
                return;
            Int64 dFirstValue = m_vListLong[0].Value;
            Int64 dLastValue = m_vListLong[m_vListLong.Count - 1].Value;
            double dSignDir = 1.0;
            if (dFirstValue > dLastValue)
                dSignDir = -1.0;

            // The division is done in double and the floored multiple is converted back; for
            // example, first 7 with step 5 gives 5, which the ascending branch raises to 10, and
            // first -7 gives -10, raised to -5.
            Int64 dValueRest = Convert.ToInt64(Math.Floor((double)dFirstValue / (double)dDelta) * dDelta);

            if (dSignDir > 0.0)
            {
                if (dValueRest < dFirstValue)
                    dValueRest += dDelta;

                Int64 dValueFrom = dValueRest;

                for (int i = 0; i < iCount; i++)
                {
                    SelectorItem<Int64> selectItem = m_vListLong[i];

                    selectItem.Selected = false;

                    if (selectItem.Value < dRangeMin || selectItem.Value > dRangeMax)
                    {
                        if (selectItem.Value >= dValueFrom)
                            dValueFrom += dDelta;

                        continue;
                    }

                    if (selectItem.Value >= dValueFrom)
                    {
                        SelectorItem<Int64> selectItemRest = m_vListLong[i];

                        if (i > 0)
                            selectItemRest = m_vListLong[i - 1];
                        if (Math.Abs(selectItem.Value - dValueFrom) <= Math.Abs(selectItemRest.Value - dValueFrom))
                            selectItem.Selected = true;
                        else
                            selectItemRest.Selected = true;

                        dValueFrom += dDelta;
                    }
                }
            }
            else
            {
                if (dValueRest > dFirstValue)
                    dValueRest -= dDelta;

                Int64 dValueFrom = dValueRest;

                for (int i = 0; i < iCount; i++)
                {
                    SelectorItem<Int64> selectItem = m_vListLong[i];

                    selectItem.Selected = false;

                    if (selectItem.Value < dRangeMin || selectItem.Value > dRangeMax)
                    {
                        if (selectItem.Value <= dValueFrom)
                            dValueFrom -= dDelta;
                        continue;
                    }

                    if (selectItem.Value <= dValueFrom)
                    {
                        SelectorItem<Int64> selectItemRest = m_vListLong[i];
                        if (i > 0)
                            selectItemRest = m_vListLong[i - 1];
                        if (Math.Abs(selectItem.Value - dValueFrom) <= Math.Abs(selectItemRest.Value - dValueFrom))
                            selectItem.Selected = true;
                        else
                            selectItemRest.Selected = true;

                        dValueFrom -= dDelta;
                    }
                }
            }

            //Force min and max always being selected
            if (m_vListLong.Count > 0)
            {
                int iIndex;

                iIndex = m_vListLong.FindIndex(item => item.Value >= dRangeMin);
                if (iIndex >= 0)
                    m_vListLong[iIndex].Selected = true;

                iIndex = m_vListLong.FindIndex(item => item.Value > dRangeMax);
                if (iIndex > 0)
                    iIndex--;
                if (iIndex <= -1)
                    iIndex = m_vListLong.Count - 1;
                m_vListLong[iIndex].Selected = true;
            }
        }

        private void SelectAll(Int64 dRangeMin = Int64.MinValue, Int64 dRangeMax = Int64.MaxValue)
        {
            foreach (var item in m_vListLong)
            {
                if (item.Value >= dRangeMin && item.Value <= dRangeMax)
                    item.Selected = true;
                else
                    item.Selected = false;
            }
        }

        private void DeselectAll(Int64 dRangeMin = Int64.MinValue, Int64 dRangeMax = Int64.MaxValue)
        {
            // For integers this holds only when both bounds are equal.
            bool bDeselectAll = Math.Abs(dRangeMax - dRangeMin) < 1e-12;

            foreach (var item in m_vListLong)
            {
                if ((item.Value >= dRangeMin && item.Value <= dRangeMax) || bDeselectAll)
                    item.Selected = false;
            }
        }
    }
}
