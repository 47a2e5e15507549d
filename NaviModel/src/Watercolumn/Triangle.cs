/*
 * Triangle used for subdivision: split cuts it into four using its edge midpoints passed through
 * normalize(1). offset returns a translated copy, and normalize applies normalize(radius) to its
 * corners in place.
 */
using System.Collections.Generic;
using Alvetro.Common.MGeometry;

namespace NaviModel.Watercolumn
{
	class Triangle
	{
		public EVector3D A, B, C;

		public Triangle(EVector3D p0, EVector3D p1, EVector3D p2)
		{
			A = p0;
			B = p1;
			C = p2;
		}

		public List<Triangle> split()
		{

			EVector3D a = (A + B) * 0.5;
			EVector3D b = (B + C) * 0.5;
			EVector3D c = (C + A) * 0.5;

			// Only the new midpoints get normalize(1); the corners A, B and C are passed on
			// unchanged and shared with the child triangles.
			a.normalize(1);
			b.normalize(1);
			c.normalize(1);

			return new List<Triangle>()
			{
				new Triangle(A, a, c),
				new Triangle(B, b, a),
				new Triangle(C, c, b),
				new Triangle(a, b, c)
			};


		}

		internal Triangle offset(EVector3D r)
		{
			return new Triangle(A + r, B + r, C + r);
		}

		internal void normalize(double radius)
		{
			A.normalize(radius);
			B.normalize(radius);
			C.normalize(radius);
		}
	}
}
