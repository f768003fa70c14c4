/*
 * Contract with a write-only Log property through which a caller passes in an ILog.
 */
using LorbeRel.Teams.Domain.Log;

namespace LorbeRel.Teams.General.Screens
{
    public interface ILoggingView
    {
        ILog Log { set; }
    }
}
