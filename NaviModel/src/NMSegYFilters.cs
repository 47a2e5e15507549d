/*
 * Manages SEG-Y files in the project tree: it accepts dropped .sgy and .seg files, offers menu
 * commands, and serializes two shared parameter objects. Those objects are edited in place by
 * AutoForm dialogs through ref bindings. NMSegYSinglePointSourceFilter holds a 2D grid of filter
 * values, indexed by trace and by sample. The grid is built from areas found by NMSegYFilters, or
 * computed by its UT49 or parabola routines. It also maps between displayed graph traces and line
 * trace entries. NMSegYTargetFilter picks top or bottom areas from NMSegYFilters results by width,
 * element count, intensity, depth below seabed, neighbour distance and a user score equation.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using Alvetro.Common.ESerializer;

namespace NaviModel
{
	internal class SegYManager : ProjectTree.ProjectTreeManager
	{
        /// <summary>
        /// Parameters edited by the "Find areas..." dialog and serialized with the manager.
        /// </summary>
        public NMSegYFilters SinglePointsourceFinder = new NMSegYFilters();
        /// <summary>
        /// Parameters edited by the "Area filter..." dialog and serialized after
        /// SinglePointsourceFinder.
        /// </summary>
        public NMSegYTargetFilter TargerFilter = new NMSegYTargetFilter();

        /// <summary>
        /// One dialog host is reused for every "Find areas..." dialog, and onSetupFindArea points
        /// it at SinglePointsourceFinder before each use.
        /// </summary>
        SetupSingleSourcePointFilter sspf = new SetupSingleSourcePointFilter();

        public static string s_GetTypeName() { return "SegYManager"; }
        public override string GetTypeName() { return s_GetTypeName(); }

        public string ScoreEquation = "L";

		public SegYManager() : base("SEG-Y")
		{

		}

		//----------------------------------------------------------------
		#region Drop file support
		public static void _GetDropActions(DropInfo di, DropActions da)
		{
			// Keeps only files that exist and have a .sgy or .seg extension, and offers them as a
			// single drop action.
			List<EFileInfo> files = new List<EFileInfo>();
			foreach (EFileInfo fi in di.Files)
			{
				if (fi.Exists)
				{
					if (fi.FileExtension == ".sgy" || fi.FileExtension == ".seg")
					{
						files.Add(fi);
					}	
				}
			}
			da.Add(files, "SEG-Y file", new System.Action<IEnumerable<EFileInfo>>(onDropFiles), null);
		}
		static void onDropFiles(IEnumerable<EFileInfo> v)
		{
			// The true argument is passed when fetching the manager, and its selectables are
			// searched for paths already loaded.
			SegYManager pm = GlobalSingleton.DataModel.GetManager<SegYManager>(true);
			var ss = pm.getSelectables<NMSegYFile>().Select(x => x.selFileInfo.filepath).ToList();
			foreach (EFileInfo fi in v)
			{
				// A dropped file is skipped when its path matches the selFileInfo.filepath of a
				// loaded NMSegYFile, so dropping the same file again adds nothing.
				if (!ss.Contains(fi.fn))
				{
                    NMSegYFile p = new NMSegYFile(fi.fn);
					pm.AddChild(p);
				}
			}
			// Refresh runs once after all new children are added, not once per file.
			pm.Refresh();
		}
		#endregion
		//----------------------------------------------------------------
		#region Manager interface
		public override bool getPolylineCollection(NaviModel.PolylineCollectionParameters pcp)
		{
			// The capabilities request adds nothing here and still reports success.
			if (pcp.t == NaviModel.PolylineCollectionParameters.polylineTask.collectCapabilities)
			{
				// Nothing to get
				return true;
			}
			else if (pcp.t == NaviModel.PolylineCollectionParameters.polylineTask.getPolylines)
			{
				// Every selectable child adds its own polylines to pcp. Any task other than these
				// two returns false.
				foreach (NaviModel.ENMSelectable sel in getSelectables<NaviModel.ENMSelectable>(true))
				{
					sel.getPolylineCollection(pcp);
				}
				return true;
			}
			return false;
		}
		#endregion
		//----------------------------------------------------------------
		public override void GetContextMenuItems(System.Windows.Forms.ToolStripItemCollection items)
		{
			base.GetContextMenuItems(items);
			// The order of these items must match the order of the index checks in
			// OnContextMenuCommand.
			items.Add("Find areas...");
            items.Add("Area filter...");
            items.Add(new System.Windows.Forms.ToolStripSeparator());
            items.Add("SEG-Y view");
		}
		public override int OnContextMenuCommand(int nIndex)
		{
			// The base consumes its own items first. Each check below then decrements the index,
			// so 0 picks "Find areas...", 1 "Area filter...", and so on. The remaining value is
			// returned for any caller that adds more items.
			nIndex = base.OnContextMenuCommand(nIndex);
			if (nIndex-- == 0)
			{
				onSetupFindArea();
			}
            if (nIndex-- == 0)
            {
                onSetupAreaFilter();
            }
            if (nIndex-- == 0)
            {
                onSegyView();
            }
            return nIndex;
		}

        /// <summary>
        /// Dialog host for the area finder. It shows different fields depending on
        /// calculationMethod.
        /// </summary>
        public class SetupSingleSourcePointFilter : SelroNor.AutoForm.Host
        {
            public NMSegYFilters FilterParameters;

            /// <summary>
            /// Holds the method as an int so it can be compared with the cast enum values in
            /// ExposeGui. It is set when the dialog opens.
            /// </summary>
            public int calculationMethod;

            public SetupSingleSourcePointFilter()
            {

            }

            public void ExposeGui(SelroNor.AutoControl.Handler v)
            {
               
                // Each field is bound by ref to FilterParameters, so edits land directly in the
                // shared NMSegYFilters object. A method other than UT49 or ParabulaFilter shows no
                // fields.
                if (calculationMethod == (int)NMSegYFilters.SegyFilterCalculationMethods.UT49)
                {
                    v.Int("Number of areas   ", ref FilterParameters.numberOfAreas);
                    v.Double("Threshold median percentage", ref FilterParameters.thresholdOfMaxValue);
                    v.Int("Area elements maximum ", ref FilterParameters.maximumAreaElementNumber);
                    v.Int("Area elements minimum   ", ref FilterParameters.minimumAreaElementNumber);
                }
                else if (calculationMethod == (int)NMSegYFilters.SegyFilterCalculationMethods.ParabulaFilter)
                {
                    v.DoubleWithXYUnit("Depth of trace element", ref FilterParameters.tracedeltadistance_m);
                    v.IntNumericUpDown("Search width window", ref FilterParameters.searchwindowhalf);
                    v.DoubleWithXYUnit("Trace inline separation", ref FilterParameters.Traceseparation_m);
                    v.IntNumericUpDown("Search height", ref FilterParameters.SearchHeight_traceElements);
                    v.DoubleWithXYUnit("Object size", ref FilterParameters.ObjectSize_m);
                }
            }
        }

        void onSetupFindArea()
		{
			// Points the reused host at the manager's parameter object before the form is built.
			sspf.FilterParameters = SinglePointsourceFinder;
			sspf.calculationMethod = (int)SinglePointsourceFinder.method;
            SelroNor.AutoForm af = new SelroNor.AutoForm(sspf, "Setup Single Source Point Filter", 300, false, null, null, 600);
			af.Show(GlobalSingleton.MF);
			// OK and Cancel do nothing extra. Values reach SinglePointsourceFinder only through
			// the ref bindings in ExposeGui.
			af.onOkClick = e =>
			{
			};
			af.onCancelClick = e =>
			{
			};
		}

		/// <summary>
		/// Dialog host for the target filter. Each range check passes null when valid and a message
		/// otherwise.
		/// </summary>
		class AddAutomaticEvent : SelroNor.AutoForm.Host
		{
			public NMSegYTargetFilter filter;

			public void ExposeGui(SelroNor.AutoControl.Handler v)
			{
				
				// No fields are bound when the form is being destroyed.
				if (v.action == SelroNor.AutoControl.exposeaction.destroy)
					return;
				
				List<string> selections = new List<string>();
				selections.Add("Maximum Area");
				selections.Add("Minimum Area");
				// The radio index is stored as-is, so 0 selects topRes and 1 selects bottomRes in
				// Filter.
				v.Radio("Base event on", ref filter.TopOrBottomOrBoth, selections);
                
                v.Double("Intensity threshold", ref filter.intensityThreshold, "", 1d, (filter.intensityThreshold >= 0) ? null : "Must be at positive value >= 0");

				v.Int("Maximum number of elements ", ref filter.MaxNumberOfElements, (filter.MaxNumberOfElements >= filter.MinNumberOfElements && filter.MaxNumberOfElements > 0) ? null : "Must be at positive value >= 0");
				v.Int("Minimum number of elements ", ref filter.MinNumberOfElements, (filter.MaxNumberOfElements >= filter.MinNumberOfElements && filter.MaxNumberOfElements > 0) ? null : "Must be at positive value >= 0");
				v.Section("Horizontal size");
				v.Int("Minimum width", ref filter.TraceWidthMin, (filter.TraceWidthMin < filter.TraceWidthMax) ? null : "Minimum value must be < maximum value");
				v.Int("Maximum width", ref filter.TraceWidthMax, (filter.TraceWidthMin < filter.TraceWidthMax) ? null : "Minimum value must be < maximum value");
				v.Section("Neighbour area distance threshold");
                v.Check("Use area above", ref filter.useAreaAbove);
                // The distance field is shown only while its checkbox is on. Filter likewise tests
                // that distance only when the flag is set.
                if (filter.useAreaAbove)
                {
                    v.Double("Maximum distance to area above ", ref filter.maximumNeighbourAboveDistance, "", 1d, (filter.maximumNeighbourAboveDistance >= 0) ? null : "Minimum value must be >= 0");
                }
                v.Check("Use area below", ref filter.useAreaBelow);
                if (filter.useAreaBelow)
                {
                    v.Double("Maximum distance to area below", ref filter.maximumNeighbourBelowDistance, "", 1d, (filter.maximumNeighbourBelowDistance >= 0) ? null : "Minimum value must be >= 0");
                }
				v.Section("Depth threshold below seabed");
                v.DoubleWithZUnit("Minimum depth", ref filter.minimumbelow, 1d, (filter.minimumbelow < filter.maximumbelow)? null : "Minimum value must be < maximum value");
                v.DoubleWithZUnit("Maximum depth", ref filter.maximumbelow, 1d, (filter.minimumbelow < filter.maximumbelow) ? null : "Minimum value must be < maximum value");
				v.Section("Score Equation");
				v.String("Score Equation = ", ref filter.ScoreEquation, null, true);
				v.Double("Max ", ref filter.scoreThresholdMax, "", 1d, (filter.scoreThresholdMin <= filter.scoreThresholdMax)? null : "Minimum value must be < maximum value");
				v.Double("Min ", ref filter.scoreThresholdMin, "", 1d, (filter.scoreThresholdMin <= filter.scoreThresholdMax) ? null : "Minimum value must be < maximum value");
				
				selections = new List<string>();
				selections.Add("Inside interval");
				selections.Add("Outside interval");
				v.Radio("Accept score values", ref filter.insideOrOutside, selections);

				v.Section("Equation Variables");
				// Lists each equation variable letter with its meaning. The letters a to i must
				// stay in the same order as the val array in CalculateScoreValue.
				for (int i = 0; i < VarDictionaryChar.Count; i++)
				{
					v.String(VarDictionaryChar[i] + "", VarDictionaryString[i] + "");
				}
				v.Section("Equation Maths");
				v.Label(filter.mathOperands);
			}

			/// <summary>
			/// Static lookup shared by all dialogs: letter i pairs with VarDictionaryString[i].
			/// </summary>
			public static List<char> VarDictionaryChar = new List<char> { 'a', 'b', 'c', 'd', 'e', 'f', 'g', 'h', 'i' };
			public static List<string> VarDictionaryString = new List<string> { "Max Intensity", "Elements", "Average", "Area Width", "Area Height", "Closest Above X", "Closest Above Y", "Closest Below X", "Closest Below Y" };

		}

        void onSetupAreaFilter()
        {

            AddAutomaticEvent aae = new AddAutomaticEvent();
            // The dialog edits the manager's own TargerFilter instance, not a copy.
            aae.filter = TargerFilter;

            SelroNor.AutoForm af = new SelroNor.AutoForm(aae, "Automatic target detection", 300, true, null, null, 600);
            af.Show(GlobalSingleton.MF);
        }

		void onSegyView()
		{
			var f = new SegyView();
			// Adds a new SEG-Y view to the data model's views each time the command runs.
			GetDataModel().GetViews().AddChild(f);
        }

        public override void Serialize(ESerializer ser)
		{
			// Writes or reads the base first, then the area finder, then the target filter.
			base.Serialize(ser);
			SinglePointsourceFinder.Serialize(ser);
			TargerFilter.Serialize(ser);
		}
    }

    /// <summary>
    /// Holds a grid of filter values indexed [trace, sample], along with their range and the trace
    /// mappings for display.
    /// </summary>
    public class NMSegYSinglePointSourceFilter
    {
        public double[,] PointSourceValues;
        /// <summary>
        /// These start at sentinel extremes. Only the UT49 path and CalcPointSourceFilter with an
        /// engine replace them.
        /// </summary>
        public double maxVal = double.MinValue;
        public double minVal = double.MaxValue;

        public NMSegYSinglePointSourceFilter(NMSegYFilters singlepointsourcefind, int width, int height)
        {
            // Builds a grid from the detected areas: each element's intensity is written at its X,
            // Y cell, and every other cell stays 0. Bottom areas are written after top areas, so a
            // bottom value wins where both hit the same cell. Elements with X ≥ width or Y ≥
            // height are dropped.
            PointSourceValues = new double[width, height];

            for (int k = 0; k < singlepointsourcefind.topRes.Count; k++)
            {
                for (int j = 0; j < singlepointsourcefind.topRes[k].Elements.Count; j++)
                {
                    if (singlepointsourcefind.topRes[k].Elements[j].X < width)
                    {
                        if (singlepointsourcefind.topRes[k].Elements[j].Y < height)
                        {
                            PointSourceValues[singlepointsourcefind.topRes[k].Elements[j].X, singlepointsourcefind.topRes[k].Elements[j].Y] = singlepointsourcefind.topRes[k].intensity[j];
                        }
                    }
                }
            }

            for (int k = 0; k < singlepointsourcefind.bottomRes.Count; k++)
            {
                for (int j = 0; j < singlepointsourcefind.bottomRes[k].Elements.Count; j++)
                {
                    if (singlepointsourcefind.bottomRes[k].Elements[j].X < width)
                    {
                        if (singlepointsourcefind.bottomRes[k].Elements[j].Y < height)
                        {
                            PointSourceValues[singlepointsourcefind.bottomRes[k].Elements[j].X, singlepointsourcefind.bottomRes[k].Elements[j].Y] = singlepointsourcefind.bottomRes[k].intensity[j];
                        }
                    }
                }
            }
        }

        public NMSegYSinglePointSourceFilter(NMSegYFilters singlepointsourcefind, double[,] input, Alvetro.Common.MGeometry.EVector3D lineSum)
        {
            // With null input, PointSourceValues stays null.
            if (input == null)
                return;
            // The horizontal filter runs inside a queued command, so PointSourceValues is assigned
            // only once that command body runs, not when the constructor returns.
            GlobalSingleton.CmdManager.Add("Calculating SegY filter",
                (o, cb) =>
                {
                    PointSourceValues = singlepointsourcefind.applyPointSourceFilterHorizontal(input, lineSum, cb);
                });
        }

        public NMSegYSinglePointSourceFilter(NMSegYFilters singlepointsourcefind, NaviModel.EC3D.SegyFilterOpenCLEngine calcEngine, SegyForm.TraceEntry[] TraceEntries, Alvetro.Common.MGeometry.progressCallback cb)
        {
            // UT49 computes the grid and then scans every cell for its extremes. For example,
            // cells 0.2, -0.4 and 1.1 give minVal -0.4 and maxVal 1.1. Any other method leaves
            // PointSourceValues null.
            if (singlepointsourcefind.method == NMSegYFilters.SegyFilterCalculationMethods.UT49)
            {
                PointSourceValues = singlepointsourcefind.applyPointSourceFilterUT49(TraceEntries, cb);

                var max = double.MinValue;
                var min = double.MaxValue;
                for (int i = 0; i < PointSourceValues.GetLength(0); i++)
                {
                    for (int k = 0; k < PointSourceValues.GetLength(1); k++)
                    {
                        if (PointSourceValues[i, k] > max)
                        {
                            max = PointSourceValues[i, k];
                        }
                        if (PointSourceValues[i, k] < min)
                        {
                            min = PointSourceValues[i, k];
                        }
                    }
                }
                maxVal = max;
                minVal = min;

            }
            else if (singlepointsourcefind.method == NMSegYFilters.SegyFilterCalculationMethods.ParabulaFilter)
            {
                // A first argument of -1 is passed to cb along with the status text before the
                // parabola filter runs.
                cb(-1, "Calculating parabula filter");
                PointSourceValues = CalcPointSourceFilter(singlepointsourcefind, calcEngine, TraceEntries);
            }
        }

        /// <summary>
        /// filterMapping[i] is the line trace entry index for graph trace i. filterReverseMapping
        /// holds the opposite direction. Both are filled by setFilterMappingValues.
        /// </summary>
        public int[] filterMapping;
        public int[] filterReverseMapping;
 
        /// <summary>
        /// Returns the graph trace for line entry pp. It returns 0 when no mapping exists or pp is
        /// past the end, and -1 when that entry had no matching graph trace.
        /// </summary>
        public int getPixelTraceForFilterValue(int pp)
        {
            if (filterReverseMapping == null)
                return 0;
            if (filterReverseMapping.Length > pp)
                return filterReverseMapping[pp];
            else
                return 0;
        }

        /// <summary>
        /// Converts a graph pixel column to a grid row through filterMapping. It returns 0 before
        /// mappings are set, for an unmatched column (-1), or for an out-of-range cell.
        /// </summary>
        public double getFilterValueForPixel(int x, int y)
        {
            if (filterReverseMapping == null)
                return 0;
            var xx = filterMapping[x];
            if (xx < 0 || xx >= PointSourceValues.GetLength(0) || y >= PointSourceValues.GetLength(1))
                return 0;
            return PointSourceValues[xx, y];
        }

        public void setFilterMappingValues(SegY.Trace[] segyGraphTracesEntries, SegyForm.TraceEntry[] segyLineTraceEntries)
        {
            List<int> listNumbers = new List<int>();

            for (int i = 0; i < segyGraphTracesEntries.Length; i++)
            {
                if (segyGraphTracesEntries[i] != null)
                {
                    // Matches a graph trace to a line entry when the header file_Index_number
                    // equals the entry's index. FindIndex gives -1 when nothing matches, while a
                    // null graph trace maps to 0. For example, a header number of 57 at line entry
                    // 3 gives filterMapping[i] = 3.
                    listNumbers.Add(Array.FindIndex(segyLineTraceEntries, 0, p => p != null && p.index == segyGraphTracesEntries[i].header.file_Index_number));
                }
                else
                {
                    listNumbers.Add(0);
                }
            }
            filterMapping = listNumbers.ToArray();

            List<int> li2 = new List<int>();
            for (int i = 0; i < segyLineTraceEntries.Length; i++)
            {
                if (segyLineTraceEntries[i] != null)
                {
                    // Builds the same match in the opposite direction, giving one value per line
                    // trace entry. A null entry maps to 0 and an unmatched one to -1.
                    li2.Add(Array.FindIndex(segyGraphTracesEntries, 0, p => p != null && p.header.file_Index_number == segyLineTraceEntries[i].index));
                }
                else
                {
                    li2.Add(0);
                }
            }

            filterReverseMapping = li2.ToArray();

        }

        public double[,] CalcPointSourceFilter(NMSegYFilters singlepointsourcefind, NaviModel.EC3D.SegyFilterOpenCLEngine calcEngine, SegyForm.TraceEntry[] TraceEntries)
        {
            // Without an OpenCL engine, this returns null and leaves minVal and maxVal unchanged.
            if (calcEngine != null)
            {
                double mxVal, mnVal;
                // The engine call returns the grid and reports its minimum and maximum through out
                // parameters, which replace the sentinels.
                var ps = singlepointsourcefind.calculate(calcEngine, TraceEntries, out mnVal, out mxVal);
                minVal = mnVal;
                maxVal = mxVal;
                return ps;
            }
            return null;
        }
    }

    /// <summary>
    /// Describes what data to calculate the filter values
    /// </summary>
	public class NMSegYTargetFilter : Alvetro.Common.ESerializer.ESerializable
	{
		/// <summary>
		/// Selection criteria applied by Filter to area results, plus the score equation that ranks
		/// them.
		/// </summary>
		public string EventName = "";
        public int TopOrBottomOrBoth = 0;
        /// <summary>
        /// Overwritten for each candidate in Filter. After a run it holds the last score computed.
        /// </summary>
        public double scoreValue;

		/// <summary>
		/// Uses the variables listed by VarDictionaryChar. With a=0.9, e=4 and h=3 the score is
		/// 0.81*4/sqrt(4) = 1.62.
		/// </summary>
		public string ScoreEquation = "a*a*e/sqrt(abs(h)+1)";
		public double intensityThreshold = 0.7;
		/// <summary>
		/// 0 keeps only scores strictly inside (scoreThresholdMin, scoreThresholdMax), and 1 keeps
		/// only those outside.
		/// </summary>
		public int insideOrOutside = 1;

        public double scoreThresholdMax = 10;
		public double scoreThresholdMin = -10;
		
		public int TraceWidthMax = 15;
		public int TraceWidthMin = 3;

		public int MaxNumberOfElements = 55;
		public int MinNumberOfElements = 10;
		
        public bool useAreaAbove;
        public bool useAreaBelow = true;
        public double minimumbelow = 1.0;
		public double maximumbelow = 30.0;
		public double maximumNeighbourBelowDistance = 10.0;
        public double maximumNeighbourAboveDistance = 10.0;

        /// <summary>
        /// This is static operand description. Will be shown as help for the equation.
        /// </summary>
        public string mathOperands = "";


		public NMSegYTargetFilter()
		{
			// Builds the help text shown under "Equation Maths", with one indented line per
			// calculator function.
			var c = new Alvetro.Common.Utils.Calculator.Scanner();
			foreach (var fnc in c.functions)
			{
				mathOperands += "   " + fnc.helpText + "\n";
			}
		}

		#region ESerializable Members

		public void Serialize(Alvetro.Common.ESerializer.ESerializer ser)
		{
			// Values are stored under these keys rather than under the field names. For example,
			// intensityThreshold is stored as "ThresholdFactor" and ScoreEquation as "ScoreEq".
			// The third argument is passed where one is given.
			ser.SerializeInt(ref TopOrBottomOrBoth, "TopOrBottom");
			ser.SerializeInt(ref insideOrOutside, "insideOrOutside");
			ser.SerializeInt(ref TraceWidthMax, "TraceWidthMax", 20);
			ser.SerializeInt(ref TraceWidthMin, "TraceWidthMin", 8);
			ser.SerializeInt(ref MaxNumberOfElements, "MaxNumberOfElements", 50);
			ser.SerializeInt(ref MinNumberOfElements, "MinNumberOfElements", 5);
			ser.SerializeDouble(ref maximumNeighbourAboveDistance, "maximumNeighbourAboveDistance", 10.0);
			ser.SerializeDouble(ref maximumNeighbourBelowDistance, "maximumNeighbourBelowDistance", 10.0);
			ser.SerializeDouble(ref minimumbelow, "minimumbelow", 1.0);
			ser.SerializeDouble(ref maximumbelow, "maximumbelow", 10.0);
			ser.SerializeDouble(ref intensityThreshold, "ThresholdFactor", 2.0);
			ser.SerializeDouble(ref scoreThresholdMax, "scoreThresholdMax", 1.0);
			ser.SerializeDouble(ref scoreThresholdMin, "scoreThresholdMin", -1.0);
			ser.SerializeString(ref ScoreEquation, "ScoreEq");
			ser.SerializeBool(ref useAreaAbove, "useAreaAbove", true);
			ser.SerializeBool(ref useAreaBelow, "useAreaBelow", true);
		}
		/// <summary>
		/// Nothing is stored as a list for this type.
		/// </summary>
		public void SerializeList(string sListName, List<Alvetro.Common.ESerializer.ESerializable> v, bool bSaving)
		{

		}

		public string GetTypeName()
		{
			return s_GetTypeName();
		}

		public static string s_GetTypeName()
		{
			return "SegYTargetFilter";
		}

		#endregion

		#region target detection
		
		public List<NMSegYFilters.SegyFilterTopPoint> Filter(NMSegYFilters fRes, double sampleHeight_m)
		{
			// TopOrBottomOrBoth 0 filters topRes and 1 filters bottomRes. Any other value returns
			// an empty list.
			List<NMSegYFilters.SegyFilterTopPoint> newRes = new List<NMSegYFilters.SegyFilterTopPoint>();

			if (TopOrBottomOrBoth == 0 || TopOrBottomOrBoth == 1)
			{
				List<NMSegYFilters.SegyFilterTopPoint> SinglepointRes = new List<NMSegYFilters.SegyFilterTopPoint>();
				if (TopOrBottomOrBoth == 0)
					SinglepointRes = fRes.topRes;
				if (TopOrBottomOrBoth == 1)
					SinglepointRes = fRes.bottomRes;
				foreach (var pp in SinglepointRes)
				{
					int p1 = 0;
					int p2 = 0;
					// An area with no elements gets trW = 1, so it passes only when TraceWidthMin
					// ≤ 1.
					if (pp.Elements.Count > 0)
					{
						p1 = pp.Elements.Min(x => x.X);
						p2 = pp.Elements.Max(x => x.X);
					}
					// Width is inclusive. Elements spanning X 4 to 10 give trW 7, which lies
					// inside the default range 3 to 15.
					var trW = p2 - p1 + 1;
					if (trW <= TraceWidthMax && trW >= TraceWidthMin && pp.NumberOfTraceElementsAboveThreshold >= MinNumberOfElements && pp.NumberOfTraceElementsAboveThreshold <= MaxNumberOfElements)
					{
						// The threshold is applied to the magnitude, with the sign deciding the
						// side. With a threshold of 0.7, a peak of 0.5 or -0.5 is rejected and 0.9
						// or -0.9 is kept. A peak of exactly 0 is kept, because only negative peaks
						// are tested on the negative side.
						if (pp.MaxIntensity > 0)
						{
							if (pp.MaxIntensity < intensityThreshold)
								continue;
						}
						else if (pp.MaxIntensity < 0 && pp.MaxIntensity > -intensityThreshold)
						{
							continue;
						}

						// If is horizontal layer, do not check depth
						if (!pp.isHorizontal) 
						{
							// Depth is the sample count below the seabed times the sample height.
							// For example, 20 samples at 0.5 m give 10 m, which is kept between 1
							// and 30.
							var ddep = pp.TraceElementsUnderSeabed * sampleHeight_m;
							if (ddep > maximumbelow || ddep < minimumbelow)
							{
								continue;
							}
						}
						// Distance is the vector length of ClosestAbove. An offset of (6, 8) gives
						// 10, which is not greater than the default of 10, so the area is kept.
						if (useAreaAbove && Math.Sqrt(pp.ClosestAbove.X * pp.ClosestAbove.X + pp.ClosestAbove.Y * pp.ClosestAbove.Y) > maximumNeighbourAboveDistance)
						{
							continue;
						}
						if (useAreaBelow && Math.Sqrt(pp.ClosestBelow.X * pp.ClosestBelow.X + pp.ClosestBelow.Y * pp.ClosestBelow.Y) > maximumNeighbourBelowDistance)
						{
							continue;
						}

						scoreValue = CalculateScoreValue(pp);
						// A NaN or infinite score skips the interval test entirely, so the area is
						// kept.
						if (!Double.IsNaN( scoreValue) && !Double.IsInfinity(scoreValue))
						{
							// Both bounds are exclusive. With bounds -10 and 10, a score of
							// exactly 10 counts as outside.
							var isValidValue = scoreValue > scoreThresholdMin && scoreValue < scoreThresholdMax;
							if (insideOrOutside == 0)
							{
								if (!isValidValue)
								{
									continue;
								}
							}
							else if (insideOrOutside == 1)
							{
								if(isValidValue)
									continue;
							}
						}
						
						newRes.Add(pp);
					}
				}
			}
			return newRes;
		}

		public double CalculateScoreValue(NMSegYFilters.SegyFilterTopPoint pp)
		{
			// A new calculator is created and the equation parsed on every call. Each index in val
			// is the variable letter at the same position in VarDictionaryChar.
			var calc = new Alvetro.Common.Utils.Calculator.Calculator();
			calc.init(ScoreEquation);
			double[] val = new double[9];  
			val[0] = pp.MaxIntensity;
			val[1] = pp.NumberOfTraceElementsAboveThreshold;
			val[2] = pp.AverageIntensity;
			// Width here is maxX - minX without the +1 used for trW in Filter. The same applies to
			// height.
			val[3] = pp.maxX - pp.minX;
			val[4] = pp.maxY - pp.minY;
			val[5] = pp.ClosestAbove.X;
			val[6] = pp.ClosestAbove.Y;
			val[7] = pp.ClosestBelow.X;
			val[8] = pp.ClosestBelow.Y;

			double ee = 0;
			// The result is written to ee, which is returned as-is, including NaN or infinity.
			calc.calc(out ee, val);
			return ee;
		}
		#endregion

	}
}
