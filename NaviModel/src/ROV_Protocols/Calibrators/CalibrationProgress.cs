/*
 * Tracks the progress of a staged calibration as a percentage paired with a stage description.
 * SetCurrentStage and NextStage derive the percentage from the current stage over the total stage
 * count. SetCurrentStagePercentage sets the percentage directly and leaves the stage number
 * unchanged.
 */
using System.Collections.Generic;

namespace NaviModel.ROV_Protocols.Calibrators
{
    class CalibrationProgress
    {
        int totalStageCount;
        int currentStage;

        /// <summary>
        /// Consists of a key value pair of int and string:
        /// first is calibration progress,
        /// second is stage description.
        /// </summary>
        KeyValuePair<int, string> progressStage;

        public int TotalStageCount
        {
            get { return totalStageCount; }
        }

        public int CurrentStage
        {
            get { return currentStage; }
        }

        public KeyValuePair<int, string> ProgressStage
        {
            get { return progressStage; }
        }

        internal CalibrationProgress(int totalStageCount)
        {
            this.totalStageCount = totalStageCount;
            this.currentStage = 0;
        }

        public void SetCurrentStage(int currentStageNumber, string stageDescriptionString)
        {
            currentStage = currentStageNumber;
        
            // The percentage is truncated; for example, stage 2 of 3 gives 0.667 and so 66
            // percent.
            double stageProgress = (double)currentStage / (double)totalStageCount;
            progressStage = new KeyValuePair<int, string>((int)(100.0 * stageProgress), stageDescriptionString);
        }

        public void SetCurrentStagePercentage(int percentage, string stageDescriptionString = "")
        {
            // An empty description keeps the previous one, which is null before any stage has been
            // set.
            string stageDescription = progressStage.Value;
            if (stageDescriptionString != "")
            {
                stageDescription = stageDescriptionString;
            }
            progressStage = new KeyValuePair<int, string>(percentage, stageDescription);
        }

        public void NextStage(string stageDescriptionString = "")
        {
            // Advances from the last stage number set, so a percentage set directly is replaced by
            // the stage-based value.
            currentStage++;
            string stageDescription = progressStage.Value;
            if (stageDescriptionString != "")
            {
                stageDescription = stageDescriptionString;
            }
            double stageProgress = (double)currentStage / (double)totalStageCount;
            progressStage = new KeyValuePair<int, string>((int)(100.0 * stageProgress), stageDescription);
        }
    }
}
