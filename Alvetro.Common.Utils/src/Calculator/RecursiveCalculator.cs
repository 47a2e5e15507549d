using System.Collections.Generic;

namespace Alvetro.Common.Utils.Calculator {

    /// <summary> Reentrant simple calculator. </summary>
    /// <seealso cref="Alvetro.Common.Utils.Calculator.Calculator"/>
    public class RecursiveCalculator : Calculator {    
        /// <summary> A stack of calculators that are not in use. </summary>
        private readonly Stack<Alvetro.Common.Utils.Calculator.Calculator> FreeCalculators = new Stack<Alvetro.Common.Utils.Calculator.Calculator>();
        /// <summary> Raised when an error occurs. </summary>
        public override event onErrorDelegate onError;


        /// <summary> Constructor. </summary>
        public RecursiveCalculator() : base("") {
        }
        /// <summary> Initializes a calculator wit the given formula. </summary>
        /// <param name="str">      The string. </param>
        /// <param name="result">   [out] The result. </param>
        /// <param name="constants">The constants. </param>
        /// <returns> true if init from string is ok; false otherwise. </returns>
        public override bool calc(string str, out double result, double[] constants) {
            result = double.NaN;
            bool ok;
            Alvetro.Common.Utils.Calculator.Calculator o = null;
            // Only pool access is locked; the evaluation itself runs outside the lock. A new
            // calculator forwards cell lookups and errors to this instance.
            lock (FreeCalculators) {
                if (FreeCalculators.Count == 0) {
                    o = new Alvetro.Common.Utils.Calculator.Calculator();
                    o.onCellEvaluate += (y, x) => cellContent(y, x);
                    o.onStringEvaluate += (y, x) => cellStringContent(y, x);
                    o.onError += RecursiveCalculator_onError;
                } else {
                    o = FreeCalculators.Pop();
                }
            }
            ok = o.calc(str, out result, constants);
            lock (FreeCalculators) {
                // The calculator goes back to the pool only when o.calc returns, so an exception
                // escaping calc keeps it out of the pool.
                FreeCalculators.Push(o);
            }
            return ok;
        }

        void RecursiveCalculator_onError(string msg) {
            try {
                // Exceptions thrown by subscribers are swallowed so that reporting an error cannot
                // break the evaluation.
                if (onError != null) onError(msg);
            } catch (System.Exception) {
            }

        }
    }
}
