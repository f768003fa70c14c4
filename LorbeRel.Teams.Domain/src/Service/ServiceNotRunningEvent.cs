/*
 * Marker event with no data, signalling that the service isn't running.
 */
namespace LorbeRel.Teams.Domain.Service
{
    public class ServiceNotRunningEvent
    {
        public ServiceNotRunningEvent()
        {
        }
    }
}
