/*
 * Evaluates formulas with Calculator and RecursiveCalculator and checks the result or the reported
 * error. The optional array passed to calc supplies values for constants named from a, and the
 * events onCellEvaluate and onError let the caller supply cell values and collect messages.
 */
using System.Collections.Generic;
using Alvetro.Common.Utils.Calculator;
using Xunit;

namespace Tests.CommonUtils
{
    public class CalculatorTests
    {
        [Fact]
        public void Calc_EvaluatesOperatorsFunctionsAndConstants()
        {
            var calc = new Calculator();
            double r;
            // a and b are constants 0 and 1; ^ binds tighter than *, * tighter than +.
            Assert.True(calc.calc("sqrt(16) + a * 2^b", out r, new double[] { 3, 2 }));
            // sqrt(16) is 4 and b is 2, so 2^2 is 4; a is 3, so 3 * 4 is 12, and 4 + 12 is 16.
            Assert.Equal(4 + 3 * 4, r);
        }

        [Fact]
        public void Calc_InverseHyperbolicFunctionsAreNotTakenForTheirPrefixes()
        {
            var calc = new Calculator();
            double r;
            // acosh(2) must not be read as acos followed by h; the expected value is ln(2 + sqrt
            // 3).
            Assert.True(calc.calc("acosh(2)", out r, null));
            Assert.Equal(System.Math.Log(2 + System.Math.Sqrt(3)), r, 12);
            Assert.True(calc.calc("asinh(2)", out r, null));
            Assert.Equal(System.Math.Log(2 + System.Math.Sqrt(5)), r, 12);
        }

        [Fact]
        public void Calc_LastFormulaOfAListingIsTheResult()
        {
            double r;
            // The assignment sets a to 5 before the last formula uses it, overriding the 0 passed
            // in.
            Assert.True(new Calculator().calc("a = 5; a * 3", out r, new double[] { 0 }));
            Assert.Equal(15, r);
        }

        [Fact]
        public void Calc_CellIsWrittenXYAndReadRowFirstThroughTheCellEvent()
        {
            var calc = new Calculator();
            calc.onCellEvaluate += (y, x) => y * 10 + x;
            double r;
            Assert.True(calc.calc("[2, 3] + 1", out r, null));
            // [2, 3] is x 2 and y 3; the event gets y first, returning 3 * 10 + 2 = 32, and adding
            // 1 gives 33.
            Assert.Equal(33, r);
        }

        [Theory]
        [InlineData("1 + * 2", "syntax error")]
        [InlineData("1 # 2", "Illegal character")]
        public void Calc_MalformedFormulaFailsAndIsReported(string formula, string expected)
        {
            var calc = new Calculator();
            var errors = new List<string>();
            calc.onError += errors.Add;
            double r;

            Assert.False(calc.calc(formula, out r, null));
            // Each malformed formula must raise exactly one error, whose text contains the
            // expected phrase.
            Assert.Contains(expected, Assert.Single(errors));
        }

        [Fact]
        public void RecursiveCalculator_EvaluatesAndForwardsErrors()
        {
            var calc = new RecursiveCalculator();
            var errors = new List<string>();
            calc.onError += errors.Add;
            double r;
            Assert.True(calc.calc("max(2, 7) - 1", out r, null));
            Assert.Equal(6, r);
            // The unclosed bracket fails the call and produces one error through onError.
            Assert.False(calc.calc("(1", out r, null));
            Assert.Single(errors);
        }
    }
}
