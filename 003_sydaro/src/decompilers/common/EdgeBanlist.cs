using System.Collections.Generic;
using System.Linq;

namespace sydaro.decompilers.common
{
    /**
	 * Context object to explore block tree
	 */
    public class EdgeBanlist
    {
        /// <summary>
        /// Optional outer banlist; Permits also consults it, so bans stack from inner to outer
        /// contexts.
        /// </summary>
        private EdgeBanlist parent;

        /// <summary>
        /// Counts every WithBan call, including repeats of the same edge, and starts from the
        /// parent's count.
        /// </summary>
        public int BanCount = 0;

        /// <summary>
        /// List overload; duplicate blocks collapse into the set.
        /// </summary>
        public static EdgeBanlist PermittingOnly(List<BasicBlock> blocks, EdgeBanlist banlist = null)
        {
            return PermittingOnly(new HashSet<BasicBlock>(blocks), banlist);
        }

        /// <summary>
        /// Compares only this level's bans, not the parent chain. A key present on just one side
        /// means unequal, and so do different targets for the same key.
        /// </summary>
        public bool EqualBans(EdgeBanlist other)
        {
            HashSet<BasicBlock> keyset = new HashSet<BasicBlock>(this.banlist.Keys);
            keyset.UnionWith(new HashSet<BasicBlock>(other.banlist.Keys));
            foreach (BasicBlock block in keyset)
            {
                if (!this.banlist.ContainsKey(block) || !other.banlist.ContainsKey(block))
                {
                    return false;
                }
                if (!this.banlist[block].SetEquals(other.banlist[block]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Bans every edge that crosses the border of the given set, both outgoing and incoming, so
        /// a walk stays inside the set.
        /// </summary>
        public static EdgeBanlist PermittingOnly(HashSet<BasicBlock> blocks, EdgeBanlist banlist = null)
        {
            EdgeBanlist ban = new EdgeBanlist(banlist);
            foreach (BasicBlock block in blocks)
            {
                foreach (BasicBlock to in block.to)
                {
                    if (!blocks.Contains(to))
                    {
                        ban.WithBan(block, to);
                    }
                }
                foreach (BasicBlock from in block.from)
                {
                    if (!blocks.Contains(from))
                    {
                        ban.WithBan(from, block);
                    }
                }
            }
            return ban;
        }

        /**
		 * Map of <from, { to[0], to[1] .. to[N] }, indicating that from block should not visit any block in list,
		 * thereby creating a "blocked gate" between "from" and the bans.
		 */
        public Dictionary<BasicBlock, HashSet<BasicBlock>> banlist = new Dictionary<BasicBlock, HashSet<BasicBlock>>();

        public EdgeBanlist()
        {
        }

        /// <summary>
        /// A null context means no parent, and the count starts from 0.
        /// </summary>
        public EdgeBanlist(EdgeBanlist context)
        {
            this.parent = context;
            BanCount = parent?.BanCount ?? 0;
        }

        /// <summary>
        /// Returns a fresh empty set when the block has no bans, so adding to the result does not
        /// record a ban.
        /// </summary>
        public HashSet<BasicBlock> BansFor(BasicBlock b)
        {
            if (banlist.ContainsKey(b))
            {
                return banlist[b];
            }
            return new HashSet<BasicBlock>();
        }

        /**
		* Determine whether moving from start -> end is permitted under a specific banlist
		*/

        public bool Permits(BasicBlock start, BasicBlock end)
        {
            // A ban at any level denies the move. The parents are asked only while this level
            // still permits it.
            bool permit = true;
            if (banlist.ContainsKey(start))
            {
                permit = !banlist[start].Contains(end);
            }
            if (permit && parent != null)
            {
                permit = parent.Permits(start, end);
            }
            return permit;
        }

        public void WithBan(BasicBlock start, BasicBlock end)
        {
            if (!banlist.ContainsKey(start))
            {
                banlist[start] = new HashSet<BasicBlock>();
            }
            // Incremented even when the edge was already banned, so the count can exceed the
            // number of distinct bans.
            BanCount++;
            banlist[start].Add(end);
        }


        /// <summary>
        /// Cuts every incoming edge to the block, making it unreachable from its current
        /// predecessors.
        /// </summary>
        public void Ban(BasicBlock block)
        {
            foreach (BasicBlock i in block.from)
            {
                WithBan(i, block);
            }
        }

        public void BanAll(IEnumerable<BasicBlock> blocks)
        {
            foreach (BasicBlock block in blocks)
            {
                foreach (BasicBlock i in block.from)
                {
                    WithBan(i, block);
                }
            }
        }

        /// <summary>
        /// Ignores the parent, so a context with only inherited bans still reports empty.
        /// </summary>
        public bool IsEmpty()
        {
            return banlist.Count == 0;
        }

        public string AsString()
        {
            string str = "";
            foreach (BasicBlock block in banlist.Keys)
            {
                foreach (BasicBlock banned in banlist[block])
                {
                    str += string.Format("\n {0} -/-> {1}", block.m_start, banned.m_start);
                }
            }
            return str;
        }
    }
}
