using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using System.Xml.Serialization;
using log4net;
using Veldabex.BizObjects.Linker;
using Veldabex.Core.Configuration;
using WELRODOR.Utils;

namespace Veldabex.BizObjects
{
    /// <summary>
    /// The WBT players (web players of the themes) of a mandator, configured in its WbtPlayers.config,
    /// and the links and window options that start a theme in its player.
    /// </summary>
    [ComVisible(true)]
    public static class WbtPlayerManager
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(WbtPlayerManager));

        private const string ConfigFileName = "WbtPlayers.config";

        /// <summary>
        /// The player that shows a theme: the player named by <paramref name="playerIDString"/> (else the player stored with the
        /// theme <paramref name="courseId"/>), else the default player for the user's language, else any default player,
        /// else the first player. Null when the mandator has no players configured.
        /// </summary>
        /// <param name="mandator">The mandator</param>
        /// <param name="currentUserId">The user who starts the theme</param>
        /// <param name="courseId">Id of the theme whose player is used when no player id is given; null: none</param>
        /// <param name="playerIDString">Id of the player (column player_id of the theme); null or empty: none</param>
        public static WbtPlayer GetWbtPlayerForMandatorAndTheme(Mandator mandator, int currentUserId, Guid? courseId, string playerIDString)
        {
            if (mandator == null)
            {
                throw new ArgumentNullException(nameof(mandator));
            }

            List<WbtPlayer> players = GetWbtPlayers(mandator);
            if (players.Count == 0)
            {
                log.WarnFormat("Mandator {0} has no WBT players in {1}", mandator.Name, ConfigFileName);
                return null;
            }

            if (string.IsNullOrEmpty(playerIDString) && courseId.HasValue)
            {
                var theme = BOTheme.SelectByID(courseId.Value, currentUserId);
                if (theme != null && theme.Table.Columns.Contains("player_id") && !theme.IsNull("player_id"))
                {
                    playerIDString = theme["player_id"].ToString();
                }
            }

            if (!string.IsNullOrEmpty(playerIDString))
            {
                WbtPlayer player = players.FirstOrDefault(p => string.Equals(p.Id, playerIDString, StringComparison.OrdinalIgnoreCase));
                if (player != null)
                {
                    return player;
                }
                log.WarnFormat("WBT player '{0}' is not configured for mandator {1}; using the default player", playerIDString, mandator.Name);
            }

            List<WbtPlayer> defaults = players.Where(p => p.IsDefault).ToList();
            if (defaults.Count > 0)
            {
                int languageId = AppUser.Get(currentUserId, false).LanguageId;
                return defaults.FirstOrDefault(p => p.LanguageId == languageId) ?? defaults[0];
            }
            return players[0];
        }

        /// <summary>
        /// The absolute url that starts the theme in its player.
        /// </summary>
        /// <exception cref="InvalidOperationException">The mandator has no WBT player</exception>
        public static string GetStartCourseURL(Mandator mandator, Guid themeId, Uri requestUri, string applicationPath, int currentUserId)
        {
            WbtPlayer player = GetWbtPlayerForMandatorAndTheme(mandator, currentUserId, themeId, null);
            if (player == null || string.IsNullOrEmpty(player.Url))
            {
                throw new InvalidOperationException(string.Format("Mandator {0} has no WBT player (with a url) in {1}", mandator.Name, ConfigFileName));
            }

            string url = LinkBuilder.AddQueryParam(player.Url, "theme_id", themeId, true);
            return InfoLinkHelper.MapPathToRootAbsolute(url, requestUri, applicationPath, mandator.Id);
        }

        /// <summary>
        /// The options of the window the player opens in: the theme's size (else the player's size) and the player's start options,
        /// e.g. "width=1024,height=768,resizable=yes".
        /// </summary>
        /// <param name="playerDefinition">The player; null: only the theme's size</param>
        /// <param name="themeWidth">Width of the theme; null: the player's width</param>
        /// <param name="themeHeight">Height of the theme; null: the player's height</param>
        public static string GetFormattedPlayerStartOptions(WbtPlayer playerDefinition, int? themeWidth, int? themeHeight)
        {
            var options = new List<string>();

            int width = themeWidth ?? (playerDefinition != null ? playerDefinition.Width : 0);
            int height = themeHeight ?? (playerDefinition != null ? playerDefinition.Height : 0);
            if (width > 0)
            {
                options.Add("width=" + width.ToString(CultureInfo.InvariantCulture));
            }
            if (height > 0)
            {
                options.Add("height=" + height.ToString(CultureInfo.InvariantCulture));
            }
            if (playerDefinition != null && !string.IsNullOrWhiteSpace(playerDefinition.StartOptions))
            {
                options.Add(playerDefinition.StartOptions.Trim().Trim(','));
            }

            return string.Join(",", options);
        }

        /// <summary>
        /// The players of the mandator's WbtPlayers.config (the default mandator's when it has none of its own).
        /// </summary>
        private static List<WbtPlayer> GetWbtPlayers(Mandator mandator)
        {
            XDocument config = mandator.GetXConfig(ConfigFileName);
            if (config == null)
            {
                return new List<WbtPlayer>();
            }

            try
            {
                using (var reader = config.CreateReader())
                {
                    var players = (WbtWebPlayers)new XmlSerializer(typeof(WbtWebPlayers)).Deserialize(reader);
                    return players != null && players.Players != null ? players.Players : new List<WbtPlayer>();
                }
            }
            catch (InvalidOperationException ex)
            {
                log.Error(string.Format("Cannot read {0} of mandator {1}", ConfigFileName, mandator.Name), ex);
                return new List<WbtPlayer>();
            }
        }
    }
}
