using System;
using System.Collections.Generic;
using Tuple = System.ValueTuple;

namespace Alvetro.MGeodesy.EPSG
{
    /// <summary>
    /// One example point of a P1/11 header check: a number, a name and the point's coordinates in
    /// each reference system listed (system code and three values).
    /// </summary>
    public class ExamplePointConversion : IExamplePointConversion
    {
        public ExamplePointConversion()
        {
            Coordinates = new List<Tuple<Int32, Double, Double, Double>>();
        }

        public ExamplePointConversion(int number, string name) : this()
        {
            Number = number;
            Name = name;
        }

        public List<Tuple<Int32, Double, Double, Double>> Coordinates { get; set; }
        public String Name { get; set; }
        public Int32 Number { get; set; }
    }
}
