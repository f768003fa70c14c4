/*
 * Creates a SafeChannel of a reference type for an endpoint, with an optional callback object.
 */
namespace LorbeRel.Teams.Infrastructure.ServiceChannel
{
    public interface IInprocChannelFactory
    {
        SafeChannel<T> Create<T>(string endpoint, object callback) where T : class;
        SafeChannel<T> Create<T>(string endpoint) where T : class;
    }
}
