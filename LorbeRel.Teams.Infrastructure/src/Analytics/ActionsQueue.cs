using DalnoTro.Utils;
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace LorbeRel.Teams.Infrastructure.Analytics
{
	/// <summary>
	/// Provides thread-safe async in-order execution.
	/// </summary>
	public sealed partial class ActionsQueue
	{
		private readonly Func<Exception, bool> _exceptionsFilter;
		private readonly ConcurrentQueue<Func<Task>> _actionQueue = new ConcurrentQueue<Func<Task>>();
		private readonly AsyncLock _lock = new AsyncLock();

		public ActionsQueue(Func<Exception, bool> exceptionsFilter)
		{
			_exceptionsFilter = exceptionsFilter;
		}

		/// <summary>
		/// Queues the action, then drains the queue unless another caller is already draining it.
		/// </summary>
		public async Task Enqueue(Func<Task> action)
		{
			_actionQueue.Enqueue(action);
			await ProcessAll();
		}

		public async Task Flush()
		{
			// Waits for any drain in progress and then runs everything still queued, so the queue
			// is empty on return.
			using (await _lock.LockAsync())
			{
				while (_actionQueue.TryDequeue(out var action))
				{
					await ProcessOne(action);
				}
			}
		}

		private async Task ProcessAll()
		{
			var drained = false;
			await _lock.DoIfNotLocked(async () =>
			{
				drained = true;
				while (_actionQueue.TryDequeue(out var action))
				{
					await ProcessOne(action);
				}
			});

			// An action queued while this drain was ending found the lock held and was left; the
			// drainer takes it after releasing the lock.
			if (drained && !_actionQueue.IsEmpty)
			{
				await ProcessAll();
			}
		}
	}
}
