/*
 * Parses a response body into T with Newtonsoft.Json and the shared ClientApiFormats settings.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using DalnoTro.ClientApiSdk.ApiFormats;
using DalnoTro.ClientApiSdk.Exceptions;
using Newtonsoft.Json;

namespace DalnoTro.ClientApiSdk.Managers
{
    public class DefaultDeserializer<T> : IDeserializer<T>
    {
        public virtual async Task<T> Deserialize(HttpResponseMessage response)
        {
            // The body is read as text first so the raw content can travel with
            // FailedDeserializeException; other exception types propagate unwrapped.
            var responseContent = await response.Content.ReadAsStringAsync();
            try
            {
                return JsonConvert.DeserializeObject<T>(responseContent, ClientApiFormats.JsonSettings);
            }
            catch (Exception ex) when (ex is JsonSerializationException || ex is JsonReaderException)
            {
                throw new FailedDeserializeException(ex.Message, ex, responseContent);
            }
        }
    }
}
