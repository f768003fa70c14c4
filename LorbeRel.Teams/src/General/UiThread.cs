/*
 * Runs work on the current WPF application's dispatcher, either awaitable through InvokeAsync or
 * queued through BeginInvoke. When there is no application or dispatcher it returns null.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace LorbeRel.Teams.General
{
    internal class UiThread : IUiThread
    {
        public DispatcherOperation<Task> Invoke(Func<Task> func)
        {
            return Application.Current?.Dispatcher?.InvokeAsync(func);
        }

        public DispatcherOperation ScheduleInEventQueue(Action action)
        {
            return Application.Current?.Dispatcher?.BeginInvoke(action);
        }
    }
} 
