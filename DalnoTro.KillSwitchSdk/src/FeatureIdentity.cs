/*
 * Bundles a GUID, name and description that KillSwitchManager hands to native firewall
 * initialization.
 */
using System;

namespace DalnoTro.KillSwitchSdk
{
    public class FeatureIdentity
    {
        /// <summary>
        /// A field rather than a property, so the manager can pass it by ref to the native
        /// Initialize call.
        /// </summary>
        public Guid Guid;
        public string Name { get; }
        public string Description { get; }

        public FeatureIdentity(Guid guid, string name, string description)
        {
            Guid = guid;
            Name = name;
            Description = description;
        }
    }
}
