/*
 * Wraps data with an optional expiry time. Data starts as a new T rather than null.
 */
using System;

namespace LorbeRel.Teams.Domain.Api.Models
{
    public class Expiring<T> where T : new()
    {
        public DateTime? ExpiresAt { get; set; }

        public T Data { get; set; } = new T();
    }
}
