using System.Net.Http;
using System.Threading.Tasks;
using DalnoTro.ClientApiSdk.Managers;
using LorbeRel.Teams.Domain.Log;

namespace LorbeRel.Teams.Infrastructure.Api.Deserializers
{
	/// <summary>
	/// The SDK's JSON deserializer whose failure surfaces as the domain's
	/// FailedDeserializeException, with the raw body kept.
	/// </summary>
	public class DefaultExceptionMapDeserializer<T> : DefaultDeserializer<T>
	{
		private readonly ILog _log;

		public DefaultExceptionMapDeserializer(ILog log)
		{
			_log = log;
		}

		public override async Task<T> Deserialize(HttpResponseMessage response)
		{
			try
			{
				return await base.Deserialize(response);
			}
			catch (DalnoTro.ClientApiSdk.Exceptions.FailedDeserializeException e)
			{
				throw new Domain.Exceptions.FailedDeserializeException(e.Message, e.ResponseBody, e, _log.Warn);
			}
		}
	}
}
