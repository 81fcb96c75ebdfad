namespace sydaro.parsers.vm.model
{
    /// <summary>
    /// Marks an instruction that can change where execution goes next. </summary>
    public interface ControlFlowOp
    {
    }

}
