/*
 * Draws world shorelines and a longitude/latitude grid by projecting WGS84 coordinates to
 * east/north metres through SimpleGeodesy, scaling them to centimetres and shifting them by the
 * camera target. Shoreline parts are read once from worldshape.shp and cached. Three play lists
 * record the shorelines, the minor grid and the major grid. They are recorded again only when the
 * geodesy dirty-check string marks them dirty or a list is invalid, and are replayed every frame
 * in colours derived from the background. Grid points come from a precomputed one-degree table of
 * projected intersections, and the projection type picks which of two line builders uses it.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using Alvetro.MGeodesy;
using static Alvetro.MGeodesy.Definitions.AlvetroReferenceSystem;
using Alvetro.Utils;
using CaltaTec;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace NaviModel
{
	public partial class ShoreLines
	{
        /// <summary>
        /// Lon/lat shoreline parts, null until getShoreLinesLonLat first runs. A failed read yields
        /// a list rather than null, so a partial or empty result is cached and never read again.
        /// </summary>
        private List<List<EVector2D>> _shoreLinesLonLat;

        /// <summary>
        /// Recorded draw calls. Minors hold type 2 grid lines and majors hold type 1.
        /// </summary>
        private GLPlayList shorePlaylist = new GLPlayList();
        private GLPlayList gridMajorsPlaylist = new GLPlayList();
        private GLPlayList gridMinorsPlaylist = new GLPlayList();

        public void drawShoreLines(GLParameters Glp, bool grid, bool shorelines, SimpleGeodesy geo)
        {
            // Nothing is drawn unless the camera is at least 1000000 away from its target.
            if (Glp.Camera.CameraDistance_cm<1000000) return; // "rozwala" cały system

            // Exceptions from drawing are swallowed so that sgl.pop always runs. The error check
            // afterwards uses a fixed identifier.
            SafeScopeGL sgl = SafeScopeGL.push();
            try { doDrawShoreLines(Glp, grid, shorelines, geo); }
            catch (Exception)
            {	// silente						
            }
            sgl.pop();
            Glp.CheckGraphicsError(94354821u);
        }

        private void doDrawShoreLines(GLParameters Glp, bool grid, bool shorelines, SimpleGeodesy geo)
        {
            if (!grid && !shorelines) return;
            if (geo == null) return;

            Color bgColor = Glp.getBackgroundColor();
            Color colorMinor = getMinorColor(bgColor);
            Color colorMajor = getMajorColor(bgColor);
            Color colorShorelines = getShorelinesColor(bgColor);

            EVector3D c = Glp.Camera.TargetENZ_cm;
            CaltaTec.eGl.PushAttributes(eGl.AttributeMask.EnableBit, eGl.AttributeMask.CurrentBit);
            CaltaTec.eGl.DisableDepthTest();

            // The string is compared under a key per list, so a change in the geodesy setup
            // rebuilds both the shoreline and grid recordings.
            string flenCheck = geo.getDirtyCheckString();

            // Offset stays zero, so recorded vertices are absolute centimetres, and the camera
            // shift is applied only at play time.
            EVector3D offset = new EVector3D(0, 0, 0);

            if (shorelines)
            {
                if (DirtyCheck.begin(this, "shorelinesdirty").add(flenCheck).isDirty()
                    || !shorePlaylist.isValid())
                {
                    shorePlaylist.clear();
                    shorePlaylist.beginRecord();

                    drawShoreLines(geo, offset);

                    shorePlaylist.endRecord();
                }
            }
            if (grid)
            {
                if (DirtyCheck.begin(this, "gridlinesdirty").add(flenCheck).isDirty()
                        || !gridMinorsPlaylist.isValid() || !gridMajorsPlaylist.isValid())
                {
                    gridMinorsPlaylist.clear();
                    gridMinorsPlaylist.beginRecord();
                    
                    // Each drawGridLines call runs getGridLinesEN again, so the whole grid is
                    // generated twice per rebuild, once per type.
                    drawGridLines(geo, 2, offset);
                    
                    gridMinorsPlaylist.endRecord();

                    gridMajorsPlaylist.clear();
                    gridMajorsPlaylist.beginRecord();

                    drawGridLines(geo, 1, offset);

                    gridMajorsPlaylist.endRecord();
                }
            }

            CaltaTec.eGl.PushMatrix();
            {
                // Moves the camera target to the origin so the absolute vertices land relative to
                // it.
                CaltaTec.eGl.glTranslate(offset - c);

                if (shorelines)
                {
                    CaltaTec.eGl.glColor(colorShorelines);
                    shorePlaylist.play();
                }
                if (grid)
                {
                    CaltaTec.eGl.glColor(colorMinor);
                    gridMinorsPlaylist.play();
                    
                    // Majors are played after minors, so with depth testing off they are drawn
                    // over minors where the two cross.
                    CaltaTec.eGl.glColor(colorMajor);
                    gridMajorsPlaylist.play();
                }
            }
            CaltaTec.eGl.PopMatrix();
           
            CaltaTec.eGl.PopAttributes();
        }

        /// <summary>
        /// The amounts passed to EUtil.getSimilarColor are 30 for minor grid lines, 60 for major
        /// grid lines and 90 for shorelines.
        /// </summary>
        public Color getMinorColor(Color bgColor)
        {
            return EUtil.getSimilarColor(bgColor, 30);
        }

        public Color getMajorColor(Color bgColor)
        {
            return EUtil.getSimilarColor(bgColor, 60);
        }

        public Color getShorelinesColor(Color bgColor)
        {
            return EUtil.getSimilarColor(bgColor, 90);
        }

        public List<List<EVector2D>> getShoreLinesLonLat()
        {
            if (_shoreLinesLonLat == null) _shoreLinesLonLat = readShoreLinesLonLat();
            return _shoreLinesLonLat;
        }

        private void drawShoreLines(SimpleGeodesy geo, EVector3D c)
        {
            // Every point is projected again on each rebuild. The lon/lat list here is never null,
            // so ll is never null either.
            List<polyline> ll = getShoreLinesEN(getShoreLinesLonLat(), geo);

            foreach (polyline linen in ll) // 100 -> update do tego, bo sa w "m" a ma byc w cm ...
            {
                eGl.BeginLineStrip();
                foreach (EVector3D v in linen)
                {
                    // Multiplies by 100 to turn metres into centimetres, then subtracts c, which
                    // is zero from doDrawShoreLines.
                    eGl.glVertex((new EVector3D(v) * 100) - c);
                }
                eGl.End();
            }
        }

        private void drawGridLines(SimpleGeodesy geo, int type, EVector3D c)
        {
            List<polyline> ll = getGridLinesEN(geo);

            foreach (polyline line in ll)
            {
                // Shoreline polylines have type 0, so they never match here.
                if (line.type != type) continue;

                eGl.BeginLineStrip();
                foreach (EVector3D v in line)
                {
                    eGl.glVertex((new EVector3D(v) * 100) - c); // 100 -> update do tego, bo sa w "m" a ma byc w cm ...
                }
                eGl.End();
            }
        }

        public List<polyline> getShoreLinesEN(List<List<EVector2D>> shoreLinesLonLat, SimpleGeodesy geo)
        {
            if (shoreLinesLonLat == null) return null;

            List<polyline> ll = new List<polyline>();

            foreach (List<EVector2D> vll in shoreLinesLonLat)
            {
                addShoreLine(vll, ll, geo);
            }

			return ll;
        }

        /// <summary>
        /// Splits one shoreline part into polylines. An unprojectable point ends the current line,
        /// and the next projectable point starts a new one. For points A, B, C where B fails, the
        /// result is [A] and [C].
        /// </summary>
        private void addShoreLine(List<EVector2D> vll, List<polyline> t, SimpleGeodesy geo)
        {
			polyline line = null;
            foreach (EVector2D v in vll)
			{
				EVector2D p = geo.WGS84LonLat2EN_m(v);
				if (p != null)
                {
                    // A jump of more than 500000 between consecutive projected points, such as a
                    // wrap from one map edge to the other, also starts a new line instead of
                    // drawing a stroke across the map.
                    if (line == null || line.Last().horizontalDistance(p)>500000)
					{
						line = new polyline();
                        line.type = 0;
						t.Add(line);
					}
					line.Add(new EVector3D(p));
				}
				else
				{
					line = null;
				}
			}
		}

        /// <summary>
        /// Reads the polygon parts of worldshape.shp in the install folder as lon/lat lists. Any
        /// exception stops the read and keeps whatever parts were already added.
        /// </summary>
        private List<List<EVector2D>> readShoreLinesLonLat()
        {
            List<List<EVector2D>> ll = new List<List<EVector2D>>();
            try
            {
                ShapeFile shp = new ShapeFile();
                shp.load(EUtil.GetInstallFolder() + @"\worldshape.shp");
                foreach (ShapeFile.ShapeItem si in shp.m_vItems)
                {
                    if (!(si is ShapeFile.PolygonType)) continue;
                    foreach (List<EVector3D> pi in ((ShapeFile.PartsItem)(ShapeFile.PolygonType)si).parts)
                    {
                        List<EVector2D> l = new List<EVector2D>();
                        for (int ii = 0; ii < pi.Count; ii++)
                        {
                            // The shapefile x is used as longitude and y as latitude, and z is
                            // dropped.
                            double x = pi[ii].x;
                            double y = pi[ii].y;
                            l.Add(new EVector2D(x, y));
                        }
                        ll.Add(l);
                    }
                }
            }
            catch (Exception)
            {
            }
            return ll;
        }

        /// <summary>
        /// Type is 0 for shorelines, 1 for a major grid line on a multiple of 10 degrees, and 2 for
        /// a minor one.
        /// </summary>
        public class polyline : List<EVector3D>
        {
            public int type;

			/// <summary>
			/// Overwrites the point at pointer, where -1 means the last point. It returns false on
			/// an empty list or an index out of range, so with Count 3 a pointer of 3 fails.
			/// </summary>
			public bool ReplaceItem(EVector3D item, int pointer = -1)
			{
				if (Count == 0) return false;

				if (pointer == -1)
				{
					pointer = Count - 1;
				}
				else if (pointer < -1 || pointer > Count - 1)
				{
					return false;
				}

				this[pointer] = item;
				return true;
			}

			/// <summary>
			/// Needs at least two stored points. It compares the last segment's direction with the
			/// segment to newPoint, and a turn above 30, as measured by Angle, counts as a break.
			/// </summary>
			public bool CheckForBreakInGraticule(EVector3D newPoint)
			{
				if (Count == 0 || Count == 1)
					return false;

				var p1 = this[Count - 2];
				var p2 = this[Count - 1];
				var p3 = newPoint;

				var vec1 = p2 - p1;
				var vec2 = p3 - p2;
				var angle = vec1.Angle(vec2);

				return angle > 30;
			}
		}

        /// <summary>
        /// Spherical WGS84 and Web Mercator projections use the builder that refines sharp bends.
        /// Other projections split lines at gaps and large jumps.
        /// </summary>
        public static List<polyline> getGridLinesEN(SimpleGeodesy geo)
        {
            AlvetroProjection.ProjectionTypes type = geo.exposeProjection().ProjectionType;
            if (type == AlvetroProjection.ProjectionTypes.WGS84_SERVER || type == AlvetroProjection.ProjectionTypes.WGS84 || type == AlvetroProjection.ProjectionTypes.WEBMERCATOR_SPHERICAL) 
            {
                return generateGridLinesEN(geo);    
            }

            return getGridLinesEN_Method1(geo);
        }

		/// <summary>
		/// Builds a 181 by 362 table of projected points, with latitudes -90..90 and longitudes
		/// -181..180, at index (lat+90)*362 + (lon+181). For example, lat 0 and lon 0 sit at 32761.
		/// Entries stay null where projection fails.
		/// </summary>
		private static EVector2D[] getGridIntersections(SimpleGeodesy geo)
		{
			var latSteps = 90 * 2 + 1;
			var lonSteps = 180 * 2 + 2;

			EVector2D[] gridIntersections = new EVector2D[latSteps * lonSteps];

			int cnt = 0;

			for (int lat = -90; lat <= 90; lat++)
			{
				for (int lon = -181; lon <= 180; lon++)
				{
					EVector2D test = geo.WGS84LonLat2EN_m(new EVector2D(lon, lat));

					if (test != null)
					{
						gridIntersections[cnt] = test;
					}

					// The counter advances even for failed points, so every index stays aligned
					// with its lat/lon.
					cnt++;
				}
			}

			return gridIntersections;
		}

		public static List<polyline> getGridLinesEN_Method1(SimpleGeodesy geo)
        {
			var gridIntersections = getGridIntersections(geo);

			var computedLines = new List<polyline>();

			var lonSteps = 180 * 2 + 2;

			//Add lon-parallel lines going from lat -90 to lat 90
			for (int lon = -180; lon < 180; lon++)
			{
				// One meridian per whole longitude from -180 to 179, split into a new polyline
				// after each unprojectable point. For example, -170 % 10 is 0, so that meridian is
				// major, while -175 gives -5 and is minor.
				polyline line = null;

				for (int lat = -90; lat <= 90; lat++)
				{
					var lonPos = lon - -181;
					var latPos = lat - -90;
					var item = gridIntersections[latPos * lonSteps + lonPos];

					if (item != null)
					{
						if (line == null)
						{
							line = new polyline();
                            line.type = lon % 10 == 0 ? 1 : 2;
                            computedLines.Add(line);
						}
						line.Add(new EVector3D(item.x, item.y, 0));
					}
					else
					{
						line = null;
					}
				}
			}

			//Add lat-parallel lines going from lon -180 to lon 180
			for (int lat = -90; lat <= 90; lat++)
			{
				// Parallels run from -180 to 180 and also break where consecutive points are more
				// than 500000 apart.
				polyline line = null;
				var latPos = lat - -90;

				for (int lon = -180; lon <= 180; lon++)
				{
					var lonPos = lon - -181;
					var item = gridIntersections[latPos * lonSteps + lonPos];

					if (item != null)
					{
						var testPoint = new EVector3D(item.x, item.y, 0);

						if (line == null || line.Last().horizontalDistance(testPoint) > 500000) // handle wrap-ark
						{
							line = new polyline();
                            line.type = lat % 10 == 0 ? 1 : 2;
                            computedLines.Add(line);
						}

						line.Add(testPoint);
					}
					else
					{
						line = null;
					}
				}
			}

            return computedLines;
        }

		/// <summary>
		/// Builds parallels first, then meridians, both including longitude 180. The table lookups
		/// assume whole-degree steps, so interval must stay 1 while the table is one-degree.
		/// </summary>
		public static List<polyline> generateGridLinesEN(SimpleGeodesy geo)
        {
			EVector2D[] gridIntersections = getGridIntersections(geo);
			var result = new List<polyline>();

			double interval = 1;

			var lonSteps = 180 * 2 + 2;

			//Add lat-parallel lines going from lon -180 to lon 180
			for (double lat = -90; lat <= 90; lat += interval)
			{
				// Stays false until a point projects, so unprojectable leading points are skipped
				// and the line starts at the first one that succeeds.
				bool first = false;
				var latPos = (int)(lat - -90);

				for (double lon = -180; lon <= 180; lon += interval)
				{
					if (first == false)
					{
						first = generateStartSegment(ref result, geo, 1, new double[] { lat, lon }, interval);
						continue;
					}

					var lonPos = (int)(lon - -181);

					// An unprojectable point adds nothing, so the next projectable point joins the
					// same last line.
					addSegment(ref result, geo, 1, new double[] { lat, lon - interval }, new double[] { lat, lon }, gridIntersections[latPos * lonSteps + lonPos], interval);
				}
			}

			//Add lon-parallel lines going from lat -90 to lat 90
			for (double lon = -180; lon <= 180; lon += interval)
			{
				bool first = false;
				var lonPos = (int)(lon - -181);

				for (double lat = -90; lat <= 90; lat += interval)
				{
					if (first == false)
					{
						first = generateStartSegment(ref result, geo, 0, new double[] { lat, lon }, interval);
						continue;
					}

					var latPos = (int)(lat - -90);

					addSegment(ref result, geo, 0, new double[] { lat - interval, lon }, new double[] { lat, lon }, gridIntersections[latPos * lonSteps + lonPos], interval);
				}
			}

			return result;
        }

		/// <summary>
		/// Starts a new line at location ({lat, lon}) when it can be projected; changeItem is the
		/// coordinate the line runs along, so the other one (a whole 10 degrees or not) gives the
		/// line type, as in getGridLinesEN_Method1. False leaves the start to the next point.
		/// </summary>
		private static bool generateStartSegment(ref List<polyline> lines, SimpleGeodesy geo, int changeItem, double[] location, double interval)
		{
			// Locations are stored as {lat, lon}, but the projection takes (lon, lat), hence the
			// swapped indices.
			EVector2D en = geo.WGS84LonLat2EN_m(new EVector2D(location[1], location[0]));
			if (en == null)
				return false;
			var line = new polyline();
			line.type = location[1 - changeItem] % 10 == 0 ? 1 : 2;
			line.Add(new EVector3D(en.x, en.y, 0));
			lines.Add(line);
			return true;
		}

		/// <summary>
		/// Works on the last polyline in lines, which generateStartSegment has already added. A
		/// point without a sharp turn is simply appended. After a sharp turn, the step is resampled
		/// in tenths instead.
		/// </summary>
		private static void addSegment(ref List<polyline> lines, SimpleGeodesy geo, int changeItem, double[] currentLocation, double[] newLocation, EVector2D newLocationEN, double interval)
		{
			if (newLocationEN != null)
			{
				var item = new EVector3D(newLocationEN.x, newLocationEN.y, 0);

				var goUp = lines[lines.Count - 1].CheckForBreakInGraticule(item);

				if (goUp)
				{
					var subInterval = interval / 10;

					// Aliases currentLocation, which each caller builds fresh, so the stepping
					// changes no caller's data.
					newLocation = currentLocation;

					newLocation[changeItem] = newLocation[changeItem] + subInterval;

					// Projects the points at 0.1 through 0.8 of the step, for example longitudes
					// 10.1 to 10.8 from 10 with interval 1. A sharp turn starts a new line of the
					// same type. Otherwise the point is appended to a one-point line, or it
					// replaces the last point of a longer one.
					for (var j = 2; j < 10; j++)
					{
						newLocationEN = geo.WGS84LonLat2EN_m(new EVector2D(newLocation[1], newLocation[0]));

						if (newLocationEN != null)
						{
							if (lines[lines.Count - 1].CheckForBreakInGraticule(new EVector3D(newLocationEN.x, newLocationEN.y, 0)))
							{
								var pline = new polyline();
								pline.type = lines[lines.Count - 1].type;
								pline.Add(new EVector3D(newLocationEN.x, newLocationEN.y, 0));
								lines.Add(pline);
							}
							else if (lines[lines.Count - 1].Count == 1)
							{
								lines[lines.Count - 1].Add(new EVector3D(newLocationEN.x, newLocationEN.y, 0));
							}
							else
							{
								lines[lines.Count - 1].ReplaceItem(new EVector3D(newLocationEN.x, newLocationEN.y, 0), -1);
							}
						}

						newLocation[changeItem] = newLocation[changeItem] + subInterval;
					}
				}
				else
				{
					lines[lines.Count - 1].Add(item);
				}
			}
		}
    }
}
