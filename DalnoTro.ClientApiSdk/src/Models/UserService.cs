/*
 * Links a user to a Service with an expiry time, an IgnoreExpiresAt flag and timestamps.
 */
using System;

namespace DalnoTro.ClientApiSdk.Models
{
    public class UserService
    {
        public int? Id { get; set; }

        public int? UserId { get; set; }

        public DateTime? ExpiresAt { get; set; }

        public bool? IgnoreExpiresAt { get; set; }

        public DateTime? CreatedAt { get; set; }

        public DateTime? UpdatedAt { get; set; }

        public Service Service { get; set; }
    }
}
