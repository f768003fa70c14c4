using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DalnoTro.Utils;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Log;

namespace LorbeRel.Teams.General.Screens
{
    /// <summary>
    /// Tracks one main error shared by associated fields and one error tied to a single field.
    /// </summary>
    public class B2BValidationScreen : B2BScreen, INotifyDataErrorInfo
    {
        private string _singlePropertyError;
        private string _singlePropertyName;
        private bool _isSingleControlErrorVisible;
        private string _mainError;
        private string[] _associatedProperties = new string[0];

        protected B2BValidationScreen(IEvents events, ILog log) : base(events, log)
        {
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// A single error counts only with both text and a property name. A nameless single error
        /// leaves this false.
        /// </summary>
        public bool HasErrors => !string.IsNullOrEmpty(MainError) || (!string.IsNullOrEmpty(_singlePropertyError) && !string.IsNullOrEmpty(_singlePropertyName));

        public bool IsSingleControlErrorVisible
        {
            get => _isSingleControlErrorVisible;
            private set => Set(ref _isSingleControlErrorVisible, value);
        }

        public void HideSingleControlError()
        {
            IsSingleControlErrorVisible = false;
        }

        public bool HasSingleErrorFor(string propertyName)
        {
            return _singlePropertyName == propertyName && !string.IsNullOrEmpty(_singlePropertyError);
        }

        public IEnumerable GetErrors(string propertyName)
        {
            var result = (string.IsNullOrEmpty(propertyName) && !string.IsNullOrEmpty(_singlePropertyError)) ||
                         (_singlePropertyName == propertyName)
                ? new List<string> {_singlePropertyError}
                : new List<string>();

            if (string.IsNullOrEmpty(propertyName) || AssociatedProperties.Contains(propertyName))
            {
                // Giving OnErrorChanged notifications for one property, they are fetching the whole errors collection sequence
                // (not only for the property they handle).
                result.Add(MainError);
            }

            return result;
        }

        public string MainError
        {
            get => _mainError;
            private set
            {
                // A new or cleared text is told to the fields that show it, or to the whole screen
                // when it has no fields, even when the association itself stays the same.
                if (Set(ref _mainError, value))
                {
                    (_associatedProperties.Length > 0 ? _associatedProperties : new string[] { null })
                        .Apply(p => ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(p)));
                }
            }
        }

        private string[] AssociatedProperties
        {
            get => _associatedProperties;
            set
            {
                // SequenceEqual is order-sensitive, so {A, B} replaced by {B, A} counts as a
                // change and raises events for both sets. A null value throws here, so callers
                // pass an empty array instead.
                if (_associatedProperties.SequenceEqual(value))
                {
                    return;
                }

                var previousProperties = _associatedProperties;
                _associatedProperties = value;

                // The old set is notified so that fields that lose the association drop the main
                // error. The new set is notified so that newly linked fields pick it up.
                previousProperties
                    .Apply(p => ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(p)));

                _associatedProperties
                    .Apply(p => ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(p)));

                if (previousProperties.Length == 0 || _associatedProperties.Length == 0)
                {
                    // Since we are doing the validation on the view model level, we can choose the properties
                    // we will be giving notifications for. But architecture of the wpf core engine sets this
                    // down so that we should notify every property of the screen even if only one of them needs to be updated.
                    // Without this notification, problems arise like: some input elements continue to show their error messages
                    // even if the association was removed.
                    ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(null));
                }
            }
        }

        protected override void OnDeactivate(bool close)
        {
            // Clearing on deactivate means a reopened screen starts with no leftover errors.
            ClearAllErrors();
            base.OnDeactivate(close);
        }

        protected void SetMainErrorWithoutProperties(string text)
        {
            // MainError is set before the association changes so that GetErrors already returns
            // the new text when the notifications fire.
            MainError = text;
            AssociatedProperties = new string[0];
        }

        protected void SetMainErrorForTwoPropertiesAtOnce(string text, string propertyName1, string propertyName2)
        {
            MainError = text;
            AssociatedProperties = new[] {propertyName1, propertyName2};
        }

        protected void ClearAssociatedProperties()
        {
            AssociatedProperties = new string[0];
        }

        protected void ClearMainError()
        {
            MainError = null;
            AssociatedProperties = new string[0];
        }

        protected void SetSinglePropertyError(string text, string propertyName)
        {
            if (text == _singlePropertyError
                && propertyName == _singlePropertyName)
            {
                return;
            }

            var previousName = _singlePropertyName;
            _singlePropertyError = text;
            _singlePropertyName = propertyName;

            // When the error moves from "A" to "B", both fields are notified so that "A" stops
            // showing its message.
            if (!string.IsNullOrEmpty(previousName))
            {
                ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(previousName));
            }

            if (!string.IsNullOrEmpty(_singlePropertyName))
            {
                ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(_singlePropertyName));
            }

            // This runs on every change, so a later error shows again even after
            // HideSingleControlError.
            IsSingleControlErrorVisible = true;
        }

        protected void ClearSinglePropertyError()
        {
            // The early return needs both values to be null. Empty strings still raise an event.
            if (_singlePropertyError == null
                && _singlePropertyName == null)
            {
                return;
            }

            var previousName = _singlePropertyName;
            _singlePropertyError = _singlePropertyName = null;

            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(previousName));
            IsSingleControlErrorVisible = false;
        }

        protected void ClearAllErrors()
        {
            ClearMainError();
            ClearSinglePropertyError();
        }
    }
}
