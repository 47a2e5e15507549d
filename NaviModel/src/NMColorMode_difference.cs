/*
 * Colors each point by its difference from another survey chosen through the survey reference. The
 * displayer receives getDepth and calls it to fill points with that survey's DTM heights. The
 * palette spans min_m to max_m in metres. Any property change resets every child DBSurvey tree
 * whose current coloring is a difference displayer, so each such tree redraws with the new
 * settings.
 */
using Alvetro.Common.DTM;

using Alvetro.Common.DTM.Maps;

using Alvetro.Common.DTM.Maps.ColorModes;

using Alvetro.Common.ESerializer;

using Alvetro.Common.MGeometry;

using Alvetro.Common.Model.ColorModes;

using SelroNor;

using Alvetro.Utils;

using System.Collections.Generic;

namespace NaviModel
{
	class NMColorMode_difference : NMColorMode
	{
		ColMode_DifferenceDisplayer displayer;
		public ColorModeDifference EModel { get { return (ColorModeDifference)base.EModel; } set => base.EModel = value; }
		public static new string s_GetTypeName()
		{
			return "COLORMODE_DIFFERENCE";
		}
		public override string GetTypeName()
		{
			return s_GetTypeName();
		}
		public readonly NMReference<BaseSurvey> survey = new NMReference<BaseSurvey>();
		public NMColorMode_difference()
		{
			EModel = new ColorModeDifference
			{
				Id = base.EModel.Id,
				RevisionNumber = base.EModel.RevisionNumber,
				Name = "Difference from",
				min_m = -1.9,
				max_m = 0.4
			};
			displayer = new ColMode_DifferenceDisplayer(EModel, getDepth);
		}
		public override ColorMapDisplayer getDisplayer()
		{
			return displayer;
		}
		public override void OnPropertyChanged(ref int index)
		{
			base.OnPropertyChanged(ref index);
			// The check matches any difference displayer, not only this instance's.
			foreach (DBSurvey childSurvey in GetDataModel().getChildsOfType(typeof(DBSurvey)))
			{
				if (childSurvey?.tree?.m_currentColor is ColMode_DifferenceDisplayer)
				{
					childSurvey?.tree?.Reset(GlobalSingleton.glp, true);
				}
			}
		}
		public override void Serialize(ESerializer ser)
		{
			base.Serialize(ser);
			// The key "Mix" is what gets stored, so changing it would stop older saved values from
			// loading. The defaults 0 and 100 differ from the constructor's -1.9 and 0.4.
			ser.SerializeDouble(() => EModel.min_m, n => EModel.min_m = n, "Mix", 0);
			ser.SerializeDouble(() => EModel.max_m, n => EModel.max_m = n, "Max", 100);
			ser.SerializeReference(survey, "survey");
		}
		protected override void setPaletteRange(double v1, double v2)
		{
			EModel.min_m = v1;
			EModel.max_m = v2;
		}
		/// <summary>
		/// Fills the heights in v from the chosen survey. With no survey chosen, v is left as it
		/// is.
		/// </summary>
		void getDepth(List<EVector3D> v)
		{
			var s = survey.Target;
			if (s == null)
				return;
			s.GetDTMZ(v, 0, null);
		}
		public override void GetDynamicGrid(dynamicGridContent dgc)
		{
			base.GetDynamicGrid(dgc);
			dgc.addList("Other Survey", survey, GetDataModel().getSelectables<BaseSurvey>(), "Choose the survey to show dirrerence from", true);
			dgc.addDoubleWithZUnit("Min", EModel, "min_m", 1, EUtil.numDecimals(), "Palette ranges from this value");
			dgc.addDoubleWithZUnit("Max", EModel, "max_m", 1, EUtil.numDecimals(), "Palette ranges to this value");
			GetDynamicGrid_Colors(dgc);
		}
		/// <summary>
		/// fade is not touched, so the caller's value stands.
		/// </summary>
		public override bool getRange(ref string title, ref double from, ref double to, ref bool fade)
		{
			from = GlobalUnitScheme.GetZValue(EModel.min_m);
			to = GlobalUnitScheme.GetZValue(EModel.max_m);
			title = "Difference (" + GlobalUnitScheme.GetZUnitShortName() + ")";
			return true;
		}
		protected override string getDefaultPaletteName()
		{
			return "UCA";
		}
	}
}
