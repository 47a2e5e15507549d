/*
 * Feeds received bytes into a state handler's buffer and steps through its sync, header and
 * payload states. It stops when the handler reports ERROR, meaning it needs more data or found
 * nothing to sync on.
 */
namespace NaviModel.ROV_Protocols.Manipulator.Inuktun2 {
    using Alvetro.Common.MGeometry;

    internal class Inuktun2PackageParser {
        private readonly Inuktun2StateHandler stateHandler;

        public enum PARSE_STATE {
            UNSYNCED,
            HEADER,
            PAYLOAD,
            COMPLETE,
            ERROR
        }

        /// <summary>
        /// Kept between Parse calls; a leftover ERROR maps to UNSYNCED in the handler, which
        /// resyncs on the same start byte so a partial packet resumes.
        /// </summary>
        private PARSE_STATE parseState;

        public Inuktun2PackageParser(NaviModel.ROV_Protocols.ROV_Information.ROVStatus status, int bufferSize = 512) {
            this.stateHandler = new Inuktun2StateHandler(status, bufferSize);
        }

        public void Parse(byte[] data) {
            this.stateHandler.PopulateBuffer(data);
            while (true) {
                this.parseState = this.stateHandler.HandleState(this.parseState);

                if(this.parseState == PARSE_STATE.ERROR) {
                    break;
                }

                if(this.parseState == PARSE_STATE.COMPLETE) {
                    this.parseState = PARSE_STATE.UNSYNCED;
                }

                System.Threading.Thread.Sleep(0);
            }
        }
    }
}
