/*
 * A service record: numeric and parent identifiers, name, string identifier and timestamps, all
 * nullable.
 */
using System;

namespace DalnoTro.ClientApiSdk.Models
{
    public class Service
    {
        public int? Id { get; set; }

        public int? ParentId { get; set; }

        public string Name { get; set; }

        public string Identifier { get; set; }

        public DateTime? CreatedAt { get; set; }

        public DateTime? UpdatedAt { get; set; }
    }
}
