/*
 * Bridges to a native STEP reader library: MeshStepFileWrapper calls its MeshStepFile export and
 * turns the returned pointer tree into managed Shell objects. Every Get helper copies data out of
 * native memory and then releases it with DeletePtr or DeletePtrArray, so each native pointer may
 * be read only once. ReadShellDtoRecursive reads each shell's name, geometry and colors, or its
 * child shells, this way. Failures are shown in an error message box and then thrown, and a static
 * lock keeps calls into the native reader one at a time.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace CaltaTec
{
    public static class StepLoader
    {
        const string stepFileReaderDllPath = @".\StepFileReader\StepFileReader.dll";

        /// <summary>
        /// The wrapper treats a zero return as an unreadable file.
        /// </summary>
        [DllImport(stepFileReaderDllPath, EntryPoint = "MeshStepFile", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr MeshStepFile(string stepFileFullPath, double deflection);

        /// <summary>
        /// Helpers call DeletePtr after reading a structure, a string or a pointer array, and
        /// DeletePtrArray after copying a contiguous int or long array.
        /// </summary>
        [DllImport(stepFileReaderDllPath, EntryPoint = "DeletePtr", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr DeletePtr(IntPtr ptr);

        [DllImport(stepFileReaderDllPath, EntryPoint = "DeletePtrArray", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr DeletePtrArray(IntPtr ptr);

        /// <summary>
        /// Converts shells level by level. A mesh shell gets its name, vertices, faces, UVs,
        /// normals and colors; any other shell gets only its name and, recursively, its child
        /// shells. The remaining fields stay null, so colors is set only on mesh shells.
        /// </summary>
        private static Shell[] ReadShellDtoRecursive(ShellDTO[] shellDTOs)
        {
            Shell[] shells = new Shell[shellDTOs.Length];

            for (uint i = 0; i < shellDTOs.Length; i++)
            {
                Shell shell = new Shell();
                
                shell.name = GetStringFromIntPtr(shellDTOs[i].name);
                shell.isMesh = shellDTOs[i].IsMesh();

                if (shell.isMesh)
                {
                    shell.vertices = GetStructureArrayFromIntPtr<Vertex>(shellDTOs[i].vertices, shellDTOs[i].verticesSize);
                    shell.faces = GetStructureArrayFromIntPtr<Face>(shellDTOs[i].faces, shellDTOs[i].facesSize);
                    shell.uvs = GetStructureArrayFromIntPtr<UV>(shellDTOs[i].uvs, shellDTOs[i].uvsSize);
                    shell.normals = GetStructureArrayFromIntPtr<Normal>(shellDTOs[i].normals, shellDTOs[i].normalsSize);
                    var _colors = GetStructureArrayFromIntPtr<ColorDTO>(shellDTOs[i].colors, shellDTOs[i].colorsSize);
                    var _colCount = (uint)_colors.Length;
                    ShellColor[] _shellColors = new ShellColor[_colCount];
                   
                    // Each color entry holds its own pointers, one to an HSV value and one to a
                    // long array of face indexes, and both are read and freed here.
                    for (uint j = 0; j < _colCount; j++)
                    {
                        var _colDto = _colors[j];
                        var _shellColor = new ShellColor() { colorHSV = GetStructureFromIntPtr<ColorHSV>(_colDto.colorHSV) };
                        var _faceIndexes = GetLongArrayFromIntPtr(_colDto.faceIndexes, _colDto.faceIndexesSize);
                        // Convert.ToUInt32 throws OverflowException for a negative index or one
                        // above uint.MaxValue.
                        _shellColor.faceIndexes = _faceIndexes.Select(f => Convert.ToUInt32(f)).ToArray();
                        _shellColors[j] = _shellColor;
                    }
                    shell.colors = _shellColors;
                }
                else
                {
                    var shellChilds = GetStructureArrayFromIntPtr<ShellDTO>(shellDTOs[i].shellChilds, shellDTOs[i].shellChildsSize);
                    shell.shellChilds = ReadShellDtoRecursive(shellChilds);
                }
                
                shells[i] = shell;
            }

            return shells;
        }

        /// <summary>
        /// The lock is held for the whole call, including any message box, so a second thread waits
        /// until the first finishes or its dialog is closed.
        /// </summary>
        public static Shell[] MeshStepFileWrapper(string stepFileFullPath, double deflection)
        {
            lock (_lock)
            {
                // A missing file throws FileNotFoundException without showing a message box.
                if (!File.Exists(stepFileFullPath))
                {
                    {
                        throw new FileNotFoundException();
                    }
                }

                var ptr = IntPtr.Zero;

                try
                {
                    // A missing DLL or any other exception from the native call is reported in a
                    // message box and rethrown unchanged.
                    ptr = MeshStepFile(stepFileFullPath, deflection);
                }
                catch (DllNotFoundException)
                {
                    var msg = new Alvetro.Utils.EMessageBox("System files are missing.", "Failed", "OK",
                        Alvetro.Utils.MessageIcon.error);
                    msg.ShowDialog();
                    throw;
                }
                catch (Exception)
                {
                    var msg = new Alvetro.Utils.EMessageBox("Unknown error occurred.", "Failed", "OK",
                        Alvetro.Utils.MessageIcon.error);
                    msg.ShowDialog();
                    throw;
                }

                // A zero pointer leaves no MeshDTO to read, so the method stops here.
                if (ptr.Equals(IntPtr.Zero))
                {
                    var msg = new Alvetro.Utils.EMessageBox("Unable to read STEP file.", "Failed", "OK", Alvetro.Utils.MessageIcon.error);
                    msg.ShowDialog();
                    throw new Exception("Unable to read STEP file.");
                }

                try
                {
                    // The MeshDTO's own memory is freed as soon as it is copied; only its shells
                    // fields are used afterwards.
                    MeshDTO meshDto = GetStructureFromIntPtr<MeshDTO>(ptr);

                    var shellDtoArray = GetStructureArrayFromIntPtr<ShellDTO>(meshDto.shells, meshDto.shellsSize);
                    Shell[] shells = ReadShellDtoRecursive(shellDtoArray);
                    return shells;
                }
                catch (Exception exc)
                {
                    var msg = new Alvetro.Utils.EMessageBox("Unable to load STEP file.", "Failed", "OK", Alvetro.Utils.MessageIcon.error);
                    msg.ShowDialog();
                    // Any marshaling failure is rethrown wrapped, with the caught exception as
                    // InnerException.
                    throw new Exception("Unable to load STEP file.", exc);
                }
            }
        }

        /// <summary>
        /// Copies arraySize contiguous ints, then frees the block. Convert.ToInt32 throws
        /// OverflowException when arraySize exceeds int.MaxValue.
        /// </summary>
        static int[] GetIntArrayFromIntPtr(IntPtr arrayPtr, uint arraySize)
        {
            int[] ints = new int[arraySize];
            Marshal.Copy(arrayPtr, ints, 0, Convert.ToInt32(arraySize));

            DeletePtrArray(arrayPtr);

            return ints;
        }

        /// <summary>
        /// Same pattern for longs; shell color face indexes arrive this way.
        /// </summary>
        static long[] GetLongArrayFromIntPtr(IntPtr arrayPtr, uint arraySize)
        {
            long[] longs = new long[arraySize];
            Marshal.Copy(arrayPtr, longs, 0, Convert.ToInt32(arraySize));

            DeletePtrArray(arrayPtr);

            return longs;
        }

        /// <summary>
        /// intPtrs points to an array of intPtrsSize pointers, each pointing to one T. Each T is
        /// marshaled and its pointer freed, then the pointer array itself is freed with DeletePtr.
        /// </summary>
        static T[] GetStructureArrayFromIntPtr<T>(IntPtr intPtrs, uint intPtrsSize)
        {
            IntPtr[] ptrs = new IntPtr[intPtrsSize];
            Marshal.Copy(intPtrs, ptrs, 0, ptrs.Length);
            T[] structs = new T[intPtrsSize];

            for (uint i = 0; i < ptrs.Length; i++)
            {
                structs[i] = (T)Marshal.PtrToStructure(ptrs[i], typeof(T));

                DeletePtr(ptrs[i]);
            }

            DeletePtr(intPtrs);

            return structs;
        }

        /// <summary>
        /// Marshals one T and frees its native memory, so the pointer must not be used afterwards.
        /// </summary>
        static T GetStructureFromIntPtr<T>(IntPtr intPtr)
        {
            T structure = (T)Marshal.PtrToStructure(intPtr, typeof(T));

            DeletePtr(intPtr);

            return structure;
        }

        /// <summary>
        /// Reads a null-terminated ANSI string, then frees it.
        /// </summary>
        static string GetStringFromIntPtr(IntPtr intPtr)
        {
            string structure = Marshal.PtrToStringAnsi(intPtr);

            DeletePtr(intPtr);

            return structure;
        }

        /// <summary>
        /// A single static lock shared by every call to MeshStepFileWrapper.
        /// </summary>
        private static readonly Object _lock = new Object();
    }

    /// <summary>
    /// Managed form of one shell: mesh data when isMesh is true, otherwise child shells.
    /// </summary>
    public class Shell
    {
        public string name;
        public bool isMesh;
        public Vertex[] vertices;
        public Face[] faces;
        public UV[] uvs;
        public Normal[] normals;
        public ShellColor[] colors;
        public Shell[] shellChilds;

        /// <summary>
        /// Call only on mesh shells: ReadShellDtoRecursive assigns colors only for them, and a null
        /// colors makes Length throw.
        /// </summary>
        public bool HasColors()
        {
            if (colors.Length != 0)
                return true;
            else
                return false;
        }
    }

    /// <summary>
    /// Sequential layout keeps fields in declared order so Marshal.PtrToStructure can map them onto
    /// the native data; here that is three floats.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Normal
    {
        public float x;
        public float y;
        public float z;

        public float[] ConvertToFloatArray()
        {
            return new float[] { x, y, z };
        }
    }

    /// <summary>
    /// Two floats, laid out in declared order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct UV
    {
        public float x;
        public float y;

        public float[] ConvertToFloatArray()
        {
            return new float[] { x, y };
        }
    }

    /// <summary>
    /// Three doubles, laid out in declared order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Vertex
    {
        public double x;
        public double y;
        public double z;

        public double[] ConvertToDoubleArray()
        {
            return new double[] { x, y, z };
        }
    }

    /// <summary>
    /// Three uint indexes, read as one 3-element array per face.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Face
    {
        public uint n1, n2, n3;

        public uint[] ConvertToUIntArray()
        {
            return new uint[]
            {
                n1, n2, n3
            };
        }
    }

    /// <summary>
    /// Field order and types must match the native shell struct, since it is copied field by field.
    /// Each size field gives the element count for the pointer after it, and each of those pointers
    /// refers to an array of per-element pointers read with GetStructureArrayFromIntPtr.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ShellDTO
    {
        public IntPtr name;

        /// <summary>
        /// Private but still marshaled; it is read only through IsMesh.
        /// </summary>
        ushort isMesh;

        public uint verticesSize;
        public IntPtr vertices;

        public uint facesSize;
        public IntPtr faces;

        public uint uvsSize;
        public IntPtr uvs;

        public uint normalsSize;
        public IntPtr normals;

        public uint colorsSize;
        public IntPtr colors;

        public uint shellChildsSize;
        public IntPtr shellChilds;

        /// <summary>
        /// Only 1 counts as a mesh; 0 or any other value marks a container of child shells.
        /// </summary>
        public bool IsMesh()
        {
            if (isMesh == 1)
                return true;
            else
                return false;
        }
    }
}
