namespace DalnoTro.OpenVPNNetworkSdk.Advanced
{
    /// <summary>
    /// The service's composition root imports this namespace; none of the SDK's types in this
    /// tree belongs to it, so this declaration is all that keeps the namespace present.
    /// </summary>
    internal static class NamespaceDoc
    {
    }
}
