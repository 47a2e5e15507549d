/*
 * Derives a value scale factor and a depth-map flag from a surface map name. The name is
 * lower-cased and tested against known suffixes, and then against the NaviEdit prefix. The factor
 * is fixed at construction, and only ScaleDefaultMapScaling changes it later.
 */
namespace NaviModel.DTM.Exporters
{
    using SelroNor;
    using Alvetro.Utils;
    using System.Globalization;

    public class SurfaceScaling : ISurfaceScaling
    {
        private bool _isDepthMap;
        private string _mapName = string.Empty;
        private double _scaleFactor = 1.0;
        /// <summary>
        /// Factor 1.0 with an empty name; _isDepthMap keeps its default of false.
        /// </summary>
        public SurfaceScaling()
        {
            this._mapName = string.Empty;
            this._scaleFactor = 1.0;
        }

        public SurfaceScaling(string surfaceMapName)
        {
            this._mapName = surfaceMapName;
            // The out parameter writes straight into _isDepthMap.
            this._scaleFactor = GetScalingFromSurfaceMap(this._mapName, out this._isDepthMap);
        }

        /// <summary>
        /// Checks run in order and the first match wins. For example, "rejectedcount.map" also ends
        /// with "count.map" and is caught by the first branch, which gives 1.0 either way.
        /// </summary>
        private double GetScalingFromSurfaceMap(string mapName, out bool isDepthMap)
        {
            isDepthMap = false;
            string mapNameLower = mapName.ToLower(CultureInfo.InvariantCulture);
            if (mapNameLower.EndsWith("intensity.map") ||
                mapNameLower.EndsWith("count.map") ||
                mapNameLower.EndsWith("rejectedcount.map") ||
                mapNameLower.EndsWith("deletedcount.map"))
            {
                return 1.0;
            }
            else if (mapNameLower.EndsWith("backscatter.map") ||
                     mapNameLower.EndsWith("backscatterequalized.map") ||
                     mapNameLower.EndsWith("quality.map"))
            {
                return 0.001;
            }
            else if (mapNameLower.EndsWith("depth.map") ||
                     mapNameLower.EndsWith("median.map") ||
                     mapNameLower.EndsWith("avg.map") ||
                     mapNameLower.EndsWith("max.map") ||
                     mapNameLower.EndsWith("min.map"))
            {
                isDepthMap = true;
                // The depth factor is 0.01 times the Z value that GlobalUnitScheme returns for
                // 1.0. If that call returns 1.0, the factor is 0.01.
                double unitScale = GlobalUnitScheme.GetZValue(1.0);
                return 0.01 * unitScale;
            }
            else if (mapNameLower.EndsWith("std.map"))
            {
                return 0.001;
            }
            else if (mapNameLower.EndsWith("variance.map"))
            {
                return 0.0001;
            }
            else if (mapNameLower.EndsWith("tvu.map") ||
                     mapNameLower.EndsWith("thu.map"))
            {
                // Uses the reciprocal of TPUReader.TPUScale. Under double arithmetic, a scale of 0
                // gives infinity.
                double scale = TPUReader.TPUScale;
                return 1.0 / scale;
            }
            else if (mapNameLower.StartsWith("naviedit://"))
            {
                if (mapNameLower.Contains(".sidescani"))
                {
                    return 1.0;
                }
                else if (mapNameLower.Contains(".sidescanr"))
                {
                    return 0.000001;
                }
                else if (mapNameLower.Contains(".sidescana"))
                {
                    return 0.000001;
                }
            }

            // Any name that matches no earlier rule, including a NaviEdit name without one of the
            // three markers, gets 0.01 and is flagged as a depth map.
            isDepthMap = true;
            return 0.01;
        }

        public double ScaleFactor
        {
            get
            {
                return _scaleFactor;
            }
        }

        public bool IsDepthMap
        {
            get
            {
                return _isDepthMap;
            }
        }

        /// <summary>
        /// Multiplies the current factor, so repeated calls compound.
        /// </summary>
        public void ScaleDefaultMapScaling(double additionalScaling)
        {
            _scaleFactor *= additionalScaling;
        }

        public string MapName
        {
            get
            {
                return _mapName;
            }
        }
    }
}
