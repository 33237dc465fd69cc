/*
 * A saved login record: provider, credentials, time and session id, serializable to JSON.
 */
using System;

using Raltero.Utils.Json;

namespace Raltero.Api
{
	public interface ILoginRecord : IJsonSerialization
	{
		LoginProviderType LoginType { get; }

		string Username { get; }

		string Password { get; }

		DateTime When { get; }

		string RalteroSessionId { get; }
	}
}
