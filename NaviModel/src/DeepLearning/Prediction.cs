/*
 * Holds one model result for a timestamp as probability and label arrays, stored as passed and
 * fixed afterwards, with no check that their lengths match.
 */
using System;

namespace NaviModel.DeepLearning
{
    public class Prediction
    {
        public readonly DateTime Timestamp;
        public readonly float[] Probabilities;
        public readonly string[] Labels;

        public Prediction(DateTime timestamp, float[] probabilities, string[] labels)
        {
            Timestamp = timestamp;
            Probabilities = probabilities;
            Labels = labels;
        }
    }
}
