namespace Core.EvoScript
{
    /// <summary>
    /// Kind of the instruction run by the "do" part of an If instruction.
    /// </summary>
    public enum InstructionType
    {
        /// <summary>
        /// INVOCATION is 0, the value an unset field holds.
        /// </summary>
        INVOCATION,
        ACTION
    }
}
