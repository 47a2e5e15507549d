/*
 * Creates a virtual buoy on the transmitter. OnCreateClick checks the input, builds the command
 * sentence, makes a local buoy from it, records its MMSI and ID, counts one awaited answer and
 * sends the command. Closing the form without sending frees the reserved slot.
 */
using Alvetro.Utils;
using NaviModel.AIS.NavSimCommunicationProtocol.NavSimSentences.ResponseSentences;
using System;
using System.Threading;

namespace NaviModel.AIS.VirtualBuoyInformation
{
    class VirtualBuoyCreater : BuoyCreater
    {
        public VirtualBuoyCreater() : base()
        {
        }

        public VirtualBuoyCreater(bool showForm) : base(showForm)
        {
            // The base constructor has already set buoyId, so the default name is VirB followed by
            // the ID, and the AtoN flag defaults to 1.
            this.buoyName = "VirB" + this.buoyId;
            this.virtualAtoNFlag = "1";
        }

        public VirtualBuoyCreater(VirtualBuoy virtualBuoy) : base(virtualBuoy)
        {

        }

        public VirtualBuoyCreater(Alvetro.Common.MGeometry.EVector3D point) : base(point)
        {
            this.buoyName = "VirB" + this.buoyId;
            this.virtualAtoNFlag = "1";
        }

        public override bool OnCreateClick()
        {
            if(!AllowedToCreateBuoy())
            {
                return false;
            }
            string command = CreateNavSimSentence();

            buoy = Buoy.CreateBuoyFromSentence(
                command, 
                this.longitude, 
                this.latitude, 
                this.slotInformation, 
                Buoy.BUOY_TYPES.VIRTUAL);

            SpecificBuoyManager.AddToMMSIToIDDictionary(this.buoy.MMSIInteger, this.buoy.BuoyId);
            // Incremented atomically before the write, so the response handler already expects the
            // answer when it arrives.
            Interlocked.Increment(ref answersAwaited);
            BuoyManager.Transmitter.Write(command); 
            // Marks the slot as used so that closing the form does not free it.
            this.slotUsed = true;

            if (BuoyManager.CAN_CREATE_FAKE_BUOY)
            {
                // When fake buoys are allowed, a RETVAL reply with value 0 is passed directly to
                // the handler as if the transmitter had answered.
                string fakeRetval = "$VATONRETVAL,0*46\r\n";
                Transmitter_ResponseParsed(new NavSimSentenceResponse(fakeRetval.Split(',', '*')));
            }
            return true;
        }

        protected override void OnCloseClick()
        {
            if (!this.slotUsed)
            {
                BuoySlotHandler.FreeSlot(this.slotInformation); 
            }

            this.buoyCreaterForm.Close();
            this.buoyCreaterForm.Dispose();
        }
    }
}
