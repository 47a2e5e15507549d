/*
 * Carries whether the surface build command's Execute finished, as a read-only flag fixed at
 * construction.
 */
namespace NaviModel.SVToolbox
{
    public class SVTBuildSurfacesCommandResult
    {
        #region Member variables

        private bool _surfaceGenerationCompleted;
        
        #endregion Member variables

        #region Constructor

        public SVTBuildSurfacesCommandResult(bool surfaceGenerationCompleted) 
        {
            _surfaceGenerationCompleted = surfaceGenerationCompleted;
        }

        #endregion Constructor

        #region Properties

        public bool SurfaceGenerationCompletedSuccessfully => _surfaceGenerationCompleted;

        #endregion Properties
    }
}
