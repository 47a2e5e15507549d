using System.Collections.Generic;
using Alvetro.Common.MGeometry;
using static Alvetro.Utils.ProgressForm;
using Alvetro.DBIO;

namespace NaviModel.EC3D
{
    /// <summary>
    /// A source of points that the 3D cleaning methods are run on.
    /// </summary>
    public interface EC3DSource
    {
        /// <summary>
        /// Runs the methods as a preview; onFin is called when it ends; votes is passed on to the
        /// cleaning.
        /// </summary>
        void Preview(List<CleaningMethod> ms, int votes, System.Action onFin, ThreadInfo ti = null, bool resetFiltered = true);
        
        /// <summary>
        /// Saves the result under name; cutout takes effect only where CutOutImplemented returns
        /// true.
        /// </summary>
        void Commit(string name, List<CleaningMethod> methods, int votes, bool cutout = false);
        
        /// <summary>
        /// Returns the center coordinates in x,y,z.
        /// </summary>
        /// <returns>The center coordinates.</returns>
        double[] GetGlPts();

        /// <summary>
        /// The centre of the points returned by GetGlPts.
        /// </summary>
        EVector3D GetGlPtsCenter();
        
        /// <summary>
        /// Do some cleanup, so next preview goes smoothly.
        /// </summary>
        void CleanUp();

        /// <summary>
        /// Cutting out removed points is not supported for all implementations.
        /// </summary>
        bool CutOutImplemented();

        DBSurvey GetDbSurvey();
    }
}
