using System.Net.Http;
using System.Threading.Tasks;
using DalnoTro.ClientApiSdk.Managers;
using LorbeRel.Teams.Domain.Api.Models;
using LorbeRel.Teams.Domain.Log;

namespace LorbeRel.Teams.Infrastructure.Api.Deserializers
{
	/// <summary>
	/// Reads the body as the data and the response's Expires header as its expiry; without the
	/// header ExpiresAt stays null.
	/// </summary>
	public class ExpiringDataDeserializer<T> : IDeserializer<Expiring<T>> where T : new()
	{
		private readonly IDeserializer<T> _dataDeserializer;

		public ExpiringDataDeserializer(ILog log)
		{
			_dataDeserializer = new DefaultExceptionMapDeserializer<T>(log);
		}

		public async Task<Expiring<T>> Deserialize(HttpResponseMessage response)
		{
			var result = new Expiring<T>
			{
				ExpiresAt = response.Content?.Headers.Expires?.UtcDateTime
			};

			// A null body keeps the empty data Expiring starts with.
			var data = await _dataDeserializer.Deserialize(response);
			if (data != null)
				result.Data = data;

			return result;
		}
	}
}
