using System;
using System.Collections.Generic;
using Raltero.Api;

namespace Raltero.Network
{
	//The context shared by every proxy request: where the proxy server is, the secret key that signs
	//the requests and the application the requests come from.
	//The server address and the key are settings of the environment the client runs in.
	public class ClientContext
	{
		public const string ProxyServerUrlSetting = "RALTERO_PROXY_SERVER_URL";
		public const string SecretKeySetting = "RALTERO_PROXY_SECRET_KEY";

		private const string MethodKey = "method";
		private const string ContextKey = "context";
		private const string AppKey = "app";
		private const string VersionKey = "version";
		private const string TimestampKey = "timestamp";
		private const string SessionIdKey = "session_id";
		private const string UsernameKey = "username";
		private const string ParamsKey = "params";

		private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		public ClientContext()
		{
			ProxyServerUrl = Environment.GetEnvironmentVariable(ProxyServerUrlSetting);
			SecretKey = Environment.GetEnvironmentVariable(SecretKeySetting) ?? string.Empty;
		}

		public string ProxyServerUrl { get; private set; }

		public string SecretKey { get; private set; }

		//Builds the proxy payload of a request made within a user's session
		public Dictionary<string, object> CreateProxyRequest(IUserSession userSession, string context, string method, Dictionary<string, object> parameters)
		{
			var request = CreateProxyRequest(method, context ?? userSession.UserContext, parameters);
			request[SessionIdKey] = userSession.SessionId;
			request[UsernameKey] = userSession.Username;
			return request;
		}

		//Builds the proxy payload of a request made outside of a session (login, registration, configuration ...)
		public Dictionary<string, object> CreateProxyRequest(string method, string context, Dictionary<string, object> parameters)
		{
			var appInfo = RalteroApplication.Instance.ApplicationInfo;
			var request = new Dictionary<string, object>();
			request[MethodKey] = method;
			request[ContextKey] = context;
			request[AppKey] = appInfo.AppPrefixId;
			request[VersionKey] = appInfo.AppVersion.ToString();
			request[TimestampKey] = (long)(DateTime.UtcNow - Epoch).TotalSeconds;
			request[ParamsKey] = parameters ?? new Dictionary<string, object>();
			return request;
		}
	}
}
