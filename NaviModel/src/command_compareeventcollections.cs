/*
 * Compares two event collections named in an XML settings file. It writes the result as an event
 * collection at the output path, plus a .statistics.tsv table and a .summary.txt file beside it.
 * Progress is reported in three stages: reading, comparing and writing.
 */
using Alvetro.Common.ESerializer;
using SelroNor;
using NaviModel.Event;
using static NaviModel.Event.EventCollectionComparer;
using System;
using System.IO;

namespace NaviModel
{
	class command_compareeventcollections
	{
		public static void execute(string xmlFile)
		{
			var console = new ConsoleProgress();
			console.setStage("Reading Settings and EventCollections from disk", 0, 0.1);
			console.onProgress(0.0, "Start");

			var settings = CompareEventCollectionsSettings.DeserializeFromXML(xmlFile);
			// Invalid settings stop the command before either collection is read.
			if (!settings.Valid)
				throw new ArgumentException(EventCollectionComparer.StdUICaption + ": Necessary arguments could not be parsed from XML file " + xmlFile + ".");

			var EC1 = new EventTypeLite(settings.EventCollectionInput1, null);
			var EC2 = new EventTypeLite(settings.EventCollectionInput2, null);


			console.onProgress(1.0, "Done");

			// Analysis is heavy, spends 90% of its time on this stage
			console.setStage("Comparing Event Collections", 0.1, 0.9);
			console.onProgress(0.0, "Start");

			var comparer = new EventCollectionComparer(settings);
			// Returns the result as seen from the first collection, which becomes the saved
			// output.
			var EC1result = comparer.Run(EC1, EC2);

			console.onProgress(0.1, "Done");

			console.setStage("Writing results to disk", 0, 1);
			var events = EC1result.ToEventCollection();

			ESerializer ssr = new ESerializer("", true);
			ssr.NMCLISetup("nmcli");
			events.EventCollectionFilePath = settings.EventCollectionOutputPath;
			events.overwriteEventCollectionOwnerSave = true;
			events.Serialize(ssr);

			// The name of the output file's parent directory becomes the first column of every
			// statistics row. For example, runs/A/out.xml gives "A" under the header
			// "ParentDirectoryName".
			string EC1Dir = Directory.GetParent(settings.EventCollectionOutputPath).Name;
			comparer.Log.WriteEventTypeLogCSV(
				settings.EventCollectionOutputPath + ".statistics.tsv", EC1Dir + "\t", "ParentDirectoryName\t");
			comparer.Log.WriteSummaryToLogFile(settings.EventCollectionOutputPath + ".summary.txt");


			console.onProgress(1.0, "Done");
		}
	}
}
