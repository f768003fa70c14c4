using System;

// ReSharper disable once CheckNamespace
namespace LorbeRel.Teams.Infrastructure.Os
{

    public class CurrentOsUsername : ICurrentOsUsername
    {
        private string _username;

        public string Username => _username ?? (_username = Environment.UserDomainName + "\\" + Environment.UserName);
    }
}
