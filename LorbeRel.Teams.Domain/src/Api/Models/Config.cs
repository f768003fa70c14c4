/*
 * Carries a single client identifier string as configuration data.
 */
namespace LorbeRel.Teams.Domain.Api.Models
{
    public class Config
    {
        public string ClientId { get; set; }
    }
}
