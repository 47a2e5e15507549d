/*
 * Holds view state as two visibility flags and an index, with no validation; the flags default to
 * false and the index to zero.
 */
using System;

namespace Alvetro.Common.Model
{
    public class BaseViewSettings
    {
        public Boolean visible { get; set; }
        public Boolean syncVisibility { get; set; }
        public int viewIndex { get; set; }
    }
}
