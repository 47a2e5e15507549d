/*
 * Turns tokens from ScriptScanner into a tree of ScriptFunction nodes and runs that tree against
 * an IScriptable host. The gppg shift-reduce engine walks the rule and state tables set up in
 * Initialize and calls DoAction on each reduction. DoAction builds nodes such as FunctionCall,
 * GlobalValue, IfFnc, WhileFnc, ForEach and CompareFnc, and when the top rule reduces it appends
 * the whole script to res. Running a node returns a list of strings, where null means failure;
 * conditions, arguments and sequences pass that null up, while the results of if and loop bodies
 * are dropped. Variables live in the static GlobalValue.kv dictionary, which every node instance
 * shares. A dotted call such as a.b.f(x) resolves each name through ScriptLookupNamespace before
 * ScriptCallFunction runs.
 */
using gppg;

namespace Alvetro.Common.Utils.Calculator.Scripter
{
  /// <summary>
  /// Interface for scriptable objects
  /// </summary>
   public interface IScriptable
    {
        /// <summary>
        /// Execute a Script function;
        /// </summary>
        /// <param name="name">function name</param>
        /// <param name="pars">function parameters</param>
        /// <returns></returns>
        System.Collections.Generic.List<string> ScriptCallFunction(string name, string[] pars);
        /// <summary>
        /// Lookup local namespace
        /// </summary>
        /// <param name="name">namespace name</param>
        /// <returns></returns>
        IScriptable ScriptLookupNamespace(string name);
        /// <summary>
        /// error processing
        /// </summary>
        /// <param name="msg">error message</param>
        void ScriptError(string msg);
    }


     /// <summary>
     /// value_stack, yyval and scanner used below come from the gppg base class; yyValType is the
     /// value carried by each grammar symbol.
     /// </summary>
     public class Parser : gppg.ShiftReduceParser<Parser.yyValType,
            gppg.LexLocation>
    {
        /// <summary>
        /// error processing
        /// </summary>
        /// <param name="s">error string</param>
        public virtual void onError(string s)
        { }

        /// <summary>
        /// error related with scanner
        /// </summary>
        /// <param name="msg">error strin</param>
        public void ReportError(string msg)
        {
            // Casts scanner to ScriptScanner, so the parser must be fed by one or this throws
            // InvalidCastException; the text goes to onError, which ignores it unless a subclass
            // overrides it.
            onError("Error on Line " + ((ScriptScanner)scanner).line.ToString() +
                " Column " + ((ScriptScanner)scanner).col.ToString() + " : " + msg);
        }

        /// <summary>
        /// Receives the statements of the whole script when the top rule reduces (case 3);
        /// executing it runs them in order against the host.
        /// </summary>
        protected ScriptFunction res=new ScriptFunction();

#region classes

        //************** Function cannot be evaluated because of unknown NameSpace/class/method
        public class FunctionCall: ScriptFunction
        {
            /// <summary>
            /// Function name in lower case, since the scanner lowercases every word.
            /// </summary>
            string fnc;
            /// <summary>
            /// null for a plain call such as f(x); otherwise the last link of a chain, such as b in
            /// a.b.f(x).
            /// </summary>
            ScriptNamespace NameSpace;
            /// <summary>
            /// Argument expressions, evaluated on each Execute rather than at parse time.
            /// </summary>
            ValueCollection vals;

            public FunctionCall(ScriptNamespace ns,string s,ValueCollection vals)
            {
                NameSpace=ns;
                fnc=s;
                this.vals=vals;
            }
            /// <summary>
            /// Resolves the target, evaluates the arguments, then calls the host; a null from the
            /// namespace lookup or from any argument returns failure before ScriptCallFunction
            /// runs.
            /// </summary>
            public override System.Collections.Generic.List<string>  Execute(IScriptable rootNameSpace)
            {
                IScriptable ret = rootNameSpace;                
                if (NameSpace != null)
                {
                    ret = NameSpace.Lookup(rootNameSpace);
                    if (ret == null)
                        return null;
                }
                // Each argument may yield several strings and all of them are passed on, so f(g())
                // with g returning two strings calls f with two parameters.
                string[] pars = vals.getVals(rootNameSpace);
                if (pars == null)
                    return null;
                return ret.ScriptCallFunction(fnc, pars);
            }
        }
        //**********************************
        public class ConstValue: ScriptFunction
        {
            public string val;
            public ConstValue(string val)
            {
                this.val=val;
            }
            /// <summary>
            /// Returns a new one-element list on each call, even when val is empty.
            /// </summary>
            public override System.Collections.Generic.List<string>  Execute(IScriptable rootNamespace)
            {
                return new System.Collections.Generic.List<string>(new string[1]{val});
            }
        }
        //**************** Global Value can be set and used by other functions 
        public class GlobalValue: ScriptFunction
        {
            /// <summary>
            /// Static, so every GlobalValue and ForEach uses the same table; names arrive
            /// lower-cased from the scanner, so [X] and [x] are one variable.
            /// </summary>
            public static System.Collections.Generic.Dictionary<string, string> kv = new System.Collections.Generic.Dictionary<string, string>();
            public string v;
            /// <summary>
            /// Set only for an assignment [name] = value; null for a plain read.
            /// </summary>
            ScriptFunction getVal;
          
            /// <summary>
            /// Registers the name with an empty string at parse time if it is new; an existing
            /// value is kept, so building another script does not reset it.
            /// </summary>
            public GlobalValue(string val, ScriptFunction src)
            { 
                getVal = src;
                v = val;
                if (!kv.ContainsKey(v)) kv.Add(v, "");
            }
            public GlobalValue(string val)
            {
                v = val;
                if (!kv.ContainsKey(v)) kv.Add(v, "");
            }
            /// <summary>
            /// Assigns first when there is a source, then returns the current value as a
            /// one-element list, so an assignment also yields the value it stored.
            /// </summary>
            public override System.Collections.Generic.List<string>  Execute(IScriptable rootNamespace)
            {
                if (getVal != null)
                {
                    System.Collections.Generic.List<string> vvalue = getVal.Execute(rootNamespace);
                    if (vvalue == null) return null;
                    // An empty result from the source leaves the old value; with several strings
                    // only the first is kept, so a source giving ["a","b"] stores "a".
                    if (vvalue.Count > 0)
                    {
                        kv[v] = vvalue[0];
                    }
                }
                return new System.Collections.Generic.List<string>(new string[1] { kv[v] });
            }
         }
        //****************
        public class IfFnc : ScriptFunction
        {
            ScriptFunction test;
            ScriptFunction call;
            public IfFnc(ScriptFunction testFnc, ScriptFunction subFnc)
            {
                test = testFnc;
                call = subFnc;
            }
            /// <summary>
            /// Runs the body once when the test yields a non-empty first string, so "0" also counts
            /// as true; a null test result is returned as failure, otherwise the result is an empty
            /// list.
            /// </summary>
            public override System.Collections.Generic.List<string>  Execute(IScriptable rootNamespace)
            {
                System.Collections.Generic.List<string> b = test.Execute(rootNamespace);
                if (b == null) return null;
                if (b.Count == 0)
                    return new System.Collections.Generic.List<string>();
                if (b[0].Length== 0)
                    return new System.Collections.Generic.List<string>();
                // The body's own result, including a null failure, is discarded.
                call.Execute(rootNamespace);
                return new System.Collections.Generic.List<string>();
            }
        }
        //****************
        public class CompareFnc : ScriptFunction
        {
            ScriptFunction left;
            ScriptFunction right;
            /// <summary>
            /// Receives the comparison result; the lambdas in DoAction look only at its sign, which
            /// matters because CompareOrdinal can return any negative or positive number.
            /// </summary>
            System.Func<int, bool> holds;
            public CompareFnc(ScriptFunction leftFnc, ScriptFunction rightFnc, System.Func<int, bool> holdsFnc)
            {
                left = leftFnc;
                right = rightFnc;
                holds = holdsFnc;
            }
            /// <summary>
            /// Compares the first strings of both sides, as numbers when both are numbers; true is
            /// "1" and false an empty string, as If and While read them.
            /// </summary>
            public override System.Collections.Generic.List<string>  Execute(IScriptable rootNamespace)
            {
                // The left side runs before the right, so an assignment on the left takes effect
                // first; a null from either side stops the comparison.
                System.Collections.Generic.List<string> a = left.Execute(rootNamespace);
                if (a == null) return null;
                System.Collections.Generic.List<string> b = right.Execute(rootNamespace);
                if (b == null) return null;
                // An empty list counts as the empty string, which does not parse as a number and
                // so forces the ordinal comparison.
                string sa = a.Count > 0 ? a[0] : "", sb = b.Count > 0 ? b[0] : "";
                double da, db;
                var inv = System.Globalization.CultureInfo.InvariantCulture;
                // Both sides must parse with invariant culture: "10" > "9" holds numerically,
                // while "10" > "a" falls back to ordinal order, where '1' sorts before 'a', so the
                // test fails.
                int c = double.TryParse(sa, System.Globalization.NumberStyles.Float, inv, out da) && double.TryParse(sb, System.Globalization.NumberStyles.Float, inv, out db) ? da.CompareTo(db) : string.CompareOrdinal(sa, sb);
                return new System.Collections.Generic.List<string>(new string[1] { holds(c) ? "1" : "" });
            }
        }
        //************************
        public class WhileFnc : ScriptFunction
        {
            ScriptFunction test;
            ScriptFunction call;
            public WhileFnc(ScriptFunction testFnc, ScriptFunction subFnc)
            {
                test = testFnc;
                call = subFnc;
            }
            /// <summary>
            /// Re-runs the test before every pass and stops on null, no string or an empty first
            /// string; there is no pass limit, so only a change made by the body or the host ends
            /// the loop.
            /// </summary>
            public override System.Collections.Generic.List<string>  Execute(IScriptable rootNamespace)
            {
                while (true)
                {
                    System.Collections.Generic.List<string>  b = test.Execute(rootNamespace);
                    if (b == null) return null;
                    if (b.Count == 0)
                        return new System.Collections.Generic.List<string>();
                    if (b[0].Length == 0)
                        return new System.Collections.Generic.List<string>(); 
                    // Body results, including null, are ignored and do not end the loop.
                    call.Execute(rootNamespace);
                }
            }
        }
        //*********************
        public class ForEach : ScriptFunction
        {
            ScriptFunction src;
            ScriptFunction call;
            /// <summary>
            /// Name of the loop variable in GlobalValue.kv.
            /// </summary>
            string globalVal;
            public   ForEach(string val, ScriptFunction sourceArray, ScriptFunction callStack)
            {
                src = sourceArray;
                call = callStack;
                globalVal = val;
                // Creates the loop variable at parse time with an empty value if it is new.
                if (!GlobalValue.kv.ContainsKey(val)) 
                    GlobalValue.kv.Add(val, "");
            }
            /// <summary>
            /// Evaluates the source once, then stores each of its strings in the loop variable and
            /// runs the body; a source giving ["a","b"] runs the body with "a" and then "b", and
            /// the variable stays "b" afterwards.
            /// </summary>
            public override System.Collections.Generic.List<string>  Execute(IScriptable rootNamespace)
            {
                System.Collections.Generic.List<string>  srcA = src.Execute(rootNamespace);
                if (srcA == null) return null;
                System.Collections.Generic.List<string>  res = new System.Collections.Generic.List<string>();
                foreach (string sr in srcA)
                {
                    GlobalValue.kv[globalVal] = sr;
                    // Only the last body result is returned; an empty source returns an empty
                    // list, and a null from the body does not stop the loop.
                    res = call .Execute(rootNamespace);
                }
                return res;
            }
        }
        /// <summary>
        /// One link of a dotted prefix; for a.b. the node for b has the node for a as baseSpace.
        /// </summary>
        public class ScriptNamespace
        {
            public ScriptNamespace baseSpace;
            /// <summary>
            /// Variable zur Stringspeicherung des Variablennamens
            /// </summary>
            public string v;

            /// <summary>
            /// Position text of the name's token, set in DoAction and used in the not-found
            /// message.
            /// </summary>
            public string ErrInfo = "";
            /// <summary>
            /// Konstruktor
            /// </summary>
            /// <param name="ns">Variablenname</param>
            public ScriptNamespace(string ns, ScriptNamespace baseNameSpace)
            {
                baseSpace = baseNameSpace;
                v = ns;
            }

            /// <summary>
            /// Resolves left to right by recursing to the first link, which looks itself up on
            /// handler; each later link looks itself up on the object returned by the links before
            /// it.
            /// </summary>
            internal IScriptable Lookup(IScriptable handler)
            {
                IScriptable ret = handler;
                if (baseSpace != null)
                    ret = baseSpace.Lookup(handler);
                // Only a null from the earlier links is reported through handler.ScriptError; a
                // null from this link's own ScriptLookupNamespace is returned without a message,
                // and FunctionCall turns it into failure.
                if (ret == null)
                {
                    handler.ScriptError("Error on " + ErrInfo + " : " + v + " Not found");
                    return null;
                }
                return ret.ScriptLookupNamespace(v);
            }
        }
        public class ValueCollection
        {
            private System.Collections.Generic.List<ScriptFunction> vals = new System.Collections.Generic.List<ScriptFunction>();
            public ValueCollection()
            { }
            public ValueCollection(ScriptFunction v)
            {
                vals.Add(v);
            }
            /// <summary>
            /// Appends the other collection's expressions after this one's, which keeps source
            /// order when case 29 builds the list from the right.
            /// </summary>
            public void Add(ValueCollection v)
            {
                vals.AddRange(v.vals);
            }
            /// <summary>
            /// Evaluates every argument in order and concatenates all their strings; the first null
            /// returns null, so the call is not made.
            /// </summary>
            public string[] getVals(IScriptable rootNameSpace)
            {
                System.Collections.Generic.List<string> res = new System.Collections.Generic.List<string>();
                foreach (ScriptFunction sf in vals)
                {
                    System.Collections.Generic.List<string> r = sf.Execute(rootNameSpace);
                    if (r == null) return null;
                    res.AddRange(r);
                }
                return res.ToArray();
            }

        }

        /// <summary>
        /// Semantic value of the parser stack
        /// </summary>
        public struct yyValType
        {
            /// <summary>
            /// Filled by the actions for Listing, list, Selective, Value, SubFunction and BoolExpr;
            /// vc serves ValueList and ns serves NameSpace.
            /// </summary>
            public ScriptFunction seq;
            public ValueCollection vc;
            public ScriptNamespace ns;
            /// <summary>
            /// Position text the scanner records for a token, copied into ErrInfo by the actions.
            /// </summary>
            public string ERR_INF;
            /// <summary>
            /// Token text the scanner sets for String and ConstVal.
            /// </summary>
            public string s;
        }
#endregion
#region Script functions & namespace

        /// <summary>
        /// Plain instances are statement sequences; the subclasses override Execute to act as
        /// single nodes and leave parts empty.
        /// </summary>
        public class ScriptFunction
        {
            public string ErrInfo = "";
            private System.Collections.Generic.List<ScriptFunction> parts = new System.Collections.Generic.List<ScriptFunction>();
            public void Add(ScriptFunction fnc)
            {
                parts.Add(fnc);
            }
            /// <summary>
            /// Copies sf's children rather than sf itself, so it fits only plain sequences;
            /// DoAction passes it only Listing values, which are always plain ScriptFunction
            /// objects.
            /// </summary>
            public void AddRange(ScriptFunction sf)
            {
                parts.AddRange(sf.parts);
            }
            /// <summary>
            /// Runs the children in order and returns the last one's result; the first null stops
            /// the run and is returned.
            /// </summary>
            public virtual System.Collections.Generic.List<string>  Execute(IScriptable rootNamespace)
            {
                // With no children the result stays null, so an empty sequence reports failure to
                // its caller.
                System.Collections.Generic.List<string>  res = null;
                foreach (ScriptFunction sf in parts)
                {
                    res = sf.Execute(rootNamespace);
                    if (res == null) return null;
                }
                return res;
            }
        }
#endregion



        /* friendly name of terminals, indexed by internal number;         */
        /* error reporting tries to explain which tokens were acceptable,  */
        /* but without friendly names it would use token numbers.          */
        /// <summary>
        /// Zum Anschauen der Terminals
        /// </summary>
        /// <param name="terminal"></param>
        /// <returns></returns>
        protected override string TerminalToString(int terminal)
        {
            // An enum value with no name formats as its number, so matching the number's own text
            // marks a single-character token; 128 gives "String", while 59 is not in Tokens and is
            // shown through CharToString.
            if (((Tokens)terminal).ToString() != terminal.ToString())
                return ((Tokens)terminal).ToString();
            return CharToString((char)terminal);
        }

/// <summary>
/// MOST IMPORTANT CODE in the file ...
/// EVERY code in the actions insert in this function!!!!!!
/// </summary>
/// <param name="action">Call index</param>
  protected override void DoAction(int action)
  {
    // Each case runs when its rule is reduced; value_stack.top - 1 is the rule's last symbol, top
    // - 2 the one before it, and so on, and yyval becomes the value of the rule's left side.
    switch(action)
    {
      case 3: // SOF -> Listing , EOF 
         {
                 // EOF sits at top - 1, so the Listing is at top - 2; its statements are spliced
                 // into res.
                 res.AddRange(value_stack.array[value_stack.top - 2].seq);
             } 
        break;
      case 4: // Listing -> list , ';' 
{
                    // Wraps a single statement in a fresh sequence, so every Listing value is a
                    // plain ScriptFunction, which AddRange in cases 6 and 7 relies on.
                    yyval.seq = new ScriptFunction();
                    yyval.seq.Add(value_stack.array[value_stack.top - 2].seq);
                }
        break;
      case 5: // Listing -> Selective 
{
                    yyval.seq = new ScriptFunction();
                    yyval.seq.Add(value_stack.array[value_stack.top - 1].seq);
                }
        break;
      case 6: // Listing -> list , ';' , Listing 
{
                    // Right recursion: the first statement is added as a child and the rest's
                    // children are spliced in, so a; b; c; yields one sequence [a, b, c] instead
                    // of a nested chain.
                    yyval.seq = new ScriptFunction();
                    yyval.seq.Add(value_stack.array[value_stack.top - 3].seq);
                    yyval.seq.AddRange(value_stack.array[value_stack.top - 1].seq);
                }
        break;
      case 7: // Listing -> Selective , Listing 
{
                    yyval.seq = new ScriptFunction();
                    yyval.seq.Add(value_stack.array[value_stack.top - 2].seq);
                    yyval.seq.AddRange(value_stack.array[value_stack.top - 1].seq);
                }
        break;
      case 8: // Selective -> FOREACH , '(' , '[' , String , ']' , IN , Value , ')' , SubFunction 
{
                    // In this nine-symbol rule FOREACH is at top - 9, String at top - 6, Value at
                    // top - 3 and SubFunction at top - 1.
                    yyval.seq = new ForEach(value_stack.array[value_stack.top - 6].s, value_stack.array[value_stack.top - 3].seq, value_stack.array[value_stack.top - 1].seq);
                    yyval.seq.ErrInfo = value_stack.array[value_stack.top - 9].ERR_INF;
                }
        break;
      case 9: // Selective -> WHILE , '(' , BoolExpr , ')' , SubFunction 
{
                    yyval.seq = new WhileFnc(value_stack.array[value_stack.top - 3].seq, value_stack.array[value_stack.top - 1].seq);
                    yyval.seq.ErrInfo = value_stack.array[value_stack.top - 5].ERR_INF;
                }
        break;
      case 10: // Selective -> IF , '(' , BoolExpr , ')' , SubFunction 
{
                    yyval.seq = new IfFnc(value_stack.array[value_stack.top - 3].seq, value_stack.array[value_stack.top - 1].seq);
                    yyval.seq.ErrInfo = value_stack.array[value_stack.top - 5].ERR_INF;
                }
        break;
      // Passes the inner value through unchanged; a braced body is the Listing's sequence, and
      // case 12 passes a single statement on without a wrapper.
      case 11: // SubFunction -> '{' , Listing , '}' 
                              { yyval = value_stack.array[value_stack.top - 2]; }
        break;
      case 12: // SubFunction -> list , ';' 
                    { yyval = value_stack.array[value_stack.top - 2]; }
        break;
      // Each comparison builds a CompareFnc with a predicate on the sign; == takes two symbols, so
      // the left Value is at top - 4 rather than top - 3.
      case 13: // BoolExpr -> Value , '=' , '=' , Value 
                    { yyval.seq = new CompareFnc(value_stack.array[value_stack.top - 4].seq, value_stack.array[value_stack.top - 1].seq, c => c == 0); }
        break;
      case 14: // BoolExpr -> Value , '>' , Value 
                    { yyval.seq = new CompareFnc(value_stack.array[value_stack.top - 3].seq, value_stack.array[value_stack.top - 1].seq, c => c > 0); }
        break;
      case 15: // BoolExpr -> Value , '>' , '=' , Value 
                    { yyval.seq = new CompareFnc(value_stack.array[value_stack.top - 4].seq, value_stack.array[value_stack.top - 1].seq, c => c >= 0); }
        break;
      case 16: // BoolExpr -> Value , '<' , Value 
                    { yyval.seq = new CompareFnc(value_stack.array[value_stack.top - 3].seq, value_stack.array[value_stack.top - 1].seq, c => c < 0); }
        break;
      case 17: // BoolExpr -> Value , '<' , '=' , Value 
                    { yyval.seq = new CompareFnc(value_stack.array[value_stack.top - 4].seq, value_stack.array[value_stack.top - 1].seq, c => c <= 0); }
        break;
      // A negation holds when the condition gives no string or an empty one.
      case 18: // BoolExpr -> '!' , BoolExpr 
                    { yyval.seq = new CompareFnc(value_stack.array[value_stack.top - 1].seq, new ConstValue(""), c => c == 0); }
        break;
      case 19: // BoolExpr -> '(' , BoolExpr , ')' 
                    { yyval = value_stack.array[value_stack.top - 2]; }
        break;
      case 20: // list -> Value 
                    { yyval = value_stack.array[value_stack.top - 1]; }
        break;
      // String is at top - 4 and Value at top - 1; the name's token position becomes the node's
      // ErrInfo.
      case 21: // list -> '[' , String , ']' , '=' , Value 
{
                    yyval.seq = new GlobalValue(value_stack.array[value_stack.top - 4].s,value_stack.array[ value_stack.top - 1].seq);
                    yyval.seq.ErrInfo = value_stack.array[value_stack.top - 4].ERR_INF;
                }
        break;
      // Literal text from a quoted string or a digit run, kept as a string.
      case 22: // Value -> ConstVal 
{
                    yyval.seq =new ConstValue(value_stack.array[value_stack.top - 1].s);
                    yyval.seq.ErrInfo = value_stack.array[value_stack.top - 1].ERR_INF;
                }
        break;
      case 23: // Value -> '[' , String , ']' 
{
                    yyval.seq = new GlobalValue(value_stack.array[value_stack.top - 2].s);
                    yyval.seq.ErrInfo = value_stack.array[value_stack.top - 2].ERR_INF;
                }
        break;
      // A call with no arguments gets an empty collection, which evaluates to an empty parameter
      // array rather than null.
      case 24: // Value -> NameSpace , String , '(' , ')' 
{
                    yyval.seq =new FunctionCall(value_stack.array[value_stack.top - 4].ns,value_stack.array[ value_stack.top - 3].s,new ValueCollection());
                    yyval.seq.ErrInfo = value_stack.array[value_stack.top - 3].ERR_INF;
                }
        break;
      case 25: // Value -> String , '(' , ')' 
{
                    yyval.seq =new FunctionCall(null,value_stack.array[ value_stack.top - 3].s,new ValueCollection());
                    yyval.seq.ErrInfo = value_stack.array[value_stack.top - 3].ERR_INF;
                }
        break;
      case 26: // Value -> NameSpace , String , '(' , ValueList , ')' 
{
                    // NameSpace is at top - 5, the function name at top - 4 and ValueList at top -
                    // 2.
                    yyval.seq = new FunctionCall(value_stack.array[value_stack.top - 5].ns,value_stack.array[ value_stack.top - 4].s,value_stack.array[ value_stack.top - 2].vc);
                    yyval.seq.ErrInfo = value_stack.array[value_stack.top - 4].ERR_INF;
                }
        break;
      case 27: // Value -> String , '(' , ValueList , ')' 
{
                    yyval.seq = new FunctionCall(null,value_stack.array[ value_stack.top - 4].s,value_stack.array[ value_stack.top - 2].vc);
                    yyval.seq.ErrInfo = value_stack.array[value_stack.top - 4].ERR_INF;
                }
        break;
      case 28: // ValueList -> Value 
{ yyval.vc = new ValueCollection(value_stack.array[value_stack.top - 1].seq); }
        break;
      // Builds from the right: for f(a, b, c) the collection for c is made first and each level
      // puts its own Value in front, so the order stays a, b, c.
      case 29: // ValueList -> Value , ',' , ValueList 
{
                    yyval.vc = new ValueCollection(value_stack.array[value_stack.top - 3].seq); yyval.vc.Add(value_stack.array[value_stack.top - 1].vc);
                }
        break;
      case 30: // NameSpace -> String , '.' 
{
                    yyval.ns = new ScriptNamespace(value_stack.array[value_stack.top - 2].s, null);
                    yyval.ns.ErrInfo = value_stack.array[value_stack.top - 2].ERR_INF;
                }
        break;   
      case 31:  // NameSpace -> NameSpace , String , '.' 
{
                    // For a.b.f(), "a." reduces by case 30 and "b." by this case, giving a link b
                    // whose base is a.
                    yyval.ns = new ScriptNamespace(value_stack.array[value_stack.top - 2].s, value_stack.array[value_stack.top - 3].ns);
                    yyval.ns.ErrInfo = value_stack.array[value_stack.top - 2].ERR_INF;
                }
        break;
    }
  }
  
  /// <summary>
  /// Fills the rule and state tables that the base class's parse loop reads; rule numbers match the
  /// DoAction cases.
  /// </summary>
  protected override void Initialize()
  {
    // The same numbers as Tokens.error and Tokens.EOF; the scanner returns 127 at end of input.
    this.errToken = 126;
    this.eofToken = 127;
	rules=new Rule[32];
	// Each Rule holds a left side and its right-side symbols: negative numbers are non-terminals
	// indexed into nonTerminals (-1 SOF, -3 Listing); positive ones are terminals, either a
	// character code such as 59 for ';' or a Tokens value.
	rules[1]=new Rule(-2, new int[]{-1,127});
	// An empty script; there is no DoAction case for it, so res stays empty.
	rules[2]=new Rule(-1, new int[]{127});
	rules[3]=new Rule(-1, new int[]{-3,127});
	rules[4]=new Rule(-3, new int[]{-4,59});
	rules[5]=new Rule(-3, new int[]{-5});
	rules[6]=new Rule(-3, new int[]{-4,59,-3});
	rules[7]=new Rule(-3, new int[]{-5,-3});
	// Read against the case 8 comment: 130 FOREACH, 40 '(', 91 '[', 128 String, 93 ']', 131 IN, -6
	// Value, 41 ')', -7 SubFunction.
	rules[8]=new Rule(-5, new int[]{130,40,91,128,93,131,-6,41,-7});
	rules[9]=new Rule(-5, new int[]{133,40,-8,41,-7});
	rules[10]=new Rule(-5, new int[]{132,40,-8,41,-7});
	rules[11]=new Rule(-7, new int[]{123,-3,125});
	rules[12]=new Rule(-7, new int[]{-4,59});
	// The comparison rules build a CompareFnc, which While and If run as their test.
	rules[13]=new Rule(-8, new int[]{-6,61,61,-6});
	rules[14]=new Rule(-8, new int[]{-6,62,-6});
	rules[15]=new Rule(-8, new int[]{-6,62,61,-6});
	rules[16]=new Rule(-8, new int[]{-6,60,-6});
	rules[17]=new Rule(-8, new int[]{-6,60,61,-6});
	rules[18]=new Rule(-8, new int[]{33,-8});
	rules[19]=new Rule(-8, new int[]{40,-8,41});
	rules[20]=new Rule(-4, new int[]{-6});
	rules[21]=new Rule(-4, new int[]{91,128,93,61,-6});
	rules[22]=new Rule(-6, new int[]{129});
	rules[23]=new Rule(-6, new int[]{91,128,93});
	rules[24]=new Rule(-6, new int[]{-9,128,40,41});
	rules[25]=new Rule(-6, new int[]{128,40,41});
	rules[26]=new Rule(-6, new int[]{-9,128,40,-10,41});
	rules[27]=new Rule(-6, new int[]{128,40,-10,41});
	rules[28]=new Rule(-10, new int[]{-6});
	rules[29]=new Rule(-10, new int[]{-6,44,-10});
	rules[30]=new Rule(-9, new int[]{128,46});
	rules[31]=new Rule(-9, new int[]{-9,128,46});

    // State(actions, gotos) takes pairs: each action pairs a token with a target, positive to
    // shift into that state and negative to reduce by that rule; each goto pairs a non-terminal
    // with the state entered after reducing it. State(-n) reduces by rule n on any token.
    states=new State[78];
	AddState(0, new State(new int[]{127,3,129,10,91,11,128,28,130,37,133,49,132,73},new int[]{-1,1,-3,4,-4,6,-6,9,-9,19,-5,35}));
	AddState(1, new State(new int[]{127,2}));
	// Reducing rule 1, the $accept rule, ends the parse.
	AddState(2, new State(-1));
	AddState(3, new State(-2));
	AddState(4, new State(new int[]{127,5}));
	AddState(5, new State(-3));
	AddState(6, new State(new int[]{59,7}));
	// After list ';' the Listing ends on EOF or '}' (reduce by rule 4); otherwise another
	// statement is read for rule 6.
	AddState(7, new State(new int[]{129,10,91,11,128,28,130,37,133,49,132,73,127,-4,125,-4},new int[]{-3,8,-4,6,-6,9,-9,19,-5,35}));
	AddState(8, new State(-6));
	AddState(9, new State(-20));
	AddState(10, new State(-22));
	AddState(11, new State(new int[]{128,12}));
	AddState(12, new State(new int[]{93,13}));
	// After '[' String ']' at statement start, '=' continues an assignment and ';' reduces a read
	// by rule 23; any other token is a syntax error.
	AddState(13, new State(new int[]{61,14,59,-23}));
	AddState(14, new State(new int[]{129,10,91,16,128,28},new int[]{-6,15,-9,19}));
	AddState(15, new State(-21));
	AddState(16, new State(new int[]{128,17}));
	AddState(17, new State(new int[]{93,18}));
	// Inside an expression '[' String ']' is always a read, so an assignment cannot be nested.
	AddState(18, new State(-23));
	AddState(19, new State(new int[]{128,20}));
	AddState(20, new State(new int[]{40,21,46,34}));
	AddState(21, new State(new int[]{41,22,129,10,91,16,128,28},new int[]{-10,23,-6,25,-9,19}));
	AddState(22, new State(-24));
	AddState(23, new State(new int[]{41,24}));
	AddState(24, new State(-26));
	AddState(25, new State(new int[]{44,26,41,-28}));
	AddState(26, new State(new int[]{129,10,91,16,128,28},new int[]{-10,27,-6,25,-9,19}));
	AddState(27, new State(-29));
	// A word followed by '.' starts a namespace and one followed by '(' starts a call; a bare word
	// is not a Value and is rejected.
	AddState(28, new State(new int[]{46,29,40,30}));
	AddState(29, new State(-30));
	AddState(30, new State(new int[]{41,31,129,10,91,16,128,28},new int[]{-10,32,-6,25,-9,19}));
	AddState(31, new State(-25));
	AddState(32, new State(new int[]{41,33}));
	AddState(33, new State(-27));
	AddState(34, new State(-31));
	AddState(35, new State(new int[]{129,10,91,11,128,28,130,37,133,49,132,73,127,-5,125,-5},new int[]{-3,36,-4,6,-6,9,-9,19,-5,35}));
	AddState(36, new State(-7));
	AddState(37, new State(new int[]{40,38}));
	AddState(38, new State(new int[]{91,39}));
	AddState(39, new State(new int[]{128,40}));
	AddState(40, new State(new int[]{93,41}));
	AddState(41, new State(new int[]{131,42}));
	AddState(42, new State(new int[]{129,10,91,16,128,28},new int[]{-6,43,-9,19}));
	AddState(43, new State(new int[]{41,44}));
	// A body is '{' Listing '}' or a single list statement; if, while and foreach need braces
	// here.
	AddState(44, new State(new int[]{123,46,129,10,91,11,128,28},new int[]{-7,45,-4,54,-6,9,-9,19}));
	AddState(45, new State(-8));
	AddState(46, new State(new int[]{129,10,91,11,128,28,130,37,133,49,132,73},new int[]{-3,47,-4,6,-6,9,-9,19,-5,35}));
	AddState(47, new State(new int[]{125,48}));
	AddState(48, new State(-11));
	AddState(49, new State(new int[]{40,50}));
	AddState(50, new State(new int[]{129,10,91,16,128,28,33,68,40,70},new int[]{-8,51,-6,56,-9,19}));
	AddState(51, new State(new int[]{41,52}));
	AddState(52, new State(new int[]{123,46,129,10,91,11,128,28},new int[]{-7,53,-4,54,-6,9,-9,19}));
	AddState(53, new State(-9));
	AddState(54, new State(new int[]{59,55}));
	AddState(55, new State(-12));
	// After the first Value of a condition only '=', '>' or '<' may follow, so a bare value such
	// as if (x) is rejected and '=' must be doubled.
	AddState(56, new State(new int[]{61,57,62,60,60,64}));
	AddState(57, new State(new int[]{61,58}));
	AddState(58, new State(new int[]{129,10,91,16,128,28},new int[]{-6,59,-9,19}));
	AddState(59, new State(-13));
	// After '>', another '=' selects >= (state 62); otherwise the next Value completes > by rule
	// 14.
	AddState(60, new State(new int[]{61,62,129,10,91,16,128,28},new int[]{-6,61,-9,19}));
	AddState(61, new State(-14));
	AddState(62, new State(new int[]{129,10,91,16,128,28},new int[]{-6,63,-9,19}));
	AddState(63, new State(-15));
	AddState(64, new State(new int[]{61,66,129,10,91,16,128,28},new int[]{-6,65,-9,19}));
	AddState(65, new State(-16));
	AddState(66, new State(new int[]{129,10,91,16,128,28},new int[]{-6,67,-9,19}));
	AddState(67, new State(-17));
	AddState(68, new State(new int[]{129,10,91,16,128,28,33,68,40,70},new int[]{-8,69,-6,56,-9,19}));
	AddState(69, new State(-18));
	AddState(70, new State(new int[]{129,10,91,16,128,28,33,68,40,70},new int[]{-8,71,-6,56,-9,19}));
	AddState(71, new State(new int[]{41,72}));
	AddState(72, new State(-19));
	AddState(73, new State(new int[]{40,74}));
	AddState(74, new State(new int[]{129,10,91,16,128,28,33,68,40,70},new int[]{-8,75,-6,56,-9,19}));
	AddState(75, new State(new int[]{41,76}));
	AddState(76, new State(new int[]{123,46,129,10,91,11,128,28},new int[]{-7,77,-4,54,-6,9,-9,19}));
	AddState(77, new State(-10));

    // Names for error messages, indexed by the negated non-terminal numbers; index 0 is unused.
    nonTerminals = new string[] {"", "SOF", "$accept", 
      "Listing", "list", "Selective", "Value", "SubFunction", "BoolExpr", "NameSpace", 
      "ValueList", };
  }
    }
}

namespace Alvetro.Common.Utils.Calculator.Scripter
{
  /// <summary>
  /// Gardens Point Parser Generator
  /// Symbolic definitions of tokens
  /// </summary>
  public enum Tokens {
    /// <summary>
    /// String is a bare word and ConstVal a quoted text or digit run; codes start at 126, above
    /// every single-character token the scanner returns.
    /// </summary>
    error=126,EOF=127,String=128,ConstVal=129,FOREACH=130,
    IN=131,IF=132,WHILE=133};
}
