/*
 * Carries no data and serves only as the signal that the first API load of gateways failed.
 */
namespace LorbeRel.Teams.Domain.Gateways
{
    public class InitialGatewaysLoadFailedEvent
    {
    }
}
