/*
 * StatelessAPI is the only member, so it is also the default (0) of an unset field.
 */
namespace Welravo.Shared.DB
{
    public enum ApplicationType
    {
        StatelessAPI
    }
}
