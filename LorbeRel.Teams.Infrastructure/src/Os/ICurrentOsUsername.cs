/*
 * Exposes a read-only Username string.
 */
namespace LorbeRel.Teams.Infrastructure.Os
{
    public interface ICurrentOsUsername
    {
        string Username { get; }
    }
}
