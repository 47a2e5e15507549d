/*
 * Removes a virtual buoy from the AIS transmitter by writing a deletion sentence and counting one
 * awaited reply. OnDeleteClick serves the dialog path and uses the buoy id already set, while
 * DeleteBuoy takes the id from its caller; both stop when AllowedToDeleteBuoy refuses.
 */
using NaviModel.AIS.NavSimCommunicationProtocol.NavSimSentences.ResponseSentences;
using System;
using System.Threading;


namespace NaviModel.AIS.VirtualBuoyInformation
{
    class VirtualBuoyDeleter : BuoyDeleter
    {
        public VirtualBuoyDeleter() : base()
        {

        }

        protected override bool OnDeleteClick()
        {
            if (!AllowedToDeleteBuoy(false))
            {
                return false;
            }

            string navSimSentence = CreateNavSimSentece();

            // The awaited-answer count is raised atomically before the write, so it is already in
            // place when a reply is handled.
            Interlocked.Increment(ref answersAwaited);
            BuoyManager.Transmitter.Write(navSimSentence);
            return true;
        }

        protected override void OnCloseClick()
        {
            buoyDeleterForm.Close();
            buoyDeleterForm.Dispose();
        }

        /// <summary>
        /// Sets buoyId before building the sentence, so the sentence carries the id passed in.
        /// </summary>
        public override bool DeleteBuoy(int id, bool managerRemoved = false)
        {
            if (!AllowedToDeleteBuoy(managerRemoved))
            {
                return false;
            }

            this.buoyId = id;

            string navSimSentence = CreateNavSimSentece();

            Interlocked.Increment(ref answersAwaited);
            BuoyManager.Transmitter.Write(navSimSentence);

            // When BuoyManager.CAN_CREATE_FAKE_BUOY is set, a fixed $VATONRETVAL reply is split
            // the same way incoming lines are and fed straight to the response handler, so the
            // deletion completes without an answer from the transmitter.
            if (BuoyManager.CAN_CREATE_FAKE_BUOY)
            {
                string fakeResponse = "$VATONRETVAL,0*46\r\n";
                Transmitter_ResponseParsed(new NavSimSentenceResponse(fakeResponse.Split(new char[] { ',', '*' })));
            }

            return true;

        }
    }


}
