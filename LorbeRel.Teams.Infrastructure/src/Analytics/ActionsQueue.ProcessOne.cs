using System;
using System.Threading.Tasks;

namespace LorbeRel.Teams.Infrastructure.Analytics
{
	public sealed partial class ActionsQueue
	{
		/// <summary>
		/// Runs one queued action. An exception the filter accepts is swallowed, so the actions
		/// queued behind it still run; any other ends the drain and reaches the caller.
		/// </summary>
		private async Task ProcessOne(Func<Task> action)
		{
			try
			{
				await action();
			}
			catch (Exception e) when (_exceptionsFilter(e))
			{
			}
		}
	}
}
