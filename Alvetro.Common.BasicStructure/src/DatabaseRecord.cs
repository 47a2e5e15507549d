/*
 * Represents one point: its position is held in fields, and its other attribute values live in a
 * shared AttributesBuffer at slot BufferIndex, laid out by that buffer's AttributesInfo header.
 * Typed getters and setters come in three forms: by name, which resolves through the header; by
 * attribute, which uses its BufferIndex; and by index, which goes straight to the buffer with
 * offset BufferIndex times the type's count. Setting by name can add an attribute to the shared
 * header, which changes the layout for every record in that buffer.
 */
using System;
using System.Diagnostics;

using Alvetro.Common.MGeometry;


namespace Alvetro.Common.BasicStructure
{
    [DebuggerDisplay("{x}/{y}/{z}/{sourceID}/{IsRejected}")]
    public class DatabaseRecord : IVector3DConvertable, IVec3D
    {
        #region Members

        public AttributesBuffer AttributesBuffer { get; private set; }

        /// <summary>
        /// The header is read through the buffer, so all records sharing a buffer share one header
        /// and see its changes at once.
        /// </summary>
        public AttributesInfo Header { get { return AttributesBuffer.Header; } }

        public int BufferIndex { get; private set; }

        public double[] Attributes { get { return GetAttributes(); } }

        /// <summary>
        /// Reads every non-XYZ attribute of this record through the header, converted to double, in
        /// header list order; each call builds a new array.
        /// </summary>
        double[] GetAttributes()
        {
            var attributes = new double[Header.Attributes_Excl_XYZ.Count];
            for (int i = 0; i < Header.Attributes_Excl_XYZ.Count; i++)
            {
                attributes[i] = Header.Attributes_Excl_XYZ[i].GetValueAsDouble(this);
            }
            return attributes;
        }

        /// <summary>
        /// Position is kept out of AttributesBuffer; in this class only the constructor and
        /// ModifyPosition change it.
        /// </summary>
        protected double x, y, z;

        protected ulong uniqueID;

        public int sourceID = 1;

        public int blobID = -1; // used in database searches (int, and always 4 byte in C#, unlike size_t that's dependent on platform)
        public int blobIndex = -1; // used in database searches (int, and always 4 byte in C#, unlike size_t that's dependent on platform)
        public int nodeIndex = -1;
        public bool deleted;
        public bool ne_filtered;
        public long nodeInternalID;

        #endregion

        #region Constructor

        /// <summary>
        /// bufferIndex is this record's slot in attributesBuffer and must be below its Capacity for
        /// indexed reads and writes to stay in range.
        /// </summary>
        public DatabaseRecord(double x, double y, double z , AttributesBuffer attributesBuffer , int bufferIndex = 0)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.AttributesBuffer = attributesBuffer;
            this.BufferIndex = bufferIndex;
        }

        #endregion

        #region Attributes

        /// <summary>
        /// Named shortcuts for reserved attributes; the setters create the attribute in the shared
        /// header if it is missing, and the getters return the type's missing-value result when the
        /// header lacks it.
        /// </summary>
        public int scanIndex
        {
            get { return GetIntValue(AttributesInfo.scanIndex); }
            set { SetIntValue(AttributesInfo.scanIndex, value); }
        }


        public int beamIndex
        {
            get { return GetIntValue(AttributesInfo.beamIndex); }
            set { SetIntValue(AttributesInfo.beamIndex, value); }
        }

        public float backscatter
        {
            get { return GetFloatValue(AttributesInfo.backscatter); }
            set { SetFloatValue(AttributesInfo.backscatter, value); }
        }


        public float quality
        {
            get { return GetFloatValue(AttributesInfo.quality); }
            set { SetFloatValue(AttributesInfo.quality, value); }
        }

        public float range_sec
        {
            get { return GetFloatValue(AttributesInfo.range_sec); }
            set { SetFloatValue(AttributesInfo.range_sec, value); }
        }

        public float angle_deg
        {
            get { return GetFloatValue(AttributesInfo.angle_deg); }
            set { SetFloatValue(AttributesInfo.angle_deg, value); }
        }

        public bool hasExternalID { get { return hasscanindex && hasbeamindex; } }
        public bool hasscanindex { get { return HasValue(AttributesInfo.scanIndex); } }
        public bool hasbeamindex { get { return HasValue(AttributesInfo.beamIndex); } }
        public bool hasbackscatter { get { return HasValue(AttributesInfo.backscatter); } }
        public bool hasquality { get { return HasValue(AttributesInfo.quality); } }
        public bool hasrange { get { return HasValue(AttributesInfo.range_sec); } }
        public bool hasangle { get { return HasValue(AttributesInfo.angle_deg); } }

        /// <summary>
        /// Checks only that the header defines the attribute, not whether this record's slot was
        /// ever written or still holds a fill value.
        /// </summary>
        private bool HasValue(string name)
        {
            return Header.GetAttribute(name , out _);
        }

        /// <summary>
        /// When the header lacks the name, returns float.MaxValue, which is also the value
        /// AttributesBuffer puts in slots opened by expansion.
        /// </summary>
        public float GetFloatValue(string name)
        {
            if( Header.GetAttribute(name,out var attribute))
            {
                return GetFloatValue(attribute);
            }
            return float.MaxValue;
        }

        public float GetFloatValue(EAttribute attr)
        {
            return GetFloatValue(attr.BufferIndex);
        }

        public float GetFloatValue(int index)
        {
            // Example: with 3 float attributes, record 4 reads attribute index 1 at array slot
            // 4*3+1 = 13.
            return AttributesBuffer.GetFloatValue(index, BufferIndex * Header.NumberOfFloatAttribute);
        }

        /// <summary>
        /// Order matters: creating the attribute first raises the header's float count, the Ensure
        /// call then rebuilds the array for that count, and only then is the slot in range. Without
        /// the Ensure call after a new name, the write throws or lands in another record's slot.
        /// </summary>
        public void SetFloatValue(string attributeName, float value)
        {
            var attr = Header.GetOrCreateAttributeFloat(attributeName);
            AttributesBuffer.EnsureFloatArraySizeCorrect();
            SetFloatValue(attr, value);
        }

        public void SetFloatValue(EAttribute attr, float value)
        {
            SetFloatValue(attr.BufferIndex, value);

        }

        /// <summary>
        /// Index setters skip both the header lookup and the size check; the buffer must already
        /// fit the header's current float count.
        /// </summary>
        public void SetFloatValue(int index, float value)
        {
            AttributesBuffer.SetFloatValue(index, BufferIndex* Header.NumberOfFloatAttribute, value);
        }


        /// <summary>
        /// A name missing from the header gives int.MinValue, the same value AttributesBuffer uses
        /// to fill new int slots.
        /// </summary>
        public int GetIntValue(string name)
        {
            if (Header.GetAttribute(name, out var attribute))
            {
                return GetIntValue(attribute);
            }
            return int.MinValue;
        }

        public int GetIntValue(EAttribute attr)
        {
            return GetIntValue(attr.BufferIndex);
        }

        public int GetIntValue(int index)
        {
            return AttributesBuffer.GetIntValue(index, BufferIndex * Header.NumberOfIntAttribute);
        }

        public void SetIntValue(string attributeName, int value)
        {
            var attr = Header.GetOrCreateAttributeInt(attributeName);
            AttributesBuffer.EnsureIntArraySizeCorrect();
            SetIntValue(attr, value);
        }

        public void SetIntValue(EAttribute attr, int value)
        {
            SetIntValue(attr.BufferIndex, value);
        }

        public void SetIntValue(int index, int value)
        {
            AttributesBuffer.SetIntValue(index, BufferIndex * Header.NumberOfIntAttribute, value);
        }

        /// <summary>
        /// A name missing from the header gives double.MinValue.
        /// </summary>
        public double GetDoubleValue(string name)
        {
            if (Header.GetAttribute(name, out var attribute))
            {
                return GetDoubleValue(attribute);
            }
            return double.MinValue;
        }

        public double GetDoubleValue(EAttribute attr)
        {
            return GetDoubleValue(attr.BufferIndex);
        }

        public double GetDoubleValue(int index)
        {
            return AttributesBuffer.GetDoubleValue(index, BufferIndex*Header.NumberOfDoubleAttribute);
        }

        public void SetDoubleValue(string attributeName, double value)
        {
            var attr = Header.GetOrCreateAttributeDouble(attributeName);
            AttributesBuffer.EnsureDoubleArraySizeCorrect();
            SetDoubleValue(attr, value);

        }

        public void SetDoubleValue(EAttribute attr, double value)
        {
            SetDoubleValue(attr.BufferIndex, value);
        }

        public void SetDoubleValue(int index, double value)
        {
            AttributesBuffer.SetDoubleValue(index, BufferIndex*Header.NumberOfDoubleAttribute, value);
        }

        /// <summary>
        /// A name missing from the header gives 0.
        /// </summary>
        public byte GetByteValue(string name)
        {
            if(Header.GetAttribute(name, out var attribute))
            {
                return GetByteValue(attribute.BufferIndex);
            }
            return 0;
        }

        public byte GetByteValue(EAttribute attr)
        {
            return GetByteValue(attr.BufferIndex);
        }

        public byte GetByteValue(int index)
        {
            return AttributesBuffer.GetByteValue(index, BufferIndex*Header.NumberOfByteAttribute);
        }

        public void SetByteValue(string attributeName, byte value)
        {
            var attr = Header.GetOrCreateAttributeByte(attributeName);
            AttributesBuffer.EnsureByteArraySizeCorrect();
            SetByteValue(attr, value);

        }

        public void SetByteValue(EAttribute attr, byte value)
        {
            SetByteValue(attr.BufferIndex, value);
        }

        public void SetByteValue(int index, byte value)
        {
            AttributesBuffer.SetByteValue(index, BufferIndex*Header.NumberOfByteAttribute, value);
        }

        public double GetValueAsDouble(EAttribute att)
        {
            return att.GetValueAsDouble(this);
        }

        public void SetValueAsDouble(EAttribute att, double value)
        {
            att.SetValueAsDouble(this , value);
        }

        public T GetValue<T>(EAttribute<T> attr)
        {
            return attr.GetValue(this);
        }

        public void SetValue<T>(EAttribute<T> attr , T value)
        {
            attr.SetValue(this, value);
        }
        #endregion

        #region Properties

        public double X { get { return x; } }
        public double Y { get { return y; } }
        public double Z { get { return z; } }

        /// <summary>
        /// Rejection comes from the deleted and ne_filtered fields, not from buffer attributes.
        /// </summary>
        public bool IsRejected { get { return deleted || ne_filtered; } }

        public bool IsAccepted { get { return !IsRejected; } }



        public ulong UniqueID
        {
            get
            {
                // Computed from the position on first read and cached; 0 marks an ID not yet
                // computed, so an ID that comes out as 0 is recomputed on every read.
                // ModifyPosition leaves the cache as it is.
                if (uniqueID == 0) uniqueID = DatabaseRecordUtilities.GetUniqueID(x, y, z);
                return uniqueID;
            }
        }
        #endregion

        #region IEasting, IDatabaseRecord

        public int E_cm_asInteger { get { return m2cm(x); } }
        public int N_cm_asInteger { get { return m2cm(y); } }


        public static int m2cm(double m) { return Geometry.roundToCentimeters(m); }
        /// <summary>
        /// Converts metres to centimetres without rounding; the asInteger forms round.
        /// </summary>
        public double E_cm { get { return x * (100.0); } }
        public double N_cm { get { return y * (100.0); } }
        public double depth_cm { get { return z * (100.0); } }

        /// <summary>
        /// Math.Round rounds halves here to the nearest even value, so a z of 0.125 m gives 12, not
        /// 13.
        /// </summary>
        public int Depth_cm_asInteger { get { return (int)Math.Round(z * (100.0)); } }


        #endregion


        #region IVec3D, IVector3DConvertable , IModifyPosition

        public EVector3D ToEVector3D_m() { return new EVector3D(x, y, z); }
        public EVector3D ToEVector3D_cm() { return new EVector3D(E_cm, N_cm, depth_cm); }

        /// <summary>
        /// Replaces the position only; attribute values in the buffer are untouched.
        /// </summary>
        public void ModifyPosition(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        #endregion

        #region Other

        public bool EqualRecordsByPosition(DatabaseRecord rec)
        {
            // Exact floating-point comparison, with no tolerance.
            if (this.X == rec.X &&
                this.Y == rec.Y &&
                this.Z == rec.Z)
            {
                return true;
            }

            return false;
        }

        public bool EqualRecordsByID(DatabaseRecord rec)
        {
            // Reading UniqueID may compute and cache the ID on both records.
            if (this.UniqueID == rec.UniqueID)
            {
                return true;
            }

            return false;
        }

        #endregion
    }

}
