/*
 * Lets the user choose which elevation surface a feature samples and stores that choice. The
 * current SurfaceOption appears as a button in property grids, and clicking it opens a context
 * menu that replaces currentOption. Options are a single survey, the active survey, the online
 * echosounder DTM, or a custom list. getSurface turns the option into an ISurfaceQ that fills
 * point heights. onTimer must be called regularly so CustomSurface and OnlineDTMSurface re-resolve
 * their surveys, and getDirtyCode gives a hash that changes when the surveys behind the option
 * change.
 */
using Alvetro.Common.DTM.Maps;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using static SelroNor.AutoControl;
using Alvetro.Utils;
using NaviModel.NaviScan.Instruments;
using NaviModel.OnlineConnection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace NaviModel
{
	class SurfaceBridge : ESerializable, dynamicGridContent.IPropertyHost
	{
		public ISurfaceQ getSurface() => currentOption.getSurface();
		public void SerializeList(string sListName, List<ESerializable> v, bool bSaving) { }
		public string GetTypeName()
		{
			return "SurfaceBridge";
		}
		public void ExposeGui(Handler v)
		{
			v.JekRow("Surface", getItems);
		}
		private void getItems(Row r)
		{
			((RowQ)r).button(currentOption.getDescription(),_=>onClick());
		}
		public void GetDynamicGrid(dynamicGridContent dgc)
		{
			dgc.addTextButton("Surface", gg, onClick,"");
		}
		private void onClick()
		{
			//select from a list of options
			List<BaseSurvey> surveys = GlobalSingleton.DataModel.getSelectables<BaseSurvey>();
			ContextMenuStrip m = new ContextMenuStrip();
			for(int j = 0; j < surveys.Count; j++)
			{
				// Each item stores its survey in Tag so onSurveyClicked can get it back from the
				// sender.
				m.Items.Add(surveys[j].GetLabel(), null, onSurveyClicked).Tag = surveys[j];
			}
			m.Items.Add(new ToolStripSeparator());
			m.Items.Add("<Active survey>", null, onActive);
			m.Items.Add("<Online DTM>", null, onOnlineDTM);
			m.Items.Add("<Custom...>", null, onCustom);
			
			m.Show(System.Windows.Forms.Cursor.Position);
		}
		void onSurveyClicked(object sender, EventArgs e)
		{
			var bn = (sender as ToolStripMenuItem).Tag as BaseSurvey;
			// A single survey becomes a one-element CustomSurface; its uu list stays empty, and
			// the description reads "<CustomSurface>", until the next onTimer resolves it.
			currentOption = new CustomSurface(new List<BaseSurvey> { bn });
		}
		void onActive(object sender, EventArgs e)
		{
			currentOption = new ActiveSurveySurface();
		}
		void onOnlineDTM(object sender, EventArgs e)
		{
			currentOption = new OnlineDTMSurface();
		}
		void onCustom(object sender, EventArgs e)
		{
			//select from list of surveys
			List<BaseSurvey> surveys = GlobalSingleton.DataModel.getSelectables<BaseSurvey>();
			List<BaseSurvey> initial = null;
			// An existing custom selection is passed in as the initial subset.
			if (currentOption is CustomSurface cs)
				initial = cs.uu;
			if (surveys.Count == 0)
			{
				EMessageBox.ShowError("No surfaces in project", "Custom surface");
				return;
			}
			// A null result means the user cancelled, and the current option is kept.
			var us = EUtil.getSubsetFromUser(surveys, initial);
			if (us == null)
				return;
			currentOption = new CustomSurface(us);
		}
		string gg() { return currentOption.getDescription(); }
		public int getDirtyCode() { return currentOption.getDirtyCode(); }
		/// <summary>
		/// Only the option object is written, under "Option"; each option type serializes its own
		/// state.
		/// </summary>
		public void Serialize(ESerializer ser) { ser.SerializeOption(ref currentOption, "Option"); }
		public void onTimer()
		{
			currentOption.onTimer();
		}
		abstract class SurfaceOption :ESerializable
		{
			public abstract string getDescription();
			public abstract int getDirtyCode();
			public abstract string GetTypeName();
			public abstract void Serialize(ESerializer ser);
			public virtual void SerializeList(string sListName, List<ESerializable> v, bool bSaving) { }
			public abstract ISurfaceQ getSurface();
			public abstract void onTimer();
		}
		class ActiveSurveySurface : SurfaceOption
		{
			public override string getDescription()
			{
				// The survey is looked up on every call, so the description always follows what
				// getSurvey(null) currently returns.
				var v = GlobalSingleton.DataModel.getSurvey(null);
				return "Active survey (" + (v == null ? "NONE" : v.GetLabel()) + ")";
			}
			public override int getDirtyCode()
			{
				var v = GlobalSingleton.DataModel.getSurvey(null);
				if (v == null)
					return 0;
				// Returns 0 when there is no survey; otherwise the GUID hash, so switching surveys
				// changes the code.
				return v.GUID.GetHashCode();
			}
			public override string GetTypeName()
			{
				return "ActiveSurveySurface";
			}
			public override void Serialize(ESerializer ser)
			{

			}
			public override void onTimer()
			{

			}

			public override ISurfaceQ getSurface()
			{
				return surfaceFromBaseSurvey(GlobalSingleton.DataModel.getSurvey(null));
			}
		}
		/// <summary>
		/// A DBSurvey only gets a tile-cache surface when its tree database is loaded; a TinSurvey
		/// gets a TinSurface. Anything else, including null, gets NoSurface, which leaves heights
		/// untouched and reports cell size 0.
		/// </summary>
		public static ISurfaceQ surfaceFromBaseSurvey(BaseSurvey s)
		{
			if (s is DBSurvey db)
			{
				if(db.tree?.db!=null)
					return new DBSurveySurface(db);
			}
			if(s is TinSurvey ts)
			{
				return new TinSurface(ts);
			}
			return new NoSurface();
		}
		class CustomSurface : SurfaceOption
		{
			public CustomSurface() { }
			public CustomSurface(List<BaseSurvey> k)
			{
				// Stores references rather than the surveys themselves; onTimer resolves them into
				// uu.
				v = new List<NMReference<BaseSurvey>>(k.Count);
				foreach (var b in k)
				{
					var x = new NMReference<BaseSurvey>();
					x.Target = b;
					v.Add(x);
				}
			}
			public override string getDescription()
			{
				if (uu.Count == 1)
					return uu[0].GetLabel();
				return "<CustomSurface>";
			}
			public override int getDirtyCode()
			{
				int h = 0;
				foreach (var q in uu)
					h = h * 397 ^ q.GUID.GetHashCode();
				return h;
			}
			public override string GetTypeName()
			{
				return "CustomSurface";
			}
			List<NMReference<BaseSurvey>> v = new List<NMReference<BaseSurvey>>();
			public List<BaseSurvey> uu = new List<BaseSurvey>();
			public override void Serialize(ESerializer ser)
			{
				// On save, num is the current count; on load, it receives the stored count and
				// that many empty references are appended before each one is filled.
				int num = v.Count;
				ser.SerializeInt(ref num, "NumSurfaces");
				if (ser.IsLoading())
				{
					for (int i = 0; i < num; i++)
						v.Add(new NMReference<BaseSurvey>());
				}
				for (int i = 0; i < num; i++)
					ser.SerializeReference(v[i], "S" + i);
			}
			public override void onTimer()
			{
				uu = update(v);
			}
			static List<BaseSurvey> update(List<NMReference<BaseSurvey>> v)
			{
				var result = new List<BaseSurvey>();
				for (int i = 0; i < v.Count; i++)
				{
					// References whose target no longer resolves are removed from v for good; i--
					// keeps the loop on the element that moved into slot i.
					var a = v[i].Target;
					if (a == null)
					{
						v.RemoveAt(i);
						i--;
						continue;
					}
					result.Add(a);
				}
				return result;
			}

			public override ISurfaceQ getSurface()
			{
				// Builds a new composite on every call, which creates fresh surfaces, including
				// tile caches, for each survey.
				return new SS(uu);
			}

			class SS : ISurfaceQ
			{
				List<ISurfaceQ> uu;
				public SS(List<BaseSurvey> uu)
				{
					this.uu = uu.Select(k => surfaceFromBaseSurvey(k)).ToList();
				}

				public void getDTMZ(List<EVector3D> v_cm)
				{
					// Surfaces are queried in list order, and only points whose z is still
					// int.MinValue go on to the next one, so the first surface with a value wins.
					var todo = v_cm;
					foreach (var u in uu)
					{
						u.getDTMZ(todo);
						todo = todo.Where(q => q.z == int.MinValue).ToList();
					}
				}

				public int GetCellsize()
				{
					if (uu.Count == 0)
						return 0;
					// Returns the finest cell size among the surfaces, capped at 100000, or 0 when
					// the list is empty.
					int r = 100000;
					foreach (var u in uu)
						r = Math.Min(r, u.GetCellsize());
					return r;
				}
			}
		}

		class OnlineDTMSurface : SurfaceOption,ISurfaceQ
		{
			NMReference<DBSurvey> sur = new NMReference<DBSurvey>();
			public override string getDescription()
			{
				var v = sur.Target;
				return "Online DTM (" + (v == null ? "NONE" : v.GetLabel()) + ")";
			}
			public override int getDirtyCode()
			{
				var v = sur.Target;
				if (v == null)
					return 0;
				return v.GUID.GetHashCode();
			}
			public void getDTMZ(List<EVector3D> v_cm)
			{
				var v = sur.Target;
				if (v == null)
					return;
				v.GetDTMZ(v_cm);
			}

			public int GetCellsize()
			{
				var v = sur.Target;
				if (v == null)
					return 0;
				return v.GetCellsize();
			}
			public override string GetTypeName()
			{
				return "OnlineDTMSurface";
			}
			public override void onTimer()
			{
				// Any missing link in the chain from project to echosounder leaves the target
				// null, so description, dirty code and height queries fall back to their empty
				// cases.
				var e = GlobalSingleton.DataModel?.getChild<EProject>()?.getChild<EOnline>()?.getChild<NMOnlineConnection>()?.getChild<Echosounder>();
				sur.Target = e?.getOnlineDTM();
			}
			/// <summary>
			/// Nothing is stored, because onTimer rebuilds the target from the live connection.
			/// </summary>
			public override void Serialize(ESerializer ser) { }
			public override ISurfaceQ getSurface()
			{
				return this;
			}
		}
		class NoSurface : ISurfaceQ
		{
			public void getDTMZ(List<EVector3D> v_cm)
			{
				
			}

			public int GetCellsize()
			{
				return 0;
			}
		}
		/// <summary>
		/// New bridges start on the active survey.
		/// </summary>
		SurfaceOption currentOption=new ActiveSurveySurface();
		class DBSurveySurface : ISurfaceQ
		{
			TileCache tc;
			public DBSurveySurface(DBSurvey sur)
			{
				
				var n = TranslateSurfaceName.toFilename(sur.GetSurface());
				tc = new TileCache(sur.tree.db, 32, n);
			}
			public void getDTMZ(List<EVector3D> v_cm)
			{
				foreach (var u in v_cm)
				{
					// Overwrites z in place for every point, whatever value it held before.
					u.z = tc.getInterpolatedz(u.x, u.y);
				}
			}
			public int GetCellsize()
			{
				return tc.CellSize_cm;
			}
		}
		class TinSurface : ISurfaceQ
		{
			TinSurvey sur;
			public TinSurface(TinSurvey sur)
			{
				this.sur = sur;
			}
			public void getDTMZ(List<EVector3D> v_cm)
			{
				sur.GetDTMZ(v_cm);
			}
			public int GetCellsize()
			{
				return sur.GetCellsize();
			}
		}
	}
}
