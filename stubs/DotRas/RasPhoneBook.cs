// Stand-in for DotRas.RasPhoneBook and DotRas.RasEntryCollection (DotRas.for.Win7 1.3.0): a
// Windows RAS phone book. Entries are kept in memory for the process, one book per path, so a
// dialer given the same path and entry name dials what the book holds.
using System;
using System.Collections.Generic;
using System.IO;

namespace DotRas
{
    public sealed class RasPhoneBook : IDisposable
    {
        private static readonly Dictionary<string, Dictionary<string, RasEntry>> Books =
            new Dictionary<string, Dictionary<string, RasEntry>>(StringComparer.OrdinalIgnoreCase);

        public RasPhoneBook()
        {
            Entries = new RasEntryCollection(this);
        }

        internal string Path { get; private set; }

        public RasEntryCollection Entries { get; }

        public static string GetPhoneBookPath(RasPhoneBookType phoneBookType)
        {
            Environment.SpecialFolder folder;
            switch (phoneBookType)
            {
                case RasPhoneBookType.AllUsers:
                    folder = Environment.SpecialFolder.CommonApplicationData;
                    break;
                case RasPhoneBookType.User:
                    folder = Environment.SpecialFolder.ApplicationData;
                    break;
                default:
                    throw new ArgumentException("A custom phone book has no default path.", nameof(phoneBookType));
            }

            return System.IO.Path.Combine(Environment.GetFolderPath(folder), "Microsoft", "Network", "Connections", "Pbk", "rasphone.pbk");
        }

        /// <summary>
        /// Only the full path is recorded here. No file is read or created, unlike DotRas, which
        /// loads the phone book's entries from the file at that path.
        /// </summary>
        public void Open(string phoneBookPath)
        {
            if (string.IsNullOrEmpty(phoneBookPath))
            {
                throw new ArgumentException("The phone book path is empty.", nameof(phoneBookPath));
            }

            Path = System.IO.Path.GetFullPath(phoneBookPath);
        }

        public void Dispose()
        {
        }

        internal static RasEntry Find(string phoneBookPath, string entryName)
        {
            lock (Books)
            {
                return !string.IsNullOrEmpty(phoneBookPath) && entryName != null &&
                       Books.TryGetValue(System.IO.Path.GetFullPath(phoneBookPath), out var book) &&
                       book.TryGetValue(entryName, out var entry)
                    ? entry.Copy(null)
                    : null;
            }
        }

        internal Dictionary<string, RasEntry> Book()
        {
            if (Path == null)
            {
                throw new InvalidOperationException("The phone book has not been opened.");
            }

            if (!Books.TryGetValue(Path, out var book))
            {
                Books[Path] = book = new Dictionary<string, RasEntry>(StringComparer.OrdinalIgnoreCase);
            }

            return book;
        }

        internal static object SyncRoot => Books;
    }

    public sealed class RasEntryCollection
    {
        private readonly RasPhoneBook _owner;

        internal RasEntryCollection(RasPhoneBook owner)
        {
            _owner = owner;
        }

        public RasEntry this[string name]
        {
            get
            {
                lock (RasPhoneBook.SyncRoot)
                {
                    if (name == null || !_owner.Book().TryGetValue(name, out var entry))
                    {
                        throw new KeyNotFoundException($"The phone book holds no entry '{name}'.");
                    }

                    return entry.Copy(_owner);
                }
            }
        }

        public bool Contains(string name)
        {
            lock (RasPhoneBook.SyncRoot)
            {
                return name != null && _owner.Book().ContainsKey(name);
            }
        }

        public void Add(RasEntry entry)
        {
            if (entry == null)
            {
                throw new ArgumentNullException(nameof(entry));
            }

            lock (RasPhoneBook.SyncRoot)
            {
                var book = _owner.Book();
                if (book.ContainsKey(entry.Name))
                {
                    throw new ArgumentException($"The phone book already holds an entry '{entry.Name}'.", nameof(entry));
                }

                entry.Owner = _owner;
                book[entry.Name] = entry.Copy(null);
            }
        }

        public bool Remove(string name)
        {
            lock (RasPhoneBook.SyncRoot)
            {
                return name != null && _owner.Book().Remove(name);
            }
        }

        internal void Store(RasEntry entry)
        {
            lock (RasPhoneBook.SyncRoot)
            {
                var book = _owner.Book();
                if (!book.ContainsKey(entry.Name))
                {
                    throw new InvalidOperationException($"The phone book no longer holds the entry '{entry.Name}'.");
                }

                book[entry.Name] = entry.Copy(null);
            }
        }
    }
}
