/*
 * Manages a runline container node whose NMRunline children are the runlines of one file. It
 * builds them from centimetre point lists, digitized segments, column templates and several text
 * formats, and writes them back as RLX text, RLN text or a properties document. Each builder
 * creates an Alvetro RunlineContainer, fills one GRunline with waypoints separated by Straight or
 * Arc segments, calls Finalise, and wraps the GRunline in an NMRunline. ReadFromFile picks the
 * reader by extension: .flf and .poi use parsers here, .rlxp reads an XML properties file that
 * matches runlines by GUID, and all other paths go through RunlineLoader and setcontainer, which
 * update existing children by position. The active runline is held as the data model's KP
 * provider, which the loaders and removal update.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Xml.Linq;

using SelroNor;
using Alvetro.Utils;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using Alvetro.Common.ESerializer;


namespace NaviModel.Runline
{
	/// <summary>
	/// Tree node for one runline file; its NMRunline children are the runlines, and _rc holds the
	/// Alvetro container behind the most recent build or load.
	/// </summary>
	public class NMRunlineContainer : NaviPacStaticObjectFile, Importable
	{
        /// <summary>
        /// The static form lets callers compare type names without an instance; GetTypeName returns
        /// the same value.
        /// </summary>
        public static string s_GetTypeName() { return "RUNLINE"; }
		public override string GetTypeName() { return s_GetTypeName(); }

		/// <summary>
		/// Sentinel for an unset line reference; it is far outside any real KP, so getKps, the
		/// template reader and the KP helper test for it with exact equality.
		/// </summary>
		private const double UnsetKp = 1e+300;

		/// <summary>
		/// Replaced by every loader and by ActOnFinishedConversionOfRLXString; Finalise
		/// dereferences it with no null check.
		/// </summary>
		private Alvetro.GeneralObject.RunlineContainer _rc;
		/// <summary>
		/// Pushed to each child's 3D polyline in OnPropertyChanged after clamping to 1..10;
		/// serialized with a default of 3.
		/// </summary>
		public double labelsAcrossScreen = 3;


        /// <summary>
        /// Rebuilt by ReadRunlineProperties; LoadFromRLXP walks its runlines list after that call.
        /// </summary>
        public RunlineProperties runlineProperties;

        #region create

        /// <summary>
        /// Empty container; callers add runlines or set a path and load afterwards.
        /// </summary>
        public NMRunlineContainer() { EModel.Name = "Runline"; }
		/// <summary>
		/// Loads at once; the bool from Load is ignored, so a failed read leaves an empty
		/// container.
		/// </summary>
		public NMRunlineContainer(string sFile) 
		{ 
			SetFilePath(sFile);
			Load();
		}
		/// <summary>
		/// Builds a new container holding one runline made from centimetre points, registers it
		/// under the runline manager and makes its first child the KP provider. Fewer than two
		/// points returns null before any container exists. Passing UnsetKp for both kpStart and
		/// kpEnd makes getKps derive KPs from distance.
		/// </summary>
		public static NMRunline newFromPoints(List<EVector3D> v_cm, double kpStart, double kpEnd, string name)
		{
			if(v_cm == null || v_cm.Count < 2)
				return null;

            NMRunlineContainer rc = new NMRunlineContainer();
			// newfrompoints is both used for runlines and patternlines
			NMRunline ret = rc.AddNewRunlineFromPoints(v_cm, kpStart, kpEnd, Alvetro.GeneralObject.GRunline.RunlineTypes.AS_PLANNED | Alvetro.GeneralObject.GRunline.RunlineTypes.STRAIGHT, 0, name, false );

            GlobalSingleton.DataModel.GetRunlineManager(true).AddChild(rc);
            
            // The new container holds only the runline just added, so its first child is ret.
            GlobalSingleton.DataModel.SetKpProvider(rc.m_Children[0] as NMRunline);
            
            return ret;
		}
		/// <summary>
		/// The ID is the current number of runline children plus one; with two runlines present the
		/// new one gets ID 3.
		/// </summary>
		public void AddRunline(NMRunline runline)
		{
            int id = getSelectables<NMRunline>().Count;
            id++;
			runline.ID = id;
            AddChild(runline);// need to update tree as well
		}
        /// <summary>
        /// Same numbering as AddRunline; ReadRunlineProperties uses it for runlines created from
        /// GUIDs in a properties file.
        /// </summary>
        public void AddRunlineFromLoop(NMRunline runline)
        {
            int id = getSelectables<NMRunline>().Count;
            id++;
            runline.ID = id;
            AddChild(runline);// need to update tree as well
        }
        /// <summary>
        /// Builds the geometry with the current runline settings, tags the type, stores the numeric
        /// value through SetValue, then appends and refreshes the tree.
        /// </summary>
        public NMRunline AddNewRunlineFromPoints(List<EVector3D> v_cm, double kp0, double kp1, Alvetro.GeneralObject.GRunline.RunlineTypes type, double so_calledOffestValue, string name, bool fromLoop = false)
        {
            NMRunline runline = CreateNewRunlineFromPoints(_rc, v_cm, kp0, kp1, name, GlobalSingleton.NaviModelOptions.GetRunlineSettings() );
            runline.SetRunlineType(type);
            // The type must be set first, because SetValue chooses which offset receives the value
            // from the type flags.
            SetValue(runline, so_calledOffestValue);

            if (fromLoop)
                AddRunlineFromLoop(runline);
            else
                AddRunline(runline);

            Refresh(this);
            return runline;
        }

        /// <summary>
        /// Converts centimetre input to metres, assigns a KP to every point, then walks the points
        /// adding a Waypoint at each and a Straight or Arc between neighbours. ArcFinder detects
        /// runs of points lying on one circle; such a run becomes a single arc and the loop index
        /// jumps past the points it covers. Returns null for fewer than two points.
        /// </summary>
        public static NMRunline CreateNewRunlineFromPoints(Alvetro.GeneralObject.RunlineContainer rc, List<EVector3D> v_cm, double kp0, double kp1, string name, NaviModelOptions.RunlineSettings rs)
        {
            if (v_cm == null || v_cm.Count < 2)
                return null;

            // The rc argument is reassigned, so the runline lives in a fresh container of its own.
            rc = new Alvetro.GeneralObject.RunlineContainer();
            Alvetro.GeneralObject.GRunline runline = new Alvetro.GeneralObject.GRunline();
            rc.Add(runline);
            // Provisional type; AddNewRunlineFromPoints sets the final type after this returns.
            runline.Type = Alvetro.GeneralObject.GRunline.RunlineTypes.STRAIGHT;


			// remove_doublets runs on the centimetre points before scaling, and 0.01 then turns
			// 12345 cm into 123.45 m.
			var v_m = Geometry.scale(v_cm.remove_doublets(1, true),0.01);				// Convert to meters
			// kps holds one value per point of v_m, so index i pairs a point with its KP.
			var kps = getKps(v_m, kp0, kp1);

            bool cw = false;
            for (int i = 0; i < v_m.Count; i++)
            {
                double x = v_m[i].x;
                double y = v_m[i].y;
                int endIndex;

                if (i >= 0 && i < kps.Count)
                {
                    double kp = kps[i];
                    runline.Add(new Alvetro.GeneralObject.GRunline.Waypoint(x, y, kp));
                }

                // The last point gets its waypoint but no following segment, so the runline ends
                // on a waypoint.
                if (i == v_m.Count - 1) 
                    break;

                EVector2D exitPoint;

                // endIndex counts the points the arc covers, both ends included; the arc's last
                // point is i + endIndex - 1, which is why that index selects the end KP below.
                Alvetro.Common.MGeometry.Arc seg = ArcFinder.getCircleArcAt(v_m, i, out endIndex);
                if (seg != null)
                {
                    // A major arc is stored as two arcs flagged non-major, joined by an extra
                    // waypoint on the circle.
                    if (seg.isMajor)
                    {
                        if (i >= 0 && i < kps.Count)
                        {
                            double kp0SegCircle = kps[i];
                            // Index of the arc's end point, matching the skip arithmetic further
                            // down.
                            if (i + endIndex - 1 >= 0 && i + endIndex - 1 < kps.Count)
                            {
                                double kp1SegCircle = kps[i + endIndex - 1];
                                // Headings in degrees of the radius vectors from the centre to the
                                // arc's start and end.
                                double begAngle = (seg.beg - seg.center).heading_deg();
                                double endAngle = (seg.end - seg.center).heading_deg();

                                // cw is always false here, so the angle unwinding never runs; the
                                // midpoint is taken opposite the minor-side middle of the headings.
                                if (cw)
                                {
                                    while (endAngle < begAngle) 
									{
                                        endAngle += 360;
                                    }

                                    while (endAngle > begAngle) 
									{
                                        endAngle -= 360;
                                    }
                                }

                                // The midpoint heading lies opposite the middle of the shorter way
                                // between the headings; for example begin 0 and end 90 degrees
                                // gives 225. The line reference is a simple average; references
                                // 1.0 and 1.4 give 1.2.
                                double angleDiff = endAngle - begAngle;
                                while (angleDiff > 180) angleDiff -= 360;
                                while (angleDiff <= -180) angleDiff += 360;
                                double midAngle = begAngle + angleDiff / 2 + 180;
                                double kpMid = (kp0SegCircle + kp1SegCircle) / 2;
                                
                                //create additional waypoint for the major arc
                                exitPoint = seg.center + new EVector2D(midAngle) * seg.radius;
                                // First half of the split arc, ending at the new midpoint
                                // waypoint.
                                runline.Add(new Alvetro.GeneralObject.GRunline.Arc(seg.radius, seg.cw, false));
                                runline.Add(new Alvetro.GeneralObject.GRunline.Waypoint(exitPoint.x, exitPoint.y, kpMid));
                            }
                        }
                        // Second half of the split arc; when the KP bounds checks fail this is the
                        // only arc added for the run, flagged non-major and with no midpoint
                        // waypoint.
                        runline.Add(new Alvetro.GeneralObject.GRunline.Arc(seg.radius, seg.cw, false));
                    }
                    else
                        runline.Add(new Alvetro.GeneralObject.GRunline.Arc(seg.radius, seg.cw, seg.isMajor));

                    // For an arc over points 3 to 7, endIndex is 5, i becomes 6 and then 7 after
                    // the loop step, so the arc's end point gets the next waypoint.
                    i += endIndex - 2;// +1 as we add to i in loop anyway, so to be -1
                }
                else
                    runline.Add(new Alvetro.GeneralObject.GRunline.Straight());
            }

            // Finalise runs once the segment list is complete and before the runline is wrapped.
            rc.Finalise();

            NMRunline r = new NMRunline(runline, rs);
            // A null name keeps the name NMRunline gives by default.
            if (name != null) r.EModel.Name = name;
            return r;
        }
		/// <summary>
		/// Maps the per-point values from calculateDal linearly from 0..total onto kp0..kp1. With
		/// values 0, 500 and 1500 and kp0 = 10, kp1 = 12, the KPs are 10, about 10.667 and 12.
		/// </summary>
		static List<double> getKps(List<EVector3D> v_m, double kp0, double kp1)
		{
			var kps = Geometry.calculateDal(v_m);
			var kpFinish = kps.Last();

			// Both ends unset gives KPs in kilometres from zero: a 2400 m line ends at KP 2.4.
			if (kp0 == UnsetKp && kp1 == UnsetKp) 
			{
				kp0 = 0;
				kp1 = kpFinish * 0.001;
			}

			for (int i=0;i<v_m.Count; i++) 
			{
				// value * (kp1 - kp0) / kpFinish + kp0; the last point lands exactly on kp1.
				kps [i] = kps [i] * (kp1 - kp0) / kpFinish + kp0;
			}

			return kps;
		}
		/// <summary>
		/// Builds one runline from digitized segments: each segment adds its start waypoint and a
		/// copy of its Straight or Arc, and the last segment's end closes the line. Returns null
		/// for a null or empty list, when every segment is dropped, or when building throws.
		/// </summary>
		public static NMRunline GetRunline(List<DigitizedRunline.SegmentWrapper> segments)
		{
			if (segments == null || segments.Count < 1)
				return null;

			for (int i = 0; i < segments.Count; i++) 
			{
				// double.Equals, unlike ==, treats NaN as equal to NaN, so this does find NaN end
				// KPs; i-- re-checks the element that shifts into the freed slot. The caller's
				// list is changed in place.
				if (segments [i].EndKP.Equals (double.NaN)) {
					segments.RemoveAt (i);
					i--;	
				}
			}

			// Every segment had a NaN end KP.
			if (segments.Count < 1)
				return null;
			
			Alvetro.GeneralObject.RunlineContainer runlineContainer = new Alvetro.GeneralObject.RunlineContainer();
			Alvetro.GeneralObject.GRunline runline = new Alvetro.GeneralObject.GRunline();
			runlineContainer.Add(runline);


			try {
				// One KP per segment start plus the last end KP, so there is one more KP than
				// segments, matching the waypoint count.
				List<double> vKps = segments.Select ( x => x.StartKP).ToList();
                vKps.Add(segments.Last().EndKP);
				// When every reference is the same, the stored values carry no information and
				// cumulative distance along the start points in kilometres is used instead.
				if (vKps.All (x => x == vKps.First ())) 
				{
					// Segment points are in centimetres, so 0.01 gives metres before the distance
					// step; a point at 250000 cm sits at 2500 m.
					var vSample = segments.Select (x => x.Start * 0.01).ToList ();
					vSample.Add (segments.Last().End * 0.01);
					vKps = Geometry.scale (Geometry.calculateDal (vSample.ToList ()), 0.001);
				}

				// Alternates waypoint and segment, so with three segments the runline reads W S W
				// S W S and then the final W.
				for (int i = 0; i < segments.Count; i++) 
				{
					double x = segments [i].Start.x * 0.01;
					double y = segments [i].Start.y * 0.01;
					double kp = vKps[i];

					runline.Add (new Alvetro.GeneralObject.GRunline.Waypoint (x, y, kp));
					AddSegment (segments [i], runline);
				}
			// The final waypoint is the last segment's end and takes the last KP in the list.
			runline.Add (new Alvetro.GeneralObject.GRunline.Waypoint (segments.Last().End.x * 0.01, segments.Last().End.y * 0.01, vKps.Last()));
			} catch (Exception e) {
				// The error is logged through GlobalSingleton.MF_BeginInvoke instead of directly,
				// and the method returns null.
				GlobalSingleton.MF_BeginInvoke(new GlobalSingleton.voidDel(() => { GlobalSingleton.LogError ("Failed to retrieve runline from segments with this error message: " +e.Message); }));
				return null;
			}
            
			runlineContainer.Finalise ();
			return new NMRunline(runline, GlobalSingleton.NaviModelOptions.GetRunlineSettings());
		}

		/// <summary>
		/// Copies a Straight with its scale factor or an Arc with radius, direction and scale
		/// factor; any other segment type adds nothing, leaving two waypoints adjacent.
		/// </summary>
		static void AddSegment(DigitizedRunline.SegmentWrapper segment, Alvetro.GeneralObject.GRunline runline)
		{
			if (segment.Segment is Alvetro.GeneralObject.GRunline.Straight) 
			{
				var straight = segment.Segment as Alvetro.GeneralObject.GRunline.Straight;
				runline.Add (new Alvetro.GeneralObject.GRunline.Straight (straight.ScaleFactor));
			}

			if (segment.Segment is Alvetro.GeneralObject.GRunline.Arc) 
			{
				var arc = segment.Segment as Alvetro.GeneralObject.GRunline.Arc;
				runline.Add (new Alvetro.GeneralObject.GRunline.Arc (arc.Radius, arc.CW, arc.ScaleFactor));
			}
		}
        #endregion

        public string GetFolderTypeName() { return null; }

        /// <summary>
        /// New containers are placed under the data model's runline manager.
        /// </summary>
        public override ENMSelectable getDefaultLocationInTree() { return GlobalSingleton.DataModel.GetRunlineManager(true); }

        /// <summary>
        /// Performs a full load into a throwaway container, so checking costs as much as loading.
        /// </summary>
        public static bool CanLoadFile(string sFile)
		{
			var f = new NMRunlineContainer();
			f.SetFilePath(sFile);
			return f.Load();
		}
		/// <summary>
		/// Returns the loaded container, or null when Load reports failure.
		/// </summary>
		public static NMRunlineContainer LoadFile(string sFile)
		{
			var ret = new NMRunlineContainer();
			ret.SetFilePath(sFile);
			if(ret.Load())
				return ret;
			return null;
		}

		/// <summary>
		/// Matches the extension only, case-insensitively through ToLower; extensions with no own
		/// branch in ReadFromFile, such as .rln, .rle, .rlx and .rlx2, are read through
		/// RunlineLoader.
		/// </summary>
		public static bool CanRead(string sFile)
		{
			if(sFile.ToLower().EndsWith(".rln"))	return true;
			if(sFile.ToLower().EndsWith(".rle"))	return true;	// import casing Sonardyne files
			if(sFile.ToLower().EndsWith(".rlx"))	return true;
            if(sFile.ToLower().EndsWith(".flf"))    return true;	// Drametix RouteEngine Runline file format
            if(sFile.ToLower().EndsWith(".poi"))    return true;	// TDC4gis POI file format. 
            if (sFile.ToLower().EndsWith(".rlx2")) return true;
            if (sFile.ToLower().EndsWith(".rlxp")) return true;
            return false;
		}
        /// <summary>
        /// Factory the import framework uses to obtain a template and a fresh container.
        /// </summary>
        public class ImportableBuilder : EImportableBuilder
        {
            public override string GetObjectName() { return "Runline"; }
            public override EImportTemplate CreateImportableTemplate() { return new ImportTemplate(); }
            public override Importable CreateImportableInstance() { return	new NMRunlineContainer(); }
        }
        /// <summary>
        /// Names the columns holding easting, northing and an optional KP; the attributes place
        /// them in a property grid, and Serialize stores them.
        /// </summary>
        class ImportTemplate : EImportTemplate
        {
            public string m_sE = "";
            public string m_sN = "";
            public string m_sKp = "";
            public ImportTemplate() : base() { }
            [System.ComponentModel.Category("Columns")]
            [System.ComponentModel.Description("Column where easting can be found.")]
            [Alvetro.Utils.PropertyOrder(1)]
            public string Easting { get { return m_sE; } set { m_sE = value; } }
            [System.ComponentModel.Category("Columns")]
            [System.ComponentModel.Description("Column where northing can be found.")]
            [Alvetro.Utils.PropertyOrder(2)]
            public string Northing { get { return m_sN; } set { m_sN = value; } }
            [System.ComponentModel.Category("Columns")]
            [System.ComponentModel.Description("Column where to find line reference for this position. Leave empty to automatically calculate line reference.")]
            [Alvetro.Utils.PropertyOrder(3)]
            public string Kp { get { return m_sKp; } set { m_sKp = value; } }

            /// <summary>
            /// Base fields first; the three column names follow with empty defaults, so a template
            /// without them reads back as blank columns.
            /// </summary>
            public override void Serialize(ESerializer ser)
            {
                base.Serialize(ser);
                ser.SerializeString(ref this.m_sE, "Easting", "");
                ser.SerializeString(ref this.m_sN, "Northing", "");
                ser.SerializeString(ref this.m_sKp, "KP", "");
            }
        }
        /// <summary>
        /// Reads the file line by line, splitting each line with the template and parsing easting
        /// and northing with unit conversion. Lines where either fails are skipped. KPs are then
        /// completed or sorted, neighbours with equal KP are dropped, and a straight-only
        /// AS_PLANNED runline is built and made KP provider. The template's result gets code 0 on
        /// success and -1 with a message when fewer than two points remain.
        /// </summary>
        public void LoadFromTemplate(EImportTemplate it, string sFile)
        {
            bool bOk = true;
            FileInfo f = new FileInfo(sFile);
            EModel.Name = f.Name;
            ImportTemplate t = (ImportTemplate)it;
            StreamReader sr;	// Try to open file.
            // An unreadable file is logged and reported to the user; the template result is left
            // untouched.
            try { sr = new StreamReader(sFile); }
            catch (IOException e)
            {
                Alvetro.Utils.ECrashLog.writeLogLine(e.ToString());
                Alvetro.Utils.EMessageBox.ShowError("Error Reading File", "File might be open elsewhere");
                return;
            }
            List<EVector3D> v = new List<EVector3D>();
            double easting, northing, kp;
            while (true)
            {
                string line = sr.ReadLine();
                if (line == null) break;
                string[] sl = t.SplitLine(line);
                // Non-short-circuit & runs both parsers; both must succeed for the line to count.
                bool bLineOk = bOk & t.ParseDoubleWithXYUnit(sl, t.m_sE, out easting) & t.ParseDoubleWithXYUnit(sl, t.m_sN, out northing);
                // UnsetKp is passed as the default for the KP column, and the result of this parse
                // is not checked.
                t.ParseDoubleWithKPUnit(sl, t.m_sKp, out kp, UnsetKp);
                if (!bLineOk) continue;			// Only add line to runline if no errors were registered above.
                v.Add(new EVector3D(easting, northing, kp));
            }
            // Sorts the points, or fills unset KPs, as the helper below describes.
            fixKpErrors(v);
            // remove doubles in z in the Runline vertex.
            for (int i = 1; i < v.Count; i++)
                if (v[i].z == v[i - 1].z) v.RemoveAt(i--);
            // The loop above drops a point whose KP equals its predecessor's, so KPs 0, 0.5, 0.5,
            // 1 lose the second 0.5; i-- re-tests the point that moved into the gap.
            if (v.Count >= 2) it.result.errorCode = 0;
            else
            {
                it.result.errorCode = -1;
                it.result.errorMessage = "Couldn't read 2 or more points from the file, please check the template!";
                return;
            }
            // Each point becomes a waypoint whose KP is the point's z, with a Straight before
            // every waypoint except the first.
            _rc = new Alvetro.GeneralObject.RunlineContainer();
            Alvetro.GeneralObject.GRunline runline = new Alvetro.GeneralObject.GRunline();
            _rc.Add(runline);
            for (int i = 0; i < v.Count; i++)
            {
                EVector3D p = v[i];
                if (i > 0) runline.Add(new Alvetro.GeneralObject.GRunline.Straight());
                runline.Add(new Alvetro.GeneralObject.GRunline.Waypoint(p.x, p.y, p.z));
            }
            _rc.Finalise();
            NMRunline r = new NMRunline(runline, GlobalSingleton.NaviModelOptions.GetRunlineSettings());
            // Only AS_PLANNED is set here, without the STRAIGHT flag that newFromPoints adds.
            r.SetRunlineType(Alvetro.GeneralObject.GRunline.RunlineTypes.AS_PLANNED);
            AddChild(r);
            GetDataModel().SetKpProvider(r);
        }

		// Runline invalid z kp errors if nodes are smaller than precison, and this should be fixed.
		private static void fixKpErrors(List<Alvetro.Common.MGeometry.EVector3D> vRecords)
		{
			// Three cases: with no unset KP the records are sorted with the sortz comparer; with
			// all unset, KPs come from distance in kilometres; with some unset,
			// InterpolateInvalid_z gets the list and UnsetKp as the invalid marker. Only the first
			// case sorts.
			int countErrors = 0;
			for (int i = 0; i < vRecords.Count; i++)
				if (vRecords[i].z == UnsetKp) 
					countErrors++;	
			
			if(countErrors == 0)
			{
				vRecords.Sort(new Alvetro.Common.MGeometry.EVector3D.sortz ());
				return;
			}

			if (countErrors == vRecords.Count) 
			{
				// Values 0, 300 and 700 from calculateDal become KPs 0, 0.3 and 0.7.
				List<double> vKp = Alvetro.Common.MGeometry.Geometry.calculateDal (vRecords,true);

				for (int i = 0; i < vRecords.Count; i++) 
					vRecords [i].z = (vKp [i] * 0.001);	//meter to kilometer

				return;
			}

			Alvetro.Common.MGeometry.Geometry.InterpolateInvalid_z (vRecords,UnsetKp);
			return;
		}
        #region ImportFromFiles

        /// <summary>
        /// Shared number parser for every text reader in this class.
        /// </summary>
        private double ToDouble(string s)
        {
            return Alvetro.Utils.ConvertTo.Double(s);
        }
        /// <summary>
        /// Reads a text file of blocks: a POI line followed by two point lines gives waypoint,
        /// Straight, waypoint, and CIR or CIR NEG lines each begin an arc block. Lines starting
        /// with # are skipped. Any exception is logged and returns false before the runline is
        /// added.
        /// </summary>
        public bool LoadFromPoi(string sFile)
        {
            try
            {
                FileInfo f = new FileInfo(sFile);
                EModel.Name = f.Name;
                // The name comes from sFile but the lines are read from selFileInfo.filepath;
                // ReadFromFile passes the same path for both.
                string[] lines = File.ReadAllLines(this.selFileInfo.filepath);
                this._rc = new Alvetro.GeneralObject.RunlineContainer();
                Alvetro.GeneralObject.GRunline runline = new Alvetro.GeneralObject.GRunline();
                this._rc.Add(runline);
                // Drops the extension from the display name, so route.poi becomes route.
                if (Path.HasExtension(this.EModel.Name)) EModel.Name = EModel.Name.Replace(Path.GetExtension(this.EModel.Name), "");
                int waypointCount = 0;
                // Tokens split on space, comma, semicolon, colon, tab and line feed; empty tokens
                // are dropped by the callers.
                char[] delimiters = new char[] { ' ', ',', ';', ':', Convert.ToChar(9), Convert.ToChar(10) };

                for (int i = 0; i < lines.Count(); i++)
                {

                    if (!string.IsNullOrEmpty(lines[i]))
                    {
                        if (lines[i].StartsWith("#"))
                        {
                        }
                        else if (lines[i].Equals("POI", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // The two point lines are consumed here by advancing i, so the loop
                            // does not read them again.
                            i = i + 1;
                            EVector3D first = GetWaypointPOI(lines[i], ref runline, delimiters);
                            waypointCount++;
                            addWayPoint(ref runline, first, 0);
                            runline.Add(new Alvetro.GeneralObject.GRunline.Straight());
                            i = i + 1;
                            EVector3D second = GetWaypointPOI(lines[i], ref runline, delimiters);
                            waypointCount++;
                            addWayPoint(ref runline, second, 0);
                        }
                        else if (lines[i].Equals("CIR NEG", StringComparison.InvariantCultureIgnoreCase))
                        {
                            EVector3D centerCounter = new EVector3D();
                            // CIR NEG passes clockwise true; the plain CIR block below passes
                            // false.
                            bool cw = true;
                            GetAndAddArcPoi(lines, ref runline, ref waypointCount, delimiters, ref i, out centerCounter, cw);
                        }
                        else if (lines[i].Equals("CIR", StringComparison.InvariantCultureIgnoreCase))
                        {
                            EVector3D center = new EVector3D();
                            bool ccw = false;
                            GetAndAddArcPoi(lines, ref runline, ref waypointCount, delimiters, ref i, out center, ccw);
                        }
                    }
                }

                // No runline type is set for this format.
                this._rc.Finalise();
                NMRunline r = new NMRunline(runline, GlobalSingleton.NaviModelOptions.GetRunlineSettings());
                AddChild(r);
                GetDataModel().SetKpProvider(r);

                return true;
            }
            catch (Exception e)
            {
                Alvetro.Utils.ECrashLog.writeLogLine(e.ToString());
                return false;
            }
        }
        /// <summary>
        /// Reads comma-separated rows of type, easting, northing and KP. NoArc rows add waypoints
        /// with a Straight between them; any other type closes an arc from the previous waypoint to
        /// this row, whose centre and end KP come from the following line. A bad first line shows
        /// an error and returns false; any exception is logged and returns false.
        /// </summary>
        public bool LoadFromVisualSoftSailLineCSV(string sFile)
        {
            try
            {
                FileInfo f = new FileInfo(sFile);
                EModel.Name = f.Name;
                // Unlike the other readers, this one also stores sFile as the container's file
                // path.
                this.selFileInfo.filepath = sFile;
                string[] lines = File.ReadAllLines(this.selFileInfo.filepath);
                string[] previousVal = new string[4];
                this._rc = new Alvetro.GeneralObject.RunlineContainer();
                Alvetro.GeneralObject.GRunline runline = new Alvetro.GeneralObject.GRunline();
                this._rc.Add(runline);
                if (Path.HasExtension(this.EModel.Name)) EModel.Name = EModel.Name.Replace(Path.GetExtension(this.EModel.Name), "");
                int valueIndex = 0;

                char columnDelimiter = ',';

                int typeIndex = 0;
                int eastingIndex = 1;
                int northingIndex = 2;
                int kpIndex = 3;

                for (int i = 0; i < lines.Count(); i++)
                {
                    if (!string.IsNullOrEmpty(lines[i]) && !lines[i].StartsWith("#"))
                    {
                        string[] cols = lines[i].Split(columnDelimiter);

                        // Header detection runs only when the file's very first line is neither
                        // blank nor a comment.
                        if (i == 0)
                        {
                            // Exactly four columns are required on that first line.
                            if (cols.Length != 4)
                            {
                                EMessageBox.ShowError("Columns are not correct", "Import Sail Line");
                                return false;
                            }

                            double numericTest;
                            // A non-numeric first field marks a header row; column positions then
                            // come from the names type, easting, northing and kp in any order and
                            // case, unknown names are ignored, and the header row is skipped.
                            if (double.TryParse(cols[0], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out numericTest) == false)
                            {
                                for (int j = 0; j < cols.Length; j++)
                                {
                                    switch (cols[j].ToLower())
                                    {
                                        case "type":
                                            typeIndex = j;
                                            break;
                                        case "easting":
                                            eastingIndex = j;
                                            break;
                                        case "northing":
                                            northingIndex = j;
                                            break;
                                        case "kp":
                                            kpIndex = j;
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                continue;
                            }
                        }

                        // Int32.Parse throws on a non-integer type field, which ends the read
                        // through the catch below.
                        if (Int32.Parse(cols[typeIndex]) == (int)Alvetro.GeneralObject.GRunline.ArcType.NoArc)
                        {
                            if (i >= 0 && lines.Length > i)
                            {
                                // A KP of exactly 0 is stored as no KP by addWayPoint.
                                double kp = ToDouble(cols[kpIndex]);

                                if (valueIndex == 0)
                                {
                                    EVector3D first = GetWaypoint(cols[eastingIndex], cols[northingIndex]);
                                    valueIndex++;
                                    addWayPoint(ref runline, first, kp);
                                }
                                else
                                {
                                    previousVal = cols; 
                                    EVector3D waypoint = GetWaypoint(cols[eastingIndex], cols[northingIndex]);
                                    runline.Add(new Alvetro.GeneralObject.GRunline.Straight());
                                    valueIndex++;
                                    addWayPoint(ref runline, waypoint, kp);
                                }
                            }
                        }
                        else
                        {
                            // The arc starts at the row kept in previousVal, which is updated only
                            // by NoArc rows after the first.
                            EVector3D arcBeginWayPoint = GetWaypoint(previousVal[eastingIndex], previousVal[northingIndex]);
                            EVector3D arcEndWaypoint = GetWaypoint(cols[eastingIndex], cols[northingIndex]);
                            // The line after an arc row holds the centre and the arc's end KP and
                            // is consumed here.
                            i = i + 1;
                            string[] nextVal = lines[i].Split(columnDelimiter);
                            EVector3D center = GetWaypoint(nextVal[eastingIndex], nextVal[northingIndex]);
                            double endKP = ToDouble(nextVal[kpIndex]);
                            // LeftTurn passes clockwise false and RightTurn true; other type codes
                            // add nothing.
                            switch (Int32.Parse(cols[typeIndex]))
                            {
                                case (int)Alvetro.GeneralObject.GRunline.ArcType.LeftTurn:
                                    GetAndAddArc(ref runline, ref valueIndex, center, false, arcBeginWayPoint, arcEndWaypoint, endKP);
                                    break;
                                case (int)Alvetro.GeneralObject.GRunline.ArcType.RightTurn:
                                    GetAndAddArc(ref runline, ref valueIndex, center, true, arcBeginWayPoint, arcEndWaypoint, endKP);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }

                this._rc.Finalise();
                NMRunline r = new NMRunline(runline, GlobalSingleton.NaviModelOptions.GetRunlineSettings());
                r.Name = EModel.Name;
                AddChild(r);
                GetDataModel().SetKpProvider(r);
                return true;
            }
            catch (Exception e)
            {
                Alvetro.Utils.ECrashLog.writeLogLine(e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Consumes the three lines after a CIR line: arc start, arc end, then centre. The start
        /// point is not added as a waypoint; it only sets the radius, and the end point is added
        /// with no KP.
        /// </summary>
        private void GetAndAddArcPoi(string[] lines, ref Alvetro.GeneralObject.GRunline runline, ref int waypointCount, char[] delimiters, ref int i, out EVector3D center, bool clockwise)
        {
            i = i + 1;
            EVector3D arcstartWaypoint = GetWaypointPOI(lines[i], ref runline, delimiters);
            waypointCount++;
            i = i + 1;
            EVector3D arcEndWaypoint = GetWaypointPOI(lines[i], ref runline, delimiters);
            waypointCount++;
            i = i + 1;
            // The centre's third value is optional and defaults to 0.
            var cols = lines[i].Split(delimiters).Select(tag => tag.Trim()).Where(tag => !String.IsNullOrEmpty(tag)).ToArray();

            center = new EVector3D(ToDouble(cols[0]), ToDouble(cols[1]), cols.Length == 3 ? ToDouble(cols[2]) : 0.0);
            GetAndAddArc(ref runline, ref waypointCount, center, clockwise, arcstartWaypoint, arcEndWaypoint, 0.0);
        }

        /// <summary>
        /// The radius is the distance from the arc start to the centre, so start (100, 0) with
        /// centre (0, 0) gives 100. The arc is added only after some waypoint has been counted,
        /// then the end waypoint follows with endKP.
        /// </summary>
        private static void GetAndAddArc(ref Alvetro.GeneralObject.GRunline runline, ref int waypointCount, EVector3D center, bool clockwise, EVector3D arcstartWaypoint, EVector3D arcEndWaypoint, double endKP)
        {
            double radiusStart = Math.Abs(arcstartWaypoint.Distance(center));
            if (waypointCount > 0)
            {
                runline.Add(new Alvetro.GeneralObject.GRunline.Arc(radiusStart, clockwise));
            }

            addWayPoint(ref runline, arcEndWaypoint, endKP);
            waypointCount++;
        }
        /// <summary>
        /// Builds a waypoint from text and a KP equal to skp times kpOffset, so 1500 with 0.001
        /// gives 1.5; a Straight goes in first when waypointCount is above zero.
        /// </summary>
        public void CreateStraightSegment(ref Alvetro.GeneralObject.GRunline runline, string easting, string northing, string depth, string skp, double kpOffset, int waypointCount, ref double previouskp)
        {
            EVector3D waypoint = new EVector3D(ToDouble(easting), ToDouble(northing), ToDouble(depth));
            double kp = ToDouble(skp) * kpOffset;
            if (waypointCount > 0)
            {
                runline.Add(new Alvetro.GeneralObject.GRunline.Straight());
            }

            addWayPoint(ref runline, waypoint, kp);
            waypointCount++;
        }

        /// <summary>
        /// A third token becomes the depth only when exactly three tokens are present; otherwise
        /// depth is "0".
        /// </summary>
        private EVector3D GetWaypointPOI(string line, ref Alvetro.GeneralObject.GRunline runline, char[] delimiters)
        {
            var cols = line.Split(delimiters).Select(tag => tag.Trim()).Where(tag => !String.IsNullOrEmpty(tag)).ToArray();
            return GetWaypoint(cols[0], cols[1], cols.Length == 3 ? cols[2] : "0");
        }
        private EVector3D GetWaypoint(string easting, string northing, string depth = "0")
        {
            return new EVector3D(ToDouble(easting), ToDouble(northing), ToDouble(depth));
        }

        /// <summary>
        /// Parses a sectioned text file: lines are only read after the sixth separator line, key
        /// lines set KP units and the name, and data rows carry x, y, z, KP and a type in column 4.
        /// Exceptions are not caught here; through ReadFromFile they are logged and the load
        /// returns false.
        /// </summary>
        public bool LoadFromFLF(string sFile)
        {
            FileInfo f = new FileInfo(sFile);
            EModel.Name = f.Name;

            // Lines come from selFileInfo.filepath, while sFile only supplies the name.
            string[] lines = File.ReadAllLines(this.selFileInfo.filepath);
            int waypointCount = 0;
            double kpOffset = 1;

            this._rc = new Alvetro.GeneralObject.RunlineContainer();
            Alvetro.GeneralObject.GRunline runline = new Alvetro.GeneralObject.GRunline();
            this._rc.Add(runline);
            // The exact separator line that is counted to find where data begins.
            string headingArea = "################################################################################";
            int headingAreaCount = 0;
            bool arcBeginAdded = false;

            char[] delimiters = new char[] { ' ', ',', ';', ':', Convert.ToChar(9), Convert.ToChar(10) };

            for (int i = 0; i < lines.Count(); i++)
            {

                if (!string.IsNullOrEmpty(lines[i]))
                {
                    if (lines[i].Equals(headingArea))
                    {
                        headingAreaCount++;
                    }
                    // Separator lines begin with # themselves, so they are counted above but never
                    // parsed.
                    if (!lines[i].StartsWith("#") && headingAreaCount >= 6)
                    {
                        // split and removes empty entries
                        var cols = lines[i].Split(delimiters).Select(tag => tag.Trim()).Where(tag => !String.IsNullOrEmpty(tag)).ToArray();
                        if (cols[0].Equals("Line.iFCF"))
                        {
                        }
                        else if (cols[0].Equals("Line.iKPUnits"))
                        {
                            // A KP unit value of "0" scales every later KP by 1/1000, so 2500
                            // becomes 2.5; any other value keeps scale 1, and only rows after this
                            // key are affected.
                            if (cols[1] == 0.ToString())
                            {
                                kpOffset = 1 / 1000.0;
                            }
                        }
                        else if (cols[0].Equals("Line.iKPType"))
                        {

                        }
                        else if (cols[0].Equals("Line.szName"))
                        {
                            // Sets the GRunline's name; the NMRunline name stays the file name set
                            // above.
                            runline.Name = cols[1];
                        }
                        else if (Convert.ToInt32(cols[4]) == (int)Alvetro.GeneralObject.GRunline.ArcType.NoArc)
                        {
                            // create straight segment
                            EVector3D waypoint = new EVector3D(ToDouble(cols[0]), ToDouble(cols[1]), ToDouble(cols[2]));
                            // Straight rows add a Straight before every waypoint except the first.
                            double kp = ToDouble(cols[3]) * kpOffset;
                            if (waypointCount > 0)
                            {
                                runline.Add(new Alvetro.GeneralObject.GRunline.Straight());
                            }

                            addWayPoint(ref runline, waypoint, kp);
                            waypointCount++;
                        } //end straight segment
                        else if (Convert.ToInt32(cols[4]) == (int)Alvetro.GeneralObject.GRunline.ArcType.Circle)
                        {
                            EVector3D center = new EVector3D();
                            double radius;
                            bool clockwise;
                            // A Circle row is the arc's begin point; the end point and a row that
                            // says how the arc is given follow and are read here, so the loop
                            // skips them.
                            EVector3D arcBeginWayPoint = new EVector3D(ToDouble(cols[0]), ToDouble(cols[1]), ToDouble(cols[2]));
                            double beginKP = ToDouble(cols[3]) * kpOffset;
                            i++;
                            cols = lines[i].Split(delimiters).Select(tag => tag.Trim()).Where(tag => !String.IsNullOrEmpty(tag)).ToArray();
                            EVector3D arcEndWaypoint = new EVector3D(ToDouble(cols[0]), ToDouble(cols[1]), ToDouble(cols[2]));
                            double endKP = ToDouble(cols[3]) * kpOffset;
                            i++;
                            cols = lines[i].Split(delimiters).Select(tag => tag.Trim()).Where(tag => !String.IsNullOrEmpty(tag)).ToArray();
                            // For the Arc form the third row is the centre and column 5 gives the
                            // direction.
                            if (Convert.ToInt32(cols[4]) == (int)Alvetro.GeneralObject.GRunline.ArcType.Arc)
                            {
                                center = new EVector3D(ToDouble(cols[0]), ToDouble(cols[1]), ToDouble(cols[2]));
                                clockwise = Convert.ToInt32(cols[5]) == (int)Alvetro.GeneralObject.GRunline.ClockwiseType.clockwise;
                                // Positive radius for clockwise, negative otherwise; begin (10, 0)
                                // with centre (0, 0) counterclockwise gives -10.
                                radius = Math.Abs(arcBeginWayPoint.Distance(center)) * (clockwise ? 1 : -1);

                                if (!arcBeginAdded) addWayPoint(ref runline, arcBeginWayPoint, beginKP);
                                waypointCount++;
                                if (waypointCount > 0)
                                {
                                    runline.Add(new Alvetro.GeneralObject.GRunline.Arc(radius, clockwise));
                                }
                                addWayPoint(ref runline, arcEndWaypoint, endKP);
                                waypointCount++;
                            }
                            if (Convert.ToInt32(cols[4]) == (int)Alvetro.GeneralObject.GRunline.ArcType.CircleOnSpot)
                            {
                                clockwise = Convert.ToInt32(cols[5]) == (int)Alvetro.GeneralObject.GRunline.ClockwiseType.clockwise;
                                // For CircleOnSpot, column 3 of the third row is read as the
                                // radius instead of a KP.
                                radius = ToDouble(cols[3]) * (clockwise ? 1 : -1);

                                // The begin point is skipped when the previous arc already added
                                // it behind a Straight.
                                if (!arcBeginAdded) addWayPoint(ref runline, arcBeginWayPoint, beginKP);
                                waypointCount++;
                                if (waypointCount > 0)
                                {
                                    runline.Add(new Alvetro.GeneralObject.GRunline.Arc(radius, clockwise));
                                }
                                addWayPoint(ref runline, arcEndWaypoint, endKP);
                                waypointCount++;

                            }

                            // Peeks at the row after the arc; reading past the last line throws,
                            // which ends the parse loop.
                            arcBeginAdded = false;
                            try
                            {
                                cols = lines[i + 1].Split(delimiters).Select(tag => tag.Trim()).Where(tag => !String.IsNullOrEmpty(tag)).ToArray();
                            }
                            catch (Exception)
                            {
                                break;
                            }
                            // A following Circle row starts the next arc: its begin point is added
                            // now behind a Straight joining the two arcs, and the flag stops the
                            // next iteration adding it twice.
                            if (Convert.ToInt32(cols[4]) == (int)Alvetro.GeneralObject.GRunline.ArcType.Circle)
                            {
                                EVector3D waypoint = new EVector3D(ToDouble(cols[0]), ToDouble(cols[1]), ToDouble(cols[2]));
                                double kp = ToDouble(cols[3]) * kpOffset;
                                if (waypointCount > 0)
                                {
                                    runline.Add(new Alvetro.GeneralObject.GRunline.Straight());
                                }

                                addWayPoint(ref runline, waypoint, kp);
                                waypointCount++;
                                arcBeginAdded = true;
                            }
                        } // end arc segment
                    }
                }

            }


            // As with the other readers, the new runline becomes the KP provider.
            this._rc.Finalise();
            NMRunline r = new NMRunline(runline, GlobalSingleton.NaviModelOptions.GetRunlineSettings());
            AddChild(r);
            GetDataModel().SetKpProvider(r);

            return true;
        }
        /// <summary>
        /// A KP of exactly 0 uses the two-argument Waypoint constructor, the same as a point with
        /// no KP.
        /// </summary>
        public static void addWayPoint(ref Alvetro.GeneralObject.GRunline runline, EVector3D waypoint, double kp)
        {
            if (kp == 0)
            {
                runline.Add(new Alvetro.GeneralObject.GRunline.Waypoint(waypoint.x, waypoint.y));
            }
            else
            {
                runline.Add(new Alvetro.GeneralObject.GRunline.Waypoint(waypoint.x, waypoint.y, kp));
            }
        }
#endregion ImportFromFiles

		/// <summary>
		/// On save, stores the index of the active runline among this container's runlines, e.g. 1
		/// when it is the second; nothing is written when the active runline belongs elsewhere. On
		/// load, the runline at the stored index is placed in Temp under SetActiveRunline instead
		/// of being made provider here.
		/// </summary>
		public override void Serialize(ESerializer ser)
			{
				base.Serialize(ser);
				ser.SerializeDouble(ref this.labelsAcrossScreen, "LabelsAcrossScreen", 3);

				// Get active runline.
				if(ser.IsSaving())
				{
					// The active runline is whatever the data model holds as KP provider.
					NMRunline activeRunline = GlobalSingleton.DataModel.GetKpProvider();
					List<NMRunline> v = this.getSelectables<NMRunline>();
					for(int i = 0; i < v.Count; i++)
						if((object)v[i] == (object)activeRunline) 
						{
							int id = i;
							ser.SerializeInt(ref id, "ActiveRunline", -1);
						}
						return;
				}
				else // Set active runline.
				{
					int activeRunlineSet = -1;
					ser.SerializeInt(ref activeRunlineSet, "ActiveRunline", -1);
					List<NMRunline> v = this.getSelectables<NMRunline>();
					for(int i = 0; i < v.Count; i++)
						if(i == activeRunlineSet) Alvetro.Common.Utils.Temp.set("SetActiveRunline", v[i]);
				}
			}


        /// <summary>
        /// Union of the children's boxes; an empty container returns a default box.
        /// </summary>
        public override Alvetro.Common.MGeometry.EBoundingBox GetBoundingBox()
        {
            EBoundingBox bb = new EBoundingBox();
            foreach (ENMSelectable tmp in m_Children)
                bb += tmp.GetBoundingBox();
            return bb;
        }

		/// <summary>
		/// True when the data model's KP provider is one of this container's runlines.
		/// </summary>
		public override bool IsBold()
		{
			var activeRunline = GetDataModel().GetKpProvider();
			if (activeRunline == null) return false;
			foreach(NMRunline r in getSelectables<NMRunline>())
				if(((object)activeRunline) == (object)r) return true;
			return false;
		}
		public override void OnRemoved(RemoveEvents mode)
		{
			// Any mode other than the enum's default value clears the KP provider when it is a
			// direct child of this container.
			if(mode != default(RemoveEvents))
			{
				var activeRunline = GetDataModel().GetKpProvider();
				if (activeRunline == null) return;
				if(m_Children.Contains(activeRunline))
					GetDataModel().SetKpProvider(null);
			}
		}

		/// <summary>
		/// A type of "rln" writes RLN through SaveAsRln; any other value writes RLX text.
		/// Cancelling the dialog writes nothing.
		/// </summary>
		internal void SaveAs(string type)
		{
			string filter = "Runline (*.rlx)|*.rlx";
			if (type == "rln") { filter = "Runline (*.rln)|*.rln"; }

			var fn = EFile.saveFileDialog(filter);

			if (string.IsNullOrEmpty(fn)) return;

			if(type=="rln")
			{
				SaveAsRln(fn);
			}
			else
                SaveRLX(fn);

            if (!String.IsNullOrEmpty(fn))
            {
                EUtil.showFileReadyMessage(fn, "File successfully saved", true);
            }
		}
		/// <summary>
		/// Order of these items must match the index tests in OnContextMenuCommand.
		/// </summary>
		public override void GetContextMenuItems(ToolStripItemCollection items)
		{
			base.GetContextMenuItems(items);
			items.Add(new ToolStripSeparator());
			items.Add("Clip Lines To Boundary");
			items.Add("Extend Lines To Boundary");
			items.Add(new ToolStripSeparator());
			items.Add("Export to DP");
			items.Add("Drape to surface");
		}

		/// <summary>
		/// The base class consumes its own entries and returns the remaining index; each test then
		/// decrements, so exactly one of the four runs. A remainder of 2 reaches onDPExport and -2
		/// is returned.
		/// </summary>
		public override int OnContextMenuCommand(int nIndex)
		{
			nIndex = base.OnContextMenuCommand(nIndex);

			if(nIndex-- == 0) onClipToBoundary();
			if(nIndex-- == 0) onExtendToBoundary();
			if (nIndex-- == 0) onDPExport();
			if (nIndex-- == 0) onDrapeToTerrain();
            return nIndex;
		}

		/// <summary>
		/// Hands every runline child to the shared polyline helper, with null as the first
		/// argument.
		/// </summary>
		public void onClipToBoundary()
		{
			PolylineCollectionParameters.onClipToBoundary<NMRunline>(null, this.getSelectables<NMRunline>());
		}

		public void onExtendToBoundary()
		{
			PolylineCollectionParameters.onExtendToBoundary<NMRunline>(null, this.getSelectables<NMRunline>());
		}

		/// <summary>
		/// Adds the shared runline properties and a slider bound by field name to
		/// labelsAcrossScreen.
		/// </summary>
		public override void GetDynamicGrid(SelroNor.dynamicGridContent dgc)
		{
			base.GetDynamicGrid(dgc);  // by not calling this, name will not be displayed
            NMRunline.GetMultiProperties(dgc, this);
			dgc.addCategory("Runline");
			dgc.addSlider("Label density", "labelsAcrossScreen", "", 1,1,10,"Label density along the line, measured in number of labels across screen", true);
        }
		public override void OnPropertyChanged(ref int index)
		{
            // Clamps the slider value, so 15 becomes 10, before pushing it to each child that has
            // a 3D polyline.
            labelsAcrossScreen = Geometry.limit(labelsAcrossScreen, 1, 10);
            List<NMRunline> v = getSelectables<NMRunline>();
			foreach(NMRunline r in v)
				if(r.m_Polyline3D != null)
					r.m_Polyline3D.m_dLabelsAcrossScreen = labelsAcrossScreen;

			base.OnPropertyChanged(ref index);
		}

		/// <summary>
		/// Runs the base save, then writes RLN to fn when it differs from the container's own path;
		/// a null fn falls back to GetFullSavePath and then a dialog.
		/// </summary>
		protected void SaveAsRln(string fn)
		{
			// Calls the base class save, since this class's Save override does nothing.
			base.Save();

				if (fn != this.selFileInfo.filepath)
				{
					WriteRln(fn);
				}

				if (fn == null)
				{
					fn = GetFullSavePath(true);

					if (fn == null)
					{
						fn = EFile.saveFileDialog(".rlx");
						if (string.IsNullOrEmpty(fn))
						{
							EMessageBox.ShowError("Couldn't create save path", "Save Runline");
							return;
						}
					}

					EModel.Name = System.IO.Path.GetFileName(fn);
					if (fn == null) return;

					WriteRln(fn);
				}
			saveZ();
		}
		/// <summary>
		/// Save to rln
		/// </summary>
		/// <param name="fn">FullPath</param>
		public static void WriteRln(string fn)
		{
            // Writes every NMRunline in the whole data model, not only this container's children:
            // a quoted label line per runline, then one x,y,KP line per point in invariant
            // culture, e.g. point (1.5, 2, 0.25) gives 1.500,2.000,0.25000000. No writer means
            // nothing is written.
            StreamWriter sw = EFile.writeFile(fn);
			if(sw == null) return;

			CultureInfo ci = CultureInfo.InvariantCulture;
			foreach(NMRunline r in GlobalSingleton.DataModel.getSelectables<NMRunline>())
				if(r!=null)
			{
				sw.WriteLine("\"" + r.GetLabel() + "\"");
				foreach(var p in r.getPoints())
					if(p!=null)
					{
						string s = p.x.ToString("F3", ci) + "," + p.y.ToString("F3", ci) + "," + p.KP.ToString("F8", ci);
						sw.WriteLine(s);
					}
			}
            sw.Close();
		}
        /// <summary>
        /// Save folder and extension come from the runline manager; the file name is the model name
        /// without its extension.
        /// </summary>
        protected override string GetSaveFolderName() { return NaviModel.ProjectTree.RunlineManager.savefolder; }
        public override string GetFileExtension() { return NaviModel.ProjectTree.RunlineManager.fileExtension; }
		public override string GetFileName() { return System.IO.Path.GetFileNameWithoutExtension(EModel.Name);}
		/// <summary>
		/// The project save path writes the properties document through SaveRLX4, not RLX text; a
		/// null path returns false.
		/// </summary>
		protected override bool DoFileSave(string absolutePath)
		{

				if (absolutePath == null) return false;

				return SaveRLX4(absolutePath);
		}
		/// <summary>
		/// Empty, so Save calls on this container do nothing.
		/// </summary>
		protected override void Save() { }

		/// <summary>
		/// Writes the properties document for all runline children to fn.
		/// </summary>
		public bool SaveRLX4(string fn)
		{
			var runlines = getSelectables<NMRunline>();

			return WriteMetaData(runlines, fn);
		}


		/// <summary>
		/// Writes the whole RLX text with one WriteLine; a null writer returns early.
		/// </summary>
		public void SaveRLX(string fn)
        {
            StreamWriter sw = EFile.writeFile(fn);
            if(sw == null) return;
			
			string s = GetRlxString();

            sw.WriteLine(s);
            sw.Close();

			saveZ();
        }

		/// <summary>
		/// Chooses where the value goes from the type flags, tested in order: PARALLEL (line space
		/// when AS_PLANNED is also set, else parallel offset), CROSS, Angle_runline, AS_PLANNED,
		/// then LAYBACK_RUNLINE. A runline with none of these flags is left unchanged; the
		/// AS_PLANNED | STRAIGHT type from newFromPoints sets the line space.
		/// </summary>
		private void SetValue(NMRunline r,double value)
		{
			if ((r.GetRunlineType() & Alvetro.GeneralObject.GRunline.RunlineTypes.PARALLEL) > Alvetro.GeneralObject.GRunline.RunlineTypes.NONE)
			{
				if ((r.GetRunlineType() & Alvetro.GeneralObject.GRunline.RunlineTypes.AS_PLANNED) > Alvetro.GeneralObject.GRunline.RunlineTypes.NONE)
					r.SetRunlineLineSpace(value);
				else
					r.SetRunlineParallelOffset(value);
			}
			else if ((r.GetRunlineType() & Alvetro.GeneralObject.GRunline.RunlineTypes.CROSS) > Alvetro.GeneralObject.GRunline.RunlineTypes.NONE)
				r.SetRunlineCrosslineKpOffset(value);
			else if ((r.GetRunlineType() & Alvetro.GeneralObject.GRunline.RunlineTypes.Angle_runline) > Alvetro.GeneralObject.GRunline.RunlineTypes.NONE)
				r.SetRunlineAngleOffset(value);
			else if ((r.GetRunlineType() & Alvetro.GeneralObject.GRunline.RunlineTypes.AS_PLANNED) > Alvetro.GeneralObject.GRunline.RunlineTypes.NONE)
				r.SetRunlineLineSpace(value);
            else if ((r.GetRunlineType() & Alvetro.GeneralObject.GRunline.RunlineTypes.LAYBACK_RUNLINE) > Alvetro.GeneralObject.GRunline.RunlineTypes.NONE)
                r.SetRunlineLayBackDistance(value);
        }

		public string GetRlxString()
		{
			return GetRlxString(this.getSelectables<NMRunline>());
		}
		/// <summary>
		/// Sorts by parallel offset into a new list, so the caller's list order is kept, but each
		/// runline's ID is rewritten. The first AS_PLANNED line gets the highest ID yet is written
		/// first: with A at -10, P as planned at 0 and B at 10, IDs become A 1, B 2, P 3 and the
		/// output order is P, A, B.
		/// </summary>
		public static string GetRlxString(List<NMRunline> v)
		{
			StringBuilder sb = new StringBuilder();
			v = v.OrderBy(r => r?.GetRunlineParallelOffset()).ToList();
			// Only the first AS_PLANNED line by sorted order is moved.
			var firstlayOut = v.Select(o => o).FirstOrDefault(o=>(o.GetRunlineType() & Alvetro.GeneralObject.GRunline.RunlineTypes.AS_PLANNED) > Alvetro.GeneralObject.GRunline.RunlineTypes.NONE);
			if (firstlayOut != null)
			{
				v.Remove(firstlayOut);
				v.Add(firstlayOut);
			}
			
			// IDs are assigned while the planned line sits at the end.
			for (int i = 0; i < v.Count; i++) { v[i].ID = (i + 1); }
				
			if (firstlayOut != null)
			{
				v.Remove(firstlayOut);
				v.Insert( 0, firstlayOut);
			}


			foreach (NMRunline r in v)
                sb.Append(r.GetRunlineRLXString());

            return sb.ToString();
		}

		void saveZ()
		{
            // no longer required as z is in rlx file after Nov 2016
		}

		string GetZPoints()
		{
			var sb = new StringBuilder();

			foreach(NMRunline r in this.getSelectables<NMRunline>())
				sb.Append(r.GetZPoints());

			return sb.ToString();
		}


		/// <summary>
		/// Reload passes true, which only skips re-setting the path for .rlxp files.
		/// </summary>
		public override Boolean Reload() { return ReadFromFile(true); }

		/// <summary>
		/// Dispatches on the extension, case-insensitively. An empty file removes a container with
		/// the same path and returns false, and any exception is logged and returns false.
		/// </summary>
		private bool ReadFromFile(bool reload)
		{
			try
			{
				if (string.IsNullOrEmpty(this.selFileInfo.filepath)) return false;
				FileInfo f = new FileInfo(this.selFileInfo.filepath);
				if (f.Length == 0) return RemoveContainerThatHasTheSameName();
				// .flf and .poi use the parsers in this class; .rlxp reads the properties
				// document; anything else goes through RunlineLoader and setcontainer.
				if (this.selFileInfo.filepath.ToLower().EndsWith(".flf"))
				{
					return LoadFromFLF(this.selFileInfo.filepath);
                }
				if (this.selFileInfo.filepath.ToLower().EndsWith(".poi"))
					return LoadFromPoi(this.selFileInfo.filepath);
				if (this.selFileInfo.filepath.ToLower().EndsWith(".rlxp"))
				{
					// On first load the path is applied again through SetFilePath; a reload skips
					// this.
					if(!reload) SetFilePath(this.selFileInfo.filepath); 
					return LoadFromRLXP();
				}   
				else
				{
					ConvertFileToContainer();
					return true;
				}  
			}
			catch (System.Exception e) { Alvetro.Utils.ECrashLog.writeLogLine("Runline load Error:" + e.Message); }
			return false;
		}

		/// <summary>
		/// First-load path; Reload uses the same reader with reload set.
		/// </summary>
		protected override Boolean Load() 
		{
			return ReadFromFile(false);
		}

		private void ConvertFileToContainer() { Load(this.selFileInfo.filepath);}

		/// <summary>
		/// Parses the file with RunlineLoader and merges the result into the existing children
		/// through setcontainer.
		/// </summary>
		public void Load(String filepath) //load from file
		{
			this.selFileInfo.filepath = filepath;

			var container = RunlineLoader.load(filepath);
			setcontainer(container);
		}

		/// <summary>
		/// Reads the properties document, which attaches or creates one NMRunline per GUID and
		/// loads its fields, including its RLX text. Each runline's RLX text is written to a
		/// temporary .rlx file, parsed and applied to that runline; runlines with no RLX text are
		/// skipped. Children whose GUID is not in the document are removed locally. Returns true
		/// once these steps finish.
		/// </summary>
		private bool LoadFromRLXP()
		{
            ReadRunlineProperties();
			List<NMRunline> runlines = runlineProperties.runlines;
			foreach (NMRunline nmRunline in runlines)
			{
				string str = WriteRLXstringtoTempFile(nmRunline);
				if (string.IsNullOrEmpty(str)) continue;
				Alvetro.GeneralObject.RunlineContainer container = RunlineLoader.load(str);
				
				ActOnFinishedConversionOfRLXString(container, nmRunline);

            }
			// Remove the remaining runlines. This is the runlines not read form the file.
			// DataModel knows this and sets the KP to undefined.
			foreach(var nmRunline in this.getSelectables<NMRunline>().Where(o=>!runlines.Any(p=>o.GUID.Equals(p.GUID))))
				RemoveChild(nmRunline, RemoveEvents.Locally);
			// The parent is refreshed too, so its bold state follows the KP provider.
			Refresh(this.m_Parent);
			Refresh(this);

			return true;
		}

		/// <summary>
		/// Finds the first container in the data model whose file path equals this one's and
		/// removes it from this container's parent. First throws when none matches, and the empty
		/// catch absorbs that; the result is false in every case.
		/// </summary>
		private bool RemoveContainerThatHasTheSameName()
		{
			try
			{
				var existingContainer = GlobalSingleton.DataModel.getSelectables<NMRunlineContainer>().Select(o => o).First(o => o.selFileInfo.filepath == this.FilePath);
				if (existingContainer != null)
				{
					m_Parent.RemoveChild(existingContainer, RemoveEvents.Locally);
				}
			}
			catch{}
			return false;//Creating empty runline
		}

		/// <summary>
		/// The temp folder is keyed by this file's name without extension and the file by the
		/// runline GUID, so reloading overwrites the same file. An empty string is returned when
		/// the runline has no RLX text.
		/// </summary>
		private string WriteRLXstringtoTempFile(NMRunline nmRunline)
		{
			if(string.IsNullOrEmpty(nmRunline.RLXString)) return "";

			string folderPath = Alvetro.Utils.EUtil.getTempFolder(Path.GetFileNameWithoutExtension(this.selFileInfo.filepath));
			string pathString = Path.Combine(folderPath, nmRunline.GUID.ToString() +".rlx");
			System.IO.File.WriteAllText(pathString, nmRunline.RLXString);
			return pathString;
		}

		/// <summary>
		/// Applies each parsed GRunline's geometry to the existing nmRunline, then copies the
		/// runline's stored z values onto its points.
		/// </summary>
		private void ActOnFinishedConversionOfRLXString(Alvetro.GeneralObject.Container container, NMRunline nmRunline)
		{
            // _rc is replaced by every parsed container, so after LoadFromRLXP it refers to the
            // last one; a container that is not a runline container ends the method.
            _rc = container as Alvetro.GeneralObject.RunlineContainer;
			if(_rc == null) return;
			foreach(var r in _rc.Objects)
				{
					NMRunline nmr = null;
					var grunline = r as Alvetro.GeneralObject.GRunline;
					var nmr2 = new NMRunline(grunline,GlobalSingleton.NaviModelOptions.GetRunlineSettings());
					if (_rc.ReferenceRunline == grunline) nmr = nmr2;

					// Offsets, type and ID are saved before UpdateRunline and written back after
					// it, so values read from the properties document outlast the geometry update.
					double angleOffset = nmRunline.AngleOffset;
					double crossLineKpOffset = nmRunline.CrosslineKpOffset;
					double laybackDistance = nmRunline.LaybackDistance;
					double linespace = nmRunline.Linespace;
					double parallelOffset = nmRunline.ParallelOffset;
					int id = nmRunline.ID;
					var runlineType = nmRunline.RunlineType;

					// Every GRunline in the parsed container updates the same nmRunline, so with
					// several the last one's geometry remains.
					nmRunline.UpdateRunline(nmr2);

					nmRunline.AngleOffset = angleOffset;
					nmRunline.CrosslineKpOffset = crossLineKpOffset;
					nmRunline.LaybackDistance = laybackDistance;
					nmRunline.Linespace = linespace;
					nmRunline.ParallelOffset = parallelOffset;
					nmRunline.RunlineType = runlineType;
					nmRunline.ID = id;

						// Only the container's reference runline becomes KP provider, and only
						// when SyncRoot does not report remote mode.
						if (nmr != null && !SyncRoot.IsRemote())//only for local
						GetDataModel().SetKpProvider(nmRunline);
				}

            double[] zPoints = nmRunline.ZPoints;
            if (zPoints != null)
            {
                List<Alvetro.GeneralObject.ParamPoint3D> pointFromRunline = nmRunline.getPoints();
                int tol = 0;
                foreach (Alvetro.GeneralObject.ParamPoint3D ts in pointFromRunline)
                {
                    // z values are copied in point order until either list runs out; three values
                    // for five points leave the last two points' z as they were.
                    if (tol >= zPoints.Length) break;
                    ts.z = zPoints[tol++];
                }
                nmRunline.onPointsChanged();
            }
		}
	
		/// <summary>
		/// Merges a loaded container into the children by position: surplus children are removed,
		/// the i-th file runline updates the i-th child's name and geometry, and extra file
		/// runlines are added. A null container shows an error box and changes nothing.
		/// </summary>
		void setcontainer(Alvetro.GeneralObject.RunlineContainer k)
			{
				_rc = k;
				if (_rc == null) {
					Alvetro.Utils.EMessageBox.ShowError("Could not read runline. If there are illegal characters in the file path, please try to rename.", "Error loading runline"); 
					return;
				}
				NMRunline r = null;

				SetFilePath(this.selFileInfo.filepath);
				var runlines = this.getSelectables<NMRunline>();
				RemoveRunlineObjectsNotInFile(runlines);
				int id = 0;
				// r ends as the wrapper of the container's ReferenceRunline, or null when it has
				// none.
				foreach(Alvetro.GeneralObject.GRunline grunline in this._rc.Objects)
				{
					var nmr = new NMRunline(grunline,GlobalSingleton.NaviModelOptions.GetRunlineSettings());
					if (_rc.ReferenceRunline == grunline) //set the refrence line
						r = nmr;

					id = UpdateExistingOrAddNewRunline(runlines, id, nmr);
				}

				// insert z values
				List<double> vZ = Alvetro.Utils.EUtil.readAllDoubles(selFileInfo.filepath + ".z",true);

				// Values from the .z file beside the runline file go onto the points in order
				// across all runlines; without that file a Temp flag keyed by this object's hash
				// code is set, and Notify drapes the runlines at 3 when a project loads.
				if (vZ != null)
				{
					int countAdded = 0;

                    foreach (NMRunline runline in this.getSelectables<NMRunline>())
                    {
                        var points = runline.getPoints();
                            foreach (Alvetro.GeneralObject.ParamPoint3D p in points)
                            {
                                if(countAdded >= vZ.Count) break;

                                p.z = vZ[countAdded++];
                            }
                        runline.onPointsChanged();
                    }
				}
				else
					Alvetro.Common.Utils.Temp.setBool(this.GetHashCode().ToString()+"drape", true);

				// continue building the tree
				Refresh(this.m_Parent); // update parent to show IsBold State

                Refresh(this); // show loaded Kp calculation as a child of the loaded runline
            // With no reference runline r is null, so the provider is then cleared.
            GetDataModel().SetKpProvider(r); // Show KP for this runline in the KPCalculator, if it was or should be active.
			// Properties are read after the geometry, so they attach to the children just built.
			ReadRunlineProperties();
		}

        /// <summary>
        /// With two existing children and three file runlines, ids 0 and 1 update children, and the
        /// third call adds a new child and returns 3.
        /// </summary>
        private int UpdateExistingOrAddNewRunline(List<NMRunline> v, int id, NMRunline nmr)
        {
            // id is the index of the next existing line to match; lines past the end are added new.
            if (v.Count != 0 && id < v.Count)
            {
                if (v[id].EModel.Name != nmr.EModel.Name) v[id].EModel.Name = nmr.EModel.Name;
                v[id].UpdateRunline(nmr); // update runline that was added from loop or add from proejct file
                id++;
                Refresh(nmr);
            }
            else
            {
                id++;
                AddChild(nmr);
            }

            return id;
        }
        
        private void RemoveRunlineObjectsNotInFile(List<NMRunline> v)
        {
            // With five children and three file runlines, tmp2 is 2 and the loop removes v[3] and
            // then v[4].
            int tmp2 = v.Count - _rc.Objects.Count;
            if (tmp2 > 0)
            {
                // Removes the last tmp2 lines, which have no counterpart in the file.
                for (; tmp2 > 0; tmp2--)
                {
                    RemoveChild(v[v.Count - tmp2], RemoveEvents.Locally); // remove runlines not in file
                }
            }
        }

		/// <summary>
		/// The properties document changed on disk, so it is read again.
		/// </summary>
		public override void OnMetadataChanged()
		{
            GlobalSingleton.LogMessage("Properties Metadata File Changed : " + selFileInfo.filepath);
            ReadRunlineProperties();
		}

		private bool WriteMetaData(List<NMRunline> v, string fn)
		{
			if (!SearializeRunlineProperties(v, fn) ) return false;

			return true;
		}

		/// <summary>
		/// Saves the runlines with this container's GUID and revision under root "rlxp", but only
		/// when SyncRoot reports the file closed or absent; otherwise it logs and returns false.
		/// </summary>
		private bool SearializeRunlineProperties(List<NMRunline> v, string fn)
		{
			string propertiesFilePath = fn;
			RunlineProperties data = new RunlineProperties(v, this.GUID, this.RevisionNumber);
			var serialize = new ESerializer(propertiesFilePath);
			if (SyncRoot.IsFileClosedOrNotExist(propertiesFilePath))
            {
                serialize.Save(data, "rlxp");
                return true;
            }
            GlobalSingleton.LogMessage("Failed to write metaData : File in use by another process ");
            return false;

		}

        /// <summary>
        /// Reads the properties document beside the runline file, attaching one runline per GUID
        /// element and then deserializing their fields through the temporary factory below.
        /// </summary>
        private void ReadRunlineProperties()
        {
            GlobalSingleton.LogMessage("Reading Runline Properties");
			
			string propertiesFilePath = this.FilePath;
            // An .rlx file keeps its properties in a sidecar named path plus ".properties".
            if (Path.GetExtension(this.FilePath) == ".rlx")
                propertiesFilePath = this.FilePath + ".properties";

            // Only ".rlxp" and ".properties" paths continue.
            if (Path.GetExtension(propertiesFilePath)?.ToLower() != ".rlxp" &&
                Path.GetExtension(propertiesFilePath)?.ToLower() != ".properties") return;

            List<NMRunline> runlines = new List<NMRunline>();
            List<NMRunline> existingRunlines = this.getSelectables<NMRunline>();
			string rootName = "rlxp";
			// A path that does not exist leaves the runline list empty and skips deserializing.
			if (!string.IsNullOrEmpty(propertiesFilePath) && File.Exists(propertiesFilePath))
            {
                // FileShare.ReadWrite lets the document be read while another process holds it
                // open for writing.
                FileStream fileStream = new FileStream(propertiesFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
				using (StreamReader file = new StreamReader(fileStream))
				{
					var doc = XDocument.Load(file);
	                rootName = doc.Root?.Name.LocalName;
					var guids = doc.Root?.Descendants("GUID");
					if(guids != null)
						foreach (XElement element in guids)
						{
							// new Guid throws on text that is not a GUID; on the .rlxp path
							// ReadFromFile catches it.
							Guid guid = new Guid(element.Value);
							NMRunline nmRunline = existingRunlines.FirstOrDefault(o => o.GUID.Equals(guid));
							if(nmRunline == null)
							{
								nmRunline = new NMRunline(GlobalSingleton.NaviModelOptions.GetRunlineSettings());
								// A GUID already used by another selectable in the data model is
								// replaced by a fresh one before the new runline takes it.
								if (GlobalSingleton.DataModel.GetSelectableByGUID(guid) != null)
								{
									guid = Guid.NewGuid();
								}
								
								nmRunline.SetGUID(guid);
								
								AddRunlineFromLoop(nmRunline);
							}
							runlines.Add(nmRunline);
						}
				}
			}

			runlineProperties = new RunlineProperties(runlines, GUID, RevisionNumber);
            
			var dataLoader = new ESerializer(propertiesFilePath);
			
			if (File.Exists(propertiesFilePath))
			{
				// A RefManager is shared through Temp under "refmanager"; only the call that
				// created it applies and removes it, so nested loads reuse the outer one.
				var mEnmSelectable = Alvetro.Common.Utils.Temp.get("refmanager",false) as ENMSelectable.RefManager;
				bool useRef = false;
				if (mEnmSelectable == null)
				{
					mEnmSelectable = new ENMSelectable.RefManager();
					Alvetro.Common.Utils.Temp.set("refmanager", mEnmSelectable);
					useRef = true;
				}
				
                
				var objFcac = GlobalSingleton.DataModel.objfac;
				// During deserialization each NMRunline entry is served from this container's
				// children in order; the previous factory is restored afterwards.
				GlobalSingleton.DataModel.objfac = new ObjFac(m_Children);
				// The root name read from the XML is used, which falls back to "rlxp" only when no
				// file was opened.
				dataLoader.Load(runlineProperties, rootName,GetDataModel());
				
				// Removes duplicate guids
				runlineProperties.runlines = runlineProperties.runlines.Distinct().ToList();
				
				GlobalSingleton.DataModel.objfac = objFcac;
				if (useRef)
				{
					Alvetro.Common.Utils.Temp.remove("refmanager");
					mEnmSelectable.apply();
				}
			}

            
            // With the remote service, the container takes the revision and GUID stored in the
            // document.
            if (SyncRoot.UsesRemoteService())
            {
                SetRevisionNumberOnRemoteControlledHMD(runlineProperties.ContainerRevisionNumber);
                SetGUID(runlineProperties.ContainerGuid);
                // Copies each earlier child's visibility onto the current child with the same
                // GUID.
                foreach (var runline in existingRunlines)
                {
                    NMRunline tmpRunline = this.getSelectables<NMRunline>().FirstOrDefault(o => o.GUID.Equals(runline.GUID));
                    if (tmpRunline != null) tmpRunline.m_bVisible = runline.m_bVisible;
                }
            }
        }
        /// <summary>
        /// Any runline that cannot be deleted blocks deletion; a local selectable can be deleted;
        /// otherwise the base class decides.
        /// </summary>
        public override bool canBeDeleted()
		{
			if (m_Children.OfType<NMRunline>().Any(x => !x.canBeDeleted()))
				return false;//navigating/surveying vehicle
			if (IsLocalSelectable()) return true;//its a local runline, can delete
			return base.canBeDeleted();
		}
        /// <summary>
        /// Removing the last runline deletes the container as well.
        /// </summary>
        public override bool deleteWhenLastChildIsDeleted() { return true; }
		/// <summary>
		/// Reports that changes cannot be applied; polyline requests and change requests are
		/// forwarded to every runline; other tasks return false.
		/// </summary>
		public override bool getPolylineCollection(PolylineCollectionParameters pcp)
		{
			if(pcp.t == PolylineCollectionParameters.polylineTask.collectCapabilities)
			{
				pcp.canApplyChanges = false;
				return true;
			}
			if(pcp.t == PolylineCollectionParameters.polylineTask.getPolylines)
			{
				foreach(var r in getSelectables<NMRunline>())
				{
					r.getPolylineCollection(pcp);
				}
				return true;
			}
			if(pcp.t == PolylineCollectionParameters.polylineTask.applyChanges)
			{
				foreach(var r in getSelectables<NMRunline>())
				{
					r.getPolylineCollection(pcp);
				}
				return true;
			}
			return false;
		}
		/// <summary>
		/// On project load, runlines loaded without a .z file are draped 3 above the terrain.
		/// </summary>
		public override void Notify(NotificationType nEvent, object o)
		{
			base.Notify(nEvent, o);
			if (nEvent == NotificationType.OnNewProjectLoaded)
			{
				if (Alvetro.Common.Utils.Temp.getBool(this.GetHashCode().ToString()+"drape", false))
				{
					foreach (NMRunline r in this.getSelectables<NMRunline>())
						PolylineCollectionParameters.doDrapeToTerrain(r.getPolylines(), 3);
				}
			}

		}
		/// <summary>
		/// Refuses to clear the runlines while any of them reports it cannot be deleted.
		/// </summary>
		protected override void onRemoveSubnodes()
		{
			if(!this.canBeDeleted())
			{
				EMessageBox.ShowWarning("File has a navigating/surveying vehicle", "can not remove runlines");
				return;
			}
			base.onRemoveSubnodes();
		}
		/// <summary>
		/// Writes each direct runline child's run-in and run-out form into one .rldp file; a
		/// cancelled dialog or a null writer writes nothing.
		/// </summary>
		public void onDPExport()
        {
            string sFile = EFile.saveFileDialog("RunlineDP (*.rldp)|*.rldp", ProjectTree.RunlineManager.GetFolderPath(), "DPExportPath");
            if(string.IsNullOrEmpty(sFile)) return;
            StreamWriter sr = EFile.writeFile(sFile);
            if(sr==null) return;
            foreach(NMRunline r in m_Children.OfType<NMRunline>())
            	r.WriteRlnWithRuninRunout(sr);
            sr.Close();

            if (!String.IsNullOrEmpty(sFile))
            {
                EUtil.showFileReadyMessage(sFile, "File successfully saved", true);
            }

        }
        /// <summary>
        /// Defaults to 3 in the z unit; cancelling the prompt leaves the runlines unchanged.
        /// </summary>
        void onDrapeToTerrain()
		{
			double drapeheight = 3;
			if(!Alvetro.Utils.EUtil.GetUserValueUseZUnit("Height above seafloor?", "Drape to terrain", ref drapeheight, "drapeheight")) return;
			foreach(NMRunline nmr in getSelectables<NMRunline>())
				PolylineCollectionParameters.doDrapeToTerrain(nmr.getPolylines(), drapeheight);
		}

		/// <summary>
		/// Returns a GRunline already added to its own new container, with no segments yet.
		/// </summary>
		public static Alvetro.GeneralObject.GRunline CreateNewEmptyRunline()
		{
			var rc = new Alvetro.GeneralObject.RunlineContainer();
			var runline = new Alvetro.GeneralObject.GRunline();
			rc.Add(runline);
			return runline;
		}

		/// <summary>
		/// Throws NullReferenceException when no build or load has set _rc yet.
		/// </summary>
		public void Finalise()
		{
			_rc.Finalise();
		}

		/// <summary>
		/// Joins each runline's coordinate text with commas and no trailing comma, so three
		/// runlines give a,b,c; a null runline contributes empty text between commas.
		/// </summary>
		public string GetGeoJsonCoordinates(double minSegmentLength_m)
		{
			string geoJson = "";
			var nmRunlines = getSelectables<NMRunline>();
			for (var index = 0; index < nmRunlines.Count; index++)
			{
				var nmr = nmRunlines[index];
				geoJson += nmr?.GetGeoJsonCoordinates(minSegmentLength_m) + (index == nmRunlines.Count - 1 ? "" : ",");
			}

			return geoJson;
		}

        /// <summary>
        /// Object factory used while the properties document loads: each NMRunline request returns
        /// the next child of this container in order, and null once all are used. Other type names
        /// go to the data model's own factory, with its objfac cleared for the call and restored
        /// after.
        /// </summary>
        public class ObjFac : IObjectFactory
        {
            /// <summary>
            /// Index of the next child to hand out; the guid argument plays no part in the choice.
            /// </summary>
            private int i = 0;
            private ArrayList m_Children;

            public ObjFac(ArrayList m_Children) { this.m_Children = m_Children; }
            public ESerializable CreateSerializable(string sTypeName, string guid)
            {
                if (sTypeName != NMRunline.s_GetTypeName())
                {
					var objbak = GlobalSingleton.DataModel.objfac;
					GlobalSingleton.DataModel.objfac = null;
					var ret = GlobalSingleton.DataModel.CreateSerializable(sTypeName, guid);
					GlobalSingleton.DataModel.objfac = objbak;
					return ret;
                }
                if (i >= this.m_Children.Count) { return null; }
                return this.m_Children[i++] as ESerializable;
            }
        }
        /// <summary>
        /// Document stored in .rlxp and .properties files: the container GUID, its revision and the
        /// list of runlines.
        /// </summary>
        public class RunlineProperties : ESerializable
        {
            public RunlineProperties(List<NMRunline> v, Guid g, int containerRevisionNumber) { this.ContainerGuid = g; this.runlines = v; this.ContainerRevisionNumber = containerRevisionNumber; }
            public Guid ContainerGuid;
            public int ContainerRevisionNumber;
            public List<NMRunline> runlines;
            public void Serialize(ESerializer ser)
            {
                // An absent GUID reads back as a new random one, and an absent revision as 0.
                ser.SerializeGuid(ref ContainerGuid, "ContainerGuid", Guid.NewGuid());
                ser.SerializeInt(ref ContainerRevisionNumber, "ContainerRev", 0);
                ser.SerializeList(ref this.runlines, "NMRunline");
            }
            public void SerializeList(string sListName, List<ESerializable> v, bool bSaving) { }
			public string GetTypeName() { return "RunlineProperties"; }
		}
	}
}
