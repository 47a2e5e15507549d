/*
 * Represents one overlap between two items and caches the result of applying a filter to them: two
 * validity flags, the intersection polygons and their midpoint, plus optional statistics. The
 * constructor stores both items and their Ids and then evaluates the filter, and assigning
 * OverlapFilter evaluates it again. Serialize writes only the two Ids, not the items. After
 * loading, AssignOverlapItems must therefore be called with a dictionary of items before labels or
 * point providers can use them. The cached flags, midpoint and polygons are read back as stored
 * rather than recomputed, and the polygons are stored as delimited text rounded to three decimals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Alvetro.Common.MGeometry;
using Alvetro.Common.ESerializer;
using Alvetro.SVToolbox;
using Alvetro.SVToolbox.GST;
using Alvetro.SVToolbox.CrossCheckCalculator;
using IOverlapStatistics = Alvetro.SVToolbox.IOverlapStatistics;

namespace NaviModel.SVToolbox
{
    /// <summary>
    /// Data structure for storing information about a single overlap-area.<br />
    /// References to the two overlaping areas are stored the any references to other objects related to this instance.<br />
    /// </summary>
    public class OverlapArea : IOverlapArea, ESerializable
    {
        /// <summary>
        /// Must also implement ESerializable, because Serialize casts it to that type to write its
        /// type name and contents.
        /// </summary>
        private IOverlapFilter _filterApplied;
        private bool _hasValidOverlap;
        /// <summary>
        /// Result of ValidFilterCriteria; it is kept separate from _hasValidOverlap, and
        /// CreatePointProvider requires both to be true.
        /// </summary>
        private bool _hasValidOverlapFilter;
        private IOverlapStatistics _overlapStatistics;
        /// <summary>
        /// Slot 0 holds item A and slot 1 holds item B. After deserialization both slots are null
        /// until AssignOverlapItems fills them.
        /// </summary>
        private readonly IOverlapItem[] _overlapItemArray = new IOverlapItem[2];
        /// <summary>
        /// The Ids are kept apart from the items so they survive serialization and can rebuild the
        /// item references later.
        /// </summary>
        private readonly Guid[] _overlapItemArrayRefIdArray = new Guid[2];
        /// <summary>
        /// New areas start selected, and the value is saved and restored by Serialize.
        /// </summary>
        private bool _isSelected = true;
        private List<List<EVector2D>> _intersectionList = new List<List<EVector2D>>();
        /// <summary>
        /// Stays NaN until a valid overlap supplies a midpoint.
        /// </summary>
        private EVector3D _polygonMidpoint = new EVector3D(double.NaN, double.NaN, double.NaN);

        public OverlapArea()
        {
        }

        /// <summary>
        /// Both items must be non-null because their Id is read here, and the filter is evaluated
        /// at once, so it must not be null either.
        /// </summary>
        public OverlapArea(IOverlapItem overlapItemA, IOverlapItem overlapItemB, IOverlapFilter filterApplied)
        {
            _filterApplied = filterApplied;
            _overlapItemArray[0] = overlapItemA;
            _overlapItemArrayRefIdArray[0] = overlapItemA.Id;
            _overlapItemArray[1] = overlapItemB;
            _overlapItemArrayRefIdArray[1] = overlapItemB.Id;
            UpdateFilterResults(_filterApplied);
        }

        /// <summary>
        /// When the overlap is not valid, the polygon list is reset to empty but the midpoint keeps
        /// its previous value; on a new area that value is still NaN.
        /// </summary>
        private void UpdateFilterResults(IOverlapFilter filterApplied)
        {
            _hasValidOverlapFilter = filterApplied.ValidFilterCriteria(_overlapItemArray[0], _overlapItemArray[1]);
            _hasValidOverlap = filterApplied.HasValidOverlap(_overlapItemArray[0], _overlapItemArray[1], out List<List<EVector2D>> intersectionList, out EVector2D polygonMidpoint);
            if (_hasValidOverlap)
            {
                _intersectionList = intersectionList;
                _polygonMidpoint = new EVector3D(polygonMidpoint);
            }
            else
            {
                _intersectionList = new List<List<EVector2D>>();
            }
        }

        public string Label
        {
            // For items labelled A and B this gives "A/B". On a loaded area before
            // AssignOverlapItems both parts are null, so the result is just "/".
            get { return SubLabelAt(0) + "/" + SubLabelAt(1); }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set => _isSelected = value;
        }

        /// <summary>
        /// Any index other than 0 or 1 returns an empty string instead of throwing.
        /// </summary>
        public string SubLabelAt(int index)
        {
            switch (index)
            {
                case 0: return _overlapItemArray[0]?.Label;
                case 1: return _overlapItemArray[1]?.Label;
                default: return string.Empty;
            }
        }

        public IOverlapFilter OverlapFilter
        {
            get => _filterApplied;
            // Replacing the filter immediately re-evaluates both flags, the polygons and possibly
            // the midpoint against the current items.
            set {
                _filterApplied = value;
                UpdateFilterResults(_filterApplied);
            }
        }

        public bool HasOverlap => _hasValidOverlap;

        public bool ValidOverlapFilter => _hasValidOverlapFilter;

        public List<List<EVector2D>> OverlapPolygon2D => _intersectionList; 

        public EVector3D MidPoint => new EVector3D(_polygonMidpoint);

        public IPointProvider CreatePointProvider()
        {
            // Points are provided only when the polygons intersect and the filter criteria also
            // hold; otherwise an empty provider is returned.
            if (HasOverlap && ValidOverlapFilter)
            {
                var pp = new PointProviderV2(_overlapItemArray.ToList());
                return pp;
            }
            else
            {
                return new PointProviderNullImpl();
            }
        }

        public IOverlapStatistics Statistics
        {
            get => _overlapStatistics;
            set => _overlapStatistics = value;
        }

        private bool HasIntersections()
        {
            return _intersectionList.Count > 0;
        }

        /// <summary>
        /// Reads must follow exactly the order of writes: Ids, filter type name and filter, the
        /// three flags, midpoint, polygon string, then the statistics flag and statistics.
        /// </summary>
        public void Serialize(ESerializer ser)
        {
                //Serialize references and assign them on deserialization for reassembly of the structure instances
                if (ser.IsSaving())
                {
                    string refId1 = _overlapItemArrayRefIdArray[0].ToString();
                    string refId2 = _overlapItemArrayRefIdArray[1].ToString();
                    ser.SerializeString(ref refId1, "Item1Guid");
                    ser.SerializeString(ref refId2, "Item2Guid");
                }
                else
                {
                    string refId1 = string.Empty;
                    string refId2 = string.Empty;
                    ser.SerializeString(ref refId1, "Item1Guid");
                    ser.SerializeString(ref refId2, "Item2Guid");
                    // Parsing a string that is not a valid Guid throws here and aborts the load.
                    _overlapItemArrayRefIdArray[0] = new Guid(refId1);
                    _overlapItemArrayRefIdArray[1] = new Guid(refId2);
                }

                //Serialize filter
                string filterType = string.Empty;
                if (ser.IsSaving())
                {
                    // The type name is written ahead of the filter so that loading can create an
                    // instance of the right type before filling it.
                    filterType = ((ESerializable)_filterApplied).GetTypeName();
                    ser.SerializeString(ref filterType, "FilterTypeName");
                    ser.SerializeSerializable((ESerializable)_filterApplied, filterType);
                }
                else
                {
                    filterType = string.Empty;
                    ser.SerializeString(ref filterType, "FilterTypeName");
                    var factory = new FilterFactory();
                    // The factory creates an instance from the stored name, and the next call
                    // fills its fields from the stream.
                    _filterApplied = factory.CreateSerializable(filterType) as IOverlapFilter;
                    ser.SerializeSerializable((ESerializable)_filterApplied, filterType);
                }

                //Serialize primitive types
                ser.SerializeBool(ref _hasValidOverlap, "HasValidOverlap");
                ser.SerializeBool(ref _hasValidOverlapFilter, "HasValidOverlapFilter");
                ser.SerializeBool(ref _isSelected, "IsSelected");
                ser.SerializeVector(ref _polygonMidpoint, "PolygonMidpoint");

                //Serialize membership list as string
                if (ser.IsSaving())
                {
                    string items2String = OutlineList2String(_intersectionList);
                    ser.SerializeString(ref items2String, "IntersectionListAsString");
                }
                else
                {
                    string items2String = string.Empty;
                    ser.SerializeString(ref items2String, "IntersectionListAsString");
                    _intersectionList = String2OutlineList(items2String);
                }

                //Serialize object type that does not know of serialization
                if (ser.IsSaving())
                {
                    // A presence flag is written because statistics are optional, and loading
                    // reads the statistics block only when the flag is true.
                    bool hasOverlapStat = (_overlapStatistics != null);
                    ser.SerializeBool(ref hasOverlapStat, "HasOverlapStatistics");

                    if (hasOverlapStat)
                        ser.SerializeSerializable((ESerializable)_overlapStatistics, "OverlapStatistics");
                }
                else
                {
                    bool hasOverlapStat = false;
                    ser.SerializeBool(ref hasOverlapStat, "HasOverlapStatistics");
                    if (hasOverlapStat)
                    {
                        // A new OverlapStatResult linked to this area is created first and then
                        // filled from the stream.
                        _overlapStatistics = new OverlapStatResult(new CrossCheckResults(), this);
                        ser.SerializeSerializable((ESerializable)_overlapStatistics, "OverlapStatistics");
                    }
                }
        }

        /// <summary>
        /// Assembles vector from string made by OutlineList2String
        /// </summary>
        /// <param name="outlineListString"></param>
        /// <returns></returns>
        private List<List<EVector2D>> String2OutlineList(string outlineListString)
        {
            //last item is "|" because the list ends with outlines termination chars "|"
            var outlineList = new List<List<EVector2D>>();
            // For "1.000,2.000;3.000,4.000;|" the split gives one outline and a trailing empty
            // string, and the Length check skips that empty string.
            var outlineListStringSplittedByOutline = outlineListString.Split('|');
            var countOutlines = outlineListStringSplittedByOutline.Length;
            for (int iOutLin = 0; iOutLin < countOutlines; iOutLin++)
            {
                var outlineString = outlineListStringSplittedByOutline[iOutLin];
                if (outlineString.Length != 0)
                {
                    var outline = new List<EVector2D>();
                    var outLineStringslittedByPoints = outlineString.Split(';');
                    int countPoints = outLineStringslittedByPoints.Length;
                    if (countPoints > 0)
                    {
                        for (int iPnt = 0; iPnt < countPoints; iPnt++)
                        {
                            var xyStrings = outLineStringslittedByPoints[iPnt].Split(',');
                            // The trailing ";" of each outline leaves an empty last piece, which
                            // splits into a single element and is skipped here.
                            if (xyStrings.Length == 2)
                            {
                                double x = Convert.ToDouble(xyStrings[0], System.Globalization.CultureInfo.InvariantCulture);
                                double y = Convert.ToDouble(xyStrings[1], System.Globalization.CultureInfo.InvariantCulture);
                                EVector2D pnt = new EVector2D(x, y);
                                outline.Add(pnt);
                            }
                        }
                        // An outline is added even if none of its pieces parsed to a point.
                        outlineList.Add(outline);
                    }
                }
            }
            return outlineList;
        }

        /// <summary>
        /// Assembles string from a list of lines made up of point objects.
        /// The string is split by line with | and by point with ; for each line
        /// </summary>
        /// <param name="outlineList"></param>
        /// <returns></returns>
        private string OutlineList2String(List<List<EVector2D>> outlineList)
        {
            var sb = new StringBuilder();

            //Concatenet all line segments with a path termination char
            foreach (var outline in outlineList)
            {
                //Concatenate all points in a line segment with a point termination char
                foreach (EVector2D pnt in outline)
                {
                    // Coordinates are rounded to three decimals with invariant formatting, so
                    // 12.34567 is stored as "12.346" and the loaded polygon is not exactly the
                    // original.
                    sb.Append(pnt.x.ToString("F3", System.Globalization.CultureInfo.InvariantCulture)); sb.Append(",");
                    sb.Append(pnt.y.ToString("F3", System.Globalization.CultureInfo.InvariantCulture)); sb.Append(";");
                }
                //Termination of line
                sb.Append("|");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Not implemented interface method.<br />
        /// This overlap-instance does not serialize a list of other things.
        /// </summary>
        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {
            throw new System.NotSupportedException();
        }
        /// <summary>
        /// Returns the name of the class.<br />
        /// This method is requried by the serialization, since the serialization does not keep track on the type.
        /// </summary>
        public string GetTypeName()
        {
            // Returns a fixed name that identifies the class to the serializer.
            return "OverlapArea";
        }

        /// <summary>
        /// Restores the item references from the stored Ids. If slot 1 is missing from the
        /// dictionary, slot 0 has already been reassigned when the exception is thrown.
        /// </summary>
        public void AssignOverlapItems(Dictionary<Guid, IOverlapItem> overlapItemDictionary)
        {
            for (int i = 0; i < _overlapItemArrayRefIdArray.Length; i++)
            {
                if (overlapItemDictionary.TryGetValue(_overlapItemArrayRefIdArray[i], out IOverlapItem item))
                {
                    _overlapItemArray[i] = item;
                }
                else
                {
                    throw new NotSupportedException("Precondition error: OverlapItem not found in dictionary");
                }
            }
        }

        /// <summary>
        /// Compares against the stored Ids, so it works before AssignOverlapItems has run.
        /// </summary>
        public bool IsItemInOverlap(Guid itemId)
        {
            return (itemId.Equals(_overlapItemArrayRefIdArray[0]) || itemId.Equals(_overlapItemArrayRefIdArray[1]));
        }
    }
}
