/*
 * Keeps a binding list ordered by one property and re-sorts it after each list change while
 * Event.AllowSorting holds and a sort property is set. OnListChanged routes changes to
 * RefreshItems, which saves the data model's selected item, runs ApplySortCore and selects that
 * item again. ApplySortCore sorts the inner List<t> with SortComparer, updates EventGridControl
 * with the new index of the item that was last before the sort, and raises one Reset notification.
 * SortComparer compares values as numbers, then dates, then through IComparable, then as text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace NaviModel.Event
{
    public class SortableBindingList<t> : BindingList<t>
    {
        #region Private field

        #region Sorted

        private bool m_Sorted;

        #endregion

        #region SortDirection

        private ListSortDirection m_SortDirection;

        #endregion

        #region SortProperty

        private PropertyDescriptor m_SortProperty;

        #endregion

        #region Sorting

        /// <summary>
        /// True only while ApplySortCore raises its own Reset, so OnListChanged hands that event to
        /// the base class instead of sorting again and recursing.
        /// </summary>
        private bool sorting;

        #endregion
        #endregion

        #region Public properties

        #region GetListSortDirection

        public ListSortDirection GetListSortDirection
        {
            get { return m_SortDirection; }
        }

        #endregion

        #region GetSortProperty

        public PropertyDescriptor GetSortProperty
        {
            get { return m_SortProperty; }
        }

        #endregion

        #endregion

        #region Constructor

        /// <summary>
        /// With propDesc left null, changes are not re-sorted until ApplySortCore sets a sort
        /// property.
        /// </summary>
        public SortableBindingList(ListSortDirection sortDirection = ListSortDirection.Ascending, PropertyDescriptor propDesc = null)
        {
            m_SortDirection = sortDirection;
            m_SortProperty = propDesc;
        }

        #endregion

        #region Protected properties

        #region SupportsSortingCore

        protected override bool SupportsSortingCore
        {
            get { return true; }
        }

        #endregion

        #region IsSortedCore

        protected override bool IsSortedCore
        {
            get { return m_Sorted; }
        }

        #endregion

        #region SortDirectionCore

        protected override ListSortDirection SortDirectionCore
        {
            get { return m_SortDirection; }
        }

        #endregion

        #region SortPropertyCore

        protected override PropertyDescriptor SortPropertyCore
        {
            get { return m_SortProperty; }
        }

        #endregion
        #endregion

        /// <summary>
        /// The selected item is read before sorting and passed back to Select afterwards, so the
        /// same item stays selected once its position moves.
        /// </summary>
        public void RefreshItems()
        {
            ENMSelectable eNMSelectable = GlobalSingleton.DataModel.GetSelectedItem();
            ApplySortCore(m_SortProperty, m_SortDirection);
            GlobalSingleton.DataModel.Select(eNMSelectable);
        }

        #region Protected methods

        /// <summary>
        /// While sorting is enabled and a property is set, the incoming event is dropped and
        /// replaced by a full re-sort. Listeners then get only the Reset raised by ApplySortCore,
        /// never the original Add, Delete or ItemChanged.
        /// </summary>
        protected override void OnListChanged(ListChangedEventArgs e)
        {
            if (Event.AllowSorting)
            {
                if (!sorting && m_SortProperty != null)
                {
                    RefreshItems();
                    return;
                }
            }
            base.OnListChanged(e);
        }

        #region ApplySortCore

        protected override void ApplySortCore(PropertyDescriptor prop, ListSortDirection direction)
        {
            // State is recorded before the Items cast, so IsSortedCore and the sort properties
            // reflect this call even when Items is not a List<t> and nothing is sorted.
            m_Sorted = true;
            m_SortDirection = direction;
            m_SortProperty = prop;
            List<t> list = Items as List<t>;
            if (list == null) return;
            try
            {
                // The item that was last before sorting is tracked through the sort. Example: with
                // 50 items, totalRows of 40, and that item landing at index 12, curRow becomes 12
                // and newEvent is set. With no more rows than totalRows, EventGridControl is left
                // unchanged.
                EventItem lastItem = null;

                if (list.Count > 0)
                {
                    lastItem = list[list.Count - 1] as EventItem;
                }

                SortComparer sortComparer = new SortComparer(prop, direction);
                list.Sort(sortComparer);

                if (lastItem != null)
                {
                    if (Items.Count > EventGridControl.totalRows)
                    {
                        for (int i = 0; i < list.Count; i++)
                        {
                            if (list[i] as EventItem == lastItem)
                            {
                                EventGridControl.curRow = i;
                                EventGridControl.newEvent = true;
                                break;
                            }
                        }
                    }
                }

                // The flag brackets the notification so the OnListChanged override passes this
                // Reset to the base class.
                sorting = true;
                OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
                sorting = false;
            }
            catch (Exception ex)
            {
                // Exceptions, including those from the comparer during Sort, are logged and not
                // rethrown. If Sort fails, no Reset is raised.
                Alvetro.Utils.ECrashLog.writeLogLine(ex.ToString());
            }
        }

        #endregion

        #endregion
        #region SortComparer

        internal class SortComparer : System.Collections.Generic.IComparer<t>
        {
            #region Private field

            #region PropDesc

            private PropertyDescriptor m_PropDesc;

            #endregion

            #region Direction

            private ListSortDirection m_Direction;

            #endregion
            #endregion

            #region Constructor

            public SortComparer(PropertyDescriptor propDesc, ListSortDirection direction)
            {
                m_PropDesc = propDesc;
                m_Direction = direction;
            }

            #endregion

            #region Public methods

            #region Compare

            /// <summary>
            /// For two EventItems whose x value contains "+" and starts with "STA" or a digit, such
            /// as "77000 + 500", both items are compared by KP() instead of the text. Only x's text
            /// is tested, and y's value is replaced as well. Indexing xValueStr[0] cannot fail
            /// here, because Contains("+") means the string is not empty.
            /// </summary>
            int System.Collections.Generic.IComparer<t>.Compare(t x, t y)
            {
                object xValue = m_PropDesc.GetValue(x);
                object yValue = m_PropDesc.GetValue(y);

                string xValueStr = xValue?.ToString() ?? "";

                if (x is EventItem && y is EventItem && xValueStr.Contains("+")) //star + p.e: 77000 + 500
                {
                    if (xValueStr.StartsWith("STA") || char.IsDigit(xValueStr[0]))
                    {
                        xValue = (x as EventItem).m_Ev.KP();
                        yValue = (y as EventItem).m_Ev.KP();
                    }
                }
                return CompareValues(xValue, yValue, m_Direction);
            }

            #endregion

            #endregion

            #region Private methods

            #region CompareValues

            /// <summary>
            /// A return of 0 means equal. A negative value puts x first when ascending, and the
            /// sign is flipped for descending.
            /// </summary>
            private int CompareValues(object xValue, object yValue, ListSortDirection direction)
            {
                int retValue = 0;

                if (xValue is System.IComparable && yValue is System.IComparable)
                {
                    // Commas become dots before the invariant-culture parse. So "3,5" against "10"
                    // compares 3.5 with 10 and gives -1, where ordinal text order would put "10"
                    // first. "1,234" is read as 1.234.
                    string xStr = xValue.ToString().Replace(',', '.');
                    bool isXDbl = double.TryParse(xStr, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double xdbl);

                    string yStr = yValue.ToString().Replace(',', '.');
                    bool isYDbl = double.TryParse(yStr, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double ydbl);

                    if (isXDbl && isYDbl)
                    {
                        retValue = xdbl.CompareTo(ydbl);
                    }
                    else
                    {
                        // A date is tried first with the general invariant parser and then with
                        // the exact "yyyy/MM/dd HH.mm.ss.fff" form. Both values must parse as
                        // dates before a date comparison is used.
                        bool isDT = DateTime.TryParse(xValue.ToString(), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime xDT);

                        if (!isDT)
                        {
                            isDT = DateTime.TryParseExact(xValue.ToString(), "yyyy/MM/dd HH.mm.ss.fff",
                                System.Globalization.CultureInfo.InvariantCulture,
                                System.Globalization.DateTimeStyles.None, out xDT);
                        }

                        bool isOtherDT = DateTime.TryParse(yValue.ToString(), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime yDT);

                        if (!isOtherDT)
                        {
                            isOtherDT = DateTime.TryParseExact(yValue.ToString(), "yyyy/MM/dd HH.mm.ss.fff",
                             System.Globalization.CultureInfo.InvariantCulture,
                             System.Globalization.DateTimeStyles.None, out yDT);
                        }

                        if (isDT && isOtherDT)
                        {
                            retValue = xDT.CompareTo(yDT);
                        }
                        else
                        {
                            // This is reached when the values are comparable but are not both
                            // numbers and not both dates. The comparison falls back to the type's
                            // own CompareTo.
                            retValue = ((System.IComparable)xValue).CompareTo(yValue);
                        }
                    }
                }
                else if (!object.Equals(xValue, yValue))
                {
                    // This is reached when at least one value is not IComparable and the two are
                    // unequal. A null value is treated as an empty string, so null sorts before
                    // any non-empty text. Equal or both-null values keep 0.
                    retValue = (xValue?.ToString() ?? "").CompareTo(yValue?.ToString() ?? "");
                }

                // Ascending returns the result unchanged. Descending negates it, so -1 becomes 1.
                if (direction == ListSortDirection.Ascending)
                {
                    return retValue;
                }
                else
                {
                    return retValue * -1;
                }
            }

            #endregion

            #endregion
        }

        #endregion
    }
}
