/*
 * Wraps a gateway map keyed by integer id and returns lookups as an Option instead of throwing or
 * returning null.
 */
using System;
using System.Collections.Generic;
using DalnoTro.Utils;
using LorbeRel.Teams.Domain.Api.Models;

namespace LorbeRel.Teams.Domain.Gateways
{
    public class GatewaysDictionary
    {
        private readonly Dictionary<int, Gateway> _dictionary = new Dictionary<int, Gateway>();

        public GatewaysDictionary()
        {
        }

        public GatewaysDictionary(Dictionary<int, Gateway> dictionary)
        {
            _dictionary = dictionary ?? throw new ArgumentNullException(nameof(dictionary));
        }

        public bool IsEmpty => _dictionary.Count <= 0;

        public Option<Gateway> GetById(int? id)
        {
            // A null id and an unknown id both give None, and a found gateway converts implicitly
            // to an Option.
            if (!id.HasValue || !_dictionary.TryGetValue(id.Value, out var result))
                return Option<Gateway>.None;

            return result;
        }
    }
}
