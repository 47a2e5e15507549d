/*
 * Accepts dropped ASCII ".m3" files whose first line is "{" or whose line at index 1 starts with
 * "<RovMission ", and offers them as a "Missions" drop action. On drop, each file is loaded, added
 * to the RovMissionManager and selected. Loading tries the JSON action-list reader first and falls
 * back to the ESerializer reader.
 */
using Alvetro.Common.ESerializer;
using SelroNor;
using System;
using System.Collections.Generic;

namespace NaviModel
{
	class MissionDragDrop
	{
		public static void _GetDropActions(DropInfo di, DropActions da)
		{
			List<EFileInfo> f = new List<EFileInfo>();

			foreach(EFileInfo eFileInfo in di.Files)
			{
				if(eFileInfo.IsAscii && eFileInfo.FileExtension == ".m3"){
					if(eFileInfo.FirstLine == "{")
					{
						f.Add(eFileInfo);
					}
					if (eFileInfo.GetLine(1).StartsWith("<RovMission "))
					{
						f.Add(eFileInfo);
					}
				}
			}

			da.Add(f, "Missions", onDropFiles);
		}

		private static void onDropFiles(IEnumerable<EFileInfo> v)
		{
			foreach(EFileInfo fi in v)
			{
				RovMission_Not_Used m = load(fi.fn);
				// Each loaded mission is added and then selected, so the last file dropped ends up
				// selected.
				NaviModel.GlobalSingleton.DataModel.GetManager<RovMissionManager>().AddChild(m);
				NaviModel.GlobalSingleton.DataModel.Select(m);
			}
		}

		public static RovMission_Not_Used load(string fn) {
			RovMission_Not_Used m = JsonUtil.tryloadFromJActionListFormat(fn);
			if (m != null) return m;

			m = tryloadFromNmpSnippet(fn, null, null);
			if (m != null) return m;

			return null;
		}
		
		private static RovMission_Not_Used tryloadFromNmpSnippet(string fn, object p, object p_2)
		{
			RovMission_Not_Used rm = new RovMission_Not_Used();
			ESerializer.Load(fn, rm, GlobalSingleton.DataModel);
			return rm;
		}

	}
}
