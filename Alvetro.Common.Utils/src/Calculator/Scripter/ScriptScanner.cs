/*
 * Splits a script string into tokens for Parser; start must set the text before the first yylex
 * call. Each yylex returns the next token code and fills yylval with the token text in s and its
 * position in ERR_INF. Quoted text and digit runs become ConstVal, the words in, foreach, if and
 * while get their own codes, other words become String, and each punctuation character is returned
 * as its character code. line and lineStartIDX track the position so that col and
 * Parser.ReportError can say where an error occurred.
 */
using System;
using gppg;

namespace Alvetro.Common.Utils.Calculator.Scripter
{
    public class ScriptScanner: IScanner<Parser.yyValType,
            LexLocation>
    {
        /// <summary>
        /// Variable zur Stringspeicherung des InputStreams
        /// </summary>
        private string reader;
        /// <summary>
        /// Variable zur Indexspeicherung des InputStreams
        /// </summary>
        private int readeridx;

        public ScriptHandler handler ;
        /// <summary>
        /// Current 1-based line, advanced on each \n outside quoted text.
        /// </summary>
        public int line = 1;
		
        /// <summary>
        /// Zur Fehlerausgabe beim Scannen
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public override void  yyerror(string format, params object[] args)
        {
            handler.ReportError(format);   
        }
        /// <summary>
        /// start lexxing
        /// </summary>
        /// <param name="s">input string</param>
        public void start(string s)
        {
            reader = s;
            readeridx = 0;
        }
        /// <summary>
        /// Index just after the most recent \n or \r; col counts from it.
        /// </summary>
        public int lineStartIDX;
        public int col { get { return readeridx - lineStartIDX; } }
        /// <summary>
        /// Lexer
        /// </summary>
        /// <returns></returns>
        public override int yylex()    
        {
            char ch = (char)0x7f;
            string buf = "";
			// A fresh value per call, so s and ERR_INF from the previous token do not carry over.
			yylval = new Parser.yyValType();
            while (readeridx < reader.Length)
            {
                ch = reader[readeridx];
                if (buf.Length == 0)
                {
                    if (ch == '\"')
                    {
                        yylval.ERR_INF = "Line " + line + " Column " + col;
                    readeridx++;
                    if (readeridx >= reader.Length)
                        return 127;
                    // Everything up to the next double quote is taken as is, with no escapes and
                    // without counting line breaks; reaching the end first returns EOF.
                    while (reader[readeridx] != '\"') {
                        buf += reader[readeridx++];
                        if (readeridx >= reader.Length)
                            return 127;
                    } readeridx++;
                    yylval.s = buf;
                    return (int)Tokens.ConstVal;
                    }
                    // A digit starts a number only at the start of a token, so a1 stays a word and
                    // 12.5 scans as 12, '.', 5.
                    if (ch >= '0' && ch <= '9')
                    {
                        yylval.ERR_INF = "Line " + line + " Column " + col;
                        buf += ch.ToString();
                        readeridx++;
                        // Reads digits up to the end of the input.
                        while (readeridx < reader.Length && (reader[readeridx] >= '0') &&(reader[readeridx] <='9'))
                        {
                            buf += reader[readeridx++];
                            if (readeridx >= reader.Length)
                                break;
                        }
                        yylval.s = buf;
                        return (int)Tokens.ConstVal;
                    }
                }
                // Punctuation ends a word without being consumed, so "f(" yields String "f" on
                // this call and '(' on the next.
                if (ch == '.' || ch == ',' || ch == ';' || ch == '(' || ch == ')' || 
                    ch == '[' || ch == ']' || ch == '{' || ch == '}'|| ch=='=' || ch=='<' || ch=='>' || ch=='!')
                    break;
                 readeridx ++;
                if (ch == '\n')line++;
                if (ch == '\n' || ch ==  '\r')
                    lineStartIDX = readeridx;
                else if (ch == ' ' || ch == '\t')
                {
                    if (buf.Length != 0)
                        break;
                }
                else
                {
                    if (buf.Length ==0)
                    yylval.ERR_INF = "Line " + line + " Column " + col;
                    buf += ch.ToString();
                }
            }
                     // An empty buffer means either the end of input, giving EOF, or a stop at
                     // punctuation, which is consumed and returned as its character code.
                     if (buf.Length == 0)
            {
                if (readeridx >= reader.Length)
                    return (int)Tokens.EOF;
                readeridx++;                
                return ch;
            }
             // Lower-casing lets keywords match in any case, so ForEach gives FOREACH and MyVar
             // reaches the parser as "myvar".
             buf = buf.ToLower();
            if (buf.ToLower().Equals("in"))
                return (int)Tokens.IN;
            if (buf.ToLower().Equals("foreach"))
                return (int)Tokens.FOREACH;
            if (buf.ToLower().Equals("if"))
                return (int)Tokens.IF;
            if (buf.ToLower().Equals("while"))
                return (int)Tokens.WHILE;
            yylval.s = buf;
            return (int)Tokens.String ;
        }
    }
}
