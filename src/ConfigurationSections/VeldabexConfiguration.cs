using System;
using System.Configuration;

namespace Veldabex.ConfigurationSections
{
	/// <summary>
	/// Veldabex's own settings. Each value is read from the program's appSettings under "Group.Name"
	/// (e.g. "ServerEnvironment.UseSqlSetOptions"); a missing or unreadable value gives its default.
	/// </summary>
	public static class VeldabexConfiguration
	{
		/// <summary>Connection string used when the connectionStrings section has no "DefaultDB".</summary>
		public static string ConnectionString
		{
			get { return ConfigurationManager.AppSettings["ConnectionString"]; }
		}

		public static ServerEnvironmentSettings ServerEnvironment { get; } = new ServerEnvironmentSettings();

		public static TechnicalSettings Technical { get; } = new TechnicalSettings();

		public class ServerEnvironmentSettings
		{
			public ConfigurationValue UseSqlSetOptions { get; } = new ConfigurationValue("ServerEnvironment.UseSqlSetOptions", "false");
		}

		public class TechnicalSettings
		{
			public ConfigurationValue CachingTimeConfigsSeconds { get; } = new ConfigurationValue("Technical.CachingTimeConfigsSeconds", "300");

			/// <summary>Session timeout in minutes.</summary>
			public ConfigurationValue SessionTimeout { get; } = new ConfigurationValue("Technical.SessionTimeout", "20");
		}

		public class ConfigurationValue
		{
			private readonly string _key;
			private readonly string _default;

			public ConfigurationValue(string key, string defaultValue)
			{
				_key = key;
				_default = defaultValue;
			}

			public string Value
			{
				get { return ConfigurationManager.AppSettings[_key] ?? _default; }
			}

			public bool Boolean
			{
				get { return bool.TryParse(Value, out bool value) ? value : bool.Parse(_default); }
			}

			public int Integer
			{
				get { return int.TryParse(Value, out int value) ? value : int.Parse(_default); }
			}
		}
	}
}
