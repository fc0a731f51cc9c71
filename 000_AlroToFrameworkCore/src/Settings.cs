using System.Collections.Specialized;
using System.Configuration;

namespace AlroTo.Framework.Core
{
	/// <summary>
	/// Reads the appSettings of the running program's configuration file, copied on first use:
	/// under Mono, ConfigurationManager can come back empty once the Firebird client has connected.
	/// </summary>
	public static class Settings
	{
		private static NameValueCollection appSettings;

		public static string GetString(string key)
		{
			return GetString(key, "");
		}

		public static string GetString(string key, string defaultValue)
		{
			if (appSettings == null)
				appSettings = new NameValueCollection(ConfigurationManager.AppSettings);
			return appSettings[key] ?? defaultValue;
		}

		public static int GetInt(string key)
		{
			return GetInt(key, 0);
		}

		public static int GetInt(string key, int defaultValue)
		{
			string value = GetString(key);
			return value == "" ? defaultValue : int.Parse(value);
		}
	}
}
