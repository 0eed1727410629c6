using System;
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Dorvetec;

namespace App.Resources
{
	/// <summary>
	/// Obtains an OAuth client-credentials access token and caches it until shortly before it
	/// expires.
	/// </summary>
	internal class TokenProvider
	{
		// ArcGIS Online client ID, created in the ArcGIS Online organizational access section.
		private const string clientId = "YOUR_ARCGIS_CLIENT_ID";
		private const string clientSecret = "YOUR_ARCGIS_CLIENT_SECRET";
		private const string _tokenUrl = "https://www.arcgis.com/sharing/rest/oauth2/token";

		private string _accessToken;
		private DateTime _tokenValidUntil = DateTime.MinValue;
		public string GetToken()
		{
			// A new token is requested only after the cached validity time has passed; the initial
			// MinValue forces a request on first use.
			if (DateTime.UtcNow > _tokenValidUntil)
			{
				// download new token
				var web = new HttpTextClient(TimeSpan.FromSeconds(3));
				var args = "client_id=" + clientId +
						   "&grant_type=client_credentials" +
						   "&client_secret=" + clientSecret +
							"&f=pjson";

				string jsonString = null;
				try
				{
					// A non-blank ArcGISTokenUrl setting is used as the token endpoint in place of
					// the default token URL.
					jsonString = web.Post((string.IsNullOrWhiteSpace(Settings.Default.ArcGISTokenUrl) ? _tokenUrl : Settings.Default.ArcGISTokenUrl), args, "application/x-www-form-urlencoded");
				}
				catch
				{
					// Any request failure yields null and leaves the cached token and expiry
					// unchanged, so the next call tries again.
					return null;
				}

				var jsonResult = JObject.Parse(jsonString);
				_accessToken = jsonResult["access_token"]?.ToString();
				if (_accessToken == null)
					return null;
				var expiresIn = jsonResult["expires_in"]?.ToString();

				// One minute is subtracted from expires_in, e.g. 7200 seconds gives reuse for 7140
				// seconds; an unparsable value keeps the token for one minute only.
				if (int.TryParse(expiresIn, out int expiresInSeconds))
					_tokenValidUntil = DateTime.UtcNow + TimeSpan.FromSeconds(expiresInSeconds) - TimeSpan.FromMinutes(1); // "minus 1" for extra time security
				else
					_tokenValidUntil = DateTime.UtcNow + TimeSpan.FromMinutes(1); // default valid time security
			}
			return _accessToken;
		}
	}
}
