/*
 * Statement node with no data that renders as the bare keyword break and as a fixed JSON object.
 */
using sydaro.decompilers.common.expressions;

namespace sydaro.decompilers.common.statements
{
    public class Break : Statement
    {
        public Break()
        {
        }

        public string AsSource()
        {
            return "break";
        }

        public string AsJson()
        {
            return "{\"type\": \"break\"}";
        }
    }
}
