/*
 * Account operations above IAccountStore. Creation takes the request contract rather than an
 * Account, and the leader builds this over the store picked by the Store setting.
 */
using System.Threading.Tasks;
using Welravo.Shared.Contracts;
using Welravo.Shared.DB;

namespace Welravo.Shared.Logic
{
    public interface IAccountManager
    {
        Task<Account> CreateAccountAsync(CreateAccountRequest accountCreationRequest, string traceId);

        Task DeleteAccountByIdAsync(string accountId, string traceId);

        Task<Account> GetAccountByIdAsync(string accountId, string traceId);
    }
}
