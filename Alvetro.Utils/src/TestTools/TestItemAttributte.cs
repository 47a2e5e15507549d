using System;

namespace Alvetro.Utils.TestTools
{
    /// <summary>
    /// Marks a property (or parameterless method) whose value TestBase records under ItemName and
    /// compares with the reference within Precision.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Method)]
    public class TestItemAttributte : Attribute
    {
        public string ItemName { get; set; }
        public double Precision { get; set; }

        public TestItemAttributte(string itemName, double precision = 0)
        {
            ItemName = itemName;
            Precision = precision;
        }
    }

    /// <summary>Raised when the object under test cannot be tested (no marked items).</summary>
    public class TestBaseException : Exception
    {
        public TestBaseException(string message) : base(message) { }
    }
}
