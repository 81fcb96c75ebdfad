/*
 * Models a basic block of a control-flow graph: an ordered list of instructions plus successor
 * (to) and predecessor (from) lists that LinkTo keeps in step. The graph queries all run
 * breadth-first over the to edges, starting from the block's successors, so the block itself
 * appears in a result only when a cycle leads back to it. An optional EdgeBanlist filters which
 * edges a walk may follow, and a null banlist allows every edge. Only GetReachables without a
 * banlist caches its result; the other queries recompute on every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sydaro.parsers.vm.model;

namespace sydaro.decompilers.common{
	public class BasicBlock {
		/// <summary>
		/// Only the uint constructor sets the start and end positions; the other constructors leave
		/// both at zero.
		/// </summary>
		public uint m_start;
		public uint m_end;
		public List<Instruction> instructions = new List<Instruction>();
		public List<BasicBlock> from;
		public List<BasicBlock> to;
		public BasicBlock defaultNext;
		/// <summary>
		/// Filled by the first GetReachables() call and returned as is afterwards, so edges added
		/// later with LinkTo do not show up in it.
		/// </summary>
		public List<BasicBlock> reachableList;
		
        /// <summary>
        /// Sum of the instructions' size fields; an empty block gives 0.
        /// </summary>
        public int InstrSize {
            get {
                int sum = 0;
                foreach (Instruction i in this.instructions) sum += i.size;
                return sum;
            }
        }
		
		public BasicBlock() {
			this.m_start = 0;
			this.m_end = 0;
			from = new List<BasicBlock>();
			this.to = new List<BasicBlock>();
		}
		
		/// <summary>
		/// Copies the given list, so later changes to the caller's list do not affect this block.
		/// </summary>
		public BasicBlock(List<Instruction> instructions) {
			this.instructions = new List<Instruction>(instructions);
			this.m_start = 0;
			this.m_end = 0;
			from = new List<BasicBlock>();
			this.to = new List<BasicBlock>();
		}
		
		public BasicBlock(uint start, uint end) {
			this.m_start = start;
			this.m_end = end;
			from = new List<BasicBlock>();
			this.to = new List<BasicBlock>();
		}
		

		public void FeedInstruction(Instruction o) {
			instructions.Add (o);
		}

		/// <summary>
		/// Records the edge on both ends so from and to stay consistent; linking the same pair
		/// twice stores a duplicate edge in each list.
		/// </summary>
		public void LinkTo(BasicBlock other) {
			this.to.Add (other);
			other.from.Add (this);
		}
		
        public void AddOp (Instruction o) {
            instructions.Add(o);
        }
        
        //breadth first search algorithm
        public List<BasicBlock> GetReachables(){
            if (reachableList == null) { 
                reachableList = new List<BasicBlock>();
                    
                Queue<BasicBlock> work = new Queue<BasicBlock>();
                HashSet<BasicBlock> visit = new HashSet<BasicBlock>();
                
                foreach (BasicBlock n in this.to) work.Enqueue(n);
                
                // A block may be enqueued several times, but the visit check on dequeue adds it to
                // the result only once.
                while (work.Count != 0) {
                    BasicBlock next = work.Dequeue();
                    if (!visit.Contains(next)) {
                        reachableList.Add(next);
                        visit.Add(next);
                        foreach(BasicBlock b in next.to) work.Enqueue(b); 
                    }
                }                    
            }
            return reachableList;
        }
        
        /// <summary>
        /// Walks forward from this block's permitted successors without entering n, and returns
        /// true only if no block met on that walk is also reachable from n. Example: with edges
        /// this-&gt;A, this-&gt;B, A-&gt;n, B-&gt;n and n-&gt;C, the walk visits A and B, and
        /// neither is in n's reachables {C}, so the result is true; adding B-&gt;C lets the walk
        /// reach C, and the result becomes false.
        /// </summary>
        public bool terminatedBy (BasicBlock n,EdgeBanlist bannedEdges = null){
            List<BasicBlock> targetReachables = n.GetReachables(bannedEdges);
            bool empty = bannedEdges==null;
            Queue<BasicBlock> work = new Queue<BasicBlock>();
            HashSet<BasicBlock> visit = new HashSet<BasicBlock>();
            foreach (BasicBlock m in to) {
                if (empty || bannedEdges.Permits(this,m)) work.Enqueue(m);
            }
            bool res = true;
            while (work.Count != 0) {
                BasicBlock next = work.Dequeue();
                // n is never expanded, so only paths that avoid n count.
                if (!visit.Contains(next) && ! Object.ReferenceEquals(next,n)) {
                    if (targetReachables.Contains(next)) res = false;
                    visit.Add(next);
                    foreach(BasicBlock b in next.to) if (empty || bannedEdges.Permits(next,b)) work.Enqueue(b); 
                }
            }
            return res;
        }
        
        public bool PathExistsTo (BasicBlock end,EdgeBanlist bannedEdges){
            return PathTo(end,bannedEdges)!=null;
        }
        
        /// <summary>
        /// Breadth-first search that records each block's predecessor, then follows those links
        /// back from end. The list runs from this block to end's predecessor and leaves end out:
        /// edges this-&gt;A-&gt;end give [this, A], and a direct edge gives [this]. Returns null
        /// when end cannot be reached under the banlist.
        /// </summary>
        public List<BasicBlock> PathTo (BasicBlock end, EdgeBanlist bannedEdges) {
            List<BasicBlock> path = new List<BasicBlock>();
            Dictionary<BasicBlock, BasicBlock> pred = new Dictionary<BasicBlock, BasicBlock>();
            Queue<BasicBlock> work = new Queue<BasicBlock>();
            HashSet<BasicBlock> visit = new HashSet<BasicBlock>();
            bool empty = bannedEdges == null;
            foreach (BasicBlock n in to) {
                if (empty || bannedEdges.Permits(this,n)) {
                    work.Enqueue(n);
                    // Only the first recorded predecessor is kept, so the path found is a shortest
                    // one by edge count.
                    if (!pred.ContainsKey(n)) pred[n] = this;
                }
            }
            bool found = false;
            while (work.Count != 0) {
                BasicBlock next = work.Dequeue();
                // The walk stops here, so end's own successors are never explored.
                if (Object.ReferenceEquals(next, end)) {
                    found = true;
                    break;
                }
                if (!visit.Contains(next)) {
                        visit.Add(next);
                        foreach(BasicBlock b in next.to) {
                            if (empty || bannedEdges.Permits(next,b)) {
                                work.Enqueue(b);
                                if (!pred.ContainsKey(b)) pred[b] = next;
                            }
                        }
                }
            }
            if (!found) return null;
            // pred[end] is present whenever end was found, because a block gets a predecessor
            // before it is enqueued.
            BasicBlock u = pred[end];
            while (!Object.ReferenceEquals(u, this)) {
                path.Add(u);
                u = pred[u];
            }
            path.Add(u);
            path.Reverse();
            return path;
        }
        
        /// <summary>
        /// Same walk as the cached overload, but filtered by the banlist and recomputed on every
        /// call; a null banlist falls back to the cached result.
        /// </summary>
        public List<BasicBlock> GetReachables(EdgeBanlist bannedEdges){
            if (bannedEdges==null) return GetReachables();
            List<BasicBlock> res = new List<BasicBlock>();
            Queue<BasicBlock> work = new Queue<BasicBlock>();
            HashSet<BasicBlock> visit = new HashSet<BasicBlock>();
            foreach (BasicBlock n in to) {
                if (bannedEdges.Permits(this,n)) work.Enqueue(n);
            }
            while (work.Count != 0) {
                BasicBlock next = work.Dequeue();
                if (!visit.Contains(next)) {
                    res.Add(next);
                    visit.Add(next);
                    foreach(BasicBlock b in next.to) {
                        if (bannedEdges.Permits(next,b)) work.Enqueue(b);
                    }
                }
            }           
            return res;
        }
        
        /// <summary>
        /// True for a conditional branch, meaning a BranchOp that is not an UnconditionalBranchOp.
        /// Like IsSwitchOp, it reads the last instruction and throws on a block with no
        /// instructions.
        /// </summary>
        public bool IsIfBlock () {
            Instruction x = instructions[instructions.Count-1];
            return  x is BranchOp && !(x is UnconditionalBranchOp);
        }
        
        public bool IsSwitchOp () {
            return instructions[instructions.Count-1] is SwitchOp;
        }
        
		/// <summary>
		/// Prints the range, the start positions of the successors and one indented instruction per
		/// line.
		/// </summary>
		public override string ToString() {
			string opString = "";
			foreach (Instruction o in instructions) opString += "  " + o + ";\n";

			string linkString = "Links to:";
			foreach (BasicBlock b in to) linkString += " " + b.m_start;
			return String.Format ("{0}-{1}\n{2}\n{3}", m_start, m_end, linkString, opString);
		}
		
		public string StringifyInstructions() {
		    return String.Join("\n",instructions.Select(x => x.ToString()).ToArray()) ;
		}
	}
}
