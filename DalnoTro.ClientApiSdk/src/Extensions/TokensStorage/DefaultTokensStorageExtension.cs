/*
 * Persists tokens as JSON in a single file and keeps the last value read or written in memory.
 * Every get, set and delete runs under one async lock, so file access and cache updates from
 * concurrent callers don't interleave. Each file operation goes through a retry policy whose
 * predicate accepts only IOException.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using DalnoTro.ClientApiSdk.Models;
using DalnoTro.Utils;
using Newtonsoft.Json;

namespace DalnoTro.ClientApiSdk.Extensions.TokensStorage
{
    public class DefaultTokensStorageExtension<TTokens> : ITokensStorageExtension<TTokens> where TTokens : Tokens
    {
        private readonly AsyncLock _asyncLock = new AsyncLock();

        private readonly FileInfo _file;

        private readonly Retry _fileOperationRetry;

        /// <summary>
        /// Null means the tokens are not loaded yet or were deleted; GetTokens reads the file only
        /// while this is null.
        /// </summary>
        private TTokens _cachedTokens;

        public DefaultTokensStorageExtension(FileInfo file)
        {
            _file = file;
            _fileOperationRetry = new Retry().SetNumOfRetries(5).SetSleepInBetween(TimeSpan.FromMilliseconds(50))
                .RetryOn(ex => ex is IOException);
        }

        public event EventHandler OnTokensDelete;

        public async Task DeleteTokens()
        {
            using (await _asyncLock.LockAsync())
            {
                await _fileOperationRetry.ThrowIfAllFail(() => SyncTask.Run(_file.Delete));
                _cachedTokens = null;
            }

            // Raised after the lock's using block has ended, so handlers run without the lock
            // held.
            OnTokensDelete?.Invoke(this, EventArgs.Empty);
        }

        public async Task<Option<TTokens>> GetTokens()
        {
            using (await _asyncLock.LockAsync())
            {
                if (_cachedTokens is TTokens cachedTokens)
                    return cachedTokens;
                await _fileOperationRetry.ThrowIfAllFail(async () =>
                {
                    // FileInfo caches its state, so Refresh is needed for Exists to reflect the
                    // file as it is now.
                    _file.Refresh();
                    if (!_file.Exists)
                        return;
                    using (var st = _file.OpenText())
                    {
                        try
                        {
                            // A missing file or malformed JSON leaves the cache null, so the file
                            // is read again on the next call.
                            _cachedTokens = JsonConvert.DeserializeObject<TTokens>(await st.ReadToEndAsync());
                        }
                        catch (JsonReaderException)
                        {
                            // do nothing
                        }
                    }
                });
                return _cachedTokens;
            }
        }

        public async Task SetTokens(TTokens tokens)
        {
            if (tokens == null)
                throw new ArgumentNullException(nameof(tokens));
            using (await _asyncLock.LockAsync())
            {
                await _fileOperationRetry.ThrowIfAllFail(async () =>
                {
                    using (var s = _file.CreateText())
                        await s.WriteAsync(JsonConvert.SerializeObject(tokens));
                });
                // The cache is updated only after the write succeeds; if every attempt fails, the
                // exception propagates and the old value stays cached.
                _cachedTokens = tokens;
            }
        }
    }
}
