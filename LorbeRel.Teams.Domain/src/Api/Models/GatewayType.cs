/*
 * Explicit values: Shared is 0, which is the enum default, and Private is 1.
 */
namespace LorbeRel.Teams.Domain.Api.Models
{
    public enum GatewayType
    {
        Shared = 0,
        Private = 1
    }
}
