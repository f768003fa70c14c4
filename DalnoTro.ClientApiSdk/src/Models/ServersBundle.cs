/*
 * One server bundle. Technologies and Bundles start as empty lists, so they stay non-null when the
 * JSON omits them, and Bundles nests child bundles recursively.
 */
using System;
using System.Collections.Generic;

namespace DalnoTro.ClientApiSdk.Models
{
    public class ServersBundle
    {
        public int? Id { get; set; }

        public string Identifier { get; set; }

        public DateTime? CreatedAt { get; set; }

        public DateTime? UpdatedAt { get; set; }

        public string Name { get; set; }

        public string Type { get; set; }

        public int? ParentId { get; set; }

        public IList<Technology> Technologies { get; set; } = new List<Technology>();

        public IList<ServersBundle> Bundles { get; set; } = new List<ServersBundle>();
    }
}
