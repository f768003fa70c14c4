/*
 * Base WCF contract for registering a client callback; it is two-way, so callers can await its
 * completion.
 */
using System.ServiceModel;
using System.Threading.Tasks;

namespace LorbeRel.Teams.ServiceContracts
{
    [ServiceContract]
    public interface IServiceWithCallback
    {
        [OperationContract(IsOneWay = false)]
        Task RegisterCallback();
    }
}
