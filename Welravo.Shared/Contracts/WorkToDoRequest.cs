/*
 * Asks for up to a given number of work items; Validate accepts every value.
 */
using Seven.Common.Models.Services;

namespace Welravo.Shared.Contracts
{
    public class WorkToDoRequest : Validatable
    {
        public int MaxNumberOfWorkItems { get; set; }

        public override void Validate()
        {
        }
    }
}
