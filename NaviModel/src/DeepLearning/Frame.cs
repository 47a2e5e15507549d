/*
 * Pairs one encoded video frame with its timestamp; both fields are fixed at construction and the
 * array is stored as passed.
 */
using System;

namespace NaviModel.DeepLearning
{
    public class Frame
    {
        public readonly DateTime Timestamp;
        public readonly byte[] EncodedFrame;

        public Frame(DateTime timestamp, byte[] encodedFrame)
        {
            Timestamp = timestamp;
            EncodedFrame = encodedFrame;
        }
    }
}
