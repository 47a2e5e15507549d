/*
 * Sends delete sentences for synthetic buoys through the transmitter connection held by
 * BuoyManager, raising answersAwaited before each write; the outcome arrives later through the
 * inherited response handler. OnDeleteClick serves the form path, while DeleteBuoy deletes by id
 * and, when fake buoys are allowed, feeds a canned OK reply straight into that handler.
 */
using System;
using System.Threading;

using SelroNor;
using Alvetro.Common.DTM;
using Alvetro.Common.MGeometry;
using NaviModel.AIS.NavSimCommunicationProtocol.NavSimSentences.ResponseSentences;

namespace NaviModel.AIS.SyntheticBuoyInformation
{
    class SyntheticBuoyDeleter : BuoyDeleter
    {
        public SyntheticBuoyDeleter() : base()
        { }

        override protected bool OnDeleteClick()
        {
            if (!AllowedToDeleteBuoy(false))
            {
                return false;
            }
            
            String sentence = this.CreateNavSimSentece();
            // The counter is raised with Interlocked before the write, so it is already counted if
            // the reply arrives at once on another thread.
            Interlocked.Increment(ref answersAwaited);
            BuoyManager.Transmitter.Write(sentence);

            return true;
        }

        /// <summary>
        /// Unlike the creater, no slot is released on close.
        /// </summary>
        override protected void OnCloseClick()
        {
            this.buoyDeleterForm.Close();
            this.buoyDeleterForm.Dispose();
        }

        /// <summary>
        /// Sends the delete sentence for the given id; completion arrives later through the
        /// response handler.
        /// </summary>
        public override bool DeleteBuoy(int id, bool managerRemoved = false)
        {
            if (!AllowedToDeleteBuoy(managerRemoved))
            {
                return false;
            }

            // Sets buoyId before building the sentence, because CreateNavSimSentece takes no id
            // argument.
            this.buoyId = id;
            String sentence = this.CreateNavSimSentece();
            Interlocked.Increment(ref answersAwaited);
            BuoyManager.Transmitter.Write(sentence);
            // Fake OK reply, as in the creater, completes the delete without a transmitter answer.
            if (BuoyManager.CAN_CREATE_FAKE_BUOY)
            { 
                string fakeOkResponse = "$VATONRETVAL,0*46\r\n";
                Transmitter_ResponseParsed(new NavSimSentenceResponse(fakeOkResponse.Split(new char[] { ',', '*' })));
            }
            return true;
        }
    }
}
