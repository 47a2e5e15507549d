/*
 * Holds a file path and write time, and gives the path relative to the project folder.
 */
using System;
using Alvetro.Common.Utils;
using SelroNor;
using NaviModel;


namespace NaviModel
{
	public class SelectableFileInfo
	{
		public string filepath { get; set; }
		public DateTime latestWrittenDateTime { get; set; }

		public string GetRelativePath
		{
			get
			{
				return PathTool.getRelativePath(filepath, DataModel.getProjectPath());
			}
		}
	}
}
