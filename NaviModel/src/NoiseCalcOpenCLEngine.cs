/*
 * Runs a point-cloud cleaning method over the nodes of an EC3D.OpenClDto, splitting them into
 * batches that fit a point budget and collecting one float result per point. setupNoiseCalculation
 * lets one caller in at a time, chooses the OpenCL platform and device index, then calls
 * NoiseRemoveCalculation, which sizes the result array and feeds nodes one by one to
 * SetupInformationArray. That method adds each node to the pending batch. When the next node would
 * overflow the budget, it hands the batch to CalculatePointsWithOpenCL, which adds touching
 * neighbour nodes, flattens everything into arrays for method.DoCalculation and reports engine
 * errors. The batch lists, counters and write offset are shared by ref between these calls, and a
 * final call after the loop processes whatever batch is left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EOpenCL.OpenCL;
using Alvetro.Utils;
using Alvetro.Common.MGeometry;

namespace NaviModel
{
    public class NoiseCalcOpenCLEngine
    {
        /// <summary>
        /// One engine per instance, created with the object. Its platform list drives device
        /// selection, and the same instance is passed on as the calculation engine, so
        /// SetupInformationArray's use of this field and of its parameter refer to one object.
        /// </summary>
        EOpenCL.OpenCL.EOpenCLEC3DEngine calculationEngine = new EOpenCL.OpenCL.EOpenCLEC3DEngine();
        /// <summary>
        /// Read and written only while _mut is held.
        /// </summary>
        private bool isCalculating = false;
        /// <summary>
        /// Makes setupNoiseCalculation run for one thread at a time: a second thread blocks in
        /// WaitOne until the first releases it. A Mutex can be taken again by the thread that
        /// already owns it, so isCalculating is what catches a nested call from that same thread.
        /// </summary>
        System.Threading.Mutex _mut = new System.Threading.Mutex();

        /// <summary>
        /// Returns the per-point result values and the number of result slots filled, or null when
        /// a call on this thread is already running or no usable OpenCL platform exists. When the
        /// calculation runs, cameraPosition is overwritten with the camera target used for
        /// nearest-first preview ordering, or with a zero vector otherwise. With CLI set, the saved
        /// platform is neither read nor stored, and option lookups further down are skipped.
        /// </summary>
        public Tuple<float[], int> setupNoiseCalculation(EC3D.OpenClDto dto, EC3D.CleaningMethod method, ref EVector3D cameraPosition, bool applyChange, bool CLI = false, progressCallback cb = null, double progress = 0, string progressMsg = "EC-3D calculation")
        {
            // The mutex is released on every return below, and isCalculating is cleared on every
            // return after it is set, so an early return does not leave later calls on this
            // instance reporting an ongoing calculation.
            _mut.WaitOne();
            // The warning is sent to the UI thread through MF_Invoke. This branch returns before
            // the try block, so it releases the mutex itself and leaves the flag of the running
            // call untouched.
            if (isCalculating)
            {
                GlobalSingleton.MF_Invoke(delegate
                {
                    EMessageBox.ShowWarning("OpenCL is already calculating. This could be caused by missing OpenCL.dll. There is more information under EC-3D in the manual.", "Wait for calculation to complete");
                });
                _mut.ReleaseMutex();
                return null;
            }
            isCalculating = true;
            try
            {
            // Counts only the platforms that have a device list, not all platforms, and stays 0
            // when no label matches.
            int selectedDevice = 0;
            string selectedPlatform = null;
            if (!CLI)
            {
                selectedPlatform = GlobalSingleton.NaviModelOptions.GetGeneralSettings().m_selectedPlatform;
            }
            // In CLI mode, or when no platform has been saved yet, a label is built for every
            // platform with devices and one is chosen automatically.
            if (selectedPlatform == null)
            {
                List<string> platformList = new List<string>();
                if (calculationEngine == null) { return NoValidCalcEngine(); }
                if (calculationEngine.PlatformAndDeviceList == null) { return NoValidCalcEngine(); }
                foreach (PlatformInformationOpenCL platform in calculationEngine.PlatformAndDeviceList)
                {
                    // Each label is the platform name and its first device name, each with its
                    // last character dropped, joined by ": ". The matching loop below rebuilds the
                    // same form, so both places must change together.
                    if (platform.DeviceInformationList != null) { platformList.Add(platform.PlatformName.Substring(0, platform.PlatformName.Length - 1) + ": " + platform.DeviceInformationList[0].DeviceName.Substring(0, platform.DeviceInformationList[0].DeviceName.Length - 1)); }
                }
                // Only logged, with no dialog, unlike the engine checks around it.
                if (platformList.Count == 0)
                {
                    GlobalSingleton.LogError("No OpenCL platform, stopping");
                    return null;
                }
                //prefer a non-Intel platform, if there are more than one platforms
                if (platformList.Count > 1)
                    selectedPlatform = (platformList.FirstOrDefault(x => !x.ToLower().Contains("intel")));

                // The match on "intel" ignores case. With a single platform the search is skipped,
                // and when every label mentions it FirstOrDefault yields null, so in both cases
                // the first label is used.
                if (selectedPlatform == null)
                   selectedPlatform = platformList[0];

                // Saving the chosen label makes later GUI runs skip auto-selection.
                if (!CLI) { GlobalSingleton.NaviModelOptions.GetGeneralSettings().m_selectedPlatform = selectedPlatform; }
            }
            int counter = 0;
            if (calculationEngine == null || calculationEngine.PlatformAndDeviceList == null) { return NoValidCalcEngine(); }
            // Example: platforms A (devices), B (no device list) and C (devices), with C selected,
            // give counter 1 because B is not counted. A saved label that no longer matches any
            // platform leaves device 0.
            foreach (PlatformInformationOpenCL platform in calculationEngine.PlatformAndDeviceList)
            {
                if (platform.DeviceInformationList != null)
                {
                    if (((platform.PlatformName.Substring(0, platform.PlatformName.Length - 1) + ": " + platform.DeviceInformationList[0].DeviceName.Substring(0, platform.DeviceInformationList[0].DeviceName.Length - 1)).Equals(selectedPlatform)))
                    {
                        selectedDevice = counter;
                        break;
                    }
                    else
                    {
                        counter++;
                    }
                }
            }
            float[] resultValues = null;
            int nodesCalculated = 0;
            // NoiseRemoveCalculation catches its own exceptions, so failed runs still return a
            // result here.
            nodesCalculated = NoiseRemoveCalculation(method, dto, calculationEngine, applyChange, out resultValues, out cameraPosition, CLI, selectedDevice, cb, progress, progressMsg);
            return new Tuple<float[], int>(resultValues, nodesCalculated);
            }
            finally
            {
                isCalculating = false;
                _mut.ReleaseMutex();
            }
        }

        /// <summary>
        /// Warns the user on the UI thread and returns null, the same failure value
        /// setupNoiseCalculation uses for a nested call.
        /// </summary>
        private static Tuple<float[], int> NoValidCalcEngine()
        {
            GlobalSingleton.MF_Invoke(delegate
            {
                EMessageBox.ShowWarning("No valid OpenCL engine could be found. This could be caused by missing OpenCL.dll. There is more information under EC-3D in the manual.", "Please try to restart NaviModel");
            });
            return null;
        }

        /// <summary>
        /// Returns the end offset of the results written into resultValues, which has one slot per
        /// three GlPoints floats over all nodes. Nodes are taken in dto order, or nearest-first to
        /// the camera for a preview, and batched by SetupInformationArray; the remainder goes
        /// through CalculatePointsWithOpenCL after the loop. Any exception is shown to the user and
        /// turned into an empty result with a zero camera position.
        /// </summary>
        private int NoiseRemoveCalculation(EC3D.CleaningMethod method, EC3D.OpenClDto dto, EOpenCLEC3DEngine eOpenClec3DEngine, bool applyChange, out float[] resultValues, out EVector3D CameraPosition, bool CLI = false, int activeDeviceNumber = 0, progressCallback cb = null, double progress = 0, string progressMsg = "EC-3D calculation")
        {
            try
            {
                int cellNodeNumber = 0;
                int numberOfPoints = 0;
                CameraPosition = new EVector3D(0, 0, 0);
                // A null dto yields an empty array and 0 before the engine is touched.
                if (dto == null)
                {
                    resultValues = new float[0];
                    return 0;
                }
                foreach (EC3D.OpenClDtoInfo nodeInformation in dto.DataBag)
                {
                    if (nodeInformation.Info != null)
                    {
                        cellNodeNumber += (int)nodeInformation.Info.GlPointLength;
                        numberOfPoints++;
                    }
                }

                // OpenCL settings
                double totalNodes = 8388608;

                // Sets the point budget per batch. CLI runs keep the default. GUI runs take it
                // from the OpenCL performance option: Low 1048576, Medium 8388608, High 67108864.
                // Methods with IsOpenCl false always get 67108864.
                if (!CLI)
                {
                    if (calculationEngine == null)
                    {
                        GlobalSingleton.MF_Invoke(delegate
                {
                    EMessageBox.ShowWarning("There could not be found a valid OpenCL engine for the calculation." + Environment.NewLine + "Please look at the html help file if first time running the calculation." + Environment.NewLine + "Otherwise try to restart NaviModel to use OpenCL and either select a smaller area " + Environment.NewLine + "or change setting in Tools->Options...->OpenCL", "OpenCL error");
                });
                        resultValues = new float[0];
                        return 0;
                    }
                    switch (GlobalSingleton.NaviModelOptions.GetGeneralSettings().m_eOpenCLPerformanceSetting)
                    {
                        case NaviModelOptions.GeneralSettings.OpenCLPerformanceSetting.Low:
                            totalNodes = 1048576;
                            break;
                        case NaviModelOptions.GeneralSettings.OpenCLPerformanceSetting.Medium:
                            totalNodes = 8388608;
                            break;
                        case NaviModelOptions.GeneralSettings.OpenCLPerformanceSetting.High:
                            totalNodes = 64 * 1024 * 1024;
                            break;
                        default:
                            break;
                    }

                    if (!method.IsOpenCl)
                    {
                        totalNodes = 64 * 1024 * 1024;
                    }
                }

                long MaxMemmoryAlloc = (long)eOpenClec3DEngine.ActiveDevice.DeviceInformationList[0].MaxMemAllocSize;

                // Dims must be the total point length in all cuboids. Since we should only use one integer as indices.
                int MaxPointNumber = (int)totalNodes;

                //Setup information arrays
                List<int[]> informationPoints = new List<int[]>();        //infomation about each cuboid, where it starts in cellNodeNumber, the actual number of points in the cuboid and size related to other cuboids
                List<float[]> pointList = new List<float[]>();            //The point cloud points
                List<double[]> globalPointList = new List<double[]>();
                List<EC3D.XyzPointInfo> pointInfoList = new List<EC3D.XyzPointInfo>();   //information about the cuboids, X,Y,Z,size 
                int cnter = 0;
                int pointCnt = 0;
                int nodelength = 0;
                List<int> nodePointLengths = new List<int>();
                // Counts every node, including those with null Info. Example: nodes of 300 and 600
                // floats give nodelength 900 and 300 result slots. Results are written
                // contiguously from offset 0, so slots past the returned offset stay 0.
                foreach (EC3D.OpenClDtoInfo cell_node in dto.DataBag)
                {
                    nodelength += cell_node.GlPoints.Length;
                    nodePointLengths.Add(cell_node.GlPoints.Length);
                }
                resultValues = new float[nodelength/3];
                int ukt = 0;
                int addedNodes = 0;
                EVector3D centerPos = new EVector3D();
                bool firstTime = true;
                int destinationIndex = 0;
                List<EVector3D> NodeCenterPosition = new List<EVector3D>();
                int Runs2 = 0;
                int nodeCount = 0;
                int neighbourDestination = 0;
                int nodeInformationCount = 0;
                bool usePonts = true;

                // CLI runs always count as using all points, which rules out the preview branch
                // below.
                if (!CLI)
                {
                    usePonts = GlobalSingleton.NaviModelOptions.GetGeneralSettings().m_UseAllPointsForPreviewCalculation;
                }

                double howMuchToAdd = 1;
                double MaxCnt = dto.DataBag.Count;

                //If need to preview and use pointLimit is set to something different from zero
                if (!applyChange && !usePonts && !method.IsSurface)
                {
                    // Preview path: nodes are sorted by squared horizontal (X, Y) distance to the
                    // camera target, with nodes without Info last, so the preview limit in
                    // SetupInformationArray stops at the nearest nodes. CPos is a copy because C#
                    // does not allow an out parameter inside a lambda.
                    CameraPosition = new EVector3D(GlobalSingleton.glp.Camera.TargetENZ_cm);
                    EVector3D CPos = CameraPosition;
                    foreach (EC3D.OpenClDtoInfo cell_node in dto.DataBag.OrderBy(x => x.Info == null ? double.MaxValue : ((x.Info.X - CPos.X) * (x.Info.X - CPos.X) + (x.Info.Y - CPos.Y) * (x.Info.Y - CPos.Y))))
                    {
                        // The reported value is 2·progress/(k/MaxCnt + progress), with k counting
                        // up from 1 per node. With progress 1 and 4 nodes it falls from 1.6 to
                        // 1.0; with progress 0 it is always 0.
                        cb?.Invoke(2 * (progress / ((howMuchToAdd++ / MaxCnt) + (progress))), progressMsg);
                        // This call passes no lookahead size, so nextNodeCount is -1 and a batch
                        // is flushed only once pointCnt exceeds MaxPointNumber + 1. A true return
                        // means the preview limit was reached.
                        if (SetupInformationArray(method, dto, eOpenClec3DEngine, applyChange, resultValues, cell_node, NodeCenterPosition, MaxPointNumber, ref ukt, ref addedNodes, ref firstTime, ref centerPos, ref destinationIndex, ref informationPoints, ref cnter, ref pointCnt, ref pointList, ref globalPointList, ref pointInfoList, ref Runs2, ref nodeInformationCount, ref nodeCount, ref neighbourDestination, activeDeviceNumber))
                        { break; }
                    }
                }
                else
                {
                    // index starts at 1 so that each call gets the GlPoints length of the
                    // following node; Math.Min gives the last node its own length.
                    int index = 1;
                    foreach (EC3D.OpenClDtoInfo cell_node in dto.DataBag)
                    {
                        cb?.Invoke(2 * (progress / ((howMuchToAdd++ / MaxCnt) + (progress))), progressMsg);
                        // Lookahead flush example: with a budget of 1000, 700 floats pending and a
                        // next node of 400, 1000 < 1100 holds, so the 700 are processed before the
                        // next node joins. A single node larger than the budget still forms its
                        // own batch.
                        if (SetupInformationArray(method, dto, eOpenClec3DEngine, applyChange, resultValues, cell_node, NodeCenterPosition, MaxPointNumber, ref ukt, ref addedNodes, ref firstTime, ref centerPos, ref destinationIndex, ref informationPoints, ref cnter, ref pointCnt, ref pointList, ref globalPointList, ref pointInfoList, ref Runs2, ref nodeInformationCount, ref nodeCount, ref neighbourDestination, activeDeviceNumber, nodePointLengths[Math.Min(index++, nodePointLengths.Count - 1)], CLI))
                        { break; }
                    }
                }

                // Offset after the flushed batches; it becomes the return value if the final batch
                // is not run.
                int nodelengthOld = neighbourDestination;

                // Runs the final batch with the nodes still pending. DBSCAN and methods with
                // IsOpenCl false skip SetupCalculation. nodeCount is passed as the nodelength ref
                // parameter.
                if (!method.IsOpenCl || method is EC3D.DBSCAN || calculationEngine.SetupCalculation(activeDeviceNumber, method.OpenCLFunctionName()))
                {
                    float[] resultPoints = CalculatePointsWithOpenCL(CLI, method, dto, eOpenClec3DEngine, cnter, pointInfoList, informationPoints, pointCnt, centerPos, pointList, destinationIndex, ref nodeInformationCount, ref nodeCount, ref globalPointList);
                    Array.Copy(resultPoints, 0, resultValues, neighbourDestination, resultPoints.Length);
                    nodelengthOld = neighbourDestination + resultPoints.Length;
                }
                // When the engine reports no valid result, an all-zero array keeps its zeros and
                // the user is told to restart. Otherwise the filled values are replaced by a new
                // zeroed array of the same length, while the returned offset stays unchanged.
                if (!calculationEngine.hasValidResult)
                {
                    double totalValue = 0;
                    for(int i = 0; i < resultValues.Length; i++)
                    {
                        totalValue += resultValues[i];
                    }
                    if(totalValue == 0)
                    {
                GlobalSingleton.MF_Invoke(delegate
                    {
                        EMessageBox.ShowWarning("Something has gone wrong in EC-3D. Please save the project and restart NaviModel.", "OpenCL problem");
                    });
                    }
                    else
                    {
                        resultValues = new float[nodelength/3];
                    }
                }
                return nodelengthOld;
            }
            catch (Exception e)
            {
                // Both the log entry and the dialog run through MF_Invoke. The out parameters must
                // be assigned again here, because C# does not count assignments made in the try
                // block.
                GlobalSingleton.MF_Invoke(delegate
                {
                    GlobalSingleton.LogError("Failed to perform noise remove caluclation method with this error message: " + e.Message);
                    EMessageBox.ShowError("Something has gone wrong during EC-3D calculations.\nPlease save the project, restart NaviModel and try again.\nIf problem persists please reach out to customer service with the project folder and detailed steps on how to reproduce the issue.", "EC-3D error");
                });
                resultValues = new float[0];
                CameraPosition = new EVector3D(0, 0, 0);
                return 0;
            }
        }

        /// <summary>
        /// Adds one dto node to the pending batch and flushes the batch when it would overflow.
        /// Returns true only when a preview run has already written more results than the preview
        /// point limit, which ends the caller's loop; the node just added then stays pending for
        /// the caller's final batch. All batch state lives in the caller and arrives by ref.
        /// </summary>
        private bool SetupInformationArray(EC3D.CleaningMethod method, EC3D.OpenClDto dto, EOpenCLEC3DEngine removeNoiseCL, bool applyChange, float[] neighbours, EC3D.OpenClDtoInfo cell_node, List<EVector3D> NodeCenterPosition, int MaxPointNumber, ref int ukt, ref int addedNodes, ref bool firstTime, ref EVector3D centerPos, ref int destinationIndex, ref List<int[]> informationPoints, ref int cnter, ref int pointCnt, ref List<float[]> pointList, ref List<double[]> globalPointList, ref List<EC3D.XyzPointInfo> pointInfoList, ref int runs, ref int nodeInformationCount, ref int nodelength, ref int neighbourDestination, int activeDeviceNumber = 0, int nextNodeCount = -1, bool CLI = false)
        {
            ukt++;

            // In CLI mode the option counts as true, so the preview limit below never applies.
            bool usePointsLimit = true;
            if (!CLI)
            {
                usePointsLimit = GlobalSingleton.NaviModelOptions.GetGeneralSettings().m_UseAllPointsForPreviewCalculation;
            }

            // Nodes without Info are skipped entirely, though they still count in ukt.
            if (cell_node.Info != null)
            {
                addedNodes++;
                // The first node with Info fixes centerPos for the whole run. It is not reset on a
                // flush, so the offsets of every batch refer to the same centre.
                if (firstTime)
                {
                    centerPos = new EVector3D(cell_node.Info.X, cell_node.Info.Y, cell_node.Info.Z);
                    firstTime = false;
                }
                destinationIndex = 0;
                double vectorX = centerPos.x - cell_node.Info.X;
                double vectorY = centerPos.y - cell_node.Info.Y;
                double vectorZ = centerPos.z - cell_node.Info.Z;
                // Six ints per node: start offset within the batch, GlPoints length, size, and the
                // offset from centerPos to the node centre, each cut toward zero by the int cast.
                // Example: centre X 1000 and node X 850.7 give an X offset of 149.
                informationPoints.Add(new int[] { pointCnt, cell_node.GlPoints.Length, (int)cell_node.Info.Size, (int)vectorX, (int)vectorY, (int)vectorZ });//how large is collection
                //Updates the model center position
                NodeCenterPosition.Add(new EVector3D(cell_node.Info.X * 0.01, cell_node.Info.Y * 0.01, cell_node.Info.Z * 0.01));

                pointList.Add(cell_node.GlPoints);
                globalPointList.Add(cell_node.GlobalCoordinates);
                pointCnt = pointCnt + cell_node.GlPoints.Length;
                pointInfoList.Add(cell_node.Info);
                cnter++;

                if ((!applyChange) && (!usePointsLimit) && !method.IsSurface)
                {
                    // neighbourDestination only grows on flushes, so the limit is compared with
                    // results already written, not with points still pending.
                    if(neighbourDestination > GlobalSingleton.NaviModelOptions.GetGeneralSettings().m_PreviewPointNumberLimit)
                        return true;
                }

                // SetupCalculation runs only when a flush is due, because of the short-circuit
                // order. If it returns false, the batch keeps growing and the flush is tried again
                // on the next node.
                if (MaxPointNumber < pointCnt + nextNodeCount && calculationEngine.SetupCalculation(activeDeviceNumber, method.OpenCLFunctionName()))
                {

                    float[] resultPoints = CalculatePointsWithOpenCL(CLI, method, dto, removeNoiseCL, cnter, pointInfoList, informationPoints, pointCnt, centerPos, pointList, destinationIndex, ref nodeInformationCount, ref nodelength, ref globalPointList);

                    // Results go into the shared output at the running offset. All batch lists are
                    // then replaced with new ones and the counters zeroed, so the next node starts
                    // a fresh batch.
                    Array.Copy(resultPoints, 0, neighbours, neighbourDestination, resultPoints.Length);
                    neighbourDestination = neighbourDestination + resultPoints.Length;

                    informationPoints = new List<int[]>();
                    pointList = new List<float[]>();
                    globalPointList = new List<double[]>();
                    pointInfoList = new List<EC3D.XyzPointInfo>();
                    cnter = 0;
                    pointCnt = 0;
                }
            }
            return false;
        }

        /// <summary>
        /// Completes a batch with neighbour nodes and runs the method on it. Each dto node with
        /// Info whose position is not already in the batch is added once if it lies within reach of
        /// any batch node. Neighbours are compared only against the batch's own nodes, as
        /// pointInfoList is not extended. The point, global-coordinate and info arrays are then
        /// joined in list order and passed to DoCalculation with the total node count, the float
        /// count of the own nodes and the own node count.
        /// </summary>
        private static float[] CalculatePointsWithOpenCL(bool CLI, EC3D.CleaningMethod method, EC3D.OpenClDto dto, EOpenCLEC3DEngine removeNoiseCL, int cnter, List<EC3D.XyzPointInfo> pointInfoList, List<int[]> informationPoints, int pointCnt, EVector3D centerPos, List<float[]> pointList, int destinationIndex, ref int nodeInformationCount, ref int nodelength, ref List<double[]> globalPointList)
        {
            // Stores the own-node count before neighbours raise cnter.
            nodeInformationCount = cnter;
            //check for overlapping nodes also ref the activeBox pointlist
            foreach (EC3D.OpenClDtoInfo activeBox in dto.DataBag)
            {
                if (activeBox.Info == null) { continue; }
                List<EC3D.XyzPointInfo> checkedNodes = new List<EC3D.XyzPointInfo>();
                bool nodeExists = false;
                foreach (EC3D.XyzPointInfo pointInfo in pointInfoList)
                {
                    double diffX = pointInfo.X - activeBox.Info.X;
                    double diffY = pointInfo.Y - activeBox.Info.Y;
                    double diffZ = pointInfo.Z - activeBox.Info.Z;
                    // A node counts as already in the batch when its summed absolute coordinate
                    // differences are below 0.000001.
                    if ((Math.Abs(diffX) + Math.Abs(diffY) + Math.Abs(diffZ)) < 0.000001)
                    {
                        nodeExists = true;
                        break;
                    }
                }
                if (!nodeExists)
                {
                    foreach (EC3D.XyzPointInfo pointInfo in pointInfoList)
                    {
                        double diffX = Math.Abs(pointInfo.X - activeBox.Info.X);
                        double diffY = Math.Abs(pointInfo.Y - activeBox.Info.Y);
                        double diffZ = Math.Abs(pointInfo.Z - activeBox.Info.Z);
                        double distSquare = diffX * diffX + diffY * diffY + diffZ * diffZ;
                        // Despite the name, this is a distance: the sum of both nodes' half
                        // diagonals (size·0.5·√3). Example: two nodes of size 100 give 86.60 each,
                        // so centres up to 173.22 apart join, 150 apart is included and 200 apart
                        // is not.
                        double sizeDistSquare = ((pointInfo.Size * 0.5) * Math.Sqrt(3)) + ((activeBox.Info.Size * 0.5) * Math.Sqrt(3));
                        if (Math.Sqrt(distSquare) <= sizeDistSquare + 0.01)
                        {
                            informationPoints.Add(new int[] { pointCnt, activeBox.GlPoints.Length, (int)activeBox.Info.Size, (int)(centerPos.x - activeBox.Info.X), (int)(centerPos.y - activeBox.Info.Y), (int)(centerPos.z - activeBox.Info.Z) });
                            pointList.Add(activeBox.GlPoints);
                            globalPointList.Add(activeBox.GlobalCoordinates);
                            checkedNodes.Add(activeBox.Info);
                            pointCnt = pointCnt + activeBox.GlPoints.Length;
                            cnter++;
                            break;
                        }
                    }
                }
            }
            // Total nodes in the batch, own plus neighbours, written back to the caller.
            nodelength = cnter;
            float[] combinedArray = new float[pointCnt];
            double[] combinedArrayGlobal = new double[pointCnt];
            int[] informationPointsArray = new int[pointList.Count * 6];

            // destinationIndex arrives as 0 from both callers. destIn is the write position in the
            // joined arrays, while destinationIndex adds only the sizes of the first
            // nodeInformationCount entries and so ends as the float count of the own nodes.
            // Example: own nodes of 300 and 600 floats plus a 900-float neighbour give 1800 joined
            // floats and a destinationIndex of 900.
            int destIn = destinationIndex;
            int destIndex1 = 0;
            if (destIn > 0)
            {
                destIn = 0;
            }
            for (int i = 0; i < pointList.Count; i++)
            {
                int size = pointList[i].Length;
                Array.Copy(pointList[i], 0, combinedArray, destIn, size);
                // Nodes without global coordinates leave zeros in their range of
                // combinedArrayGlobal, which holds one double per float of combinedArray.
                if (globalPointList[i] != null)
                {
                    Array.Copy(globalPointList[i], 0, combinedArrayGlobal, destIn, size);
                }
                destIn = destIn + size;
                if (i < nodeInformationCount)
                {
                    destinationIndex = destinationIndex + size;
                }

                Array.Copy(informationPoints[i], 0, informationPointsArray, destIndex1, 6);
                destIndex1 += 6;
            }
            // The callers copy the returned array whole at their current offset, so its length
            // sets how far the output offset moves.
            float[] resultPoints = method.DoCalculation(removeNoiseCL, informationPointsArray, combinedArray, combinedArrayGlobal, nodelength, destinationIndex, nodeInformationCount, null);
            writeErrorMessage(removeNoiseCL, CLI);

            return resultPoints;
        }

        /// <summary>
        /// Shows a pending engine error once and clears it, only for GUI runs. A message of one
        /// character or less counts as none, and CLI runs leave the message in place.
        /// </summary>
        private static void writeErrorMessage(EOpenCLEC3DEngine removeNoiseCL, bool CLI)
        {
            if (removeNoiseCL._Errormessage.Length > 1 && !CLI)
            {
                GlobalSingleton.MF_Invoke(delegate
                {
                    EMessageBox.ShowWarning("The OpenCL calculation exited with an error: " + removeNoiseCL._Errormessage + ". " + Environment.NewLine + "Please restart NaviModel to use OpenCL and either select a smaller area " + Environment.NewLine + "or change setting in Tools->Options...->OpenCL", "OpenCL error");
                });
                removeNoiseCL._Errormessage = "";
            }
        }
    }
}
