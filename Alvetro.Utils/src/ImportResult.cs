/*
 * Carries an import's error message and code; errorCode starts at Int32.MinValue until it is set.
 */
using System;
using System.Xml.Serialization;

namespace Alvetro.Utils
{
    public class ImportResult
    {
        public string errorMessage ;
        public int errorCode = Int32.MinValue;
    }

}
