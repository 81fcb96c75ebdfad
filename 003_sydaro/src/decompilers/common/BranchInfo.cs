using System;
using System.Collections.Generic;
using sydaro.parsers.vm.model;

namespace sydaro.decompilers.common{
		public class BranchInfo<T> where T : Instruction{
		    
            public readonly BasicBlock head;
		    public readonly BasicBlock start;
		    public readonly BasicBlock end;
		    public readonly List<BasicBlock> blocks ;
		    //because end can be null but may not, therefore the subgraph refers to the union of the two
		    public readonly List<BasicBlock> subgraph;
		    private EdgeBanlist bannedEdges;
		    public readonly InstructionDecompiler<T> decompiler;
		    
		    public BranchInfo (BasicBlock head, BasicBlock start, BasicBlock end, HashSet<BasicBlock> subgraphVertices, EdgeBanlist bannedEdges, InstructionDecompiler<T> context){
		        this.head = head;
		        this.start = start;
		        this.end = end;
		        this.bannedEdges = bannedEdges;
		        List<BasicBlock> bodyList = new List<BasicBlock>();
		        // If the head-to-start edge is banned, the body stays empty. Otherwise start comes
		        // first and the reachable blocks follow in breadth-first order, after which any
		        // block outside subgraphVertices, start included, is dropped. bannedEdges must be
		        // non-null here.
		        if (bannedEdges.Permits(head, start)) {
		            bodyList = new List<BasicBlock>(start.GetReachables(bannedEdges));
		            bodyList.Insert(0,start);
		            bodyList.RemoveAll( x => ! subgraphVertices.Contains(x));
		        }
		        blocks = bodyList;
		        subgraph = new List<BasicBlock> (blocks);
		        if (end != null) subgraph.Add(end);
		        decompiler = context.Subscope();
		    }
		    
		    public bool Contains (BasicBlock b) {
		        return blocks.Contains(b);
		    }
		    
		    
		    public int StackHeight() {
                return decompiler.StackHeight();
		    }
		    
		    public bool IsLive() {
		        return decompiler.IsLive();
		    }
		    
		    public bool EndsWithThrow() {
		        return decompiler.EndsWithThrow();
		    }
		}
}
