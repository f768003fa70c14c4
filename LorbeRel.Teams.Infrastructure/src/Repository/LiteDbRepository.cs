/*
 * Stores single values by string id in one LiteDB file. Get and UpdateSingle pass through an async
 * lock, then run the database work on the thread pool. The database is opened lazily. Two Retry
 * policies are nested: an outer one for LiteDB, mapping and encryption failures, and an inner one
 * for IOException. Its error handler DeleteDb wipes and recreates the file. Once retries run out,
 * a RepositoryInaccessibleEvent is published and the operation yields a default value. Enumerable
 * values are wrapped in a document, and generic types get built collection names. Global BSON
 * mappings for IPAddress and Option<> are registered once.
 */
using DalnoTro.Utils;
using LiteDB;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Exceptions;
using LorbeRel.Teams.Domain.Log;
using LorbeRel.Teams.Domain.Repository;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security;
using System.Text;
using System.Threading.Tasks;

// ReSharper disable once CheckNamespace
namespace LorbeRel.Teams.Infrastructure.Repository
{
    public class LiteDbRepository : IRepository
    {
        /// <summary>
        /// The lock serializes every operation. _db can be disposed and replaced by DeleteDb, so
        /// concurrent use without it could hit a closed database.
        /// </summary>
        private readonly AsyncLock _asyncLock = new AsyncLock();
        private readonly string _dbLocation;
        private readonly string _dbDirectoryPath;
        private readonly IEvents _events;
        private readonly ILog _log;
        private readonly Retry _ioOperationRetry;
        private readonly Retry _dbActionRetryWithDelete;

        /// <summary>
        /// This is null before the first operation, and stays null after DeleteDb if re-creating
        /// the database fails.
        /// </summary>
        private LiteDatabase _db;

        /// <summary>
        /// Runs once per process, before any instance is used, because it changes the global
        /// BsonMapper.
        /// </summary>
        static LiteDbRepository()
        {
            ConfigBsonMapper();
        }

        public LiteDbRepository(string dbLocation, IEvents events, ILog log)
        {
            _dbLocation = dbLocation ?? throw new ArgumentNullException(nameof(dbLocation));
            // The directory is kept so InitNewDb can create it if it is missing.
            _dbDirectoryPath = Path.GetDirectoryName(_dbLocation);

            _events = events;
            _log = log;
            // Rides out file locks with 10 retries one second apart. The final failure publishes
            // the inaccessible event naming both the data file and its "-log" file.
            _ioOperationRetry = new Retry()
                .SetNumOfRetries(10)
                .SetSleepInBetween(TimeSpan.FromSeconds(1))
                .WithLog(_log.Warn)
                .RetryOn(ex => ex is IOException)
                .OnFinalError(() => _events.PublishAndForget(new RepositoryInaccessibleEvent($"{_dbLocation}\n{_dbLocation + "-log"}")));
            // DeleteDb is registered as the error handler for the listed exceptions. A corrupt or
            // unreadable file can therefore be deleted and recreated, which discards all stored
            // values.
            _dbActionRetryWithDelete = new Retry()
                .SetNumOfRetries(3)
                .SetSleepInBetween(TimeSpan.FromMilliseconds(200))
                .WithLog(_log.Warn)
                .RetryOn(ex => ex is NotSupportedException ||
                               ex is LiteException ||
                               ex is InvalidCastException ||
                               ex is EncryptionException ||
                               ex is KeyNotFoundException ||
                               ex is ArgumentNullException)
                .OnError(DeleteDb)
                .OnFinalError(() => _events.PublishAndForget(new RepositoryInaccessibleEvent($"{_dbLocation}\n{_dbLocation + "-log"}")));
        }

        public async Task<Option<T>> Get<T>(string id) where T : class
        {
            if (id == null)
                throw new ArgumentNullException(nameof(id));

            // A null id throws before the lock is taken. A missing record comes back from GetValue
            // as null.
            return await SafelyExecuteDbOperationAsync(db => GetValue<T>(db, id).ToOption());
        }

        public async Task<bool> UpdateSingle<T>(string id, Option<T> newValue) where T : class
        {
            if (id == null)
                throw new ArgumentNullException(nameof(id));

            // None deletes the record and a value upserts it. If the operation fails, the result
            // is default, which is false.
            return await SafelyExecuteDbOperationAsync(db => newValue.HasValue
                ? UpsertValue(db, id, newValue.Value)
                : DeleteValue<T>(db, id));
        }

        /// <summary>
        /// Disposes and clears the handle first, so the files are not held open while they are
        /// deleted. Delete and re-create each retry on IOException, and final failures are ignored.
        /// _db may therefore stay null, and later operations then return default.
        /// </summary>
        private void DeleteDb()
        {
            _log.Error($"Exception while trying to read/write UserSettings, will delete broken file");
            _db?.Dispose();
            _db = null;
            _ioOperationRetry.IgnoreIfAllFail(() =>
            {
                if (File.Exists(_dbLocation))
                    File.Delete(_dbLocation);
                if (File.Exists(_dbLocation + "-log"))
                    File.Delete(_dbLocation + "-log");
            });
            _ioOperationRetry.IgnoreIfAllFail(InitNewDb);
        }

        private void InitNewDb()
        {
            PathExtensions.EnsureDirectoryExists(_dbDirectoryPath);
            _db = new LiteDatabase(new ConnectionString { Filename = _dbLocation, Upgrade = true });
        }

        private async Task<T> SafelyExecuteDbOperationAsync<T>(Func<LiteDatabase, T> operation)
        {
            using (await _asyncLock.LockAsync())
            {
                return await Task.Run(() =>
                {
                    // Opens the database on first use. A listed failure while opening triggers
                    // DeleteDb, which recreates the file.
                    if (_db == null)
                        _dbActionRetryWithDelete.IgnoreIfAllFail(() => _ioOperationRetry.IgnoreIfAllFail(InitNewDb));
                    return SafelyExecuteDbOperation(operation);
                });
            }
        }

        private T SafelyExecuteDbOperation<T>(Func<LiteDatabase, T> operation)
        {
            try
            {
                // IOException is retried inside each outer attempt. If _db is still null, the
                // result is default(T) with no error.
                return _dbActionRetryWithDelete.FallbackIfAllFail(() => _ioOperationRetry.FallbackIfAllFail(() =>
                {
                    if (_db != null)
                        return operation(_db);
                    return default(T);
                }, default(T)), default(T));
            }
            catch (Exception e) when (e is UnauthorizedAccessException || e is SecurityException)
            {
                _log.Error($"File access exception while trying read/write UserSettings", e);
                _events.PublishAndForget(new RepositoryInaccessibleEvent($"{_dbLocation}\n{_dbLocation + "-log"}"));
                return default(T);
            }
        }

        private static T GetValue<T>(LiteDatabase db, string id) where T : class
        {
            // string implements IEnumerable, so string values also take the wrapped path.
            if (!typeof(IEnumerable).IsAssignableFrom(typeof(T)))
                return GetCollection<T>(db).FindById(id);

            // Enumerables are stored as an EnumerableWrapper document with a Value field, because
            // a collection cannot be a document on its own.
            var wrapper = GetCollection<EnumerableWrapper<T>>(db).FindById(id);
            if (wrapper == null)
                return default(T);
            return wrapper.Value;
        }

        private static bool UpsertValue<T>(LiteDatabase db, string id, T value) where T : class
        {
            if (!typeof(IEnumerable).IsAssignableFrom(typeof(T)))
                return GetCollection<T>(db).Upsert(id, value);

            return GetCollection<EnumerableWrapper<T>>(db).Upsert(id, new EnumerableWrapper<T> { Value = value });
        }

        private static bool DeleteValue<T>(LiteDatabase db, string id) where T : class
        {
            if (!typeof(IEnumerable).IsAssignableFrom(typeof(T)))
                return GetCollection<T>(db).Delete(id);

            return GetCollection<EnumerableWrapper<T>>(db).Delete(id);
        }

        /// <summary>
        /// Non-generic types use LiteDB's default collection name for the type. Generic types, such
        /// as the wrapper, get a name built by GetName and ObjectId auto ids.
        /// </summary>
        private static ILiteCollection<T> GetCollection<T>(LiteDatabase db)
        {
            var t = typeof(T);
            if (!t.IsGenericType)
                return db.GetCollection<T>();

            return db.GetCollection<T>(GetName(t, new StringBuilder()).ToString(), BsonAutoId.ObjectId);
        }

        /// <summary>
        /// Strips the "`n" arity suffix from the type name and appends "_", then appends the names
        /// of the type arguments through Apply. For example,
        /// EnumerableWrapper&lt;List&lt;String&gt;&gt; becomes "EnumerableWrapper_List_String".
        /// </summary>
        private static StringBuilder GetName(Type t, StringBuilder sb)
        {
            if (t.IsGenericType)
            {
                sb.Append(t.Name.Substring(0, t.Name.IndexOf('`')));
                sb.Append('_');
                t.GenericTypeArguments.Apply(gt => GetName(gt, sb));
            }
            else
            {
                sb.Append(t.Name);
            }
            return sb;
        }

        private static void ConfigBsonMapper()
        {
            // IPAddress is stored as its text form and parsed back with IPAddress.Parse.
            BsonMapper.Global.RegisterType<IPAddress>(
                ip => new BsonValue(ip.ToString()),
                bson => IPAddress.Parse(bson.AsString)
            );

            // Applies to every mapped member whose type is Option<X>. Such a member is stored as a
            // FakeOption<X> document whose Value is null for None.
            BsonMapper.Global.ResolveMember += (type, memberInfo, member) =>
            {
                if (!member.UnderlyingType.IsGenericType)
                    return;
                if (member.UnderlyingType.GetGenericTypeDefinition() != typeof(Option<>))
                    return;

                // The reflection lookups run once when the member is resolved. The serializers
                // below reuse them for every value.
                var fakeOptionGenericType = typeof(FakeOption<>).MakeGenericType(member.UnderlyingType.GenericTypeArguments[0]);
                var fakeOptionValueSetMethod = fakeOptionGenericType.GetProperty("Value", BindingFlags.Public | BindingFlags.Instance).GetSetMethod();
                var optionNone = member.UnderlyingType.GetProperty("None", BindingFlags.Public | BindingFlags.Static).GetGetMethod().Invoke(null, null);
                var optionSomeMethod = member.UnderlyingType.GetMethod("Some", BindingFlags.Static | BindingFlags.Public);

                member.Serialize += (o, mapper) =>
                {
                    dynamic option = o;
                    object fakeOption = Activator.CreateInstance(fakeOptionGenericType);
                    fakeOptionValueSetMethod.Invoke(fakeOption, new object[] { option.HasValue ? option.Value : null });
                    return mapper.ToDocument(fakeOption);
                };

                member.Deserialize += (v, mapper) =>
                {
                    // Both a null BSON value and a null Value read back as None. Anything else is
                    // rebuilt through Option<X>.Some.
                    if (v.IsNull)
                        return optionNone;

                    dynamic fakeOption = mapper.ToObject(fakeOptionGenericType, v.AsDocument);

                    if (fakeOption.Value == null)
                        return optionNone;

                    return optionSomeMethod.Invoke(null, new object[] { fakeOption.Value });
                };
            };
        }

        /// <summary>
        /// A plain holder with a settable Value, giving the mapper an ordinary class for an
        /// Option's contents.
        /// </summary>
        private class FakeOption<T> where T : class
        {
            public T Value { get; set; }
        }

        /// <summary>
        /// Gives enumerable values an object root so they can be stored as documents.
        /// </summary>
        private class EnumerableWrapper<T> where T : class
        {
            public T Value { get; set; }
        }
    }
}
