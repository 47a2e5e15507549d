/*
 * Adapts the exporters' progress interface to callbacks.
 */
using Alvetro.Common.MGeometry;

namespace NaviModel.DTM.Exporters
{
	/// <summary>
	/// Forwards every OnProgress call straight to the callback and ignores stage starts. The
	/// parameterless constructor leaves the callback unset.
	/// </summary>
	public class DbSurveyExporterProgress : IDbSurveyExporterProgress
	{
		protected progressCallback onProgressChanged;

		public DbSurveyExporterProgress() : base()
		{ }

		public DbSurveyExporterProgress(progressCallback onProgressChanged)
		{
			this.onProgressChanged = onProgressChanged;
		}

		public void StartOnProgress(double progressWhenFinished, string progressName)
		{ }

		public virtual void OnProgress(double progressFraction, string progressMessage)
		{
			onProgressChanged(progressFraction, progressMessage);
		}
	}

	/// <summary>
	/// Maps each stage onto a sub-range of a SplitProgress. StartOnProgress must come first,
	/// because it sets the per-stage callback. OnProgress passes only the fraction and drops the
	/// message.
	/// </summary>
	public class DbSurveyExporterSplitProgress : IDbSurveyExporterProgress
	{
		protected geometryProgress onProgressChanged;
		private Alvetro.Common.Utils.SplitProgress sp;

		public DbSurveyExporterSplitProgress(progressCallback onProgressChanged) : base()
		{ sp = new Alvetro.Common.Utils.SplitProgress("", onProgressChanged); }

		public DbSurveyExporterSplitProgress(string progressName, progressCallback onProgressChanged) : base()
		{ sp = new Alvetro.Common.Utils.SplitProgress(progressName, onProgressChanged); }

		public void StartOnProgress(double progressWhenFinished, string progressName)
		{ onProgressChanged = sp.start(progressWhenFinished, progressName); }

		public void OnProgress(double progressFraction, string progressMessage)
		{ onProgressChanged(progressFraction); }
	}
}
