/*
 * Builds one perimeter from points added in order, each with a point number, group number and
 * segment type. AddPoint keeps these values in lists aligned by index and grows a bounding box.
 * Update must run after all points are added. It sorts the points into a single end point and the
 * outline list read by PerimeterPointsList.
 */
using System.Collections.Generic;
using Alvetro.Common.MGeometry;

namespace NaviModel.NaviEdit.PxFormats
{
    public class NeBinGridPerimeter
    {
        /// <summary>
        /// These two fields are set only by Update.
        /// </summary>
        bool _hasEndPoint = false;
        EVector3D _perimeterEndPoint = new EVector3D(double.NaN, double.NaN, double.NaN);
        /// <summary>
        /// Filled only by Update and empty until it runs.
        /// </summary>
        List<EVector3D> perimeterPointsList_enz = new List<EVector3D>();
        string perimeterName = string.Empty;
        string perimeterTypeDescription = string.Empty;
        int perimeterNumber = -1;
        int perimeterType = -1;
        /// <summary>
        /// This list and the three number lists below are aligned: index i in each refers to the
        /// i-th added point.
        /// </summary>
        List<EVector3D> perimeterAllPointsList_enz = new List<EVector3D>();
        List<int> perimeterPointNumberList = new List<int>();
        List<int> perimeterPointGroupNumberList = new List<int>();
        List<int> perimeterPointSegTypeList = new List<int>();
        EBoundingBox perimeterBoundingBox = new EBoundingBox();

        public NeBinGridPerimeter(int perimeterNo, int perimeterType, string perimeterTypeDescription, string perimeterName)
        {
            this.perimeterName = perimeterName;
            this.perimeterTypeDescription = perimeterTypeDescription;
            this.perimeterNumber = perimeterNo;
            this.perimeterType = perimeterType;
        }

        #region properties
        public string PerimeterName
        {
            get { return perimeterName; }
        }

        public string PerimeterTypeDescription
        {
            get { return perimeterTypeDescription; }
        }

        public int PerimeterTypeNumber
        {
            get { return perimeterType; }
        }

        public int PerimeterNumber
        {
            get { return perimeterNumber; }
        }

        public List<EVector3D> PerimeterAllPointsList
        {
            // Returns a new list, so callers cannot add to or remove from the stored points. The
            // EVector3D objects in it are still shared.
            get { return new List<EVector3D>(perimeterAllPointsList_enz); }
        }

        public List<EVector3D> PerimeterPointsList
        {
            // Returns the internal list, which stays empty before Update.
            get { return perimeterPointsList_enz; }
        }

        public int Count
        {
            get { return perimeterAllPointsList_enz.Count; }
        }
        #endregion

        public override string ToString()
        {
            return perimeterTypeDescription;
        }

        public void AddPoint(int pointNo, int pointGroupNo, int segmentType, double e, double n, double d)
        {
            perimeterPointNumberList.Add(pointNo);
            perimeterPointGroupNumberList.Add(pointGroupNo);
            perimeterPointSegTypeList.Add(segmentType);
            var perimeterEasting = e;
            var perimeterNorthing = n;
            var perimeterDepth = d;
            var point = new EVector3D(perimeterEasting, perimeterNorthing, perimeterDepth);
            perimeterAllPointsList_enz.Add(point);

            // The box grows by the point scaled by 100, not by the raw value. For example, e = 1.5
            // widens it to 150.
            perimeterBoundingBox.Add(point * 100);
        }

        public EBoundingBox boundingBox
        {
            get { return perimeterBoundingBox; }
        }

        public bool HasEndPoint
        {
            get
            {
                return _hasEndPoint;
            }
        }

        public EVector3D EndPoint
        {
            get
            {
                return _perimeterEndPoint;
            }
        }

        /// <summary>
        /// Reads segment types by the same index as the points. Type 0 marks the end point, and if
        /// several points have it, the last one wins. Every other point is copied into the outline
        /// list. The list is not cleared first, so a second call appends the points again. For
        /// example, types [1, 1, 0] give two outline points, with the third point as the end.
        /// </summary>
        public void Update()
        {
            int i = 0;
            foreach (var point in perimeterAllPointsList_enz)
            {
                if (perimeterPointSegTypeList[i] == 0)
                {
                    _hasEndPoint = true;
                    _perimeterEndPoint.set(point);
                }
                else
                {
                    perimeterPointsList_enz.Add(new EVector3D(point));
                }
                ++i;
            }
        }
    }
}
