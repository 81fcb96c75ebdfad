using System.Collections.Generic;

namespace sydaro.parsers.vm.model
{
    /// <summary>
    /// Represents an instruction that moves execution to different instructions. </summary>
    public interface SwitchOp : ControlFlowOp
    {
        /// <summary>
        /// Instructions that this instruction can jump to are defined with
        /// both the default and the branch offsets.

        /// Jump target is relative to start of this instruction. </summary>
        List<int> branchOffsets { get; }
        /// <summary>
        /// Used when no case in branchOffsets matches, and relative to the start of this
        /// instruction in the same way.
        /// </summary>
        int defaultBranch { get; }

    }

}
