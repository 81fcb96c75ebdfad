/*
 * Expression node for an infix operator with two operand expressions, rendered as source, debug
 * text or JSON by recursing into both operands.
 */
using sydaro.decompilers.common.statements;


namespace sydaro.decompilers.common.expressions
{
    public class BinaryOp : Expression, Statement
    {
        public Expression left;
        public Expression right;
        string op;

        public BinaryOp(string op, Expression left, Expression right, string type)
        {
            this.op = op;
            this.left = left;
            this.right = right;
        }

        /// <summary>
        /// The node itself is its result, so callers get this object back.
        /// </summary>
        public object Result()
        {
            return this;
        }

        public string AsSource()
        {
            // The output is always fully parenthesized, e.g. op "+" with operands a and b gives
            // "(a + b)", so nesting needs no precedence rules.
            return string.Format("({0} {1} {2})", left.AsSource(), op, right.AsSource());
        }

        public override string ToString()
        {
            return string.Format("BinaryOp({0}, {1}, {2})", op, left, right);
        }

        public string AsJson()
        {
            return $"{{\"type\": \"BinaryOp\", \"op\": \"{op}\", \"leftExpr\": {left.AsJson()}, \"rightExpr\": {right.AsJson()}}}";
        }
    }
}
