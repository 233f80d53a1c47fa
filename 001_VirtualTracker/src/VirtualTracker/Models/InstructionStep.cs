/*
 * A task instruction that also carries the time of its last update.
 */
using System;

namespace VirtualTracker.Models
{
    public class InstructionStep : TaskInstruction
    {
        public DateTimeOffset UpdateTime { get; set; }
    }
}
