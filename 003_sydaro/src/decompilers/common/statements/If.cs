/*
 * Conditional statement holding a condition, two blocks and an optional branch target. Every
 * renderer places m_iffalse first and m_iftrue second.
 */
using sydaro.decompilers.common.expressions;


namespace sydaro.decompilers.common.statements
{
    public class If : Statement
    {
        public Expression m_branchExpr;
        public int m_branchTarget;
        public Block m_iftrue;
        public Block m_iffalse;

        /// <summary>
        /// Both blocks start empty, ready to be filled with statements.
        /// </summary>
        public If(Expression branchExpr, int branchTarget)
        {
            this.m_branchExpr = branchExpr;
            this.m_branchTarget = branchTarget;
            this.m_iftrue = new Block();
            this.m_iffalse = new Block();
        }

        /// <summary>
        /// -1 marks that no branch target is known.
        /// </summary>
        public If(Expression branchExpr, Block iftrue, Block iffalse)
        {
            this.m_branchExpr = branchExpr;
            this.m_iftrue = iftrue;
            this.m_iffalse = iffalse;
            this.m_branchTarget = -1;
        }

        public string AsSource()
        {
            // The condition is followed by m_iffalse, then "else", the branch target inside a
            // comment, then m_iftrue.
            return string.Format("if ({0}) {1} else /*{2}:*/ {3}", m_branchExpr.AsSource(), m_iffalse.AsSource(), m_branchTarget, m_iftrue.AsSource());
        }

        public override string ToString()
        {
            return string.Format("If({0}, {1}, {2})", m_branchExpr, m_iffalse, m_iftrue);
        }

        public string AsJson()
        {
            // m_iffalse is written under "trueBranch" and m_iftrue under "falseBranch", matching
            // the order AsSource uses.
            return $"{{\"type\": \"If\", \"branchExpr\": {m_branchExpr.AsJson()}, \"trueBranch\": {m_iffalse.AsJson()}, \"falseBranch\": {m_iftrue.AsJson()}}}";
        }
    }
}
