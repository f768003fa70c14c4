/*
 * Names a service by its identifier and gives an optional expiry time.
 */
using System;

namespace LorbeRel.Teams.Domain.Api.Models
{
    public class UserService
    {
        public DateTime? ExpiresAt { get; set; }

        public string ServiceIdentifier { get; set; }
    }
}
