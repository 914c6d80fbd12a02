/*
 * Request to queue a named work item with time limits and typed input; validating the request also
 * validates the input.
 */
using Seven.Common.Models.Services;

namespace Welravo.Shared.Contracts
{
    public class WorkItemRequest<TInput> : Validatable where TInput : Validatable
    {
        public string Name { get; set; }
        public string ParentId { get; set; }
        public int MaxLockDurationInSeconds { get; set; }
        public int MaxExecutionDurationInSeconds { get; set; }
        public TInput InputDetails { get; set; }

        public override void Validate()
        {
            CheckString(this.Name, "name");
            // InputDetails must be non-null here, because its Validate is called directly.
            this.InputDetails.Validate();
        }
    }
}
