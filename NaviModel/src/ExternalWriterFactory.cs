using Alvetro.Common.DTM;
using System;

namespace NaviModel
{
    public static class ExternalWriterFactory
    {
        public static ExternalWriter createWriter(string externalPath, NaviModelBaseDB db)
        {
            // The NaviEdit path is passed on with its prefix, while the HIPS and Starfix writers
            // strip their own.
            if (externalPath.StartsWith("naviedit://"))
                return new NaviEditWriter(externalPath, db);
            else if (externalPath.StartsWith("hips://"))
                return new CarisWriter(externalPath);
            else if (externalPath.StartsWith("starfix://"))
                return new StarfixWriter(externalPath);
            throw new Exception("Couldn't create writer for " + externalPath);
        }

        public static bool hasWriterForExternalPath(string externalPath)
        {
            if (externalPath.StartsWith("naviedit://"))
                return true;
            else if (externalPath.StartsWith("hips://"))
                return true;
            else if (externalPath.StartsWith("starfix://"))
                return true;
            return false;
        }
    }
}
