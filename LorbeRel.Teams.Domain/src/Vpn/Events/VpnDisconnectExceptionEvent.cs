/*
 * Wraps the domain exception raised while disconnecting; a null exception throws
 * ArgumentNullException.
 */
using System;
using LorbeRel.Teams.Domain.Exceptions;

namespace LorbeRel.Teams.Domain.Vpn.Events {
	public class VpnDisconnectExceptionEvent {
		public VpnDisconnectExceptionEvent(DomainException exception) {
			Exception = exception ?? throw new ArgumentNullException(nameof(exception));
		}

		public DomainException Exception { get; }
	}
}
