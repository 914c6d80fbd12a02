/*
 * Result a worker reports for a work item: a success flag, a reason and a typed output. Validation
 * checks only the reason, never IsSuccess or Output.
 */
using Seven.Common.Models.Services;

namespace Welravo.Shared.Contracts
{
    public class WorkItemCompletionRequest<TOutput> : Validatable
    {
        public string Reason { get; set; }
        public bool IsSuccess { get; set; }
        public TOutput Output { get; set; }

        public override void Validate()
        {
            CheckString(this.Reason, "reason");
        }
    }
}
