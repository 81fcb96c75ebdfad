/*
 * Prints indented trace lines to the console, nested by one static depth that every caller shares.
 * enter prints the message and an opening brace, then indents later lines by two more spaces;
 * leave removes that indent and prints the closing brace. silent starts out true, and while it is
 * true every call except reset does nothing.
 */
using System;

namespace sydaro.util
{
    public class ScopedLogger
    {
        public static bool silent = true;
        private static int depth;

        public static void enter(String message, params object[] args)
        {
            if (silent) return;

            log(message + " -->", args);
            enter();
        }

        public static void enter()
        {
            if (silent) return;

            log("{");
            depth++;
        }

        public static void leave()
        {
            if (silent) return;

            depth--;
            if (depth < 0)
                depth = 0;

            log("}");
        }

        public static void reset()
        {
            depth = 0;
        }

        public static void log(object message, params object[] args)
        {
            if (silent)
                return;

            // With no args the message is used as it is, so braces in it are not read as format
            // items.
            string msg = args.Length == 0 ? message.ToString() : string.Format(message.ToString(), args);

            var lines = msg.Split('\n');
            var padding = new string(' ', depth*2);
            for (var i = 0; i < lines.Length; i++)
                lines[i] = padding + lines[i];

            Console.WriteLine(string.Join("\n", lines));
        }
    }
}
