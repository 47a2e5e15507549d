/*
 * Parses a script by starting its ScriptScanner on the text and running the inherited Parse, then
 * returns the parser's res result.
 */
namespace Alvetro.Common.Utils.Calculator.Scripter
{
    public class ScriptHandler : Parser
    {
        public ScriptFunction parse(string script)
        {
            ((ScriptScanner)scanner).start(script);
            Parse();
            return res;
        }

        public ScriptHandler()
            : base()
        {
            // The scanner keeps a back-reference to this handler.
            scanner = new ScriptScanner();
            ((ScriptScanner)scanner).handler = this;
        }

    }
}
