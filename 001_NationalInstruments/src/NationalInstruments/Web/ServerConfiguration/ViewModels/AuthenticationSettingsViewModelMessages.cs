using System;
using NationalInstruments.Web.ServerConfiguration.Models.DataStore;

namespace NationalInstruments.Web.ServerConfiguration.ViewModels
{
    /// <summary>The messages the authentication settings send, on <see cref="Token"/>.</summary>
    public static class AuthenticationSettingsViewModelMessages
    {
        public static readonly object Token = new object();

        /// <summary>Asks what to do with a user's existing API keys; unanswered, nothing is generated.</summary>
        public sealed class ShowReplaceApiKeyPrompt
        {
            private readonly Action<ApiKeyReplacementMode> _execute;

            public ShowReplaceApiKeyPrompt(int numExistingKeys, Action<ApiKeyReplacementMode> execute)
            {
                NumExistingKeys = numExistingKeys;
                _execute = execute;
            }

            public int NumExistingKeys { get; }

            public void Execute(ApiKeyReplacementMode mode) => _execute(mode);
        }
    }
}
