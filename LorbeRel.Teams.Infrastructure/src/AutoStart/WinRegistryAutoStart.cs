/*
 * Keeps a current-user Windows registry value under a configured key in step with a stored "auto
 * start disabled" flag. Init reads that flag and writes or removes the value. EnableAutoStart and
 * DisableAutoStart change the flag first, then the registry. All registry access goes through two
 * helpers that open the key under the current user and run a delegate on it. They turn access
 * errors or a missing key into a SettingAutoStartException that is logged as a warning.
 */
using DalnoTro.Utils;
using Microsoft.Win32;
using LorbeRel.Teams.Domain.AutoStart;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Exceptions;
using LorbeRel.Teams.Domain.Log;
using LorbeRel.Teams.Domain.Repository;
using System;
using System.ComponentModel;
using System.Security;
using System.Threading.Tasks;

namespace LorbeRel.Teams.Infrastructure.AutoStart
{
    public class WinRegistryAutoStart : IAutoStart, IInitAsync
    {
        private readonly ILog _log;
        private readonly string _runKey;
        private readonly string _applicationName;
        private readonly string _executablePath;
        private readonly ICurrentUserStateRepository _currentUserStateRepository;

        public WinRegistryAutoStart(string runKey, string applicationName, string executablePath, ILog log, ICurrentUserStateRepository currentUserStateRepository)
        {
            _runKey = runKey;
            _applicationName = applicationName;
            _executablePath = executablePath;
            _log = log;
            _currentUserStateRepository = currentUserStateRepository;
        }

        /// <summary>
        /// With no stored flag, auto start counts as enabled, so a first run writes the registry
        /// value.
        /// </summary>
        public async Task Init()
        {
            if (await _currentUserStateRepository.Exists<IsAutoStartDisabled>())
                DisableInRegistry();
            else
                EnableInRegistry();
        }

        /// <summary>
        /// Answers from the registry alone, not the stored flag. Throws rather than returning false
        /// when the key cannot be opened.
        /// </summary>
        public bool IsAutoStartEnabled()
        {
            return GetRegistryKey(key => key.GetValue(_applicationName) != null);
        }

        public async Task EnableAutoStart()
        {
            // The stored flag changes before the registry. If the registry write throws, the next
            // Init applies the stored choice again.
            await _currentUserStateRepository.DeleteSingle<IsAutoStartDisabled>();
            EnableInRegistry();
        }

        public async Task DisableAutoStart()
        {
            await _currentUserStateRepository.UpdateSingle(new IsAutoStartDisabled().ToOption());
            DisableInRegistry();
        }

        private void EnableInRegistry()
        {
            // Overwrites any existing value, so it always points at the current executable path.
            UpdateRegistryKey(key => key.SetValue(_applicationName, _executablePath));
        }
        private void DisableInRegistry()
        {
            UpdateRegistryKey(key =>
                {
                    // DeleteValue throws on a missing value, and that exception is not one the
                    // helper wraps, so the check keeps repeated disables harmless.
                    if (key.GetValue(_applicationName) != null)
                        key.DeleteValue(_applicationName);
                }
            );
        }

        private T GetRegistryKey<T>(Func<RegistryKey, T> function)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(_runKey, writable: false))
                {
                    if (key != null)
                        return function(key);
                }
            }
            catch (Exception ex) when (IsRegistryAccessException(ex))
            {
                throw new SettingAutoStartException(ex, _log.Warn);
            }

            // Reached only when OpenSubKey returned null, meaning the key does not exist.
            throw new SettingAutoStartException("OpenSubKey(false) returned null", _log.Warn);
        }

        private void UpdateRegistryKey(Action<RegistryKey> action)
        {
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(_runKey, writable: true))
                {
                    if (key != null)
                    {
                        action(key);
                        // Returning here skips the null-key exception below.
                        return;
                    }
                }
            }
            catch (Exception ex) when (IsRegistryAccessException(ex))
            {
                throw new SettingAutoStartException(ex, _log.Warn);
            }

            throw new SettingAutoStartException("OpenSubKey(true) returned null", _log.Warn);
        }

        private bool IsRegistryAccessException(Exception ex)
        {
            // Any other exception type propagates unwrapped.
            return ex is Win32Exception || ex is SecurityException || ex is UnauthorizedAccessException;
        }
    }
}
