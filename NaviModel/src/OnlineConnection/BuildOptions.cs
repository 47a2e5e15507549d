/*
 * Holds the choices for online processing: which of three outputs to create, which point-cloud
 * instruments feed it, and whether it runs only while logging. The constructor sets the defaults,
 * and ExposeGui passes each field by ref so the form can write the user's choices back.
 */
using System;
using System.Collections.Generic;
using NaviModel.NaviScan.Instruments;
using SelroNor;

namespace NaviModel.OnlineConnection
{
	internal class BuildOptions:SelroNor.AutoForm.Host
	{
		public bool onlyWhileLogging;
		public List<bool> buildOptionsChosen;
		public List<string> buildOptions;
		public List<CheckItem> checkItems;

		public BuildOptions(List<PointCloudInstrument> instruments)
		{
			onlyWhileLogging=false;
			// The three flags line up by index with buildOptions below.
			buildOptionsChosen=new List<bool>(3) { false, false, false };
			buildOptions=new List<string>(3) { "Online Cleaning","Online Pointcloud","Online DTM" };
			// Capacity matches the instrument count, and an empty instrument list leaves no
			// sources to select.
			checkItems=new List<SelroNor.CheckItem>(instruments.Count);
			foreach (var inst in instruments)
			{
				// Every instrument starts checked and carries the instrument as its tag.
				checkItems.Add(new SelroNor.CheckItem(inst.Label,true,inst));
			}
		}

        public void ExposeGui(SelroNor.AutoControl.Handler v)
		{
			v.CheckBoxes("Create", ref buildOptionsChosen, buildOptions);
			v.CheckList("Select sources", ref checkItems, 30);
			v.Check("Only while logging", ref onlyWhileLogging,false,true,true);
		}
	}
}
