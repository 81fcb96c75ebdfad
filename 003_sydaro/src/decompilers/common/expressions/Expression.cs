/*
 * An expression is a statement that also yields a value through Result.
 */
using sydaro.decompilers.common.statements;

namespace sydaro.decompilers.common.expressions
{
    public interface Expression : Statement
    {
        object Result();
    }

}
