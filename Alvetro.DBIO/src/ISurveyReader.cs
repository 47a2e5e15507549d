/*
 * Declares a survey reader that can supply and accept importer settings, signals completion
 * through CommandCompleted, exposes a message and an error flag, and returns map data and point
 * records grouped in nested lists.
 */
using System.Collections.Generic;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM.Maps.Helpers;
using Alvetro.Utils;

namespace Alvetro.DBIO
{
	public interface ISurveyReader
	{
		string ExecuteMessage { get; }

		bool HasErrorMessage { get; }

		bool HasReaderSettings();

		ModelImporterSettings.IModelImporterSettings CreateSettings(out string settingsCaption);

		void AddSettings(ModelImporterSettings.IModelImporterSettings settings);

		event CommandEventHandler CommandCompleted;

		commitMapData GetCommitMapData();

		List<List<DatabaseRecord>> GetDbPoints();
	}
}
