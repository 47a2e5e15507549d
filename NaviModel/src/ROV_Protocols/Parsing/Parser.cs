/*
 * Static entry points that pass each message string unchanged to the matching package's Produce
 * method.
 */
namespace NaviModel.ROV_Protocols.Parsing
{
    static class Parser
    {
        public static PSONCMSPackage ParsePSONCMS(string message)
        {
            return PSONCMSPackage.Produce(message);
        }
        public static PRDIDPackage ParsePRDID(string message)
        {
            return PRDIDPackage.Produce(message);
        }
        public static AltimeterPackage ParseAltimeter(string message)
        {
            return AltimeterPackage.Produce(message);
        }
    }
}
