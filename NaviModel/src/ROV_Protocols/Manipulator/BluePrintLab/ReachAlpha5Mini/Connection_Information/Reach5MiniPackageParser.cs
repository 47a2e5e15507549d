/*
 * Runs the frame state machine over buffered bytes: Parse appends the incoming data to the
 * handler's circular buffer, then steps through states until one returns ERROR. A COMPLETE frame
 * restarts at UNSYNCED, so several frames in one chunk are all decoded. ERROR also resets to
 * UNSYNCED and ends the call, and that is how the loop stops once no full frame remains.
 */
using NaviModel.ROV_Protocols.ROV_Information;

namespace NaviModel.ROV_Protocols.Manipulator.BluePrintLab.ReachAlpha5Mini.Connection_Information
{
    internal class Reach5MiniPackageParser
    {
        public enum REACH_5_MINI_PARSE_STATE
        {
            UNSYNCED, SYNCED, FOOTER, PAYLOAD, COMPLETE, ERROR
        }

        private readonly Reach5MiniStateHandler stateHandler;
        /// <summary>
        /// Starts as UNSYNCED, the enum's first and default value, and carries over between Parse
        /// calls.
        /// </summary>
        private REACH_5_MINI_PARSE_STATE parseState;

        public Reach5MiniPackageParser(ROVStatus status, int bufferSize = 200)
        {
            this.stateHandler = new Reach5MiniStateHandler(status, bufferSize);
        }

        public void Parse(byte[] data)
        {
            this.stateHandler.PopulateBuffer(data);

            while (true)
            {
                this.parseState = this.stateHandler.HandleState(this.parseState);
                if (this.parseState == REACH_5_MINI_PARSE_STATE.ERROR)
                {
                    this.parseState = REACH_5_MINI_PARSE_STATE.UNSYNCED;
                    break;
                }

                if (this.parseState == REACH_5_MINI_PARSE_STATE.COMPLETE)
                {
                    this.parseState = REACH_5_MINI_PARSE_STATE.UNSYNCED;
                }
            }
        }
    }
}
