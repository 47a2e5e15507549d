/*
 * Holds a step-function sound velocity model built once from a profile by an
 * ISVPModelGenerationStrategy. The constructor runs the strategy, copies its layer list and value
 * range, and records the profile's first and last depth keys. Lookups then walk the layers, each
 * an (x = start depth, y = velocity) pair, which the search expects in ascending depth order.
 */
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.MGeometry;

namespace Alvetro.SVProfiles
{
    public class SVPModel : ISVModel
    {
        private ISVPModelGenerationStrategy modelGenerationStrategy;
        private List<EVector2D> svConstantModelLayersList = new List<EVector2D>();
        private double minModelValue = double.MaxValue;
        private double maxModelValue = double.MinValue;
        private double minDepth_m = double.MaxValue;
        private double maxDepth_m = double.MinValue;

        public SVPModel(SortedList<double, SVPSamplesAtDepth> profile, ISVPModelGenerationStrategy modelGenerationStrategy)
        {
            this.modelGenerationStrategy=modelGenerationStrategy;
            double _minModelValue, _maxModelValue;
            List<EVector2D> constantModelLayersList = modelGenerationStrategy.GenerateSoundVelocityModelFromProfileMeasurements(profile, out _minModelValue, out _maxModelValue);
            this.svConstantModelLayersList.Clear();
            this.svConstantModelLayersList.AddRange(constantModelLayersList);
            minModelValue = _minModelValue;
            maxModelValue = _maxModelValue;
            // An empty profile gives a zero depth range instead of the MaxValue/MinValue starting
            // values.
            if (profile.Count > 0)
            {
                minDepth_m = profile.First().Key;
                maxDepth_m = profile.Last().Key;
            }
            else
            {
                minDepth_m = 0.0;
                maxDepth_m = 0.0;
            }
        }

        #region ISVModel Members

        public SVModelType ModelType { get { return modelGenerationStrategy.SVModelType; } }
        public double MinValue { get { return minModelValue; } }
        public double MaxValue { get { return maxModelValue; } }
        public double MinDepth_m { get { return minDepth_m; } }
        public double MaxDepth_m { get { return maxDepth_m; } }

        public List<EVector2D> GetConstantModelLayers()
        {
            // Returns the internal list itself, so a caller's changes alter later lookups.
            return svConstantModelLayersList;
        }

        /// <summary>
        /// Each layer's velocity holds from its start depth up to the next layer's start. With
        /// SVPModelGenerationStrategyNaviEdit, samples at 2, 8 and 12 m give layers starting at 0,
        /// 5 and 10 m. A depth of 7 stops at i = 2 (10 &gt; 7) and returns layer 1's velocity;
        /// depths below MinDepth_m use the first layer, and depths past the last start use the last
        /// layer.
        /// </summary>
        public double GetModelValueAtDepth(double depth_m)
        {
            if(depth_m < MinDepth_m)
            {
                return svConstantModelLayersList[0].y;
            }
            else
            {
                int svConstModelLayersCount = svConstantModelLayersList.Count;
                for(int i = 1; i < svConstModelLayersCount; i++)
                {
                    if(svConstantModelLayersList[i].x > depth_m)
                    {
                        return svConstantModelLayersList[i-1].y;
                    }
                }
                return svConstantModelLayersList[svConstModelLayersCount-1].y;
            }
        }

        #endregion
    }
}
