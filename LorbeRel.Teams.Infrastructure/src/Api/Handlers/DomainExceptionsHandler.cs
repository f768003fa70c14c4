/*
 * Wraps each request passed to the inner handlers. When an SDK ClientApiException comes out, it
 * throws the matching domain exception in its place. Map chooses the domain type with a type
 * switch in which the first matching case wins. Each remote exception it builds gets the status
 * code, the error fields, an empty additional-info dictionary and the log's Warn method.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.ClientApiSdk.Exceptions;
using DalnoTro.ClientApiSdk.Exceptions.Parsed;
using LorbeRel.Teams.Domain.Exceptions;
using LorbeRel.Teams.Domain.Exceptions.RemoteError;
using LorbeRel.Teams.Domain.Log;
using InternalServerException = DalnoTro.ClientApiSdk.Exceptions.InternalServerException;
using NetworkException = DalnoTro.ClientApiSdk.Exceptions.NetworkException;
using UnauthorizedException = DalnoTro.ClientApiSdk.Exceptions.Parsed.UnauthorizedException;
using InvalidRenewTokenException = DalnoTro.ClientApiSdk.Exceptions.Parsed.InvalidRenewTokenException;
using FailedDeserializeException = DalnoTro.ClientApiSdk.Exceptions.FailedDeserializeException;

namespace LorbeRel.Teams.Infrastructure.Api.Handlers
{
    /// <summary>
    /// Turns the SDK's exceptions that leave the client into the domain's, which is what the
    /// domain catches. Domain exceptions from the error mapping pass through unchanged.
    /// </summary>
    internal class DomainExceptionsHandler : DelegatingHandler
    {
        private readonly ILog _log;

        public DomainExceptionsHandler(ILog log)
        {
            _log = log;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            try
            {
                return await base.SendAsync(request, cancellationToken);
            }
            catch (ClientApiException e)
            {
                // A new exception is thrown here, so its stack trace starts in this handler; most
                // of the constructors also receive the SDK exception.
                throw Map(e);
            }
        }

        private Exception Map(ClientApiException e)
        {
            // SDK exceptions are mapped with no additional info, and a fresh empty dictionary is
            // made on each call.
            var noInfo = new Dictionary<string, string>();
            // Cases are tried from top to bottom. Where one SDK type derives from another, the
            // more specific case must come first, or the general one would take it.
            switch (e)
            {
                case NetworkException _:
                    return new Domain.Exceptions.NetworkException(e, _log.Warn);
                case FailedDeserializeException f:
                    return new Domain.Exceptions.FailedDeserializeException(e, f.ResponseBody, _log.Warn);
                case UnauthorizedException u:
                    return new Domain.Exceptions.RemoteError.UnauthorizedException(u, (int) u.HttpStatusCode, u.ParsedError.Code, u.ParsedError.Message, noInfo, _log.Warn);
                case InvalidRenewTokenException r:
                    return new Domain.Exceptions.RemoteError.InvalidRenewTokenException(r, (int) r.HttpStatusCode, r.ParsedError.Code, r.ParsedError.Message, noInfo, _log.Warn);
                case ParsedInternalServerException p:
                    return new InternalServerRemoteException(p, (int) p.HttpStatusCode, p.ParsedError.Code, p.ParsedError.Message, noInfo, _log.Warn);
                case ParsedServerException p:
                    return new DefaultRemoteException(p, (int) p.HttpStatusCode, p.ParsedError.Code, p.ParsedError.Message, noInfo, _log.Warn);
                // A failed response without a readable error: a server fault from 500 on.
                case InternalServerException i when (int) i.HttpStatusCode >= 500:
                    return new Domain.Exceptions.InternalServerException(i, (int) i.HttpStatusCode, i.HttpResponseBody, noInfo, _log.Warn);
                // Statuses below 500 without a readable error, for example a 404 with an HTML
                // body, fail the guard above and become UnparsedRemoteException with the SDK's
                // message.
                case InternalServerException i:
                    return new UnparsedRemoteException(i.Message, i, (int) i.HttpStatusCode, i.HttpResponseBody, noInfo, _log.Warn);
                // An SDK exception of any other type is still wrapped, so callers above this
                // handler get a domain exception.
                default:
                    return new UnexpectedApiExceptionTypeException(e, _log.Warn);
            }
        }
    }
}
