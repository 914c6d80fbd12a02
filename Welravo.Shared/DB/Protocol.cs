/*
 * The lowercase names let ToString give the url scheme as it is, and the leader copies that scheme
 * into each queued request.
 */
namespace Welravo.Shared.DB
{
    public enum Protocol
    {
        http,
        https
    }
}
