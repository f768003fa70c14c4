/*
 * Asynchronously turns an HTTP response message into a value of type T.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace DalnoTro.ClientApiSdk.Managers
{
    public interface IDeserializer<T>
    {
        Task<T> Deserialize(HttpResponseMessage response);
    }
}
