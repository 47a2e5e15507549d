using System.Collections.Generic;

namespace Alvetro.Common.Utils.Calculator {

    /// <summary> Simple calculator, evaluates mathematical expressions. </summary>
    /// <remarks> Not thread safe, only good for single threaded calculations. Use multiple objects
    /// 			for different threads. </remarks>
    /// <seealso cref="Alvetro.Common.Utils.Calculator.Parser"/>
    public class Calculator : Parser {
        /// <summary> Boolean that is true when Initialize function has been run. </summary>
        private bool _isinit;
        /// <summary> A set of failed strings from the initialization function. It is here to
        /// 			prevent parsing formulas repeatedly, thus saving a lot of work. </summary>
        private static HashSet<string> vFailStrings = new HashSet<string>();

        /// <summary> Constructor. </summary>
        /// <param name="str"> The string with a formula. </param>
        public Calculator(string str) {
            init(str);
        }
        /// <summary> Calls the other constructor with an empty formula. </summary>
        public Calculator() {
            init("");
        }
        /// <summary>
        /// Returns an array of all function names available to the calculator.
        /// </summary>
        public string[] MathFunctions() {
            // Order matters wherever these names are matched by prefix: longer names come before
            // their prefixes, for example "atan2" before "atan" and "log10" before "log".
            return new string[] {
                "atan2",
                "abs",
                "acos",
                "asin",
                "atan",
                "ceil",
                "cosh",
                "cos",
                "exp",
                "floor",
                "log10",
                "log",
                "sign",
                "sinh",
                "sin",
                "sqrt",
                "tanh",
                "tan",
                "trunc",
                "round",
                "acosh",
                "asinh",
                "rand",
                "sum",
                "min",
                "max",
                "mean"
                };
        }
        /// <summary> Initializes a specific result target object with a formula. </summary>
        /// <param name="str"> The string with a formula. </param>
        /// <returns> true if init from the formula does not fail; false otherwise. </returns>
        public bool init(string str) {
            lock (vFailStrings) {
                if (vFailStrings.Contains(str)) {
                    return false;
                }
            }
            if (scanner == null) {
                scanner = new Scanner();
            }

            ((Scanner)scanner).start(str);
            // Clears functions before parsing, so a failed parse leaves no stale formula behind.
            functions.Clear();
            try {
                Parse();
            } catch (System.Exception exx) {
                if (onError != null) {
					onError(exx.ToString());
				}
                try {
                    // The catch keeps a failing set insert from replacing the parse failure.
                    lock (vFailStrings) {
                        vFailStrings.Add(str);
                    }
                } catch (System.Exception) {
                    ;
                }
                return false;
            }
            return true;
        }

        /// <summary> Initializes this object. </summary>
        protected override void Initialize() {
            // Guards against running the base initialisation more than once per instance.
            if (_isinit) {
                return;
            }
            base.Initialize();
            _isinit = true;
        }
        /// <summary> Evaluates a formula and returns its result. </summary>
        /// <param name="str">      The string with a formula. </param>
        /// <param name="result">   [out] The result. </param>
        /// <param name="constants">The constants. </param>
        /// <returns> true if the formula and the constants work. </returns>
        public virtual bool calc(string str, out double result, double[] constants) {
            // result is 0 when init fails, but NaN when evaluation starts.
            result = 0.0;
            if (!init(str)) {
                return false;
            }
            return calc(out result, constants);
        }
        /// <summary> Evaluates a formula that uses no constants. </summary>
        public bool calc(string str, out double result) {
            return calc(str, out result, null);
        }
        /// <summary> Evaluates the parsed formula. </summary>
        /// <remarks> Assumes init from string was run successfully during construction or the
        /// 			most recent success 'init from string' event. </remarks>
        /// <param name="result">   [out] The evaluated value. </param>
        /// <param name="constants">The constants. </param>
        /// <returns> true if 'init from string' and the constants worked; false otherwise. </returns>
        public virtual bool calc(out double result, double[] constants) {
            result = double.NaN;
            // constants stays referenced after the call returns.
            consts = constants;
            try {
                // Every parsed function is evaluated in order; only the value of res becomes the
                // result. Only Scanner.yyError is caught, so other exceptions propagate to the
                // caller.
                foreach (FormulaCalc f in functions) {
                    double rc = f.calc();
                    if (f == res) {
                        result = rc;
                    }
                }
            } catch (Scanner.yyError exx) {
                if (onError != null)
                    onError(exx.ToString());
                return false;
            }
            return true;
        }

        /// <summary> Raised when an error occurs. </summary>
        public virtual event onErrorDelegate onError;
    }
}
