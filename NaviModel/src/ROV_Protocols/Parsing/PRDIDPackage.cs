/*
 * Builds an Attitude from the second, third and fourth comma-separated fields; a message with
 * fewer than four fields throws IndexOutOfRangeException.
 */
using System;

namespace NaviModel.ROV_Protocols.Parsing
{
    class PRDIDPackage
    {
        public const string Header = "$PRDID";

        public ROV_Protocols.Containers.Attitude Attitude { get; set; }


        public static PRDIDPackage Produce(string message)
        {
            string[] fields = message.Split(',');

            return new PRDIDPackage()
            {
                Attitude = new Containers.Attitude(fields[1], fields[2], fields[3])
            };
        }
    }
}
