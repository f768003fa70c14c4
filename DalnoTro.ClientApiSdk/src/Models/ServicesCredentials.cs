/*
 * Credentials for the user's services, a username and password, with a record id and timestamps.
 */
using System;

namespace DalnoTro.ClientApiSdk.Models
{
    public class ServicesCredentials
    {
        public int? Id { get; set; }

        public DateTime? CreatedAt { get; set; }

        public DateTime? UpdatedAt { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }
    }
}
