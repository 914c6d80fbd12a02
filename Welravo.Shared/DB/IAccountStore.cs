/*
 * Creates, reads and deletes Account records by account id, passing the caller's trace id along.
 */
using System.Threading.Tasks;

namespace Welravo.Shared.DB
{
    public interface IAccountStore
    {
        Task<Account> CreateAccountAsync(Account account, string traceId);

        Task<Account> GetAccountByIdAsync(string accountId, string traceId);

        Task DeleteAccountByIdAsync(string accountId, string traceId);
    }
}
