/*
 * Reads point clouds out of Alembic (.abc) files, and writes copies of those files with a new geo
 * transformation, by calling a native library through P/Invoke. Reading gets one pointer to a
 * PointCloudDTO and copies it into managed memory. It then follows the DTO's inner pointers to
 * copy the points, colors, geo transformation and camera positions into an AlembicPointCloud. Each
 * native pointer is handed to DeletePtr right after its contents are copied. Read failures are
 * logged and return null, while write failures throw.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Alvetro.Common.MGeometry;
using PhotogrammetryUtils.Alembic.Models;

namespace PhotogrammetryUtils.Alembic
{
    public class AlembicUtil
    {
        #region DllImports
        /// <summary>
        /// Relative path shared by every import below; each import also asks the loader to search
        /// the assembly's directory.
        /// </summary>
        const string DllImport = @".\AlembicReader\AlembicReader.dll";
        /// <summary>
        /// Returns a pointer to a PointCloudDTO, or IntPtr.Zero, which the read wrapper treats as
        /// failure.
        /// </summary>
        [DllImport(DllImport, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint ="ReadPointCloudFromAlembicFile")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        static private extern IntPtr ReadPointCloudFromAlembicFile(string alembicFileFullPath);

        /// <summary>
        /// Every pointer read by the helpers below is passed here once its contents have been
        /// copied; the returned value is ignored.
        /// </summary>
        [DllImport(DllImport, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint ="DeletePtr")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        static private extern IntPtr DeletePtr(IntPtr ptr);

        [DllImport(DllImport, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint ="DeletePtrArray")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        static private extern IntPtr DeletePtrArray(IntPtr ptr);

        /// <summary>
        /// Exports an alembic file path to a new alembic file path with given geo transformation matrix.
        /// </summary>
        /// <param name="alembicFileFullPath">The full path of the existing Alembic file.</param>
        /// <param name="alembicFileFullOutputPath">The full path of the new Alembic file.</param>
        /// <param name="geoTransformation">The geo transformation array of length 16.</param>
        /// <returns>An integer which will be 0 if everything worked.</returns>
        [DllImport(DllImport, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint ="WriteAlembicFileWithGeoTransformation")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern int WriteAlembicFileWithGeoTransformation(string alembicFileFullPath, string alembicFileFullOutputPath, double[] geoTransformation, int geoTransformationArraySize);
        #endregion

        /// <summary>
        /// Reads the given Alembic file path and returns the point cloud which is found on it.
        /// </summary>
        /// <param name="alembicFileFullPath">The full file path of the Alembic file (.abc)</param>
        /// <returns>AlembicPointCloud</returns>
        public static AlembicPointCloud ReadPointCloudFromAlembicFileWrapper(string alembicFileFullPath)
        {
            // A missing input file is logged and yields null here, whereas the write wrapper
            // throws FileNotFoundException for the same case.
            if (!File.Exists(alembicFileFullPath))
            {
                return ShowFailedMessageBox("Unable to locate Alembic file (.abc). No such file or directory exists.", alembicFileFullPath);
            }
            IntPtr ptr = ReadPointCloudFromAlembicFile(alembicFileFullPath);
            if (ptr.Equals(IntPtr.Zero))
            {
                // Nothing was returned, so there is nothing to hand to DeletePtr.
                return ShowFailedMessageBox("Unable to read Alembic file (.abc).", alembicFileFullPath);
            }
            try
            {
                // The DTO is copied and ptr is handed to DeletePtr here, before errorCode is
                // checked, so ptr must not be used after this line.
                var pointCloudDTO = GetStructureFromIntPtr<PointCloudDTO>(ptr);
                // Only -1 and -2 are rejected; any other code, including 0, goes on to read the
                // arrays.
                if (pointCloudDTO.errorCode == -1)
                {
                    return ShowFailedMessageBox("No point cloud was found in the Alembic file (.abc).", alembicFileFullPath);
                }
                else if (pointCloudDTO.errorCode == -2)
                {
                    return ShowFailedMessageBox("The provided Alembic file (.abc) is invalid.", alembicFileFullPath);
                }
                   
                // Members are evaluated in the order written. Each helper copies its data before
                // releasing the pointers, and pointsSize and colorsSize are read independently, so
                // the two arrays need not have the same length.
                var alembicPointCloud = new AlembicPointCloud
                {
                    points = GetStructureArrayFromIntPtr<Point3D>(pointCloudDTO.points, pointCloudDTO.pointsSize),
                    colors = GetStructureArrayFromIntPtr<ColorRGB>(pointCloudDTO.colors, pointCloudDTO.colorsSize),
                    geoTransformation = GetStructureFromIntPtr<GeoTransformation>(pointCloudDTO.geoTransformation),
                    cameraPositions = GetCameraPositionArrayFromIntPtr(pointCloudDTO.cameraPositions, pointCloudDTO.cameraPositionsSize)
                };
                // An empty point array counts as failure even when colors or camera positions were
                // read.
                if (!alembicPointCloud.points.Any())
                {
                    return ShowFailedMessageBox("Unable to parse points from Alembic file (.abc).", alembicFileFullPath);
                }
                return alembicPointCloud;
            }
            catch(Exception ex)
            {
                // Any failure while copying is wrapped here, including a FormatException from an
                // unparsable camera timestamp.
                throw new Exception("Failed while parsing Alembic file (.abc).", ex);
            }            
        }

        /// <summary>
        /// intPtrs points to intPtrsSize pointers, each to a CameraPositionDTO; for a size of 2,
        /// two pointers are copied, converted and released, then the outer block is released.
        /// </summary>
        private static CameraPosition[] GetCameraPositionArrayFromIntPtr(IntPtr intPtrs, ulong intPtrsSize)
        {
            IntPtr[] structureIntPtrsArray = new IntPtr[intPtrsSize];

            // Copies intPtrsSize pointer-sized values; with a size of 0 the loop is skipped, but
            // intPtrs is still passed to DeletePtr.
            Marshal.Copy(intPtrs, structureIntPtrsArray, 0, structureIntPtrsArray.Length);

            var cameraPositions = new CameraPosition[intPtrsSize];

            for (int i = 0; i < structureIntPtrsArray.Length; i++)
            {
                var cameraPositionDTO = Marshal.PtrToStructure<CameraPositionDTO>(structureIntPtrsArray[i]);
                cameraPositions[i] = ConvertFromCameraPositionDtoToCameraPosition(cameraPositionDTO);
                // Released only after conversion, which reads the DTO's timestamp pointer and
                // releases that pointer too.
                DeletePtr(structureIntPtrsArray[i]);
            }
            DeletePtr(intPtrs);
            return cameraPositions;
        }

        /// <summary>
        /// T must have a sequential layout matching the native struct; for Point3D with pointsSize
        /// 3, three pointers are each read as three doubles.
        /// </summary>
        private static T[] GetStructureArrayFromIntPtr<T>(IntPtr intPtrs, ulong intPtrsSize)
        {
            IntPtr[] structureIntPtrsArray = new IntPtr[intPtrsSize];

            Marshal.Copy(intPtrs, structureIntPtrsArray, 0, structureIntPtrsArray.Length);

            var structures = new T[intPtrsSize];

            for(int i = 0; i < structureIntPtrsArray.Length; i++)
            {
                structures[i] = Marshal.PtrToStructure<T>(structureIntPtrsArray[i]);
                DeletePtr(structureIntPtrsArray[i]);
            }
            DeletePtr(intPtrs);
            return structures;
        }

        /// <summary>
        /// After this call intPtr must not be read again.
        /// </summary>
        private static T GetStructureFromIntPtr<T>(IntPtr intPtr)
        {
            var geoTransformation = Marshal.PtrToStructure<T>(intPtr);
            DeletePtr(intPtr);
            return geoTransformation;
        }

        private static string GetStringFromIntPtr(IntPtr intPtr)
        {
            // Reads bytes up to the first null terminator; IntPtr.Zero yields null, which the
            // caller treats as having no timestamp.
            var str = Marshal.PtrToStringAnsi(intPtr);
            DeletePtr(intPtr);
            return str;
        }

        private static CameraPosition ConvertFromCameraPositionDtoToCameraPosition(CameraPositionDTO cameraPositionDTO)
        {
            DateTime? timeStamp = null;
            var timeStampString = GetStringFromIntPtr(cameraPositionDTO.timeStamp);
            if (!string.IsNullOrEmpty(timeStampString))
            {
                // Uses the current culture's date format and throws FormatException on text it
                // cannot parse.
                timeStamp = DateTime.Parse(timeStampString);
            }

            // The nine values are added in the order a11, a12, a13, a21 and so on through a33.
            var rotation = new EMatrix(3, 3)
            {
                cameraPositionDTO.a11,
                cameraPositionDTO.a12,
                cameraPositionDTO.a13,
                cameraPositionDTO.a21,
                cameraPositionDTO.a22,
                cameraPositionDTO.a23,
                cameraPositionDTO.a31,
                cameraPositionDTO.a32,
                cameraPositionDTO.a33
            };

            // The fourth row of the native matrix, a41 to a43, becomes the camera center.
            var center = new EVector3D
            {
                x = cameraPositionDTO.a41,
                y = cameraPositionDTO.a42,
                z = cameraPositionDTO.a43
            };

            return new CameraPosition {
                timeStamp = timeStamp,
                rotation = rotation,
                center = center
            };
        }

        /// <summary>
        /// Logs the message and the file path through the platform, then returns null so that
        /// callers can return its result directly.
        /// </summary>
        private static AlembicPointCloud ShowFailedMessageBox(string message, string fullFilePath)
        {
            cmdUtils.GetPlatform().LogMessage(message + "\n\nFile: " + fullFilePath);
            return null;
        }

        /// <summary>
        /// Exports an alembic file path to a new alembic file path with given geo transformation matrix.
        /// </summary>
        /// <param name="alembicFileFullPath">The full path of the existing Alembic file.</param>
        /// <param name="alembicFileFullOutputPath">The full path of the new Alembic file.</param>
        /// <param name="geoTransformation">The geo transformation matrix of the new Alembic file.</param>
        public static void WriteAlembicFileWithGeoTransformationWrapper(string alembicFileFullPath,
            string alembicFileFullOutputPath,
            EMatrix geoTransformation)
        {
            if (!File.Exists(alembicFileFullPath))
            {
                throw new FileNotFoundException("Unable to locate Alembic file (.abc). No such file or directory exists.", alembicFileFullPath);
            }
            // The length is passed alongside the array so the native side can check it; a 3x3
            // matrix would give 9 and lead to code -3.
            var doubleArrayGeoTransformation = geoTransformation.ToArray();
            var result = WriteAlembicFileWithGeoTransformation(alembicFileFullPath, alembicFileFullOutputPath, doubleArrayGeoTransformation, doubleArrayGeoTransformation.Length);
            // 0 means success, and any other code not listed, including -1, ends in the generic
            // exception.
            if(result == -2)
            {
                throw new Exception("Invalid alembic file.");
            }else if(result == -3)
            {
                throw new Exception("Invalid geo transformation matrix length. Must be of size 16.");

            }else if(result == -4)
            {
                throw new Exception("Invalid file full output path.");

            }else if(result != 0)
            {
                throw new Exception("Unhandled exception occured while writing GeoTransformation to alembic file.");
            }
        }
    }
}
