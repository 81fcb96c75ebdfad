/*
 * Describes a loop by its start and end blocks and answers whether a block belongs to it. The body
 * is worked out on the first Contains call and cached, so later changes to block edges are not
 * seen by this object.
 */
using System.Collections.Generic;

namespace sydaro.decompilers.common
{
    public class LoopContext
    {
        public LoopContext(BasicBlock startBlock, BasicBlock endBlock)
        {
            this.start = startBlock;
            this.end = endBlock;
        }

        public bool BeginsWith(BasicBlock block)
        {
            return this.start == block;
        }
        public bool EndsWith(BasicBlock block)
        {
            return this.end == block;
        }

        private BasicBlock start;
        private BasicBlock end;
        private HashSet<BasicBlock> loopBlocks = null;

        public bool Contains(BasicBlock block)
        {
            if (this.loopBlocks == null)
            {
                loopBlocks = CalculateLoopBody();
            }
            return loopBlocks.Contains(block);
        }

        /// <summary>
        /// The body is start plus every block reachable from it, minus end and every block
        /// reachable from end. A null end keeps everything reachable from start.
        /// </summary>
        private HashSet<BasicBlock> CalculateLoopBody()
        {
            HashSet<BasicBlock> loopbody = new HashSet<BasicBlock>();
            loopbody.UnionWith(this.start.GetReachables());
            loopbody.Add(this.start);
            if (end != null)
            {
                loopbody.ExceptWith(end.GetReachables());
                loopbody.Remove(end);
            }
            return loopbody;
        }
    }
}
