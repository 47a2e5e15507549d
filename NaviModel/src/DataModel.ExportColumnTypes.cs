/*
 * Keeps the catalogue of export column types as static tables, with a few developer test routines
 * next to it. m_vTypes holds each column's display name and m_vDescription holds the help text at
 * the same index. The enums name some of those indexes. The test routines cover an SQLite round
 * trip, a grid volume comparison run as a background command, random sphere points, shaded relief
 * images, LZW round-trip checks, deliberate crashes and debug-only camera checks. The nested
 * Update14 class maps a survey view's old color mode name, plus an XML block of settings, to a new
 * color mode object on that view.
 */
using EMWCore;
using Alvetro;
using Alvetro.Common.DTM;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.GDAL;
using ZenbeDex;
using Alvetro.Utils;
using static Alvetro.Utils.ECrashLog.Method;
using static Alvetro.Utils.EUtil;
using CaltaTec;
using static CaltaTec.ECamera;
using SymeMex;
using JaldaZa;
using La = DataIO;
using Alvetro.MGeodesy.Definitions;
using NAudio.Wave;
using OpenTK;
using OpenTK.Platform.Windows;
using PhotogrammetryUtils;
using SkinSoft.VisualStyler;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Media;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;

namespace NaviModel
{
	public partial class DataModel : ENMSelectable, IDocument, IDrawRoot, IObjectFactory, GLParameters.IGraphicsErrorListener, ECamera.IListener, AsciiExportForm.ErrorListener, ObjectFormater
	{
		public static readonly string projectFilesKey = "projectFiles";

		/// <summary>
		/// One Random instance shared by the whole process; System.Random is not thread-safe, so
		/// routines that run as background tasks should not share it concurrently.
		/// </summary>
		public static Random random = new Random();
		public static bool loadingProject = false;
		public static bool m_bDisableLocationInfo = false;
		public static bool m_bViewUpdate = false;
		public static bool runExitCodeOnNextTimer;
		private static bool _geodesyWarningHide;
		private static bool _geodesyWarningHide2;
		/// <summary>
		/// Evaluated once, when the type is first initialized, so later changes to the stored
		/// setting are not seen until the program restarts.
		/// </summary>
		public static bool testversion = Recent.getBool("IsTestVersion", false);
		/// <summary>Slots of m_vTypes that the export checks name: the coordinates and the KP column.</summary>
		public enum UserType { Easting = 0, Northing = 1, Depth = 2, SMOcKP = 5 }
		/// <summary>Slots of m_vTypes for ROV export columns: the raw-point profiles with their point count.</summary>
		public enum m_nroDataTypes { ScanProfiles = 58 }
		/// <summary>Slots of m_vTypes for the pipe's scan-profile columns: the two blank slots before the scan-profile
		/// block, which no export offers yet, so the pipe's geodesy info for them is not reached.</summary>
		public enum m_ePipeTypes { ScanProfileGeometry = 115, ScanProfileQuality = 116 }

		/// <summary>
		/// The array index is the column type's identity: the enum values above and m_vDescription
		/// depend on these positions. Append new entries and don't insert them, because an insert
		/// shifts every later index. Slot 5's text is built from GlobalUnitScheme.GetKPUnit()
		/// during static initialization, so it keeps the KP unit in effect at that moment. There
		/// are 137 entries (0 to 136); slots 115 and 116 are empty and 130 to 132 are placeholders.
		/// </summary>
		public static string[] m_vTypes = new string[]
		{
		"Easting",
		"Northing",
		"Depth",
		"Delta Depth (from Pipe)",
		"Distance to Pipe",
		$"{GlobalUnitScheme.GetKPUnit()}",
		"Depth of Pipe/Cover",
		"Depth of Pipe/Cover Statusflag",
		"Freespan Height",
		"Cross Profile (dx,dz)",
		"Cross Profile (dx,z)",
		"Cross Profile Number",
		"Heading in Degree",
		"Detected Pipe",
		"Distance to Pipetracker",
		"Distance to Runline",
		"Number of Scan Points",
		"Diameter",
		"Mean Seabed level (Relative)",
		"Time (YYYYMMDDhhmmssd)",
		"Time (DD.MM.YYYY)",
		"Time (HHMMSS.ss)",
		"Delta Depth Positive",
		"0=NA 0.001=Pipe",
		"Distance to Pipe observation",
		"Time (HHMMSS)",
		"Roll",
		"Pitch",
		"Ascending",
		"Distance over Seabed",
		"Cross Profile (dx,-dz)",
		"Remove NA",
		"Delta Depth (from ROV)",
		"Distance to ROV",
		"Distance to Pipetracker (Horizontal)",
		"Distance to Pipetracker (Vertical)",
		"Gyro",
		"Raw point Cross Profile (dx,-dz)",
		"Number of Raw Scan Points",
		"N,S,E,W of Pipe",
		"Raw point Cross Profile (dx,z)",
		"Latitude",
		"Longitude",
		"Delta Depth (from ROV) Positive",
		"Mean Seabed level Positive (Relative)",
		"Delta Depth Positive (from Pipe)",
		"Distance to ROV (Na=0.00)",
		"Delta Depth (from ROV) Positive (Na=0.00)",
		"Raw point Cross Profile (dx,dz)",
		"Depth of Pipe/Cover (Na=0.00)",
		"Delta Depth Positive (Na=0.00)",
		"Tide",
		"DAL",
		"Filename",
		"Time from start",
		"PipeLock DeltaXZ",
		"Side of Pipe",
		"Special vii name",
		"Raw Points nr and Cross Profile(dx,-dz)",
		"Raw Point, Easting, Northing, Depth",
		"UTM Zone",
		"Bottom of pipe",
		"Mean Seabed level",
		"Latitude DDMMSS.SSA",
		"Longitude DDDMMSS.SSA",
		"KP_meter",
		"Time (YYYYMMDD)",
		"Negative Depth",
		"DTM Depth",
		"DTM Depth Relative",
		"DTM Depth Relative negative",
		"Distance below Seabed",
		"Depth of Pipe/Cover Statusflag P/C",
		"COV",
		"PH/TD",
		"SB",
		"DOB",
		"Mean Adjacent",
		"Distance to Pipe (Na=0.00)",
		"VisualWorks Cross Profile (dx,dz)",
		"OK P/NA C statusflag",
		"OK/NA Pipe/Cover Depth",
		"PS/SS - ROV direction",
		"PT/ST - ROV direction",
		"SS/PS - ROV direction",
		"ST/PT - ROV direction",
		"PA/SA - ROV direction",
		"SA/PA - ROV direction",
		"Pipeline System",
		"Duration",
		"File Size",
		"Start KP",
		"End KP",
		"Start Time",
		"Number of Videos",
		"DTM Slope",
		"DTM Slope Bearing From Pipe",
		"Identifier",
		"Remove Duplicate",
		"TruncStart Kp",
		"TruncEnd Kp",
		"Number of Types",
		"Depth of Pipe/Track",
		"Depth (Na = 0.00)",
		"Longitudinal SD",
		"DTM Depth Interpolated",
		"Latitude DD:MM:SS.SSSS",
		"Longitude DDD:MM:SS.SSSS",
		"DAL 3D",
		"DTM Slope Along Line",
		"DTM Slope Across Line",
		"Buried/Exposed B/E",
		"Trenched/Untrenched T/U",
		"Number of Cameras",
		"Time from Start HH:MM:SS.SSS",
		"",
		"",
		"Scan System",
		"Number",
		"Scan Profile Points Count",
		"Scan Profile Points (dx,dz)",
		"DateTime Start",
		"DateTime End",
		" Directory",
		"Codec/Format",
		"Frame Width",
		"Frame Height",
		"BitRate (kbps)",
		"Start KP - Extrapolated",
		"End KP - Extrapolated",
		"placeholder3",
		"placeholder4",
		"placeholder5",
		"Based On",
		"Flexion Inline",
		"Flexion Horizontal",
		"Flexion Vertical"
	};

		/// <summary>
		/// Parallel to m_vTypes, 137 entries, so entry i explains m_vTypes[i]; an empty string
		/// means no help text. For example, index 58 pairs "Raw Points nr and Cross
		/// Profile(dx,-dz)" with the note that it writes two fields.
		/// </summary>
		public static string[] m_vDescription = new string[]
		{
		"Easting coordinates of the point being exported",
		"Northing coordinate of the point being exported",
		"Depth of the point being exported",
		"The depth in relation to top of pipe",
		"Horizontal distance to top of pipe",
		"",
		"Depth of the pipe, or cover if the pipe is covered",
		"P if pipe is used, C if cover is used, p if Pipe is NA",
		"",
		"Cross profile (X-Offset from top of pipe,Depth-Offset from top of pipe)",
		"Cross profile (X-Offset from top of pipe,Depth)",
		"",
		"",
		"D for detected pipe, N for not detected pipe",
		"Distance to good PipeTracker points",
		"",
		"Number of Scan points in the Cross profile",
		"",
		"Mean value of both outerflags (Relative value)",
		"",
		"",
		"",
		"Delta Depth, can only be positive, all negative values is truncated to 0.00",
		"If pipe status = NA, this value will be 0.00, else if Status is OK this value is 0.001",
		"Distance to nearest Pipetracker, FixPoints or Digitized Lines",
		"",
		"",
		"",
		"Direction ascending or descending KP (0 = Ascending, 1 = Descending)",
		"Altitude - Distance to Seabed, positive downwards",
		"Cross profile (X-Offset from top of pipe, negative Depth-Offset from top of pipe)",
		"Remove rows from the exported file where the Pipe is Flagged NA",
		"The depth in relation to ROV",
		"Horizontal distance to ROV",
		"Horizontal distance to pipetracker data",
		"Vertical distance to pipetracker data (negative downwards)",
		"",
		"Cross Profile, uses raw point instead of DTM data",
		"Number of Scan points in the Raw point Cross profile",
		"North, South, East or West of Pipe",
		"Cross Profile, uses raw point instead of DTM data",
		"",
		"",
		"Delta depth from ROV, positive downwards",
		"Mean Seabed level, Positive downwards",
		"The depth in relation to top of pipe, positive downwards",
		"Distance to ROV, 0.00 if Pipe is NA",
		"Delta Depth from ROV, Positive downwards, 0.00 if Pipe is NA",
		"Cross Profile, uses raw point instead of DTM data Positive downwards",
		"Depth of the pipe, or cover if the pipe is covered (0.00 if Pipe is NA)",
		"Delta Depth, can only be positive, all negative values is truncated to 0.00 and 0.00 if Pipe is NA",
		"Tide, if no tide is available 0.00 will be used instead",
		"Distance Along Line",
		"Filename",
		"Time from start in milliseconds",
		"Search the DTM for a location of the pipe (Delta X;Z), uses the NaviModel created pipe as a reference",
		"L if left side of the pipe, R if right side of the pipe, defined according to positive direction of runline",
		"Special vii file name, add ProductID to the file name and remove everything behind @, expect .mpg",
		"Number of Raw points followed by the raw profile (two fields in the exported file)",
		"Raw point, Easting Northing, Depth below pipe",
		"UTM Zone",
		"Depth to the bottom of pipe",
		"Mean value of both outerflags",
		"Latitude DDMMSS.SSA",
		"Longitude DDDMMSS.SSA",
		"KP in meter",
		"",
		"Negative Depth",
		"Depth of the DTM below",
		"Depth of the DTM below, relative to the pipe",
		"Depth of the DTM below, relative to the pipe, negative downwards",
		"Distance below seabed, 0 if above the seabed",
		"P if exposed, C if covered",
		"COV - Cover over pipe uses the deepest innerflag instead of the mean values of innerflags",
		"PH/TD - Protection height / Trench Depth",
		"SB - Deepest innerflag",
		"DOB - TOP - Mean seabed",
		"Mean value of the innerflags",
		"Horizontal distance to top of pipe, NA status output 0.00",
		"VisualWorks Cross profile (X-Offset from top of pipe, Depth-Offset from top of pipe)",
		"P if pipe is OK, C if pipe is NA",
		"TOP if pipe is OK, Cover if pipe is NA",
		"PS if ascending, SS if descending",
		"PT if ascending, ST if descending",
		"SS if ascending, PS if descending",
		"ST if ascending, PT if descending",
		"PA if ascending, SA if descending",
		"SA if ascending, PA if descending",
		"Pipeline System",
		"Duration of the video (Port Video if found)",
		"File Size (Port Video if found)",
		"Start KP for Video",
		"End KP for Video",
		"Start time of the Video in the area",
		"Number of the Videos",
		"Slope of DTM surface in degrees",
		"Bearing of Slope of DTM, relative to pipe [-180..180]",
		"Identifier, e.g. N0201",
		"Remove Duplicate lines, if two identical lines is produced one of them will be removed, should be used as the last field for an export format",
		"Truncated Start KP (Video or Pipe start)",
		"Truncated End KP (Video or Pipe end)",
		"Number of Types",
		"Depth of Pipe, if Pipe Status is NA the Track depth will be used instead",
		"Depth, 0.00 if Pipe is NA",
		"Moving Window of Standard Deviation",
		"Depth of DTM, interpolated towards neighboring cells.",
		"Latitude in the format DDD:MM:SS.SSSS",
		"Longitude int the format DDD:MM:SS.SSSS",
		"Distance Along Line in 3D",
		"Slope of the DTM in the direction of the line.",
		"Slope of the DTM perpendicular to the line.",
		"Use Events to determine if position is Buried or Exposed",
		"Use Events to determine if position is in a Trench area or not",
		"Number of Cameras",
		"Elapsed time HH:MM:SS.SSS from the video start time",
		"",
		"",
		"Scan profile Scan System",
		"Scan profile Scan Number",
		"Scan profile Points Count",
		"Scan profile Points (dx,dz)",
		"Start Time Of the Video",
		"End Time Of the Video",
		"Video Directory according to Project Settings",
		"Codec/Format",
		"Frame Width",
		"Frame Height",
		"Bit Rate (Kbps)",
		"Extrapolated KP value for start of Video",
		"Extrapolated KP value for end of Video",
		"placeholder3",
		"placeholder4",
		"placeholder5",
		"Export what data have been used for aligning",
		"Flexion inline",
		"Flexion horizontal",
		"Flexion vertical"
		};

		/// <summary>
		/// Pairs a file type description with its extension; the setters are private, so both
		/// values are fixed by the constructor.
		/// </summary>
		public class FileType
		{
			public string Description { get; private set; }

			public string Extension { get; private set; }

			public FileType(string description, string extension)
			{
				Description = description;
				Extension = extension;
			}
		}

		/// <summary>
		/// Round-trips one row through SQLite at a fixed path: it creates a table and inserts id
		/// 1234 with a double, an int and a 3423-element double blob, then reads the row back by
		/// id. The values read back are discarded; the point is to exercise binding and column
		/// reading.
		/// </summary>
		private void onTestSqlite()
		{
			Random random = new Random();
			double[] blob = new double[3423];
			for (int i = 0; i < blob.Length; i++)
			{
				// Random.Next() gives a non-negative int, so the blob holds whole numbers from 0
				// up to int.MaxValue - 1 stored as doubles.
				blob[i] = random.Next();
			}

			DataIO.SQLite db = new DataIO.SQLite("c:\\temp\\eee.kfg");
			db.exec("CREATE TABLE sometable (id INTEGER PRIMARY KEY,somedouble double, someint int, somedata blob)");
			DataIO.SQLite.Statement insert = DataIO.SQLite.Statement.createBlocking(db, "INSERT INTO sometable (id,somedouble,someint,somedata) VALUES (?,?,?,?)");
			// Bind indexes are zero-based and follow the order of the ? placeholders in the
			// statement.
			insert.bind_long(0, 1234L);
			insert.bind_double(1, 1.234);
			insert.bind_int(2, 123);
			insert.bind_doublearray(3, blob);
			insert.step();
			// Resetting after step() returns the prepared statement to its start state so it could
			// be executed again.
			insert.reset();
			DataIO.SQLite.Statement select = DataIO.SQLite.Statement.createBlocking(db, "SELECT id,somedouble,somedata FROM sometable WHERE id=?");
			select.bind_long(0, 1234L);
			// Columns are read only when the select produced a row.
			if (select.step() == DataIO.SQLite.SqlResult.ROW)
			{
				select.getColumn_long(0);
				select.getColumn_double(1);
				select.getColumn_doublearray(2);
			}

			select.reset();
		}

		/// <summary>
		/// Asks for a reference and a check grid file and stops silently if the dialog is cancelled
		/// or does not return two strings. The second file is checked only if the first one exists.
		/// When both pass, wcalcvol is queued as the background command "Calc volume", with
		/// endcalcvol as its completion callback.
		/// </summary>
		private void onTestVolume()
		{
			List<EUtil.InputVar> inputs = new List<EUtil.InputVar>();
			inputs.Add(new EUtil.InputVar("Reference file", ""));
			inputs.Add(new EUtil.InputVar("Check file", ""));
			List<string> stringsFromUser = AutoForm.GetStringsFromUser("Which two grid files to compare? Files need be equal in xy.", "Calc volume", inputs, true);
			if (stringsFromUser != null && stringsFromUser.Count == 2)
			{
				stringsFromUser[0] = EFile.Exists(stringsFromUser[0], true);
				if (stringsFromUser[0] != null)
				{
					stringsFromUser[1] = EFile.Exists(stringsFromUser[1], true);
					if (stringsFromUser[1] != null)
					{
						GlobalSingleton.addCommand("Calc volume", wcalcvol, endcalcvol, stringsFromUser);
					}
				}
			}
		}

		/// <summary>
		/// Compares two XYZ grids point by point and reports the volume between them. Both lists
		/// are sorted with the same comparer so equal (x,y) pairs share an index. Height
		/// differences are summed separately for each direction, then multiplied by the area of one
		/// grid cell. The cell size is taken from the most frequent x step between neighbouring
		/// points. Any mismatch in count or position aborts with an error message and reports no
		/// volume.
		/// </summary>
		private void wcalcvol(object args, progressCallback cb)
		{
			List<string> files = (List<string>)args;
			if (files != null && files.Count == 2)
			{
				List<EVector3D> reference = EUtil.readXyzFile(files[0]);
				if (reference != null)
				{
					List<EVector3D> check = EUtil.readXyzFile(files[1]);
					if (check != null)
					{
						// Checked before sorting; unequal counts can never align one to one.
						if (reference.Count != check.Count)
						{
							EMessageBox.ShowError("Files does not contain same number of lines", "Volume");
							return;
						}

						// Both lists must use the same ordering, or the index-by-index comparison
						// below would pair unrelated points.
						reference.Sort(new EVector3D.sortxyz());
						check.Sort(new EVector3D.sortxyz());
						double above = 0.0;
						double below = 0.0;
						SortedDictionary<int, int> stepCounts = new SortedDictionary<int, int>();
						for (int i = 0; i < reference.Count; i++)
						{
							EVector3D refPoint = reference[i];
							EVector3D checkPoint = check[i];
							// Exact double equality: both files must contain the very same
							// coordinates, not just close ones.
							if (refPoint.x != checkPoint.x || refPoint.y != checkPoint.y)
							{
								EMessageBox.ShowError("Files does not contain the same set of (x,y) points", "Calc volume");
								return;
							}

							// Equal heights add to neither sum; the two sums hold magnitudes, so
							// neither goes negative.
							if (refPoint.z < checkPoint.z)
							{
								below += checkPoint.z - refPoint.z;
							}

							if (refPoint.z > checkPoint.z)
							{
								above += refPoint.z - checkPoint.z;
							}

							if (i >= 1)
							{
								// The x step is kept in whole millimetres: a step from 12.5 to
								// 13.0 gives key 500. Zero steps (consecutive points with the same
								// x) are not counted.
								int step = (int)Math.Round((reference[i].x - reference[i - 1].x) * 1000.0);
								if (step != 0)
								{
									int count = 0;
									stepCounts.TryGetValue(step, out count);
									count++;
									stepCounts[step] = count;
									// A grid should have only a few distinct x steps; more than 10
									// aborts before any volume is reported.
									if (stepCounts.Count > 10)
									{
										EMessageBox.ShowError("There are more than 10 different steps in x direction, from point to point. This is most likely not a gridded file!?", "Volume");
										return;
									}
								}
							}
						}

						// SortedDictionary enumerates keys in ascending order and the comparison
						// is strict, so on a tie the smallest step wins. With no nonzero step at
						// all, commonStep stays 0 and both volumes come out as 0.
						int maxCount = 0;
						int commonStep = 0;
						SortedDictionary<int, int>.Enumerator enumerator = stepCounts.GetEnumerator();
						while (enumerator.MoveNext())
						{
							int stepCount = enumerator.Current.Value;
							if (stepCount > maxCount)
							{
								maxCount = stepCount;
								commonStep = enumerator.Current.Key;
							}
						}

						// Example: commonStep 500 gives cellSize 0.5 m; an 'above' sum of 12 m
						// gives 0.25 × 12 = 3 m³.
						double cellSize = (double)commonStep / 1000.0;
						double volumeAbove = cellSize * cellSize * above;
						double volumeBelow = cellSize * cellSize * below;
						string message = "Above = " + volumeAbove + " m3\nBelow = " + volumeBelow + " m3";
						EMessageBox.Show(message);
						GlobalSingleton.LogMessage(message);
					}
				}
			}
		}

		/// <summary>
		/// The completion callback does nothing; wcalcvol already shows and logs the result.
		/// </summary>
		private void endcalcvol(object args)
		{
		}

		public static void s_onTestSubsetFromUser()
		{
			List<string> selected;
			string message;
			do
			{
				List<string> alternatives = new List<string>
				{
					"A",
					"B",
					"C",
					"D",
					"E",
					"F",
					"G",
					"H",
					"I"
				};
				selected = new List<string>();
				selected.Add("G");
				selected.Add("H");
				selected.Add("I");
				selected = EUtil.getSubsetFromUser(alternatives, selected, null, "Select items");
				if (selected == null)
				{
					break;
				}

				message = "";
				foreach (string item in selected)
				{
					if (message.Length > 0)
					{
						message += "\n";
					}

					message += item;
				}
			}
			while (EMessageBox.Show(message, "Subset", "Close|Retry") != 0);
		}

		/// <summary>
		/// Writes numPoints random points on a sphere of radius radius_m around the target position
		/// to an XYZ file, and can also write an equator line.
		/// </summary>
		public static void s_onSphere(logWindowParams parameters)
		{
			SphereSettings sphereSettings = AutoForm.getFromUser<SphereSettings>("Sphere");
			if (sphereSettings != null)
			{
				// This check is required: count reaches 1 before it is first compared, so
				// numPoints 0 would never end the loop below.
				if (sphereSettings.numPoints <= 0)
				{
					EMessageBox.ShowError("Number of points must be > 0", "Sphere");
					return;
				}

				EVector3D center = GlobalSingleton.getTargetENZ_m(new EVector3D(0.0, 0.0, 0.0));
				string xyzFile = "c:\\temp\\sphere.xyz";
				string digFile = "c:\\temp\\equator.dig";
				Random rng = new Random();
				int range = 100000;
				List<EVector3D> points = new List<EVector3D>();
				int count = 0;
				while (true)
				{
					// Each component is a random integer in [-100000, 100000), since the upper
					// bound of Next is exclusive; the vector is later scaled to the radius.
					double x = rng.Next(-range, range);
					double y = rng.Next(-range, range);
					double z = rng.Next(-range, range);
					// The zero vector has no direction and cannot be scaled to the radius, so it
					// is drawn again.
					if (x == 0.0 && y == 0.0 && z == 0.0)
					{
						continue;
					}

					// ihemissphere 0 keeps only z <= 0, 1 keeps only z >= 0, and any other value
					// keeps every point; points with z = 0 pass both filters.
					if (sphereSettings.ihemissphere == 0 && z > 0.0)
					{
						continue;
					}

					if (sphereSettings.ihemissphere == 1 && z < 0.0)
					{
						continue;
					}

					EVector3D point = new EVector3D(x, y, z);
					point.normalize(sphereSettings.radius_m);
					point.Add(center);
					count++;
					points.Add(point);
					if (count == sphereSettings.numPoints)
					{
						break;
					}
				}

				if (sphereSettings.digline)
				{
					List<EVector3D> equator = new List<EVector3D>();
					// i runs from 0 to 100 inclusive, giving 101 vertices 3.6° apart; the last one
					// repeats the first and closes the ring.
					for (int i = 0; i <= 100; i++)
					{
						EVector2D offset = new EVector2D(sphereSettings.radius_m, 0.0);
						offset.rotateDEG(360.0 * (double)i / 100.0);
						EVector3D item = center + offset;
						equator.Add(item);
					}

					EDigitizedLine.saveAs(equator, 1.0, digFile);
				}

				StreamWriter writer = new StreamWriter(xyzFile);
				foreach (EVector3D p in points)
				{
					// Invariant culture with three decimals gives lines such as
					// "10.000;-2.500;-30.125" whatever the system locale is.
					string xText = p.x.ToString("F3", CultureInfo.InvariantCulture);
					string yText = p.y.ToString("F3", CultureInfo.InvariantCulture);
					string zText = p.z.ToString("F3", CultureInfo.InvariantCulture);
					writer.WriteLine(xText + ";" + yText + ";" + zText);
				}

				writer.Close();
				EUtil.showFileReadyMessage(xyzFile, "Sphere", true, true);
			}
		}

		/// <summary>
		/// Builds a shaded relief from a fixed XYZ file and saves density and standard deviation
		/// images. The outer loop is left only when the file can't be opened; otherwise every pass
		/// reloads the points and rewrites both images.
		/// </summary>
		private void onTestShadedRelief()
		{
			bool flag = true;
			while (true)
			{
				ShadedRelief shadedRelief = new ShadedRelief(new ShadedRelief.MapSettings
				{
					cellSizeMode = 2,
					cellSize_cm = 10
				});
				StreamReader reader = EFile.readTextFile("C:\\temp\\kp303.989_kp304.165_P56_Draupner.ned.xyz");
				if (reader == null)
				{
					break;
				}

				while (true)
				{
					string line = reader.ReadLine();
					if (line == null)
					{
						break;
					}

					string[] fields = EUtil.SplitString(line);
					// Lines that do not split into exactly three fields are skipped.
					if (fields.Length != 3)
					{
						continue;
					}

					double x;
					double y;
					double z;
					// The non-short-circuit & runs all three parses; a point is added only when
					// all three succeed, and flag is always true here.
					if (flag & double.TryParse(fields[0], NumberStyles.Number, CultureInfo.InvariantCulture, out x) & double.TryParse(fields[1], NumberStyles.Number, CultureInfo.InvariantCulture, out y) & double.TryParse(fields[2], NumberStyles.Number, CultureInfo.InvariantCulture, out z))
					{
						shadedRelief.addPoint(new EVector3D(x, y, z));
					}
				}

				reader.Close();
				ShadedRelief.ColorSettings colorSettings = new ShadedRelief.ColorSettings();
				colorSettings.fadeColors = true;
				colorSettings.palette = "three";
				colorSettings.paletteRangeMode = 0; // min/max of the data
				colorSettings.firstColorIsEverythingBelow = 0.0;
				colorSettings.lastColorIsEverythingAbove = 0.0;
				colorSettings.secondaryFill = 1; // one fill pass, which shades
				// These assignments overwrite the ones above before any image is made, so the
				// density image uses the fixed range 1 to 10.
				colorSettings.palette = "three";
				colorSettings.fadeColors = true;
				colorSettings.paletteRangeMode = 1; // the range below
				colorSettings.firstColorIsEverythingBelow = 1.0;
				colorSettings.lastColorIsEverythingAbove = 10.0;
				shadedRelief.getImage_density(colorSettings, null).Save("c:\\temp\\density.png");
				colorSettings.paletteRangeMode = 1; // the range below
				colorSettings.firstColorIsEverythingBelow = 1.0;
				// Only the upper bound changes for the standard deviation image, which uses range
				// 1 to 3.
				colorSettings.lastColorIsEverythingAbove = 3.0;
				colorSettings.fadeColors = true;
				shadedRelief.getImage_stddev(colorSettings, null).Save("c:\\temp\\stddev.png");
			}
		}

		/// <summary>
		/// Builds a shape file that holds one null item and sets its attributes from one
		/// semicolon-joined string, to exercise setAttributes on that input; nothing is saved.
		/// </summary>
		private void onTestShape()
		{
			ShapeFile shapeFile = new ShapeFile();
			shapeFile.m_vItems.Add(null);
			shapeFile.setAttributes(new List<string>
			{
				"A;B;C"
			}.ToArray());
		}

		/// <summary>
		/// Tests floor division of negative coordinates into cells of size 4 for i from -12 to 11.
		/// C# integer division truncates toward zero, so -1/4 gives 0. Subtracting cellSize - 1
		/// first gives -4/4 = -1, and -5 becomes -8/4 = -2, which is the floor.
		/// </summary>
		private void onTestNegativeCells()
		{
			int cellSize = 4;
			for (int i = -3 * cellSize; i < 3 * cellSize; i++)
			{
				int cell = i;
				if (cell < 0)
				{
					cell -= cellSize - 1;
				}

				_ = cell / cellSize;
			}
		}

		/// <summary>
		/// Writes a 100 × 100 grid with x = column, y = row and z = 0.1 × column, space separated.
		/// This is a plane rising 0.1 per unit in x, a slope of about 5.71° along x and none along
		/// y.
		/// </summary>
		private void onTestCreateSlopeDTM()
		{
			string fileName = "c:\\temp\\slopegrid.xyz";
			StreamWriter writer = EFile.writeFile(fileName);
			for (int i = 0; i < 100; i++)
			{
				for (int j = 0; j < 100; j++)
				{
					writer.Write(j);
					writer.Write(" ");
					writer.Write(i);
					writer.Write(" ");
					// Invariant culture keeps the decimal point in the z value whatever the system
					// locale is.
					writer.Write((j * 0.1).ToString(CultureInfo.InvariantCulture));
					writer.WriteLine();
				}
			}

			writer.Close();
			EUtil.showFileReadyMessage(fileName, "Grid created", true, false);
		}

		/// <summary>
		/// Turns an image into XYZ points: each pure red pixel (255,0,0) becomes a point at
		/// (column, row, 0).
		/// </summary>
		private void onTestCreateDTMfromImage()
		{
			OpenFileDialog openFileDialog = new OpenFileDialog();
			if (openFileDialog.ShowDialog() == DialogResult.OK)
			{
				StreamWriter writer = EFile.writeFile(EFile.saveFileDialog("XYZ|*.xyz"));
				Bitmap bitmap = (Bitmap)Image.FromFile(openFileDialog.FileName);
				for (int i = 0; i < bitmap.Height; i++)
				{
					for (int j = 0; j < bitmap.Width; j++)
					{
						// Rows are read bottom-up so y grows upward; in a 100-pixel-high image,
						// the top row becomes y = 99.
						Color pixel = bitmap.GetPixel(j, bitmap.Height - i - 1);
						if (pixel.R == byte.MaxValue && pixel.G == 0 && pixel.B == 0)
						{
							writer.WriteLine(j.ToString() + " " + i.ToString() + " 0");
						}
					}
				}

				writer.Close();
			}
		}

		private void onTestCrashWithDataFile()
		{
			// The file name is pushed onto the crash log stack so the crash report can name the
			// data file in use; the pop after the division is never reached.
			string fileName = get3DModelsDir() + "\\BlueSpeed.3ds";
			ECrashLog.sPushFile(fileName);
			// The divisor is a variable because dividing by a constant zero is a compile-time
			// error in C#; at run time this throws DivideByZeroException.
			int zero = 0;
			_ = 10 / zero;
			ECrashLog.sPopFile(fileName);
		}

		private static void onTestCrashProgramDivideByZero()
		{
			int zero = 0;
			_ = 10 / zero;
		}

		/// <summary>
		/// Allocates int arrays of 0 to 65535 elements each (up to about 256 KB) and keeps every
		/// one referenced in the list, so the garbage collector can't reclaim them; the return is
		/// reached only if memory outlasts the loop.
		/// </summary>
		private static List<int[]> onTestCrashProgramOutOfMemory()
		{
			List<int[]> blocks = new List<int[]>();
			Random rng = new Random();
			for (int i = 0; i < 2147483647; i++)
			{
				int[] block = new int[rng.Next() & 0xFFFF];
				blocks.Add(block);
			}

			return blocks;
		}

		/// <summary>
		/// Conditional("DEBUG") removes calls to this method when DEBUG is not defined. Its results
		/// are discarded, so they are meant to be read in a debugger. PushMatrix and PopMatrix must
		/// stay paired so the translation does not leak into later drawing.
		/// </summary>
		[Conditional("DEBUG")]
		private void checkCamera(GLParameters Glp)
		{
			_ = Glp.Camera.CameraDistance_cm;
			Glp.Camera.TargetENZ_cm.Distance(Glp.Camera.GLCalculatePosition());
			EVector3D shifted = new EVector3D(Glp.Camera.TargetENZ_cm);
			shifted.x += 100.0;
			eGl.PushMatrix();
			eGl.glTranslate(100.0, 0.0, 0.0);
			Glp.Camera.GLCalculatePosition();
			eGl.PopMatrix();
			shifted.Distance(Glp.Camera.GLCalculatePosition());
		}

		/// <summary>
		/// Also removed from non-DEBUG builds. The separator is added only when a message already
		/// exists, so the debug text never starts with a dashed line.
		/// </summary>
		[Conditional("DEBUG")]
		private void AppendDebugMessage(GLParameters Glp)
		{
			if (IsTestVersion())
			{
				if (Glp.m_sMessage.Length > 0)
				{
					Glp.m_sMessage += "----------\n";
				}

				Glp.m_sMessage += Glp.m_sDebugMessage;
			}
		}

		private void onTestLZW()
		{
			// Runs on a thread-pool task so the long compression checks do not block the UI
			// thread.
			Task.Factory.StartNew(doTestLzw);
		}

		/// <summary>
		/// First replays saved failing inputs (lzwerror*.bin in c:\temp), then tests 100 random
		/// arrays. An input that fails is stored through CompressionTest.storeSignal and replayed
		/// from that file.
		/// </summary>
		private void doTestLzw()
		{
			string[] files = Directory.GetFiles("c:\\temp", "lzwerror*.bin");
			for (int i = 0; i < files.Length; i++)
			{
				debug_lzw_file(files[i]);
			}

			for (int j = 0; j < 100; j++)
			{
				byte[] data = createRandomByteArray();
				if (!testlzw(data))
				{
					string fileName = CompressionTest.storeSignal(data);
					debug_lzw_file(fileName);
				}
			}
		}

		/// <summary>
		/// Repeats the same test until it passes, so a failing input keeps running for inspection
		/// in a debugger.
		/// </summary>
		private void debug_lzw_file(string fn)
		{
			byte[] a = File.ReadAllBytes(fn);
			do
			{
			}
			while (!testlzw(a));
		}

		private bool testlzw(byte[] a)
		{
			// Forwards the test's progress text to the global log.
			return CompressionTest.testlzw(a, delegate (string s)
			{
				GlobalSingleton.LogMessage(s);
			});
		}

		private byte[] createRandomByteArray()
		{
			// Masking with 0x7FFFF limits the length to 0 to 524287. The mask can wrap below 100:
			// a random value of 524200 gives 524300 & 0x7FFFF = 12, and an empty array is
			// possible.
			byte[] data = new byte[(100 + EUtil.getRandom()) & 0x7FFFF];
			for (int index = data.Length - 1; index >= 0; index--)
			{
				// Keeps only the low 8 bits of each random value as one byte.
				data[index] = (byte)(EUtil.getRandom() & 0xFF);
			}

			return data;
		}
		#region Unsorted code
		private partial class Update14
		{
			/// <summary>
			/// Adds new color mode objects to a survey's view settings, based on the old color mode
			/// name each view has. If the survey has no view settings of this type, view 0 is
			/// fetched and processed alone.
			/// </summary>
			public static void updateSurveyColorModes(DBSurvey sur, XElement colormodes)
			{
				List<DBSurvey.ENMDBSurveyViewSettings> allViewSettings = sur.getAllViewSettings<DBSurvey.ENMDBSurveyViewSettings>();
				if (allViewSettings.Count == 0)
				{
					DBSurvey.ENMDBSurveyViewSettings viewSettings = sur.getViewSettings(0) as DBSurvey.ENMDBSurveyViewSettings;
					allViewSettings.Add(viewSettings);
				}

				for (int i = 0; i < allViewSettings.Count; i++)
				{
					FixViewSettingForView(allViewSettings[i], colormodes);
				}
			}
			/// <summary>
			/// Maps the old colormode string to a new color mode added to vs.cmodes. Depth is
			/// matched as "Depth" or "depth", while the other names must match exactly. An
			/// unrecognized name adds nothing.
			/// </summary>
			private static void FixViewSettingForView(DBSurvey.ENMDBSurveyViewSettings vs, XElement colormodes)
			{
				string colormode = vs.EModel.colormode;
				if ((colormode == "Depth" || colormode == "depth") ? true : false)
				{
					vs.cmodes.Add(create_new_cm_Depth(colormodes));
				}
				else if (!(colormode == "Slope" ? true : false))
				{
					if (!(colormode == "Density" ? true : false))
					{
						if ((colormode == "Std" ? true : false))
						{
							vs.cmodes.Add(create_new_cm_Std(colormodes));
						}
						else if ((colormode == "Backscatter" ? true : false))
						{
							vs.cmodes.Add(create_new_cm_Backscatter(colormodes));
						}
						else if ((colormode == "Backscatter Equalized" ? true : false))
						{
							vs.cmodes.Add(create_new_cm_BackscatterEqualized(colormodes));
						}
						else if ((colormode == "Intensity" ? true : false))
						{
							vs.cmodes.Add(create_new_cm_Intensity(colormodes));
						}
						else if ((colormode == "Transponder" ? true : false))
						{
							vs.cmodes.Add(create_new_cm_Transponder(colormodes));
						}
					}
					else
					{
						vs.cmodes.Add(create_new_cm_Density(colormodes));
					}
				}
				else
				{
					vs.cmodes.Add(create_new_cm_Slope(colormodes));
				}
			}
			/// <summary>
			/// The locals start at defaults (range 100 m, receiver height 5 m, palette "Shire");
			/// the getters are passed them by ref so values in the node can replace them. The node
			/// name must be spelled exactly "COLORMODE_TRANSPONTER" to match the stored XML.
			/// </summary>
			public static NMColorMode create_new_cm_Transponder(XElement colormodes)
			{
				double transponderRange = 100.0;
				double receiverHeight = 5.0;
				string paletteName = "Shire";
				bool invert = false;
				int numColors = 0;
				XElement node = getColorMode(colormodes, "COLORMODE_TRANSPONTER");
				getString(node, "PaletteV2/Name", ref paletteName);
				getBool(node, "PaletteV2/Invert", ref invert);
				getInt(node, "PaletteV2/NumColors", ref numColors);
				getDouble(node, "TransponderRange", ref transponderRange);
				getDouble(node, "ReceiverHeight", ref receiverHeight);
				NMColorMode_Transponder mode = new NMColorMode_Transponder();
				mode.EModel.transponderRange_m = transponderRange;
				mode.EModel.receiverHeight_m = receiverHeight;
				mode.setPalette(paletteName, invert, numColors);
				return mode;
			}
			/// <summary>
			/// Unlike the other modes, the palette name is read from a flat "Palette" key, not from
			/// PaletteV2, and only the name reaches setPalette. The defaults are 0 to 100 with
			/// "GreyScale".
			/// </summary>
			public static NMColorMode create_new_cm_Intensity(XElement colormodes)
			{
				int minI = 0;
				int maxI = 100;
				string paletteName = "GreyScale";
				bool fade = false;
				XElement node = getColorMode(colormodes, "COLORMODE_INTENSITY");
				getInt(node, "Min", ref minI);
				getInt(node, "Max", ref maxI);
				getString(node, "Palette", ref paletteName);
				getBool(node, "Fade", ref fade);
				NMColorMode_Intensity mode = new NMColorMode_Intensity();
				mode.EModel.minI = minI;
				mode.EModel.maxI = maxI;
				mode.EModel.fade = fade;
				mode.setPalette(paletteName);
				return mode;
			}
			/// <summary>
			/// The range and fade keys here are lowercase ("from", "to", "fade"), while the palette
			/// keys use the PaletteV2 path. The range defaults to 0 to 1.
			/// </summary>
			private static NMColorMode create_new_cm_BackscatterEqualized(XElement colormodes)
			{
				double paletteFrom = 0.0;
				double paletteTo = 1.0;
				bool fade = false;
				string paletteName = "Shire";
				bool invert = false;
				int numColors = 0;
				XElement node = getColorMode(colormodes, "COLORMODE_BACKSCATTER_EQUALIZED");
				getDouble(node, "from", ref paletteFrom);
				getDouble(node, "to", ref paletteTo);
				getBool(node, "fade", ref fade);
				getString(node, "PaletteV2/Name", ref paletteName);
				getBool(node, "PaletteV2/Invert", ref invert);
				getInt(node, "PaletteV2/NumColors", ref numColors);
				NMColorMode_BackscatterEqualized mode = new NMColorMode_BackscatterEqualized();
				mode.EModel.palette_from = paletteFrom;
				mode.EModel.palette_to = paletteTo;
				mode.EModel.fade = fade;
				mode.setPalette(paletteName, invert, numColors);
				return mode;
			}
		}
		#endregion
	}
}
