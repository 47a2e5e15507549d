/*
 * Gathers the inputs for drawing a map and shading it, and describes how contour lines are set up.
 * DrawEnv is a loose bag of inputs. PrepareData.FromDrawEnv copies those inputs, plus the colour
 * map, geometry map, database and map info reached through dbtree, into a snapshot. It returns
 * null if reading them throws or if a required reference is missing. Both classes turn a 0..4095
 * angle code into degrees before calling LightSettings. ContourSettings pairs a minor and a major
 * IsoSettings for the property grid, serialization and change hashing, while IsoSet and
 * ContourData hold the generated vertex and index arrays.
 */
using System;
using System.Collections.Generic;
using Alvetro.Common.DTM;
using Alvetro.Common.MGeometry;
using System.Drawing;
using Alvetro.Utils;
using Alvetro.Common.DTM.Maps;
using SelroNor;
using static SelroNor.dynamicGridContent;
using Alvetro.Common.ESerializer;

namespace CaltaTec.Maps
{
    public class DrawEnv
    {
        public LightSettings lightSettings;
        public IPalette pal;
        public bool needRawBeams = false;
        public ContourSettings contourSettings;
        public GLParameters glp;
        public DBTree dbtree;

        /// <summary>
        /// The angle code is scaled linearly from 0..4095 to 0..180 degrees, so 4095 gives 180 and
        /// 2048 gives about 90.02. lightSettings must be set, because nothing here checks it.
        /// </summary>
        internal EVector3D applyLight(EVector3D rgb, int nAngle)
        {
            /* Angle = 00 -> Normal is useless - no data at all, probably
             */
            double angle_degrees = nAngle * 180.0 / 4095.0;
            return lightSettings.applyLight(rgb, angle_degrees);
        }
    }

    public class PrepareData
    {
        private readonly IPalette pal;
        public LightSettings lightSettings;
        public GLParameters glp;
        public bool fillSecondary;
        public ContourSettings contourSettings;
        public DBTree dbtree;
        public ColorMapDisplayer m_currentColor;
        public GeometryMapDisplayer m_currentGeometryMap;
        public Alvetro.Common.DTM.NaviModelBaseDB db;
        public Alvetro.Common.DTM.Maps.Helpers.mapInfo m_mapInfo;
        public long modelCellSize_cm;

        /// <summary>
        /// The constructor is private, so the only way to get an instance is FromDrawEnv, which
        /// always runs isValid.
        /// </summary>
        private PrepareData(IPalette pal)
        {
            this.pal = pal;
        }
        /// <summary>
        /// A null de, dbtree or db throws inside the try, and the exception is swallowed, so
        /// callers only ever see null. Every caller must check the result.
        /// </summary>
        static public PrepareData FromDrawEnv(DrawEnv de)
        {
            try
            {
                PrepareData self = new PrepareData(de.pal);
                self.lightSettings = de.lightSettings;
                // When glp is null, fillSecondary stays false, and isValid then rejects the
                // snapshot anyway.
                if (de.glp != null)
                {
                    self.glp = de.glp;
                    self.fillSecondary = de.glp.StaticPar.m_bFillSecondary;
                }
                self.contourSettings = de.contourSettings;
                self.dbtree = de.dbtree;
                self.m_currentColor = de.dbtree.m_currentColor;
                self.m_currentGeometryMap = de.dbtree.m_currentGeometryMap;
                self.db = de.dbtree.db;
                self.m_mapInfo = de.dbtree.db.m_mapInfo;
                self.modelCellSize_cm = de.dbtree.db.cellSize;

                if (!self.isValid()) return null;

                return self;
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Only the references needed for drawing are checked. contourSettings may still be null
        /// and modelCellSize_cm may be zero in an instance that passes.
        /// </summary>
        bool isValid()
        {
            if (pal == null)
                return false;
            if (lightSettings == null)
                return false;
            if (glp == null)
                return false;
            if (dbtree == null)
                return false;
            if (m_currentColor == null)
                return false;
            if (m_currentGeometryMap == null)
                return false;
            if (db == null)
                return false;
            if (m_mapInfo == null)
                return false;

            return true;
        }

        /// <summary>
        /// This does the same 0..4095 to degrees scaling as DrawEnv.applyLight but accepts a
        /// double, so fractional codes keep their precision.
        /// </summary>
        public EVector3D applyLight(EVector3D rgb, double nAngle)
        {
            /* Angle = 00 -> Normal is useless - no data at all, probably
             */
            double angle_degrees = nAngle * 180.0 / 4095.0;
            return lightSettings.applyLight(rgb, angle_degrees);
        }
        public int[] getColors()
        {
            // isValid has already ensured pal is non-null before any instance is handed out.
            return pal.getColors();
        }
    }
    
    public class ContourSettings : SelroNor.dynamicGridContent.IPropertyHost, Alvetro.Common.ESerializer.ESerializable
    {
        /// <summary>
        /// The defaults are an interval of 1.0 at 1 px for minors and 10.0 at 2 px for majors, so
        /// by default every tenth minor level coincides with a major level.
        /// </summary>
        public IsoSettings minors = new IsoSettings("Minors", 1.0, 1);
        public IsoSettings majors = new IsoSettings("Majors", 10.0, 2);

        #region not so random
        /// <summary>
        /// Majors are added to the grid before minors, which is the reverse of the order used for
        /// serialization.
        /// </summary>
        public void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addClass(majors);
            dgc.addClass(minors);
        }

        public string GetTypeName()
        {
            return GetType().Name;
        }

        public class IsoSettings : SelroNor.dynamicGridContent.IPropertyHost, ESerializable
        {
            public virtual Alvetro.Common.Model.Survey.IsoSettings EModel { get; set; } 
                
            /// <summary>
            /// Only the enabled flag is always listed. The interval, colour and thickness rows
            /// appear only if the set is enabled at the moment the grid content is built.
            /// </summary>
            public void GetDynamicGrid(dynamicGridContent dgc)
            {
                dgc.addBool(EModel.name, EModel, "enabled");
                if (EModel.enabled)
                {
                    // The interval is shown in the global Z unit, using that unit's short name and
                    // scale.
                    dgc.addDouble("- Interval", EModel, "interval", GlobalUnitScheme.GetZUnitShortName(), GlobalUnitScheme.GetZUnitScale(), EUtil.numDecimals());
                    dgc.addColor("- Color", EModel, "color");
                    dgc.addSlider("- Thickness", EModel, "thickness_px", "px", 1.0, 1.0, 10.0);
                }
            }
            
            /// <summary>
            /// The colour starts as black and enabled keeps the model's own default.
            /// </summary>
            public IsoSettings(String name, double interval, double thickness_px)
            {
                EModel = new Alvetro.Common.Model.Survey.IsoSettings()
                {
                    name = name,
                    interval = interval,
                    thickness_px = thickness_px,
                    color = Color.Black
                };
            }

            /// <summary>
            /// This is a 397-multiply and XOR fold of enabled, interval, colour and thickness. The
            /// name is left out, so renaming a set does not change its hash.
            /// </summary>
            public int hash()
            {
                return  ((((0 * 397)
                    ^ EModel.enabled.GetHashCode()) * 397 
                    ^ EModel.interval.GetHashCode()) * 397 
                    ^ EModel.color.GetHashCode()) * 397
                    ^ EModel.thickness_px.GetHashCode();
            }

            /// <summary>
            /// Each field is read and written through getter and setter lambdas on EModel. The
            /// colour and thickness calls also pass the values Color.Black and 1.0.
            /// </summary>
            public void Serialize(ESerializer ser)
            {
                ser.SerializeString(() => EModel.name, (string n) => EModel.name = n, "name");
                ser.SerializeBool(() => EModel.enabled, (bool n) => EModel.enabled = n, "enabled");
                ser.SerializeColor(() => EModel.color, (System.Drawing.Color n) => EModel.color = n, "color", Color.Black);
                ser.SerializeDouble(() => EModel.interval, (double n) => EModel.interval = n, "interval");
                ser.SerializeDouble(() => EModel.thickness_px, (double n) => EModel.thickness_px = n, "thickness_px", 1.0);
            }

            public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
            {
            }

            public string GetTypeName()
            {
                return GetType().Name;
            }
        }

        /// <summary>
        /// The two set hashes are combined in order, minors then majors, so swapping the two sets'
        /// settings gives a different value.
        /// </summary>
        public int hash()
        {
            return ((0 * 397) ^ minors.hash()) * 397 ^ majors.hash();
        }

        public void Serialize(ESerializer ser)
        {
            // The keys "Minors" and "Majors" match the names given to the two sets in their field
            // initialisers.
            ser.SerializeSerializable(minors, "Minors");
            ser.SerializeSerializable(majors, "Majors");
        }

        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {
        }
        #endregion
    }


    /// <summary>
    /// Each IsoSet pairs one set's settings with its generated contour geometry: float coordinates
    /// plus uint indices into them.
    /// </summary>
    public class IsoSet
    {
        public ContourSettings.IsoSettings settings;

        public float[] contourPoints;
        public uint[] contourIndexes;
    }
    public class ContourData
    {
        public IsoSet minors;
        public IsoSet majors;
    }
}
