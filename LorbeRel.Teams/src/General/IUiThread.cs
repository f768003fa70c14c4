/*
 * Contract for handing work to a WPF dispatcher; both methods return DispatcherOperation handles
 * that can be awaited or tracked.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace LorbeRel.Teams.General
{
    public interface IUiThread
    {
        DispatcherOperation<Task> Invoke(Func<Task> func);
        DispatcherOperation ScheduleInEventQueue(Action action);
    }
}
