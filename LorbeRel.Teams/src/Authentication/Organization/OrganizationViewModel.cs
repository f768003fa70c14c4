/*
 * Collects an organization ID, checks its format and asks the organization service which
 * authentication methods it allows. A non-empty result is published as
 * AuthenticationMethodsLoadedEvent. An empty result is shown as a dialog, a remote error as a
 * field error, and any other domain failure as a main error. IsBusy and a per-request cancellation
 * source guard the single outstanding request, and a PropertyChanged hook keeps
 * CanGetAuthenticationMethods in step with OrganizationId and IsBusy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using LorbeRel.Teams.Domain.Analytics.Requests;
using LorbeRel.Teams.Domain.Api.Models;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Exceptions;
using LorbeRel.Teams.Domain.Exceptions.RemoteError;
using LorbeRel.Teams.Domain.Log;
using LorbeRel.Teams.Domain.Organizations;
using LorbeRel.Teams.General.Screens;
using LorbeRel.Teams.Localization;
using LorbeRel.Teams.Resources;
using LorbeRel.Teams.Dialogs;

namespace LorbeRel.Teams.Authentication.Organization
{
    public class OrganizationViewModel : B2BValidationScreen
    {
        private readonly IOrganizations _organizations;
        private readonly IDialogs _dialogs;

        /// <summary>
        /// One or more letters, digits, dots, underscores or hyphens, such as acme.co-1; spaces or
        /// other characters fail.
        /// </summary>
        private readonly Regex _organizationRegex = new Regex("^([a-zA-Z0-9._-])+$");
        private CancellationTokenSource _cancellationTokenSource;
        private string _organizationId;
        private bool _isBusy;

        public OrganizationViewModel(
            IEvents events, 
            IOrganizations organizations,
            IDialogs dialogs,
            ILog log) : base(events, log)
        {
            _organizations = organizations;
            _dialogs = dialogs;
            // CanGetAuthenticationMethods has no backing field, so its change is raised whenever
            // either input changes.
            PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == nameof(OrganizationId) ||
                    args.PropertyName == nameof(IsBusy))
                {
                    NotifyOfPropertyChange(nameof(CanGetAuthenticationMethods));
                }
            };
        }

        public string OrganizationId
        {
            get => _organizationId;
            set
            {
                // Any time the value was changed, remove all the errors.
                // Otherwise, if user enters organization, gets error, continues editing, and get another error, 
                // textbox turns red upon textbox update, and then tooltip flashes out of nowhere.
                ClearAssociatedProperties();
                // Stored trimmed, so "  acme " becomes "acme".
                if (Set(ref _organizationId, value?.Trim()) &&
                    // And do not validate before after some input was already entered, to avoid invasive validation
                    // on activation, on entering ID, that promotes user to change the ID.
                    HasSingleErrorFor(nameof(OrganizationId)))
                {
                    SilentValidateInput();
                }
            }
        }

        public bool IsBusy
        {
            get => _isBusy;
            private set => Set(ref _isBusy, value);
        }

        /// <summary>
        /// Needs at least three characters; a null ID gives false.
        /// </summary>
        public bool CanGetAuthenticationMethods => OrganizationId?.Length > 2 && !IsBusy;

        public async Task GetAuthenticationMethodsAsync()
        {
            if (IsBusy)
            {
                return;
            }

            // Too-short input passes validation, and CanGetAuthenticationMethods stops it instead.
            if (!ValidateInput())
            {
                return;
            }

            if (!CanGetAuthenticationMethods)
            {
                return;
            }

            Log.UiAction(UiIntent.Submit);
            IsBusy = true;
            // Also kept in a local, so the finally clears the field only if it still holds this
            // request's source and not the null left by CancelGetAuthenticationMethods.
            var cancellationTokenSource = _cancellationTokenSource = new CancellationTokenSource();
            try
            {
                IEnumerable<AuthenticationMethodType> authenticationMethods;
                try
                {
                    authenticationMethods = await _organizations.GetAuthenticationMethods(OrganizationId, _cancellationTokenSource.Token);
                }
                finally
                {
                    // Runs before the result is handled, so IsBusy is already false while the
                    // event is published or an error is shown.
                    IsBusy = false;

                    if (cancellationTokenSource == _cancellationTokenSource)
                    {
                        _cancellationTokenSource = null;
                    }
                }

                Log.Info("OrganizationEntered result: " + string.Join(", ", authenticationMethods));

                // An empty list is shown as an error and not published, since the login window
                // needs at least one method to pick a screen.
                if (!authenticationMethods.Any())
                {
                    _dialogs.ShowError(() => Texts.RetrievedZeroAuthenticationMethods);
                }
                else
                {
                    await Events.Publish(new AuthenticationMethodsLoadedEvent(OrganizationId, authenticationMethods));
                }

                Log.UiAction(new EnterOrganizationAttempt(authenticationMethods.Any()));
            }
            catch (RemoteErrorException remoteError)
            {
                // The service's translated message becomes the error on the ID field, replacing
                // any earlier main or field error.
                ClearMainError();
                ClearSinglePropertyError();
                SetSinglePropertyError(remoteError.GetTranslatedMessage(), nameof(OrganizationId));

                Log.UiAction(new EnterOrganizationAttempt(false));
            }
            catch (OperationCanceledException)
            {
                // Cancellation logs no analytics attempt.
                Log.Info("OrganizationEntered cancelled");
            }
            catch (DomainException)
            {
                SetMainErrorWithoutProperties(Texts.FailedRetrieveAuthenticationMethods);

                Log.UiAction(new EnterOrganizationAttempt(false));
            }
        }

        public async void GetAuthenticationMethods()
        {
            await GetAuthenticationMethodsAsync();
        }

        public void CancelGetAuthenticationMethods()
        {
            Log.UiAction(UiIntent.Submit, "Cancel");
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource = null;
        }

        public bool ValidateInput()
        {
            ClearSinglePropertyError();
            return SilentValidateInput();
        }

        protected override void OnActivate()
        {
            base.OnActivate();
            Log.UiAction(new ShowOnboardingScreen());
        }

        private bool SilentValidateInput()
        {
            // Two characters or fewer count as valid, so short input is not flagged while typing.
            // A null ID is not short here, because the lifted comparisons with 2 and 40 are both
            // false, so it gets the format error.
            if (OrganizationId?.Length <= 2)
            {
                return true;
            }

            // Example: a 41-character ID or "a b" fails; "acme" passes and clears the field error.
            bool valid = OrganizationId?.Length <= 40 && _organizationRegex.IsMatch(OrganizationId);
            if (valid)
            {
                ClearSinglePropertyError();
            } 
            else
            {
                SetSinglePropertyError(Texts.ErrorOrganizationFormat, nameof(OrganizationId));
            }

            return valid;
        }
    }
}
