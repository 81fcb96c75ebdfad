/*
 * Base instruction: opcode defaults to empty and size to 1; location is a public field.
 */
namespace sydaro.parsers.vm.model
{
	public abstract class Instruction
	{
		protected byte[] _opcode = { };

		protected ushort _size = 1;

		public byte[] opcode
		{
			get { return _opcode; }
		}

		public ushort location;

		public ushort size
		{
			get { return _size; }
		}

	}
}
