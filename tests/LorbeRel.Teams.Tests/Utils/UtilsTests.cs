/*
 * Unit tests for DalnoTro.Utils. They cover Option's null and equality rules, Retry's attempt
 * counting, error filter and fallback, TaskQueue's ordering and cancellation, AsyncLock's
 * exclusion and skip-when-held, and Tasks.WhenAllSuccessful cancelling the other tasks on the
 * first failure. Timing comes from short delays, Task.Yield and a TaskCompletionSource, not from
 * sleeping threads.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.Utils;
using Xunit;

namespace LorbeRel.Teams.Tests.Utils
{
    public class OptionTests
    {
        [Fact]
        public void DefaultAndNullAreNone_ValuesCompareByContent()
        {
            // The implicit conversion turns a null string into None, the same as
            // default(Option<string>).
            Option<string> fromNull = (string)null;
            Assert.False(default(Option<string>).HasValue);
            Assert.False(fromNull.HasValue);
            Assert.Null((string)Option<string>.None);
            Assert.Equal("fallback", Option<string>.None.IfNull("fallback"));
            // Reading Value on None throws instead of returning null. The cast above and IfNull
            // are the ways to read it without a value.
            Assert.Throws<InvalidOperationException>(() => Option<string>.None.Value);

            Option<string> some = "a";
            Assert.True(some.HasValue);
            Assert.Equal("a", (string)some);
            Assert.Equal(Option<string>.Some("a"), some);
            // Two Somes holding "a" are equal and give the same hash code, so an Option works as a
            // dictionary key by its content.
            Assert.Equal(Option<string>.Some("a").GetHashCode(), some.GetHashCode());
            Assert.NotEqual(Option<string>.None, some);
        }
    }

    public class RetryTests
    {
        [Fact]
        public void RetriesUpToTheNumberOfAttemptsThenThrowsTheLastError()
        {
            var attempts = 0;
            var errors = 0;
            var finalErrors = 0;
            // With 3 retries, attempts 1, 2 and 3 each throw. OnError runs for all three and
            // OnFinalError runs once.
            var retry = new Retry().SetNumOfRetries(3).OnError(() => errors++).OnFinalError(() => finalErrors++);

            // Wrapping the lambda in new Action picks the overload for a void call. The thrown
            // message "3" shows that the last attempt's exception is the one rethrown.
            var thrown = Assert.Throws<TimeoutException>(() => retry.ThrowIfAllFail(new Action(() => throw new TimeoutException((++attempts).ToString()))));

            Assert.Equal("3", thrown.Message);
            Assert.Equal(3, errors);
            Assert.Equal(1, finalErrors);
        }

        [Fact]
        public async Task AnErrorThatRetryOnRefusesIsThrownAtOnce_EvenWhenFallingBack()
        {
            var attempts = 0;
            var retry = new Retry().SetNumOfRetries(5).RetryOn(e => e is TimeoutException);

            // ArgumentException fails the RetryOn filter, so it is thrown after one attempt. The
            // fallback value 7 is never returned.
            await Assert.ThrowsAsync<ArgumentException>(() => retry.FallbackIfAllFail<int>(async () =>
            {
                attempts++;
                await Task.Yield();
                throw new ArgumentException();
            }, 7));
            Assert.Equal(1, attempts);
        }

        [Fact]
        public async Task FallbackGivesTheFirstSuccessOrTheFallback()
        {
            var attempts = 0;
            var retry = new Retry().SetNumOfRetries(3).RetryOn(e => e is TimeoutException);

            // Attempt 1 throws because 1 < 2, and attempt 2 returns 2. In the second call all
            // three attempts throw a TimeoutException, so the fallback -1 is returned.
            Assert.Equal(2, retry.FallbackIfAllFail(() => ++attempts < 2 ? throw new TimeoutException() : attempts, -1));
            Assert.Equal(-1, await retry.FallbackIfAllFail<int>(async () => { await Task.Yield(); throw new TimeoutException(); }, -1));
        }
    }

    public class TaskQueueTests
    {
        [Fact]
        public async Task RunsItemsOneAfterAnotherInOrder()
        {
            var queue = new TaskQueue();
            var order = new List<int>();
            // The first item takes 100 ms and the second is queued at once. Awaiting only the
            // second shows that it waited for the first to finish.
            var first = queue.Enqueue(async _ => { await Task.Delay(100); order.Add(1); });
            var second = queue.Enqueue(_ => { order.Add(2); return Task.CompletedTask; });

            await second;

            Assert.True(first.IsCompleted);
            Assert.Equal(new[] { 1, 2 }, order);
        }

        [Fact]
        public async Task CancelAllCancelsTheRunningAndQueuedItemsButNotLaterOnes()
        {
            var queue = new TaskQueue();
            var started = new TaskCompletionSource<bool>();
            // This item waits forever on its token. "started" confirms it is running before
            // CancelAll.
            var running = queue.Enqueue(async token => { started.SetResult(true); await Task.Delay(Timeout.Infinite, token); });
            var queuedRan = false;
            var queued = queue.Enqueue(_ => { queuedRan = true; return Task.CompletedTask; });
            await started.Task;

            queue.CancelAll();
            var later = queue.Enqueue(_ => Task.CompletedTask);

            // ThrowsAny also accepts TaskCanceledException, which derives from
            // OperationCanceledException.
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => running);
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => queued);
            // An item queued after CancelAll runs normally.
            await later;
            Assert.False(queuedRan);
        }
    }

    public class AsyncLockTests
    {
        [Fact]
        public async Task HoldersExcludeEachOther_AndDoIfNotLockedSkipsWhileHeld()
        {
            var asyncLock = new AsyncLock();
            var skippedRan = false;

            var holder = await asyncLock.LockAsync();
            // Requested while the first holder is held, so this stays pending.
            var waiting = asyncLock.LockAsync();
            // Skipped while the lock is held: it neither waits nor runs the delegate.
            await asyncLock.DoIfNotLocked(() => { skippedRan = true; return Task.CompletedTask; });
            Assert.False(waiting.IsCompleted);
            Assert.False(skippedRan);

            holder.Dispose();
            (await waiting).Dispose();
            var ran = false;
            await asyncLock.DoIfNotLocked(() => { ran = true; return Task.CompletedTask; });
            Assert.True(ran);
        }
    }

    public class TasksTests
    {
        [Fact]
        public async Task WhenAllSuccessfulCancelsTheOthersAndThrowsTheFirstFailure()
        {
            var otherCancelled = false;
            // The first task can only end through its token. The second fails after 50 ms, which
            // must make WhenAllSuccessful cancel the first.
            var tasks = new List<Func<CancellationToken, Task>>
            {
                async token => { try { await Task.Delay(Timeout.Infinite, token); } catch (OperationCanceledException) { otherCancelled = true; throw; } },
                async token => { await Task.Delay(50); throw new InvalidOperationException("first"); }
            };

            var thrown = await Assert.ThrowsAsync<InvalidOperationException>(() => Tasks.WhenAllSuccessful(tasks, CancellationToken.None));

            // The message shows that the exception thrown is the first failure, not an
            // OperationCanceledException from the cancelled task.
            Assert.Equal("first", thrown.Message);
            Assert.True(otherCancelled);
        }
    }
}
