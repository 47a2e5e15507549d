namespace Alvetro.Utils {
	// Named shape type codes for building items (the file's int codes POLYLINEZ, POLYGONZ, ...).
	public partial class ShapeFile {
		public enum ShapeType { Point = POINT, PointZ = POINTZ, PointM = POINTM, Polyline = POLYLINE, PolylineZ = POLYLINEZ, PolylineM = POLYLINEM,
			Polygon = POLYGON, PolygonZ = POLYGONZ, PolygonM = POLYGONM }

		public partial class PolylineType {
			public PolylineType(ShapeType type) : base((int)type) { }
		}

		public partial class PolygonType {
			public enum Types { Polygon = POLYGON, PolygonZ = POLYGONZ, PolygonM = POLYGONM }
			public PolygonType(Types type) : base((int)type) { }
		}
	}
}
