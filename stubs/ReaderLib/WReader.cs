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

    public class WReader
    {
        public event onScanDataDel onScanData;
        public event onScanDataDel2 onScanData2;
        public event onLaserDataDel onLaserData;
        public event onSideScanDel onSideScan;
        public event onSideScanDel2 onSideScan2;
        public event onUniformDel onUniform;
        public event onProgressDel onProgress;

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
