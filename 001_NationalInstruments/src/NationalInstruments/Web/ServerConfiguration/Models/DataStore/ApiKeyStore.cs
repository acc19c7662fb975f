using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace NationalInstruments.Web.ServerConfiguration.Models.DataStore
{
    /// <summary>What a new API key does to the user's existing ones.</summary>
    public enum ApiKeyReplacementMode
    {
        Unspecified,
        Addition,
        KeepExisting,
        Replacement
    }

    /// <summary>
    /// API keys by the SHA-256 hash of the key, never the key itself, each with its user,
    /// display name, roles and device flag. Stored in a ConfFile as hash=user;name;roles;device,
    /// each field escaped.
    /// </summary>
    internal sealed class ApiKeyStore
    {
        private readonly ConfFile _conf;
        private readonly List<ApiKeyRecord> _keys;

        public ApiKeyStore(ConfFile conf)
        {
            _conf = conf;
            _keys = conf.Keys.Select(hash =>
            {
                string[] fields = conf[hash].Split(';').Select(Uri.UnescapeDataString).ToArray();
                return new ApiKeyRecord(hash, fields[0], fields[1],
                    fields[2].Split(',', StringSplitOptions.RemoveEmptyEntries), fields[3] == "device");
            }).ToList();
        }

        /// <summary>Adds a new random key for the user and returns it.</summary>
        public string Generate(string user, string displayName, IEnumerable<string> roles, bool isDevice)
        {
            string key = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            _keys.Add(new ApiKeyRecord(Hash(key), user, displayName ?? string.Empty, roles.ToArray(), isDevice));
            return key;
        }

        /// <summary>Finds the key; a user, when given, must own it.</summary>
        public ApiKeyRecord Find(string key, string user)
        {
            string hash = Hash(key ?? string.Empty);
            return _keys.FirstOrDefault(k => k.Hash == hash && (user == null || k.User == user));
        }

        public int Count(string user) => _keys.Count(k => k.User == user);

        public bool Delete(string key, string user) => _keys.Remove(Find(key, user));

        public int DeleteAll(string user) => _keys.RemoveAll(k => k.User == user);

        public void Save()
        {
            foreach (string hash in _conf.Keys.ToList())
            {
                _conf[hash] = null;
            }
            foreach (var k in _keys)
            {
                _conf[k.Hash] = string.Join(";", new[] { k.User, k.DisplayName, string.Join(",", k.Roles), k.IsDevice ? "device" : "user" }
                    .Select(Uri.EscapeDataString));
            }
            _conf.Save();
        }

        private static string Hash(string key) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(key)));
    }

    internal sealed class ApiKeyRecord
    {
        public ApiKeyRecord(string hash, string user, string displayName, string[] roles, bool isDevice)
        {
            Hash = hash;
            User = user;
            DisplayName = displayName;
            Roles = roles;
            IsDevice = isDevice;
        }

        public string Hash { get; }
        public string User { get; }
        public string DisplayName { get; }
        public string[] Roles { get; }
        public bool IsDevice { get; }
    }
}
