#define Log_Processing
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using sydaro.parsers.vm.model;
using sydaro.decompilers.exceptions;
using sydaro.util;
using sydaro.decompilers.common.expressions;


namespace sydaro.decompilers.common {
	public class ControlFlowAnalyzer<T> where T: Instruction {
		private BasicBlock entry;
		/// <summary>
		/// Kept sorted by start address with no overlaps, because BlockFor and BlockAfter
		/// binary-search it; several failure paths set it to null, which turns CanAnalyze false for
		/// every later pass.
		/// </summary>
		public List<BasicBlock> blocks;
		public readonly List<T> m_instructions;

		private List<LoopContext> loopContexts;
		
		private Block program;

		public bool CanAnalyze {
			get {
				return blocks != null;
			}
		}

		/// <summary>
		/// Starts with one block spanning address 0 to uint.MaxValue, so any address lies in some
		/// block; DoAnalysis splits it and then drops the tail piece past the code.
		/// </summary>
		public ControlFlowAnalyzer(List<T> instructions) {
			m_instructions = instructions;
			blocks = new List<BasicBlock>();
			blocks.Add(new BasicBlock(0, uint.MaxValue));
			loopContexts = new List<LoopContext>();
		}

		public List<BasicBlock> AnalyzedBlocks() {
			return blocks;
		}

		public InstructionDecompiler<T> Decompile(InstructionDecompiler<T> rootScope) {
			if (!CanAnalyze) {
				throw new InvalidOperationException("Attempted decompilation when we could not analyze the function");
			}
			// entry is only set by a DoAnalysis run over a non-empty instruction list, so
			// otherwise there is nothing to emit.
			if (entry == null) {
				return rootScope;
			}

			// Starts with no bans and grows by one section's blocks per iteration.
			EdgeBanlist identity = new EdgeBanlist();

			BasicBlock cur = entry;

			do {
				BasicBlock nextSectionStart;
				HashSet<BasicBlock> processed = Decompile(cur, identity, rootScope, out nextSectionStart);
				identity.BanAll(processed);
				cur = nextSectionStart;
			} while (cur != null);

			program = rootScope.ToBlock();
			return rootScope;
		}

		/// <summary>
		/// Picks the shape of the section headed by block under the current bans. A block that can
		/// reach itself starts a loop, an if block starts a two-way branch, a switch op starts a
		/// multiway branch, and anything else is emitted directly. The three structured cases share
		/// the same steps: ExtractSection, record the section and its head as processed, hand off
		/// to the matching handler, and report the section end as the next start. That next start
		/// is null when the section runs to the end of the graph.
		/// </summary>
		public HashSet<BasicBlock> Decompile(BasicBlock block, EdgeBanlist bannedEdges, InstructionDecompiler<T> context, out BasicBlock nextSectionStart) {
			/*
				requirements:
				- work a single section, where nondistal blocks in this branch cannot escape the section
				- having operating within this section, work onwards from the closest block that can be reached from every other block in the section
			*/

			HashSet<BasicBlock> processedBlocks = new HashSet<BasicBlock>();

			// GetReachables holds only blocks distal to the start, so the start appears in it only
			// when some permitted path leads back to it.
			if (block.GetReachables(bannedEdges).Contains(block)) {
				//we're in a cycle!
				ScopedLogger.log(String.Format("Extracting section beginning at {0}", block.m_start));
				BasicBlock sectionEnd;
				HashSet<BasicBlock> subgraph = ExtractSection(block, out sectionEnd, bannedEdges);
				if (sectionEnd != null) {
					ScopedLogger.log(String.Format("Section found: {0}-{1}", block.m_start, sectionEnd.m_start));
				}
				else {
					ScopedLogger.log(String.Format("Section found: {0}->..", block.m_start));
				
				}
				processedBlocks.UnionWith(subgraph);
				// The head is recorded explicitly so the caller bans it whatever the section set
				// ended up holding.
				processedBlocks.Add(block);
				
				DecompileLoop(subgraph, block, sectionEnd, context, bannedEdges);
				nextSectionStart = sectionEnd;
			}
			else if (block.IsIfBlock()) {
				ScopedLogger.log(String.Format("Extracting section beginning at {0}", block.m_start));
				BasicBlock sectionEnd;
				HashSet<BasicBlock> subgraph = ExtractSection(block, out sectionEnd, bannedEdges);
				if (sectionEnd != null) {
					ScopedLogger.log(String.Format("Section found: {0}-{1}", block.m_start, sectionEnd.m_start));
				}
				else {
					ScopedLogger.log(String.Format("Section found: {0}->..", block.m_start));
				
				}
				processedBlocks.UnionWith(subgraph);
				processedBlocks.Add(block);

				DecompileIf(subgraph, block, sectionEnd, context, bannedEdges);

				nextSectionStart = sectionEnd;
			}
			else if (block.IsSwitchOp()) {
				//we're in a switch (or otherwise multibranching) statement
				ScopedLogger.log(String.Format("Extracting section beginning at {0}", block.m_start));

				BasicBlock sectionEnd;
				HashSet<BasicBlock> subgraph = ExtractSection(block, out sectionEnd, bannedEdges);
				if (sectionEnd != null) {
					ScopedLogger.log(String.Format("Section found: {0}-{1}", block.m_start, sectionEnd.m_start));
				}
				else {
					ScopedLogger.log(String.Format("Section found: {0}->..", block.m_start));
				
				}
				processedBlocks.UnionWith(subgraph);
				processedBlocks.Add(block);
				DecompileSwitch(subgraph, block, sectionEnd, context, bannedEdges);
				nextSectionStart = sectionEnd;
			}
			else {
				DecompileBasicBlock(block, context);
				processedBlocks.Add(block);

				// A banned fallthrough edge ends this run of sections, so control returns to
				// whichever caller set the ban.
				if (bannedEdges.Permits(block, block.defaultNext)) {
					nextSectionStart = block.defaultNext;
				} else {
					nextSectionStart = null;
				}
			}

			return processedBlocks;
		}

		public void DecompileBasicBlock(BasicBlock block, InstructionDecompiler<T> context) {
			ScopedLogger.enter("Working basic block@{0}",block.m_start);
			ScopedLogger.log("Stack height at start: {0}", context.StackHeight());
			foreach (var rawInstr in block.instructions) {
				// Blocks hold their instructions untyped; FillInstructions only ever adds T
				// values, so the cast back is expected to hold.
				T instr = (T)rawInstr;
				context.FeedInstruction(instr);
				ScopedLogger.log("Stack height {0:x4} after {1}", context.StackHeight(), instr);
			}

			if (block.to.Count == 1) {
				FixupLoopControlFlow(block, 0, context);
			}

			ScopedLogger.log("Stack height at end: {0}", context.StackHeight());
			ScopedLogger.leave();
		}

		/// <summary>
		/// Chooses a loop jump for the edge from block to block.to[branchIdx]. Leaving the
		/// innermost loop that holds block gives Break. Jumping to the head of that same loop gives
		/// Continue. Reaching a loop's end block also gives Break. Any other edge adds nothing, and
		/// a block outside every loop is only logged.
		/// </summary>
		public void FixupLoopControlFlow(BasicBlock block, int branchIdx, InstructionDecompiler<T> context) {
			BasicBlock nextBlock = block.to[branchIdx];
			LoopContext blockNextLoopContext = FindLoopContext(nextBlock);
			LoopContext blockLoopContext = FindLoopContext(block);
			if (blockLoopContext != null) {
				if (blockNextLoopContext == null || !blockLoopContext.Contains(nextBlock)) {
					// we're leaving the loop
					context.AddStatement(new sydaro.decompilers.common.statements.Break());
				}
				else {
					if (blockNextLoopContext.BeginsWith(nextBlock) && blockNextLoopContext == blockLoopContext) {
						context.AddStatement(new sydaro.decompilers.common.statements.Continue());
					}
					else if (blockNextLoopContext != null && blockLoopContext.EndsWith(nextBlock) || blockNextLoopContext.EndsWith(nextBlock)) {
						context.AddStatement(new sydaro.decompilers.common.statements.Break());
					}
				}
			}
			else {
				ScopedLogger.log("Block at {0} should have had a loop context but there was none", nextBlock.m_start);
			}
		}

		/// <summary>
		/// Innermost-first search over the loop stack; a null block, such as a missing successor,
		/// has no loop.
		/// </summary>
		public LoopContext FindLoopContext(BasicBlock block) {
			if (block == null) {
				return null;
			}
			for (int i=loopContexts.Count - 1; i >= 0; i--) {
				if (loopContexts[i].Contains(block)) {
					return loopContexts[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Pushes a loop; every push must be matched by ExitLoopContext, or outer blocks will keep
		/// resolving to this loop.
		/// </summary>
		public void NewLoopContext(BasicBlock start, BasicBlock end) {
			loopContexts.Add(new LoopContext(start, end));
		}

		/// <summary>
		/// Pops the innermost loop; on an empty stack RemoveAt(-1) throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public void ExitLoopContext() {
			loopContexts.RemoveAt(loopContexts.Count - 1);
		}

		public void DecompileLoop(HashSet<BasicBlock> blocks, BasicBlock start, BasicBlock nextSectionStart, InstructionDecompiler<T> context, EdgeBanlist bannedEdges) {
			ScopedLogger.enter("Decompiling loop at {0}, {1} blocks", start.m_start, blocks.Count);
			foreach (BasicBlock containedBlock in blocks) {
				ScopedLogger.log("Contains {0}", containedBlock.m_start);
			}
			ScopedLogger.log("Next section start: {0}", nextSectionStart);
			BasicBlock nextLoopSectionStart = start;
			BasicBlock loopSectionEnd;

			NewLoopContext(start, nextSectionStart);

			InstructionDecompiler<T> loopDecompiler = context.Subscope();
			// Restricts all walking to this loop's blocks, on top of the bans inherited from
			// outside.
			EdgeBanlist loopSpecificPrunes = EdgeBanlist.PermittingOnly(blocks, bannedEdges);

			// Path from the loop head to its exit, used for the condition blocks; it is null when
			// no such path exists under the current bans.
			List<BasicBlock> conditionPath = start.PathTo(nextSectionStart, bannedEdges);
			InstructionDecompiler<T> conditionDecompiler = context.Subscope(); //the decompiler used to convert the loop condition to a boolean condition

			do {
				ScopedLogger.log("So the next section is {0}", nextLoopSectionStart.m_start);
				// Predecessors and successors of the current point whose edges are still permitted
				// inside the loop; these decide which edge to cut.
				var fromNotInLoop = nextLoopSectionStart.from.Where(x => loopSpecificPrunes.Permits(x, nextLoopSectionStart)).ToArray();
				var toNotInLoop = nextLoopSectionStart.to.Where(x => loopSpecificPrunes.Permits(nextLoopSectionStart, x)).ToArray();

				ScopedLogger.log("FROMS COUNT: " + fromNotInLoop.Length);

				// Remembered so the code can tell whether this iteration cut anything.
				int oldBanCount = loopSpecificPrunes.BanCount;
				if (toNotInLoop.Length == 1) {
					loopSpecificPrunes.Ban(nextLoopSectionStart);
				}
				else if (fromNotInLoop.Length > 1) {
					foreach (BasicBlock inner in fromNotInLoop) {
						if (blocks.Contains(inner)) {
							var pathFinder = new EdgeBanlist(bannedEdges);
							pathFinder.WithBan(inner, nextLoopSectionStart);
							var path = inner.PathTo(nextSectionStart, pathFinder);
							if(path != null) {
								ScopedLogger.log(" PATH: ");
								foreach(var s in path) {
									ScopedLogger.log(" - "+s.m_start);
								}
							} else {
								ScopedLogger.log(" No path");
							}
							if (path != null) {
								loopSpecificPrunes.WithBan(inner, nextLoopSectionStart);
							}
						}
					}
				}
				else if (fromNotInLoop.Length == 1) {
					// A single incoming edge is simply cut.
					loopSpecificPrunes.WithBan(fromNotInLoop[0], nextLoopSectionStart);
				}
				if(loopSpecificPrunes.BanCount == oldBanCount && bannedEdges.EqualBans(loopSpecificPrunes)) {
					throw new Exception("No edges were removed - imminent infinite looping");
				}
				ScopedLogger.log("  bans: {0}", loopSpecificPrunes.AsString());

				
				// Processes one piece inside the loop scope; its blocks are banned afterwards so
				// the next pass starts past them.
				HashSet<BasicBlock> processed = Decompile(nextLoopSectionStart, loopSpecificPrunes, loopDecompiler, out loopSectionEnd);
				loopSpecificPrunes.BanAll(processed);

				nextLoopSectionStart = loopSectionEnd;
				// Every piece must stay inside the loop's block set; a start outside it means the
				// section was computed inconsistently.
				if (nextLoopSectionStart != null && !blocks.Contains(nextLoopSectionStart)) {
					ScopedLogger.log("Next block: " + nextLoopSectionStart);
					throw new ArgumentException("Why did we get a block outside the loop for the next section?");
				}
			} while (nextLoopSectionStart != null && nextLoopSectionStart != nextSectionStart);
			// The context is popped before the condition blocks run, so their single-successor
			// fixups resolve against any enclosing loop rather than this one.
			ExitLoopContext();

			if (conditionPath != null) {
				foreach (BasicBlock block in conditionPath) {
					DecompileBasicBlock(block, conditionDecompiler);
				}
				conditionDecompiler.Dispose();
			}
			// Only the body subscope becomes the emitted loop; the exit jumps appear inside it as
			// Break statements.
			context.AddInfiniteLoop(loopDecompiler.ToBlock());
			ScopedLogger.leave();
		}

		public void DecompileBranch(BranchInfo<T> branch, EdgeBanlist bannedEdges) {
			LoopContext branchLoopContext = FindLoopContext(branch.head);
			ScopedLogger.enter("Processing branch at {0}", branch.start.m_start);
			ScopedLogger.log("Blocks in branch: {0}", branch.blocks.Count);
			BasicBlock cur;
			foreach (BasicBlock block in branch.blocks) {
				ScopedLogger.log(block.m_start);
			}
			if (branch.blocks.Count > 0) {
				for (cur = branch.start; cur != null && cur != branch.end && branch.Contains(cur); Decompile(cur, EdgeBanlist.PermittingOnly(branch.subgraph, bannedEdges), branch.decompiler, out cur));

				if (branch.start.terminatedBy(branch.head)) {
					branch.decompiler.MarkDead();
				}
			}
			else {
				//the entire graph under this branch terminates, since no blocks were in the branch
				//in this situation we just stop the branch
				branch.decompiler.MarkDead();
			}
			if (branchLoopContext!=null) {	
				// IndexOf turns the arm's start into the head's successor index, so the fixup
				// judges that exact edge.
				FixupLoopControlFlow(branch.head, branch.head.to.IndexOf(branch.start), branch.decompiler);
			}
			ScopedLogger.leave();
		}

		public void DecompileSwitch(HashSet<BasicBlock> blocks, BasicBlock start, BasicBlock end, InstructionDecompiler<T> context, EdgeBanlist bannedEdges) {
			ScopedLogger.enter(string.Format("Working switch at {0}", start.m_start));

			InstructionDecompiler<T> processor = context;
			DecompileBasicBlock(start, processor);
			Block currentBlock = processor.ToBlock();

			HashSet<BasicBlock> branchHeads = new HashSet<BasicBlock>(start.to);
			List<BranchInfo<T>> branches = new List<BranchInfo<T>>(branchHeads.Count);
			foreach (BasicBlock head in branchHeads) {
				BranchInfo<T> branch = new BranchInfo<T>(start, head, end, blocks, bannedEdges, context);
				DecompileBranch(branch, bannedEdges);
				branches.Add(branch);
			}

			IEnumerable<BranchInfo<T>> live = branches.Where(x => x.IsLive());

			if (live.Count() > 0) {
				// The first live arm left with values on its stack sets the expected height; with
				// none, 0 is expected.
				var live_i = live.FirstOrDefault(x => x.StackHeight() != 0);
				int liveStackHeight = live_i != null ? live_i.StackHeight() : 0;
				if (!live.All(x => x.StackHeight() == liveStackHeight || x.StackHeight() == 0)) {
					ScopedLogger.log("Branch dump: ");
					foreach (BranchInfo<T> branch in live) {
						ScopedLogger.log("Branch: {0}->{1} stack height {2}", branch.start.m_start, branch.end.m_start, branch.StackHeight());
					}
					throw new ArgumentException("Invalid decompiler state: among switch branches marked live, some branches did not have one of the expected stack heights, either 0 or (" + liveStackHeight + ")");
				}
				if (live_i != null) {
					live_i.decompiler.Dispose();
				}
			}
			ScopedLogger.leave();
		}

		public void DecompileIf(HashSet<BasicBlock> blocks, BasicBlock start, BasicBlock end, InstructionDecompiler<T> context, EdgeBanlist bannedEdges) {
			ScopedLogger.enter("Working If@{0}", start.m_start);
			ScopedLogger.log("Left: " + start.to[0].m_start);
			ScopedLogger.log("Right: " + start.to[1].m_start);
			//the entering block is an if block
			//decompile the if op first, and transform it back into an instruction decompiler

			InstructionDecompiler<T> processor = context;
			DecompileBasicBlock(start, processor);
			sydaro.decompilers.common.expressions.Block currentBlock = processor.ToBlock();

			if (currentBlock.statementsCount == 0) {
				throw new InvalidOperationException("Decompiling the head of a branch did not produce any statements");
			}
			if (!(currentBlock.lastStatement is sydaro.decompilers.common.statements.If)) {
				throw new InvalidOperationException("The last statement from decompiling the head of a branch was not an if.");
			}
			sydaro.decompilers.common.statements.If ifStatement = currentBlock.lastStatement as sydaro.decompilers.common.statements.If;

			// Banning the head keeps reachability between the arms from counting paths that go
			// back through the head itself.
			EdgeBanlist headTerminatedSubgraph = new EdgeBanlist(bannedEdges);
			headTerminatedSubgraph.Ban(start);
			// Each arm reaches the other, so the arms form a cycle below the head.
			if (start.to[0].GetReachables(headTerminatedSubgraph).Contains(start.to[1]) && start.to[1].GetReachables(headTerminatedSubgraph).Contains(start.to[0])) {//short circuit condition
				if (start.to[0].GetReachables(headTerminatedSubgraph).Contains(start.to[1])) { // Short circuit main if
					EdgeBanlist shortCircuitedSubgraph = new EdgeBanlist(bannedEdges);
					foreach (BasicBlock to in start.to[0].to) {
						if (!start.to[1].terminatedBy(to, bannedEdges)) {
							shortCircuitedSubgraph.WithBan(start.to[0], to);
						}
					}
					BranchInfo<T> start1 = new BranchInfo<T>(start, start.to[1], end, blocks, shortCircuitedSubgraph, context); //specially decompile the true branch - have to do a short circuit merge
					DecompileBranch(start1, shortCircuitedSubgraph);
					ifStatement.m_iftrue = start1.decompiler.ToBlock();

					BranchInfo<T> start2 = new BranchInfo<T>(start, start.to[0], end, blocks, bannedEdges, context); //no special specific case for loop regions
					DecompileLoop(new HashSet<BasicBlock>(start2.blocks), start.to[0], end, context, bannedEdges);
				}
				else { // Short circuit iffalse

					EdgeBanlist shortCircuitedSubgraph = new EdgeBanlist(bannedEdges);
					foreach (BasicBlock to in start.to[1].to) {
						if (!start.to[0].terminatedBy(to, bannedEdges)) {
							shortCircuitedSubgraph.WithBan(start.to[1], to);
						}
					}
					BranchInfo<T> start1 = new BranchInfo<T>(start, start.to[0], end, blocks, shortCircuitedSubgraph, context); //specially decompile the true branch - have to do a short circuit merge
					DecompileBranch(start1, shortCircuitedSubgraph);
					ifStatement.m_iftrue = start1.decompiler.ToBlock();

					{
						BranchInfo<T> start2 = new BranchInfo<T>(start, start.to[1], end, blocks, bannedEdges, context); //no special specific case for loop regions
						DecompileLoop(new HashSet<BasicBlock>(start2.blocks), start.to[1], end, context, bannedEdges);
					}
				}
			}
			else {
				// This applies only when neither arm cycles back to itself and both head edges are
				// still permitted.
				if (!start.to[0].GetReachables(headTerminatedSubgraph).Contains(start.to[0]) && !start.to[1].GetReachables(headTerminatedSubgraph).Contains(start.to[1])
					 && headTerminatedSubgraph.Permits(start, start.to[0])
					 && headTerminatedSubgraph.Permits(start, start.to[1])) {
					// XOR: exactly one arm is an if block that reaches the other arm.
					if (//(Are start.to[0] and start.to[1] both ifs pointing towards one another?
						(start.to[0].GetReachables(headTerminatedSubgraph).Contains(start.to[1]) && start.to[0].IsIfBlock()) ^
						(start.to[1].GetReachables(headTerminatedSubgraph).Contains(start.to[0]) && start.to[1].IsIfBlock())) {
						// That if must also link directly to the other arm, which is the shape of
						// a compiled a || b.
						if (start.to[0].to.Contains(start.to[1]) || start.to[1].to.Contains(start.to[0])) {
							ScopedLogger.log("Short circuit impending");
							// Case where to[0] is the inner if and to[1] is the shared target.
							if (start.to[0].GetReachables(headTerminatedSubgraph).Contains(start.to[1])) {
								//case A2: in this case, a cyclic edge is encountered
								//just push an extra if statement onto our decompiled block
								EdgeBanlist trimmedSubgraph = new EdgeBanlist(headTerminatedSubgraph);
								trimmedSubgraph.Ban(start.to[1]);
								start.to[0].GetReachables(trimmedSubgraph).Add(start.to[0]);

								sydaro.decompilers.common.statements.If currentBlockIf = currentBlock.lastStatement as sydaro.decompilers.common.statements.If;

								// The head's If is removed from the scope; a new If with the
								// combined condition replaces it.
								processor.RemoveLast();

								BranchInfo<T> prelimProc2 = new BranchInfo<T>(start, start.to[0], start.to[1], new HashSet<BasicBlock>() { start.to[1] }, trimmedSubgraph, processor);

								DecompileBranch(prelimProc2, trimmedSubgraph);

								// The inner block's last statement is its own If; only its
								// condition is kept, and the statement is then removed.
								sydaro.decompilers.common.expressions.Block preliminaryIfData = prelimProc2.decompiler.ToBlock();
								sydaro.decompilers.common.statements.If restOfCondition = preliminaryIfData.lastStatement as sydaro.decompilers.common.statements.If;
								prelimProc2.decompiler.RemoveLast();

								processor.MergeWith(prelimProc2.decompiler);

								// When the inner block falls through to the shared target, its
								// condition is negated before joining with ||, so both halves of
								// the condition lead to the same place.
								bool isIfFalse = start.to[0].defaultNext == start.to[1];

								currentBlock.AddStatement(new sydaro.decompilers.common.statements.If(new expressions.BinaryOp("||", currentBlockIf.m_branchExpr, !isIfFalse ? restOfCondition.m_branchExpr : new expressions.UnaryOp("!", restOfCondition.m_branchExpr, "bool"), "bool"), new sydaro.decompilers.common.expressions.Block(), new sydaro.decompilers.common.expressions.Block()));

								ifStatement = currentBlock.lastStatement as sydaro.decompilers.common.statements.If;



								// The inner if's two successors become the real arms of the
								// combined If.
								BranchInfo<T> start2 = new BranchInfo<T>(start.to[0], start.to[0].to[0], end, blocks, bannedEdges, context);
								BranchInfo<T> start3 = new BranchInfo<T>(start.to[0], start.to[0].to[1], end, blocks, bannedEdges, context);


								DecompileBranch(start2, bannedEdges);
								DecompileBranch(start3, bannedEdges);

								bool isStartIfFalse = start.defaultNext == start.to[1];
								// XOR of the two fallthrough flags picks the true arm. Example:
								// neither head nor inner block falls through to the other arm, so
								// false ^ false is false and start3, the inner block's to[1],
								// becomes the true block.
								ifStatement.m_iftrue = (isStartIfFalse ^ isIfFalse ? start2 : start3).decompiler.ToBlock();
								ifStatement.m_iffalse = (isStartIfFalse ^ isIfFalse ? start3 : start2).decompiler.ToBlock();

								processor.AddStatement(ifStatement);
							}
							else {
								//case B2
								EdgeBanlist trimmedSubgraph = new EdgeBanlist(headTerminatedSubgraph);
								trimmedSubgraph.Ban(start.to[0]);
								start.to[1].GetReachables(trimmedSubgraph).Add(start.to[1]);

								sydaro.decompilers.common.statements.If currentBlockIf = currentBlock.lastStatement as sydaro.decompilers.common.statements.If;

								processor.RemoveLast();

								BranchInfo<T> prelimProc2 = new BranchInfo<T>(start, start.to[1], start.to[0], new HashSet<BasicBlock>() { start.to[1] }, trimmedSubgraph, processor);

								DecompileBranch(prelimProc2, trimmedSubgraph);

								sydaro.decompilers.common.expressions.Block preliminaryIfData = prelimProc2.decompiler.ToBlock();
								sydaro.decompilers.common.statements.If restOfCondition = preliminaryIfData.lastStatement as sydaro.decompilers.common.statements.If;
								prelimProc2.decompiler.RemoveLast();

								processor.MergeWith(prelimProc2.decompiler);

								bool isIfFalse = start.to[1].defaultNext == start.to[0];

								currentBlock.AddStatement(new sydaro.decompilers.common.statements.If(new expressions.BinaryOp("||", currentBlockIf.m_branchExpr, !isIfFalse ? restOfCondition.m_branchExpr : new expressions.UnaryOp("!", restOfCondition.m_branchExpr, "bool"), "bool"), new sydaro.decompilers.common.expressions.Block(), new sydaro.decompilers.common.expressions.Block()));

								ifStatement = currentBlock.lastStatement as sydaro.decompilers.common.statements.If;



								BranchInfo<T> start2 = new BranchInfo<T>(start.to[1], start.to[1].to[0], end, blocks, bannedEdges, context);
								BranchInfo<T> start3 = new BranchInfo<T>(start.to[1], start.to[1].to[1], end, blocks, bannedEdges, context);


								DecompileBranch(start2, bannedEdges);
								DecompileBranch(start3, bannedEdges);

								bool isStartIfFalse = start.defaultNext == start.to[0];
								ifStatement.m_iftrue = (isStartIfFalse ^ isIfFalse ? start2 : start3).decompiler.ToBlock();
								ifStatement.m_iffalse = (isStartIfFalse ^ isIfFalse ? start3 : start2).decompiler.ToBlock();
								processor.AddStatement(ifStatement);
							}
							// Closes the log scope opened at entry, because the early return skips
							// the closing call at the end.
							ScopedLogger.leave();
							return;
						}
					}
				}
				//none of our if branches terminate in our search
				//get branches

				BranchInfo<T> start0 = new BranchInfo<T>(start, start.to[0], end, blocks, bannedEdges, context);
				BranchInfo<T> start1 = new BranchInfo<T>(start, start.to[1], end, blocks, bannedEdges, context);

				DecompileBranch(start0, bannedEdges);
				DecompileBranch(start1, bannedEdges);

				// If the head falls through to to[0], to[0] becomes the true block; otherwise
				// to[1] does.
				bool isHeadIfFalse = start.defaultNext == start.to[0];

				ifStatement.m_iftrue = (isHeadIfFalse ? start0 : start1).decompiler.ToBlock();
				ifStatement.m_iffalse = (isHeadIfFalse ? start1 : start0).decompiler.ToBlock();

				// Same stack-height rule as for switches: live arms must end at 0 or at one shared
				// nonzero height.
				IEnumerable<BranchInfo<T>> live = new List<BranchInfo<T>>() { start0, start1 }.Where(x => x.IsLive());
				if (live.Count() > 0) {
					var live_i = live.FirstOrDefault(x => x.StackHeight() != 0);
					int liveStackHeight = live_i != null ? live_i.StackHeight() : 0;
					if (!live.All(x => x.StackHeight() == liveStackHeight || x.StackHeight() == 0)) {
						throw new ArgumentException("Invalid decompiler state: among if branches marked live, some branches did not have one of the expected stack heights, either 0 or (" + liveStackHeight + ")");
					}
					if (live_i != null) {
						ScopedLogger.log("before flushing, stack height is {0}...", live_i.decompiler.StackHeight());
						ScopedLogger.log("parent stack height is {0}", context.StackHeight());
						// Only the first live arm with a nonzero stack height is disposed; the
						// logs around it show the parent scope's height before and after.
						live_i.decompiler.Dispose();
						ScopedLogger.log("After:parent stack height is {0}", context.StackHeight());
						//these will be used to merge, so we don't actually need to decompile them
					}
				}
			}
			ScopedLogger.leave();
		}

		/// <summary>
		/// Builds the block set of the section headed by start: start plus everything reachable
		/// from it, minus the end and anything reachable from the end. Example: for H-&gt;A,
		/// H-&gt;B, A-&gt;E, B-&gt;E, E-&gt;F, if SectionEnd returns E, the set is {H, A, B, E, F}
		/// minus {F} minus E, leaving {H, A, B}. A null end keeps everything reachable.
		/// </summary>
		public HashSet<BasicBlock> ExtractSection(BasicBlock start, out BasicBlock end, EdgeBanlist bannedEdges) {
			ScopedLogger.log("Extracting section from {0}...", start.m_start);
			ScopedLogger.log("Banned edges: {0}", bannedEdges.AsString());
			/*
				the idea here is to extract a section of nodes from this block to the location of the end (we still need to decompile using a tree such that any breaks etc are translated for us)
				such that all nodes within the section terminate with one another or with an exit node which we have to missing override an edge for
			*/
			HashSet<BasicBlock> sectionBlocks = new HashSet<BasicBlock>();
			end = SectionEnd(start, bannedEdges);
			if (end != null) {
				ScopedLogger.log("Looks like the end is at {0}", end.m_start);
			}
			else {
				ScopedLogger.log("End is null -> is the rest of the graph");
			}

			sectionBlocks.UnionWith(start.GetReachables(bannedEdges));
			sectionBlocks.Add(start); //GetReachables is only distal blocks, so add the start

			foreach (BasicBlock block in sectionBlocks) {
				ScopedLogger.log("Section block: {0}", block.m_start);
			}

			if (end != null) {
				/*
					end is also not a part of the section (strictly, the edges into end are not, but GetReachables is attached to nodes and not edges)
				*/
				sectionBlocks.ExceptWith(end.GetReachables(bannedEdges));
				sectionBlocks.Remove(end);
			}

			return sectionBlocks;
		}

		/// <summary>
		/// Finds the exit of a cycle through start. The cyclic blocks are the reachable ones with a
		/// path back to start. The result is the first reachable non-cyclic block that every cyclic
		/// block can reach and that can reach no cyclic block. Example: H-&gt;B, B-&gt;H, B-&gt;X,
		/// X-&gt;Y gives cyclic blocks {H, B}, and X qualifies because both reach it and it leads
		/// back to neither.
		/// </summary>
		public BasicBlock CyclicSectionEnd(BasicBlock start, EdgeBanlist bannedEdges) {
			Stopwatch stopper = new Stopwatch();
			stopper.Start();

			// Caches each candidate's reachable set, since the predicate below would otherwise
			// recompute it for every cyclic block.
			Dictionary<BasicBlock, List<BasicBlock>> reachableCache = new Dictionary<BasicBlock, List<BasicBlock>>();
			List<BasicBlock> reachables = start.GetReachables(bannedEdges);
			List<BasicBlock> cyclic = new List<BasicBlock>(reachables.Where(x => x.PathExistsTo(start, bannedEdges)));
			ScopedLogger.log("Cyclic block count: " + cyclic.Count);
			BasicBlock after = reachables.FirstOrDefault((BasicBlock x) => {
				if (cyclic.Contains(x)) return false;
				if (!reachableCache.ContainsKey(x)) {
					reachableCache[x] = x.GetReachables(bannedEdges);
				}
				return cyclic.TrueForAll(y => y.PathExistsTo(x, bannedEdges))
				   && cyclic.TrueForAll(y => !reachableCache[x].Contains(y));
			});

			if (after != null) {
				ScopedLogger.log("After: " + after.m_start);
			}
			else {
				ScopedLogger.log("No after.");
			}
			// The time limit is checked only after the search finishes, so a slow search still
			// completes before this throws.
			if (stopper.ElapsedMilliseconds > 100) {
				throw new Exception("Cycle end analysis was too slow - decompilation aborted.");
			}
			return after;
		}

		/// <summary>
		/// Finds the next block to decompile. It may not necessarily be one of start's two to values. The loop code will perform trimming cuts as
		/// used in the "Najd Algorithm" to fill in the loop section so we don't have to worry about not being absolutely definitive in our algorithm.
		/// If this approach returns null due to edge constraints (not because everything terminates at a single point) then it will perform a 
		/// very poorly optimized cyclic search since it computes the full GetReachables but that should be fine as we expect this to almost
		/// never happen anyway.
		/// </summary>
		/// <param name="start">Block to get the end of</param>
		/// <param name="bannedEdges">Edges banned so far during decompilation (this is of bigger importance in branch decomps)</param>
		/// <returns>The next section start (not the same as a big "section" but just where op decompilation will start next)</returns>
		public BasicBlock SectionEnd(BasicBlock start, EdgeBanlist bannedEdges) {
			// Successors of start whose edges are still permitted; with none, the section runs to
			// the end of the graph and the result is null.
			List<BasicBlock> validations = start.to.Where(x => bannedEdges.Permits(start, x)).ToList();
			if (validations.Count == 0) {
				return null;
			}
			if (start.GetReachables(bannedEdges).Contains(start)) {
				return CyclicSectionEnd(start, bannedEdges);
			}
			// A single open successor is simply the next section.
			if (validations.Count == 1) {
				return validations[0];
			}
			// With two or more successors, the first reachable block that start is terminatedBy
			// ends the section; if none is found, the result is null.
			foreach (BasicBlock block in start.GetReachables(bannedEdges)) {
				if (start.terminatedBy(block, bannedEdges)) {
					return block;
				}
			}
			return null;
		}


		public string AsSource() {
			string s = "";
			if (program == null) {
				s = "Decompilation has not been run yet";
			}
			else {
				s = program.AsSource();
			}
			return s;
		}

		/// <summary>
		/// Finds block boundaries by walking the instructions and summing their sizes into pc. The
		/// block is split after every break, branch and switch, and at every branch or case target.
		/// Example: a size-2 branch at pc 4 with target -4 splits at 6 and at 0, where 0 already
		/// starts a block. That leaves [0,6) and [6,MaxValue); the tail is dropped and [0,6)
		/// becomes entry. Instructions with no branch at all leave a single block, which this
		/// treats as a failed analysis.
		/// </summary>
		public List<BasicBlock> DoAnalysis(out bool analysisSuccess) {
			if (!CanAnalyze) {
				analysisSuccess = false;
				blocks = null;
				return null;
			}

			uint pc = 0;
			if (m_instructions.Count == 0) {
				analysisSuccess = true;
				return blocks;
			}
			foreach (T instr in m_instructions) {
				uint nextPc = pc + instr.size;
				if (instr is BreakOp) {
					BasicBlock _, after;
					SplitAt(nextPc, out _, out after);
				}
				else if (instr is BranchOp) {
					BranchOp op = instr as BranchOp;
					// The target is relative to the branch's own address; a sum below zero cannot
					// be converted to an address, so analysis fails.
					if (op.target + pc < 0) {
						analysisSuccess = false;
						blocks = null;
						return null;
					}
					uint address = Convert.ToUInt32(op.target + pc);
					BasicBlock _, after;
					SplitAt(nextPc, out _, out after);
					SplitAt(address, out _, out after);
				}
				else if (instr is SwitchOp) {
					BasicBlock _, after;
					SwitchOp op = instr as SwitchOp; //map of explicit values to branches

					SplitAt(nextPc, out _, out after);

					var branchOffsets = op.branchOffsets;
					for (int i = 0; i < branchOffsets.Count; i++) {
						if (pc + branchOffsets[i] < 0) {
							analysisSuccess = false;
							return null;
						}
						var addr = Convert.ToUInt32(pc + branchOffsets[i]);
						SplitAt(addr, out _, out after);
					}
					if (pc + op.defaultBranch < 0) {
						analysisSuccess = false;
						return null;
					}
					SplitAt(Convert.ToUInt32(pc + op.defaultBranch), out _, out after);
				}
				pc = nextPc;
			}
			if (blocks.Count == 1) {
				analysisSuccess = false;
				return null;
			}
			// The last block always keeps the sentinel end of uint.MaxValue, so it is the piece
			// past the final split and is discarded.
			blocks.RemoveAt(blocks.Count - 1);
			entry = blocks[0];

			// The remaining last block must start inside the code; otherwise a split landed at or
			// beyond the end of the instructions.
			if (blocks[blocks.Count - 1].m_start >= pc) {
				analysisSuccess = false;
				return null;
			}
			analysisSuccess = true;
			return blocks;
		}

		/// <summary>
		/// Adds edges between the blocks DoAnalysis created, looking only at the instruction that
		/// closes each block. An unconditional branch links to its target, which is also its
		/// defaultNext. A conditional branch links to its target and its fallthrough, and the
		/// fallthrough is its defaultNext. A switch links to every case target and then to the
		/// default, with no defaultNext. A call or any other non-control-flow op falls through to
		/// the next block, unless it ends the final block.
		/// </summary>
		public List<BasicBlock> AnalyzeLinks(out bool analysisSuccess) {
			if (!CanAnalyze) {
				analysisSuccess = false;
				blocks = null;
				return null;
			}
			uint pc = 0;
			foreach (T instr in m_instructions) {
				BasicBlock blockOfOp = BlockFor(pc);
				uint nextPc = pc + instr.size;
				if (blockOfOp.m_end == nextPc) { //we only have to check if the very last op of the block could branch
					if (instr is ControlFlowOp && !(instr is CallOp)) {
						if (instr is BreakOp) {
							//no branches to analyze
						}
						else if (instr is BranchOp) {
							uint addr = Convert.ToUInt32((instr as BranchOp).target + pc);
							BasicBlock takenBlock = BlockFor(addr);
							blockOfOp.LinkTo(takenBlock);
							if (instr is UnconditionalBranchOp) {
								blockOfOp.defaultNext = takenBlock;
							}
							else {
								try {
									// A conditional branch in the final block has no block after
									// it; BlockAfter throws, and the analysis fails.
									BasicBlock ifFallthrough = BlockAfter(blockOfOp); //fallthrough blocks might not exist
									blockOfOp.LinkTo(ifFallthrough);
									blockOfOp.defaultNext = ifFallthrough;
								}
								catch (InvalidInstructionAddressException) {
									analysisSuccess = false;
									return null;
								}
							}
						}
						else if (instr is SwitchOp) {
							var branchOffsets = (instr as SwitchOp).branchOffsets;
							for (int i = 0; i < branchOffsets.Count; i++) {
								var addr = Convert.ToUInt32(pc + branchOffsets[i]);
								var blockForBranch = BlockFor(addr);
								blockOfOp.LinkTo(blockForBranch);
							}
							var defaultAddr = Convert.ToUInt32(pc + (instr as SwitchOp).defaultBranch);
							var defaultBlock = BlockFor(defaultAddr);
							blockOfOp.LinkTo(defaultBlock);
						}
					}
					else {
						BasicBlock next = blockOfOp == blocks[blocks.Count - 1] ? null : BlockAfter(blockOfOp);
						if (next != null) {
							blockOfOp.LinkTo(next);
							blockOfOp.defaultNext = next;
						}
					}
				}
				//start at nextPc
				pc = nextPc;
			}
			analysisSuccess = true;

			return blocks;
		}

		/// <summary>
		/// Appends each instruction to the block containing its address, in program order, so
		/// blocks list their ops in execution order.
		/// </summary>
		public List<BasicBlock> FillInstructions(out bool analysisSuccess) {
			if (!CanAnalyze) {
				analysisSuccess = false;
				blocks = null;
				return null;
			}
			uint pc = 0;
			foreach (T instr in m_instructions) {
				uint nextPc = pc + instr.size;
				BlockFor(pc).AddOp(instr);
				pc = nextPc;
			}
			analysisSuccess = true;
			return blocks;
		}

		/// <summary>
		/// Ensures a block starts at opAddress. If one already does, that block is returned as
		/// after and before is null. Otherwise the containing block is cut in two and the new half
		/// is inserted right after it to keep the list sorted. Example: splitting [0,MaxValue) at 6
		/// gives [0,6) and [6,MaxValue).
		/// </summary>
		void SplitAt(uint opAddress, out BasicBlock before, out BasicBlock after) {
			BasicBlock block = BlockFor(opAddress);
			if (block.m_start == opAddress) {
				after = block;
				before = null;
				return;
			}

			after = new BasicBlock(opAddress, block.m_end);
			before = block;
			before.m_end = opAddress;
			int idx = blocks.IndexOf(before) + 1;
			blocks.Insert(idx, after);
		}

		/// <summary>
		/// Binary search for the block with m_start &lt;= opAddress &lt; m_end; it returns null
		/// when the search position ends up outside the list.
		/// </summary>
		BasicBlock BlockFor(uint opAddress) {
			int min = 0;
			int max = blocks.Count;
			int pos = min + (max - min) / 2;
			while (max > min) {
				BasicBlock pivot = blocks[pos];
				if (opAddress >= pivot.m_end) {
					min = pos + 1;
					pos = min + (max - min) / 2;
				}
				else if (opAddress < pivot.m_start) {
					max = pos - 1;
					pos = min + (max - min) / 2;
				}
				else {
					break;
				}
			}
			if (pos < 0 || pos >= blocks.Count) {
				return null;
			}
			return blocks[pos];
		}

		/// <summary>
		/// Locates the block overlapping before with the same search and returns the next entry in
		/// the list. If before is the last block, it throws InvalidInstructionAddressException,
		/// which AnalyzeLinks catches for conditional fallthrough.
		/// </summary>
		BasicBlock BlockAfter(BasicBlock before) {
			int min = 0;
			int max = blocks.Count;
			int pos = min + (max - min) / 2;
			for (; max > min;) {
				BasicBlock pivot = blocks[pos];

				if (before.m_start >= pivot.m_end) {
					min = pos + 1;
					pos = min + (max - min) / 2;
				}
				else if (before.m_end <= pivot.m_start) {
					max = pos - 1;
					pos = min + (max - min) / 2;
				}
				else {
					break;
				}
			}
			if (pos < 0 || pos >= blocks.Count) {
				return null;
			}
			if (pos + 1 >= blocks.Count || pos < 0) {
				throw new InvalidInstructionAddressException(string.Format("Attempted to get block after block at {0}", before.m_start));
			}
			return blocks[pos + 1];
		}
	}
}
