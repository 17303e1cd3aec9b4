// Stands in for the maker's PublishingKit library: credentials from the command line and the password safe.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TELTATRO.CoreKit;

namespace TELTATRO.PublishingKit
{
	public class CommandLineCredential
	{
		[JsonProperty("username")]
		public string User { get; set; }

		[JsonProperty("password")]
		public string Password { get; set; }

		[JsonProperty("client_id")]
		public string ClientId { get; set; }

		[JsonProperty("client_secret")]
		public string ClientSecret { get; set; }

		[JsonProperty("host")]
		public string HostOverride { get; set; }

		public bool IsClientCredentials => !string.IsNullOrEmpty(ClientId);
	}

	/// <summary>
	/// Credentials given as JSON: an object of URIs <c>[scheme://]host[:port][/directory]</c>, each
	/// with an object of the fields username, password, client_id, client_secret, host and token.
	/// </summary>
	public static class CommandLineCredentials
	{
		private static readonly string[] Fields = { "username", "password", "client_id", "client_secret", "host", "token" };
		private static readonly List<Tuple<Match, CommandLineCredential>> mCredentials = new List<Tuple<Match, CommandLineCredential>>();

		/// <summary>
		/// Starts a new set from the JSON; null or empty loads nothing. False when the JSON is not
		/// in the credentials format.
		/// </summary>
		public static bool TryLoad(string json)
		{
			mCredentials.Clear();
			return Add(json);
		}

		public static bool TryLoadFile(IUrl file)
		{
			try
			{
				return Url.IsNullOrEmpty(file) || Add(File.ReadAllText(file.ToFileSystemPath()));
			}
			catch (IOException)
			{
				return false;
			}
		}

		private static bool Add(string json)
		{
			if (string.IsNullOrEmpty(json))
			{
				return true;
			}

			try
			{
				foreach (var uri in JObject.Parse(json).Properties())
				{
					var fields = (JObject)uri.Value;

					if (fields.Properties().Any(p => !Fields.Contains(p.Name) || p.Value.Type != JTokenType.String))
					{
						return false;
					}

					mCredentials.Add(Tuple.Create(Regex.Match(uri.Name, @"^(?:(\w+)://)?([^:/]+)(?::(\d+))?(?:/(.*))?$"), fields.ToObject<CommandLineCredential>()));
				}

				return mCredentials.All(c => c.Item1.Success);
			}
			catch (Exception ex) when (ex is JsonException || ex is InvalidCastException)
			{
				return false;
			}
		}

		/// <summary>
		/// The first credential for the host whose port is the given one or none, and whose
		/// directory is the given one; for FTP and SFTP a URI without a directory matches every
		/// directory.
		/// </summary>
		public static CommandLineCredential Lookup(string host, int? port, string directory)
		{
			directory = (directory ?? "").Trim('/');

			foreach (var credential in mCredentials)
			{
				GroupCollection uri = credential.Item1.Groups;
				string uriDirectory = uri[4].Value.Trim('/');
				bool anyDirectory = uriDirectory.Length == 0 && Regex.IsMatch(uri[1].Value, "^s?ftp$", RegexOptions.IgnoreCase);

				if (string.Equals(uri[2].Value, host, StringComparison.OrdinalIgnoreCase)
					&& (!uri[3].Success || int.Parse(uri[3].Value) == port)
					&& (anyDirectory || uriDirectory == directory))
				{
					return credential.Item2;
				}
			}

			return null;
		}
	}

	/// <summary>
	/// Reads credentials stored under the destination's registry key (subkey
	/// <c>SafeRegistryFolder\host</c>, values User and Password). It never prompts.
	/// </summary>
	public class PasswordSafe
	{
		private readonly string mFolder;
		private Microsoft.Win32.RegistryKey mKey;

		public PasswordSafe(string folder, Registry registry)
		{
			mFolder = folder;
		}

		public void Load(Registry registry)
		{
			mKey = registry.RootKey.OpenSubKey(mFolder);
		}

		public void LookupCredential(string host, string directory, ref string user, ref string password)
		{
			using (Microsoft.Win32.RegistryKey key = mKey?.OpenSubKey(host ?? ""))
			{
				user = key?.GetValue("User") as string;
				password = key?.GetValue("Password") as string;
			}
		}
	}
}
