using sydaro.decompilers.common.expressions;
using sydaro.decompilers.common.statements;
using sydaro.parsers.vm.model;
using System.Collections.Generic;

namespace sydaro.decompilers.common
{
      /// <summary>
      /// Accepts one instruction at a time and builds statements that can be returned as a Block,
      /// an AST, source text or JSON.
      /// </summary>
      public interface InstructionDecompiler<T> where T : Instruction
      {
       
        Block ToBlock();

        void FeedInstruction(T instr);

        void AddStatement(Statement statement);
        /// <summary>
        /// method to merge two existing decompilers. </summary>
        /// <param name="decomp"> decompiler to merge </param>
        void MergeWith(InstructionDecompiler<T> decomp);

        /// <summary>
        /// Removes the last line inserted into the Decompiler. This function
        /// is called when a line is added accidentally and needs to be deleted.
        /// This was created because there is not support for removing a line in
        /// the underlying cfg library. This function should be called right after
        /// the line should have been removed.
        /// </summary>
        void RemoveLast();

        void AddInfiniteLoop(Block block);

        List<Statement> AsAST();

        string AsSource();

        string AsJson();

        /// <summary>
        /// return the stack height of the decompiler. </summary>
        int StackHeight();

        /// <summary>
        /// returns whether the decompiler is live. </summary>
        bool IsLive();

        /// <summary>
        /// mark this decompiler as dead and blocking up the emulation process. </summary>
        void MarkDead();

        bool EndsWithThrow();
         /// <summary>
         /// This is declared as a plain method, without IDisposable, so a using block will not call
         /// it.
         /// </summary>
         void Dispose();

        void IncNameCount();

        /// <summary>
        /// Used in the emulator class right before conditionals are walked for decompiling.
        /// This is to prevent instructions after the conditional from 'poisoning' that output.
        /// </summary>
        InstructionDecompiler<T> Subscope();
    }

}
