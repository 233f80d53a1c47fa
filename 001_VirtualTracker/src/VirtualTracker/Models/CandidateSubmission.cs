/*
 * One shared instance, reached through Current, holds screening responses in a list that starts
 * empty.
 */
using System.Collections.Generic;

namespace VirtualTracker.Models
{
    public class CandidateSubmission
    {
        public static CandidateSubmission Current { get; } = new CandidateSubmission();

        public List<ScreeningInstructionResponse> ScreeningInstructions { get; set; } = new List<ScreeningInstructionResponse>();
    }
}
