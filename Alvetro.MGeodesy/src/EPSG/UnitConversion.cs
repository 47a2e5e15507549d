/*
 * A unit conversion record: an index plus a list of code and text pairs, held as reference-type
 * System.Tuple objects.
 */
using System;
using System.Collections.Generic;

namespace Alvetro.MGeodesy.EPSG
{
    public interface IUnitConversion
    {
        Int32 Index { get; set; }

        List<Tuple<Int32, String>> Values { get; set; }
    }
    public class UnitConversion : IUnitConversion
    {
        /// <summary>
        /// Values starts as an empty list, so callers can add pairs without first checking for
        /// null.
        /// </summary>
        public UnitConversion()
        {
            this.Values = new List<Tuple<Int32, String>>();
        }
       
        public Int32 Index { get; set; }

        public List<Tuple<Int32, String>> Values { get; set; }
    }
}
