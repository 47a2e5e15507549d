/*
 * Checkable list item, labelled "Head N", that groups map file names for one head. It also holds
 * shared identifier strings.
 */
using System.Collections.Generic;
using SelroNor;

namespace NaviModel.DTM.Exporters
{
	public class SourceFileContainer : CheckItem
	{
		public static string IntensityIdentifyer = "sidescanI";
		public static string AngleIdentifyer	 = "sidescanA";
		public static string RangeIdentifyer	 = "sidescanR";
		public static string DepthMapIdentifyer  = "DepthMap";
		public static string StatisticsMapIdentifyer = "StatisticsMap";

		private int _headNumber = -1;
		private List<string> _mapFileList = new List<string>();

		/// <summary>
		/// A negative head number keeps _headNumber at -1 and skips setting Checked.
		/// </summary>
		public SourceFileContainer(int headNumber) : base($"Head {headNumber}", true, null)
		{	
			if (headNumber < 0)
				return;

			_headNumber = headNumber;
			Checked = true;
		}

		/// <summary>
		/// Copies the given names into the item's own list.
		/// </summary>
		public SourceFileContainer(int headCounter, List<string> dbFileList) : this(headCounter)
		{
			_mapFileList.AddRange(dbFileList);
		}

		public void Add(string sourceFile)
		{ _mapFileList.Add(sourceFile); }
		public int HeadNumber { get => _headNumber; }
		/// <summary>
		/// Returns the live list, so callers' changes show up in the container.
		/// </summary>
		public List<string> SourceFileList { get => _mapFileList; }
	}
}
