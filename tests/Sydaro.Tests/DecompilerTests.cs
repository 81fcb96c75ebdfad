using System;
using System.Collections.Generic;
using System.IO;
using sydaro.decompilers.common;
using sydaro.decompilers.common.expressions;
using sydaro.decompilers.common.statements;
using sydaro.parsers.vm.model;
using sydaro.util;
using Xunit;

namespace Sydaro.Tests
{
    // The caller's part of the control-flow analysis: a tiny instruction set of one-byte ops and
    // the InstructionDecompiler that turns them into statements.
    public abstract class TinyOp : Instruction
    {
    }

    public class Say : TinyOp
    {
        public readonly string Name;
        public Say(string name) { Name = name; }
    }

    public class JumpIf : TinyOp, BranchOp
    {
        public readonly string Condition;
        /// <summary>
        /// The target is relative: a JumpIf at address 1 with target 3 goes to address 4.
        /// </summary>
        public JumpIf(string condition, int target) { Condition = condition; this.target = target; }
        public int target { get; set; }
    }

    public class Jump : TinyOp, UnconditionalBranchOp
    {
        public Jump(int target) { this.target = target; }
        public int target { get; set; }
    }

    public class Ret : TinyOp, BreakOp
    {
    }

    /// <summary>
    /// Because Call derives from Say, FeedInstruction emits its name like any Say, while the
    /// interfaces mark it as a call that also branches.
    /// </summary>
    public class Call : Say, CallOp, BranchOp
    {
        public Call(string name, int target) : base(name) { this.target = target; }
        public int target { get; set; }
    }

    public class Name : Expression
    {
        private readonly string _name;
        public Name(string name) { _name = name; }
        public object Result() { return _name; }
        public string AsSource() { return _name; }
        public string AsJson() { return "{\"type\": \"Name\", \"name\": \"" + _name + "\"}"; }
    }

    public class Loop : Statement
    {
        private readonly Block _body;
        public Loop(Block body) { _body = body; }
        public string AsSource() { return "while (true) " + _body.AsSource(); }
        public string AsJson() { return "{\"type\": \"Loop\", \"body\": " + _body.AsJson() + "}"; }
    }

    public class TinyDecompiler : InstructionDecompiler<TinyOp>
    {
        private readonly List<Statement> _statements = new List<Statement>();
        private bool _dead;

        public Block ToBlock() { return new Block(_statements); }

        public void FeedInstruction(TinyOp instr)
        {
            if (instr is Say)
                _statements.Add(new Name(((Say)instr).Name));
            else if (instr is JumpIf)
                _statements.Add(new If(new Name(((JumpIf)instr).Condition), ((JumpIf)instr).target));
            else if (instr is Ret)
                _statements.Add(new Name("return"));
        }

        public void AddStatement(Statement statement) { _statements.Add(statement); }
        /// <summary>
        /// Appends the other builder's statements in their order and leaves the other builder's own
        /// list unchanged.
        /// </summary>
        public void MergeWith(InstructionDecompiler<TinyOp> decomp) { _statements.AddRange(decomp.AsAST()); }
        public void RemoveLast() { _statements.RemoveAt(_statements.Count - 1); }
        public void AddInfiniteLoop(Block block) { _statements.Add(new Loop(block)); }
        public List<Statement> AsAST() { return _statements; }
        public string AsSource() { return ToBlock().AsSource(); }
        public string AsJson() { return ToBlock().AsJson(); }
        /// <summary>
        /// The stack height is always zero and no block ends in a throw, because tiny ops push
        /// nothing.
        /// </summary>
        public int StackHeight() { return 0; }
        /// <summary>
        /// A builder stays live until MarkDead is called, and nothing here clears the flag again.
        /// </summary>
        public bool IsLive() { return !_dead; }
        public void MarkDead() { _dead = true; }
        public bool EndsWithThrow() { return false; }
        public void Dispose() { }
        public void IncNameCount() { }
        /// <summary>
        /// Each subscope starts as a fresh, empty builder with its own statement list.
        /// </summary>
        public InstructionDecompiler<TinyOp> Subscope() { return new TinyDecompiler(); }
    }

    public class DecompilerTests
    {
        // Runs the three analysis passes, then decompiles from the entry block.
        private static ControlFlowAnalyzer<TinyOp> Decompile(params TinyOp[] code)
        {
            var analyzer = new ControlFlowAnalyzer<TinyOp>(new List<TinyOp>(code));
            bool ok;
            // Each pass reports success through ok, and DoAnalysis must also return a non-null
            // result before the later passes run.
            Assert.NotNull(analyzer.DoAnalysis(out ok));
            Assert.True(ok);
            analyzer.FillInstructions(out ok);
            Assert.True(ok);
            analyzer.AnalyzeLinks(out ok);
            Assert.True(ok);
            analyzer.Decompile(new TinyDecompiler());
            return analyzer;
        }

        private static string Flat(string source)
        {
            // Collapses every run of whitespace, newlines included, into one space so the expected
            // source fits on one line.
            return System.Text.RegularExpressions.Regex.Replace(source, @"\s+", " ");
        }

        [Fact]
        public void IfElseBecomesOneIfWithBothArms()
        {
            // The addresses are 0 a, 1 if c goto 4, 2 b, 3 goto 5, 4 d and 5 return. Blocks start
            // at 0, 2, 4 and 5, which gives four. The taken arm holds d and the fall-through arm
            // holds b.
            var analyzer = Decompile(new Say("a"), new JumpIf("c", 3), new Say("b"), new Jump(2), new Say("d"), new Ret());

            Assert.Equal(4, analyzer.AnalyzedBlocks().Count);
            Assert.Equal("{ a; if (c) { d; } else /*3:*/ { b; }; return; }", Flat(analyzer.AsSource()));
        }

        [Fact]
        public void IfWithoutElseKeepsAnEmptyArm()
        {
            // The JumpIf at 0 with offset 2 lands on the Ret at 2, so the taken arm is empty and
            // the fall-through arm holds then.
            var analyzer = Decompile(new JumpIf("skip", 2), new Say("then"), new Ret());

            Assert.Equal("{ if (skip) { } else /*2:*/ { then; }; return; }", Flat(analyzer.AsSource()));
        }

        [Fact]
        public void EdgeBanlistsKeepAWalkInsideTheirBlocks()
        {
            // a links to both b and c, and b links to c, so c is reached both directly and through
            // b.
            var a = new BasicBlock(0, 1);
            var b = new BasicBlock(1, 2);
            var c = new BasicBlock(2, 3);
            a.LinkTo(b);
            a.LinkTo(c);
            b.LinkTo(c);

            // No parent is needed.
            var inside = EdgeBanlist.PermittingOnly(new List<BasicBlock> { a, b });
            Assert.True(inside.Permits(a, b));
            Assert.False(inside.Permits(a, c));
            Assert.False(inside.Permits(b, c));

            // EqualBans must hold in both directions. The sets match only with exactly a-c and b-c
            // banned, and adding a-b breaks the match again.
            var fewer = new EdgeBanlist();
            fewer.WithBan(a, c);
            Assert.False(inside.EqualBans(fewer));
            Assert.False(fewer.EqualBans(inside));
            fewer.WithBan(b, c);
            Assert.True(inside.EqualBans(fewer));
            fewer.WithBan(a, b);
            Assert.False(inside.EqualBans(fewer));
        }

        [Fact]
        public void BackwardBranchBecomesALoopThatBreaksOut()
        {
            // The addresses are 0 init, 1 body, 2 if again goto 1 and 3 return. The backward
            // target makes body the loop head and leaves init before the loop.
            var analyzer = Decompile(new Say("init"), new Say("body"), new JumpIf("again", -1), new Ret());

            // The taken arm loops back; the fall-through arm leaves the loop.
            Assert.Equal("{ init; while (true) { body; if (again) { continue; } else /*-1:*/ { break; }; }; return; }",
                Flat(analyzer.AsSource()));
        }

        /// <summary>
        /// In every case the exit test becomes an if whose taken arm is break and whose
        /// fall-through arm is empty, and the jump back becomes continue. In the third case, the
        /// Say after the loop never shows up in the output.
        /// </summary>
        [Fact]
        public void ATestAtTheTopOrInTheMiddleBreaksOnItsExitArm()
        {
            // i=0; L: if d goto X; i=1; goto L; X: return
            Assert.Equal("{ i=0; while (true) { if (d) { break; } else /*3:*/ { }; i=1; continue; }; return; }",
                Flat(Decompile(new Say("i=0"), new JumpIf("d", 3), new Say("i=1"), new Jump(-2), new Ret()).AsSource()));
            // L: a; if e goto X; b; goto L; X: return
            Assert.Equal("{ while (true) { a; if (e) { break; } else /*3:*/ { }; b; continue; }; return; }",
                Flat(Decompile(new Say("a"), new JumpIf("e", 3), new Say("b"), new Jump(-3), new Ret()).AsSource()));
            // L: if d goto X; if c goto E; a; goto J; E: b; J: goto L; (unreached) X: return
            Assert.Equal("{ while (true) { if (d) { break; } else /*7:*/ { }; if (c) { b; } else /*3:*/ { a; }; continue; }; return; }",
                Flat(Decompile(new JumpIf("d", 7), new JumpIf("c", 3), new Say("a"), new Jump(2), new Say("b"), new Jump(-5),
                    new Say("unreached"), new Ret()).AsSource()));
        }

        [Fact]
        public void AsJsonNamesEachNode()
        {
            var root = new TinyDecompiler();
            var analyzer = new ControlFlowAnalyzer<TinyOp>(new List<TinyOp> { new JumpIf("c", 2), new Say("x"), new Ret() });
            bool ok;
            analyzer.DoAnalysis(out ok);
            analyzer.FillInstructions(out ok);
            analyzer.AnalyzeLinks(out ok);
            analyzer.Decompile(root);

            Assert.Equal("{\"type\": \"Block\", \"statements\": [{\"type\": \"If\", \"branchExpr\": {\"type\": \"Name\", \"name\": \"c\"}, "
                + "\"trueBranch\": {\"type\": \"Block\", \"statements\": []}, "
                + "\"falseBranch\": {\"type\": \"Block\", \"statements\": [{\"type\": \"Name\", \"name\": \"x\"}]}}, "
                + "{\"type\": \"Name\", \"name\": \"return\"}]}", root.AsJson());
        }

        [Fact]
        public void ExpressionsAndLoopStatementsRender()
        {
            // Builds a || !b. Both ops carry a type string that the JSON leaves out, and the
            // source form brackets every operator.
            var cond = new BinaryOp("||", new Name("a"), new UnaryOp("!", new Name("b"), "bool"), "bool");
            var block = new Block(new List<Statement> { new Break(), new Continue() });

            Assert.Equal("(a || (! b))", cond.AsSource());
            Assert.Equal("{\"type\": \"BinaryOp\", \"op\": \"||\", \"leftExpr\": {\"type\": \"Name\", \"name\": \"a\"}, "
                + "\"rightExpr\": {\"type\": \"UnaryOp\", \"op\": \"!\", \"expr\": {\"type\": \"Name\", \"name\": \"b\"}}}", cond.AsJson());
            Assert.Equal("{ break; continue; }", Flat(block.AsSource()));
            Assert.Equal("{\"type\": \"Block\", \"statements\": [{\"type\": \"break\"}, {\"type\": \"continue\"}]}", block.AsJson());
        }

        [Fact]
        public void ABranchBeforeAddressZeroFailsTheAnalysis()
        {
            // Offset -5 from address 1 points at -4, before the first instruction. So DoAnalysis
            // returns null, CanAnalyze turns false, and the final pass throws
            // InvalidOperationException.
            var analyzer = new ControlFlowAnalyzer<TinyOp>(new List<TinyOp> { new Say("a"), new JumpIf("c", -5), new Ret() });
            bool ok;

            Assert.Null(analyzer.DoAnalysis(out ok));
            Assert.False(ok);
            Assert.False(analyzer.CanAnalyze);
            Assert.Throws<InvalidOperationException>(() => analyzer.Decompile(new TinyDecompiler()));
        }

        [Fact]
        public void ACallThatEndsTheCodeLinksToNothing()
        {
            // The Call at address 1 is the last instruction, and the test expects the final block
            // to have no successors.
            var analyzer = new ControlFlowAnalyzer<TinyOp>(new List<TinyOp> { new Say("a"), new Call("a()", -1) });
            bool ok;
            analyzer.DoAnalysis(out ok);
            analyzer.FillInstructions(out ok);
            List<BasicBlock> blocks = analyzer.AnalyzeLinks(out ok);

            Assert.True(ok);
            Assert.Empty(blocks[blocks.Count - 1].to);
        }

        [Fact]
        public void ScopedLoggerTracesTheDecompilation()
        {
            var output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            // Turns tracing on and captures the console. The finally block restores silence, the
            // logger's state and the real console even if the run throws, since all three are
            // shared by other tests.
            ScopedLogger.silent = false;
            try
            {
                Decompile(new JumpIf("c", 2), new Say("x"), new Ret());
            }
            finally
            {
                ScopedLogger.silent = true;
                ScopedLogger.reset();
                Console.SetOut(console);
            }

            // The basic block's trace line follows on a new line, indented two spaces under the
            // If's line.
            Assert.Contains("Working If@0 -->", output.ToString());
            Assert.Contains("\n  Working basic block@0 -->", output.ToString());
        }
    }
}
