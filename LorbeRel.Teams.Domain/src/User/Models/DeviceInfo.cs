using System;

namespace LorbeRel.Teams.Domain.User.Models
{
    /// <summary>
    /// Holds the device's GUID id.
    /// </summary>
    public class DeviceInfo
    {
        public Guid DeviceId { get; set; }
    }
}
