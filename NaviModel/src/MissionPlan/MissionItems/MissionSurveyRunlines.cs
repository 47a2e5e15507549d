/*
 * Keeps a survey mission item's MissionRunline children in step with the runlines of one
 * referenced runline container. The lawn mower dialog takes one of two paths. Choosing an existing
 * container rebuilds the children from it and applies the chosen speed. Otherwise new lines are
 * generated inside a boundary, a fresh container is created through the runline manager, and one
 * child is added per line. The container reference is the shared state: Owner reads it,
 * serialization stores it, editing it in the property grid rebuilds the children, and GeoJSON
 * export draws its coordinates from it.
 */
using Alvetro.Common.Utils;
using Alvetro.Utils;
using CaltaTec;
using NaviModel.ActionItems;
using static NaviModel.DataModel;
using NaviModel.Runline;

namespace NaviModel.MissionPlan.MissionItems
{
	public class MissionSurveyRunlines : MissionSurveyBase, NaviModel.MissionPlan.Behaviors.INaviPacBehavior
	{
		public static string GetMenuName()
		{
			return "Survey";
		}
        /// <summary>
        /// Resolves the referenced container, which is also what GetMyStaticObject returns to the
        /// GeoJSON export.
        /// </summary>
        public NMRunlineContainer Owner
		{
			get
			{
				return _runlineContainerRef.Target;
			}
		}

		public static string s_GetTypeName()
		{
			return nameof(MissionSurveyRunlines);
		}
		public override string GetTypeName()
		{
			return s_GetTypeName();
		}


        /// <summary>
        /// Lawn mower settings that can point at an existing runline container instead of a
        /// generated pattern; with a container set, only speed is edited and no pattern preview is
        /// drawn.
        /// </summary>
        public class LawnMowerPatternSettingsForRunline : LawnMowerLineSettings
        {
			public NMRunlineContainer Container {
				get
				{
					return containerRef.Target;
				}
				set {
					containerRef.Target = value;
				}
			}
			public NMReference<NMRunlineContainer> containerRef = new NMReference<NMRunlineContainer>();

            public LawnMowerPatternSettingsForRunline(OutputType output, ENMSelectable boundary) : base(output, boundary)
            {
            }

            public override void ExposeGui(SelroNor.AutoControl.Handler v)
            {
                v.Section("Container");
                v.Selectable("Container", this.containerRef, "NMRunlineContainer", true);

                // Fingerprints the chosen container's text, so picking a different container marks
                // the GUI dirty and the section choice below is redone.
                if (DirtyCheck.begin(this, "lawnmowerSurveyRunline").add(this.Container?.ToString() ?? "").isDirty())
                {
                    v.dirty = true;
                }

                // With a container chosen, the line geometry comes from it, so only speed remains
                // editable.
                if(Container != null)
                {
                    v.DoubleWithSpeedUnit("Speed", ref speed, 1d, null, true);
                }
                else
                {
					v.Section("Lawn Mower Pattern");
					base.ExposeGui(v);
                }
			}
			public override void DrawLawnMowerPattern(GLParameters Glp)
            {
                // The generated pattern is previewed only when no container replaces it.
                if(Container == null)
                base.DrawLawnMowerPattern(Glp);
            }
        }

        protected override LawnMowerLineSettings GetSurveySettings()
        {
			// Seeds the dialog with the current container, so reopening it keeps that selection.
			return new LawnMowerPatternSettingsForRunline(LawnMowerLineSettings.OutputType.Runline, this.Boundary) { Container = this.Owner };
		}

        NMReference<NMRunlineContainer> _runlineContainerRef = new NMReference<NMRunlineContainer>();
        public override void GetActions(ActionCollection ac)
		{
			base.GetActions(ac);
            GetHeaderActions(ac);
			ac.Add(new ActionItem("Reset Line Completion status", programFeatures.General, () => OnResetLineCompletionStatus()));
		}

        void OnResetLineCompletionStatus()
        {
            foreach(var child in GetChildren<MissionRunline>()) 
                child.ResetOwnerCompletionStatus();
		}

		protected override void OnLawnMowerPatternOK(LawnMowerLineSettings pls, EDigitizedLine boundary)
		{
			// A container choice skips generation: a different container rebinds the children
			// through OnOwnerReferenceChanged, while the same one only updates speed.
			if(pls is LawnMowerPatternSettingsForRunline patternSettingsForRunline)
            {
                if(patternSettingsForRunline.Container != null && patternSettingsForRunline.Container != Owner)
                {
                    _runlineContainerRef.Target = patternSettingsForRunline.Container;
                    OnOwnerReferenceChanged();
				
                    // Set after the rebuild, because OnOwnerReferenceChanged gave the new children
                    // the previous EModel speed.
                    EModel.speed_mps = patternSettingsForRunline.speed;
				    foreach(var child in GetChildren<MissionRunline>())
					    child.SetSpeed(EModel.speed_mps);
					return;
				}
                else if(patternSettingsForRunline.Container != null)
                {
                    EModel.speed_mps = patternSettingsForRunline.speed;
				    foreach(var child in GetChildren<MissionRunline>())
					    child.SetSpeed(EModel.speed_mps);
					return;
				}
			}

            // Without a boundary nothing is generated and the existing children stay.
            if(pls.Boundary == null)
                return;

            // Generation discards all children and builds a new container named after the
            // settings.
            m_Children.Clear();
			this.Boundary = pls.Boundary;

			var listEDig = LawnMowerLineSettings.OnLawnMowerPatternSettingsOK(pls);
			var container = GlobalSingleton.DataModel.GetRunlineManager(true).AddNewContainer(pls.name);
			for (int i = 0; i < listEDig.Count; i++)
			{
				var line = listEDig[i];

				// The first line carries the pattern name; each other line is named by its offset,
				// e.g. i = 3 with lineDistance 25 gives the XY-formatted 75 followed by the unit
				// short name.
				string lineName = i == 0 ? pls.name ?? "" : $"{(GlobalUnitScheme.GetXYValue(i * pls.lineDistance))} {GlobalUnitScheme.GetXYUnitShortName()}";
				// Equal KPs get a span from the total distance in kilometres: startKP 10 with
				// TotalDistance_m 2500 gives endKP 12.5, after which the check no longer fires for
				// later lines.
				if (pls.startKP == pls.endKP)
					pls.endKP = pls.startKP + pls.TotalDistance_m * 0.001;
				// Every line is a production line; only the first is also flagged as the main
				// line.
				var runline = container?.AddNewRunlineFromPoints(line.m_vPointList_cm, pls.startKP, pls.endKP, Alvetro.GeneralObject.GRunline.RunlineTypes.ProductionLine | (i == 0 ? Alvetro.GeneralObject.GRunline.RunlineTypes.MainLine : Alvetro.GeneralObject.GRunline.RunlineTypes.NONE), pls.lineDistance, lineName, true);



				string newid = getParent<Mission>().getNextid();
				var child = new MissionRunline() { Id = newid };
				child.EModel.Name = lineName ?? "";
				AddChild(child);

				child.AddActions(runline);
				child.SetSpeed(pls.speed);
			}

			// The reference points at the newly generated container once all children exist.
			_runlineContainerRef.Target = container;
		}

		public override void Serialize(Alvetro.Common.ESerializer.ESerializer ser)
		{
			base.Serialize(ser);
            ser.SerializeReference(_runlineContainerRef, "RunlineContainer");

		}

		public override void GetDynamicGrid(SelroNor.dynamicGridContent dgc)
		{
			base.GetDynamicGrid(dgc);

			var v = dgc.addReference("Runline Container", _runlineContainerRef, "");
			// Editing the reference in the grid rebuilds the children from the newly chosen
			// container.
			v.onChanged += OnOwnerReferenceChanged;
		}

		void OnOwnerReferenceChanged()
		{
			// Children are cleared first, so a null or non-container reference leaves the item
			// empty.
			m_Children.Clear();
			if(this._runlineContainerRef?.Target is NMRunlineContainer runlineContainer)
			{
				var runlines = runlineContainer.GetChildren<NMRunline>();
                foreach(var nmRunline in runlines)
				{
					string newid = getParent<Mission>().getNextid();
					var child = new MissionRunline() { Id = newid };
					child.EModel.Name = nmRunline.Name ?? "";
					AddChild(child);

					child.AddActions(nmRunline);
					// Rebuilt children take the item's stored speed.
					child.SetSpeed(EModel.speed_mps);
				}
			}
		}

        public string ExportGeoJson(double minSegmentLength_m)
        {
            return GeoJson.GetGeoJsonCoordinates(GetMyStaticObject(), minSegmentLength_m);
        }
        protected override ENMSelectable GetMyStaticObject()
        {
            return Owner;
        }

        public string GetSpiceExportString()
        {
            var ret = "";

            // Joins each child's export text in child order, with no separator.
            foreach (var child in GetChildren<MissionRunline>())
            {
                ret += child.GetSpiceExportString();
            }

            return ret;
        }
    }
}
