using Alvetro.Common.MGeometry;
using System;
using System.Collections.Generic;

namespace NaviModel.MissionPlan.GeoFenceManagement.IntersectionAlgorithm
{
    /// <summary>
    /// Begin and End are kept mutually exclusive by the Make methods, and MakeIresolvable clears
    /// both.
    /// </summary>
    public class IllegalPolyline : IStatefulPolyline, IRoute
    {
        // This class is used to represent a polyline that is part of original IRoute that
        // travels through illegal zone.

        private bool isEndPolyline = false;
        private bool isBeginingPolyline = false;
        private bool isIrresolvable = false;
        private readonly IList<EVector3D> points;
        private Guid guid;

        public IllegalPolyline()
        {
            guid = Guid.NewGuid();
            isEndPolyline = false;
            isBeginingPolyline = false;
            points = new List<EVector3D>();

        }
        /// <summary>
        /// Keeps the caller's list rather than copying it, so AddPoint changes that list. The guid
        /// is left as Guid.Empty here, unlike the parameterless constructor.
        /// </summary>
        public IllegalPolyline(IList<EVector3D> points)
        {
            isEndPolyline = false;
            isBeginingPolyline = false;
            this.points = points;
        }

        public void MakeFinalPolyline()
        {
            isEndPolyline = true;
            isBeginingPolyline = false;
        }

        public void MakeBeginingPolyline()
        {
            isEndPolyline = false;
            isBeginingPolyline = true;
        }

        public void MakeIresolvable()
        {
            isIrresolvable = true;
            isEndPolyline = false;
            isBeginingPolyline = false;
        }

        public void AddPoint(EVector3D point)
        {
            points.Add(point);
        }

        public bool IsBeginingPolyline()
        {
            return isBeginingPolyline;
        }

        public bool IsEndPolyline()
        {
            return isEndPolyline;
        }

        public bool IsIrresolvable()
        {
            return isIrresolvable;
        }

        public IList<EVector3D> GetRoutePoints()
        {
            return points;
        }

        public Guid GetGuid()
        {
            return guid;
        }

        /// <summary>
        /// The other routes mark themselves as the original by their name; an illegal polyline
        /// has no name, so there is nothing to mark.
        /// </summary>
        public void SetOG_DEBUG()
        {
        }
    }
}
