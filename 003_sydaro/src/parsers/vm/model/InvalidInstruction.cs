/*
 * Instruction wrapping a single opcode byte; size stays the base default 1.
 */
using sydaro.parsers.vm.model;

namespace sydaro.parsers.vm.model
{
	public class InvalidInstruction: Instruction
	{
		public InvalidInstruction( byte op)
		{
			_opcode = new byte[]{op};
		}

	}
}
