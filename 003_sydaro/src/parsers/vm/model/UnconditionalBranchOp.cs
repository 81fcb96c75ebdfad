namespace sydaro.parsers.vm.model
{
    /// <summary>
    /// Marks a branch that is always taken, so its block has no fall-through. </summary>
    public interface UnconditionalBranchOp : BranchOp
    {
    }

}
