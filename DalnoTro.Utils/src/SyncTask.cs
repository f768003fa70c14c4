using System;
using System.Threading.Tasks;

namespace DalnoTro.Utils
{
    public static class SyncTask
    {
        /// <summary>
        /// Runs the action on the calling thread and gives its outcome as a finished task.
        /// </summary>
        public static Task Run(Action action)
        {
            try
            {
                action();
                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                return Task.FromException(e);
            }
        }
    }
}
