/*
 * Stores per-sensor calibration (an offset vector, a calibration matrix and a rotation matrix) in
 * a text file with one line per sensor, in the form NAME=OFFSET:x,y,z;CALIB_M:nine
 * values;ROT_M:nine values. Loads read the file on the caller's thread and parse the first line
 * whose name matches. Saves only enqueue an update and signal an event, and a thread-pool loop
 * started by Initialize drains the queue. Under a lock, that loop merges each update into the file
 * by reading all lines, replacing the three fields of one sensor and writing the lines back. All
 * state is static, so every instance shares one queue, one event and one stop flag.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using System.Threading;
using System.Collections.Concurrent;

namespace NaviModel.ROV_Protocols.Calibrators.Calibration_Parameters
{
    class CalibrationParametersToFileParser : IReadWriteCalibrationParameters, IDisposable
    {
        /// <summary>
        /// Static stop flag read by every WriteHandler loop, so Dispose on any instance stops the
        /// handlers of all instances once the queue is empty.
        /// </summary>
        private static bool writeHandlerShouldRun = false;
        /// <summary>
        /// Sensor keys written before '=' and field names written before ':' in each file line.
        /// </summary>
        private const string AccelerometerName = "ACC";
        private const string GyroscopeName = "GYR";
        private const string OffsetName = "OFFSET";
        private const string CalibMatrixName = "CALIB_M";
        private const string RotMatrixName = "ROT_M";
        /// <summary>
        /// Updates waiting for the background writer, in the order the Save methods were called.
        /// </summary>
        private static ConcurrentQueue<CalibrationUpdate> pendingUpdates = new ConcurrentQueue<CalibrationUpdate>();
        /// <summary>
        /// Auto-reset, so several Set calls before a wait release only one WaitOne; WriteHandler
        /// therefore checks the queue itself rather than counting signals.
        /// </summary>
        private static AutoResetEvent writeUpdateSignal = new AutoResetEvent(false);
        /// <summary>
        /// Serialises the read-merge-write cycle in Write, since each constructor call starts
        /// another handler that may run Write at the same time.
        /// </summary>
        private static object writeLock = new object();

        public CalibrationParametersToFileParser()
        {
            // Every new instance starts one more background handler, because Initialize queues
            // WriteHandler unconditionally.
            Initialize();
        }

        public static void Initialize()
        {
            writeHandlerShouldRun = true;
            // Creating the file when it is absent lets the handler's later reads in Write open an
            // existing file.
            ThreadPool.QueueUserWorkItem(WriteHandler);
            string calibrationFile = GetCalibrationFile();
            if (!File.Exists(calibrationFile))
            {
                File.Create(calibrationFile).Dispose();
            }
        }

        public CalibrationOutput GetAccelerometerCalibrationOutput()
        {
            // Reads the file again on each call, so a Save still waiting in the queue is not yet
            // visible here.
            return LoadParameters(GetCalibrationFile(), AccelerometerName);
        }

        public CalibrationOutput GetGyroscopeCalibrationOutput()
        {
            return LoadParameters(GetCalibrationFile(), GyroscopeName);
        }

        public CalibrationOutput GetMagnetometerCalibrationOutput(string name = "Default Magnetometer")
        {
            // Any string works as a key, so Save and Get must be given the same name to reach the
            // same line.
            return LoadParameters(GetCalibrationFile(), name);
        }

        public void SaveAccelerometerCalibrationOutput(CalibrationOutput calibration)
        {
            // Returns at once; the file changes later on the handler thread, and failures there
            // are not reported to the caller.
            pendingUpdates.Enqueue(new CalibrationUpdate(AccelerometerName, calibration));
            writeUpdateSignal.Set();            
        }

        public void SaveGyroscopeCalibrationOutput(CalibrationOutput calibration)
        {
            pendingUpdates.Enqueue(new CalibrationUpdate(GyroscopeName, calibration));
            writeUpdateSignal.Set();
        }

        public void SaveMagnetometerCalibrationOutput(CalibrationOutput calibration, string name = "Default Magnetometer")
        {
            pendingUpdates.Enqueue(new CalibrationUpdate(name, calibration));
            writeUpdateSignal.Set();
        }

        public EMatrix GetBoardOrientation()
        {
            throw new NotImplementedException();
        }

        public void SaveBoardOrientation(EMatrix rotationMatrix)
        {
            throw new NotImplementedException();
        }

        private static CalibrationOutput LoadParameters(string calibrationFile, string sensorName)
        {
            CalibrationOutput output = new CalibrationOutput();

            // Returns the parameterless CalibrationOutput when there is no file, and also when no
            // line carries sensorName.
            if (!File.Exists(calibrationFile))
            {
                return output;
            }

            using (StreamReader reader = EFile.readTextFile(calibrationFile))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // A line without '=' yields a single element that never matches a sensor key
                    // other than the whole line, so such a line is skipped.
                    string[] calibParameters = line.Split('=');
                    if (calibParameters[0] != sensorName)
                    {
                        continue;
                    }

                    // Only the first matching line counts; later lines with the same key are
                    // ignored, just as Write keeps only the first.
                    output = ParseCalibParameters(calibParameters[1]);
                    break;
                }
                reader.Close();
            }

            return output;
        }

        private static CalibrationOutput ParseCalibParameters(string paramLine)
        {
            // Starting values stay in place for any field that is missing or fails to parse, so a
            // partly broken line still gives a full result.
            EMatrix offset = new EMatrix(3, 1);
            EMatrix calibMatrix = EMatrix.Eye(3);
            EMatrix rotMatrix = EMatrix.Eye(3);

            // Fields can appear in any order, and unknown field names are ignored.
            string[] parameters = paramLine.Split(';');
            foreach (string param in parameters)
            {
                string[] nameValuePair = param.Split(':');

                try
                {
                    string name = nameValuePair[0];
                    string[] values = nameValuePair[1].Split(',');
                    if (name == OffsetName)
                    {
                        // Invariant culture makes '.' the decimal mark, so it cannot clash with
                        // the ',' that separates values.
                        offset[0, 0] = double.Parse(values[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
                        offset[1, 0] = double.Parse(values[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
                        offset[2, 0] = double.Parse(values[2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else if (name == CalibMatrixName)
                    {
                        // Fills row-major: for example i = 5 gives row 5 / 3 = 1 and column 5 % 3
                        // = 2; entries parsed before a failure are kept.
                        for (int i = 0; i < calibMatrix.Length; i++)
                        {
                            calibMatrix[i / 3, i % 3] = double.Parse(values[i], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
                        }
                    }
                    else if (name == RotMatrixName)
                    {
                        for (int i = 0; i < calibMatrix.Length; i++)
                        {
                            rotMatrix[i / 3, i % 3] = double.Parse(values[i], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
                        }
                    }
                }
                catch (Exception)
                {
                    // A field with no ':' or with too few or non-numeric values is skipped, and
                    // parsing goes on with the next field.
                    continue;
                }
            }

            return new CalibrationOutput(calibMatrix, offset, rotMatrix);
        }

        private static void Write(CalibrationUpdate calibrationUpdate)
        {
            lock (writeLock)
            {
                string calibrationFile = GetCalibrationFile();

                Dictionary<string, string> sensorCalibLines = new Dictionary<string, string>();
                // Blank lines are dropped, and for duplicate keys only the first line survives, so
                // the rewrite removes later duplicates.
                using (StreamReader reader = EFile.readTextFile(calibrationFile))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (string.IsNullOrWhiteSpace(line))
                        {
                            continue;
                        }

                        string sensorName = line.Split('=')[0];
                        if (!sensorCalibLines.ContainsKey(sensorName))
                        {
                            sensorCalibLines.Add(sensorName, line);
                        }
                    }
                    reader.Close();
                }

                if (!sensorCalibLines.ContainsKey(calibrationUpdate.SensorName))
                {
                    // A sensor saved for the first time starts from a default line, so
                    // GetUpdatedLine always finds all three field names in it.
                    sensorCalibLines.Add(calibrationUpdate.SensorName, CreateDefaultLine(calibrationUpdate.SensorName));
                }

                // Each call replaces one field in the stored line, and the next call works on that
                // result, so the three fields are rewritten one after another.
                string newLine = GetUpdatedLine(sensorCalibLines[calibrationUpdate.SensorName], OffsetName, calibrationUpdate.Calibration.Offset);
                sensorCalibLines[calibrationUpdate.SensorName] = newLine;

                newLine = GetUpdatedLine(sensorCalibLines[calibrationUpdate.SensorName], CalibMatrixName, calibrationUpdate.Calibration.CalibrationMatrix);
                sensorCalibLines[calibrationUpdate.SensorName] = newLine;

                newLine = GetUpdatedLine(sensorCalibLines[calibrationUpdate.SensorName], RotMatrixName, calibrationUpdate.Calibration.RotationMatrix);
                sensorCalibLines[calibrationUpdate.SensorName] = newLine;

                WriteToFile(calibrationFile, sensorCalibLines);
            }
        }

        private static string CreateDefaultLine(string sensorName)
        {
            // Text with a zero offset and identity calibration and rotation matrices, holding
            // every field GetUpdatedLine needs to find.
            return sensorName + "=OFFSET:0,0,0;CALIB_M:1,0,0,0,1,0,0,0,1;ROT_M:1,0,0,0,1,0,0,0,1";
        }

        /// <summary>
        /// The line must already contain parameterName, since IndexOf returning -1 would make
        /// Substring throw. It keeps everything before the field and everything from the next ';'
        /// on, and rebuilds only the field between them.
        /// </summary>
        private static string GetUpdatedLine(string line, string parameterName, EMatrix value)
        {
            int paramIndex = line.IndexOf(parameterName);
            // Searching from paramIndex finds the ';' that ends this field, not one from an
            // earlier field.
            int endParamIndex = line.IndexOf(';', paramIndex); // -1 if is last value

            string lineStart = line.Substring(0, paramIndex);
            string lineEnd = "";
            if (endParamIndex != -1)
            {
                lineEnd = line.Substring(endParamIndex);
            }
            
            // Get value as string
            string valueStr = "";
            // Each value is rounded to four decimals and joined with commas; for example an offset
            // of 1.23456, 2, 3 turns the slice between "ACC=" and ";CALIB_M:..." into
            // "OFFSET:1.2346,2,3".
            for (int i = 0; i < value.Length; i++)
            {
                if (i == value.Length - 1) //last value, i.e. no comma after the value
                {
                    valueStr += string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}", Math.Round(value.ElementAt(i), 4));
                }
                else
                {
                    valueStr += string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},", Math.Round(value.ElementAt(i), 4));
                }
            }

            string paramNameAndValue = parameterName + ":" + valueStr;

            return lineStart + paramNameAndValue + lineEnd;
        }

        private static void WriteToFile(string path, Dictionary<string, string> lines)
        {
            string newFileText = "";
            // Each stored line is written followed by CRLF, so LoadParameters and Write read one
            // sensor per line.
            foreach (string line in lines.Values)
            {
                newFileText += line + "\r\n"; //newline
            }

            using (StreamWriter newTask = EFile.writeFile(path, true))
            {
                newTask.Write(newFileText);
                newTask.Flush();
                newTask.Close();
            }
        }

        private static string GetCalibrationFile()
        {
            string rov = Utility.GetROVType();
            // Maps the simulator and an unknown ROV type (null) onto fixed folder names, so each
            // ROV type reads and writes one file per type.
            if (rov == "Simulator")
            {
                rov = "BlueROV2";
            }
            if (rov == null)
            {
                rov = "VideoRayDefender";
            }

            return EUtil.GetProgramDataFolder() + "\\DefaultProjects\\" + rov + "\\"
                        + "calib_prms.txt";
        }

        private static void WriteHandler(object o)
        {
            // Keeps running after the stop flag clears until the queue is empty, so saves made
            // before Dispose still reach the file.
            while (writeHandlerShouldRun || pendingUpdates.Any())
            {
                if (!pendingUpdates.Any())
                {
                    // Sleeps only when the queue is empty; an update enqueued after the check
                    // still sets the event, so the wait ends.
                    writeUpdateSignal.WaitOne();
                }
                
                // May fail when another handler has already taken the item, which is why the
                // result is checked.
                if (pendingUpdates.TryDequeue(out CalibrationUpdate update))
                {
                    Write(update);
                }

                // After Dispose, updates still in the queue are written before the loop exits.
                if (pendingUpdates.Any())
                {
                    writeUpdateSignal.Set();
                }
            }

            // Pass the wake-up on so any other waiting handler also sees the stop flag.
            writeUpdateSignal.Set();
        }

        public void Dispose()
        {
            // Clears the shared flag and wakes a waiting handler so it sees the flag; pending
            // updates are still written before the handler exits.
            writeHandlerShouldRun = false;
            writeUpdateSignal.Set();
        }

        public void GetBoardOrientation(NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information.IComplexSensor board, Action<Guid, CalibrationOutput> onReceiveCallback)
        {
            throw new NotImplementedException();
        }

        public void GetAccelerometerCalibrationOutput(NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information.ICalibratableAccelerometer calibratableAccelerometer, Action<Guid, CalibrationOutput> onReceiveCallback)
        {
            throw new NotImplementedException();
        }

        public void GetGyroscopeCalibrationOutput(NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information.ICalibratableGyroscope calibratableGyroscope, Action<Guid, CalibrationOutput> onReceiveCallback)
        {
            throw new NotImplementedException();
        }

        public void GetMagnetometerCalibrationOutput(NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information.ICalibratableMagnetometer calibratableMagnetometer, Action<Guid, CalibrationOutput> onReceiveCallback)
        {
            throw new NotImplementedException();
        }

        public bool SaveBoardOrientation(EMatrix rotationMatrix, NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information.IComplexSensor board)
        {
            throw new NotImplementedException();
        }

        public bool SaveAccelerometerCalibrationOutput(NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information.ICalibratableAccelerometer calibratableAccelerometer)
        {
            throw new NotImplementedException();
        }

        public bool SaveGyroscopeCalibrationOutput(NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information.ICalibratableGyroscope calibratableGyroscope)
        {
            throw new NotImplementedException();
        }

        public bool SaveMagnetometerCalibrationOutput(NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information.ICalibratableMagnetometer calibratableMagnetometer)
        {
            throw new NotImplementedException();
        }

        public void GetMagneticDeclination(NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information.IComplexSensor board, Action<Guid, double> onReceiveCallback)
        {
            throw new NotImplementedException();
        }

        public bool SaveMagneticDeclination(double magneticDeclination, NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information.IComplexSensor board)
        {
            throw new NotImplementedException();
        }
    }
}
