/*
 * Loads a survey track of pipe positions from .pip or .nep text files into parallel lists
 * (position in cm, KP, quality, time, metadata) that share one index per record. Load picks the
 * reader by extension; each reader turns lines into PipeRecord objects and hands them to
 * UpdateArrays, which sorts them by KP when nearly all carry one and rebuilds every list. RecalcKp
 * re-projects the stored positions through an IKpProvider and goes through the same rebuild. The
 * nested MetaRecord types turn tracker readings and a rejection bitmask into named attributes, an
 * acceptance status and a serialization sequence.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Globalization;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using static Alvetro.Utils.Extensions;

namespace Alvetro.GeneralObject
{
    // pip records are not sorted in chronological order (the gps timing may be inconsistent)
    // so we sort by distance when most records carry a KP. If a later record has a lower KP, it means that we are running over the same area again
    // and will overwrite the same another time, as this is the ordering we use during import.
    // In normal survey operations, this does not happen, so the ordering is irrelevant.
    public class GPipe
    {
        /// <summary>
        /// Summary returned by RecalcKp: how many records had their KP move by more than 0.00001,
        /// and the largest absolute KP change seen.
        /// </summary>
        public class recalcresult
        {
            public int nNumChanged;
            public double dBiggestChange;
        }
        /// <summary>
        /// One parsed record before it is spread into the parallel lists; p is in cm, and
        /// rejectionflag uses the MetaRecord.RejectFlags bits.
        /// </summary>
        public class PipeRecord : IComparable<PipeRecord>
        {
            public EVector3D p;
            public double kp;
            public int quality;
            public DateTime date;
            public long rejectionflag;

            /// <summary>
            /// Orders by kp only; a NaN kp is neither less nor greater than anything, so it
            /// compares equal to every record.
            /// </summary>
            public int CompareTo(PipeRecord o) //Sorting by KP
            {
                if (this.kp < o.kp) return -1;
                if (this.kp > o.kp) return 1;
                return 0;
            }
        }
        /// <summary>
        /// Named value shown as one column of a record's attributes; when added through
        /// AttributeList, name is the FriendlyName() of a PipetrackerValues member.
        /// </summary>
        public abstract class PTAttribute
        {
            public string name;
            public PTAttribute(string name)
            {
                this.name = name;
            }
            public abstract string asString();
            public abstract string asStringNoUnit();
        }

        public class StringAttribute : PTAttribute
        {
            string val;
            public StringAttribute(string name, string val) : base(name)
            {
                this.val = val;
            }
            public override string asString()
            {
                return val;
            }

            public override string asStringNoUnit()
            {
                return val;
            }
        }
        public class DoubleAttribute : PTAttribute
        {
            public double val;
            private string unit;
            public DoubleAttribute(string name, double val, string unit) : base(name)
            {
                this.val = val;
                this.unit = unit;
            }
            /// <summary>
            /// Display form uses the current culture: two decimals plus the unit, except unit "uV"
            /// which gets none, e.g. 1.5 with "m" gives "1.50 m" and 1234.6 with "uV" gives "1235
            /// uV". An empty unit still leaves a trailing space.
            /// </summary>
            public override string asString()
            {
                string format = "F2";
                if (unit == "uV") format = "F0";

                return val.ToString(format) + " " + unit;
            }
            /// <summary>
            /// Export form: invariant culture and no unit, so the decimal separator is '.' on every
            /// machine.
            /// </summary>
            public override string asStringNoUnit()
            {
                return val.ToString(CultureInfo.InvariantCulture);
            }
        }
        /// <summary>
        /// Ordered list of attributes; every lookup by name takes the first match, so a later entry
        /// with a duplicate name is never returned by getValue or get.
        /// </summary>
        public class AttributeList
        {
            public List<PTAttribute> v = new List<PTAttribute>();

            public int Count { get { return v.Count; } }
            public void Add(MetaRecord.PipetrackerValues n, string val)
            {
                StringAttribute a = new StringAttribute(n.FriendlyName(), val);
                v.Add(a);
            }
            public void Add(MetaRecord.PipetrackerValues n, double val, string unit)
            {
                DoubleAttribute a = new DoubleAttribute(n.FriendlyName(), val, unit);
                v.Add(a);
            }

            internal List<string> getColumns()
            {
                return v.Select(k => k.name).ToList();
            }

            /// <summary>
            /// Gives one value per requested column in the requested order, with an empty string
            /// for any column this list lacks, so records from different tracker types can be
            /// written under one shared column set.
            /// </summary>
            internal List<object> getValues(IEnumerable<string> metacolumns)
            {
                List<object> values = new List<object>();
                foreach (string name in metacolumns)
                {
                    string attr = getValue(name);
                    values.Add(attr);
                }
                return values;
            }
            public string getValue(string name)
            {
                var v = this.v.FirstOrDefault(q => q.name == name);
                if (v != null) return v.asStringNoUnit();
                return string.Empty;
            }

            public bool ContainsKey(string name)
            {
                return v.Any(k => k.name == name);
            }

            public PTAttribute get(string name)
            {
                return v.FirstOrDefault(q => q.name == name);
            }

            /// <summary>
            /// Lazily evaluated names of numeric attributes only; text attributes such as Status,
            /// Flags or a check code added as a string are left out.
            /// </summary>
            public IEnumerable<string> getDoubleAttributeNames()
            {
                return v.Where(k => k is DoubleAttribute).Select(q => q.name);
            }
        }
        /// <summary>
        /// Base per-record metadata holding only the rejection bitmask; it supplies the Status,
        /// Flags and System attributes, the acceptance test and the start of the serialization
        /// sequence that subclasses extend.
        /// </summary>
        public class MetaRecord
        {
            /// <summary>
            /// Names passed to get, getValue or ContainsKey must match what FriendlyName() returns
            /// for these members, since that string becomes the attribute name.
            /// </summary>
            public enum PipetrackerValues  // add at the bottom and never remove or change encoding
            {
                Status,
                Flags,
                System,
                Quality,
                Yaw,
                LAT,
                VRT,
                [FriendlyName("Coil 1")]
                Coil_1,
                [FriendlyName("Coil 2")]
                Coil_2,
                [FriendlyName("Coil 3")]
                Coil_3,
                [FriendlyName("Coil 4")]
                Coil_4,
                [FriendlyName("Coil 5")]
                Coil_5,
                [FriendlyName("Coil 6")]
                Coil_6,

                Mode,
                Solution,
                [FriendlyName("Video horz")]
                Video_horz,
                [FriendlyName("Video vert")]
                Video_vert,
                [FriendlyName("Source type")]
                Source_type,
                [FriendlyName("Signal strength")]
                Signal_strength,
                [FriendlyName("Horz error")]
                Horz_error,
                [FriendlyName("Vert error")]
                Vert_error,
                [FriendlyName("Depth of burial")]
                Depth_of_burial,
                Magnetization,
                Current,
                [FriendlyName("Current confidence")]
                Current_quality,
                [FriendlyName("Horz confidence")]
                Horz_conf,
                [FriendlyName("Vert confidence")]
                Vert_conf,
                [FriendlyName("Current phase")]
                Phase,
                Frequency,
            }
            /// <summary>
            /// Each bit's position is the index of its label in rejectFlags; bit 14 and bits 17 to
            /// 28 have no member. isAccepted treats bits 30 and 31 as overriding every rejection
            /// bit.
            /// </summary>
            [Flags]
            public enum RejectFlags
            {
                SolutionToLow = 1 << 0,
                VerticalErrorToHigh = 1 << 1,
                HorizontalDisplacementToHigh = 1 << 2,
                HorizontalErrorToHigh = 1 << 3,
                RelativeHeadingToHigh = 1 << 4,
                SignalStrengthToLow = 1 << 5,
                FailsTssSystemQualityTest = 1 << 6,

                VerticalRangeToHigh = 1 << 7,
                LateralRangeToHigh = 1 << 8,
                MinimumCoilStrengthAllToLow = 1 << 9,
                MinimumCoilStrengthAnyToLow = 1 << 10,
                DespikedInNaviEdit = 1 << 11,
                ManuallyRejectedLatVert = 1 << 12,
                ManuallyRejectedCoil = 1 << 13,
                ManuallyRejectedInNaviModel = 1 << 15,

                DataNotNeeded = 1 << 16,

                ProcessedInNaviEdit = 1 << 29,
                AcceptedInNaviEdit = 1 << 30,
                /// <summary>
                /// The underlying type is int, so 1 &lt;&lt; 31 is int.MinValue; casting it to long
                /// sign-extends and sets bits 31 to 63.
                /// </summary>
                ManuallyAcceptedInNaviModel = 1 << 31,
            }
            /// <summary>
            /// Labels indexed by bit position, read by getFlags; bits without a member map to empty
            /// strings, which still appear in the joined text if set.
            /// </summary>
            private readonly string [] rejectFlags = new string[]{
                /* 0 */ "Solution",
                /* 1 */ "VRT Err",
                /* 2 */ "LAT",
                /* 3 */ "LAT Err",
                /* 4 */ "Heading",
                /* 5 */ "Coil strength",
                /* 6 */ "Quality",
                /* 7 */ "VRT",
                /* 8 */ "LAT",
                /* 9 */ "Coil strength",
                /*10 */ "Minimum coil strength (Any) to low",
                /*11 */ "Spike detection",
                /*12 */ "Manual (LAT/VRT)",
                /*13 */ "Manual (Coil)",
                /*14 */ "",
                /*15 */ "NM rejected",

                /*16 */ "Data not needed",
                /*17 */ "",
                /*18 */ "",
                /*19 */ "",
                /*20 */ "",
                /*21 */ "",
                /*22 */ "",
                /*23 */ "",
                /*24 */ "",
                /*25 */ "",
                /*26 */ "",
                /*27 */ "",
                /*28 */ "",
                /*29 */ "Modified",
                /*30 */ "Accepted",
                /*31 */ "NM Accepted",
            };

            /// <summary>
            /// Bitmask of RejectFlags bits, held in a long.
            /// </summary>
            public long nRejectionFlag;

            /// <summary>
            /// Columns always begin with Status, Flags and System in that order; each subclass
            /// calls this first and appends its own readings after them.
            /// </summary>
            public virtual AttributeList getAttributes()
            {
                AttributeList rows = new AttributeList();

                rows.Add(PipetrackerValues.Status, getStatusString());
                rows.Add(PipetrackerValues.Flags, getFlagsString());
                rows.Add(PipetrackerValues.System, getPipetrackerType());

                return rows;
            }
            private string getStatusString()
            {
                if (!isAccepted()) return "REJECTED";
                return "ACCEPTED";
            }
            /// <summary>
            /// For example flags 0x21 (bits 0 and 5) give "Solution;Coil strength", and no set bits
            /// give "&lt;NONE&gt;".
            /// </summary>
            private string getFlagsString()
            {
                List<string> flags = getFlags();
                if (flags.Count == 0) return "<NONE>";
                return string.Join(";", flags);
            }
            /// <summary>
            /// Walks 32 bit positions with a shifting int mask; at i = 31 the mask is int.MinValue,
            /// which widens to a long with bits 31 to 63 set, so any of those bits reports "NM
            /// Accepted".
            /// </summary>
            private List<string> getFlags()
            {
                List<string> flags = new List<string>();
                int v = 1;
                for (int i = 0; i < 32; i++)
                {
                    if ((this.nRejectionFlag & v) != 0)
                    {
                        flags.Add(rejectFlags[i]);
                    }
                    v = v << 1;
                }

                return flags;
            }
            virtual protected string getPipetrackerType() { return "Unknown"; }
            /// <summary>
            /// Each subclass returns its own constant, different from the base value and from every
            /// other subclass.
            /// </summary>
            public virtual int getSerializeID()
            {
                return 199768932;
            }
            /// <summary>
            /// Subclasses call this first, so the rejection flag always comes before their own
            /// fields in the sequence passed to the serializer.
            /// </summary>
            public virtual void serialize(BinarySerializer q)
            {
                q.serialize(ref nRejectionFlag);
            }
            /// <summary>
            /// Two-level quality derived from acceptance: 0 when rejected, 16 when accepted.
            /// </summary>
            public virtual int getQualityClassic()
            {
                if (!isAccepted()) return 0;
                return 16;
            }
            /// <summary>
            /// An acceptance bit (30, or the sign-extended bit 31 and above) wins over any
            /// rejection bit; otherwise any of bits 0 to 28 rejects, and bit 29 alone has no
            /// effect. For example 0x8000 (bit 15) is rejected, 0x40008000 is accepted and 0 is
            /// accepted.
            /// </summary>
            public bool isAccepted()
            {
                if ((this.nRejectionFlag & (long)RejectFlags.ManuallyAcceptedInNaviModel) != 0) return true;
                if ((this.nRejectionFlag & (long)RejectFlags.AcceptedInNaviEdit) != 0) return true;
                if ((this.nRejectionFlag & (long)0x1fffffff) != 0) return false;
                return true;
            }
            /// <summary>
            /// Both column names and values rebuild the attribute list on every call, so they
            /// always reflect the current field values.
            /// </summary>
            public virtual List<string> getColumnNames()
            {
                return getAttributes().getColumns();
            }
            public virtual List<object> getValues(IEnumerable<string> metacolumns)
            {
                return getAttributes().getValues(metacolumns);
            }
            /// <summary>
            /// The base version returns NaN for every name.
            /// </summary>
            public virtual double getDouble(string datatype)
            {
                return double.NaN;
            }
            /// <summary>
            /// Looks the name up among the attributes and returns NaN when it is absent or stored
            /// as text; e.g. on MetaDataTSS350, get("Quality") is NaN because the check code is
            /// added as a string, while get("LAT") returns fLat.
            /// </summary>
            public double get(string datatype)
            {
                var attr = getAttributes().get(datatype) as DoubleAttribute;
                if (attr == null) return double.NaN;
                return attr.val;
            }
        }
        /// <summary>
        /// Readings for a TSS 340 / 440 tracker; its attributes add the check code as text, lateral
        /// and vertical offsets in metres and six coil channels in uV.
        /// </summary>
        public class MetaDataTSS340 : MetaRecord
        {
            public int nCheckCode;
            public float fLat;
            public float fVrt;
            public float fChannel1;
            public float fChannel2;
            public float fChannel3;
            public float fChannel4;
            public float fChannel5;
            public float fChannel6;
            public override AttributeList getAttributes()
            {
                AttributeList rows = base.getAttributes();

                rows.Add(PipetrackerValues.Quality, nCheckCode.ToString());
                rows.Add(PipetrackerValues.LAT, fLat, "m");
                rows.Add(PipetrackerValues.VRT, fVrt, "m");
                rows.Add(PipetrackerValues.Coil_1, fChannel1, "uV");
                rows.Add(PipetrackerValues.Coil_2, fChannel2, "uV");
                rows.Add(PipetrackerValues.Coil_3, fChannel3, "uV");
                rows.Add(PipetrackerValues.Coil_4, fChannel4, "uV");
                rows.Add(PipetrackerValues.Coil_5, fChannel5, "uV");
                rows.Add(PipetrackerValues.Coil_6, fChannel6, "uV");
                return rows;
            }
            protected override string getPipetrackerType() { return "TSS 340 / 440"; }
            public override int getSerializeID()
            {
                return 879456231;
            }
            /// <summary>
            /// The fields follow the base rejection flag in a fixed order; changing that order
            /// changes the sequence handed to the serializer.
            /// </summary>
            public override void serialize(BinarySerializer q)
            {
                base.serialize(q);
                q.serialize(ref nCheckCode);
                q.serialize(ref fLat);
                q.serialize(ref fVrt);
                q.serialize(ref fChannel1);
                q.serialize(ref fChannel2);
                q.serialize(ref fChannel3);
                q.serialize(ref fChannel4);
            }
        }
        /// <summary>
        /// Same readings as the TSS 340 / 440 record plus yaw in degrees, which comes right after
        /// the check code both in the attributes and in the serialization order.
        /// </summary>
        public class MetaDataTSS350 : MetaRecord
        {
            public int nCheckCode;
            public float fYaw;
            public float fLat;
            public float fVrt;
            public float fChannel1;
            public float fChannel2;
            public float fChannel3;
            public float fChannel4;
            public float fChannel5;
            public float fChannel6;
            public override AttributeList getAttributes()
            {
                AttributeList rows = base.getAttributes();

                rows.Add(PipetrackerValues.Quality, nCheckCode.ToString());
                rows.Add(PipetrackerValues.Yaw, fYaw, "deg");
                rows.Add(PipetrackerValues.LAT, fLat, "m");
                rows.Add(PipetrackerValues.VRT, fVrt, "m");
                rows.Add(PipetrackerValues.Coil_1, fChannel1, "uV");
                rows.Add(PipetrackerValues.Coil_2, fChannel2, "uV");
                rows.Add(PipetrackerValues.Coil_3, fChannel3, "uV");
                rows.Add(PipetrackerValues.Coil_4, fChannel4, "uV");
                rows.Add(PipetrackerValues.Coil_5, fChannel5, "uV");
                rows.Add(PipetrackerValues.Coil_6, fChannel6, "uV");
                return rows;
            }
            protected override string getPipetrackerType() { return "TSS 350"; }
            public override int getSerializeID()
            {
                return 657910350;
            }
            public override void serialize(BinarySerializer q)
            {
                base.serialize(q);
                q.serialize(ref nCheckCode);
                q.serialize(ref fYaw);
                q.serialize(ref fLat);
                q.serialize(ref fVrt);
                q.serialize(ref fChannel1);
                q.serialize(ref fChannel2);
                q.serialize(ref fChannel3);
                q.serialize(ref fChannel4);
                q.serialize(ref fChannel5);
                q.serialize(ref fChannel6);
            }
        }
        /// <summary>
        /// Orion readings carry no check code, so these records have no Quality column; confidences
        /// are listed in metres and current and current confidence in mA.
        /// </summary>
        public class MetaDataOrion : MetaRecord
        {
            public float fLat;
            public float fVrt;
            public float fHorzQuality;
            public float fVertQuality;
            public float fCurrent;
            public float fCurrentQuality;
            public float fMagnetization;
            public float fPhase;
            public float fYaw;
            public float fFrequency;
            public override AttributeList getAttributes()
            {
                AttributeList rows = base.getAttributes();

                rows.Add(PipetrackerValues.LAT, fLat, "m");
                rows.Add(PipetrackerValues.VRT, fVrt, "m");
                rows.Add(PipetrackerValues.Horz_conf, fHorzQuality, "m");
                rows.Add(PipetrackerValues.Vert_conf, fVertQuality, "m");
                rows.Add(PipetrackerValues.Current, fCurrent, "mA");
                rows.Add(PipetrackerValues.Current_quality, fCurrentQuality, "mA");
                rows.Add(PipetrackerValues.Magnetization, fMagnetization, "");
                rows.Add(PipetrackerValues.Phase, fPhase, "deg");
                rows.Add(PipetrackerValues.Yaw, fYaw, "deg");
                rows.Add(PipetrackerValues.Frequency, fFrequency, "Hz");
                return rows;
            }
            protected override string getPipetrackerType() { return "Orion"; }
            public override int getSerializeID()
            {
                return 759704214;
            }
            public override void serialize(BinarySerializer q)
            {
                base.serialize(q);
                q.serialize(ref fLat);
                q.serialize(ref fVrt);
                q.serialize(ref fHorzQuality);
                q.serialize(ref fVertQuality);
                q.serialize(ref fCurrent);
                q.serialize(ref fCurrentQuality);
                q.serialize(ref fMagnetization);
                q.serialize(ref fPhase);
                q.serialize(ref fYaw);
                q.serialize(ref fFrequency);
            }
        }
        /// <summary>
        /// Innovatum readings: mode, solution and source type are added as text, while the integer
        /// video percentages are widened to double and become numeric attributes.
        /// </summary>
        public class MetaDataInnovatum : MetaRecord
        {
            public int nMode;
            public int nSolution;
            public int nVideoHorz;
            public int nVideoVert;
            public int nSourceType;
            public float fYaw;
            public float fSignalStrength;
            public float fHorzError;
            public float fVertError;
            public float fDepthOfBurial;
            public float fMagnetization;
            public float fCurrent;
            public float fLat;
            public float fVrt;
            public override AttributeList getAttributes()
            {
                AttributeList rows = base.getAttributes();

                rows.Add(PipetrackerValues.Mode, nMode.ToString());
                rows.Add(PipetrackerValues.Solution, nSolution.ToString());
                rows.Add(PipetrackerValues.Video_horz, nVideoHorz, "%");
                rows.Add(PipetrackerValues.Video_vert, nVideoVert, "%");
                rows.Add(PipetrackerValues.Source_type, nSourceType.ToString());
                rows.Add(PipetrackerValues.Yaw, fYaw, "deg");
                rows.Add(PipetrackerValues.Signal_strength, fSignalStrength, "");
                rows.Add(PipetrackerValues.LAT, fLat, "m");
                rows.Add(PipetrackerValues.VRT, fVrt, "m");
                rows.Add(PipetrackerValues.Horz_error, fHorzError, "m");
                rows.Add(PipetrackerValues.Vert_error, fVertError, "m");
                rows.Add(PipetrackerValues.Depth_of_burial, fDepthOfBurial, "m");
                rows.Add(PipetrackerValues.Magnetization, fMagnetization, "");
                // Current here has an empty unit, unlike Orion's mA, so asString shows the bare
                // number followed by a space.
                rows.Add(PipetrackerValues.Current, fCurrent, "");

                return rows;
            }
            protected override string getPipetrackerType() { return "Innovatum"; }
            public override int getSerializeID()
            {
                return 568956446;
            }
            public override void serialize(BinarySerializer q)
            {
                base.serialize(q);
                q.serialize(ref nMode);
                q.serialize(ref nSolution);
                q.serialize(ref nVideoHorz);
                q.serialize(ref nVideoVert);
                q.serialize(ref nSourceType);
                q.serialize(ref fYaw);
                q.serialize(ref fSignalStrength);
                q.serialize(ref fHorzError);
                q.serialize(ref fVertError);
                q.serialize(ref fDepthOfBurial);
                q.serialize(ref fMagnetization);
                q.serialize(ref fCurrent);
                q.serialize(ref fLat);
                q.serialize(ref fVrt);
            }
        }
        //
        // General properties
        //
        public List<EVector3D> m_vPointsENZ_cm = new List<EVector3D>();
        /// <summary>
        /// Full path given to Load; set only when the chosen reader returns true.
        /// </summary>
        public string m_sPath;
        /// <summary>
        /// m_vPointsENZ_cm, m_vKp, m_vQuality, time and m_vMeta are parallel: entry i of each
        /// describes the same record, and RecalcKp indexes all of them up to m_vKp.Count, so they
        /// must stay equal in length.
        /// </summary>
        public List<double> m_vKp = new List<double>();
        public List<int> m_vQuality = new List<int>();
        public List<DateTime> time = new List<DateTime>();
        public List<MetaRecord> m_vMeta = new List<MetaRecord>();
        public string name;

        public GPipe()
        {
        }
        /// <summary>
        /// Grows bb_cm by every point in cm; with no points the box is left as it was.
        /// </summary>
        public void ExpandBox(EBoundingBox bb_cm)
        {
            foreach (var p in this.m_vPointsENZ_cm)
            {
                bb_cm.Add(p.x, p.y, p.z);
            }
        }

        /// <summary>
        /// Appends the other pipe's records list by list without re-sorting; the lists stay aligned
        /// only if container's own lists are equal in length, and name and path are not copied.
        /// </summary>
        public void Add(GPipe container)
        {
            m_vPointsENZ_cm.AddRange(container.m_vPointsENZ_cm);
            m_vQuality.AddRange(container.m_vQuality);
            m_vKp.AddRange(container.m_vKp);
            time.AddRange(container.time);
            m_vMeta.AddRange(container.m_vMeta);
        }

        /// <summary>
        /// Runs getRecord on every line, drops the lines it rejects, then rebuilds the lists
        /// through UpdateArrays. Returns false only for a missing file; an exception is reported on
        /// the console and does not change the return value.
        /// </summary>
        protected bool Loadpip(string sFile)
        {
            if (!File.Exists(sFile))
                return false;
            
            StreamReader reader = null;
            try
            {
                reader = new StreamReader(sFile);
                string q;
                var temp = new List<PipeRecord>();
                while (null != (q = reader.ReadLine()))
                {
                    var rec = getRecord(q);
                    if (rec != null)
                    {
                        temp.Add(rec);
                    }
                }

                UpdateArrays(temp);
            }
            catch (Exception e)
            {
                Console.WriteLine("*** error reading pip " + sFile + ": " + e.Message);
            }
            // Closed outside the try, so it runs both after success and after a caught exception.
            if (reader != null)
                reader.Close();
            return true;
        }

        /// <summary>
        /// Characters that may be part of a number: digits, minus sign and decimal point; every
        /// other character acts as a separator.
        /// </summary>
        private static bool isnumber(char c, int index)
        {
            if ('0' <= c && c <= '9') return true;
            if (c == '-') return true;
            if (c == '.') return true;

            return false;
        }
        /// <summary>
        /// Turns one pip line into a record. Expected numeric columns are year, month, day, hour,
        /// minute, second, E, N, KP, Z, then an optional quality and an optional rejection flag; 10
        /// to 12 columns are accepted and any other count returns null.
        /// </summary>
        public static PipeRecord getRecord(string q)
        {
            bool b = false;
            // v holds E, N, KP, Z and quality; qi stays long.MinValue when there is no rejection
            // column, which the record builder below treats as the flag being absent.
            double[] v = new double[] {0,0,0,0,-1 << 31};
            long qi = long.MinValue;

            NumberStyles style = NumberStyles.Float;
            CultureInfo culture = CultureInfo.InvariantCulture;

            StringBuilder sb = new StringBuilder(100); //Pre-Alloc for anticipated number of characters
            bool lastWasNonNumber = true;
            for (int i = 0; i < q.Length; i++)
            {
                char c = q[i];
                // Within the first 19 characters (date and time up to whole seconds) every
                // non-digit becomes a blank, so separators such as ':', '.', '-' or '/' split
                // fields instead of becoming decimal points or minus signs. In
                // "2020:12:31:23:59:11.123" the '.' sits at index 19 and survives, giving tokens
                // 2020 12 31 23 59 11.123.
                if (i < 19)
                {
                    if ('0' <= c &&c<= '9')
                    {
                        //All first numbers are without separators and spaces. Ignore them all, and trim start to be numerbers only
                        
                    }
                    else
                    {
                        c = ' ';
                    }
                }


                // Runs of number characters form tokens; any run of other characters collapses
                // into one space, and no leading space is written because lastWasNonNumber starts
                // true.
                if (isnumber(c,i))
                {
                    sb.Append(c);
                    lastWasNonNumber = false;
                    continue;
                }
                else
                {
                    if (!lastWasNonNumber)
                    {
                        sb.Append(' ');
                        lastWasNonNumber = true;
                    }
                }
            }
            // A line ending in non-number characters leaves a trailing empty token, which still
            // counts toward a.Length.
            string[] a = sb.ToString().Split(' ');

            // For example "2020:12:31:23:59:11.123\t500000\t6000000\t122\t33\t16" yields 11
            // tokens: the six date parts, E 500000, N 6000000, KP 122, Z 33 and quality 16.
            if (a.Length >= 10 && a.Length <= 12) // Type 4 ECP RT builds a file with 10 columns :(
            {
                b = true;
                double year, month, day, hour, minute, second;
				b &= double.TryParse(a[0], style, culture, out year);
                b &= double.TryParse(a[1], style, culture, out month);
                b &= double.TryParse(a[2], style, culture, out day);
                b &= double.TryParse(a[3], style, culture, out hour);
                b &= double.TryParse(a[4], style, culture, out minute);
                b &= double.TryParse(a[5], style, culture, out second);
				b &= double.TryParse(a[6], style, culture, out v[0]);
				b &= double.TryParse(a[7], style, culture, out v[1]);
				b &= double.TryParse(a[8], style, culture, out v[2]);
				b &= double.TryParse(a[9], style, culture, out v[3]);

                // Built before b is checked, so a date field that failed to parse stays 0 and the
                // DateTime constructor throws instead of the method returning null; Loadpip
                // catches that exception.
                DateTime dt = new DateTime((int)year, (int)month, (int)day, (int)hour, (int)minute, 0); // we picked up some precision errors in creation
                dt = dt.AddSeconds(second);

                // Ten columns means there is no quality column, so quality defaults to 15.
                if (a.Length < 11)
                {
                    v[4] = 15;
                }

                if (a.Length >= 11)
                {
                    b &= double.TryParse(a[10], style, culture, out v[4]);
                }
                if (a.Length >= 12)
                {
                    b &= long.TryParse(a[11], style, culture, out qi); 
                }
                if (b)
                {
                    PipeRecord pr = new PipeRecord();
                    // Converts metres to cm; KP (v[2]) sits between N and Z in the column order,
                    // so the point takes the 7th, 8th and 10th columns. In the example above,
                    // 500000, 6000000 and 33 give (50000000, 600000000, 3300) with KP 122.
                    pr.p = new EVector3D(v[0] * 100, v[1] * 100, v[3] * 100);
                    pr.kp = v[2];
                    pr.quality = (int)v[4];
                    pr.date = dt;
                    // Without a flag column, quality 16 gives int.MinValue, which as a long sets
                    // bit 31 (ManuallyAcceptedInNaviModel) and above, so isAccepted is true; any
                    // other quality gives 0x8000 (bit 15, ManuallyRejectedInNaviModel), so the
                    // record counts as rejected.
                    pr.rejectionflag = (qi==long.MinValue)? ((pr.quality == 16) ? int.MinValue : 0x8000) : qi;   //Set as if we had a TSS340 data   
                    return pr;
                }
            }
            return null;
        }

        /// <summary>
        /// Scans m_vKp for a place where it decreases; a NaN also counts as a break, since every
        /// comparison with NaN is false. Because of the Conditional attribute, calls to it are
        /// removed from builds that do not define DEBUG.
        /// </summary>
        [Conditional("DEBUG")]
        public void CheckKpContinuous()
        {
            bool bContinuous = true;
            for (int i = 1; i < m_vKp.Count; i++)
            {
                if (!(m_vKp[i] >= m_vKp[i - 1]))
                {
                    bContinuous = false;
                    break;
                }
            }
        }

        /// <summary>
        /// Takes the first three numeric tokens of each line as E, N, Z in metres and stores them
        /// in cm. Lines with fewer than three are ignored. The records get no KP or time, and the
        /// quality a pip line without one gets (15).
        /// </summary>
        protected bool Loadnep(string sFile)
        {
            if (!File.Exists(sFile))
                return false;

            bool b = false;
            StreamReader reader = null;
            // Reused across lines; a line is stored only after it fills all three slots, so values
            // left over from an earlier line are never used.
            double[] v = new double[3];
            try
            {
                reader = new StreamReader(sFile);
                NumberStyles style = NumberStyles.Float;
                CultureInfo culture = CultureInfo.InvariantCulture;
                string q;
                var temp = new List<PipeRecord>();
                while (null != (q = reader.ReadLine()))
                {
                    int nParsed = 0;
                    // Splits on single spaces only, so repeated spaces give empty tokens that fail
                    // to parse and are skipped, while tab-separated values stay in one token and
                    // fail as a whole.
                    foreach (var w in q.Split(' '))
                    {
                        if (double.TryParse(w, style, culture, out v[nParsed]))
                        {
                            nParsed++;
                            if (nParsed == 3)
                                break;
                        }
                    }
                    // Flag 0x8000 is bit 15, so isAccepted returns false for every record loaded
                    // from a nep file.
                    if (nParsed == 3)
                        temp.Add(new PipeRecord { p = new EVector3D(v[0] * 100, v[1] * 100, v[2] * 100), quality = 15, rejectionflag = 0x8000 });
                }
                UpdateArrays(temp);
                b = true;
            }
            catch (Exception e)
            {
                Console.WriteLine("*** error reading nep " + sFile + ": " + e.Message);
            }
            if (reader != null)
            {
                reader.Close();
                reader = null;
            }
            return b;
        }
        /// <summary>
        /// Picks the reader by case-insensitive extension; a null path or any other extension
        /// returns false, and name and m_sPath change only when the reader returns true.
        /// </summary>
        public bool Load(string sFile)
        {
            if (sFile == null)
                return false;

            bool b = false;
            if (!b && sFile.ToLower().EndsWith(".nep"))
                b = Loadnep(sFile);
            if (!b && sFile.ToLower().EndsWith(".pip"))
                b = Loadpip(sFile);

            if (b)
            {
                name = Path.GetFileName(sFile);
                m_sPath = sFile;
            }

            return b;
        }

        /// <summary>
        /// For each stored record, projects its E and N (converted from cm to metres) through kpp
        /// and takes the projected KP, keeping the old KP when the projection is null; the other
        /// fields are carried over. A null kpp returns zero counts and leaves the pipe unchanged.
        /// </summary>
        public recalcresult RecalcKp(IKpProvider kpp)
        {
            recalcresult rr = new recalcresult();

            if (kpp != null)
            {
                var temp = new List<PipeRecord>();

                int n = m_vKp.Count;
                EVector2D old_pt = new EVector2D();
                for (int i = 0; i < n; i++)
                {
                    var p = m_vPointsENZ_cm[i];
                    PipeRecord pr = new PipeRecord();

                    double dKp = m_vKp[i];
                    old_pt.x = p.x / 100.0;
                    old_pt.y = p.y / 100.0;
                    OrthogonalProjection q = kpp.PositionToKp(old_pt);
                    if (q != null)
                        dKp = q.KP;

                    pr.kp = dKp;
                    pr.p = p;
                    pr.quality = m_vQuality[i];
                    pr.date = time[i];
                    // Only the rejection flag carries over; after UpdateArrays every m_vMeta entry
                    // is a base MetaRecord.
                    pr.rejectionflag = m_vMeta[i].nRejectionFlag;
                    
                    temp.Add(pr);

                    // Compared against m_vKp before UpdateArrays replaces it, so the rebuild has
                    // to wait until the loop ends. E.g. old KP 1.0 and new 1.0000005 give d =
                    // 5e-7: not counted as changed, but still kept as the biggest change if
                    // nothing larger occurs.
                    double d = Math.Abs(pr.kp - m_vKp[i]);
                    if (d > rr.dBiggestChange) rr.dBiggestChange = d;
                    if (d > 0.00001) rr.nNumChanged++;
                }

                // Changed KPs can move records to new positions when the lists are sorted again.
                UpdateArrays(temp);

            }
            return rr;
        }

        /// <summary>
        /// Rebuilds all five lists from v, sorting by KP first only when at least 95% of the
        /// records (integer percent) have a nonzero KP. E.g. 19 of 20 gives 95 and sorts; 18 of 20
        /// gives 90 and keeps file order. An empty v just empties every list.
        /// </summary>
        private void UpdateArrays(List<PipeRecord> v)
        {
            //Determine amount of nonzero kps:
            int nNonZeroKp = 0;
            for (int i = 0; i < v.Count; i++)
            {
                if (v[i].kp != 0) nNonZeroKp++;
            }
            if (v.Count > 0 && nNonZeroKp * 100 / v.Count >= 95)
            {
                // List.Sort is not stable, so records with equal KP may change their relative
                // order.
                v.Sort(); // updates time sequence among other things
            }

            //
            // Copy to array's
            //
            m_vPointsENZ_cm = new List<EVector3D>(v.Count);
            // New lists are created rather than cleared, so any reference held elsewhere to an old
            // list keeps its old contents.
            m_vKp = new List<double>(v.Count);
            m_vQuality = new List<int>(v.Count);
            time = new List<DateTime>(v.Count);
            m_vMeta = new List<MetaRecord>(v.Count);

            foreach (var xt in v)
            {
                m_vPointsENZ_cm.Add(xt.p);
                m_vKp.Add(xt.kp);
                m_vQuality.Add(xt.quality);
                time.Add(xt.date);
                // Each entry becomes a fresh base MetaRecord holding only the rejection flag, so
                // its System attribute reads "Unknown" and it has no tracker readings.
                m_vMeta.Add(new MetaRecord() { nRejectionFlag = xt.rejectionflag });
            }
        }

        
    }
}
