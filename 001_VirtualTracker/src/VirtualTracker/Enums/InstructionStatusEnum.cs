namespace VirtualTracker.Enums
{
    /// <summary>
    /// Status of an instruction; travels in JSON and in the status PUT path as its name.
    /// </summary>
    public enum InstructionStatusEnum
    {
        Open,
        Complete
    }
}
