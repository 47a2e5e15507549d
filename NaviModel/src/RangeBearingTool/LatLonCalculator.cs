using Alvetro.Common.MGeometry;

namespace NaviModel.RangeBearingTool
{
	/// <summary>
	/// Different geodetic calculations in global coordinates
	/// </summary>
	public class LatLonCalculator
	{


		/// <summary>
		/// Calculate k from global sphere based on lat long
		/// </summary>
		/// <param name="ll"></param>
		/// <returns></returns>
		public static EVector3D getK(EVector3D ll)
		{

            // Equator at longitude 0 maps to (0, -1, 0); latitude tilts about x, then longitude
            // turns about negative z.
            EVector3D g = new EVector3D(0, -1, 0);

            // The order matters: latitude first, then longitude, matching the inverse in getLL.
            EVector3D ret = g.rotate(ll.y, new EVector3D(1, 0, 0)).rotate(ll.x, new EVector3D(0, 0, -1));

            return ret;

		}

        public static EVector3D getK(double lon, double lat)
        {
            EVector3D g = new EVector3D(0, -1, 0);

            EVector3D ret = g.rotate(lat, new EVector3D(1, 0, 0)).rotate(lon, new EVector3D(0, 0, -1));

            return ret;
        }

		/// <summary>
		/// Convert global sphere vector k into lat long
		/// </summary>
		/// <param name="k"></param>
		/// <returns></returns>
		public static EVector3D getLL(EVector3D k)
		{
			
			//Calculate spherical version of latitude from k z value
			double lat = new EVector3D(0, 0, -1).Angle(k) - 90;

			//Calculate the longitude from angle around z axis
			double lon = 180 - new EVector2D(k.x, k.y).heading_deg();

			// Result holds longitude in x and latitude in y, in degrees, with z always 0.
			return new EVector3D(lon, lat, 0);
            

		}
	}

	/// <summary>
	/// Quick test of the coordinate calculator and back again
	/// </summary>
	public class LatLonCalculatorQuickTest
    {
		/// <summary>
		/// Check k calculation at zero longitude and latitude is equal to expected result 
		/// </summary>
		/// <returns></returns>
		public static bool A()
		{
			bool diagPass = true;
			EVector3D diag = LatLonCalculator.getK(new EVector3D(0, 0, 0));


			diagPass &= diag.x.isApprox(0);
			diagPass &= diag.y.isApprox(-1);
			diagPass &= diag.z.isApprox(0);


			return diagPass;
		}

		/// <summary>
		/// Check that the inverse converter calculates the expected result for a point on the equator
		/// </summary>
		/// <returns></returns>
		public static bool B()
		{
			bool diagPass = true;
			EVector3D westPoleLL = LatLonCalculator.getLL(new EVector3D(1, 0, 0));
			diagPass &= westPoleLL.x.isApprox(90);
			diagPass &= westPoleLL.y.isApprox(0);
			return diagPass;
		}

		/// <summary>
		/// Ensure back and forward conversion rechieves correct results for some locations
		/// </summary>
		/// <returns></returns>
		public static bool C()
		{
			System.Random r = new System.Random(123);
			bool diagPass = true;
			for (int i = 0;i < 500;i++)
			{
				// Upper bounds of Random.Next are exclusive, so longitudes run -179 to 178 and
				// latitudes -89 to 88, away from the poles and the date line, where the inverse is
				// ambiguous.
				double lon = r.Next(-179, 179);
				double lat = r.Next(-89, 89);

				EVector3D q = LatLonCalculator.getK(lon, lat);
				EVector3D ll = LatLonCalculator.getLL(q);

				diagPass &= ll.x.isApprox(lon);
				diagPass &= ll.y.isApprox(lat);

			}


			return diagPass;
		}

	}
}
