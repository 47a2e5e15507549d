/*
 * Builds an ISVModel from a depth-sorted sound velocity profile by choosing a generation strategy
 * for the requested model type and handing both to SVPModel, which runs the strategy once in its
 * constructor.
 */
using System;

namespace Alvetro.SVProfiles
{
    public class SVPCreateModelFactory
    {
        public static ISVModel CreateModel(System.Collections.Generic.SortedList<double, 
            SVPSamplesAtDepth> profile, SVModelType modelType)
        {
            ISVPModelGenerationStrategy modelGenerationStrategy = null;
            switch (modelType)
            {
                case SVModelType.SoundVelocityNaviEdit:
                    modelGenerationStrategy = new SVPModelGenerationStrategyNaviEdit(modelType);
                    break;
                // Every other SVModelType value throws before any model is built.
                default:
                    throw new NotImplementedException(
                        String.Format("The model type {0} is not supported by the factory.",modelType));
            }
            return new SVPModel(profile, modelGenerationStrategy);
        }
    }
}
