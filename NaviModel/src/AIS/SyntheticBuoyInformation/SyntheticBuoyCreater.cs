/*
 * Builds a synthetic buoy from the creation form, registers its MMSI-to-ID mapping and sends its
 * creation sentence to the transmitter. The transmitter's answer is handled by the base class's
 * response handler, which this code can also feed with a canned OK reply. A slot reserved for the
 * form is freed on close unless a creation sentence was sent.
 */
using System;
using System.Threading;
using Alvetro.Common.MGeometry;
using NaviModel.AIS.NavSimCommunicationProtocol.NavSimSentences.ResponseSentences;

namespace NaviModel.AIS.SyntheticBuoyInformation
{
    class SyntheticBuoyCreater : BuoyCreater
    {
        public SyntheticBuoyCreater() : base()
        { }

        public SyntheticBuoyCreater(bool showForm) : base(showForm)
        {
            // The form-backed constructor gives new synthetic buoys a default name built from the
            // buoy id, and a fixed virtual AtoN flag value.
            this.buoyName = "SynB" + this.buoyId;
            this.virtualAtoNFlag = "2";
        }

        public SyntheticBuoyCreater(SyntheticBuoy buoy) : base(buoy)
        { }

        public override bool OnCreateClick()
        {
            if (!this.AllowedToCreateBuoy())
            {
                return false;
            }

            String sentence = CreateNavSimSentence();

            buoy = Buoy.CreateBuoyFromSentence(sentence, longitude, latitude, slotInformation, Buoy.BUOY_TYPES.SYNTHETIC);

            SpecificBuoyManager.AddToMMSIToIDDictionary(buoy.MMSIInteger, buoy.BuoyId);

            // The counter is raised before writing, so a reply that arrives immediately is already
            // expected. Interlocked keeps the increment atomic against the receiving thread.
            Interlocked.Increment(ref answersAwaited);
            BuoyManager.Transmitter.Write(sentence);
            // Marks the slot as taken, so OnCloseClick does not return it to the slot handler.
            slotUsed = true;

            if (BuoyManager.CAN_CREATE_FAKE_BUOY)
            { 
                string fakeOkResponse = "$VATONRETVAL,0*46\r\n";
                // Feeds a fixed OK reply straight into the response handler, using the same ','
                // and '*' split as the TCP receive path.
                Transmitter_ResponseParsed(new NavSimSentenceResponse(fakeOkResponse.Split(new char[] { ',', '*' })));
            }
            return true;
        }

        override protected void OnCloseClick()
        {
            // A slot that was reserved but never sent is released. Otherwise it would stay
            // allocated with no buoy on it.
            if (!slotUsed)
            {
                BuoySlotHandler.FreeSlot(slotInformation);
            }
            this.buoyCreaterForm.Close();
            this.buoyCreaterForm.Dispose();
        }
    }
}
