/*
 * Keeps the user's list of MFA configuration items current through the ExpiringDataRefresh base.
 * This class supplies the API fetch and the changed event that is published with the data.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using LorbeRel.Teams.Domain.Api;
using LorbeRel.Teams.Domain.Api.Models;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Repository;
using LorbeRel.Teams.Domain.Timer;
using LorbeRel.Teams.Domain.User.Events;

namespace LorbeRel.Teams.Domain.Mfa
{
    public class MfaConfiguration : ExpiringDataRefresh<List<MfaConfigurationItem>>, IListen<UserRepositoryReadyEvent>
    {
        private readonly IB2BUserApi _userApi;

        public MfaConfiguration(IEvents events, ITimer timer, IUserSettingsAndCacheRepository userRepository, IB2BUserApi userApi) 
            : base(events, timer, userRepository)
        {
            _userApi = userApi;
        }

        public async Task Handle(UserRepositoryReadyEvent e)
        {
            // Stored data is used when LoadFromRepository reports success. Otherwise the handler
            // for an ExpireDataCmd runs, as if the data had expired.
            var isDataLoaded = await LoadFromRepository(e.IsLoginOnline);

            if (isDataLoaded)
                return;

            await Handle(new ExpireDataCmd<List<MfaConfigurationItem>>());
        }

        protected override Task<Expiring<List<MfaConfigurationItem>>> Get(System.Threading.CancellationToken cancellationToken)
        {
            // Passes the cancellation token it receives straight on to the user API call.
            return _userApi.GetMfaConfiguration(cancellationToken);
        }

        protected override object CreateDataChangedEvent(List<MfaConfigurationItem> data)
        {
            return new MfaConfigurationChangedEvent(data);
        }
    }
}
