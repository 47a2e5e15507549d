/*
 * Scores each point by its vertical distance to a named survey surface, such as the median or
 * minimum grid. The work runs on the CPU, not in an OpenCL kernel. DoCalc finds the chosen surface
 * in the survey, falling back to the current geometry mode, then drapes every point's XY onto it
 * to read the surface height and subtracts the point's own height. The Surface name is shared by
 * DoCalc, the Value property, the grid's list entry and serialization, and it is saved under the
 * name "Value". Survey has to be assigned before DoCalc or AvailableSurfaces does any work.
 */
using AlvetroUtils = Alvetro.Utils;
using EOpenCL.OpenCL;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.DTM.Maps;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;
using Alvetro.Common.ESerializer;

namespace NaviModel.EC3D
{
    public sealed class DistanceToSurface : CleaningMethod
    {
        public float Diameter_cm;
        public DBSurvey Survey;
        /// <summary>
        /// Name of the surface to measure against; DoCalc can replace it with the current geometry
        /// mode's name when no surface of this name exists.
        /// </summary>
        public string Surface = "Median";

        /// <summary>
        /// Backing variable for the grid's surface list, which binds by member name; its change
        /// handler copies it into Surface through Value.
        /// </summary>
        private string _valTemp = string.Empty;


        public DistanceToSurface()
        {
            LeftPercent = 1;
            RightPercent = 1;
            LeftInterSection = 10;
            RightInterSection = 10;
            // Marks this method as CPU-only, which matches the empty OpenCL function name below.
            IsOpenCl = false;
        }

        public override string ToString()
        {
            return "Distance to surface";
        }

        public override string OpenCLFunctionName()
        {
            return string.Empty;
        }

        /// <summary>
        /// Only globalInputPoints (packed x,y,z doubles) and rejectedArray are used; the engine and
        /// node arguments are ignored. It returns null when Survey or the points are missing.
        /// </summary>
        protected override float[] DoCalc(EOpenCLEC3DEngine removeNoiseCL, int[] inputNodeInformation, float[] inputPoints, double[] globalInputPoints, int nodelength, int destinationIndex, int nodeInformationCount, bool[] rejectedArray)
        {
            var hasRejectedArray = rejectedArray != null;
            if (Survey == null)
            {
                return null;
            }

            if (globalInputPoints == null)
            {
                return null;
            }

            GeometryMapDisplayer currSurf = null;
            foreach (var surf in Survey.disps)
            {
                if (surf.name() == Surface)
                {
                    currSurf = surf;
                    break;
                }
            }

            // Falls back to the survey's current geometry mode and records its name, so later
            // GetDTMZ calls and saves use that surface.
            if (currSurf == null)
            {
                currSurf = Survey.m_currentGeometryMode;
                Surface = currSurf.name();
            }

            List<EVector3D> drapedPoints = getDrapedPoints(globalInputPoints);
            int pointCount = globalInputPoints.Length / 3;

            // Rejected points are skipped and keep the array's default of 0.
            var res = new float[pointCount];
            var isStdSurface = Surface == "Std";
            for (var i = 0; i < pointCount; i++)
            {
                if (!hasRejectedArray || !rejectedArray[i])
                {
                    // The "Std" surface holds a spread, not a height, so its value at the point is
                    // used directly instead of a difference.
                    if (isStdSurface)
                    {
                        res[i] = (float)drapedPoints[i].z;
                        continue;
                    }

                    // Positive when the surface lies above the point, e.g. surface z 10.3 and
                    // point z 10.0 give 0.3.
                    res[i] = (float)(drapedPoints[i].z - globalInputPoints[3 * i + 2]);
                }
            }

            return res;
        }

        /// <summary>
        /// Builds one vector per x,y pair with z = 0, then lets the survey fill in each z from the
        /// DTM named by Surface, in place, keeping the list order equal to the point order.
        /// </summary>
        private List<EVector3D> getDrapedPoints(double[] globalInputPoints)
        {
            List<EVector3D> ptsList = new List<EVector3D>(globalInputPoints.Length / 3);
            for (var i = 0; i < globalInputPoints.Length; i += 3)
            {
                double x = globalInputPoints[i];
                double y = globalInputPoints[i + 1];
                ptsList.Add(new EVector3D(x, y, 0));
            }

            ((BaseSurvey)Survey).GetDTMZ(ptsList, 0, null, Surface);
            return ptsList;
        }

        public override string GetMethodCleanInfo()
        {
            return
                "" +
                $"Method name={this};" +
                $"Minimum distance={EUtil.FormatWithZUnit(MinThresshold * 0.01)};" +
                $"Maximum distance={EUtil.FormatWithZUnit(MaxThresshold * 0.01)};" +
                $"Search diameter={EUtil.FormatWithZUnit(Diameter_cm * 0.01)}";
        }


        public override Control GetPropertiesControl()
        {
            return null;
        }

        public override void UpdateHistogram(UserControlHistogramView hw)
        {
            hw.labelScale = GlobalUnitScheme.GetZUnitScale() * 1.0 / _histogramMultiplier;
            var (minThres, maxThres) = GetThresholdsForHist();
            hw.SetHistogram(PreviewHistogram, minThres, maxThres);
            hw.xUnits = GlobalUnitScheme.GetZUnitShortName();
        }

        public override string GetDisplayString()
        {
            return string.Empty;
        }

        public List<string> AvailableSurfaces()
        {
            // Keeps only the five statistical surface names that DoCalc can measure against; it
            // dereferences Survey, so Survey must not be null.
            return Survey.getSurfaces().Where(x => x == "Median" || x == "Average" || x == "Maximum" || x == "Minimum" || x == "Std").ToList();
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            dynamicEntry deSurf = dgc.addList("Surface type", nameof(_valTemp), (IEnumerable<string>)AvailableSurfaces(), "Choose surface type")
                .setReadOnly(false);
            // Selecting a list item routes through Value, which ignores null, so an empty
            // selection does not clear Surface.
            deSurf.onChanged += () => { Value = _valTemp; };

            dynamicEntry deMinThres = ((dynamicEntry)dgc.addDoubleWithXYUnit("Min. distance", nameof(MinThresshold), 0.01, "Min. distance to surface"))
                .setReadOnly(false);
            // If the new minimum reaches the maximum, it is moved 100 stored units (1 metre at the
            // 0.01 scale) below it.
            deMinThres.onChanged += () =>
            {
                if (MinThresshold >= MaxThresshold)
                {
                    MinThresshold = MaxThresshold - 100.0;
                }
            };

            dynamicEntry deMaxThres = ((dynamicEntry)dgc.addDoubleWithXYUnit("Max. distance", nameof(MaxThresshold), 0.01, "Max. distance to surface"))
                .setReadOnly(false);
            // A maximum at or below the minimum is pushed 100 units above it.
            deMaxThres.onChanged += () =>
            {
                if (MaxThresshold <= MinThresshold)
                {
                    MaxThresshold = MinThresshold + 100.0;
                }
            };
        }

        /// <summary>
        /// Unlike the other methods, no diameter is stored; the surface name is written between the
        /// flags and the optional fields, with "Median" as its default.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            ser.SerializeDouble(ref MinThresshold, nameof(MinThresshold), 0);
            ser.SerializeDouble(ref MaxThresshold, nameof(MaxThresshold), 0);
            ser.SerializeBool(ref IsAbsoluteMethod, nameof(IsAbsoluteMethod), false);

            if (ser.IsSaving())
            {
                // Value returns the string Surface, so the cast holds; the name is saved under the
                // key "Value" rather than "Surface".
                string val = (string)Value;
                ser.SerializeString(ref val, nameof(Value), "Median");
                if (LeftPercent.HasValue)
                {
                    float leftPercent = (float)LeftPercent;
                    ser.SerializeFloat(ref leftPercent, nameof(LeftPercent));
                }

                if (LeftInterSection.HasValue)
                {
                    int leftInterSection = LeftInterSection.Value;
                    ser.SerializeInt(ref leftInterSection, nameof(LeftInterSection), 10);
                }

                if (RightPercent.HasValue)
                {
                    float rightPercent = (float)RightPercent;
                    ser.SerializeFloat(ref rightPercent, nameof(RightPercent));
                }

                if (RightInterSection.HasValue)
                {
                    int rightInterSection = RightInterSection.Value;
                    ser.SerializeInt(ref rightInterSection, nameof(RightInterSection), 10);
                }
            }

            if (ser.IsLoading())
            {
                // Reads into a local and assigns through Value, so a null read leaves the current
                // Surface unchanged.
                string val = string.Empty;
                ser.SerializeString(ref val, nameof(Value), "Median");
                Value = val;
                // Properties cannot be passed by ref, so each nullable is read into a local and
                // written back, and only when the constructor has given it a value.
                if (LeftPercent.HasValue)
                {
                    float leftPercent = (float)LeftPercent;
                    ser.SerializeFloat(ref leftPercent, nameof(LeftPercent));
                    LeftPercent = leftPercent;
                }

                if (LeftInterSection.HasValue)
                {
                    int leftInterSection = LeftInterSection.Value;
                    ser.SerializeInt(ref leftInterSection, nameof(LeftInterSection), 10);
                    LeftInterSection = leftInterSection;
                }

                if (RightPercent.HasValue)
                {
                    float rightPercent = (float)RightPercent;
                    ser.SerializeFloat(ref rightPercent, nameof(RightPercent));
                    RightPercent = rightPercent;
                }

                if (RightInterSection.HasValue)
                {
                    int rightInterSection = RightInterSection.Value;
                    ser.SerializeInt(ref rightInterSection, nameof(RightInterSection), 10);
                    RightInterSection = rightInterSection;
                }
            }
        }

        public override string GetTypeName()
        {
            return nameof(DistanceToSurface);
        }

        /// <summary>
        /// The setter casts directly to string, so Value must be given a string or null.
        /// </summary>
        public override object Value
        {
            get => Surface;
            set
            {
                if (value != null)
                {
                    Surface = (string)value;
                }
            }
        }

        public override float? LeftPercent { get; set; }
        public override float? RightPercent { get; set; }
        public override int? LeftInterSection { get; set; }
        public override int? RightInterSection { get; set; }
    }
}
