/*
 * Runs the survey's surface build as one blocking command, using the survey, import options and
 * commit map held by the shared result container.
 */
using System.Runtime.Remoting.Messaging;
using Alvetro.Common.DTM.Tools;
using Alvetro.Common.MGeometry;

namespace NaviModel.SVToolbox
{
    public class SVTBuildSurfacesCommand : SVTAbstractCommand
    {
        #region Member variables

        private bool surfaceGenerationCompleted;
        private SVTCommandResultContainer _resultContainer;

        #endregion Member variables

        #region Constructor

        public SVTBuildSurfacesCommand(SVTCommandResultContainer resultContainer) 
            : base("Building Surfaces")
        {
            _resultContainer = resultContainer;
        }

        #endregion Constructor

        #region SVTAbstractCommand
        
        /// <summary>
        /// Blocks on Wait until the task ends. The flag becomes true only after Wait returns, so a
        /// faulted task, which makes Wait throw, leaves it false.
        /// </summary>
        public override void Execute(progressCallback cb)
        {
            this.surfaceGenerationCompleted = false;

            //----------------------------------------------------------------
            _resultContainer.Survey.BuildSurfacesTask(_resultContainer.ImportOptions, _resultContainer.CommitMap, cb).Wait();
            //----------------------------------------------------------------

            this.surfaceGenerationCompleted = true;
        }

        /// <summary>
        /// The result copies the flag's value at the moment of the call.
        /// </summary>
        public override object GetResult()
        {
            return new SVTBuildSurfacesCommandResult(this.surfaceGenerationCompleted);
        }
        
        #endregion SVTAbstractCommand
    }
}
