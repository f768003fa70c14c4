/*
 * Sends a device's connection details to the remote API as a form-encoded POST. The constructor
 * passes configuration, token storage, token refresh, exception mapping and custom handlers to the
 * inherited SDK manager. The one method builds the request and hands it to the inherited Send.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.ClientApiSdk;
using DalnoTro.ClientApiSdk.Extensions.Authentication;
using DalnoTro.ClientApiSdk.Extensions.Custom;
using DalnoTro.ClientApiSdk.Extensions.Exceptions;
using DalnoTro.ClientApiSdk.Extensions.TokensStorage;
using DalnoTro.ClientApiSdk.Managers;
using LorbeRel.Teams.Domain.Api;
using LorbeRel.Teams.Domain.Api.Models;
using LorbeRel.Teams.Infrastructure.Api.Models;

namespace LorbeRel.Teams.Infrastructure.Api
{
    public class B2BConnectionsApi : ManagerBase<TokensWith2Fa>, IB2BConnectionsApi
    {
        /// <summary>
        /// The base address comes from configuration.BaseApiUrl, and the Uri constructor throws if
        /// that string is null or not a valid absolute URI, so a bad setting fails when this object
        /// is built rather than on the first send.
        /// </summary>
        public B2BConnectionsApi(Configuration configuration,
            ITokensStorageExtension<TokensWith2Fa> tokensStorageExtension,
            TokensRefreshExtension<TokensWith2Fa> tokensRefreshExtension,
            ExceptionMapExtension? exceptionMapExtension = null,
            ICustomHandlersFactory? customHandlersFactory = null)
            : base(configuration, new Uri(configuration.BaseApiUrl), tokensStorageExtension, tokensRefreshExtension, exceptionMapExtension, customHandlersFactory)
        {
        }

        /// <summary>
        /// IP addresses are sent in their ToString form and the protocol in its
        /// ToConnectionsInfoString form, while the device name and identifier are sent unchanged.
        /// </summary>
        public async Task SendConnectionInfo(ConnectionInfo connectionInfo, CancellationToken cancellation = default)
        {
            // EmptyResponse is used because the caller takes no data from the reply, and the
            // cancellation token is passed on so the caller can abort the request.
            await Send<EmptyResponse>(new HttpRequestMessage(HttpMethod.Post, "/v1/connections")
            {
                Content = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    {"server_ip", connectionInfo.ServerIp.ToString()},
                    {"private_ip", connectionInfo.PrivateIp.ToString()},
                    {"protocol", connectionInfo.Protocol.ToConnectionsInfoString()},
                    {"device_name", connectionInfo.DeviceName},
                    {"device_identifier", connectionInfo.DeviceIdentifier},
                })
            }, cancellationToken: cancellation);
        }
    }
}
