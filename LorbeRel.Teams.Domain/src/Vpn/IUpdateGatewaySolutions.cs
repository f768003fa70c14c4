/*
 * Single query that attempts a move when the current gateway has disappeared, returning a bool.
 */
namespace LorbeRel.Teams.Domain.Vpn
{
    public interface IUpdateGatewaySolutions
    {
        bool TryMoveIfCurrentDisappeared();
    }
}
