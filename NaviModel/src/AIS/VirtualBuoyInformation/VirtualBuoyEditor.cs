/*
 * Edits a virtual buoy by replacing it. A new buoy is built from the form's values; for an active
 * buoy, the old one is deleted from the AIS transmitter and the new one added, and each step is
 * awaited by polling state flags that event handlers set. The tree swaps the old buoy for the new
 * one only when both AIS steps succeed or the buoy is not active. If the delete succeeded but the
 * add failed, the old buoy is added again until that succeeds or 20 seconds pass.
 */
using SelroNor;
using System;
using System.Threading;
using System.Windows.Forms;

namespace NaviModel.AIS.VirtualBuoyInformation
{
    class VirtualBuoyEditor : BuoyEditor
    {
        VirtualBuoyDeleter deleter;
        VirtualBuoyCreater creater;
        /// <summary>
        /// Stops re-entry, which the Application.DoEvents calls in the wait loops make possible
        /// through a second click.
        /// </summary>
        bool isEditing;
        public VirtualBuoyEditor(Buoy buoy) : base(buoy)
        {

        }

        protected override void OnEditClick()
        {
            if (isEditing)
            {
                return;
            }

            isEditing = true;

            // Both states are reset so the waits below start from UNKNOWN.
            deleteState = DELETE_STATES.UNKNOWN;
            createState = CREATE_STATES.UNKNOWN;
            CreateNewBuoy();

            // When isActive is false the AIS steps are skipped and only the tree is updated.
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

            isEditing = false;
        }

        private bool HandleAIS()
        {
            // The handlers are detached right after the wait, whether it ended through a reply or
            // through the timeout.
            RemoveFromAIS();
            WaitForRemoveResponse();
            deleter.BuoyDeleted -= Deleter_BuoyDeleted;
            deleter.BuoyDeleteFailed -= Deleter_BuoyDeleteFailed;
            BuoyManager.Transmitter.ResponseParsed -= deleter.Transmitter_ResponseParsed;

            // The add is tried only after a confirmed delete; otherwise createState is set to
            // FAILED so WaitForAddResponse returns at once.
            if (deleteState == DELETE_STATES.SUCCEEDED)
            {
                this.AddToAIS(newBuoy);
            }
            else
            {
                createState = CREATE_STATES.FAILED;
            }

            WaitForAddResponse();

            bool editedSuccessfully = false;

            if (deleteState == DELETE_STATES.SUCCEEDED && createState == CREATE_STATES.SUCCEEDED)
            {
                GlobalSingleton.LogMessage("Successfully edited virtual buoy.");
                editedSuccessfully = true;
            }
            else if (deleteState == DELETE_STATES.SUCCEEDED && createState == CREATE_STATES.FAILED)
            {
                // The delete succeeded but the add failed, so the old buoy is put back; the edit
                // counts as failed in every branch except both succeeding.
                createState = CREATE_STATES.UNKNOWN;
                ReAddOldBuoy();
                editedSuccessfully = false;
            }
            else
            {
                editedSuccessfully = false;
            }

            UnsubscribeCreater();

            return editedSuccessfully;
        }

        private void RemoveFromAIS()
        {
            deleter = new VirtualBuoyDeleter();
            deleter.BuoyDeleted += Deleter_BuoyDeleted;
            deleter.BuoyDeleteFailed += Deleter_BuoyDeleteFailed;
            int id = Utility.String2Int(oldBuoyId);
            deleter.DeleteBuoy(id, false);
        }

        /// <summary>
        /// Polls every 25 ms while window messages keep being processed; after 5 seconds with no
        /// result deleteState becomes FAILED, which ends the loop.
        /// </summary>
        private void WaitForRemoveResponse()
        {
            DateTime t1 = DateTime.Now;
            while (deleteState == DELETE_STATES.UNKNOWN)
            {
                Application.DoEvents();

                if ((DateTime.Now - t1).TotalSeconds > 5)
                {
                    deleteState = DELETE_STATES.FAILED;
                }
                Thread.Sleep(25);
            }
        }

        private void AddToAIS(Buoy newBuoy)
        {
            // newBuoy is cast to VirtualBuoy, so CreateNewBuoy must have produced that type.
            creater = new VirtualBuoyCreater((VirtualBuoy)newBuoy);
            creater.BuoyCreated += Creater_BuoyCreated;
            creater.BuoyCreateFailed += Creater_BuoyCreateFailed;
            creater.OnCreateClick();
        }

        private void WaitForAddResponse()
        {
            DateTime t1 = DateTime.Now;
            while (createState == CREATE_STATES.UNKNOWN)
            {
                Application.DoEvents();

                if ((DateTime.Now - t1).TotalSeconds > 5)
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

        /// <summary>
        /// Each try adds the old buoy again and waits up to 5 seconds; once 20 seconds have passed
        /// in total it logs the possible mismatch and gives up, and a try that starts just before
        /// the limit can run past it.
        /// </summary>
        private void ReAddOldBuoy()
        {
            DateTime time = DateTime.Now;
            while (createState != CREATE_STATES.SUCCEEDED)
            {
                if ((DateTime.Now - time).TotalSeconds > 20)
                {
                    GlobalSingleton.LogError("ERROR: Succeeded in removing virtual buoy from AIS system. Failed to add new virtual buoy with edited information. Failed to re-add original virtual buoy to AIS system. Beware: Helmsman and AIS state might be inconsistent.");
                    return;
                }
                // Each retry builds a new creater and subscribes the handlers again. The previous
                // creater is unsubscribed first, and the last one is unsubscribed in HandleAIS.
                UnsubscribeCreater();
                createState = CREATE_STATES.UNKNOWN;
                AddToAIS(oldBuoy);
                WaitForAddResponse();
            }
        }

        /// <summary>
        /// Removes the old buoy, then adds, selects and refreshes the new one, so the tree holds
        /// exactly one of them.
        /// </summary>
        private void HandleHelmsman()
        {
            VirtualBuoyManager manager = GlobalSingleton.DataModel.GetManager<VirtualBuoyManager>(false);

            manager.RemoveChild(oldBuoy, ESelectable.RemoveEvents.DeleteItem);
            manager.AddChild(newBuoy, true);
            manager.Select(newBuoy);
            manager.Refresh();
        }

        protected override void OnCloseClick()
        {
            buoyEditorForm.Close();
            buoyEditorForm.Dispose();
        }

        /// <summary>
        /// Builds the new buoy as VIRTUAL from the form's sentence, position and slot data; oldBuoy
        /// stays untouched until HandleHelmsman.
        /// </summary>
        protected override void CreateNewBuoy()
        {
            string sentence = CreateBuoySentence();
            newBuoy = Buoy.CreateBuoyFromSentence(sentence, longitude, latitude, slotInformation, Buoy.BUOY_TYPES.VIRTUAL);
        }

        /// <summary>
        /// These handlers only set the state flags that the wait loops poll.
        /// </summary>
        private void Deleter_BuoyDeleted(int id)
        {
            this.deleteState = DELETE_STATES.SUCCEEDED;
        }

        private void Deleter_BuoyDeleteFailed(string errorMessage)
        {
            GlobalSingleton.LogError("ERROR: Failed to edit buoy: " + errorMessage);
            this.deleteState = DELETE_STATES.FAILED;
        }

        private void Creater_BuoyCreated(Buoy buoy)
        {
            this.createState = CREATE_STATES.SUCCEEDED;
        }

        private void Creater_BuoyCreateFailed(string errorMessage)
        {
            GlobalSingleton.LogError("ERROR: Failed to edit buoy: " + errorMessage);
            this.createState = CREATE_STATES.FAILED;
        }
    }
}
