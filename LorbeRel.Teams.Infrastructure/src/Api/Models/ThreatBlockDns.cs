namespace LorbeRel.Teams.Infrastructure.Api.Models
{
    /// <summary>
    /// The threat-blocking DNS servers as the API sends them; either address may be missing.
    /// </summary>
    public class ThreatBlockDns
    {
        public string PrimaryDns { get; set; }

        public string SecondaryDns { get; set; }
    }
}
