/*
 * Carries one side-scan sonar detection: type, row, column and response.
 */
namespace NaviModel.DeepLearning.SideScanSonar
{
	  public class DeepLearningSSSObject
	{
		public SSSType Type { get; set; }
		public int Row { get; set; }
		public int Column { get; set; }
		public float Response { get; set; }
	}
}
