/*
 * Defines IKEv2 error kinds and a connection state that pairs a coarse three-value state with a
 * finer name.
 */
using DalnoTro.Utils;

namespace DalnoTro.IkeV2NetworkSdk
{
    public enum IkeV2ErrorType
    {
        Other,
        AuthenticationError,
        CertificateMissingInSystem
    }

    public class IkeV2State
    {
        public IkeV2State(State connectionState, string internalStateName = null)
        {
            ConnectionState = connectionState;
            // Without a name, the enum text is used, so new IkeV2State(State.Connecting) gets
            // InternalStateName "Connecting".
            InternalStateName = internalStateName ?? connectionState.ToString();
        }

        public State ConnectionState { get; }

        public string InternalStateName { get; }

        public enum State
        {
            Disconnected,
            Connecting,
            Connected
        }
    }
}
