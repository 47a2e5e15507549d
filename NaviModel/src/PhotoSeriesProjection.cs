using Alvetro.Common.MGeometry;
using NaviModel.ProjectTree;
using NaviModel.VideoImaging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel
{
    /// <summary>
    /// The project's image series laid onto the terrain (NMCM, the NaviModel camera model): one
    /// camera setup per series and, per picture, where the vehicle was when it was taken and
    /// roughly where the picture lands on the surface, that is where the camera's optical axis
    /// meets the current DTM. Lists m_CameraSetupList and m_CameraListofPictureInformationList share
    /// their index.
    /// </summary>
    public class PhotoSeriesProjection
    {
        /// <summary>Image file endings, upper case with the dot.</summary>
        public static readonly string[] ImageExtensions = { ".JPG", ".JPEG", ".PNG", ".BMP", ".TIF", ".TIFF" };

        public class PictureInformation
        {
            public string fn;
            public DateTime time;
            public EVector3D PicturePositionROV;
            public EVector3D ApproxPositionOnSurface;
        }

        public bool m_isInitialized = false;
        public List<CameraParameters> m_CameraSetupList = new List<CameraParameters>();
        public List<List<PictureInformation>> m_CameraListofPictureInformationList = new List<List<PictureInformation>>();

        private readonly List<ImagingSeries> m_series;

        public PhotoSeriesProjection(List<ImagingSeries> series)
        {
            m_series = series;
        }

        /// <summary>
        /// Places every picture whose file name holds its time: the vehicle's position at that time
        /// from the project's tracks, the surface point from the current survey. Pictures with no
        /// position or no surface hit are left out. True (and m_isInitialized) when at least one
        /// picture could be placed; otherwise a later call may try again.
        /// </summary>
        public bool InitializeNMCM()
        {
            List<ETrack> tracks = GlobalSingleton.DataModel.getSelectablesLazyBreadth<ETrack>().ToList();
            DBSurvey sur = GlobalSingleton.DataModel.GetSurvey() as DBSurvey;
            var setups = new List<CameraParameters>();
            var pictures = new List<List<PictureInformation>>();
            foreach (ImagingSeries series in m_series)
            {
                var list = new List<PictureInformation>();
                foreach (string fn in series.ImagePaths)
                {
                    DateTime time = ImagingSeriesManager.GetDateTimeFromPath(fn);
                    if (time == DateTime.MinValue)
                        continue;
                    TrackRecord rec = ETrack.GetAnyPositionForTime(time, tracks);
                    var ray = series.cameraParameters.SpatialRayOfImageCoordinates(rec);
                    if (ray.direction == null || ray.direction.isZero())
                        continue;
                    EVector3D hit = sur?.getRayIntersection(ray.source, ray.direction);
                    if (hit == null)
                        continue;
                    list.Add(new PictureInformation { fn = fn, time = time, PicturePositionROV = rec, ApproxPositionOnSurface = hit });
                }
                setups.Add(series.cameraParameters);
                pictures.Add(list);
            }
            m_CameraSetupList = setups;
            m_CameraListofPictureInformationList = pictures;
            m_isInitialized = pictures.Any(p => p.Count > 0);
            return m_isInitialized;
        }
    }
}
