/*
 * Renders an exception and its whole inner-exception chain as text. A first pass writes each
 * exception's type name and normalized message, linking them with "--->", and pushes each one on a
 * stack. A second pass pops from the innermost exception outward and writes its remote trace, its
 * local frames as C# signatures, and its Data entries, separated by an end-of-inner-trace marker.
 * Both kinds of trace show file names rather than full paths.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Text.RegularExpressions;
using Drametix.StringExtensions;
using JetBrains.Annotations;

namespace Drametix
{
    public static class PrettyExceptionExtensions
    {
        private static readonly Regex s_FindFileInfo = new Regex(" in (.+):line (\\d+)", RegexOptions.Compiled);

        /// <summary>
        /// The private field is looked up once through reflection and reused for every exception
        /// read by GetRemoteStackTrace.
        /// </summary>
        private static readonly FieldInfo s_RemoteStackTrace = typeof(Exception)
            .GetField("_remoteStackTraceString", BindingFlags.NonPublic | BindingFlags.Instance);

        private const String ReplacementFileInfo = " in {0} (line {1})";

        [NotNull]
        public static String BuildDescription([NotNull] this Exception exception)
        {
            ArgumentHelper.AssertNotNull(exception, "exception");

            // An invariant-culture writer keeps numbers such as native error codes and line
            // numbers independent of the current culture.
            using (StringWriter writer = new StringWriter(CultureInfo.InvariantCulture))
            {
                exception.WriteTo(writer);
                return writer.ToString();
            }
        }

        public static void WriteTo([NotNull] this Exception exception, [NotNull] TextWriter writer)
        {
            ArgumentHelper.AssertNotNull(writer, "writer");
            ArgumentHelper.AssertNotNull(exception, "exception");

            // The stack reverses the chain so traces print innermost first. Example: A wrapping B
            // prints "A: ..." then "---> B: ...", then B's trace, the end marker, and A's trace.
            Stack<Exception> exceptions = new Stack<Exception>();
            while (true)
            {
                Type exceptionType = exception.GetType();

                writer.Write(exceptionType.Name);
                writer.Write(": ");
                writer.Write(Correct(exception.Message));

                // The exact type is compared, so only a Win32Exception itself, not a subclass,
                // gets the native error code.
                if (exceptionType == typeof(Win32Exception))
                {
                    Win32Exception exceptionWin32 = (Win32Exception)exception;

                    writer.Write(" (Error ");
                    writer.Write(exceptionWin32.NativeErrorCode);
                    writer.Write(")");
                }

                exceptions.Push(exception);
                exception = exception.InnerException;
                if (exception == null)
                {
                    break;
                }
                writer.WriteLine();
                writer.Write("---> ");
            }

            // The body runs at least once, because the first loop always pushed the outermost
            // exception.
            while (true)
            {
                Exception currentException = exceptions.Pop();
                WriteStackTrace(writer, currentException);
                WriteData(writer, currentException);
                if (exceptions.Count == 0)
                {
                    break;
                }
                writer.WriteLine();
                writer.Write("   --- End of inner exception stack trace ---");
            }
        }

        private static void WriteStackTrace([NotNull] TextWriter writer, [NotNull] Exception exception)
        {
            // Both traces are tried, remote first, and the placeholder is written only when
            // neither wrote anything.
            Boolean wroteRemoteStackTrace = WriteRemoteStackTrace(exception, writer);
            Boolean wroteLocalStackTrace = WriteLocalStackTrace(exception, writer);
            if (wroteRemoteStackTrace || wroteLocalStackTrace)
            {
                return;
            }
            writer.WriteLine();
            writer.Write("   [no stack trace]");
        }

        private static bool WriteLocalStackTrace([NotNull] Exception exception, [NotNull] TextWriter writer)
        {
            // Passing true requests file and line data, which frames have only when symbols are
            // available.
            StackTrace stackTrace = new StackTrace(exception, fNeedFileInfo: true);
            StackFrame[] frames = stackTrace.GetFrames();
            if (frames == null)
            {
                return false;
            }
            for (int i = 0; i < frames.Length; i++)
            {
                writer.WriteLine();
                StackFrame frame = frames[i];
                MethodBase method = frame.GetMethod();
                String methodSignature = method.GetCSharpSignature();
                writer.Write("   at ");
                writer.Write(methodSignature);
                // File and line are looked up only for frames with a known IL offset.
                if (frame.GetILOffset() != StackFrame.OFFSET_UNKNOWN)
                {
                    Int32 line = 0;
                    String file = null;
                    // A SecurityException leaves file null, so only the "at" part of the frame is
                    // written.
                    try
                    {
                        file = frame.GetFileName();
                        line = frame.GetFileLineNumber();
                    }
                    catch (SecurityException)
                    {
                        // If the required permission has not been granted, just wrap up
                    }

                    if (file != null)
                    {
                        String fileDisplayName = Path.GetFileName(file);
                        writer.Write(" in ");
                        writer.Write(fileDisplayName);
                        // A line number of 0 means none is known, so the line part is left out.
                        if (line != 0)
                        {
                            writer.Write(" (line " + line + ")");
                        }
                    }
                }
            }
            return true;
        }

        private static Boolean WriteRemoteStackTrace([NotNull] Exception exception, [NotNull] TextWriter writer)
        {
            // A null remote trace makes this method write nothing and return false.
            String remoteStackTrace = exception.GetRemoteStackTrace();
            if (remoteStackTrace == null)
            {
                return false;
            }

            // Each path-and-line match is rewritten through ReplacementFileInfo, keeping only the
            // file name.
            String trace = s_FindFileInfo.Replace(
                remoteStackTrace,
                match =>
                {
                    String sourceFile = match.Groups[1].Value;
                    String lineNumber = match.Groups[2].Value;
                    String fileDisplayName = Path.GetFileName(sourceFile);
                    return ReplacementFileInfo.Inject(fileDisplayName, lineNumber);
                }
                );

            writer.WriteLine();
            // Trailing line breaks are trimmed because each following item starts with its own
            // WriteLine.
            writer.Write(trace.TrimEnd('\r', '\n'));
            return true;
        }

        [CanBeNull]
        private static String GetRemoteStackTrace([NotNull] this Exception exception)
        {
            String value = (String)s_RemoteStackTrace.GetValue(exception);
            return value;
        }

        [SuppressMessage("Drametix.Design", "FCA0010:UseGenerics", MessageId = "data",
            Justification = "Externally defined")]
        private static void WriteData([NotNull] TextWriter writer, [NotNull] Exception exception)
        {
            var items = exception.Data;
            // An exception without Data entries adds no output.
            if (items.Count == 0)
            {
                return;
            }

            // The Data property hasn't been ported to a generic dictionary.
            // ReSharper disable once PossibleNullReferenceException

            foreach (DictionaryEntry item in items.OfType<DictionaryEntry>())
            {
                // Keys and values pass through StringFor, so a null becomes an empty string.
                String key = StringFor(item.Key);
                String value = StringFor(item.Value);
                writer.WriteLine();
                // A multi-line value starts on the line after its key, e.g. "Sql:" then the lines
                // of the value; a single-line value follows "key: " on the same line.
                if (value.Contains(Environment.NewLine))
                {
                    writer.Write(key);
                    writer.Write(":");
                    writer.WriteLine();
                    writer.Write(value);
                }
                else
                {
                    writer.Write(key);
                    writer.Write(": ");
                    writer.Write(value);
                }
            }
        }

        [NotNull]
        private static String Correct([NotNull] String message)
        {
            // Surrounding whitespace is trimmed and line breaks are passed to ReplaceNewLinesWith
            // with Environment.NewLine, which is the separator WriteData's Contains check looks
            // for.
            return message.Trim().ReplaceNewLinesWith(Environment.NewLine);
        }

        [NotNull]
        private static String StringFor([CanBeNull] Object @object)
        {
            // Checking null here means Correct always receives a string.
            return @object == null ? String.Empty : Correct(@object.ToString());
        }
    }
}
