using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;

namespace Alvetro.Utils
{
    // Members 018 CaltaTec calls on 024's classes (one copy each; the rest of each class is in its own file).
    public static partial class EUtil
    {
        /// <summary>Rgb colour of hue (degrees), saturation and value (0..1).</summary>
        public static void HSVtoRGB(double hue, double saturation, double value, out Color rgb)
        {
            double h = ((hue % 360) + 360) % 360 / 60, c = value * saturation, x = c * (1 - Math.Abs(h % 2 - 1)), m = value - c;
            double r = 0, g = 0, b = 0;
            switch ((int)h)
            {
                case 0: r = c; g = x; break;
                case 1: r = x; g = c; break;
                case 2: g = c; b = x; break;
                case 3: g = x; b = c; break;
                case 4: r = x; b = c; break;
                default: r = c; b = x; break;
            }
            rgb = Color.FromArgb((int)Math.Round((r + m) * 255), (int)Math.Round((g + m) * 255), (int)Math.Round((b + m) * 255));
        }

        /// <summary>A colour (0..1 rgb or rgba floats) as a Color.</summary>
        public static Color colorFromFloats(float[] c)
        {
            Func<float, int> b = f => Math.Max(0, Math.Min(255, (int)Math.Round(f * 255)));
            return Color.FromArgb(c.Length > 3 ? b(c[3]) : 255, b(c[0]), b(c[1]), b(c[2]));
        }

        /// <summary>A bright colour (0xRRGGBB) picked by the seed: equal seeds give equal colours.</summary>
        public static int getRandomColor(int seed)
        {
            var r = new Random(seed);
            HSVtoRGB(r.NextDouble() * 360, 0.6 + 0.4 * r.NextDouble(), 0.7 + 0.3 * r.NextDouble(), out Color c);
            return c.ToArgb() & 0xFFFFFF;
        }

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();
        [DllImport("user32.dll")]
        private static extern int GetWindowThreadProcessId(IntPtr hWnd, out int processId);

        /// <summary>Whether a window of this process is the active one (on systems without user32: whether any form is active).</summary>
        public static bool ApplicationIsFocused()
        {
            try
            {
                IntPtr w = GetForegroundWindow();
                if (w == IntPtr.Zero)
                    return false;
                GetWindowThreadProcessId(w, out int pid);
                return pid == Process.GetCurrentProcess().Id;
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                return System.Windows.Forms.Form.ActiveForm != null;
            }
        }

        /// <summary>The type of a PLY property type name (char, uchar, short, ..., float32, float64).</summary>
        public static TypeCode GetType(string plyType)
        {
            switch (plyType)
            {
                case "char": case "int8": return TypeCode.SByte;
                case "uchar": case "uint8": return TypeCode.Byte;
                case "short": case "int16": return TypeCode.Int16;
                case "ushort": case "uint16": return TypeCode.UInt16;
                case "int": case "int32": return TypeCode.Int32;
                case "uint": case "uint32": return TypeCode.UInt32;
                case "float": case "float32": return TypeCode.Single;
                case "double": case "float64": return TypeCode.Double;
                default: return TypeCode.Empty;
            }
        }

        public static DbType ConvertTypeCodeToDbType(TypeCode t)
        {
            switch (t)
            {
                case TypeCode.SByte: return DbType.SByte;
                case TypeCode.Byte: return DbType.Byte;
                case TypeCode.Int16: return DbType.Int16;
                case TypeCode.UInt16: return DbType.UInt16;
                case TypeCode.Int32: return DbType.Int32;
                case TypeCode.UInt32: return DbType.UInt32;
                case TypeCode.Int64: return DbType.Int64;
                case TypeCode.UInt64: return DbType.UInt64;
                case TypeCode.Single: return DbType.Single;
                case TypeCode.Double: return DbType.Double;
                case TypeCode.Boolean: return DbType.Boolean;
                case TypeCode.String: return DbType.String;
                default: return DbType.Object;
            }
        }
    }

    public static partial class ECrashLog
    {
        private static readonly Dictionary<string, string> _keyValues = new Dictionary<string, string>();

        /// <summary>Facts a crash report lists (graphics driver ...); each is also logged.</summary>
        public static void AddKeyVal(string key, string value)
        {
            lock (_keyValues)
                _keyValues[key] = value;
            sLogMessage(key + ": " + value);
        }

        /// <summary>Stops in the debugger where one is attached; logs the place otherwise.</summary>
        public static void Break()
        {
            if (Debugger.IsAttached)
                Debugger.Break();
            else
                sLogMessage("Break at " + new StackTrace(1, true).GetFrame(0));
        }
    }

    public static partial class EFile
    {
        /// <summary>The file's full path if it exists, else null (verbose: logged).</summary>
        public static string Exists(string fn, bool verbose)
        {
            if (!string.IsNullOrEmpty(fn) && File.Exists(fn))
                return Path.GetFullPath(fn);
            if (verbose)
                ECrashLog.sLogMessage("File not found: " + fn);
            return null;
        }

        /// <summary>The files of a folder matching a pattern (* and ?); none when the folder is missing.</summary>
        public static string[] GetFiles(string folder, string pattern)
        {
            if (string.IsNullOrEmpty(folder))
                folder = ".";
            return Directory.Exists(folder) ? Directory.GetFiles(folder, pattern) : new string[0];
        }
    }

    public partial class ERectangle
    {
        public bool Contains(double x, double y)
        {
            return x >= Left && x < Right && y >= Top && y < Bottom;
        }
    }
}
