/*
 * Ordered list of statements that is itself an expression and a statement, so blocks can nest
 * inside other nodes. Rendering walks the statements in order for source, debug text or a JSON
 * array.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using sydaro.decompilers.common.statements;


namespace sydaro.decompilers.common.expressions
{
    public class Block : Expression, Statement
    {
        /// <summary>
        /// Starts empty in both constructors and is not filled here.
        /// </summary>
        public List<BasicBlock> m_blocks = null;

        public int statementsCount { get { return statements.Count; } }

        /// <summary>
        /// On an empty block the index is -1 and List throws ArgumentOutOfRangeException.
        /// </summary>
        public Statement lastStatement { get { return statements[statementsCount - 1]; } }

        /// <summary>
        /// Returned by Result; defaults to "void".
        /// </summary>
        public string m_retType = "void";

        public List<Statement> statements = null;

        public Block()
        {
            this.m_blocks = new List<BasicBlock>();
            this.statements = new List<Statement>();
        }

        /// <summary>
        /// Copies the list, so later changes to body do not change this block.
        /// </summary>
        public Block(List<Statement> body)
        {
            this.m_blocks = new List<BasicBlock>();
            this.statements = new List<Statement>(body);
        }

        public void AddStatement(Statement s)
        {
            this.statements.Add(s);
        }

        public void RemoveAt(int idx)
        {
            this.statements.RemoveAt(idx);
        }

        public object Result()
        {
            return m_retType;
        }

        /// <summary>
        /// Each statement gets a leading newline and a trailing semicolon, so two statements x and
        /// y give "{\n\nx;\ny;\n}", and a nested block ends up as "};".
        /// </summary>
        public string AsSource()
        {
            string o = "{\n";
            foreach (Statement s in statements)
            {
                o += "\n" + s.AsSource() + ";";
            }
            o += "\n}";
            return o;
        }

        public override string ToString()
        {
            StringBuilder str = new StringBuilder();
            str.Append("Block({\n");
            foreach (Statement s in statements)
            {
                str.Append("  " + s.ToString() + "\n");
            }
            str.Append("})");
            return str.ToString();
        }

        public string AsJson()
        {
            StringBuilder str = new StringBuilder();
            // Builds a comma-separated list with no trailing comma; an empty block gives
            // "statements": [].
            if (statements.Count > 0)
            {
                str.Append(statements[0].AsJson());
            }
            for (int i = 1; i < statements.Count; i++)
            {
                str.Append(", ");
                str.Append(statements[i].AsJson());
            }
            return $"{{\"type\": \"Block\", \"statements\": [{str.ToString()}]}}";
        }
    }
}
