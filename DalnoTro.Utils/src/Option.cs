using System;
using System.Collections.Generic;

namespace DalnoTro.Utils
{
    /// <summary>
    /// A value that may be missing. The default instance is None.
    /// </summary>
    public struct Option<T> : IEquatable<Option<T>>
    {
        private readonly T _value;

        private Option(T value)
        {
            _value = value;
            HasValue = true;
        }

        public bool HasValue { get; }

        public T Value => HasValue ? _value : throw new InvalidOperationException("Option has no value");

        public static Option<T> None => default(Option<T>);

        /// <summary>
        /// A null value becomes None, so an Option that has a value never holds null.
        /// </summary>
        public static Option<T> Some(T value) => value == null ? None : new Option<T>(value);

        public T IfNull(T fallback) => HasValue ? _value : fallback;

        public static implicit operator Option<T>(T value) => Some(value);

        /// <summary>
        /// Converting None to T gives default(T), which is null for reference types, without
        /// throwing as Value does.
        /// </summary>
        public static implicit operator T(Option<T> option) => option.HasValue ? option._value : default(T);

        public bool Equals(Option<T> other) =>
            HasValue == other.HasValue && (!HasValue || EqualityComparer<T>.Default.Equals(_value, other._value));

        public override bool Equals(object obj) => obj is Option<T> other && Equals(other);

        /// <summary>
        /// All None instances are equal and hash to zero.
        /// </summary>
        public override int GetHashCode() => HasValue ? EqualityComparer<T>.Default.GetHashCode(_value) : 0;

        public override string ToString() => HasValue ? _value.ToString() : "None";
    }

    public static class OptionExtensions
    {
        public static Option<T> ToOption<T>(this T value) => Option<T>.Some(value);
    }
}
