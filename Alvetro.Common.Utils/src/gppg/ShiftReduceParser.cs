// Stands for the Gardens Point Parser Generator (GPPG) runtime, namespace gppg: the table-driven LR
// parser base class, scanner base class and text location that the generated Calculator and Scripter
// parsers build on. No served package has this old (namespace gppg, AddState/State/Rule) runtime, so
// only the members those parsers and their scanners call are written here, from their callers.
using System.Collections.Generic;
using System.Text;

namespace gppg
{
    /// <summary>Start and end line/column of a token or of a reduced rule.</summary>
    public class LexLocation : IMerge<LexLocation>
    {
        public int sLin, sCol, eLin, eCol;

        public LexLocation() { }

        public LexLocation(int sl, int sc, int el, int ec)
        {
            sLin = sl; sCol = sc; eLin = el; eCol = ec;
        }

        public LexLocation Merge(LexLocation last)
        {
            return new LexLocation(sLin, sCol, last.eLin, last.eCol);
        }
    }

    /// <summary>Scanner the parser pulls its tokens from: yylex returns the next token and leaves
    /// its value in yylval.</summary>
    public abstract class IScanner<YYSTYPE, YYLTYPE> where YYSTYPE : struct
    {
        public YYSTYPE yylval;
        public YYLTYPE yylloc;

        public abstract int yylex();

        public virtual void yyerror(string format, params object[] args) { }
    }

    /// <summary>One parser state: shift/reduce actions by token, gotos by nonterminal, or one
    /// default action.</summary>
    public class State
    {
        public int num;
        public Dictionary<int, int> parser_table;
        public Dictionary<int, int> Goto;
        public int defaultAction;

        public State(int[] actions, int[] gotos) : this(actions)
        {
            Goto = Pairs(gotos);
        }

        public State(int[] actions)
        {
            parser_table = Pairs(actions);
        }

        public State(int defaultAction)
        {
            this.defaultAction = defaultAction;
        }

        private static Dictionary<int, int> Pairs(int[] list)
        {
            var d = new Dictionary<int, int>();
            for (int i = 0; i < list.Length; i += 2)
                d[list[i]] = list[i + 1];
            return d;
        }
    }

    /// <summary>Grammar rule: left-hand nonterminal and right-hand symbols.</summary>
    public class Rule
    {
        public int lhs;
        public int[] rhs;

        public Rule(int lhs, int[] rhs)
        {
            this.lhs = lhs;
            this.rhs = rhs;
        }
    }

    public class ParserStack<T>
    {
        public T[] array = new T[1];
        public int top = 0;

        public void Push(T value)
        {
            if (top >= array.Length)
                System.Array.Resize(ref array, array.Length * 2);
            array[top++] = value;
        }

        public T Pop()
        {
            return array[--top];
        }

        public T Top()
        {
            return array[top - 1];
        }

        public bool IsEmpty()
        {
            return top == 0;
        }
    }

    /// <summary>LR parser: the generated subclass fills states/rules in Initialize and runs the
    /// semantic actions in DoAction.</summary>
    public abstract class ShiftReduceParser<YYSTYPE, YYLTYPE>
        where YYSTYPE : struct
        where YYLTYPE : IMerge<YYLTYPE>
    {
        public IScanner<YYSTYPE, YYLTYPE> scanner;

        protected YYSTYPE yyval;
        protected YYLTYPE yyloc;
        protected State[] states;
        protected Rule[] rules;
        protected string[] nonTerminals;
        protected int errToken;
        protected int eofToken;

        protected ParserStack<State> state_stack = new ParserStack<State>();
        protected ParserStack<YYSTYPE> value_stack = new ParserStack<YYSTYPE>();
        protected ParserStack<YYLTYPE> location_stack = new ParserStack<YYLTYPE>();

        private int next;
        private State current_state;

        protected abstract void Initialize();
        protected abstract void DoAction(int action);
        protected abstract string TerminalToString(int terminal);

        protected void AddState(int statenr, State state)
        {
            states[statenr] = state;
            state.num = statenr;
        }

        protected static string CharToString(char ch)
        {
            switch (ch)
            {
                case '\a': return @"'\a'";
                case '\b': return @"'\b'";
                case '\f': return @"'\f'";
                case '\n': return @"'\n'";
                case '\r': return @"'\r'";
                case '\t': return @"'\t'";
                case '\v': return @"'\v'";
                case '\0': return @"'\0'";
                default: return string.Format("'{0}'", ch);
            }
        }

        /// <summary>Parses the scanner's input; false on a syntax error that no error rule takes up
        /// (after the error went to scanner.yyerror).</summary>
        public bool Parse()
        {
            Initialize();
            next = 0;
            state_stack = new ParserStack<State>();
            value_stack = new ParserStack<YYSTYPE>();
            location_stack = new ParserStack<YYLTYPE>();
            current_state = states[0];
            state_stack.Push(current_state);
            value_stack.Push(yyval);
            location_stack.Push(yyloc);

            while (true)
            {
                int action = current_state.defaultAction;
                if (current_state.parser_table != null)
                {
                    if (next == 0)
                        next = scanner.yylex();
                    int a;
                    if (current_state.parser_table.TryGetValue(next, out a))
                        action = a;
                }

                if (action > 0)
                {
                    Shift(action);
                }
                else if (action < 0)
                {
                    Reduce(-action);
                    if (action == -1)
                        return true;
                }
                else if (!ErrorRecovery())
                {
                    return false;
                }
            }
        }

        private void Shift(int statenr)
        {
            current_state = states[statenr];
            value_stack.Push(scanner.yylval);
            state_stack.Push(current_state);
            location_stack.Push(scanner.yylloc);
            if (next != eofToken)
                next = 0;
        }

        private void Reduce(int rulenr)
        {
            Rule rule = rules[rulenr];
            int n = rule.rhs.Length;
            // $$ = $1 and @$ = @1..@n unless the action sets them.
            yyval = n > 0 ? value_stack.array[value_stack.top - n] : default(YYSTYPE);
            YYLTYPE first = n > 0 ? location_stack.array[location_stack.top - n] : default(YYLTYPE);
            YYLTYPE last = n > 0 ? location_stack.Top() : default(YYLTYPE);
            yyloc = first != null && last != null ? first.Merge(last) : first;

            DoAction(rulenr);

            for (int i = 0; i < n; i++)
            {
                state_stack.Pop();
                value_stack.Pop();
                location_stack.Pop();
            }
            current_state = state_stack.Top();
            int go;
            if (current_state.Goto != null && current_state.Goto.TryGetValue(rule.lhs, out go))
                current_state = states[go];
            state_stack.Push(current_state);
            value_stack.Push(yyval);
            location_stack.Push(yyloc);
        }

        private bool ErrorRecovery()
        {
            ReportSyntaxError();
            // Pop back to a state that shifts the error token; the grammar's error rule goes on from there.
            while (current_state.parser_table == null || !current_state.parser_table.ContainsKey(errToken))
            {
                state_stack.Pop();
                value_stack.Pop();
                location_stack.Pop();
                if (state_stack.IsEmpty())
                    return false;
                current_state = state_stack.Top();
            }
            int saved = next;
            next = errToken;
            Shift(current_state.parser_table[errToken]);
            next = saved;
            // Drop tokens until one is acceptable after the error token.
            while (current_state.parser_table != null && current_state.defaultAction == 0
                   && !current_state.parser_table.ContainsKey(next))
            {
                if (next == eofToken)
                    return false;
                next = scanner.yylex();
            }
            return true;
        }

        private void ReportSyntaxError()
        {
            StringBuilder msg = new StringBuilder();
            msg.AppendFormat("syntax error, unexpected {0}", TerminalToString(next));
            if (current_state.parser_table != null && current_state.parser_table.Count < 7)
            {
                bool first = true;
                foreach (int terminal in current_state.parser_table.Keys)
                {
                    msg.Append(first ? ", expecting " : ", or ");
                    msg.Append(TerminalToString(terminal));
                    first = false;
                }
            }
            scanner.yyerror(msg.ToString());
        }
    }
}
