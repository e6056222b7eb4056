/*
 * Exposes a mandator's settings as a tree of typed groups (Features, AdminTool, LearnerDesktop and
 * their subgroups), all built once in the constructor around one shared Settings object that wraps
 * the lookup. No value is stored: every property or method call reads its full dotted name through
 * the lookup again, trims it, and converts it with Mandator.ConvertSetting against the default
 * written at that call. The MS Teams group is the exception: it gets the raw lookup and does its
 * own conversion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Mail.MessageHeader;
using Veldabex.Core.Enums;

namespace Veldabex.BizObjects.Configuration
{
    /// <summary>
    /// A mandator's settings, grouped as "Group.Subgroup.Name" (e.g. "AdminTool.DefaultValues.RatingReminderWeeks"),
    /// each read through the lookup it is given (e.g. <c>Mandator.GetSetting</c>); a setting that is not set has its default.
    /// </summary>
    [ComVisible(true)]
    public class VeldabexSettings
    {
        public VeldabexSettings(Func<string, string> getSetting)
        {
            if (getSetting == null)
            {
                throw new ArgumentNullException(nameof(getSetting));
            }
            // Every group shares this one Settings instance and so reads through the same lookup.
            // The null check above is the only one, because Settings itself accepts null.
            var settings = new Settings(getSetting);
            Features = new FeatureSettings(settings);
            AdminTool = new AdminToolSettings(settings);
            LearnerDesktop = new LearnerDesktopSettings(settings);
        }

        public FeatureSettings Features { get; }

        public AdminToolSettings AdminTool { get; }

        public LearnerDesktopSettings LearnerDesktop { get; }

        /// <summary>Reads the values and converts them as the mandator's own settings are converted.</summary>
        public class Settings
        {
            private readonly Func<string, string> _getSetting;

            public Settings(Func<string, string> getSetting)
            {
                _getSetting = getSetting;
            }

            /// <summary>
            /// Handed unchanged to MSTeamsSettings, which adds its own "Features.MSTeams." prefix
            /// and trimming instead of going through Text and Mandator.ConvertSetting.
            /// </summary>
            public Func<string, string> Lookup => _getSetting;

            /// <summary>
            /// Null, empty and whitespace-only values all become null, so the converters below get
            /// either null or trimmed text.
            /// </summary>
            public string Text(string name)
            {
                string value = _getSetting(name);
                return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
            }

            public bool Flag(string name, bool defaultValue) => Mandator.ConvertSetting(name, Text(name), defaultValue);

            /// <summary>
            /// The default handed on is null, which is what the weeks and SQL style settings
            /// describe as not set.
            /// </summary>
            public int? Number(string name) => Mandator.ConvertSetting<int?>(name, Text(name), null);

            public T Enum<T>(string name, T defaultValue) where T : struct => Mandator.ConvertSetting(name, Text(name), defaultValue);
        }

        public class FeatureSettings
        {
            public FeatureSettings(Settings settings)
            {
                // Recertification reads its full key through Settings, while MSTeams gets only the
                // lookup function.
                MSTeams = new MSTeamsSettings(settings.Lookup);
                Recertification = new RecertificationSettings(settings);
            }

            public MSTeamsSettings MSTeams { get; }

            public RecertificationSettings Recertification { get; }
        }

        public class RecertificationSettings
        {
            private readonly Settings _settings;

            public RecertificationSettings(Settings settings)
            {
                _settings = settings;
            }

            /// <summary>
            /// An unset key gives false, so recertification is off unless the setting is on.
            /// </summary>
            public bool Enabled() => _settings.Flag("Features.Recertification.Enabled", false);
        }

        public class AdminToolSettings
        {
            public AdminToolSettings(Settings settings)
            {
                DefaultValues = new DefaultValueSettings(settings);
                UserProperties = new UserPropertySettings(settings);
            }

            public DefaultValueSettings DefaultValues { get; }

            public UserPropertySettings UserProperties { get; }
        }

        public class DefaultValueSettings
        {
            /// <summary>
            /// Every key of this group starts with this prefix, including the two authorization
            /// subgroups. Their prefixes end with a dot so a setting name can be appended directly.
            /// </summary>
            private const string Prefix = "AdminTool.DefaultValues.";
            private readonly Settings _settings;

            public DefaultValueSettings(Settings settings)
            {
                _settings = settings;
                ItemAuthorization = new ItemAuthorizationSettings(settings, Prefix + "ItemAuthorization.");
                TargetGroupsAuthorization = new AuthorizationSettings(settings, Prefix + "TargetGroupsAuthorization.");
                MailTemplates = new MailTemplateSettings(settings);
                RatingCategory = new RatingCategorySettings(settings);
                TrainingParticipantListPrint = new ParticipantListSettings(settings);
            }

            public ItemAuthorizationSettings ItemAuthorization { get; }

            public AuthorizationSettings TargetGroupsAuthorization { get; }

            public MailTemplateSettings MailTemplates { get; }

            public RatingCategorySettings RatingCategory { get; }

            public ParticipantListSettings TrainingParticipantListPrint { get; }

            /// <summary>Weeks after which learners are reminded to rate an item; not set: no reminder.</summary>
            public int? RatingReminderWeeks => _settings.Number(Prefix + "RatingReminderWeeks");

            /// <summary>A trainer's Teams link is used as the external link of his trainings; not set: off.</summary>
            public bool TrainerTeamsLinkEnabled => _settings.Flag(Prefix + "TrainerTeamsLinkEnabled", false);

            /// <summary>A training event without Tag2 takes the Tag2 of its training title; not set: off.</summary>
            public bool CopyTrainingTitleTag2ToTrainingEvent => _settings.Flag(Prefix + "CopyTrainingTitleTag2ToTrainingEvent", false);
        }

        /// <summary>The rights a new object gets: "Global" and "OrgUnit" (none, read, write).</summary>
        public class AuthorizationSettings
        {
            protected readonly Settings _settings;
            protected readonly string _prefix;

            public AuthorizationSettings(Settings settings, string prefix)
            {
                _settings = settings;
                _prefix = prefix;
            }

            /// <summary>
            /// Unset global and org unit rights default to Right.write; for target groups the keys
            /// are AdminTool.DefaultValues.TargetGroupsAuthorization.Global and .OrgUnit.
            /// </summary>
            public Right GetGlobalValue() => _settings.Enum(_prefix + "Global", Right.write);

            public Right GetOrgUnitValue() => _settings.Enum(_prefix + "OrgUnit", Right.write);
        }

        /// <summary>As <see cref="AuthorizationSettings"/>, and per item type as "ItemType.Global" / "ItemType.OrgUnit".</summary>
        public class ItemAuthorizationSettings : AuthorizationSettings
        {
            public ItemAuthorizationSettings(Settings settings, string prefix) : base(settings, prefix)
            {
            }

            /// <summary>
            /// The key puts the item type's ToString name between prefix and suffix, as in
            /// AdminTool.DefaultValues.ItemAuthorization.&lt;type&gt;.Global. The general
            /// GetGlobalValue() is evaluated first as the default argument, on every call, even
            /// when the type-specific key is set. An unset type therefore falls back to
            /// ItemAuthorization.Global and then to Right.write.
            /// </summary>
            public Right GetGlobalValue(ItemType itemType) => _settings.Enum(_prefix + itemType + ".Global", GetGlobalValue());

            /// <summary>
            /// Org unit rights use the same chain: the type-specific key, then
            /// ItemAuthorization.OrgUnit, then Right.write.
            /// </summary>
            public Right GetOrgUnitValue(ItemType itemType) => _settings.Enum(_prefix + itemType + ".OrgUnit", GetOrgUnitValue());
        }

        public class MailTemplateSettings
        {
            private readonly Settings _settings;

            public MailTemplateSettings(Settings settings)
            {
                _settings = settings;
            }

            /// <summary>
            /// An unset header sensitivity gives MessageSensitivityLevel.Normal.
            /// </summary>
            public MessageSensitivityLevel GetMailHeaderSensitivity() =>
                _settings.Enum("AdminTool.DefaultValues.MailTemplates.MailHeaderSensitivity", MessageSensitivityLevel.Normal);
        }

        public class RatingCategorySettings
        {
            private readonly Settings _settings;

            public RatingCategorySettings(Settings settings)
            {
                _settings = settings;
            }

            public bool ExcludeNewRatingCategoryFromRelatedItems =>
                _settings.Flag("AdminTool.DefaultValues.RatingCategory.ExcludeNewRatingCategoryFromRelatedItems", false);
        }

        /// <summary>
        /// ParticipantColumnList builds a new list on each call. An unset or whitespace-only
        /// setting gives logon, firstname, lastname. Otherwise the entries are split at commas,
        /// trimmed, and empty ones dropped: "logon, ,email " gives logon and email, and "," gives
        /// an empty list rather than the default.
        /// </summary>
        public class ParticipantListSettings
        {
            private readonly Settings _settings;

            public ParticipantListSettings(Settings settings)
            {
                _settings = settings;
            }

            /// <summary>The columns of the printed participant list, in order (comma separated setting).</summary>
            public List<string> ParticipantColumnList() =>
                (_settings.Text("AdminTool.DefaultValues.TrainingParticipantListPrint.ParticipantColumnList") ?? "logon,firstname,lastname")
                    .Split(',').Select(c => c.Trim()).Where(c => c.Length > 0).ToList();
        }

        public class UserPropertySettings
        {
            public UserPropertySettings(Settings settings)
            {
                CustomDateAttribute = new CustomDateAttributeSettings(settings);
            }

            public CustomDateAttributeSettings CustomDateAttribute { get; }
        }

        public class CustomDateAttributeSettings
        {
            private readonly Settings _settings;

            public CustomDateAttributeSettings(Settings settings)
            {
                _settings = settings;
            }

            /// <summary>The style number for SQL's CONVERT of custom date attributes; not set: none.</summary>
            public int? ConvertSqlDateFormatOption() =>
                _settings.Number("AdminTool.UserProperties.CustomDateAttribute.ConvertSqlDateFormatOption");
        }

        public class LearnerDesktopSettings
        {
            private readonly Settings _settings;

            public LearnerDesktopSettings(Settings settings)
            {
                // Unlike the AdminTool groups, this one has no prefix constant and reads its
                // single full key directly.
                _settings = settings;
            }

            /// <summary>Weeks in which a learner may rate an item; not set: no limit.</summary>
            public int? RatingAvailabilityWeeks => _settings.Number("LearnerDesktop.RatingAvailabilityWeeks");
        }
    }
}
