/*
 * Names the results and states that a supervised-master acknowledgement can report: connection
 * tests, reversal of the parallel step direction, file and line transfers, supervision status,
 * coverage assist, online DTM building and object deletion.
 */
namespace NaviSuiteCommunication
{
    public enum SupervisedMasterAcknowledgeTypes
    {
        /// <summary>
        /// Values are implicit and run from 0 to 20 in declaration order, so inserting or
        /// reordering members renumbers every member after the change.
        /// </summary>
        ConnectionToSupervisorTest,
        ConnectionToSupervisedMasterTest,
        ReverseStepParallelDirectionToIncreasing,
        ReverseStepParallelDirectionToDecreasing,
        FileTransferFailed,
        FileTransferSucceeded,
        LineTransferFailed,
        LineTransferSucceeded,
        StartSupervisedMasterSuccess,
        SupervisorRunning,
        UnSupervisedMasterRunning,
        StopSupervisionSuccessful,
        CoverageAssistToggleFailed,
        CoverageAssistRunlineSucceeded,
        CoverageAssistStartSucceeded,
        CoverageAssistStopSucceeded,
        RequestCoverageAssitsSettingsFailed,
        BuildOnlineDTMFailure,
        BuildOnlineDTMSuccess,
        DeleteObjectSucceeded,
        DeleteObjectFailed,
    }
}
