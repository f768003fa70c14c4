/*
 * The current user's id, username, and creation and update times.
 */
using System;

namespace DalnoTro.ClientApiSdk.Models
{
    public class User
    {
        public int? Id { get; set; }

        public string Username { get; set; }

        public DateTime? CreatedAt { get; set; }

        public DateTime? UpdatedAt { get; set; }
    }
}
