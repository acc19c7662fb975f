/*
 * Sends the api-key sub-verbs of the authentication command to their handlers.
 */
namespace NationalInstruments.Web.ServerConfiguration.Cmd.Verb
{
	internal partial class Authentication
	{
		/// <summary> Handles the specified verbs for authentication. </summary>
		private void Run()
		{
			// Only the ApiKey verb has handlers here; its chosen sub-verb selects one of five
			// handlers.
			_cmd.HandleVerbs(
				(o, m) => m.Map(o.ApiKeyVerb).HandleVerbs(
					k => HandleApiKeyCheck(k.CheckVerb),
					k => HandleApiKeyCheckUser(k.CheckUserVerb),
					k => HandleApiKeyDelete(k.DeleteVerb),
					k => HandleApiKeyDeleteUser(k.DeleteUserVerb),
					k => HandleApiKeyGenerate(k.GenerateVerb)));
		}
	}
}
