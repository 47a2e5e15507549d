/*
 * Holds one code and text attribute pair, optionally tagged with a unit, behind a small internal
 * interface.
 */
using System;

using Alvetro.MGeodesy.Definitions;


namespace Alvetro.MGeodesy.EPSG
{
    namespace P1
    {
        internal interface IFileContents_Attributes
        {
            int Code { get; set; }
            string Value { get; set; }
            Unit Unit { get; set; }
        }

        public class FileContents_Attributes : IFileContents_Attributes
        {
            /// <summary>
            /// The unit defaults to null, so attributes without a unit need only a code and a
            /// value.
            /// </summary>
            public FileContents_Attributes(Int32 code, String value, Unit unit = null)
            {
                Code = code; Value = value; Unit = unit;
            }
            public Int32 Code { get; set; }
            public String Value { get; set; }
            public Unit Unit { get; set; }
        }
    }
}
