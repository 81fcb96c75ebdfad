/*
 * Guesses whether a script is Python, PowerShell or JavaScript by scoring keywords and syntax
 * patterns in one pass over its characters. The static constructor builds one table that maps each
 * keyword to the languages it belongs to, and Identify reads that table while it tokenizes.
 * Identify returns None unless parentheses are dense enough and nearly balanced; otherwise the
 * highest score wins.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace sydaro.parsers.model.script
{
    public class ScriptId
    {
        /// <summary>
        /// Keywords are matched case-sensitively against whole words of ASCII letters; a word may
        /// appear in more than one list.
        /// </summary>
        private static readonly string[] jsTokens = { "Array", "abstract", "arguments", "boolean", "break", "byte", "case", "catch", "char", "class", "const", "continue", "debugger", "default", "delete", "do", "double", "else", "enum", "eval",
                "export", "extends", "false", "final", "finally", "float", "for", "function", "goto", "if", "import", "implements", "in", "instanceof", "int", "interface", "let", "long", "native",
                "new", "node", "null", "package", "private", "protected", "public", "return", "require", "short", "static", "super", "switch", "synchronized", "this", "throw", "throws", "transient",
                "true", "try", "typeof", "undefined", "var", "void", "while", "with", "yield" };
        private static readonly string[] psTokens = { "Content", "Get", "Item", "Object", "Param", "Set", "System", "break", "catch", "continue", "data", "do", "dynamicparam", "eq",
                "else", "elseif", "end", "exit", "filter", "finally", "for", "foreach", "from", "function", "gt", "if", "in", "local", "param", "private", "process", "remove", "return", "switch",
                "throw", "trap", "try", "until", "where", "while" };
        private static readonly string[] pyTokens = { "False", "None", "True", "and", "as", "assert", "break", "class", "continue", "def", "del", "django", "elif", "else", "except", "finally", "for",
                "from", "future", "global",  "if", "import", "in", "is", "lambda", "nonlocal", "not", "or", "pass", "raise", "return", "try", "while", "with", "yield" };

        /// <summary>
        /// Maps each keyword to the bitwise OR of the languages whose list contains it; "break"
        /// appears in all three lists and maps to all three languages.
        /// </summary>
        private static readonly Dictionary<string, ScriptType> tokenLangLookup;


        static ScriptId()
        {
            tokenLangLookup = new Dictionary<string, ScriptType>(jsTokens.Length + psTokens.Length + pyTokens.Length);

            // Put in a token for each javascript term
            foreach (string token in jsTokens)
            {
                // Add throws on a repeated key, so jsTokens must hold no duplicates; the later
                // loops use the indexer and merge instead.
                tokenLangLookup.Add(token, ScriptType.Javascript);
            }

            // Add or update tokens for powershell terms
            foreach (string token in psTokens)
            {
                ScriptType currentVal;
                if (tokenLangLookup.TryGetValue(token, out currentVal))
                {
                    currentVal |= ScriptType.Powershell;
                }
                else
                {
                    currentVal = ScriptType.Powershell;
                }
                tokenLangLookup[token] = currentVal;
            }

            // Add or update tokens for python terms
            foreach (string token in pyTokens)
            {
                ScriptType currentVal;
                if (tokenLangLookup.TryGetValue(token, out currentVal))
                {
                    currentVal |= ScriptType.Python;
                }
                else
                {
                    currentVal = ScriptType.Python;
                }
                tokenLangLookup[token] = currentVal;
            }
        }

        static public ScriptType Identify(string script)
        {
            // Keep track of variables used in language specific constructs
            var openParenCount = 0;
            var closedParenCount = 0;
            // A rolling window: last is the character just before c, doubleLast the one before
            // that, and history the one before that.
            char last, doubleLast, history;
            var inDoubleQuote = false;
            var inSingleQuote = false;

            // Tokenize words and track context
            var currentToken = new StringBuilder(32, 32);
            // Set once a word exceeds 32 letters, so the rest of that word is skipped instead of
            // being read as a new token.
            var dirtyBuffer = false;
            var pythonCnt = 0;
            var javascriptCnt = 0;
            var powershellCnt = 0;
            last = '\0';
            doubleLast = '\0';
            history = '\0';
            foreach (var c in script)
            {
                // shhhhh! this is ok if you say quietly...!!!
                if ((history != '"' && doubleLast == '"' && last == '"' && c == '"') || (history != '\'' && doubleLast == '\'' && last == '\'' && c == '\''))
                {
                    // A triple quote not preceded by a fourth quote of the same kind scores 5 for
                    // Python, as in a docstring.
                    pythonCnt += 5;
                }

                // toggle our quote tracking when we find quotes
                if (c == '"') inDoubleQuote ^= true;
                // Each quote flips its own flag, so an apostrophe inside double quotes still flips
                // the single-quote flag. A line break clears both flags, which confines a stray
                // quote to its line.
                if (c == '\'') inSingleQuote ^= true;

                if (c == '\r' || c == '\n')
                {
                    inSingleQuote = false;
                    inDoubleQuote = false;
                }

                if (!inSingleQuote && !inDoubleQuote)
                {
                    // track the parens for balance
                    switch (c)
                    {
                        case '(':
                            openParenCount++;
                            break;
                        case ')':
                            closedParenCount++;
                            break;
                        default:
                            break;
                    }
                }

                // Matches the four characters "var " ending at c and scores 5 for JavaScript.
                if (history == 'v' && doubleLast == 'a' && last == 'r' && c == ' ') javascriptCnt += 5;

                // A $ followed by a letter, with no double quote right before the $, scores 3 for
                // PowerShell, as in $name.
                if (last == '$' && doubleLast != '"' && ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z')))
                {
                    powershellCnt += 3;
                }

                // Three = in a row not preceded by a fourth scores 5 for JavaScript, as in ===.
                if (history != '=' && doubleLast == '=' && last == '=' && c == '=') javascriptCnt += 5;

                // A space or tab opening a line after a line that ends in ':' (with \n or \r\n)
                // scores 5 for Python, as in an indented block.
                if ((c == ' ' || c == '\t') && last == '\n' && (doubleLast == ':' || (doubleLast == '\r' && history == ':'))) pythonCnt += 5;

                var isLetter = (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z');
                // The discarded word ends at the first character that is not a letter.
                if (!isLetter) dirtyBuffer = false;
                if (isLetter && !dirtyBuffer)
                {
                    // Ignore this result if we had too many characters but still
                    // continue the rolling window loop
                    if (currentToken.Length == currentToken.MaxCapacity)
                    {
                        // The 33rd letter discards the partial word. The window is shifted here by
                        // hand because continue skips the shift at the end of the loop.
                        currentToken.Length = 0;
                        dirtyBuffer = true;
                        history = doubleLast;
                        doubleLast = last;
                        last = c;
                        continue;
                    }
                    currentToken.Append(c);
                }
                else if (currentToken.Length > 0)
                {
                    var result = currentToken.ToString();
                    currentToken.Length = 0;
                    ScriptType val;
                    // An exact match adds 1 to each language in the entry: "function" adds to both
                    // JavaScript and PowerShell.
                    if (tokenLangLookup.TryGetValue(result, out val))
                    {
                        if ((val & ScriptType.Python) == ScriptType.Python)
                        {
                            pythonCnt++;
                        }
                        if ((val & ScriptType.Javascript) == ScriptType.Javascript)
                        {
                            javascriptCnt++;
                        }
                        if ((val & ScriptType.Powershell) == ScriptType.Powershell)
                        {
                            powershellCnt++;
                        }
                    }
                    else
                    {
                        // On the lowercase retry only PowerShell counts: "FUNCTION" matches
                        // "function" but adds 1 to PowerShell only.
                        ScriptType lowerCaseVal;
                        // All PowerShell tokens are case insensitive
                        if (tokenLangLookup.TryGetValue(result.ToLower(), out lowerCaseVal))
                        {
                            if ((lowerCaseVal & ScriptType.Powershell) == ScriptType.Powershell)
                            {
                                powershellCnt++;
                            }
                        }
                    }
                }
                history = doubleLast;
                doubleLast = last;
                last = c;
            }

            // Ignore this result if the number of parens were not balanced
            if (script.Length == 0 ||
                ((openParenCount + closedParenCount) / (double)script.Length) < 0.006 ||
                (Math.Abs(openParenCount - closedParenCount) / (double)(openParenCount + closedParenCount)) > 0.05)
                return ScriptType.None;

            // Reached only if parentheses make up at least 0.6% of characters and their imbalance
            // is at most 5% of their total. For example, 21 open and 19 close gives 2/40 = 0.05
            // and passes, while 22 and 18 gives 0.1 and returns None. Ties go to Python first,
            // then PowerShell, so all-zero scores return Python.
            if (pythonCnt >= powershellCnt && pythonCnt >= javascriptCnt) return ScriptType.Python;
            if (powershellCnt >= javascriptCnt) return ScriptType.Powershell;
            return ScriptType.Javascript;
        }
    }  
}
