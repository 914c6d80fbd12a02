/*
 * Lists the states a work item passes through, from submission to its outcome.
 */
namespace Welravo.Shared.Models
{
    public enum WorkItemState
    {
        Submitted,
        Paused,
        Running,
        Succeeded,
        Failed,
        Expired
    }
}
