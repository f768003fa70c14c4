/*
 * Cleans text input character by character. Each character must be the empty placeholder or pass
 * the allowed check, and can be reshaped by an optional function; otherwise it is replaced by the
 * placeholder while an event reports the validation text and property name.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace LorbeRel.Teams.General.Helpers
{
    public class B2BValidationHelper
    {        
        private readonly Func<char, bool> _isCharAllowedFunc;
        private readonly Func<char, char> _beautifyFunc;
        private readonly string _validationText;

        public B2BValidationHelper(int requiredLength, string validationText, Func<char, bool> isCharAllowedFunc, Func<char, char> beautifyFunc = null, char emptyChar = '\0')
        {
            RequiredLength = requiredLength;

            _validationText = validationText ?? throw new ArgumentNullException(nameof(validationText));
            _isCharAllowedFunc = isCharAllowedFunc ?? throw new ArgumentNullException(nameof(isCharAllowedFunc));

            _beautifyFunc = beautifyFunc;

            EmptyChar = emptyChar;
        }

        public event EventHandler<(string errorMessage, string propertyName)> ValidationErrorOccured;

        public char EmptyChar { get; }
        public int RequiredLength { get; }

        /// <summary>
        /// propertyName defaults to the calling member's name. Example with digits allowed and the
        /// default '\0' placeholder: in "12a4" the a becomes '\0', the length stays 4, and the
        /// event fires once. Null input gives an empty string.
        /// </summary>
        public string FixValue(string newValue, [CallerMemberName] string propertyName = null)
        {
            if (newValue == null)
            {
                return string.Empty;
            }

            var newChars = newValue.Select(c => FixChar(c, propertyName)).ToArray();
            return new string(newChars);
        }

        /// <summary>
        /// Counts only characters other than EmptyChar, so placeholders do not count toward the
        /// length.
        /// </summary>
        public bool IsRequiredLength(string newValue) => newValue.Count(c => c != EmptyChar) == RequiredLength;

        protected char FixChar(char c, string propertyName)
        {
            if (EmptyChar == c || _isCharAllowedFunc(c))
            {
                return _beautifyFunc?.Invoke(c) ?? c;
            }

            ValidationErrorOccured?.Invoke(this, (_validationText, propertyName));
            return EmptyChar;
        }
    }
}
