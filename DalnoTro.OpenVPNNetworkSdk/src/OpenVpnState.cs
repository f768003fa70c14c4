namespace DalnoTro.OpenVPNNetworkSdk
{
    /// <summary>
    /// Class holding openvpn state information.
    /// </summary>
    public class OpenVpnState
    {
        /// <summary>
        /// Constructs state class.
        /// </summary>
        /// <param name="state">connection state.</param>
        /// <param name="internalStateName">internal name for the state.</param>
        public OpenVpnState(State state, string internalStateName = null)
        {
            // The internal name is optional. States made inside this library, such as the
            // architecture failure path, leave it null.
            ConnectionState = state;
            InternalStateName = internalStateName;
        }

        /// <summary>
        /// Public generic connection state.
        /// </summary>
        public State ConnectionState { get; }

        /// <summary>
        /// Internal openvpn process' state.
        /// Read more at https://openvpn.net/vpn-server-resources/management-interface/#connection-state
        /// </summary>
        public string InternalStateName { get; }

        /// <summary>
        /// Public generic connection state enumeration.
        /// </summary>
        public enum State
        {
            /// <summary>
            /// State representing connection has not started or has been ended.
            /// </summary>
            Disconnected,
            /// <summary>
            /// State representing connection has started, but not yet established (client may has been not yet authenticated).
            /// </summary>
            Connecting,
            /// <summary>
            /// State representing connection has been successfully established (client has been authenticated if applicable).
            /// </summary>
            Connected
        }
    }
}
