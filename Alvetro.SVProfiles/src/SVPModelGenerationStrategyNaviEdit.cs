using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.MGeometry;

namespace Alvetro.SVProfiles
{
    /// <summary>
    /// This model generation strategy was made based on theSV processing which
    ///  existed in NaviEdit 3D.
    /// </summary>
    public class SVPModelGenerationStrategyNaviEdit : ISVPModelGenerationStrategy
    {
        private SVModelType svModelType;

        public SVPModelGenerationStrategyNaviEdit(SVModelType svModelType)
        {
            this.svModelType = svModelType;
        }


        #region ISVPModelGenerationStrategy Members

        public SVModelType SVModelType { get { return svModelType; } }

        /// <summary>
        /// Generate a sound velocity model based on a profile and the NaviEdit 3D model generation rules
        /// </summary>
        /// <param name="profile">The input profile. A sound velocity profile</param>
        /// <param name="minModelValue">The minimum model value</param>
        /// <param name="maxModelValue">The maximum model value</param>
        public List<EVector2D> GenerateSoundVelocityModelFromProfileMeasurements(
            SortedList<double, SVPSamplesAtDepth> profile, 
            out double minModelValue,
            out double maxModelValue)
        {
            // Builds constant-velocity layers whose boundaries lie midway between adjacent sample
            // depths, each layer taking the velocity of the deeper sample.
            List<EVector2D> lvlList = new List<EVector2D>();
            minModelValue = double.MaxValue;
            maxModelValue = double.MinValue;
            int dataCount = profile.Count;
            
            // An empty profile yields a single zero layer, so callers indexing the first layer
            // never fail.
            if (dataCount <= 0)
            {
                minModelValue = 0.0;
                maxModelValue = 0.0;
                lvlList.Add(new EVector2D(0.0,0.0));
                return lvlList;
            }

            IEnumerable<EVector2D> dataIterable = profile.Select(x => new EVector2D(x.Key,x.Value.SoundVelocity_mps));
            List<EVector2D> dataList = dataIterable.ToList();

            // The top layer is stretched up to depth zero when the first sample lies deeper, so
            // the surface always gets a velocity.
            EVector2D firstLevel = new EVector2D(System.Math.Min(0.0,dataList[0].x), dataList[0].y);
            lvlList.Add(firstLevel);
            minModelValue = lvlList.First().y;
            maxModelValue = lvlList.First().y;

            if (dataCount > 1)
            {
                for (int i = 0; i < dataCount - 1; i++)
                {
                    EVector2D point1 = new EVector2D(dataList[i]);
                    EVector2D point2 = new EVector2D(dataList[i + 1]);
                    // Example: samples at 10 m and 20 m put the boundary at 15 m, and the layer
                    // from 15 m takes the 20 m velocity.
                    double depth0 = (point1.x + point2.x) * 0.5;
                    double svValue = point2.y;

                    if (svValue < minModelValue)
                        minModelValue = svValue;
                    if (svValue > maxModelValue)
                        maxModelValue = svValue;
                    EVector2D lvl0 = new EVector2D(depth0, svValue);
                    lvlList.Add(lvl0);
                }
            }
            return lvlList;
        }

        #endregion
    }
}
