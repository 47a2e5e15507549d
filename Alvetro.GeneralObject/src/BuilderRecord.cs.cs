/*
 * BuilderRecord collects typed builder items in one shared list, which the constructors, the +
 * operator and the segment helpers all append to. A record counts as processed when that list is
 * empty, so MarkProcessed simply clears it. Each nested item class only tags what its value means.
 * The base BuilderItem keeps a string value apart from the numeric values.
 */
using System.Collections.Generic;

namespace Alvetro.GeneralObject
{
    public class BuilderRecord
    {
        public BuilderRecord() { }
        /// <summary>
        /// Starts the list with the single given item, so IsProcessed returns false until
        /// MarkProcessed is called.
        /// </summary>
        public BuilderRecord(BuilderItem item)
        {
            _itemsList.Add(item);
        }
        /// <summary>
        /// A record built with the parameterless constructor reports processed at once, because its
        /// list starts empty.
        /// </summary>
        public bool IsProcessed()
        {
            return _itemsList.Count == 0;
        }
        public void MarkProcessed()
        {
            _itemsList.Clear();
        }
        /// <summary>
        /// Adds the item to rec itself and returns that same instance, so after a = b + item, a and
        /// b refer to one object.
        /// </summary>
        public static BuilderRecord operator +(BuilderRecord rec, BuilderItem item)
        {
            rec._itemsList.Add(item);
            return rec;
        }
        /// <summary>
        /// Appends six items in a fixed order: X, Y, Z, KP, Radius, ArcLength. Any code that reads
        /// the list by position depends on this order.
        /// </summary>
        public void addArcedSegmentToList(BuilderRecord.X x, BuilderRecord.Y y, BuilderRecord.Z z, BuilderRecord.KP kp, BuilderRecord.Radius r, BuilderRecord.ArcLength a)
        {
            _itemsList.Add(x);
            _itemsList.Add(y);
            _itemsList.Add(z);
            _itemsList.Add(kp);
            _itemsList.Add(r);
            _itemsList.Add(a);
        }
        /// <summary>
        /// Appends the same first four items as the arc helper, in the same order, without Radius
        /// or ArcLength.
        /// </summary>
        public void addStraightSegmentToList(BuilderRecord.X x, BuilderRecord.Y y, BuilderRecord.Z z, BuilderRecord.KP kp)
        {
            _itemsList.Add(x);
            _itemsList.Add(y);
            _itemsList.Add(z);
            _itemsList.Add(kp);
        }

        #region Item classes
        /// <summary>
        /// Each constructor sets only one store. A numeric item leaves StringValue null, and a
        /// string item leaves _Union at its default.
        /// </summary>
        public abstract class BuilderItem
        {
            protected string stringValue;
            protected BuilderUnionType _Union;
            protected BuilderItem(string value) 
            {
                StringValue = value;
            }
            protected BuilderItem(int value) { _Union.IntValue = value; }
            protected BuilderItem(float value) { _Union.FloatValue = value; }
            protected BuilderItem(double value) { _Union.DoubleValue = value; }
            public string StringValue
            {
                get { return stringValue; }
                set { stringValue = value; }
            }
            public int IntValue { get { return _Union.IntValue; } set { _Union.IntValue = value; } }
            public float FloatValue { get { return _Union.FloatValue; } set { _Union.FloatValue = value; } }
            public double DoubleValue { get { return _Union.DoubleValue; } set { _Union.DoubleValue = value; } }
        }

        /// <summary>
        /// Flag holds an int, FilePath and Name hold strings, and every other item holds a double.
        /// </summary>
        public class FilePath : BuilderItem { public FilePath(string filePath): base(filePath) { } };
        public class Name: BuilderItem  { public Name(string name) : base(name){} };
        public class Easting : BuilderItem { public Easting(double d) : base(d) { } };
        public class Northing : BuilderItem { public Northing(double d) : base(d) { } };
        public class X : BuilderItem { public X(double d) : base(d) { } };
        public class Y : BuilderItem { public Y(double d) : base(d) { } };
        public class Z : BuilderItem { public Z(double d) : base(d) { } };
        public class CenterX : BuilderItem { public CenterX(double d) : base(d) { } };
        public class CenterY : BuilderItem { public CenterY(double d) : base(d) { } };
        public class Radius: BuilderItem { public Radius(double d): base(d) { } };
        public class ArcLength : BuilderItem { public ArcLength(double d): base(d) { } };
        public class KP : BuilderItem { public KP(double d) : base(d) { } };
        public class Factor : BuilderItem { public Factor(double d): base(d) { } };
        public class Flag : BuilderItem { public Flag(int i) : base(i) { } };
        public class Linespace : BuilderItem { public Linespace(double d) : base(d) { } };
        public class ParallelOffset: BuilderItem { public ParallelOffset(double d): base(d) { } };
        public class LaybackDistance: BuilderItem { public LaybackDistance(double d): base(d) { } };
        public class CrosslineKpOffset: BuilderItem { public CrosslineKpOffset(double d): base(d) { } };
        public class AngleOffset: BuilderItem { public AngleOffset(double d): base(d) { } };
        #endregion
        /// <summary>
        /// Returns the live list rather than a copy, so changes made through it alter the record
        /// and IsProcessed.
        /// </summary>
        public List<BuilderItem> BuilderItems { get { return _itemsList; } }
        private List<BuilderItem> _itemsList = new List<BuilderItem>();
    }
}
