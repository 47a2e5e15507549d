/*
 * Tests two overlap items for overlap with OGR and returns the overlap outlines and one centroid.
 * Each item's outline levels become rings of an OGR polygon, which is flattened to 2D and checked
 * for validity. Spatial predicates then decide whether to intersect the two polygons. The polygon
 * parts of the intersection are found recursively, each is replaced by its convex hull, and the
 * hull rings and the first hull's centroid are returned. The latest intersection is kept in a
 * field and released by Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.MGeometry;
using OSGeo.OGR;

namespace NaviModel.SVToolbox
{
    public class OverlapCalculatorOgr : IOverlapCalculator, IDisposable
    {
        /// <summary>
        /// Holds the most recent intersection result. Each overlapping call replaces it, and
        /// Dispose releases whichever one is held at that point.
        /// </summary>
        private OSGeo.OGR.Geometry _overlapGeom;

        public OverlapCalculatorOgr() {
            // Runs the OGR initialization before this instance creates any geometry.
            Alvetro.GDAL.Initialize.Ogr();
        }

        public bool ItemsAreOverlapping(Alvetro.SVToolbox.IOverlapItem blockA, Alvetro.SVToolbox.IOverlapItem blockB, out List<List<EVector2D>> intersectionList, out EVector2D centroid) {
            // Create perimeter polygons
            var geomA = CreatePerimeterPolygon2(blockA);
            var geomB = CreatePerimeterPolygon2(blockB);
            intersectionList =new List<List<EVector2D>>();
            // The outputs are set to an empty list and a NaN centroid first, so every early false
            // return leaves them defined.
            centroid = new EVector2D(double.NaN,double.NaN);

            geomA.FlattenTo2D();
            // Removes the z values the rings were built with, so the predicates and the
            // intersection all work in the plane.
            geomB.FlattenTo2D(); 
            
            if (!geomA.IsValid())
            {
                return false;
            }
            if (!geomB.IsValid())
            {
                return false;
            }
            // OGR's Overlaps is false when one polygon lies wholly inside the other or when they
            // only share a boundary, so those cases are checked separately.
            if (!geomA.Overlaps(geomB))
            {
                var touches = geomA.Touches(geomB);
                var crosses = geomA.Crosses(geomB);
                var within = geomA.Within(geomB);
                var contains = geomA.Contains(geomB);
                if (!touches && !crosses && !within && !contains)
                {
                    return false;
                }
            }
            
                
            _overlapGeom = geomA.Intersection(geomB);

            string wkt;
            _overlapGeom.ExportToWkt(out wkt);
            // When the polygons only touch, the intersection may contain no polygon part, and true
            // is then returned with an empty list and a NaN centroid.
            intersectionList = ExtractOverlapGeometries2D(_overlapGeom, out centroid);
            
            return true;
        }

        /// <summary>
        /// Builds a single ring from the outline polygon's points, with z set to 0.
        /// </summary>
        private OSGeo.OGR.Geometry CreatePerimeterPolygon(Alvetro.SVToolbox.IOverlapItem block) {
            var linearRing = new OSGeo.OGR.Geometry(wkbGeometryType.wkbLinearRing);

            foreach (var point in block.OutlineAsPolygon.getPoints(true)) {
                linearRing.AddPoint(point.x, point.y, 0);
            }
            
            var ogrPolygon = new OSGeo.OGR.Geometry(wkbGeometryType.wkbPolygon);
            ogrPolygon.AddGeometry(linearRing);
            return ogrPolygon;
        }

        private OSGeo.OGR.Geometry CreatePerimeterPolygon2(Alvetro.SVToolbox.IOverlapItem block) {

            var outline = block.Outline;
            
            var ogrPolygon = new OSGeo.OGR.Geometry(wkbGeometryType.wkbPolygon);

            foreach (var outlineOneLevel in outline) {
                // Levels with fewer than three points cannot form a ring and are skipped; if every
                // level is skipped, the polygon stays empty.
                if (outlineOneLevel.Count >= 3) {
                    var linearRing = new OSGeo.OGR.Geometry(wkbGeometryType.wkbLinearRing);
                    
                    foreach (var point in outlineOneLevel) {
                        linearRing.AddPoint(point.x, point.y, point.z);
                    }
                    
                    // Appends the first point if the ring is not already closed.
                    linearRing.CloseRings();
                    // OGR treats the first ring added as the exterior and any later rings as
                    // holes.
                    ogrPolygon.AddGeometry(linearRing);
                }
            }

            return ogrPolygon;
        }
        
        
        
        private List<List<EVector2D>> ExtractOverlapGeometries2D(OSGeo.OGR.Geometry overlapGeom, out EVector2D centroid) {
            List<List<EVector2D>> extractedGeometries = new List<List<EVector2D>>();
            centroid = new EVector2D(double.NaN,double.NaN);
            string wkt;
            
            overlapGeom.ExportToWkt(out wkt);
            // Collects polygon parts at any depth, so a multipolygon, or a collection that mixes
            // lines and polygons, gives only its polygons.
            var allGeometries = ExtractSubGeometriesOfType(overlapGeom, wkbGeometryType.wkbPolygon);
            if (allGeometries.Count <= 0) {
                return extractedGeometries;
            }

            List<EVector2D> centroids = new List<EVector2D>();
            double[] convexHullCentroidCoord = new double[2];
            foreach (var geokk in allGeometries) {
                // Each part is replaced by its convex hull, so concavities and holes are not kept
                // in the returned rings.
                var u = geokk.ConvexHull();
                u.ExportToWkt(out wkt);
                
                var envelope = new Envelope();
                u.GetEnvelope(envelope);
                var minPoint = new EVector2D((double) envelope.MinX, (double) envelope.MinY);
                var maxPoint = new EVector2D((double) envelope.MaxX, (double) envelope.MaxY);

                var area = u.GetArea();
                
                var geomCentroid = u.Centroid();
                
                geomCentroid.ExportToWkt(out wkt);
                geomCentroid.GetPoint_2D(0,convexHullCentroidCoord);
                
                var eVector2D = new EVector2D(convexHullCentroidCoord[0],
                    convexHullCentroidCoord[1]);
                centroids.Add(eVector2D);
                int ringCount = u.GetGeometryCount();
                
                for (int j = 0; j < ringCount; j++) {
                    var ring = u.GetGeometryRef(j);

                    var geometryName = ring.GetGeometryName();
                    
                    int pointCount = ring.GetPointCount();
                    int ringCount2 = ring.GetGeometryCount();

                    // A convex hull polygon has one ring with points, and that ring becomes one
                    // returned list.
                    if (pointCount > 0) { // This is a ring
                        var tempBuffer = new double[2]; 
                        var singleOverlap = new List<EVector2D>(pointCount); 
                        for (int i = 0; i < pointCount; i++) {
                            ring.GetPoint_2D(i, tempBuffer);
                            singleOverlap.Add(new EVector2D(tempBuffer[0], tempBuffer[1])); 
                        }
                        if (singleOverlap.Count > 0) {
                            extractedGeometries.Add(singleOverlap); 
                        }
                    }
                }
            }
            
            if (centroids.Count > 0) {
                // Only the first part's centroid is kept; when there are several parts, the other
                // centroids are dropped.
                centroid.set(centroids.First());
            }

            return extractedGeometries;
        }
    

        private List<OSGeo.OGR.Geometry> ExtractSubGeometriesOfType(OSGeo.OGR.Geometry overlapGeom, wkbGeometryType geometryType) {
            var extractedGeometries = new List<OSGeo.OGR.Geometry>();
            
            // A match at the top level is returned on its own, without looking at its children.
            if (overlapGeom.GetGeometryType() == geometryType) {
                extractedGeometries.Add(overlapGeom);
            }
            else {
                
                var count = overlapGeom.GetGeometryCount();

                for (int i = 0; i < count; i++) {
                    var subGeom = overlapGeom.GetGeometryRef(i);
                    string wkt;
                    subGeom.ExportToWkt(out wkt);
                    ExtractSubSubGeometryOfType(subGeom, geometryType, ref extractedGeometries);
                }
            }

            return extractedGeometries;
        }
    

        /// <summary>
        /// Walks the children depth first and adds matches to the list in the order they are met;
        /// the children of a match are not searched.
        /// </summary>
        private void ExtractSubSubGeometryOfType(OSGeo.OGR.Geometry geom, wkbGeometryType geometryType, ref List<OSGeo.OGR.Geometry> geometryList) {
            
            string wkt;
            geom.ExportToWkt(out wkt);
            if (geom.GetGeometryType() == geometryType) {
                geometryList.Add(geom);
            }
            else {
                
                var count = geom.GetGeometryCount();

                for (int i = 0; i < count; i++) {
                    var subGeom = geom.GetGeometryRef(i);
                    subGeom.ExportToWkt(out wkt);
                    ExtractSubSubGeometryOfType(subGeom, geometryType, ref geometryList);
                }
            }
        }

        public void Dispose() {
            if (_overlapGeom != null) {
                _overlapGeom.Dispose();
            }
        }
    }
}
