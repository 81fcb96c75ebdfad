namespace sydaro.parsers.vm.model
{
    /// <summary>
    /// Marks a call: control comes back, so the analyzer treats it as falling through. </summary>
    public interface CallOp : ControlFlowOp
    {
    }

}
