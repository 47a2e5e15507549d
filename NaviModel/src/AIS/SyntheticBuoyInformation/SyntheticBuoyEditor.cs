/*
 * Edits a synthetic buoy by deleting the old buoy from the AIS transmitter and creating the edited
 * one in its place, while the UI thread polls for each answer. The delete and create results
 * arrive through events that only set deleteState and createState, and WaitForRemoveResponse and
 * WaitForAddResponse spin on those fields with a 5-second limit. If the delete succeeds but the
 * create fails, ReAddOldBuoy tries to restore the original buoy. The local tree is updated by
 * HandleHelmsman only after a successful edit, or directly when the buoy is inactive.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using SelroNor;
using Alvetro.Common.MGeometry;

namespace NaviModel.AIS.SyntheticBuoyInformation
{
    class SyntheticBuoyEditor : BuoyEditor
    {
        SyntheticBuoyDeleter deleter;
        SyntheticBuoyCreater creater;
        /// <summary>
        /// Guards against re-entry: the wait loops call Application.DoEvents, which can process a
        /// second Edit click while the first edit is still waiting.
        /// </summary>
        bool isEditing;

        public SyntheticBuoyEditor(Buoy buoy) : base(buoy)
        { }

        protected override void OnEditClick()
        {
            if (this.isEditing)
            {
                return;
            }
            this.isEditing = true;
            // Both states are reset so the wait loops cannot see the result of an earlier edit.
            this.deleteState = DELETE_STATES.UNKNOWN;
            this.createState = CREATE_STATES.UNKNOWN;

            CreateNewBuoy();

            // An inactive buoy is not on the transmitter, so only the local tree needs updating.
            if (isActive)
            {
                if (HandleAIS())
                {
                    HandleHelmsman();
                }
                else
                {
                    GlobalSingleton.LogError("ERROR: Failed to edit buoy. Please try again.");
                }
            }
            else
            {
                HandleHelmsman();
            }

            this.isEditing = false;
        }

        private bool HandleAIS()
        {
            RemoveFromAIS();
            WaitForRemoveResponse();

            // The deleter is detached right after its answer or its timeout, so a late reply
            // cannot change deleteState during the create phase.
            deleter.BuoyDeleted -= Deleter_BuoyDeleted;
            deleter.BuoyDeleteFailed -= Deleter_BuoyDeleteFailed;
            BuoyManager.Transmitter.ResponseParsed -= deleter.Transmitter_ResponseParsed;

            if(this.deleteState == DELETE_STATES.SUCCEEDED)
            {
                AddToAIS(newBuoy);
            }
            else
            {
                // Setting FAILED here makes WaitForAddResponse return at once when nothing was
                // sent.
                this.createState = CREATE_STATES.FAILED;
            }

            WaitForAddResponse();

            bool success = false;
            if(this.deleteState == DELETE_STATES.SUCCEEDED && 
                this.createState == CREATE_STATES.SUCCEEDED)
            {
                GlobalSingleton.LogMessage("Successfully edited synthetic buoy.");
                success = true;
            }
            else if(this.deleteState == DELETE_STATES.SUCCEEDED &&
                this.createState == CREATE_STATES.FAILED)
            {
                // Delete succeeded but the create failed, so the old buoy is gone from the
                // transmitter. The state is reset so ReAddOldBuoy's retries can start from
                // UNKNOWN.
                this.createState = BuoyEditor.CREATE_STATES.UNKNOWN;
                ReAddOldBuoy();
                success = false;
            }
            else
            {
                success = false;
            }

            UnsubscribeCreater();

            return success;
        }

        private void RemoveFromAIS()
        {
            deleter = new SyntheticBuoyDeleter();
            deleter.BuoyDeleted += Deleter_BuoyDeleted;
            deleter.BuoyDeleteFailed += Deleter_BuoyDeleteFailed;
            // The old id is stored as text and is converted here for the deleter.
            int id = Utility.String2Int(oldBuoyId);
            deleter.DeleteBuoy(id);
        }

        private void WaitForRemoveResponse()
        {
            DateTime startTime = DateTime.Now;
            // Polls every 25 ms and pumps UI messages so the window stays responsive. After more
            // than 5 seconds with no answer, the state is forced to FAILED, which ends the loop.
            while(deleteState == DELETE_STATES.UNKNOWN)
            {
                Application.DoEvents();
                if((DateTime.Now - startTime).TotalSeconds > 5)
                {
                    deleteState = DELETE_STATES.FAILED;
                }
                Thread.Sleep(25);
            }
        }

        private void AddToAIS(Buoy newBuoy)
        {
            creater = new SyntheticBuoyCreater((SyntheticBuoy)newBuoy);
            creater.BuoyCreated += Creater_BuoyCreated;
            creater.BuoyCreateFailed += Creater_BuoyCreateFailed;
            creater.OnCreateClick();
        }

        private void WaitForAddResponse()
        {
            DateTime startTime = DateTime.Now;
            while(createState == CREATE_STATES.UNKNOWN)
            {
                Application.DoEvents();
                if((DateTime.Now - startTime).TotalSeconds > 5)
                {
                    createState = CREATE_STATES.FAILED;
                }
                Thread.Sleep(25);
            }
        }

        private void UnsubscribeCreater()
        {
            if (creater != null)
            {
                creater.BuoyCreated -= Creater_BuoyCreated;
                creater.BuoyCreateFailed -= Creater_BuoyCreateFailed;
                BuoyManager.Transmitter.ResponseParsed -= creater.Transmitter_ResponseParsed;
            }
        }

        private void ReAddOldBuoy()
        {
            DateTime startTime = DateTime.Now;
            // Keeps retrying with the original buoy for 20 seconds. If every attempt times out at
            // about 5 seconds each, four attempts run before the error is logged.
            while(createState != CREATE_STATES.SUCCEEDED)
            {
                if((DateTime.Now - startTime).TotalSeconds > 20)
                {
                    GlobalSingleton.LogError("ERROR: Succeeded in removing synthetic buoy from AIS system. Failed to add new synthetic buoy with edited information. Failed to re-add original synthetic buoy to AIS system. Beware: Helmsman and AIS state might be inconsistent.");
                    return;
                }
                // The previous creater is unsubscribed before a new one is built.
                UnsubscribeCreater();
                createState = CREATE_STATES.UNKNOWN;
                AddToAIS(oldBuoy);
                WaitForAddResponse();
            }
        }

        private void HandleHelmsman()
        {
            SyntheticBuoyManager manager = GlobalSingleton.DataModel.GetManager<SyntheticBuoyManager>(true);

            // Swaps the old node for the new one, then selects and refreshes so the view shows the
            // edited buoy.
            manager.RemoveChild(oldBuoy, ESelectable.RemoveEvents.REMOVE);
            manager.AddChild(newBuoy, true);
            manager.Select(newBuoy);

            manager.Refresh();
        }

        protected override void OnCloseClick()
        {
            this.buoyEditorForm.Close();
            this.buoyEditorForm.Dispose();
        }

        protected override void CreateNewBuoy()
        {
            string newSentence = CreateBuoySentence();

            // Only builds the edited buoy object from the form values. Nothing is sent until
            // AddToAIS.
            newBuoy = Buoy.CreateBuoyFromSentence(newSentence, longitude, latitude, slotInformation, Buoy.BUOY_TYPES.SYNTHETIC);            
        }
        
        private void Deleter_BuoyDeleted(int id)
        {
            // The event handlers only record outcomes. The waiting loops in HandleAIS act on them.
            deleteState = DELETE_STATES.SUCCEEDED;
        }

        private void Deleter_BuoyDeleteFailed(string errorMessage)
        {
            GlobalSingleton.LogError("ERROR: Failed to edit buoy: " + errorMessage);
            deleteState = DELETE_STATES.FAILED;
        }

        private void Creater_BuoyCreated(Buoy buoy)
        {
            createState = CREATE_STATES.SUCCEEDED;
        }

        private void Creater_BuoyCreateFailed(string errorMessage)
        {
            GlobalSingleton.LogError("ERROR: Failed to edit buoy: " + errorMessage);
            createState = CREATE_STATES.FAILED;
        }
    }
}
