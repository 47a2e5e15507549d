/*
 * Builds a one-line summary of the top frames of a stack trace, each written as Type.Method with
 * C# names and joined by " <- ", most recent frame first. The single-argument overload shows four
 * frames.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using JetBrains.Annotations;

namespace Drametix
{
    public static class StackTraceExtensions
    {
        [NotNull]
        public static String ToMiniTrace([NotNull] this StackTrace trace)
        {
            ArgumentHelper.AssertNotNull(trace, "trace");

            return trace.ToMiniTrace(4);
        }

        [NotNull]
        public static String ToMiniTrace([NotNull] this StackTrace trace, int numberOfFrames)
        {
            ArgumentHelper.AssertNotNull(trace, "trace");

            StringBuilder builder = new StringBuilder();
            int i = 0;
            // The loop stops at the smaller of FrameCount and numberOfFrames, so a zero or
            // negative limit yields an empty string. Example: 6 frames with a limit of 4 gives
            // "A.f <- B.g <- C.h <- D.i".
            while (i < trace.FrameCount && i < numberOfFrames)
            {
                builder.Append(trace.Frame(i));
                i++;
                // The separator is added only when another frame will follow, so there is none at
                // the end.
                if (i < numberOfFrames && i < trace.FrameCount)
                {
                    builder.Append(" <- ");
                }
            }
            return builder.ToString();
        }

        [NotNull]
        private static String Frame([NotNull] this StackTrace trace, Int32 frameIndex)
        {
            StackFrame frame = trace.GetFrame(frameIndex);
            MethodBase method = frame.GetMethod();
            Type declaringType = method.DeclaringType;
            // A method without a declaring type is shown by its name alone.
            if (declaringType == null)
            {
                return method.GetCSharpName();
            }
            return declaringType.GetCSharpName() + "." + method.GetCSharpName();
        }
    }
}
