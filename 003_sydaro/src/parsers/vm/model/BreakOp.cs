namespace sydaro.parsers.vm.model
{
    /// <summary>
    /// Marks an instruction after which execution does not fall through, such as a return. </summary>
    public interface BreakOp : ControlFlowOp
    {
    }

}
