/*
 * Statement node with no data that renders as the keyword continue in source, as "Continue" in
 * debug text and as a fixed JSON object.
 */
using sydaro.decompilers.common.expressions;


namespace sydaro.decompilers.common.statements
{
    public class Continue : Statement
    {
        public Continue()
        {
        }

        public string AsSource()
        {
            return "continue";
        }

        public override string ToString()
        {
            return "Continue";
        }

        public string AsJson()
        {
            return "{\"type\": \"continue\"}";
        }
    }
}
