/*
 * Base for cross-profile analyzers: a name and a description, an optional settings host, analysis
 * of a ProfileSet with a progress callback, and presentation of results. The analyzers in these
 * files expect AnalyzeProfiles to run before PresentResults. FindPipe also expects the host passed
 * to AnalyzeProfiles to be the one its AnalyzerSettings returned. The AddStatistic overloads store
 * values in the data model's CrossProfileAnalyzerData.
 */
using SelroNor;
using static SelroNor.AutoForm;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.MGeometry;
using NaviModel.ProjectTree;
using System;
using System.Collections.Generic;

namespace NaviModel.CrossProfileAnalyzers
{
    public abstract class ProfileAnalyzer
    {
        public abstract string AnalyzerName();
        public abstract string AnalyzerDescription();
        /// <summary>
        /// May return null; FindHighAndLowPoints and FindSeabedMarkers return no settings.
        /// </summary>
        public abstract Host AnalyzerSettings(Func<IEnumerable<Profile>> profileSubset, EProfile profile);
        public abstract void PresentResults();
        public abstract void AnalyzeProfiles(ProfileSet profileSet, Host settings, Alvetro.Common.MGeometry.progressCallback progress);
        /// <summary>
        /// Defaults to null for analyzers that provide no summary.
        /// </summary>
        public virtual string GetStatisticSummary()
        {
            return null;
        }

        /// <summary>
        /// Keys each value by profile centre, by the concrete analyzer's AnalyzerName() and by
        /// statistic type.
        /// </summary>
        internal void AddStatistic(EVector3D centerPoint, string data, StatisticType type)
        {
            GlobalSingleton.DataModel.CrossProfileAnalyzerData.Add(centerPoint, AnalyzerName(), type, data);
        }
        internal void AddStatistic(EVector3D centerPoint, int data, StatisticType type)
        {
            GlobalSingleton.DataModel.CrossProfileAnalyzerData.Add(centerPoint, AnalyzerName(), type, data);
        }

        internal void AddStatistic(EVector3D centerPoint, double data, StatisticType type)
        {
            GlobalSingleton.DataModel.CrossProfileAnalyzerData.Add(centerPoint, AnalyzerName(), type, data);
        }

        /// <summary>
        /// No-op by default; subclasses override it to react when the settings dialog closes.
        /// </summary>
        public virtual void SettingsDialogClosed()
        { }

        /// <summary>
        /// Category attached to each stored statistic; the analyzers in these files use PointCount
        /// and Confidence.
        /// </summary>
        public enum StatisticType
        {
            PointCount,
            Confidence,
            Error,
            Points,
            Distance_Across,
            Points_R_squared,
            Distance_Along,
            Status,
            RSquare,
            RAdjSquare,
            Height_Change,
            BIC,AIC
        }
    }



   
}
