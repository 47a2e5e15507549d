// Stand-in for ReaderLib, the native survey file reader library (vendor multibeam, laser and side-scan formats)
// whose scans the importer receives through callbacks. The library can't be had, so this reader knows no format:
// every file is refused with a NotSupportedException, which the importer reports as a read error.
using System;
using System.IO;

namespace ReaderLib
{
    public unsafe delegate void onScanDataDel(int time, int E, int N, int nBeams, uint timeHeadMask, int* x_cm, int* y_cm, int* z_cm, byte* flags);
    public unsafe delegate void onScanDataDel2(int time, uint timeHeadMask, int nBeams, double* x_m, double* y_m, double* z_m, float* range_sec, float* angle_deg, float* intensity, byte* flags);
    public unsafe delegate void onLaserDataDel(int time, uint blockID, int nBeams, double* x_m, double* y_m, double* z_m, float* range, float* angle, float* intensity, byte* q);
    public unsafe delegate void onSideScanDel(int time, int E, int N, int nPoints, int* x_cm, int* y_cm, ushort* intensity, float* range_sec, float* angle_deg);
    public unsafe delegate void onSideScanDel2(int time, int nPoints, double* x_m, double* y_m, float* intensity, float* range_sec, float* angle_deg);
    public unsafe delegate void onUniformDel(void* data);
    /// <summary>Progress in percent; returning false asks the reader to stop.</summary>
    public delegate bool onProgressDel(int progress);
    /// <summary>A position of the track: easting, northing, depth, KP, heading, pitch, roll, tide; time in ms.</summary>
    public delegate void onTrackDataDel(double E, double N, double depth, double kp, double heading, double pitch, double roll, double tide, int time);
    /// <summary>A pipe position found by a pipe tracker: x, y, z, KP, quality; time in ms.</summary>
    public delegate void onPipePositionDel(double x, double y, double z, double kp, int q, int time);
    /// <summary>A pipe tracker record with its tracker's own integer and float values.</summary>
    public unsafe delegate void onPipeDataDel(double x, double y, double z, double kp, int time, int seq, int version, int* intArray, float* floatArray);

    public class WReader
    {
        public event onScanDataDel onScanData;
        public event onScanDataDel2 onScanData2;
        public event onLaserDataDel onLaserData;
        public event onSideScanDel onSideScan;
        public event onSideScanDel2 onSideScan2;
        public event onUniformDel onUniform;
        public event onProgressDel onProgress;
        public event onTrackDataDel onTrackData;
        public event onPipePositionDel onPipePosition;
        public event onPipeDataDel onPipeData;

        /// <summary>Reads the file with positions projected by the given map projection.</summary>
        public void readFileProj(string fileName, double latitude, double longitude, double scale, double easting, double northing,
            double inverseFlattening, double semiMajor, int projectionType, double firstParallel, double secondParallel, byte zone)
        {
            readFile(fileName, "");
        }

        public void readFile(string fileName, string options)
        {
            if (!File.Exists(fileName))
                throw new FileNotFoundException("File not found", fileName);
            throw new NotSupportedException("Unknown survey file format: " + Path.GetFileName(fileName));
        }
    }
}
