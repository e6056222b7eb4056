using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Linq;
using log4net;
using Veldabex.BizObjects.Resources;
using Veldabex.BizObjects.VirtualClassRoom;
using Veldabex.Core.Interfaces;

namespace Veldabex.BizObjects
{
	/// <summary>
	/// A mandator (tenant): its data, its settings (stored per mandator, falling back to the default mandator's),
	/// its configuration files and its texts. Get one with <see cref="BOMandator.GetMandator"/>.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(true)]
	public partial class Mandator : IMandator
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(Mandator));

		/// <summary>Language used when neither the user nor the mandator names one (German).</summary>
		public const int StandardLanguageId = 1031;

		private Dictionary<string, string> _settings;
		private IResourceBundles _resourceBundles;
		private readonly Dictionary<string, DateTime?> _xConfigWriteTimes = new Dictionary<string, DateTime?>(StringComparer.OrdinalIgnoreCase);
		private readonly object _lock = new object();

		/// <summary>
		/// Loads the mandator with the given id.
		/// </summary>
		public Mandator(Guid id)
		{
			Id = id;
			DataRow info = BOMandator.MandantInfo(id);
			if (info == null)
			{
				throw new ArgumentException(string.Format("There is no mandator with id {0}.", id), nameof(id));
			}
			Name = info["name"].ToString();
			Description = info.IsNull("description") ? string.Empty : info["description"].ToString();
			Host = info.IsNull("host") ? string.Empty : info["host"].ToString();
		}

		#region Data

		public Guid Id { get; set; }

		public string Name { get; private set; }

		public string Description { get; private set; }

		public string Host { get; private set; }

		/// <summary>True for the default mandator (the fallback of all settings and configuration files).</summary>
		public bool IsDefault
		{
			get { return string.Equals(Name, BOMandator.DefaultMandatorName, StringComparison.OrdinalIgnoreCase); }
		}

		/// <summary>The default mandator.</summary>
		public Mandator Default
		{
			get { return IsDefault ? this : BOMandator.DefaultMandator; }
		}

		#endregion

		#region Settings

		/// <summary>
		/// The mandator's own settings (key → value), loaded once; changing an entry changes the value seen by this instance.
		/// </summary>
		public Dictionary<string, string> Settings
		{
			get
			{
				if (_settings == null)
				{
					lock (_lock)
					{
						if (_settings == null)
						{
							_settings = BOMandator.GetMandatorSettings(Id);
						}
					}
				}
				return _settings;
			}
		}

		/// <summary>
		/// The value of a setting: the mandator's own, else the default mandator's; null when neither has it.
		/// </summary>
		public string GetSetting(string name)
		{
			string value;
			if (Settings.TryGetValue(name, out value) && value != null)
			{
				return value;
			}
			return IsDefault ? null : Default.GetSetting(name);
		}

		/// <summary>
		/// The value of a setting by its name (used by configuration files that refer to mandator values).
		/// </summary>
		public string LookupValue(string name)
		{
			return GetSetting(name);
		}

		/// <summary>
		/// The value of a setting converted to <typeparamref name="T"/>; default(T) when it is not set or not convertible.
		/// </summary>
		public T Setting<T>(string settingKey)
		{
			return Setting(settingKey, default(T));
		}

		private T Setting<T>(string settingKey, T defaultValue)
		{
			return ConvertSetting(settingKey, GetSetting(settingKey), defaultValue, Name);
		}

		/// <summary>
		/// A setting's text converted to <typeparamref name="T"/> (bool: "1", "true" or "yes"); <paramref name="defaultValue"/>
		/// when it is empty or not convertible (logged as a warning).
		/// </summary>
		internal static T ConvertSetting<T>(string settingKey, string value, T defaultValue, string mandatorName = null)
		{
			if (string.IsNullOrWhiteSpace(value))
			{
				return defaultValue;
			}
			try
			{
				Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
				value = value.Trim();
				object converted;
				if (type == typeof(bool))
				{
					converted = value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase) || value.Equals("yes", StringComparison.OrdinalIgnoreCase);
				}
				else if (type.IsEnum)
				{
					converted = Enum.Parse(type, value, true);
				}
				else if (type == typeof(Guid))
				{
					converted = Guid.Parse(value);
				}
				else if (type == typeof(TimeSpan))
				{
					converted = TimeSpan.Parse(value, CultureInfo.InvariantCulture);
				}
				else
				{
					converted = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
				}
				return (T)converted;
			}
			catch (Exception ex)
			{
				log.WarnFormat("Setting '{0}'{1} has the invalid value '{2}': {3}", settingKey,
					mandatorName == null ? string.Empty : " of mandator " + mandatorName, value, ex.Message);
				return defaultValue;
			}
		}

		private bool Flag(string settingKey, bool defaultValue = false)
		{
			return Setting(settingKey, defaultValue);
		}

		private int Number(string settingKey, int defaultValue = 0)
		{
			return Setting(settingKey, defaultValue);
		}

		private string Text(string settingKey, string defaultValue = null)
		{
			return GetSetting(settingKey) ?? defaultValue;
		}

		/// <summary>A list setting: its values separated by ',' or ';'; empty when it is not set.</summary>
		private List<string> TextList(string settingKey)
		{
			string value = GetSetting(settingKey);
			if (string.IsNullOrWhiteSpace(value))
			{
				return new List<string>();
			}
			return value.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(v => v.Trim()).Where(v => v.Length > 0).ToList();
		}

		/// <summary>A list of numbers; null when the setting is not set (the feature is off).</summary>
		private List<int> NumberList(string settingKey)
		{
			if (string.IsNullOrWhiteSpace(GetSetting(settingKey)))
			{
				return null;
			}
			var numbers = new List<int>();
			foreach (string entry in TextList(settingKey))
			{
				int number;
				if (int.TryParse(entry, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
				{
					numbers.Add(number);
				}
				else
				{
					log.WarnFormat("Setting '{0}' of mandator {1} has the invalid entry '{2}'", settingKey, Name, entry);
				}
			}
			return numbers;
		}

		#endregion

		#region Languages and texts

		/// <summary>The language of the mandator's users when they have none of their own.</summary>
		public int DefaultLanguageId
		{
			get { return Number("Languages.DefaultLanguageId", StandardLanguageId); }
		}

		/// <summary>The language whose texts are used when a text is missing in the requested language.</summary>
		public int FallbackLanguage
		{
			get { return Number("Languages.FallbackLanguageId", DefaultLanguageId); }
		}

		/// <summary>The languages (ids) the mandator offers.</summary>
		public List<int> Languages
		{
			get
			{
				List<int> languages = NumberList("Languages.Available");
				if (languages == null || languages.Count == 0)
				{
					languages = new List<int> { DefaultLanguageId };
				}
				return languages;
			}
		}

		/// <summary>
		/// The mandator's texts; null while no text source is available.
		/// </summary>
		public IResourceBundles ResourceBundles
		{
			get
			{
				if (_resourceBundles == null)
				{
					lock (_lock)
					{
						if (_resourceBundles == null)
						{
							LoadResourceBundles(ref _resourceBundles);
						}
					}
				}
				return _resourceBundles;
			}
		}

		/// <summary>Fills <paramref name="bundles"/> with the mandator's texts (see Mandator.Resources.cs).</summary>
		partial void LoadResourceBundles(ref IResourceBundles bundles);

		/// <summary>
		/// The text with the given key in the mandator's default language.
		/// </summary>
		public string ResourceString(string key)
		{
			return ResourceString(DefaultLanguageId, key);
		}

		/// <summary>
		/// The text with the given key in the given language: the mandator's own text, else the default mandator's,
		/// else the one in the fallback language; the key itself when there is none.
		/// </summary>
		public string ResourceString(int languageId, string key)
		{
			if (string.IsNullOrEmpty(key))
			{
				return string.Empty;
			}
			string text = FindResourceString(languageId, key);
			if (text == null && languageId != FallbackLanguage)
			{
				text = FindResourceString(FallbackLanguage, key);
			}
			if (text == null)
			{
				log.DebugFormat("Text '{0}' is missing for language {1} in mandator {2}", key, languageId, Name);
				return key;
			}
			return text;
		}

		private string FindResourceString(int languageId, string key)
		{
			IResourceBundles bundles = ResourceBundles;
			if (bundles != null && bundles.Contains(languageId, key))
			{
				return bundles.GetString(languageId, key);
			}
			return IsDefault ? null : Default.FindResourceString(languageId, key);
		}

		/// <summary>
		/// The text with the given key (mandator's default language), formatted with the given arguments.
		/// </summary>
		public string ResourceStringFormat(string key, params object[] args)
		{
			return ResourceStringFormat(DefaultLanguageId, key, args);
		}

		/// <summary>
		/// The text with the given key in the given language, formatted with the given arguments in that language's culture.
		/// </summary>
		public string ResourceStringFormat(int languageId, string key, params object[] args)
		{
			string text = ResourceString(languageId, key);
			if (args == null || args.Length == 0)
			{
				return text;
			}
			try
			{
				return string.Format(GetCulture(languageId), text, args);
			}
			catch (FormatException ex)
			{
				log.WarnFormat("Text '{0}' of mandator {1} cannot be formatted with {2} arguments: {3}", key, Name, args.Length, ex.Message);
				return text;
			}
		}

		/// <summary>The culture of a language id (a Windows LCID such as 1031); the invariant culture for an unknown id.</summary>
		public static CultureInfo GetCulture(int languageId)
		{
			try
			{
				return CultureInfo.GetCultureInfo(languageId);
			}
			catch (CultureNotFoundException)
			{
				return CultureInfo.InvariantCulture;
			}
			catch (ArgumentOutOfRangeException)
			{
				return CultureInfo.InvariantCulture;
			}
		}

		#endregion

		#region Configuration files

		/// <summary>
		/// Folder holding one sub folder of configuration files per mandator (named after it); appSetting
		/// "Technical.MandatorConfigurationPath", else the folder "Mandators" beside the application.
		/// </summary>
		public static string ConfigurationRoot
		{
			get
			{
				string path = ConfigurationManager.AppSettings["Technical.MandatorConfigurationPath"];
				if (string.IsNullOrWhiteSpace(path))
				{
					path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Mandators");
				}
				return path;
			}
		}

		private string OwnConfigFile(string fileName)
		{
			return Path.Combine(ConfigurationRoot, Name, fileName);
		}

		/// <summary>
		/// The mandator's own configuration file; null when the mandator has none of that name.
		/// </summary>
		private XDocument GetOwnXConfig(string fileName)
		{
			string path = OwnConfigFile(fileName);
			bool exists = File.Exists(path);
			lock (_xConfigWriteTimes)
			{
				_xConfigWriteTimes[fileName] = exists ? File.GetLastWriteTimeUtc(path) : (DateTime?)null;
			}
			if (!exists)
			{
				return null;
			}
			try
			{
				return XDocument.Load(path);
			}
			catch (Exception ex)
			{
				log.Error(string.Format("Cannot read {0} of mandator {1}", path, Name), ex);
				return null;
			}
		}

		/// <summary>
		/// A configuration file: the mandator's own, else the default mandator's; null when neither has it.
		/// </summary>
		public XDocument GetXConfig(string fileName)
		{
			XDocument doc = GetOwnXConfig(fileName);
			if (doc == null && !IsDefault)
			{
				doc = Default.GetXConfig(fileName);
			}
			return doc;
		}

		/// <summary>
		/// Whether the mandator's own configuration file was created, changed or removed since it was last read
		/// (true when it was never read).
		/// </summary>
		public bool HasChangedXConfig(string fileName)
		{
			string path = OwnConfigFile(fileName);
			DateTime? current = File.Exists(path) ? File.GetLastWriteTimeUtc(path) : (DateTime?)null;
			lock (_xConfigWriteTimes)
			{
				DateTime? known;
				return !_xConfigWriteTimes.TryGetValue(fileName, out known) || known != current;
			}
		}

		/// <summary>Whether the mandator has its own LearnerRooms.config.</summary>
		public bool HasLearnerRoomsConfig
		{
			get { return File.Exists(OwnConfigFile("LearnerRooms.config")); }
		}

		/// <summary>Whether the mandator has its own LearnerSubRooms.config.</summary>
		public bool HasLearnerSubRoomsConfig
		{
			get { return File.Exists(OwnConfigFile("LearnerSubRooms.config")); }
		}

		/// <summary>The mandator's own LearnerRooms.config (null when it has none).</summary>
		public XDocument LearnerRoomsConfig
		{
			get { return GetOwnXConfig("LearnerRooms.config"); }
		}

		/// <summary>The mandator's own LearnerSubRooms.config (null when it has none).</summary>
		public XDocument LearnerSubRoomsConfig
		{
			get { return GetOwnXConfig("LearnerSubRooms.config"); }
		}

		/// <summary>The root element of the learner menu (LearnerMenu.config, the mandator's or the default mandator's).</summary>
		public XElement MenuConfig
		{
			get
			{
				XDocument doc = GetXConfig("LearnerMenu.config");
				return doc == null ? null : doc.Root;
			}
		}

		/// <summary>The tile definitions (Tiles.config).</summary>
		public XDocument Tiles
		{
			get { return GetXConfig("Tiles.config"); }
		}

		/// <summary>The home screen layout (HomeScreen.config).</summary>
		public XDocument HomeScreen
		{
			get { return GetXConfig("HomeScreen.config"); }
		}

		/// <summary>The exchanger definitions (Exchangers.config).</summary>
		public XDocument Exchangers
		{
			get { return GetXConfig("Exchangers.config"); }
		}

		/// <summary>The Azure user synchronisation configuration (AzureSync.config).</summary>
		public XDocument AzureSync
		{
			get { return GetXConfig("AzureSync.config"); }
		}

		#endregion

		#region URLs

		public string BaseVeldabexUrl
		{
			get { return (Text("General.BaseVeldabexUrl", string.Empty)).TrimEnd('/'); }
		}

		public string BaseExternalUrl
		{
			get { return (Text("General.BaseExternalUrl", BaseVeldabexUrl)).TrimEnd('/'); }
		}

		public string CssStyle
		{
			get { return Text("General.CssStyle", "Veldabex.css"); }
		}

		public bool ShowDebugItems
		{
			get { return Flag("General.ShowDebugItems"); }
		}

		public string ViewDoorpage
		{
			get { return Text("General.ViewDoorpage", "0"); }
		}

		#endregion

		#region Mail

		public string MailDefaultSenderAddress
		{
			get { return Text("Mail.DefaultSenderAddress"); }
		}

		public string MailDefaultSenderFriendlyName
		{
			get { return Text("Mail.DefaultSenderFriendlyName", Name); }
		}

		public string MailDefaultOrganizerAddress
		{
			get { return Text("Mail.DefaultOrganizerAddress", MailDefaultSenderAddress); }
		}

		public string MailDefaultOrganizerFriendlyName
		{
			get { return Text("Mail.DefaultOrganizerFriendlyName", MailDefaultSenderFriendlyName); }
		}

		public string MailDefaultOrganizerAddressICS
		{
			get { return Text("Mail.DefaultOrganizerAddressICS", MailDefaultOrganizerAddress); }
		}

		public string MailDefaultOrganizerICSFriendlyName
		{
			get { return Text("Mail.DefaultOrganizerICSFriendlyName", MailDefaultOrganizerFriendlyName); }
		}

		/// <summary>Whether the managers of the higher organisation units are notified too.</summary>
		public bool MailNotificationManagersOfHigherOu
		{
			get { return Flag("Mail.NotificationManagersOfHigherOu"); }
		}

		#endregion

		#region Trainings

		public bool TrainingsMultiMandator
		{
			get { return Flag("Trainings.MultiMandator"); }
		}

		/// <summary>Whether learners cannot book, cancel or join waiting lists of trainings themselves.</summary>
		public bool DisableTrainingsLearnerInteraction
		{
			get { return Flag("Trainings.DisableLearnerInteraction"); }
		}

		public bool TrainingsNotifyTargetGroupManagers
		{
			get { return Flag("Trainings.NotifyTargetGroupManagers"); }
		}

		public bool TrainingsRequireParticipationForPoll
		{
			get { return Flag("Trainings.RequireParticipationForPoll"); }
		}

		public bool TrainingsShowTrainersInOvernightList
		{
			get { return Flag("Trainings.ShowTrainersInOvernightList"); }
		}

		/// <summary>Addresses that get a copy of the trainer notifications.</summary>
		public List<string> TrainingsTrainerNotificationAddresses
		{
			get { return TextList("Trainings.TrainerNotificationAddresses"); }
		}

		public int TrainingNotificationsEmailICSReminderHoursBeforeStart
		{
			get { return Number("Trainings.NotificationsEmailICSReminderHoursBeforeStart", 24); }
		}

		public string TrainingAutoTagPattern
		{
			get { return Text("Trainings.AutoTagPattern"); }
		}

		public string AutoBookingTitlePattern
		{
			get { return Text("Trainings.AutoBookingTitlePattern"); }
		}

		public TimeSpan TrainingAgendaDayDefaultStartTime
		{
			get { return Setting("Trainings.AgendaDayDefaultStartTime", new TimeSpan(9, 0, 0)); }
		}

		/// <summary>Default duration (minutes) of a new agenda entry.</summary>
		public int TrainingAgendaDefaultDuration
		{
			get { return Number("Trainings.AgendaDefaultDuration", 60); }
		}

		/// <summary>Number of free columns of the overnight list.</summary>
		public int UseNonDataColumnsOvernight
		{
			get { return Number("Trainings.NonDataColumnsOvernight"); }
		}

		/// <summary>Number of free columns of the participant list.</summary>
		public int UseNonDataColumnsParticipants
		{
			get { return Number("Trainings.NonDataColumnsParticipants"); }
		}

		/// <summary>Columns left out of the overnight management lists.</summary>
		public List<string> RemoveResultColumnsNightManagement
		{
			get { return TextList("Trainings.RemoveResultColumnsNightManagement"); }
		}

		public bool CountAllTrainingTitlesForStatus
		{
			get { return Flag("Trainings.CountAllTrainingTitlesForStatus"); }
		}

		#endregion

		#region Items, modules, themes and tests

		public string ItemAutoTagPattern
		{
			get { return Text("Items.AutoTagPattern"); }
		}

		public bool CombineModules
		{
			get { return Flag("Modules.CombineModules"); }
		}

		public bool IsModuleVisibleInEducationCardDefault
		{
			get { return Flag("Modules.VisibleInEducationCardDefault", true); }
		}

		public bool CheckLRbeforeExecution
		{
			get { return Flag("Modules.CheckLearningRecommendationBeforeExecution"); }
		}

		public bool IsNewWbtReadable
		{
			get { return Flag("Themes.NewWbtReadable", true); }
		}

		public bool ThemeImportDefaultCalcStatusIncludeCompleted
		{
			get { return Flag("Themes.ImportDefaultCalcStatusIncludeCompleted"); }
		}

		public bool ExcludePassedTests
		{
			get { return Flag("Tests.ExcludePassedTests"); }
		}

		/// <summary>Window options of the test player window (JavaScript window.open features).</summary>
		public string TestStartOptions
		{
			get { return Text("Tests.StartOptions", "width=1024,height=768,resizable=yes,scrollbars=yes"); }
		}

		/// <summary>Heartbeat interval of the video player.</summary>
		public int VideoHeartbeatSeconds
		{
			get { return Number("Videos.HeartbeatSeconds", 30); }
		}

		/// <summary>Seconds a search result is reused.</summary>
		public int SearchRateTime
		{
			get { return Number("Search.RateTime", 300); }
		}

		#endregion

		#region Education card

		public bool EducationCardDisplayHistoryOfLearningPrograms
		{
			get { return Flag("EducationCard.DisplayHistoryOfLearningPrograms"); }
		}

		public bool EducationCardDisplayHistoryOfTest
		{
			get { return Flag("EducationCard.DisplayHistoryOfTest"); }
		}

		public bool EducationCardDisplayHistoryOfTrainings
		{
			get { return Flag("EducationCard.DisplayHistoryOfTrainings"); }
		}

		public bool EducationCardDisplayHistoryOfDocuments
		{
			get { return Flag("EducationCard.DisplayHistoryOfDocuments"); }
		}

		public bool EducationCardDisplayHistoryOfModules
		{
			get { return Flag("EducationCard.DisplayHistoryOfModules"); }
		}

		public bool RemoveTimeFromDatesInEducationHistory
		{
			get { return Flag("EducationCard.RemoveTimeFromDates"); }
		}

		#endregion

		#region Qualifications and credit points

		public bool FeatureCreditPoints
		{
			get { return Flag("Features.CreditPoints"); }
		}

		public bool FeatureCreditPointsUsesGutBeraten
		{
			get { return Flag("Features.CreditPointsUsesGutBeraten"); }
		}

		public bool FeatureOptionalEduOffers
		{
			get { return Flag("Features.OptionalEduOffers"); }
		}

		/// <summary>Percentage of the credit points below which a single-year period is yellow.</summary>
		public int CreditPointsLowerYellowStatusSingle
		{
			get { return Number("CreditPoints.LowerYellowStatusSingle", 50); }
		}

		/// <summary>Percentage of the credit points below which a multi-year period is yellow.</summary>
		public int CreditPointsLowerYellowStatusMulti
		{
			get { return Number("CreditPoints.LowerYellowStatusMulti", 50); }
		}

		/// <summary>Offered requalification spans (months); null when the feature is off.</summary>
		public List<int> RequalificationSpanMonths
		{
			get { return NumberList("CreditPoints.RequalificationSpanMonths"); }
		}

		/// <summary>Offered status override spans (months); null when status overrides are off.</summary>
		public List<int> StatusOverrideSpanChoiceMonths
		{
			get { return NumberList("StatusOverride.SpanChoiceMonths"); }
		}

		public List<int> StatusOverrideInitialChoiceMonths
		{
			get { return NumberList("StatusOverride.InitialChoiceMonths"); }
		}

		public List<int> StatusOverrideAlertChoiceMonths
		{
			get { return NumberList("StatusOverride.AlertChoiceMonths"); }
		}

		/// <summary>Item types that can be part of a qualification.</summary>
		public List<int> AvailableItemTypesForQualifications
		{
			get { return NumberList("Qualifications.AvailableItemTypes") ?? new List<int>(); }
		}

		#endregion

		#region Status maintenance

		public int DeleteAfterYearsDefault
		{
			get { return Number("StatusMaintenance.DeleteAfterYearsDefault", 10); }
		}

		public int DeleteStatusPhysicalAfterDays
		{
			get { return Number("StatusMaintenance.DeleteStatusPhysicalAfterDays", 30); }
		}

		#endregion

		#region Users

		/// <summary>Organisation unit new users are put in.</summary>
		public Guid DefaultOrganisationUnit
		{
			get { return Setting("Users.DefaultOrganisationUnit", Guid.Empty); }
		}

		/// <summary>Organisation unit of the users that are not assigned to any other.</summary>
		public Guid NotAssignedOrganisationUnit
		{
			get { return Setting("Users.NotAssignedOrganisationUnit", Guid.Empty); }
		}

		public bool UserManagementSupportsBossHierarchy
		{
			get { return Flag("Users.SupportsBossHierarchy"); }
		}

		public bool UseExtendedUserData
		{
			get { return Flag("Users.UseExtendedUserData"); }
		}

		/// <summary>Number of the custom user attributes in use.</summary>
		public int UseCustomExtendedUserData
		{
			get { return Number("Users.CustomExtendedUserData"); }
		}

		/// <summary>Per custom attribute (1st, 2nd, ...) its minimum length.</summary>
		public List<string> CustomExtendedUserDataMinLength
		{
			get { return TextList("Users.CustomExtendedUserData.MinLength"); }
		}

		/// <summary>Per custom attribute "1" when it is numeric.</summary>
		public List<string> CustomExtendedUserDataIsNumeric
		{
			get { return TextList("Users.CustomExtendedUserData.IsNumeric"); }
		}

		/// <summary>Per custom attribute "1" when it is a date.</summary>
		public List<string> CustomExtendedUserDataIsDate
		{
			get { return TextList("Users.CustomExtendedUserData.IsDate"); }
		}

		/// <summary>Per custom attribute "1" when it is a yes/no value.</summary>
		public List<string> CustomExtendedUserDataIsBoolean
		{
			get { return TextList("Users.CustomExtendedUserData.IsBoolean"); }
		}

		/// <summary>Per custom attribute "1" when it is required.</summary>
		public List<string> CustomExtendedUserDataIsRequired
		{
			get { return TextList("Users.CustomExtendedUserData.IsRequired"); }
		}

		/// <summary>Per custom attribute "1" when it can be edited.</summary>
		public List<string> CustomExtendedUserDataIsEditable
		{
			get { return TextList("Users.CustomExtendedUserData.IsEditable"); }
		}

		/// <summary>Per custom attribute "1" when it is shown.</summary>
		public List<string> CustomExtendedUserDataIsVisible
		{
			get { return TextList("Users.CustomExtendedUserData.IsVisible"); }
		}

		/// <summary>Fields (lower case) a self registration must fill.</summary>
		public List<string> SelfRegistrationRequiredFields
		{
			get { return TextList("SelfRegistration.RequiredFields").Select(f => f.ToLowerInvariant()).ToList(); }
		}

		#endregion

		#region Passwords

		/// <summary>Days a password stays valid; 0: never expires, -1: must be changed at once.</summary>
		public int PasswordExpiryDays
		{
			get { return Number("Password.ExpiryDays"); }
		}

		public int PasswordMinimumLength
		{
			get { return Number("Password.MinimumLength", 8); }
		}

		/// <summary>Number of former passwords that cannot be used again.</summary>
		public int PasswordHistoryLength
		{
			get { return Number("Password.HistoryLength"); }
		}

		/// <summary>
		/// Sample characters of the classes a password needs, as <see cref="User.PasswordSettings"/> reads them: a lower case
		/// letter, an upper case letter, a digit, a special character among them (e.g. "aA1!").
		/// </summary>
		public string PasswordRequiredChars
		{
			get { return Text("Password.RequiredChars", "aA1"); }
		}

		private const string UpperChars = "ABCDEFGHJKLMNPQRSTUVWXYZ";
		private const string LowerChars = "abcdefghijkmnopqrstuvwxyz";
		private const string DigitChars = "23456789";
		private const string SpecialChars = "!$%&*+-?@#";

		/// <summary>
		/// A random password that meets the mandator's password rules (<see cref="PasswordMinimumLength"/>, <see cref="PasswordRequiredChars"/>).
		/// </summary>
		public string GeneratePasswordForUser()
		{
			var rules = new User.PasswordSettings(PasswordMinimumLength, 0, PasswordRequiredChars);
			var classes = new List<string>();
			if (rules.MustContainUppercaseChars) classes.Add(UpperChars);
			if (rules.MustContainLowercaseChar) classes.Add(LowerChars);
			if (rules.MustContainDigits) classes.Add(DigitChars);
			if (rules.MustContainSpecialCharacters) classes.Add(SpecialChars);
			string all = UpperChars + LowerChars + DigitChars + (classes.Contains(SpecialChars) ? SpecialChars : string.Empty);
			int length = Math.Max(Math.Max(PasswordMinimumLength, classes.Count), 8);

			var chars = new List<char>(length);
			using (var rng = new RNGCryptoServiceProvider())
			{
				foreach (string charClass in classes)
				{
					chars.Add(charClass[RandomIndex(rng, charClass.Length)]);
				}
				while (chars.Count < length)
				{
					chars.Add(all[RandomIndex(rng, all.Length)]);
				}
				// shuffle, so that the required characters are not always in front
				for (int i = chars.Count - 1; i > 0; i--)
				{
					int j = RandomIndex(rng, i + 1);
					char c = chars[i];
					chars[i] = chars[j];
					chars[j] = c;
				}
			}
			return new string(chars.ToArray());
		}

		private static int RandomIndex(RandomNumberGenerator rng, int count)
		{
			var bytes = new byte[4];
			rng.GetBytes(bytes);
			return (int)(BitConverter.ToUInt32(bytes, 0) % (uint)count);
		}

		#endregion

		#region Virtual classroom

		public Providers VirtualClassRoomProvider
		{
			get { return Setting("VirtualClassRoom.Provider", Providers.none); }
		}

		public bool NetucateEnabled
		{
			get { return VirtualClassRoomProvider != Providers.none && !string.IsNullOrEmpty(NetucateAPIUrl); }
		}

		public string NetucateAPIUrl
		{
			get { return Text("VirtualClassRoom.APIUrl", string.Empty); }
		}

		public string NetucateCustomerId
		{
			get { return Text("VirtualClassRoom.CustomerId", string.Empty); }
		}

		public string NetucateRegistrarName
		{
			get { return Text("VirtualClassRoom.RegistrarName", string.Empty); }
		}

		public string NetucateRegistrarPassword
		{
			get { return Text("VirtualClassRoom.RegistrarPassword", string.Empty); }
		}

		public string NetucateVersion
		{
			get { return Text("VirtualClassRoom.Version", string.Empty); }
		}

		/// <summary>URL of the virtual session client; empty when none is configured.</summary>
		public string VirtualSessionUrlClient
		{
			get { return Text("VirtualClassRoom.SessionUrlClient", string.Empty); }
		}

		#endregion

		#region Test system

		public string TestsystemUrlInternal
		{
			get { return Text("Testsystem.UrlInternal", string.Empty).TrimEnd('/'); }
		}

		/// <summary>URL of the test system as seen from the given host (the placeholder {host} is replaced).</summary>
		public string TestsystemUrl(string host)
		{
			return Text("Testsystem.Url", string.Empty).Replace("{host}", host ?? string.Empty).TrimEnd('/');
		}

		/// <summary>URL of the test instance of the test system as seen from the given host.</summary>
		public string TestTestsystemUrl(string host)
		{
			return Text("Testsystem.TestUrl", Text("Testsystem.Url", string.Empty)).Replace("{host}", host ?? string.Empty).TrimEnd('/');
		}

		public string TestsystemWiederholungsliste
		{
			get { return Text("Testsystem.Wiederholungsliste", string.Empty); }
		}

		public bool TestsystemWiederholungslisteShowTitleFromTAS
		{
			get { return Flag("Testsystem.WiederholungslisteShowTitleFromTAS"); }
		}

		public string TestsystemTestausfuehrung
		{
			get { return Text("Testsystem.Testausfuehrung", string.Empty); }
		}

		public string TestsystemTestergebnis
		{
			get { return Text("Testsystem.Testergebnis", string.Empty); }
		}

		public string TestsystemAdministration
		{
			get { return Text("Testsystem.Administration", string.Empty); }
		}

		public string TestsystemCredentialsUser
		{
			get { return Text("Testsystem.CredentialsUser", string.Empty); }
		}

		public string TestsystemCredentialsPassword
		{
			get { return Text("Testsystem.CredentialsPassword", string.Empty); }
		}

		public string TestsystemCredentialsDomain
		{
			get { return Text("Testsystem.CredentialsDomain", string.Empty); }
		}

		/// <summary>File the test system's user import is written to.</summary>
		public string TestsystemUserImport
		{
			get { return Text("Testsystem.UserImport", string.Empty); }
		}

		#endregion

		#region Nested settings

		/// <summary>Settings of the statistics.</summary>
		public StatisticsSettings Statistics
		{
			get { return new StatisticsSettings(this); }
		}

		/// <summary>Settings of the mandator's services (web service certificate).</summary>
		public ServiceSettingsData ServiceSettings
		{
			get { return new ServiceSettingsData(this); }
		}

		[System.Runtime.InteropServices.ComVisible(true)]
		public class StatisticsSettings
		{
			private readonly Mandator _mandator;

			internal StatisticsSettings(Mandator mandator)
			{
				_mandator = mandator;
			}

			/// <summary>Whether organisation unit managers only see the units without sub units they manage.</summary>
			public bool LeafManagersOnly
			{
				get { return _mandator.Flag("Statistics.LeafManagersOnly"); }
			}
		}

		[System.Runtime.InteropServices.ComVisible(true)]
		public class ServiceSettingsData
		{
			private readonly Mandator _mandator;

			internal ServiceSettingsData(Mandator mandator)
			{
				_mandator = mandator;
			}

			/// <summary>The certificate file of the mandator's services (in the mandator's configuration folder unless configured).</summary>
			public string CertificateFile
			{
				get { return _mandator.Text("Services.CertificateFile", _mandator.OwnConfigFile("ServiceCertificate.pfx")); }
			}
		}

		#endregion

		public override string ToString()
		{
			return Name;
		}
	}
}
