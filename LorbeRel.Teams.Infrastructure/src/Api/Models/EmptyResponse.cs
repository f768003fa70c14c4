namespace LorbeRel.Teams.Infrastructure.Api.Models
{
    /// <summary>
    /// The result of calls whose response body carries nothing the client reads.
    /// </summary>
    public class EmptyResponse
    {
    }
}
