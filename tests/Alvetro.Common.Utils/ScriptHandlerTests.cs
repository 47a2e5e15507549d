/*
 * Parses small scripts with a ScriptHandler and runs them against a Host that records each call it
 * gets. Parsing reports errors through the handler's overridable onError, and running resolves a
 * prefix such as dev through ScriptLookupNamespace before calling the function on the object it
 * returns.
 */
using System.Collections.Generic;
using Alvetro.Common.Utils.Calculator.Scripter;
using Xunit;

namespace Tests.CommonUtils
{
    public class ScriptHandlerTests
    {
        class Handler : ScriptHandler
        {
            public readonly List<string> errors = new List<string>();
            /// <summary>
            /// Collecting messages here lets the tests count parse errors and read their text.
            /// </summary>
            public override void onError(string s) { errors.Add(s); }
        }

        // Host object the script calls into: records calls, and knows one child namespace "dev".
        class Host : IScriptable
        {
            public readonly List<string> calls = new List<string>();
            public Host child;
            public List<string> ScriptCallFunction(string name, string[] pars)
            {
                calls.Add(name + "(" + string.Join(",", pars) + ")");
                return new List<string> { "ok" };
            }
            public IScriptable ScriptLookupNamespace(string name) { return name == "dev" ? child : null; }
            public void ScriptError(string msg) { calls.Add("error " + msg); }
        }

        [Fact]
        public void Script_RunsGlobalsAndNamespacedCallsOnTheHost()
        {
            var handler = new Handler();
            // [speed] is a script variable set to "5" and then passed as an argument to Move in
            // the dev namespace.
            var script = handler.parse("[speed] = \"5\"; dev.Move([speed], \"north\");");
            Assert.Empty(handler.errors);

            var root = new Host { child = new Host() };
            script.Execute(root);

            // The call reaches the child, not the root, with its name lowercased, the variable
            // replaced by 5 and the quotes stripped from north.
            Assert.Equal(new[] { "move(5,north)" }, root.child.calls);
            Assert.Empty(root.calls);
        }

        [Fact]
        public void Script_IfRunsItsBodyOnlyWhenItsComparisonHolds()
        {
            var handler = new Handler();
            // With level 9, the first test holds, 9 == "10" does not, and the negated test holds
            // because 9 >= 10 is false.
            var script = handler.parse("[level] = 9; if ([level] < 10) dev.Low(); if ([level] == \"10\") dev.Ten(); if (!([level] >= 10)) { dev.Below(); }");
            Assert.Empty(handler.errors);

            var root = new Host { child = new Host() };
            script.Execute(root);

            Assert.Equal(new[] { "low()", "below()" }, root.child.calls);
        }

        [Fact]
        public void Script_SyntaxErrorIsReportedWithItsPosition()
        {
            var handler = new Handler();
            // The closing bracket is missing, and the single error must say on which line and
            // column.
            handler.parse("move(\"a\";");
            Assert.StartsWith("Error on Line 1 Column", Assert.Single(handler.errors));
        }
    }
}
