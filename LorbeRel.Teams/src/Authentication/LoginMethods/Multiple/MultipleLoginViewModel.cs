/*
 * Holds the organization id and the authentication methods for a screen that offers more than one
 * way to log in. Both properties have private setters, so SetConfig is the only way from outside
 * to change them, and it sets both together.
 */
using System.Collections.Generic;
using LorbeRel.Teams.Domain.Api.Models;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Log;
using LorbeRel.Teams.General.Screens;

namespace LorbeRel.Teams.Authentication.LoginMethods.Multiple
{
    public class MultipleLoginViewModel : B2BScreen
    {
        /// <summary>
        /// Stays null until SetConfig runs.
        /// </summary>
        private IEnumerable<AuthenticationMethodType> _authenticationMethods;
        private string _organization;

        public MultipleLoginViewModel(IEvents events, ILog log)
            : base(events, log)
        {
        }

        public IEnumerable<AuthenticationMethodType> AuthenticationMethods
        {
            get => _authenticationMethods;
            private set => Set(ref _authenticationMethods, value);
        }

        public string Organization
        {
            get => _organization;
            private set => Set(ref _organization, value);
        }

        /// <summary>
        /// Neither argument is checked here, so a null organization id or a null or empty method
        /// list is passed on to the setters unchanged.
        /// </summary>
        public void SetConfig(string organizationId, IEnumerable<AuthenticationMethodType> authenticationMethods)
        {
            Organization = organizationId;
            AuthenticationMethods = authenticationMethods;
        }
    }
}
