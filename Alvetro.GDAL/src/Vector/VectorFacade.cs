/*
 * Builds one vector file through OGR in a fixed order: the constructor initialises OGR, Create
 * opens the data source, CreateLayer makes the single layer and fixes its geometry type,
 * CreateLayerFields adds the attribute fields, and CreateFeature writes the records. Each step
 * uses state left by the one before it, so calling out of order fails with a
 * NullReferenceException. The field definitions kept in fields decide how each value is converted
 * in SetField, and layerType decides how MakeGeometry builds each feature's geometry.
 */
using Alvetro.Common.MGeometry;
using OSGeo.OGR;
using Geometry = OSGeo.OGR.Geometry;
using OSGeo.OSR;
using System;
using System.Collections.Generic;

namespace Alvetro.GDAL.Vector
{
    /// <summary>
    /// Writes vector files (shapefile and the other OGR formats) through GDAL/OGR: one layer of one
    /// geometry type with its attribute fields, then one feature per record and point list.
    /// </summary>
    public class VectorFacade : IDisposable
    {
        public enum DriverNames { ESRI_Shapefile, GeoJSON, KML, DXF, GPKG }

        public enum LayerGeometryTypes { POINT, LINESTRING, POLYGON, MULTIPOINT, MULTILINESTRING, MULTIPOLYGON }

        public enum FieldTypes { StringField, IntegerField, RealField }

        /// <summary>An attribute field of the layer: name, type and width (characters or digits).</summary>
        public class FieldTypeDefinition
        {
            public string Name;
            public FieldTypes Type;
            public int Width;

            public FieldTypeDefinition(string name, FieldTypes type, int width)
            {
                Name = name;
                Type = type;
                Width = width;
            }
        }

        /// <summary>The value of one attribute field of a feature.</summary>
        public class FieldItem
        {
            public string Name;
            public object Value;

            public FieldItem(string name, object value)
            {
                Name = name;
                Value = value;
            }
        }

        /// <summary>
        /// Set by Create and released only by Dispose; the layer lives inside it and is never
        /// disposed on its own.
        /// </summary>
        private DataSource dataSource;
        private Layer layer;
        /// <summary>
        /// Read by MakeGeometry for every feature, so it must match the type the layer was created
        /// with.
        /// </summary>
        private LayerGeometryTypes layerType;
        /// <summary>
        /// Every definition passed to CreateLayerFields, duplicates included, so SetField can
        /// choose a conversion by field name.
        /// </summary>
        private readonly List<FieldTypeDefinition> fields = new List<FieldTypeDefinition>();

        public VectorFacade()
        {
            Initialize.Ogr();
        }

        /// <summary>
        /// Only the shapefile driver's name differs from its enum name; for example GPKG gives
        /// "GPKG" and ESRI_Shapefile gives "ESRI Shapefile".
        /// </summary>
        private static string DriverName(DriverNames driver) => driver == DriverNames.ESRI_Shapefile ? "ESRI Shapefile" : driver.ToString();

        /// <summary>Creates the file (an existing one is replaced by the driver where it can).</summary>
        public void Create(string fileName, DriverNames driver)
        {
            try
            {
                dataSource = Ogr.GetDriverByName(DriverName(driver)).CreateDataSource(fileName, null);
            }
            catch (ApplicationException e)
            {
                // GDAL errors surface as ApplicationException and are rethrown as
                // RasterFacadeException with the same message, so callers catch one exception
                // type.
                throw new Alvetro.GDAL.Raster.RasterFacadeException(e.Message, e);
            }
        }

        /// <summary>Creates the layer in the coordinate system of the EPSG code (none when 0 or less).</summary>
        public void CreateLayer(string name, LayerGeometryTypes type, string[] options, int epsgCode)
        {
            layerType = type;
            SpatialReference srs = null;
            try
            {
                // An EPSG code of 0 or less leaves srs null, and the layer is created with no
                // coordinate system.
                if (epsgCode > 0)
                {
                    srs = new SpatialReference("");
                    srs.ImportFromEPSG(epsgCode);
                }
                // Needs Create to have run first; a null dataSource throws a
                // NullReferenceException, which is not wrapped because it is not an
                // ApplicationException.
                layer = dataSource.CreateLayer(name, srs, ToOgr(type), options);
            }
            catch (ApplicationException e)
            {
                throw new Alvetro.GDAL.Raster.RasterFacadeException(e.Message, e);
            }
            finally
            {
                // Runs whether or not CreateLayer threw.
                srs?.Dispose();
            }
        }

        private static wkbGeometryType ToOgr(LayerGeometryTypes type)
        {
            switch (type)
            {
                case LayerGeometryTypes.POINT: return wkbGeometryType.wkbPoint;
                case LayerGeometryTypes.LINESTRING: return wkbGeometryType.wkbLineString;
                case LayerGeometryTypes.POLYGON: return wkbGeometryType.wkbPolygon;
                case LayerGeometryTypes.MULTIPOINT: return wkbGeometryType.wkbMultiPoint;
                case LayerGeometryTypes.MULTILINESTRING: return wkbGeometryType.wkbMultiLineString;
                // Handles MULTIPOLYGON and also any value outside the enum.
                default: return wkbGeometryType.wkbMultiPolygon;
            }
        }

        public void CreateLayerFields(List<FieldTypeDefinition> definitions)
        {
            foreach (FieldTypeDefinition d in definitions)
                using (var f = new FieldDefn(d.Name, d.Type == FieldTypes.StringField ? FieldType.OFTString : d.Type == FieldTypes.IntegerField ? FieldType.OFTInteger : FieldType.OFTReal))
                {
                    // A width of 0 or less leaves the driver's default width.
                    if (d.Width > 0)
                        f.SetWidth(d.Width);
                    // The 1 passes GDAL's approx_ok flag, which lets the driver adjust a
                    // definition it can't store exactly.
                    layer.CreateField(f, 1);
                    fields.Add(d);
                }
        }

        /// <summary>
        /// Writes one feature per record: its field values and a geometry of the layer's type from the
        /// points at the same index (a point, a line, or a ring closed on its first point; the multi types
        /// hold one such part).
        /// </summary>
        public void CreateFeature(List<List<FieldItem>> records, List<List<EVector2D>> points)
        {
            // records[i] is paired with points[i]; points needs at least records.Count entries,
            // and any extra entries are ignored.
            for (int i = 0; i < records.Count; i++)
                using (var feature = new Feature(layer.GetLayerDefn()))
                using (Geometry geometry = MakeGeometry(points[i]))
                {
                    foreach (FieldItem item in records[i])
                        SetField(feature, item);
                    feature.SetGeometry(geometry);
                    // The feature and its geometry are disposed after each write, so nothing is
                    // held across records.
                    layer.CreateFeature(feature);
                }
        }

        private void SetField(Feature feature, FieldItem item)
        {
            // The first definition with that name wins; a name with no definition is written as
            // text.
            FieldTypeDefinition d = fields.Find(f => f.Name == item.Name);
            // Convert.ToInt32 rounds to even, so 2.5 is stored as 2; a null value gives 0 and
            // non-numeric text throws FormatException.
            if (d != null && d.Type == FieldTypes.IntegerField)
                feature.SetField(item.Name, Convert.ToInt32(item.Value));
            else if (d != null && d.Type == FieldTypes.RealField)
                feature.SetField(item.Name, Convert.ToDouble(item.Value));
            else
                feature.SetField(item.Name, Convert.ToString(item.Value, System.Globalization.CultureInfo.InvariantCulture));
        }

        private Geometry MakeGeometry(List<EVector2D> pts)
        {
            switch (layerType)
            {
                case LayerGeometryTypes.POINT:
                    return Part(wkbGeometryType.wkbPoint, pts);
                case LayerGeometryTypes.LINESTRING:
                    return Part(wkbGeometryType.wkbLineString, pts);
                case LayerGeometryTypes.POLYGON:
                    return Polygon(pts);
                case LayerGeometryTypes.MULTIPOINT:
                    // Each vertex becomes its own point part, so three points give a multipoint
                    // with three members.
                    return Multi(wkbGeometryType.wkbMultiPoint, pts.ConvertAll(p => Part(wkbGeometryType.wkbPoint, new List<EVector2D> { p })));
                case LayerGeometryTypes.MULTILINESTRING:
                    return Multi(wkbGeometryType.wkbMultiLineString, new List<Geometry> { Part(wkbGeometryType.wkbLineString, pts) });
                default:
                    return Multi(wkbGeometryType.wkbMultiPolygon, new List<Geometry> { Polygon(pts) });
            }
        }

        private static Geometry Part(wkbGeometryType type, List<EVector2D> pts)
        {
            var g = new Geometry(type);
            // A point takes only the first vertex, or none when the list is empty; other types
            // take every vertex in order.
            foreach (EVector2D p in type == wkbGeometryType.wkbPoint ? pts.GetRange(0, Math.Min(1, pts.Count)) : pts)
                g.AddPoint_2D(p.x, p.y);
            return g;
        }

        private static Geometry Polygon(List<EVector2D> pts)
        {
            var ring = new List<EVector2D>(pts);
            // The ring is a copy, so the caller's list is left unchanged. The last point is
            // compared exactly with the first, so a four-corner square gets a fifth point equal to
            // its first corner.
            if (ring.Count > 0 && (ring[0].x != ring[ring.Count - 1].x || ring[0].y != ring[ring.Count - 1].y))
                ring.Add(ring[0]);
            return Multi(wkbGeometryType.wkbPolygon, new List<Geometry> { Part(wkbGeometryType.wkbLinearRing, ring) });
        }

        private static Geometry Multi(wkbGeometryType type, List<Geometry> parts)
        {
            var g = new Geometry(type);
            // Each part is disposed once it has been added, so a caller must not use a part again
            // after passing it here.
            foreach (Geometry part in parts)
                using (part)
                    g.AddGeometry(part);
            return g;
        }

        public void Dispose()
        {
            // Setting the field to null makes a second Dispose do nothing.
            dataSource?.Dispose();
            dataSource = null;
        }
    }
}
