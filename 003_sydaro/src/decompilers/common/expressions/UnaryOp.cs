/*
 * Expression node for a prefix operator applied to one operand, rendered as source, debug text or
 * JSON by recursing into the operand.
 */
using sydaro.decompilers.common.statements;


namespace sydaro.decompilers.common.expressions
{
    public class UnaryOp : Expression, Statement
    {
        public Expression expr;
        string op;

        public UnaryOp(string op, Expression expr, string type)
        {
            this.op = op;
            this.expr = expr;
        }

        public object Result()
        {
            return this;
        }

        public string AsSource()
        {
            // Always parenthesized with a space after the operator, e.g. op "-" on x gives "(-
            // x)".
            return string.Format("({0} {1})", op, expr.AsSource());
        }

        public string AsJson()
        {
            return $"{{\"type\": \"UnaryOp\", \"op\": \"{op}\", \"expr\": {expr.AsJson()}}}";
        }

        public override string ToString()
        {
            return "UnaryOp(" + op + ", " + expr + ")";
        }
    }
}
