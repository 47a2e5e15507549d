/*
 * Exception type the Fusion 1 database reader throws for missing files, failed connections and JCF
 * parsing errors.
 */
using System;

namespace Alvetro.GeodeticNetworks.Readers.SonarDyneFusion
{
    public class Fusion1ReaderException : Exception
    {
        public Fusion1ReaderException()
        {

        }

        public Fusion1ReaderException(string message):base(message)
        {

        }

        public Fusion1ReaderException(string message, Exception inner) : base(message, inner)
        {

        }

    }
}
