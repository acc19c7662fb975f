/*
 * Holds the authentication settings read from authentication.conf, and an ApiKeyStore built from
 * apikeys.conf. The constructor turns the provider flags and the admin user list into fields, the
 * setters report each change through SetSetting, and Save writes them back together with the key
 * store. Generating or deleting keys acts on the ApiKeyStore and raises OnSettingChanged, so the
 * main view model counts those changes as unsaved. Generating a key for a user who already has
 * keys first sends a ShowReplaceApiKeyPrompt through the default Messenger, then acts on the
 * answer given during that send.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using NationalInstruments.Web.ServerConfiguration.AsyncCommand;
using NationalInstruments.Web.ServerConfiguration.Models;
using NationalInstruments.Web.ServerConfiguration.Models.DataStore;

namespace NationalInstruments.Web.ServerConfiguration.ViewModels.Configuration
{
    /// <summary>
    /// The authentication providers, the server's admin user and Windows administrators, and the
    /// API keys (generated, checked and deleted here, stored at commit).
    /// </summary>
    public sealed class AuthenticationSettingsViewModel : SettingsViewModelBase
    {
        /// <summary>
        /// SetAdminPassword writes into this ConfFile directly, and Save writes it to disk along
        /// with the provider flags.
        /// </summary>
        private readonly ConfFile _conf;
        private readonly ApiKeyStore _apiKeys;
        private bool _isFileProviderEnabled;
        private bool _isWindowsProviderEnabled;
        private bool _isLdapProviderEnabled;
        private bool _isOidcAuthEnabled;
        private bool _isWindowsAdminGroupEnabled;
        private string _generatedApiKey;

        internal AuthenticationSettingsViewModel(ConfFile conf, ConfFile apiKeysConf)
        {
            _conf = conf;
            _apiKeys = new ApiKeyStore(apiKeysConf);
            // A flag is on only when its value is exactly "true"; a missing key or any other text,
            // such as "True", reads as off. Save always writes back lowercase "true" or "false".
            _isFileProviderEnabled = conf["FileProvider"] == "true";
            _isWindowsProviderEnabled = conf["WindowsProvider"] == "true";
            _isLdapProviderEnabled = conf["LdapProvider"] == "true";
            _isOidcAuthEnabled = conf["OidcProvider"] == "true";
            _isWindowsAdminGroupEnabled = conf["WindowsAdminGroup"] == "true";
            // The value is a comma-separated list with empty entries dropped, so "a,,b," gives two
            // users and a missing key gives an empty list; Save joins the list back with commas.
            WindowsAdminUsers = new List<string>((conf["WindowsAdminUsers"] ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries));
            ApiKeyRoles = new ObservableCollection<string>();
            // The generate command runs on a thread-pool task and can run only while ApiKeyUser
            // holds a non-whitespace name.
            GenerateApiKeyAsyncCommand = new AsyncRelayCommand(p => Task.Run(GenerateApiKey), p => !string.IsNullOrWhiteSpace(ApiKeyUser));
        }

        public bool IsFileProviderEnabled { get => _isFileProviderEnabled; set => SetSetting(ref _isFileProviderEnabled, value); }

        public bool IsWindowsProviderEnabled { get => _isWindowsProviderEnabled; set => SetSetting(ref _isWindowsProviderEnabled, value); }

        public bool IsLdapProviderEnabled { get => _isLdapProviderEnabled; set => SetSetting(ref _isLdapProviderEnabled, value); }

        public bool IsOidcAuthEnabled { get => _isOidcAuthEnabled; set => SetSetting(ref _isOidcAuthEnabled, value); }

        /// <summary>Gets or sets whether the Windows Administrators group has the admins role.</summary>
        public bool IsWindowsAdminGroupEnabled { get => _isWindowsAdminGroupEnabled; set => SetSetting(ref _isWindowsAdminGroupEnabled, value); }

        /// <summary>Gets the Windows users with the admins role.</summary>
        public List<string> WindowsAdminUsers { get; }

        /// <summary>Gets whether the server's admin user has a password.</summary>
        public bool HasAdminPassword => _conf["AdminPassword"] != null;

        public string ApiKeyUser { get; set; }

        public string ApiKeyDisplayName { get; set; }

        public ObservableCollection<string> ApiKeyRoles { get; }

        public bool ApiKeyIsDevice { get; set; }

        /// <summary>Gets the command generating a key for ApiKeyUser; a user with keys is asked first.</summary>
        public IAsyncCommand GenerateApiKeyAsyncCommand { get; }

        /// <summary>Gets the key last generated; null when none was.</summary>
        public string GeneratedApiKey { get => _generatedApiKey; private set => Set(ref _generatedApiKey, value); }

        public object ConfigurationSummary
        {
            get
            {
                var providers = new List<string>();
                if (IsFileProviderEnabled) { providers.Add("server users"); }
                if (IsWindowsProviderEnabled) { providers.Add("Windows users"); }
                if (IsLdapProviderEnabled) { providers.Add("LDAP"); }
                if (IsOidcAuthEnabled) { providers.Add("OpenID Connect"); }
                // Providers come in a fixed order, one entry per enabled flag; with only Windows
                // and LDAP on, the list is "Windows users", "LDAP".
                return new { Providers = providers, WindowsAdministratorsGroup = IsWindowsAdminGroupEnabled, WindowsAdminUsers };
            }
        }

        /// <summary>Sets the admin user's password, stored as a salted PBKDF2 hash.</summary>
        public void SetAdminPassword(string password)
        {
            // A new random 16-byte salt is drawn on each call, so setting the same password twice
            // stores different values.
            byte[] salt = RandomNumberGenerator.GetBytes(16);
            byte[] hash = Rfc2898DeriveBytes.Pbkdf2(password, salt, 100000, HashAlgorithmName.SHA256, 32);
            // The value has four colon-separated parts: the scheme, the iteration count, the
            // Base64 salt (24 characters for 16 bytes) and the Base64 hash (44 characters for 32
            // bytes). HasAdminPassword only checks that this key exists.
            _conf["AdminPassword"] = "pbkdf2-sha256:100000:" + Convert.ToBase64String(salt) + ":" + Convert.ToBase64String(hash);
            OnSettingChanged();
        }

        /// <summary>
        /// Both checks finish synchronously and wrap the store's answer in a completed task.
        /// </summary>
        public Task<bool> CheckApiKeyAsync(string key, string user) => Task.FromResult(_apiKeys.Find(key, user) != null);

        public Task<int> CheckApiKeysAsync(string user) => Task.FromResult(_apiKeys.Count(user));

        public Task<bool> DeleteApiKeyAsync(string key, string user)
        {
            bool deleted = _apiKeys.Delete(key, user);
            // A key that isn't found raises no change, so IsModelChanged stays as it was.
            if (deleted)
            {
                OnSettingChanged();
            }
            return Task.FromResult(deleted);
        }

        /// <summary>
        /// Deletes the user's keys when there are at most <paramref name="maxKeys"/> of them;
        /// returns how many the user had either way.
        /// </summary>
        public Task<int> DeleteApiKeysAsync(string user, int maxKeys = int.MaxValue)
        {
            int count = _apiKeys.Count(user);
            // Nothing is deleted when the user has no keys or more than maxKeys. For example, with
            // maxKeys 2 and three keys, the call returns 3 and keeps all three.
            if (count > 0 && count <= maxKeys)
            {
                _apiKeys.DeleteAll(user);
                OnSettingChanged();
            }
            return Task.FromResult(count);
        }

        internal void Save()
        {
            // Every flag is written each time, so a key that was missing on load is created on
            // save.
            _conf["FileProvider"] = IsFileProviderEnabled ? "true" : "false";
            _conf["WindowsProvider"] = IsWindowsProviderEnabled ? "true" : "false";
            _conf["LdapProvider"] = IsLdapProviderEnabled ? "true" : "false";
            _conf["OidcProvider"] = IsOidcAuthEnabled ? "true" : "false";
            _conf["WindowsAdminGroup"] = IsWindowsAdminGroupEnabled ? "true" : "false";
            _conf["WindowsAdminUsers"] = string.Join(",", WindowsAdminUsers);
            _conf.Save();
            _apiKeys.Save();
        }

        private void GenerateApiKey()
        {
            // Cleared first, so a declined or unanswered prompt leaves no earlier key showing.
            GeneratedApiKey = null;
            var mode = ApiKeyReplacementMode.Addition;
            int existing = _apiKeys.Count(ApiKeyUser);
            if (existing > 0)
            {
                mode = ApiKeyReplacementMode.Unspecified;
                // Send returns only after the receivers have handled the message, and mode is
                // checked right after. An answer therefore counts only if a receiver calls Execute
                // before returning; with no receiver, mode stays Unspecified and nothing is
                // generated.
                Messenger.Default.Send(
                    new AuthenticationSettingsViewModelMessages.ShowReplaceApiKeyPrompt(existing, answer => mode = answer),
                    AuthenticationSettingsViewModelMessages.Token);
            }
            if (mode == ApiKeyReplacementMode.Unspecified || mode == ApiKeyReplacementMode.KeepExisting)
            {
                return;
            }
            // Addition keeps the existing keys and adds one more; Replacement removes all of them
            // before generating.
            if (mode == ApiKeyReplacementMode.Replacement)
            {
                _apiKeys.DeleteAll(ApiKeyUser);
            }
            GeneratedApiKey = _apiKeys.Generate(ApiKeyUser, ApiKeyDisplayName, ApiKeyRoles, ApiKeyIsDevice);
            OnSettingChanged();
        }
    }
}
