/*
 * Manages the UI language. It finds which cultures have translated resources and reduces them to
 * neutral languages, with the invariant culture shown as English. It saves a chosen culture to the
 * current user's state and applies it by relaunching the app. The list of cultures is built once
 * on first request and then served from a cache.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Threading.Tasks;
using DalnoTro.Utils;
using LorbeRel.Teams.Domain.Localization;
using LorbeRel.Teams.Domain.Repository;
using LorbeRel.Teams.Domain.Shutdown;
using LorbeRel.Teams.Resources;

namespace LorbeRel.Teams.Localization
{
    public class Culture : ICulture
    {
        private readonly ICurrentUserStateRepository _currentUserStateRepository;
        private readonly IShutdown _shutdown;
        /// <summary>
        /// Filled lazily by InitializeAvailableCultures and never refreshed afterwards.
        /// </summary>
        private List<CultureInfo> _availableCulturesCache;
        private readonly CultureInfo _defaultCulture = new CultureInfo("en");

        public Culture(ICurrentUserStateRepository currentUserStateRepository, IShutdown shutdown)
        {
            _currentUserStateRepository = currentUserStateRepository;
            _shutdown = shutdown;
        }

        public List<CultureInfo> GetAvailableCultures()
        {
            if (_availableCulturesCache != null)
            {
                return _availableCulturesCache;
            }

            InitializeAvailableCultures();

            return _availableCulturesCache;
        }

        /// <summary>
        /// Always returns the English default; the saved setting is not read here.
        /// </summary>
        public async Task<CultureInfo> GetCurrentCulture()
        {
            await Task.CompletedTask;
            return _defaultCulture;
        }

        public async Task SaveCulture(CultureInfo value)
        {
            // This refers to the nested Culture.LanguageSetting, not the namespace-level class of
            // the same name.
            await _currentUserStateRepository.UpdateSingle(new LanguageSetting
            {
                CultureName = value.Name
            }.ToOption());
        }

        public async Task ApplyCulture(CultureInfo value)
        {
            // The setting is saved before Restart, because Restart shuts this process down.
            await SaveCulture(value);

            Restart();
        }

        /// <summary>
        /// Each culture that has its own resource set is mapped to its top neutral culture, and
        /// duplicates are then dropped. For example, "de-DE" and "de" both yield "de", and the
        /// invariant culture yields "en", which merges with a real "en" entry.
        /// </summary>
        private void InitializeAvailableCultures()
        {
            var rm = new ResourceManager(typeof(Texts));
            _availableCulturesCache = CultureInfo.GetCultures(CultureTypes.AllCultures)
                .Where(c => HasResources(c, rm))
                .Select(ToNeutralCulture)
                .Distinct()
                .ToList();

            // Frees the resource sets that HasResources loaded while the list was built.
            rm.ReleaseAllResources();
        }

        private bool HasResources(CultureInfo cultureInfo, ResourceManager rm)
        {
            // tryParents is false, so a culture counts only if it has its own resources, not
            // inherited ones. The set is disposed right after the check.
            using var resourceSet = rm.GetResourceSet(cultureInfo, true, false);
            return resourceSet != null;
        }

        private CultureInfo ToNeutralCulture(CultureInfo cultureInfo)
        {
            while (!cultureInfo.IsNeutralCulture &&
                   !Equals(cultureInfo,
                       CultureInfo.InvariantCulture)) //We look up until we find the top neutral culture (We do not need sub dialect languages for login => de-DE = de)
            {
                cultureInfo = cultureInfo.Parent;
            }

            return ReplaceInvariantCultureWithDefault(cultureInfo);
        }

        private CultureInfo ReplaceInvariantCultureWithDefault(CultureInfo cultureInfo)
        {
            if (!Equals(cultureInfo,
                CultureInfo.InvariantCulture)) //We don't want client to show a InvariantCulture("") neutral culture language.
            {
                return cultureInfo;
            }

            return _defaultCulture; //Language should default to English when no language settings is not valid
        }

        private void Restart()
        {
            //Tray app will not auto restart itself. Instead, Tray app will relaunch itself.
            var arguments = $"/s /c \"timeout 1 & \"{Environment.GetCommandLineArgs()[0]}\"\"";
            var processInfo = new ProcessStartInfo("cmd", arguments) {WindowStyle = ProcessWindowStyle.Hidden};
            Process.Start(processInfo);
            _shutdown.Shutdown("Applying new Culture");
        }

        /// <summary>
        /// SaveCulture builds this nested type, which has the same shape as the namespace-level
        /// LanguageSetting.
        /// </summary>
        public class LanguageSetting
        {
            public string CultureName { get; set; }
        }
    }
}
