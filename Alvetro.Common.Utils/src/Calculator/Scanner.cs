/*
 * Turns a calculator expression into tokens, one per yylex call, for the gppg-generated Parser,
 * and holds the function tables that the parser calls back into. Call start first: it stores the
 * lowercased text and resets the read position that yylex then moves forward. yylex returns a
 * punctuation token as its own character code and a named token as one of the constants declared
 * here, and puts the token's value in yylval: i for integers, function indices, colors and
 * variable letters; d for doubles; s for strings. A function name gets an index that is its
 * position in the functions or strFunctions list, and the parser later passes that index back to
 * callFunction or callStrFunction. Every lexical error goes through yyerror, which throws yyError.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using System.Globalization;
using System.Drawing;
using System.IO;
using System.Reflection;

namespace Alvetro.Common.Utils.Calculator
{
    public class Scanner : gppg.IScanner<Parser.yyt, gppg.LexLocation>
    {
        /// <summary>
        /// The expression
        /// </summary>
        private string reader;
        /// <summary>
        /// Index of the next unread character in reader. yylex moves it past each token it returns,
        /// and yyerror uses it to show the text consumed so far.
        /// </summary>
        private int readeridx;

        /// <summary>
        /// Token codes for multi-character tokens. They start at 127, so they are kept apart from
        /// the punctuation tokens, which yylex returns as their own character code.
        /// </summary>
        private const int EOS = 127;
        private const int ID = 128;
        private const int DOUBLE = 129;
        private const int INTEGER = 130;
        private const int COMOP = 131;
        private const int IF = 132;
        private const int ELSE = 133;
        private const int FOR = 134;
        private const int WHILE = 135;
        private const int FUNCTION = 136;
        private const int STRING = 137;
        private const int STRFUNCTION = 138;

        /// <summary>
        /// Start the scanner 
        /// </summary>
        /// <param name="s">Expression</param>
        public void start(string s)
        {
            // Lowercasing the whole input at this point is why the keyword, function, color and
            // hex-digit checks in yylex compare only against lowercase text. It also lowercases
            // the contents of string literals, so equal("A","a") gives 1.
            reader = s.ToLower();
            readeridx = 0;
        }

        /// <summary>
        /// Call a function
        /// </summary>
        /// <param name="fnc">function ID</param>
        /// <param name="args">Function arguments</param>
        /// <returns>Return value</returns>
        public Parser.ValueCollection callFunction(long fnc, params Parser.ValueCollection[] args)
        {
            // fnc is the index that yylex wrote into yylval.i when it matched the name, so that
            // index is both the position in the list and the function's identity. Adding an entry
            // before existing ones shifts every later index.
            return functions[(int)fnc].call(args);
        }

        /// <summary>
        /// Call a function
        /// </summary>
        /// <param name="fnc">function ID</param>
        /// <param name="args">Function string arguments</param>
        /// <returns>Return value</returns>
        public Parser.ValueCollection callStrFunction(long fnc, params string[] args)
        {
            // The index works the same way as for callFunction, but it refers to strFunctions,
            // which is numbered separately from zero.
            return strFunctions[(int)fnc].call(args);
        }

        /// <summary>
        /// Calculates the inverse hyperbolic cosine of a number.
        /// </summary>
        /// <param name="z">The value to calculate the function.</param>
        /// <returns>Invers hyperbolic cosine value.</returns>
        public static double acosh(double z)
        {
            // Uses ln(z + sqrt(z² - 1)). For example, acosh(1) = ln(1 + 0) = 0. When z < 1 the
            // square root is NaN, so the result is NaN.
            return Math.Log(z + Math.Sqrt(z * z - 1d));
        }

        /// <summary>
        /// Calculates the inverse hyperbolic sine of a number.
        /// </summary>
        /// <param name="z">The value to calculate the function.</param>
        /// <returns>Invers hyperbolic sine value.</returns>
        public static double asinh(double z)
        {
            // Uses ln(z + sqrt(z² + 1)). For example, asinh(0) = ln(0 + 1) = 0.
            return Math.Log(z + Math.Sqrt(z * z + 1d));
        }

        /// <summary>
        /// List order matters in two ways. yylex picks the first name that is a prefix of the
        /// input, so a longer name has to come before any shorter name that is its prefix, and the
        /// position in the list is the id passed to callFunction.
        /// </summary>
        public List<fncEntry> functions = new List<fncEntry>();
        public List<strFncEntry> strFunctions = new List<strFncEntry>();

        /// <summary>
        /// Constructor
        /// </summary>
        public Scanner()
        {
            // atan2 comes before atan, acosh before acos, asinh before asin, cosh before cos,
            // log10 before log, sinh before sin and tanh before tan. Otherwise the shorter name
            // would win the prefix match and leave the rest of the name in the input, so "cosh"
            // would scan as cos followed by h.
            functions.Add(new fncEntry2(Math.Atan2, "atan2", "atan2(y,x) - Arctan value of x,y (NOTE: Microsoft Excel uses (x,y))"));
            functions.Add(new fncEntry1(Math.Abs, "abs", "abs(x) - Absolute value of x"));
            functions.Add(new fncEntry1(acosh, "acosh", "acosh(x) - Invers hypobolic cosine"));
            functions.Add(new fncEntry1(Math.Acos, "acos", "acos(x) - Inverse cosine of x"));
            functions.Add(new fncEntry1(asinh, "asinh", "asinh(x) - Invers hypobolic sine"));
            functions.Add(new fncEntry1(Math.Asin, "asin", "asin(x) - Inverse sine of x"));
            functions.Add(new fncEntry1(Math.Atan, "atan", "atan(x) - Arctan value of x"));
            functions.Add(new fncEntry1(Math.Ceiling, "ceil", "ceil(x) - Round up to nearest integer"));
            functions.Add(new fncEntry1(Math.Cosh, "cosh", "cosh(x) - Hyperbolic Cosine value of x"));
            functions.Add(new fncEntry1(Math.Cos, "cos", "cos(x) - Cosine value of x"));
            functions.Add(new fncEntry1(Math.Exp, "exp", "exp(x) - Exponential value of x"));
            functions.Add(new fncEntry1(Math.Floor, "floor", "floor(x) - Round down to nearest integer"));
            functions.Add(new fncEntry1(Math.Log10, "log10", "log10(x) - Common logarithm base 10"));
            functions.Add(new fncEntry1(Math.Log, "log", "log(x) - Common logarithm"));
            // Zero counts as positive, so sign(0) gives 1, not 0.
            functions.Add(new fncEntry1(d => d < 0 ? -1 : 1, "sign", "sign(x) - 1 if x>=0, -1 if x<0"));
            functions.Add(new fncEntry1(Math.Sinh, "sinh", "sinh(x) - Hyperbolic Sinus value of x"));
            functions.Add(new fncEntry1(Math.Sin, "sin", "sin(x) - Sinus value of x"));
            functions.Add(new fncEntry1(Math.Sqrt, "sqrt", "sqrt(x) - Square root of x"));
            functions.Add(new fncEntry1(Math.Tanh, "tanh", "tanh(x) - Hyperbolic Tangent value of x"));
            functions.Add(new fncEntry1(Math.Tan, "tan", "tan(x) - Tangent value of x"));
            functions.Add(new fncEntry1(Math.Truncate, "trunc", "trunc(x) - Truncate to nearest integer"));
            functions.Add(new fncEntry1(Math.Round, "round", "round(x) - Round to nearest integer"));

            // Creates a new Random on every call. The result falls in the range [0, x), or (x, 0]
            // when x is negative.
            functions.Add(new fncEntry1(d => new Random().NextDouble() * d, "rand", "rand(x) - Returns a random number between 0 and x"));

            // These four entries take any number of arguments and reduce every element of every
            // argument to a single value.
            functions.Add(new fncEntrySUM("sum", "sum(x) - Returns the sum of x (x can be a matrix)"));
            functions.Add(new fncEntryMIN("min", "min(x) - Returns the min value of x (x can be a matrix)"));
            functions.Add(new fncEntryMAX("max", "max(x) - Returns the max value of x (x can be a matrix)"));
            functions.Add(new fncEntryMEAN("mean", "mean(x) - Returns the mean value of x (x can be a matrix)"));


            // Each string predicate turns its bool result into 1 or 0 and requires exactly two
            // arguments. The comparisons run on text that start has already lowercased.
            strFunctions.Add(new strFncEntryList("equal", 2, "equals(\"x\",\"y\") - Returns true if x = y, else false", (pars) => pars[0].CompareTo(pars[1]) == 0 ? 1 : 0));
            strFunctions.Add(new strFncEntryList("startswith", 2, "startswith(\"x\",\"y\") - Returns true if x starts with y, else false", (pars) => pars[0].StartsWith(pars[1]) ? 1 : 0));
            strFunctions.Add(new strFncEntryList("beginswith", 2, "beginswith(\"x\",\"y\") - Returns true if x starts with y, else false", (pars) => pars[0].StartsWith(pars[1]) ? 1 : 0));
            strFunctions.Add(new strFncEntryList("endswith", 2, "endswith(\"x\",\"y\") - Returns true if x ends with y, else false", (pars) => pars[0].EndsWith(pars[1]) ? 1 : 0));
            strFunctions.Add(new strFncEntryList("contains", 2, "contains(\"x\",\"y\") - Returns true if x contains y, else false", (pars) => pars[0].Contains(pars[1]) ? 1 : 0));
        }

        public string GetRichHelpText()
        {
            // If the resource name is not found, GetManifestResourceStream returns null and the
            // StreamReader constructor throws.
            StreamReader sr = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("Alvetro.Utils.Resources.CalcHelp.txt"));
            string str = "";
            while (!sr.EndOfStream)
            {
                // ReadLine drops the line terminators, so the lines are joined with no separator
                // between them.
                str += sr.ReadLine();
            }
            return str;
        }

        public Hashtable GetHelpIndex()
        {
            Hashtable ht = new Hashtable();

            foreach (fncEntry fe in functions)
            {
                // Hashtable.Add throws on a duplicate key, so names must stay unique across both
                // lists, not just within one.
                ht.Add(fe.name, fe.helpText);
            }
            foreach (strFncEntry fe in strFunctions)
            {
                ht.Add(fe.name, fe.helpText);
            }

            return ht;
        }

        /// <summary>
        /// Lexical analysis
        /// </summary>
        /// <returns>Token (or 0 for EOS)</returns>
        public override int yylex()
        {
            #region EndOfStream
            // Reaching the end of the input returns the EOS token, not 0.
            if (readeridx == reader.Length)
                return EOS;
            #endregion

            #region Read (next) character
            char c = reader[readeridx++];
            #endregion

            #region Skip whitespaces
            // '$' is skipped just like whitespace. The skip works by recursing to read the next
            // character.
            if (char.IsWhiteSpace(c) || c == '$')
                return yylex();
            #endregion

            #region Parse numbers
            // Try to parse numbers in the form nnn[.nnn][[E][-]nnn] or 0xhhh
            if (char.IsDigit(c))
            {
                // The '0' or other first digit has already been consumed, so the number starts one
                // position back.
                int start = readeridx - 1;
                bool isInt = true;
                bool isHex = false;
                // i is -2 while no exponent 'e' has been seen, and after that it holds the index
                // of the 'e'. That allows only one 'e', and lets a '-' through only in the
                // position directly after it.
                int i = -2;

                NumberStyles fnumber = NumberStyles.Number;

                // A hex literal needs at least one more character after the "0x".
                if (readeridx + 1 < reader.Length && c == '0' && reader[readeridx] == 'x')
                {
                    fnumber = NumberStyles.HexNumber;
                    // readeridx was pointing at 'x', so this skips the 'x' and the first hex
                    // digit. start moves to the first hex digit, so the substring still includes
                    // it.
                    readeridx += 2;
                    start += 2;
                    isHex = true;
                }

                // A comma counts as a decimal separator only when a digit follows it or it ends
                // the input. So "1,5" scans as 1.5, while in "1, 5" the comma is left as its own
                // token.
                while (readeridx < reader.Length && (char.IsDigit(reader[readeridx]) || (isHex && reader[readeridx] >= 'a' && reader[readeridx] <= 'f') || (!isHex && i == -2 && reader[readeridx] == 'e') || (!isHex && i == readeridx - 1 && reader[readeridx] == '-') ||
                    (!isHex && reader[readeridx] == '.') ||  //Normal decimal point or comma
                    (!isHex && reader[readeridx] == ',' && (readeridx + 1 == reader.Length || char.IsDigit(reader[readeridx + 1])))))
                //Comma  and either last char or next char is a digit
                {
                    if (!isHex && i == -2 && reader[readeridx] == 'e')
                        i = readeridx;
                    else if (!isHex && i == readeridx - 1 && reader[readeridx] == '-')
                    { // Skip. Digit is part of scientific notation
                    }
                    else if (!isHex && reader[readeridx] == '.')
                    {
                        isInt = false;
                    }
                    else if (!isHex && reader[readeridx] == ',')
                    {
                        // The comma is rewritten to '.' in reader itself, so the substring parsed
                        // below uses the invariant decimal point.
                        StringBuilder sb = new StringBuilder(reader);
                        sb[readeridx] = '.';
                        reader = sb.ToString();
                        isInt = false;
                    }
                    readeridx++;
                }

                // Only text with no '.', no comma and no 'e' is tried as a long, using hex style
                // if the 0x prefix was seen. For example, "42" gives INTEGER 42.
                if (i == -2 && isInt)
                { // Integer
                    // If the value is too large for a long, TryParse fails and control falls
                    // through to the double path. For example, "99999999999999999999" gives DOUBLE
                    // 1e20.
                    if (long.TryParse(reader.Substring(start, readeridx - start), fnumber, null, out yylval.i))
                        return INTEGER;
                }

                // Scientific/Double
                string val = reader.Substring(start, readeridx - start);
                double dummy;
                // For example, "1.5e-3" parses as 0.0015. Text such as "1.2.3" also reaches this
                // point and fails, and yyerror throws.
                if (!double.TryParse(val, NumberStyles.Any, CultureInfo.InvariantCulture, out dummy))
                    yyerror("Unable to parse " + val);
                yylval.d = dummy;
                return DOUBLE;
            }
            #endregion

            #region Parse keywords and variable/function names
            // Everything from the current letter to the end of the input becomes cmp, and each
            // check below matches by prefix against it. The order of the checks decides which
            // match wins.
            if (c >= 'a' && c <= 'z')
            {
                int fncid = 0;
                string cmp = reader.Substring(readeridx - 1);
                if (cmp.StartsWith("pi"))
                {
                    // The first letter is already consumed, so each keyword moves readeridx
                    // forward by its length minus one. Here "pi" moves it by 1.
                    readeridx += 1;
                    yylval.d = Math.PI;
                    return DOUBLE;
                }

                if (cmp.StartsWith("now"))
                {
                    readeridx += 2;
                    // ToFileTimeUtc counts 100-nanosecond intervals, so dividing by 10,000,000
                    // turns the value into seconds.
                    yylval.d = DateTime.Now.ToFileTimeUtc();
                    yylval.d /= 10000000d;
                    return DOUBLE;
                }

                if (cmp.StartsWith("true"))
                {
                    readeridx += 3;
                    // true and false become the doubles 1 and 0, so they can be used directly in
                    // arithmetic.
                    yylval.d = 1;
                    return DOUBLE;
                }

                if (cmp.StartsWith("false"))
                {
                    readeridx += 4;
                    yylval.d = 0;
                    return DOUBLE;
                }

                if (cmp.StartsWith("if"))
                {
                    readeridx += 1;
                    return IF;
                }

                if (cmp.StartsWith("else"))
                {
                    readeridx += 3;
                    return ELSE;
                }

                if (cmp.StartsWith("for"))
                {
                    readeridx += 2;
                    return FOR;
                }

                if (cmp.StartsWith("while"))
                {
                    readeridx += 4;
                    return WHILE;
                }

                // Functions
                foreach (fncEntry fe in functions)
                {
                    // A function name matches on prefix alone, so "sinx" becomes the function sin
                    // followed by the variable x.
                    if (cmp.StartsWith(fe.name))
                    {
                        readeridx += fe.name.Length - 1;
                        // fncid counts the loop passes, so it equals the entry's index in
                        // functions, which callFunction expects.
                        yylval.i = fncid;
                        return FUNCTION;
                    }
                    fncid++;
                }

                // String functions are numbered from zero again in their own list.
                fncid = 0;
                foreach (strFncEntry fe in strFunctions)
                {
                    if (cmp.StartsWith(fe.name))
                    {
                        readeridx += fe.name.Length - 1;
                        yylval.i = fncid;
                        return STRFUNCTION;
                    }
                    fncid++;
                }

                fncid = 0;

                // Gathers the whole run of letters so it can be looked up as a color name.
                while (fncid < cmp.Length && char.IsLetter(cmp[fncid]))
                    fncid++;

                cmp = cmp.Substring(0, fncid);
                // An unknown name gives a color whose alpha is 0, and then the code falls through
                // to the variable case.
                Color cl = Color.FromName(cmp);
                if (cl.A != 0)
                {
                    yylval.i = cl.ToArgb();
                    // The ARGB value 0xAARRGGBB is masked down to 0x00RRGGBB, leaving a
                    // non-negative RGB integer.
                    yylval.i = yylval.i & 0x00FFFFFF; //remove alpha
                    readeridx += cmp.Length - 1;
                    return INTEGER;
                }

                // Single letters (variables)
                yylval.i = c - 'a';
                // Only one letter is consumed, so "xy" scans as two variables. yylval.i runs from
                // 0 for 'a' to 25 for 'z'.
                return ID;
            }
            #endregion

            #region Literal strings
            if (c == '\'' || c == '"')
            {
                // The literal ends at the next quote of the same kind. No escape sequence is
                // handled, so a string cannot contain its own quote character.
                int eos = reader.IndexOf(c, readeridx);
                if (eos < 0)
                    yyerror("String not termintated");
                // yyerror throws, so this point is reached only when a closing quote was found.
                string val = reader.Substring(readeridx, eos - readeridx);
                yylval.s = val;
                readeridx = eos + 1;
                return STRING;
            }
            #endregion

            #region compound operators
            if (c == '+' || c == '-')
            {
                // Only the first character is consumed. So "++" produces COMOP, and the next call
                // returns '+' for the second character.
                if (readeridx < reader.Length)
                    if (reader[readeridx] == c)
                        return COMOP;
            }
            #endregion

            #region Single token
            switch (c)
            {
                case '(':
                case ')':
                case ':':
                case '*':
                case '/':
                case '+':
                case '-':
                case '^':
                case '=':
                case '<':
                case '>':
                case '?':
                case '[':
                case ']':
                case '{':
                case '}':
                case '|':
                case '&':
                case '!':
                case '%':
                case ',':
                case '.':
                case ';':
                    // Each punctuation token is returned as its own character code, which the
                    // parser uses as the token number.
                    return c;
                case '\n': // Skip
                case '\r':
                    return yylex();
                default:
                    yyerror("Illegal character '{0}'", c);
                    break;
            }
            #endregion

            return 0;
        }

        /// <summary>
        /// Error handler
        /// </summary>
        /// <param name="format">Error message format string</param>
        /// <param name="args">Format string arguments</param>
        public override void yyerror(string format, params object[] args)
        {
            // The consumed prefix is added to the message to help find the error. For example, "2
            // # 3" gives "Illegal character '#'" followed by a new line and "after 2 #".
            throw new yyError(string.Format(format, args) + "\nafter " + reader.Substring(0, readeridx));
        }

        /// <summary>
        /// Custom LEX exception
        /// </summary>
        public class yyError : Exception
        {
            /// <summary>
            /// The message is stored here and not passed to the Exception base, so read it through
            /// err or ToString.
            /// </summary>
            public string err;

            public yyError(string msg)
            {
                err = msg;
            }

            public override string ToString()
            {
                return err;
            }
        }


        /// <summary>
        /// Base entry for functions whose arguments are literal strings. The base call only throws,
        /// so every usable entry overrides it.
        /// </summary>
        public class strFncEntry
        {
            public string name;
            public string helpText;

            public strFncEntry(string n)
            {
                name = n;
            }

            public virtual Parser.ValueCollection call(string[] args)
            {
                throw new yyError("fncEntry.call not assigned");
            }
        }

        /// <summary>
        /// pc is the exact number of arguments the function requires, and it is checked before the
        /// delegate runs.
        /// </summary>
        public class strFncEntryList : strFncEntry
        {
            private int pc;
            public delegate double fncDel(string[] str);
            public fncDel fnc;
            public override Parser.ValueCollection call(string[] args)
            {
                if (args.Length != pc)
                {
                    throw new yyError("Wrong number of function parameters");
                }
                else
                {
                    return new Parser.ValueCollection(fnc(args));
                }
            }

            public strFncEntryList(string name, int parcount, string help, fncDel fn) : base(name)
            {
                pc = parcount;
                fnc = fn;
                helpText = help;
            }
        }

        /// <summary>
        /// Base entry for numeric functions. name is the text yylex prefix-matches, and helpText
        /// feeds GetHelpIndex.
        /// </summary>
        public class fncEntry
        {
            public string name;
            public string helpText;

            public fncEntry(string n)
            {
                name = n;
            }

            public virtual Parser.ValueCollection call(Parser.ValueCollection[] args)
            {
                throw new yyError("fncEntry.call not assigned");
            }

            public override string ToString()
            {
                return name;
            }
        }

        /// <summary>
        /// Applies a one-argument function to each element, so a matrix argument gives a result of
        /// the same shape.
        /// </summary>
        public class fncEntry1 : fncEntry
        {
            public delegate double fncDel(double d);
            public fncDel fnc;
            public override Parser.ValueCollection call(Parser.ValueCollection[] args)
            {
                if (args.Length != 1)
                    throw new yyError("Wrong number of parameters for function " + name);
                Parser.ValueCollection ret = new Parser.ValueCollection(args[0]);
                // ret is built from args[0], and each of its elements is replaced by fnc of that
                // element.
                for (int i = 0; i < ret.vals.Length; i++)
                    ret.vals[i] = fnc(ret.vals[i]);
                return ret;
            }

            public fncEntry1(fncDel fn, string n, string help) : base(n)
            {
                fnc = fn;
                helpText = help;
            }

            public override string ToString()
            {
                return string.Format("{0}(x)", name);
            }
        }

        /// <summary>
        /// Applies a two-argument function to pairs of elements, matching index with index across
        /// the two arguments.
        /// </summary>
        public class fncEntry2 : fncEntry
        {
            public delegate double fncDel(double da, double db);
            public fncDel fnc;
            public override Parser.ValueCollection call(Parser.ValueCollection[] args)
            {
                if (args.Length != 2)
                    throw new yyError("Wrong number of parameters for function " + name);
                // Both arguments must have the same number of elements. For example, atan2 of two
                // 3-element arrays gives 3 results.
                if (args[0].vals.Length != args[1].vals.Length)
                    throw new yyError("Array size mismatch");
                Parser.ValueCollection ret = new Parser.ValueCollection(args[0]);
                for (int i = 0; i < ret.vals.Length; i++)
                    ret.vals[i] = fnc(args[0].vals[i], args[1].vals[i]);
                return ret;
            }

            public fncEntry2(fncDel fn, string n, string help) : base(n)
            {
                fnc = fn;
                helpText = help;
            }

            public override string ToString()
            {
                return string.Format("{0}(x,y)", name);
            }
        }

        // Array functions

        public class fncEntrySUM : fncEntry
        {
            /// <summary>
            /// Adds up every element of every argument into one value. For example, sum of [1,2]
            /// and [3] gives 6. With no elements it gives 0.
            /// </summary>
            public fncEntrySUM(string n, string help) : base(n)
            {
                helpText = help;
            }

            public override Parser.ValueCollection call(Parser.ValueCollection[] args)
            {
                Parser.ValueCollection ret = new Parser.ValueCollection(0d);
                for (int i = 0; i < args.Length; i++)
                {
                    for (int j = 0; j < args[i].vals.Length; j++)
                    {
                        ret.vals[0] += args[i].vals[j];
                    }
                }
                return ret;
            }
        }

        public class fncEntryMIN : fncEntry
        {
            public fncEntryMIN(string n, string help) : base(n)
            {
                helpText = help;
            }

            public override Parser.ValueCollection call(Parser.ValueCollection[] args)
            {
                // Starts at double.MaxValue, so with no elements the result is double.MaxValue.
                Parser.ValueCollection ret = new Parser.ValueCollection(double.MaxValue);
                for (int i = 0; i < args.Length; i++)
                {
                    for (int j = 0; j < args[i].vals.Length; j++)
                    {
                        if (args[i].vals[j] < ret.vals[0])
                            ret.vals[0] = args[i].vals[j];
                    }
                }
                return ret;
            }
        }

        public class fncEntryMAX : fncEntry
        {
            public fncEntryMAX(string n, string help) : base(n)
            {
                helpText = help;
            }
            
            public override Parser.ValueCollection call(Parser.ValueCollection[] args)
            {
                // double.MinValue is the most negative finite double, so any finite element
                // replaces it. With no elements the result is double.MinValue.
                Parser.ValueCollection ret = new Parser.ValueCollection(double.MinValue);
                for (int i = 0; i < args.Length; i++)
                {
                    for (int j = 0; j < args[i].vals.Length; j++)
                    {
                        if (args[i].vals[j] > ret.vals[0])
                            ret.vals[0] = args[i].vals[j];
                    }
                }
                return ret;
            }
        }

        public class fncEntryMEAN : fncEntry
        {
            public fncEntryMEAN(string n, string help) : base(n)
            {
                helpText = help;
            }
            
            public override Parser.ValueCollection call(Parser.ValueCollection[] args)
            {
                // Sums every element and counts them. For example, mean of [1,2,3] gives 6 / 3 =
                // 2.
                Parser.ValueCollection ret = new Parser.ValueCollection(0d);
                int count = 0;
                for (int i = 0; i < args.Length; i++)
                {
                    for (int j = 0; j < args[i].vals.Length; j++)
                    {
                        ret.vals[0] += args[i].vals[j];
                        count++;
                    }
                }
                // The count check keeps an empty input at 0 and avoids dividing by zero.
                if (count > 0)
                    ret.vals[0] /= count;
                return ret;
            }
        }
    }
}
