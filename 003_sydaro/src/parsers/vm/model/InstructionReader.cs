using sydaro.util;

namespace sydaro.parsers.vm.model
{
    /// <summary>
    /// Reads one whole instruction of type T from the reader, advancing it past the bytes of that
    /// instruction.
    /// </summary>
    public interface InstructionReader<T> where T : Instruction
    {
        /// <summary>
        /// Read the next instruction </summary>
        T ReadInstruction(BinaryReader_EE source);
    }

}
