using sydaro.parsers.vm.model;

namespace sydaro.parsers.vm.model
{
    /// <summary>
    /// Represents an instruction that jumps execution to a different instruction. </summary>
    public interface BranchOp : ControlFlowOp
    {
        /// <summary>
        /// Where execution jumps to; this is settable so the target can be updated after the
        /// instruction is read.
        /// </summary>
        int target { get; set; }

    }

}
