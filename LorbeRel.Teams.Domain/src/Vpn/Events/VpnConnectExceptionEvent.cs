/*
 * Pairs the gateway a connect attempt used with the domain exception it raised; a null for either
 * argument throws ArgumentNullException.
 */
using System;
using LorbeRel.Teams.Domain.Api.Models;
using LorbeRel.Teams.Domain.Exceptions;

namespace LorbeRel.Teams.Domain.Vpn.Events {
	public class VpnConnectExceptionEvent {
		public VpnConnectExceptionEvent(Gateway gateway, DomainException exception) {
			Gateway = gateway ?? throw new ArgumentNullException(nameof(gateway));
			Exception = exception ?? throw new ArgumentNullException(nameof(exception));
		}

		public Gateway Gateway { get; }
		public DomainException Exception { get; }
	}
}
